/*
 * Fills a status popup from a Player. Init stores the player and the callback, shows the object
 * and calls Refresh. Refresh writes the stat labels and then calls RefreshSelection for the
 * current strike, the spell and the table of selected styles, and OnTableEntryInit fills each row
 * of that table with the player's level for the style. OpenInstruction toggles a separate
 * instruction panel with a fading tween.
 */
using UnityEngine;
using System.Collections.Generic;
using WorkingHero.Data;
using WorkingHero.Controller;
using System;

namespace WorkingHero.Helper
{
    public class PopupBattleStatusHelper : Helper
    {
        /// <summary>
        /// 武功表
        /// </summary>
        public TableHelper tableSelectedStyles;

        /// <summary>
        /// 完成弹出框回调
        /// </summary>
        public System.Action OnFinishPopup;
        /// <summary>
        /// 面板对象
        /// </summary>
        public GameObject objInstruction;

        /// <summary>
        /// 名称
        /// </summary>
        public UILabel labelName;
        /// <summary>
        /// 描述
        /// </summary>
        public UILabel labelDescription;

        /// <summary>
        /// 气血
        /// </summary>
        public UILabel labelHealth;
        /// <summary>
        /// 内力
        /// </summary>
        public UILabel labelMana;

        /// <summary>
        /// 攻击
        /// </summary>
        public UILabel labelAttack;
        /// <summary>
        /// 防御
        /// </summary>
        public UILabel labelDefense;
        /// <summary>
        /// 内防
        /// </summary>
        public UILabel labelShield;
        /// <summary>
        /// 躲避
        /// </summary>
        public UILabel labelDodge;
        /// <summary>
        /// 命中
        /// </summary>
        public UILabel labelHitrate;
        /// <summary>
        /// 爆击
        /// </summary>
        public UILabel labelExplode;

        /// <summary>
        /// 反斩
        /// </summary>
        public UILabel labelTackle;

        /// <summary>
        /// 当前架式标题
        /// </summary>
        public UILabel labelStrikeTitle;
        /// <summary>
        /// 当前架式等级
        /// </summary>
        public UILabel labelStrikeLevel;
        /// <summary>
        /// 当前架式描述
        /// </summary>
        public UILabel labelStrikeDescription;
        /// <summary>
        /// 当前架式花费
        /// </summary>
        public UILabel labelStrikeMana;

        /// <summary>
        /// 当前功法标题
        /// </summary>
        public UILabel labelSpellTitle;
        /// <summary>
        /// 当前功法等级
        /// </summary>
        public UILabel labelSpellLevel;
        /// <summary>
        /// 当前功法描述
        /// </summary>
        public UILabel labelSpellDescription;
        /// <summary>
        /// 玩家
        /// </summary>
        public Player player;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="callback"></param>
        public void Init(Player player, System.Action callback = null)
        {
            base.Init();
            this.player = player;
            this.OnFinishPopup = callback;
            gameObject.SetActive(true);
            // Refresh reads player right away, so Init needs a non-null player.
            Refresh();
        }
        /// <summary>
        /// 刷新
        /// </summary>
        public override void Refresh()
        {
            labelName.text = player.name;
            labelDescription.text = player.description;
            labelHealth.text = player.health + "/" + player.healthMax;
            labelMana.text = player.mana + "/" + player.manaMax;
            // Each gap is the current value minus the base and is shown only when it is non-zero.
            // For example, attack 50 over a base of 40 shows "50(+10)".
            int attackGap = player.attackCurrent - player.attack;
            // Only the current defense and shield are inverted (damage taken, lower means
            // better), so both are shown as 100 minus that and the gap is taken against the base;
            // e.g. base 20 with extra 10, current 70, shows "30%(+10)".
            int defenseGap = (100 - player.defenseCurrent) - player.defense;
            int shieldGap = (100 - player.shieldCurrent) - player.shield;
            int dodgeGap = player.dodgeCurrent - player.dodge;
            int hitrateGap = player.hitrateCurrent - player.hitrate;
            // The explode and tackle gaps come straight from their extra fields rather than from a
            // difference.
            int explodeGap = player.explodeExtra;
            int tackleGap = player.tackleExtra;
            // The format "+#;-#;0" writes a sign either way: 10 becomes "+10" and -5 becomes "-5".
            // A gap of 0 adds nothing.
            labelAttack.text = player.attackCurrent + (attackGap != 0 ? "(" + attackGap.ToString("+#;-#;0") + ")" : string.Empty);
            labelDefense.text = (100 - player.defenseCurrent) + "%" + (defenseGap != 0 ? "(" + defenseGap.ToString("+#;-#;0") + ")" : string.Empty);
            labelShield.text = (100 - player.shieldCurrent) + "%" + (shieldGap != 0 ? "(" + shieldGap.ToString("+#;-#;0") + ")" : string.Empty);
            labelDodge.text = player.dodgeCurrent + "%" + (dodgeGap != 0 ? "(" + dodgeGap.ToString("+#;-#;0") + ")" : string.Empty);
            labelHitrate.text = player.hitrateCurrent + "%" + (hitrateGap != 0 ? "(" + hitrateGap.ToString("+#;-#;0") + ")" : string.Empty);
            // This shows player.explode rather than a current value, with explodeExtra in
            // brackets; for example, 15 and 5 give "15%(+5)".
            labelExplode.text = player.explode + "%" + (explodeGap != 0 ? "(" + explodeGap.ToString("+#;-#;0") + ")" : string.Empty);
            // Tackle always has brackets, holding the base plus any extra: current 12, base 10 and
            // extra 2 give "12(10+2)", and with no extra the result is "12(10)".
            labelTackle.text = player.tackleCurrent + "(" + player.tackle + (tackleGap != 0 ? tackleGap.ToString("+#;-#;0") : string.Empty) + ")";

            // Called after the stats, so the strike, the spell and the style table reflect the
            // same player.
            RefreshSelection();
        }

        /// <summary>
        /// 刷新选中值
        /// </summary>
        void RefreshSelection()
        {
            // With no strike, all four strike labels are blanked, so text from an earlier player
            // does not remain.
            if (player.strike != null)
            {
                labelStrikeTitle.text = player.strike.Get<string>("name");
                labelStrikeLevel.text = player.strike.level.ToString();
                labelStrikeDescription.text = player.strike.GetFunctionText(player.strike.level);
                // The description and the mana cost are both looked up at the strike's own level.
                labelStrikeMana.text = player.strike.GetManaRequired(player.strike.level).ToString();

            } else
            {
                labelStrikeTitle.text = string.Empty;
                labelStrikeLevel.text = string.Empty;
                labelStrikeDescription.text = string.Empty;
                labelStrikeMana.text = string.Empty;
            }
            if (player.selectedSpell != null)
            {
                labelSpellTitle.text = player.selectedSpell.Get<string>("name");
                labelSpellLevel.text = player.selectedSpell.level.ToString();
                labelSpellDescription.text = player.selectedSpell.GetFunctionText(player.selectedSpell.level);
            } else {
                labelSpellTitle.text = string.Empty;
                labelSpellLevel.text = string.Empty;
                labelSpellDescription.text = string.Empty;
            }

            // EventDelegate binds OnTableEntryInit by its name, so renaming that method breaks the
            // binding without a compile error.
            EventDelegate onTableEntryInit = new EventDelegate(this, "OnTableEntryInit");
            List<Model> selectedStylesModels = new List<Model>();
            
            foreach (Style selectedStyle in player.selectedStyles)
            {
                // Each Style is rewrapped as a Model over its jsonNode because the table takes
                // Models; OnTableEntryInit turns it back into a Style.
                selectedStylesModels.Add(new Model(selectedStyle.jsonNode));
            }
            tableSelectedStyles.Init(selectedStylesModels, onTableEntryInit, null);
        }
        
        public void OnTableEntryInit(Model entry, List<UILabel> labels, List<UIButton> buttons, List<GameObject> gameObjects, GameObject self)
        {
            Style style = new Style(entry.jsonNode);
            labels[0].text = style.Get<string>("name");
            // The level comes from player.GetStyleLevel rather than from the style itself, and it
            // feeds the description, the level label and the mana cost. Each row needs at least
            // four labels.
            labels[1].text = style.GetFunctionText(player.GetStyleLevel(style));
            labels[2].text = player.GetStyleLevel(style).ToString();
            labels[3].text = style.GetManaRequired(player.GetStyleLevel(style)).ToString();
        }

        /// <summary>
        /// 打开说明
        /// </summary>
        public void OpenInstruction()
        {
            if (!objInstruction.activeSelf)
            {
                gameController.buttonSoundController.PlayBtnOK3();
                objInstruction.SetActive(true);

                // Cleared before fading in: the DisableInstruction added by an earlier close is
                // still in onFinished and would otherwise hide the panel as soon as the fade-in
                // ends.
                objInstruction.GetComponent<TweenAlpha>().onFinished.Clear();
                objInstruction.GetComponent<TweenAlpha>().PlayForward();
            }
            else
            {
                gameController.buttonSoundController.PlayBtnBack();
                EventDelegate.Callback callback = new EventDelegate.Callback(DisableInstruction);
                // Hiding waits for the reverse fade to finish, so the panel stays active while it
                // fades out.
                objInstruction.GetComponent<TweenAlpha>().onFinished.Add(new EventDelegate(callback));
                objInstruction.GetComponent<TweenAlpha>().PlayReverse();
            }
        }

        /// <summary>
        /// 隐藏说明
        /// </summary>
        void DisableInstruction()
        {
            objInstruction.SetActive(false);
        }
    }
}
