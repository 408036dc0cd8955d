/*
 * Runs a BattleOperation only while it is armed by isTriggered, with an optional countdown of
 * rounds when duration is positive.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

namespace WorkingHero.Data
{
    public class BattleRoutine : BattleOperation
    {
        public bool isTriggered;

        public int roundLeft = -1;

        public BattleRoutine(JSONNode json)
            : base(json)
        {

        }

        public int duration
        {
            get
            {
                return Get("duration");
            }
        }

        public override void Execute(Player self, List<Variable> variables, Player opponent, Model model, Action checkVictory)
        {
            // roundLeft is tested and then decremented, and this happens even when not triggered.
            // With a positive duration and roundLeft 2, the operation runs on two calls and the
            // third call disarms it. The default of -1 stops it at once. With a duration of 0 or
            // less, it runs whenever it is triggered.
            if ((duration > 0 && roundLeft-- <= 0) || !isTriggered)
            {
                isTriggered = false;
                return;
            }

            Debug.Log("BattleRoutine:\n");
            base.Execute(self, variables, opponent, model, checkVictory);
        }
    }
}
