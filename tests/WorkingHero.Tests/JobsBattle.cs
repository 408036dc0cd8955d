using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using WorkingHero.Controller;
using WorkingHero.Data;
using WorkingHero.Helper;
using WorkingHero.Start;
using Xunit;
using static WorkingHero.Tests.Play;

namespace WorkingHero.Tests
{
    /// <summary>
    /// Jobs 13 (the battle) and 19 (the battle status) of JOBS.md played through the scene that the
    /// start builds, then the battle's rules: the AI's choice, the pattern checks, the turn order.
    /// The helpers here serve JobsShop as well.
    /// </summary>
    public class JobsBattle : IDisposable
    {

        /// <summary>No handler failed in the game loop while the test played.</summary>
        public void Dispose()
        {
            Assert.Empty(Host.Exceptions);
        }

        /// <summary>The printed lines, for matching one line whole.</summary>
        internal static string[] Lines(string printed)
        {
            return printed.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        }

        /// <summary>From the office: the next office action draws that incident for sure; taps its frame.</summary>
        internal static void OpenIncident(string id)
        {
            foreach (Incident other in GameController.incidents.collection.Where(i => i.id != id))
                Me.Set("incidents." + other.id + ".closed", 1);
            Me.workExistence = 100;
            Run("click OfficeSocial");
            Run("click OnClick");
        }

        /// <summary>
        /// On each of the player's turns taps an open cell, an attack cell when there is one, until
        /// the battle is over; returns what the game printed.
        /// </summary>
        internal static string FightToTheEnd()
        {
            string printed = string.Empty;
            for (int turn = 0; turn < 60 && Game.objBattle.activeSelf; turn++)
            {
                CellHelper cell = Battle.cellHelpers.Where(c => c.boxCollider.enabled)
                    .OrderBy(c => c.state == CellHelper.States.Attack ? 0 : 1).First();
                printed += Run("click " + cell.name);
            }
            Assert.False(Game.objBattle.activeSelf);
            return printed;
        }

        [Fact]
        public void BattleFromAnIncidentIsWonByTappingCellsAndHandsBackToTheIncident()
        {
            NewGame(2);
            OpenIncident("inc02");
            int exposure = Me.exposure, experience = Me.experience, mood = Me.mood, fitness = Me.fitness, relation = Me.workRelation;
            // 接受挑戰: a fight with 街頭混混 whose operations run on victory only (resultType 1).
            Run("click 0/Button");
            string screen = Run("look");
            Assert.Contains("Opponent: 街頭混混", screen);
            Assert.Contains("QuitBattle", screen);
            Assert.Equal(Me.selectedStyles.Count, Battle.selfStyleSlots.Count(s => s.gameObject.activeSelf));

            // One tap of QuitBattle only asks; a second later the question is forgotten.
            Assert.Contains(Shown("quitBattle"), Run("click QuitBattle"));
            Run("wait 2");
            Assert.Contains(Shown("quitBattle"), Run("click QuitBattle"));
            Run("wait 2");
            Assert.True(Game.objBattle.activeSelf);

            string end = FightToTheEnd();
            // 30 experience x (mind 5 + 100) / 100.
            Assert.Contains(Shown("battleEnd1"), end);
            Assert.Contains(Shown("exposure", "+1"), end);
            Assert.Contains(Shown("experience", "+31"), end);
            Assert.Equal(exposure + 1, Me.exposure);
            Assert.Equal(experience + 31, Me.experience);
            Assert.Equal(mood + Me.moodBattleVictory, Me.mood);
            Assert.Equal(fitness + Me.fitnessBattleVictory, Me.fitness);
            Assert.Equal(relation + 10, Me.workRelation);

            // Back at the office with the incident's result; confirming it ends the day.
            screen = Run("look");
            Assert.Contains("place: 公司   day: 第 1 年 9 月 1 日 (三)", screen);
            Assert.Contains("Description: 一番較量之後，同事對你刮目相看。", screen);
            Run("click OnResultConfirmed");
            Assert.Equal(2, Me.day);
        }

        [Fact]
        public void BattleStatusShowsEitherSideWithTheBonusesOfTheRound()
        {
            NewGame();
            OpenIncident("inc02");
            // 約上天台單挑: 健身教練, who guards with 護體罡氣.
            Run("click 2/Button");

            // In battle the status button shows the player's battle sheet; 養氣訣 adds 3 attack.
            Run("click OpenStatus");
            string[] mine = Lines(Run("look"));
            Assert.Contains("popup: BattleStatus", mine);
            Assert.Contains("  labelName: 陽光毒男", mine);
            Assert.Contains("  labelHealth: " + Me.health + "/" + Me.healthMax, mine);
            Assert.Contains("  labelAttack: " + (Me.attack + 3) + "(+3)", mine);
            Assert.Contains("  labelDefense: " + Me.defense + "%", mine);
            Assert.Contains("  labelStrikeTitle: 正義鐵拳", mine);
            Assert.Contains("  labelSpellTitle: 養氣訣", mine);
            Assert.Contains("  st02: 掃堂腿 | 造成攻擊力 1.25 倍傷害，其後兩回合每回合再造成 5 點傷害 | 1 | 15", mine);
            Assert.Contains("  st03: 連環掌 | 必定命中，造成攻擊力 1 倍傷害 | 1 | 20", mine);

            // The opponent's sheet: 護體罡氣 adds 5 defense, shown beside it.
            Run("click ClosePopup");
            Run("click OpenOpponentStatusPopup");
            Player npc = Battle.opponent;
            string[] theirs = Lines(Run("look"));
            Assert.Contains("  labelName: 健身教練", theirs);
            Assert.Contains("  labelDescription: 肌肉發達，說話大聲。", theirs);
            Assert.Contains("  labelDefense: " + (npc.defense + 5) + "%(+5)", theirs);
            Assert.Contains("  labelShield: " + npc.shield + "%", theirs);
            Assert.Contains("  labelSpellTitle: 護體罡氣", theirs);
            Assert.Contains("  st04: 醉拳 | 造成攻擊力 0.75 倍傷害，本回合攻擊 +5（上限 30） | 1 | 15", theirs);
            Run("click ClosePopup");
            Assert.Contains("opponent health 100%", Run("look"));
        }

        // ---- the rules of the battle ----

        /// <summary>A new game whose first office day turns into a battle with that npc, on the player's turn.</summary>
        static void StartBattle(string npc, int seed = 1)
        {
            NewGame(seed);
            Game.GoBattle(npc);
            Host.RunUntilIdle();
            Assert.True(Battle.selfSide);
        }

        /// <summary>Lays the grid out, cell 1 to 9: S the player's, O the opponent's, A attack, M mana, '.' none.</summary>
        static void Grid(string cells)
        {
            Battle.self.cellPattern = new List<int>();
            Battle.opponent.cellPattern = new List<int>();
            for (int i = 0; i < 9; i++)
            {
                CellHelper.States state = (CellHelper.States)"AM.SO".IndexOf(cells[i]);
                Battle.cellHelpers[i].state = state;
                if (state == CellHelper.States.Self)
                    Battle.self.cellPattern.Add(i + 1);
                if (state == CellHelper.States.Opponent)
                    Battle.opponent.cellPattern.Add(i + 1);
            }
        }

        static object Call(string method)
        {
            return typeof(BattleController).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Battle, null);
        }

        /// <summary>The cell that the AI takes when the engine's next Random.Range(0, 100) gives roll.</summary>
        static int AiCell(int roll)
        {
            for (int seed = 0; seed < 100000; seed++)
            {
                UnityEngine.Random.InitState(seed);
                if (UnityEngine.Random.Range(0, 100) == roll)
                {
                    UnityEngine.Random.InitState(seed);
                    return ((CellHelper)Call("GetAICell")).cellIndex;
                }
            }
            throw new InvalidOperationException("no seed gives " + roll);
        }

        [Fact]
        public void AiBlocksThePlayersLineElseFinishesItsOwnElseTakesAnAttackCell()
        {
            // 武館師傅 plays ai 3: below 70 it blocks, below 90 it finishes, else it attacks.
            StartBattle("13010");
            Battle.self.mana = Battle.self.manaMax;
            Battle.opponent.mana = Battle.opponent.manaMax;
            // Cell 3 finishes the player's top line, cell 6 the opponent's middle line.
            Grid("SSMOOMA..");

            Assert.Equal(3, AiCell(0));
            Assert.Equal(3, AiCell(69));
            Assert.Equal(6, AiCell(70));
            Assert.Equal(6, AiCell(89));
            Assert.Equal(7, AiCell(99));
        }

        /// <summary>Cell 1-9 turned a quarter clockwise, as the slot's sprite is turned.</summary>
        static int Turn(int cell, int quarters)
        {
            for (int i = 0; i < quarters; i++)
                cell = (cell - 1) % 3 * 3 + 3 - (cell - 1) / 3;
            return cell;
        }

        [Fact]
        public void ALastTapOnATurnedStylePatternCastsTheStyleAndOnALineTheStrike()
        {
            StartBattle("11010");
            Player me = Battle.self;
            // Each slot is named after its pattern and its quarter turns; the style's cells are that pattern turned.
            for (int i = 0; i < me.selectedStyles.Count; i++)
            {
                string slot = Battle.selfStyleSlots[i].name;
                Assert.Equal(slot.Substring(0, 3), Battle.selfStyleSlots[i].spriteName);
                Assert.Equal(slot.Take(3).Select(c => Turn(c - '0', slot[3] - '0')), me.selectedStyles[i].pattern);
            }
            Assert.NotEqual('0', Battle.selfStyleSlots[0].name[3]);

            Style style = me.selectedStyles[0];
            List<int> cells = style.pattern;
            Grid(new string(Enumerable.Range(1, 9).Select(c => c == cells[0] || c == cells[1] ? 'S' : '.').ToArray()));
            me.mana = me.manaMax;
            // The opponent at full health each time, so that the battle goes on.
            Battle.opponent.health = Battle.opponent.healthMax;
            Run("click Cell" + cells[2]);
            Assert.Equal(me.manaMax - style.GetManaRequired(), me.mana);

            // The third cell of a line casts the strike when its mana is there, else acts as its kind.
            Grid("SSM......");
            me.mana = me.manaMax;
            Battle.opponent.health = Battle.opponent.healthMax;
            Run("click Cell3");
            Assert.Equal(me.manaMax - me.strike.GetManaRequired(), me.mana);
            Grid("SSM......");
            int mana = me.mana = me.strike.GetManaRequired() - 1;
            Run("click Cell3");
            Assert.Equal(mana + me.manaMax / 5, me.mana);
        }

        [Fact]
        public void TheHigherTackleTotalStartsEachGridAndTheOtherSideAddsItsTackle()
        {
            // 武館師傅 (tackle 60) is quicker than the player (40): he takes the first cell.
            StartBattle("13010");
            Player me = Battle.self, npc = Battle.opponent;
            Assert.Equal(40, me.tackle);
            Assert.Equal(60, npc.tackle);
            Assert.Single(Battle.cellHelpers, c => c.state == CellHelper.States.Opponent);
            Assert.Equal(80, me.tackleCurrent);

            // Each new grid: 80 against 60, 80 against 120, then a tie that goes to the player.
            Call("SetSelfSide");
            Assert.True(Battle.selfSide);
            Assert.Equal(120, npc.tackleCurrent);
            Call("SetSelfSide");
            Assert.False(Battle.selfSide);
            Assert.Equal(120, me.tackleCurrent);
            Call("SetSelfSide");
            Assert.True(Battle.selfSide);
            Assert.Equal(180, npc.tackleCurrent);
        }
    }
}
