/*
 * Shows the player's status popup and lets the player swap the strike, the selected spell and the
 * set of selected styles. Init stores the finish callback, hides the instructions, closes the
 * selection overlay (which clears pending picks) and fills every label from gameController.player.
 * Each selection button opens the shared overlay and rebuilds tableSelection with its own per-row
 * callback. Row buttons call OnTableEntrySelect with "strike", "spell" or "styles", which records
 * pending picks. OnConfirmButtonClick writes the picks that are non-null to the player, closes the
 * overlay and redraws the selection panel.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using WorkingHero.Data;
using WorkingHero.Controller;

namespace WorkingHero.Helper
{
    /// <summary>
    /// Popup status helper.
    /// </summary>
    public class PopupStatusHelper : Helper
    {
        /// <summary>
        /// Lists the player's currently selected styles; RefreshSelection rebuilds it on every
        /// call.
        /// </summary>
        public TableHelper tableSelectedStyles;
        public Action OnFinishPopup;
        public UILabel
            labelStrength,
            labelBody,
            labelSpeed,
            labelMind,
            labelLuck;
        public UIProgressBar
            sliderStrength,
            sliderBody,
            sliderSpeed,
            sliderMind,
            sliderlLuck;
        public UILabel
            labelPosition,
            labelSalary,
            labelOfficeIncident,
            labelChallenge,
            labelLazyness;
        public UILabel
            labelTitle,
            labelReputation,
            labelStory,
            labelEquipment,
            labelBook,
            labelHealth,
            labelMana,
            labelAttack,
            labelDefense,
            labelShield,
            labelDodge,
            labelHitrate,
            labelExplode,
            labelTackle;
        public UILabel
            labelStrikeTitle,
            labelStrikeLevel,
            labelStrikeDescription,
            labelStrikeMana,
            labelSpellTitle,
            labelSpellLevel,
            labelSpellDescription;
        /// <summary>
        /// A single overlay table shared by the strike, spell and styles buttons. Each button
        /// clears it and refills it with its own candidate list.
        /// </summary>
        public TableHelper tableSelection;
        public UISprite spriteSelectionTitle;
        /// <summary>
        /// Free style slots in the styles overlay. OnStylesSelectionButtonClick sets it to
        /// player.coreStyle. Each row that is already selected, and each new pick, subtracts one;
        /// each unpick adds one. For example, coreStyle 3 with 2 styles already selected leaves 1.
        /// </summary>
        public int slotLeft = 1;
        public UILabel labelSlotLeft;
        public GameObject statusTabs, selectionOverlay;
        /// <summary>
        /// Pending picks from the overlay. A null value means that kind is left unchanged on
        /// confirm.
        /// </summary>
        public Style strikeSelected;
        public Spell spellSelected;
        /// <summary>
        /// Stays null until the styles overlay is opened, which makes confirm skip the styles step
        /// for strike-only or spell-only sessions.
        /// </summary>
        public List<Style> stylesSelected;
        public GameObject objInstruction;

        public void Init(Action callback = null)
        {
            base.Init();
            OnFinishPopup = callback;
            this.gameObject.SetActive(true);
            objInstruction.SetActive(false);
            OnSelectionOverlayClose();
            Refresh();
        }

        public override void Refresh()
        {
            var player = gameController.player;
            // Refresh property label
            labelStrength.text = player.strength.ToString();
            labelBody.text = player.body.ToString();
            labelSpeed.text = player.speed.ToString();
            labelMind.text = player.mind.ToString();
            labelLuck.text = player.luck.ToString();
            // Refresh property progress bar
            sliderStrength.value = player.strength / (float)Player.maxBasic;
            sliderBody.value = player.body / (float)Player.maxBasic;
            sliderSpeed.value = player.speed / (float)Player.maxBasic;
            sliderMind.value = player.mind / (float)Player.maxBasic;
            sliderlLuck.value = player.luck / (float)Player.maxBasic;
            // Refresh work history label
            labelPosition.text = GameController.positions.GetByLevel(player.workPosition).name;
            // Shown as a monthly figure: the daily salary times 30.
            labelSalary.text = (player.dailySalary * 30).ToString();
            // Completion rates are the player's count over the catalogue total, times 100, rounded
            // to an int. For example, 3 of 8 incidents gives 37.5, which Math.Round makes 38.
            labelOfficeIncident.text = ((int)Math.Round((float)player.GetIncidentCount() / (float)GameController.incidents.collection.Count * 100.0f)).ToString() + "%";
            labelChallenge.text = ((int)Math.Round((float)player.GetChallengeCount() / (float)GameController.challenges.collection.Count * 100.0f)).ToString() + "%";
            labelLazyness.text = player.daysLazy.ToString();
            // Refresh other status label
            labelTitle.text = player.title;
            labelReputation.text = player.exposure.ToString();
            // Stories count only entries flagged isForExplore. Equipment and books divide by the
            // sum of each item's maxLevel, so the total counts levels rather than items.
            labelStory.text = ((int)Math.Round((float)player.GetStoryCount() / (float)GameController.stories.collection.Count(m => m.isForExplore) * 100.0f)).ToString() + "%";
            labelEquipment.text = ((int)Math.Round((float)player.GetEquipmentCount() / (float)GameController.equipments.collection.Sum(e => e.maxLevel) * 100.0f)).ToString() + "%";
            labelBook.text = ((int)Math.Round((float)player.GetBookCount() / (float)GameController.books.collection.Sum(b => b.maxLevel) * 100.0f)).ToString() + "%";
            labelHealth.text = player.healthMax.ToString();
            labelMana.text = player.manaMax.ToString();
            labelAttack.text = player.attack.ToString();
            // These values are shown as stored, with a percent sign appended and no scaling.
            labelDefense.text = player.defense.ToString() + "%";
            labelShield.text = player.shield.ToString() + "%";
            labelDodge.text = player.dodge.ToString() + "%";
            labelHitrate.text = player.hitrate.ToString() + "%";
            labelExplode.text = player.explode.ToString() + "%";
            labelTackle.text = player.tackle.ToString();
            // Runs last, so the strike, spell and styles panels are redrawn on every Refresh.
            RefreshSelection();
        }

        private void RefreshSelection()
        {
            var player = gameController.player;
            // These run before selectedSpell and selectedStyles are read below, so the panel shows
            // their state after the reset.
            player.ResetSelectedSpell();
            player.ResetSelectedStyles();
            // 刷新絕招顯示
            if (player.strike != null)
            {
                labelStrikeTitle.text = player.strike.Get<string>("name");
                labelStrikeLevel.text = player.strike.level.ToString();
                labelStrikeDescription.text = player.strike.GetFunctionText(player.strike.level);
                labelStrikeMana.text = player.strike.GetManaRequired(player.strike.level).ToString();
            }
            else
            {
                // When there is no strike, every strike label is blanked so no text from an
                // earlier refresh remains.
                labelStrikeTitle.text = string.Empty;
                labelStrikeLevel.text = string.Empty;
                labelStrikeDescription.text = string.Empty;
                labelStrikeMana.text = string.Empty;
            }
            // 刷新術法顯示
            if (player.selectedSpell != null)
            {
                labelSpellTitle.text = player.selectedSpell.Get<string>("name");
                labelSpellLevel.text = player.selectedSpell.level.ToString();
                labelSpellDescription.text = player.selectedSpell.GetFunctionText(player.selectedSpell.level);
            }
            else
            {
                labelSpellTitle.text = string.Empty;
                labelSpellLevel.text = string.Empty;
                labelSpellDescription.text = string.Empty;
            }
            // 刷新招式顯示
            var onTableEntryInit = new EventDelegate(this, "OnTableEntryInit");
            var stylesSelectedModels = new List<Model>();
            foreach (var style in player.selectedStyles)
                stylesSelectedModels.Add(new Model(style.jsonNode));
            tableSelectedStyles.Init(stylesSelectedModels, onTableEntryInit);
        }

        public void OnTableEntryInit(Model entry, List<UILabel> labels, List<UIButton> buttons, List<GameObject> gameObjects, GameObject self)
        {
            // Fills one selected-style row. Labels 0 to 3 receive the name, the effect text, the
            // level and the mana cost at the player's level for that style, so the row prefab must
            // supply at least four labels.
            var style = new Style(entry.jsonNode);
            labels[0].text = style.Get<string>("name");
            labels[1].text = style.GetFunctionText(gameController.player.GetStyleLevel(style));
            labels[2].text = gameController.player.GetStyleLevel(style).ToString();
            labels[3].text = style.GetManaRequired(gameController.player.GetStyleLevel(style)).ToString();
        }

        /// <summary>
        /// Closing the overlay drops the picks that were not confirmed.
        /// </summary>
        public void OnSelectionOverlayClose()
        {
            strikeSelected = null;
            spellSelected = null;
            stylesSelected = null;
            // The tabs and the overlay are toggled as a pair; OnSelectionButtonClick does the
            // reverse.
            statusTabs.SetActive(true);
            selectionOverlay.SetActive(false);
        }

        public void OnSelectionButtonClick()
        {
            // This is the shared opening step of the three selection buttons: it plays the sound
            // and swaps the tabs for the overlay.
            gameController.buttonSoundController.PlayBtnOK2();
            statusTabs.SetActive(false);
            selectionOverlay.SetActive(true);
        }

        public void OnStrikeSelectionButtonClick()
        {
            OnSelectionButtonClick();
            spriteSelectionTitle.spriteName = "title_08";
            // The slot counter's parent is hidden because slots only limit styles.
            labelSlotLeft.transform.parent.gameObject.SetActive(false);
            // 刷新絕招可置換列表
            var onTableEntryInit = new EventDelegate(this, "OnStrikeTableEntryInit");
            var styleModels = new List<Model>();
            // Strike candidates are the player's styles whose selected flag is false.
            foreach (var style in gameController.player.styles.Where<Style>(s => !s.selected))
                styleModels.Add(new Model(style.jsonNode));
            tableSelection.Init(styleModels, onTableEntryInit);
        }

        public void OnTableEntrySelect(Model entry, GameObject self, string setType)
        {
            // Collects every row in the same table, including the clicked one, so a strike or
            // spell pick can clear the markers on all other rows.
            var tableEntryHelpers = self.transform.parent.GetComponentsInChildren<TableEntryHelper>().ToList<TableEntryHelper>();
            // "strike" and "spell" allow one choice: every row's marker gameObjects[1] is cleared,
            // the clicked row is marked, and the last click wins. "styles" toggles the row:
            // unmarking removes the pick with the same id and frees a slot, while marking needs
            // slotLeft above 0. Any other setType does nothing.
            switch (setType)
            {
                case "strike":
                    foreach (var helper in tableEntryHelpers)
                        helper.gameObjects[1].SetActive(false);
                    self.GetComponent<TableEntryHelper>().gameObjects[1].SetActive(true);
                    strikeSelected = new Style(entry.jsonNode);
                    break;
                case "spell":
                    foreach (var helper in tableEntryHelpers)
                        helper.gameObjects[1].SetActive(false);
                    self.GetComponent<TableEntryHelper>().gameObjects[1].SetActive(true);
                    spellSelected = new Spell(entry.jsonNode);
                    break;
                case "styles":
                    if (self.GetComponent<TableEntryHelper>().gameObjects[1].activeSelf)
                    {
                        self.GetComponent<TableEntryHelper>().gameObjects[1].SetActive(false);
                        // Matching by id removes the Style for this row whether
                        // OnStyleTableEntryInit seeded it or an earlier click added it. When
                        // nothing matches, Remove gets null and the list is unchanged.
                        stylesSelected.Remove(stylesSelected.FirstOrDefault<Style>(s => s.id == entry.Get<string>("id")));
                        slotLeft++;
                    }
                    else
                    {
                        // With slotLeft at 0 the click is ignored, but the label below is still
                        // rewritten.
                        if (slotLeft > 0)
                        {
                            self.GetComponent<TableEntryHelper>().gameObjects[1].SetActive(true);
                            stylesSelected.Add(new Style(entry.jsonNode));
                            slotLeft--;
                        }
                    }
                    labelSlotLeft.text = slotLeft.ToString();
                    break;
            }
        }

        public void OnStrikeTableEntryInit(Model entry, List<UILabel> labels, List<UIButton> buttons, List<GameObject> gameObjects, GameObject self)
        {
            var style = new Style(entry.jsonNode);
            var level = gameController.player.GetStyleLevel(style);
            // 初始化顯示
            labels[0].text = style.Get<string>("name");
            labels[1].text = style.GetFunctionText(level);
            // Candidate rows use five labels: name, effect text, "LV. n", style type and mana
            // cost.
            labels[2].text = "LV. " + level.ToString();
            labels[3].text = style.Get<string>("styleType");
            labels[4].text = style.GetManaRequired(level).ToString();
            // 初始化進度條
            gameObjects[0].GetComponent<UIProgressBar>().value = (float)level / (float)style.maxLevel;
            // 初始化已選標記
            gameObjects[1].SetActive(gameController.player.GetStyleIsStrike(style));
            // 初始化按鈕
            var onTableEntrySelect = new EventDelegate(this, "OnTableEntrySelect");
            // Entry, row and kind are stored in the delegate's parameters in the order of
            // OnTableEntrySelect's arguments, so the click passes them through.
            onTableEntrySelect.parameters[0] = new EventDelegate.Parameter(entry);
            onTableEntrySelect.parameters[1] = new EventDelegate.Parameter(self);
            onTableEntrySelect.parameters[2] = new EventDelegate.Parameter("strike");
            buttons[0].onClick.Add(onTableEntrySelect);
        }

        public void OnSpellSelectionButtonClick()
        {
            OnSelectionButtonClick();
            spriteSelectionTitle.spriteName = "title_09";
            labelSlotLeft.transform.parent.gameObject.SetActive(false);
            // 刷新術法可置換列表
            var onTableEntryInit = new EventDelegate(this, "OnSpellTableEntryInit");
            var spellModels = new List<Model>();
            // Every spell the player has is listed, with no filter, unlike the strike and styles
            // lists.
            foreach (var spell in gameController.player.spells)
                spellModels.Add(new Model(spell.jsonNode));
            tableSelection.Init(spellModels, onTableEntryInit);
        }

        public void OnSpellTableEntryInit(Model entry, List<UILabel> labels, List<UIButton> buttons, List<GameObject> gameObjects, GameObject self)
        {
            var spell = new Spell(entry.jsonNode);
            var level = gameController.player.GetSpellLevel(spell);
            // Init display
            labels[0].text = spell.Get<string>("name");
            labels[1].text = spell.GetFunctionText(level);
            labels[2].text = "LV. " + level.ToString();
            // Spell rows use the same five-label prefab as style rows, so the type and mana labels
            // are blanked.
            labels[3].text = string.Empty;
            labels[4].text = string.Empty;
            // Init progress bar
            gameObjects[0].GetComponent<UIProgressBar>().value = (float)level / (float)spell.maxLevel;
            // Init selected indicator
            gameObjects[1].SetActive(gameController.player.GetSpellIsSelected(spell));
            // Init button
            var onTableEntrySelect = new EventDelegate(this, "OnTableEntrySelect");
            onTableEntrySelect.parameters[0] = new EventDelegate.Parameter(entry);
            onTableEntrySelect.parameters[1] = new EventDelegate.Parameter(self);
            onTableEntrySelect.parameters[2] = new EventDelegate.Parameter("spell");
            buttons[0].onClick.Add(onTableEntrySelect);
        }

        public void OnStylesSelectionButtonClick()
        {
            OnSelectionButtonClick();
            spriteSelectionTitle.spriteName = "title_08";
            // The slot counter is shown only in the styles overlay.
            labelSlotLeft.transform.parent.gameObject.SetActive(true);
            // 刷新招式可置換列表
            var onTableEntryInit = new EventDelegate(this, "OnStyleTableEntryInit");
            var styleModels = new List<Model>();
            // Candidates leave out any style flagged as strike.
            foreach (var style in gameController.player.styles.Where<Style>(s => !s.strike))
                styleModels.Add(new Model(style.jsonNode));
            // 初始化數值
            stylesSelected = new List<Style>();
            slotLeft = gameController.player.coreStyle;
            tableSelection.Init(styleModels, onTableEntryInit);
            // Written after Init so the label shows the count after the per-row seeding.
            labelSlotLeft.text = slotLeft.ToString();
        }

        public void OnStyleTableEntryInit(Model entry, List<UILabel> labels, List<UIButton> buttons, List<GameObject> gameObjects, GameObject self)
        {
            var style = new Style(entry.jsonNode);
            var level = gameController.player.GetStyleLevel(style);
            // 初始化顯示
            labels[0].text = style.Get<string>("name");
            labels[1].text = style.GetFunctionText(level);
            labels[2].text = "LV. " + level.ToString();
            labels[3].text = style.Get<string>("styleType");
            labels[4].text = style.GetManaRequired(level).ToString();
            // 初始化進度條
            gameObjects[0].GetComponent<UIProgressBar>().value = (float)level / (float)style.maxLevel;
            // 初始化已選標記
            gameObjects[1].SetActive(gameController.player.GetStyleSelected(style));
            // 初始化計數
            if (gameController.player.GetStyleSelected(style))
            {
                slotLeft--;
                stylesSelected.Add(style);
            }
            // 初始化按鈕
            var onTableEntrySelect = new EventDelegate(this, "OnTableEntrySelect");
            onTableEntrySelect.parameters[0] = new EventDelegate.Parameter(entry);
            onTableEntrySelect.parameters[1] = new EventDelegate.Parameter(self);
            onTableEntrySelect.parameters[2] = new EventDelegate.Parameter("styles");
            buttons[0].onClick.Add(onTableEntrySelect);
        }

        /// <summary>
        /// Each pick is applied only if it is non-null. stylesSelected stays null until the styles
        /// overlay has been opened, and each close of the overlay clears the picks.
        /// </summary>
        public void OnConfirmButtonClick()
        {
            gameController.buttonSoundController.PlayBtnOK2();
            if (strikeSelected != null)
                gameController.player.SetStyleStrike(strikeSelected);
            if (spellSelected != null)
                gameController.player.SetSpellSelected(spellSelected);
            if (stylesSelected != null)
            {
                // 取消選中招式
                foreach (var styleSelected in gameController.player.selectedStyles)
                    gameController.player.Set("styles." + styleSelected.id + ".selected", "false");
                // 設置選中招式
                foreach (var styleSelected in stylesSelected)
                    gameController.player.SetStyleSelected(styleSelected);
            }
            // Closing clears the picks before RefreshSelection redraws from the player, so the
            // panel shows what was applied.
            OnSelectionOverlayClose();
            RefreshSelection();
        }

        public void OpenInstruction()
        {
            // Opening clears onFinished before fading in. Without the Clear, a DisableInstruction
            // callback left from an earlier close would fire when the forward fade ends. Closing
            // adds that callback and plays in reverse, so the panel is deactivated only after the
            // fade-out.
            if (!objInstruction.activeSelf)
            {
                gameController.buttonSoundController.PlayBtnOK3();
                objInstruction.SetActive(true);
                objInstruction.GetComponent<TweenAlpha>().onFinished.Clear();
                objInstruction.GetComponent<TweenAlpha>().PlayForward();
            }
            else
            {
                gameController.buttonSoundController.PlayBtnBack();
                var callback = new EventDelegate.Callback(DisableInstruction);
                objInstruction.GetComponent<TweenAlpha>().onFinished.Add(new EventDelegate(callback));
                objInstruction.GetComponent<TweenAlpha>().PlayReverse();
            }
        }

        private void DisableInstruction()
        {
            objInstruction.SetActive(false);
        }
    }
}
