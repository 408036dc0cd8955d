/*
 * Applies one data-driven change to a player, with every setting read lazily from the JSON node
 * held by Model. An "obtain" operation treats the value as the id of a style or spell. It grants
 * that entry at level 1 or raises its level, and shows a notice. Every other type reads a numeric
 * player property and combines it with an amount. The amount is either the fixed value or a
 * Variable chosen by index. The result is written back in the property's original runtime type.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using WorkingHero.Controller;

namespace WorkingHero.Data
{
    /*
     * Operation用于修改角色、应用等的数值，值可以是固定数值，对应（player.了x.大小5），也可以是据上下文情况计算得出的数值，对应（player.了x.大小 增加 1*player.力量.value）  
     * 有四种类型，set add minus multiply, 分别对应=,+,-,*, 每一个operation执行一次数值的加法或乘法等
     */
    public class Operation:Model
    {
        /// <summary>
        /// Nothing is parsed here; each property below calls Get on the stored JSON every time it
        /// is read.
        /// </summary>
        public Operation(JSONNode json)
            : base(json)
        {
        }

        public string type 
        { 
            get 
            {
                return Get<string>("type");
            } 
        }

        public string propertyKey 
        {
            get 
            {
                return Get<string>("propertyKey");
            } 
        }

        public bool useVariable
        {
            get
            {
                return Get<bool>("useVariable");
            }
        }

        /// <summary>
        /// Holds the literal amount, or, when useVariable is true, the index into the variables
        /// list; "obtain" reads the same key as a string id instead.
        /// </summary>
        public float value
        {
            get
            {
                return Get<float>("value");
            }
        }

        // 执行
        public virtual void Execute(Player self, List<Variable> variables, Model model)
        {
            if (type == "obtain")
            {
                // A stored level above zero means the entry is already owned, so a level of "2"
                // becomes "3" and is stored back as a string.
                if (Convert.ToSingle(self[propertyKey + "." + Get<string>("value") + ".level"]) > 0)
                {
                    self[propertyKey + "." + Get<string>("value") + ".level"] = (Convert.ToSingle(self[propertyKey + "." + Get<string>("value") + ".level"]) + 1).ToString();

                    string displayName = string.Empty;
                    switch (propertyKey)
                    {
                        case "styles":
                            {
                                Style style = GameController.styles.GetStyleById(Get<string>("value"));
                                if (style != null)
                                {
                                    displayName = style.name;
                                    // The notice appears only when the id resolves to a style; if
                                    // it does not, the level has still been raised without any
                                    // notice.
                                    self.gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("levelUp"), 1, displayName, 0);
                                }
                            }
                            break;
                        case "spells":
                            {
                                Spell spell = GameController.spells.GetSpellById(Get<string>("value"));
                                if (spell != null)
                                {
                                    displayName = spell.name;
                                    self.gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("levelUp"), 1, displayName, 0);
                                }
                            }
                            break;
                        // Property keys other than styles and spells are still levelled up, but no
                        // notice is shown.
                        default:
                            break;
                    }
                }
                else
                {
                    // On first acquisition the level is set to "1" and the id is recorded next to
                    // it under the same prefix.
                    self[propertyKey + "." + Get<string>("value") + ".level"] = "1";
                    self[propertyKey + "." + Get<string>("value") + ".id"] = Get<string>("value");

                    string displayName = string.Empty;
                    switch (propertyKey)
                    {
                        case "styles":
                            {
                                Style style = GameController.styles.GetStyleById(Get<string>("value"));
                                if (style != null)
                                {
                                    displayName = style.name;
                                    self.gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("obtainStyle"), 1, displayName, 0);
                                }
                            }
                            break;
                        case "spells":
                            {
                                Spell spell = GameController.spells.GetSpellById(Get<string>("value"));
                                if (spell != null)
                                {
                                    displayName = spell.name;
                                    self.gameController.noticeHelper.StartNotice(GameController.notices.GetNoticeById("obtainSpell"), 1, displayName, 0);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

                // Returning here keeps "obtain" out of the numeric path below, which would try to
                // read propertyKey itself as a number.
                return;
            }

            float current = Convert.ToSingle(self[propertyKey]);
            // Convert.ToInt16 rounds the float to the nearest index, so a value of 2 selects
            // variables[2]. The amount is evaluated before the type is checked, even for an
            // unknown type.
            float amount = useVariable ? variables[Convert.ToInt16(value)].AsFloat(self, variables, model, null) : value;
            
            // An unknown type leaves the current value unchanged, so the property is written back
            // with its old value.
            switch (type)
            {
                case "set":
                    current = amount;
                    break;
                case "add":
                    current += amount;
                    break;
                case "minus":
                    current -= amount;
                    break;
                case "multiply":
                    current *= amount;
                    break;
                default:
                    break;
            }

            // Casting back to the stored type means an int property of 5 multiplied by 1.5 gives
            // 7.5, which Convert.ChangeType rounds to the even value 8.
            self[propertyKey] = Convert.ChangeType(current, self[propertyKey].GetType());
        }
    }
}
