// Stand-in for the engine's scene file (the engine is not here): builds in code the objects and
// components that the game's scene holds and wires every field that the scripts read. Art is a
// placeholder (sprite names); sounds are clips with a length.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using WorkingHero.Controller;
using WorkingHero.Helper;

namespace WorkingHero.Start
{
    /// <summary>
    /// The scene: Build() creates it and returns the references the start and the tests use.
    /// Buttons are named after the method they call; rows are copies of prefabs kept under the
    /// inactive "Prefabs" object.
    /// </summary>
    public class Scene
    {
        /// <summary>
        /// References that Create fills in as it builds, for callers to reach the main scripts
        /// directly. Program uses Game and Battle in Look, Main in Boot and Look, and Notice in
        /// PollNotice.
        /// </summary>
        public GameController Game;
        public BattleController Battle;
        public MainController Main;
        public NoticeHelper Notice;
        public ADManager Ads;
        public FieldHelper Field;
        /// <summary>
        /// Objects that cover the whole screen (masks, popup backgrounds, full-screen pictures).
        /// While one shows, no button that comes before it in the hierarchy can be tapped.
        /// </summary>
        public List<GameObject> Covers = new List<GameObject>();

        /// <summary>
        /// Inactive root that holds the row prefabs, the district prefab and the atlases. Program's
        /// Objects still walks them, but Shows rejects anything not activeInHierarchy, so none of
        /// them can ever be tapped or printed.
        /// </summary>
        private GameObject prefabs;

        /// <summary>
        /// Each call makes a fresh Scene with an empty Covers list, so a second Boot in Program
        /// does not carry over covers from an earlier scene.
        /// </summary>
        public static Scene Build()
        {
            Scene scene = new Scene();
            scene.Create();
            return scene;
        }

        /// <summary>
        /// Creation order matters. Program's Tappable blocks every button that comes before a
        /// showing cover in the object list and is not under it. That is why the popup backgrounds
        /// precede the windows and the menu is built last. GameController is created early because
        /// Window wires each ClosePopup button to Game.
        /// </summary>
        private void Create()
        {
            // Camera.tag, like any Component.tag, sets the tag of the object it sits on.
            Obj(null, "Main Camera").AddComponent<Camera>().tag = "MainCamera";
            // Must exist before Row, Atlas and the District prefab are built, because they all put
            // their objects under it.
            prefabs = Obj(null, "Prefabs", false);
            GameObject root = Obj(null, "GameController");
            root.tag = "GameController";
            root.AddComponent<AudioSource>();
            // Both controllers sit on the same root object and point at each other through
            // gc.battleController and bc.gameController.
            GameController gc = Game = root.AddComponent<GameController>();
            BattleController bc = Battle = gc.battleController = root.AddComponent<BattleController>();
            bc.gameController = gc;
            // The three lists must exist before Bound and Bar run, since those add to gc.labels
            // and gc.sliders instead of creating the lists.
            gc.labels = new List<LabelHelper>();
            gc.sliders = new List<SliderHelper>();
            gc.popups = new List<GameObject>();
            // One button-sound object is shared by the game and the battle controllers.
            ButtonSoundController bs = gc.buttonSoundController = bc.buttonSoundController = Obj<ButtonSoundController>(root, "ButtonSound");
            bs.playSource = bs.gameObject.AddComponent<AudioSource>();
            // Every button sound field gets the same 0.3 s clip, so all taps sound alike here.
            bs.btnOK = bs.btnOK2 = bs.btnOK3 = bs.btnBack = bs.btnPurchase = bs.btnTurnPlayer = bs.btnTurnPlayer2 = bs.btnPush = Clip("button", 0.3f);
            BattleSoundController ss = bc.battleSoundController = Obj<BattleSoundController>(root, "BattleSound");
            ss.playSource = ss.gameObject.AddComponent<AudioSource>();
            // A one-element array gives the battle sounds a single effect source.
            ss.effectSource = new[] { ss.gameObject.AddComponent<AudioSource>() };
            ss.turnPlayer = ss.tigger1 = ss.turnPlayer3 = ss.tigger3 = Clip("battleSound", 0.5f);
            // Music clips carry only a name and a length in seconds; normalBg1, for example, lasts
            // 95 s.
            gc.normalBg1 = Clip("normalBg1", 95f);
            gc.normalBg2 = Clip("normalBg2", 80f);
            gc.fieldBg = Clip("fieldBg", 90f);
            gc.battleBg1 = Clip("battleBg1", 60f);
            gc.battleBg2 = Clip("battleBg2", 70f);

            GameObject ui = Obj(null, "UI Root");
            GameObject game = gc.objGamePanel = Obj(ui, "Game");

            // The places.
            gc.objOffice = Obj(game, "Office", false);
            gc.officeAction = Tween<TweenPosition>(gc.objOffice);
            // Each button's name is also the GameController method it calls. Typing `click
            // OfficeLeave` in Program finds the object named OfficeLeave and runs gc.OfficeLeave.
            Buttons(gc.objOffice, gc, "OfficeHea", "OpenPractice", "OfficeEntertain", "OfficeSocial", "OfficeLeave", "OpenTask", "OpenChallenge");
            gc.objHome = Obj(game, "Home", false);
            gc.homeAction = Tween<TweenPosition>(gc.objHome);
            // Hidden at the start, unlike the Home buttons built after it.
            gc.objHomeBannerUpgraded = Obj(gc.objHome, "BannerUpgraded", false);
            Label(gc.objHomeBannerUpgraded, "Label", "home_banner_upgraded");
            Buttons(gc.objHome, gc, "HomeRest", "OpenHomeHea", "OpenBook", "OpenEquipment", "OpenLearning", "OpenContest", "GoField", "StartComingSoonNotice");

            gc.objField = Obj(game, "Field", false);
            FieldHelper fh = Field = gc.objField.AddComponent<FieldHelper>();
            fh.objMap = Obj(gc.objField, "Map");
            // A null target adds no onClick delegate. The prefab sits under the inactive Prefabs
            // object, so it is never tappable itself.
            fh.objDistrictPrefab = Button(prefabs, "District", null);
            FieldDistrictHelper district = fh.objDistrictPrefab.AddComponent<FieldDistrictHelper>();
            district.button = fh.objDistrictPrefab.GetComponent<UIButton>();
            district.lblDistrictName = Label(fh.objDistrictPrefab, "Name");
            fh.objProgress = Obj(gc.objField, "Progress", false);
            fh.sliderProgress = fh.objProgress.AddComponent<UIProgressBar>();
            fh.lblProgress = Label(fh.objProgress, "Percent");
            // Runs after sliderProgress and lblProgress are set. Widgets only fills fields that
            // are still null, so those two get no duplicate child.
            Widgets(fh, gc.objField);
            // Explore is handled by the FieldHelper, while GoHome goes to the GameController.
            fh.objExploreButton = Button(gc.objField, "OnExploreClick", fh);
            Button(gc.objField, "GoHome", gc);

            gc.objBattle = Obj(game, "Battle", false);
            BuildBattle(gc, bc, gc.objBattle);
            // Built after all four places, so while the mask shows it blocks their buttons.
            gc.endDayMask = Cover(Obj<UISprite>(game, "EndDayMask", false).gameObject);

            // The popups: one background, then each window.
            GameObject popup = gc.popup = Obj(ui, "Popup", false);
            // The whole popup layer fades through a single alpha tween on its root.
            Tween<TweenAlpha>(popup);
            // The three backgrounds come before every window under Popup. While shown, they block
            // the places and the top bar but not the windows built after them.
            gc.popupBg = Cover(Obj<UISprite>(popup, "PopupBg", false).gameObject);
            gc.popupBgOffice = Cover(Obj<UISprite>(popup, "PopupBgOffice", false).gameObject);
            gc.popupBgField = Cover(Obj<UISprite>(popup, "PopupBgField", false).gameObject);
            // StyleRow has 4 labels, no objects and no button (-2). Both the Status and
            // BattleStatus tables share it as their prefab.
            GameObject styleRow = Row("StyleRow", 4, 0, -2);

            // Window returns the new window and also stores it in gc.popupStatus through the out
            // parameter. The helper goes on that window.
            PopupStatusHelper sh = Window(popup, "Status", out gc.popupStatus).AddComponent<PopupStatusHelper>();
            sh.statusTabs = Obj(gc.popupStatus, "Tabs");
            sh.selectionOverlay = Obj(gc.popupStatus, "Selection", false);
            sh.tableSelectedStyles = Table(sh.statusTabs, "SelectedStyles", styleRow);
            Buttons(sh.statusTabs, sh, "OnStrikeSelectionButtonClick", "OnSpellSelectionButtonClick", "OnStylesSelectionButtonClick", "OpenInstruction");
            sh.spriteSelectionTitle = Obj<UISprite>(sh.selectionOverlay, "Title");
            sh.labelSlotLeft = Label(Obj(sh.selectionOverlay, "SlotLeft"), "Count");
            // ChoiceRow has Label0..Label4 and Object0..Object1, with Object0 holding a
            // UIProgressBar. Its Button sits directly under the row (-1).
            sh.tableSelection = Table(sh.selectionOverlay, "Choices", Row("ChoiceRow", 5, 2, -1, 0));
            Buttons(sh.selectionOverlay, sh, "OnConfirmButtonClick", "OnSelectionOverlayClose");
            sh.objInstruction = Instruction(gc.popupStatus, sh);
            // Runs after tableSelectedStyles and spriteSelectionTitle are set. Widgets only
            // creates UILabel, UISprite or UIProgressBar children for fields still empty.
            Widgets(sh, sh.statusTabs);

            PopupBattleStatusHelper bh = Window(popup, "BattleStatus", out gc.popupBattleStatus).AddComponent<PopupBattleStatusHelper>();
            bh.tableSelectedStyles = Table(gc.popupBattleStatus, "SelectedStyles", styleRow);
            Button(gc.popupBattleStatus, "OpenInstruction", bh);
            Widgets(bh, gc.popupBattleStatus);
            // objInstruction is a GameObject field, which Widgets ignores, so calling Widgets
            // before Instruction here changes nothing.
            bh.objInstruction = Instruction(gc.popupBattleStatus, bh);

            // closable is false, so this window gets no ClosePopup button.
            PopupIncidentHelper ih = Window(popup, "Incident", out gc.popupIncident, false).AddComponent<PopupIncidentHelper>();
            ih.incidentTitle = Label(gc.popupIncident, "Title");
            ih.incidentDescription = Label(gc.popupIncident, "Description");
            ih.objIncidentOptions = Obj(gc.popupIncident, "Options");
            // OptionRow has one label and a Button under the row. Its TableEntryHelper gets the
            // extra key "name".
            GameObject optionRow = Row("OptionRow", 1, 0, -1);
            optionRow.GetComponent<TableEntryHelper>().keys.Add("name");
            Tween<TweenPosition>(optionRow);
            Tween<TweenAlpha>(optionRow);
            ih.tblIncidentOptions = Table(ih.objIncidentOptions, "Table", optionRow);
            ih.objIncidentResult = Obj(gc.popupIncident, "Result", false);
            Tween<TweenAlpha>(ih.objIncidentResult);
            ih.resultTitle = Label(ih.objIncidentResult, "Title");
            ih.resultDescription = Label(ih.objIncidentResult, "Description");
            Button(ih.objIncidentResult, "OnResultConfirmed", ih);
            // Created after Options and Result inside the incident window. While it shows, it
            // blocks their buttons, which come before it and are not under it.
            ih.mask = Cover(Obj<UISprite>(gc.popupIncident, "Mask", false).gameObject);

            PopupItemHelper ph = Window(popup, "Item", out gc.popupItem).AddComponent<PopupItemHelper>();
            // ItemRow has 5 labels and 3 objects, with the Button placed inside Object0 and no
            // bars.
            ph.tableShop = Table(gc.popupItem, "Shop", Row("ItemRow", 5, 3, 0));
            // The purchaser sits on the item window itself.
            ph.purchaser = gc.popupItem.AddComponent<IAPurchase>();

            // The Practice window's only button besides ClosePopup calls gc.OfficePractice.
            Button(Window(popup, "Practice", out gc.popupPractice), "OfficePractice", gc);
            // TaskRow has 3 labels and 2 objects, with the Button under the row and a bar in
            // Object0.
            Window(popup, "Task", out gc.popupTask).AddComponent<PopupTaskHelper>().table = Table(gc.popupTask, "Tasks", Row("TaskRow", 3, 2, -1, 0));
            PopupChallengeHelper ch = Window(popup, "Challenge", out gc.popupChallenge).AddComponent<PopupChallengeHelper>();
            // ChallengeRow has 3 labels and 2 objects, with the Button under the row and no bars.
            ch.table = Table(gc.popupChallenge, "Challenges", Row("ChallengeRow", 3, 2, -1));
            Widgets(ch, gc.popupChallenge);
            // ContestRow has 4 labels and 4 objects, with the Button inside Object3 and a bar in
            // Object0.
            Window(popup, "Contest", out gc.popupContest).AddComponent<PopupContestHelper>().table = Table(gc.popupContest, "Contests", Row("ContestRow", 4, 4, 3, 0));
            // BookRow has 5 labels and 2 objects, with the Button inside Object1 and a bar in
            // Object0.
            Window(popup, "Book", out gc.popupBook).AddComponent<PopupBookHelper>().table = Table(gc.popupBook, "Books", Row("BookRow", 5, 2, 1, 0));
            PopupEquipmentHelper eh = Window(popup, "Equipment", out gc.popupEquipment).AddComponent<PopupEquipmentHelper>();
            // EquipmentRow has the same layout as BookRow but with 4 labels.
            eh.table = Table(gc.popupEquipment, "Equipments", Row("EquipmentRow", 4, 2, 1, 0));
            Widgets(eh, gc.popupEquipment);

            PopupLearningHelper lh = Window(popup, "Learning", out gc.popupLearning).AddComponent<PopupLearningHelper>();
            // LearnRow has 5 labels and 4 objects, with the Button under the row and bars in
            // Object0 and Object3. All three learning tables share it.
            GameObject learnRow = Row("LearnRow", 5, 4, -1, 0, 3);
            lh.tableFoundation = Table(gc.popupLearning, "Foundations", learnRow);
            lh.tableSpell = Table(gc.popupLearning, "Spells", learnRow);
            lh.tableStyle = Table(gc.popupLearning, "Styles", learnRow);
            lh.skillInfo = Obj(gc.popupLearning, "SkillInfo");
            // The style sprite and the Selected panel start hidden, while the Empty prompt shows.
            lh.sprStyle = Obj<UISprite>(lh.skillInfo, "Style", false);
            lh.infoEmpty = Obj(lh.skillInfo, "Empty");
            Label(lh.infoEmpty, "Label", "請選擇要修習的項目");
            lh.infoSelected = Obj(lh.skillInfo, "Selected", false);
            // Runs after sprStyle is set, so Widgets does not add a second Style sprite. The rest
            // of the helper's widgets land under Selected.
            Widgets(lh, lh.infoSelected);
            Button(lh.infoSelected, "OnPurchase", lh);

            // EntertainmentRow has 2 labels, no objects and a Button under the row.
            Window(popup, "HomeHea", out gc.popupHomeHea).AddComponent<PopupEntertainmentHelper>().table = Table(gc.popupHomeHea, "Entertainments", Row("EntertainmentRow", 2, 0, -1));

            // The top bar: place, day, values, bars and the status icons.
            GameObject top = gc.topBar = Obj(ui, "TopBar");
            gc.lblLocation = Label(top, "Location");
            gc.lblDay = Label(top, "Day");
            // The round label exists but starts hidden.
            gc.lblRound = Label(top, "Round");
            gc.lblRound.gameObject.SetActive(false);
            gc.lblTitle = Label(top, "Title");
            // Program's Look prints every active bound label under the top bar as "key text", for
            // example "cash 100".
            Bound(gc, top, "Cash", "cash");
            Bound(gc, top, "Experience", "experience");
            // The bar group is itself a button calling DisplayBarValues, and all three bars are
            // built under it.
            gc.objBars = Button(top, "DisplayBarValues", gc);
            gc.healthbar = Bar(gc, gc.objBars, "HealthBar", "health", "血氣");
            gc.energybar = Bar(gc, gc.objBars, "EnergyBar", "energy", "精神");
            gc.objEnergyBar = gc.energybar.gameObject;
            // The mana bar's object starts hidden, while the health and energy bars show.
            gc.objManaBar = Bar(gc, gc.objBars, "ManaBar", "mana", "內力").gameObject;
            gc.objManaBar.SetActive(false);
            gc.objWorkStatus = Obj(top, "WorkStatus");
            gc.objPersonalStatus = Obj(top, "PersonalStatus");
            List<GameController.EffectDictionary> icons = new List<GameController.EffectDictionary>();
            string[] keys = { "workPerformance", "workExperience", "workRelation", "mood", "fitness", "workExistence" };
            string[] methods = { "DisplayWorkPerformance", "DisplayWorkExperience", "DisplayWorkRelation", "DisplayMood", "DisplayFitness", "DisplayExistence" };
            // keys and methods are parallel arrays of six. For example, i = 3 puts a DisplayMood
            // button under PersonalStatus (i >= 3) with sprite name "mood1".
            for (int i = 0; i < keys.Length; i++)
            {
                GameObject icon = Button(i < 3 ? gc.objWorkStatus : gc.objPersonalStatus, methods[i], gc);
                EffectHelper effect = icon.AddComponent<EffectHelper>();
                effect.iconSprite = icon.GetComponent<UISprite>();
                effect.iconSprite.spriteName = keys[i] + "1";
                // The icon carries a scale tween, and its Effect child sprite an alpha tween,
                // listed in effect.effects.
                effect.iconEffects = Tween<TweenScale>(icon);
                effect.effectSprite = Obj<UISprite>(icon, "Effect");
                effect.effects = new UITweener[] { Tween<TweenAlpha>(effect.effectSprite.gameObject) };
                icons.Add(new GameController.EffectDictionary { key = keys[i], value = effect });
            }
            // SetPrivate writes the non-public instance field named EffectList on the
            // GameController.
            SetPrivate(gc, "EffectList", icons);
            Button(top, "OpenInstruction", gc);
            GameObject corner = Obj(ui, "Buttons");
            gc.objStatusButton = Button(corner, "OpenStatus", gc);
            gc.objItemButton = Button(corner, "OpenItem", gc);

            gc.message = Obj(ui, "Message", false);
            // Both screen effects are visible sprites whose alpha tweens last 0.5 s and 1 s.
            gc.nextDayEffects = new UITweener[] { Tween<TweenAlpha>(Obj<UISprite>(ui, "NextDayEffect").gameObject, 0.5f) };
            gc.resetLocationEffects = new UITweener[] { Tween<TweenAlpha>(Obj<UISprite>(ui, "ResetLocationEffect").gameObject, 1f) };
            // Built after the top bar and corner buttons, so while it shows it blocks everything
            // created so far.
            gc.disableMask = Cover(Obj<UISprite>(ui, "DisableMask", false).gameObject);

            // The incident trigger: a frame that flashes until it is tapped.
            PopupTriggerIncidentHelper trigger = Obj<PopupTriggerIncidentHelper>(ui, "IncidentTrigger", false);
            // The trigger object starts hidden. Program's Look prints "incident!" while it is
            // active.
            gc.incidentTrigger = trigger.gameObject;
            trigger.Frame = Obj<UISprite>(trigger.gameObject, "Frame").gameObject;
            // The frame gets a color tween and a 0.2 s alpha tween.
            Tween<TweenColor>(trigger.Frame);
            Tween<TweenAlpha>(trigger.Frame, 0.2f);
            // The tappable part is both a button calling trigger.OnClick and a cover. While shown,
            // it blocks all earlier buttons, so the game below waits until it is tapped.
            trigger.FrameObject = Cover(Button(trigger.gameObject, "OnClick", trigger));
            // Used as the frame's blue color.
            trigger.blue = new Color(0.2f, 0.4f, 1f);

            // The notice, over a mask that takes the taps while it plays.
            GameObject noticeMask = Cover(Obj<UISprite>(ui, "NoticeMask", false).gameObject);
            NoticeHelper notice = Notice = gc.noticeHelper = Obj<NoticeHelper>(ui, "Notice");
            // The panel is the notice object itself. Program's PollNotice prints a notice only
            // while this object is active and the helper is playing.
            notice.noticePanel = notice.gameObject;
            // A notice (1.5 x 0.5 s) started while a place changes ends before the 1 s fade-in does.
            Tween<TweenPosition>(notice.gameObject, 0.5f);
            Tween<TweenAlpha>(notice.gameObject, 0.5f);
            notice.noticeBackground = Obj<UISprite>(notice.gameObject, "Background");
            notice.noticeText = Label(notice.gameObject, "Text");
            // The mask was made as a cover before the notice, so while it shows it takes every
            // earlier button's taps.
            notice.mask = noticeMask.GetComponent<UISprite>();

            ADManager ads = Ads = gc.adManager = Obj<ADManager>(ui, "ADManager");
            // The loading mask sits under the ad manager and blocks all earlier buttons while an
            // ad loads.
            ads.mask = Cover(Obj<UISprite>(ads.gameObject, "LoadingMask", false).gameObject);
            gc.um_ADHelper = ads.gameObject.AddComponent<UM_ADHelper>();

            // Full-screen pictures: the opening, the ending and the instruction.
            gc.openingPanel = Obj<UIPanel>(ui, "Opening");
            // At alpha 0, Program's Shows treats everything under this panel as hidden, so its
            // covers block nothing until the panel fades in.
            gc.openingPanel.alpha = 0f;
            gc.openingMask = Cover(Obj<UISprite>(gc.openingPanel.gameObject, "OpeningMask", false).gameObject);
            Tween<TweenAlpha>(gc.openingMask, 1f);
            // The slide is a button calling ChangeOpeningSlide and also a cover. Tappable skips a
            // cover when checking the button itself (c != go), so the slide can still be tapped.
            gc.openingSprite = Cover(Button(gc.openingPanel.gameObject, "ChangeOpeningSlide", gc));
            Tween<TweenAlpha>(gc.openingSprite, 1f);
            UISprite slide = gc.openingSprite.GetComponent<UISprite>();
            // The atlas lists three sprite names. The slide starts with an empty sprite name.
            slide.atlas = Atlas("OpeningAtlas", "opening01", "opening02", "opening03");
            slide.spriteName = string.Empty;
            Label(gc.openingSprite, "Label", "點擊繼續");
            Obj<UISprite>(gc.openingSprite, "Background");

            gc.endingPanel = Obj<UIPanel>(ui, "Ending");
            gc.endingPanel.alpha = 0f;
            // This mask is active but hidden by the panel's zero alpha, so it only blocks once the
            // ending panel fades in.
            gc.endingMask = Cover(Obj<UISprite>(gc.endingPanel.gameObject, "EndingMask").gameObject);
            Tween<TweenAlpha>(gc.endingMask, 2f);
            gc.endingSprite = Cover(Button(gc.endingPanel.gameObject, "ShowFinale", gc));
            Tween<TweenAlpha>(gc.endingSprite, 2f);
            Label(gc.endingSprite, "Label", "點擊繼續");
            // The finale picture starts inactive. Program's Look prints "finale" when it is active
            // and otherwise the ending sprite's name.
            gc.endingFinaleSprite = Cover(Button(gc.endingPanel.gameObject, "ExitToMainMenu", gc));
            gc.endingFinaleSprite.GetComponent<UISprite>().spriteName = "finale";
            gc.endingFinaleSprite.SetActive(false);

            gc.instructionPanel = Obj<UIPanel>(ui, "Instruction");
            gc.instructionPanel.alpha = 0f;
            // A tap on the instruction picture calls gc.OpenInstruction, the same method as the
            // top bar's button.
            gc.instructionSprite = Cover(Button(gc.instructionPanel.gameObject, "OpenInstruction", gc));
            Tween<TweenAlpha>(gc.instructionSprite, 0.5f);

            // The main menu, over everything.
            GameObject menu = Obj(ui, "Menu");
            MainController main = Main = gc.mainController = menu.AddComponent<MainController>();
            main.gameController = gc;
            // The menu panel is built last and shows from the start. At boot it blocks every
            // earlier button, leaving only StartGame, which lies under it.
            main.objMenuPanel = Cover(Obj<UISprite>(menu, "MenuPanel").gameObject);
            main.objMenuPanel.AddComponent<AudioSource>();
            Button(main.objMenuPanel, "StartGame", main);
            main.musicSlider = Obj<UISlider>(main.objMenuPanel, "MusicVolume");
            // Moving a slider runs its onChange list, which calls MainController's handler by
            // method name.
            main.musicSlider.onChange.Add(new EventDelegate(main, "OnMusicVolumeChanged"));
            main.soundSlider = Obj<UISlider>(main.objMenuPanel, "SoundVolume");
            main.soundSlider.onChange.Add(new EventDelegate(main, "OnSoundVolumeChanged"));
        }

        /// <summary>
        /// Builds the battle screen under gc.objBattle. It runs before the popups are made, so
        /// popup covers follow and block every battle button.
        /// </summary>
        private void BuildBattle(GameController gc, BattleController bc, GameObject battle)
        {
            bc.roundLabel = Label(battle, "Round");
            // The battle's lblLocation is the object named Opponent.
            bc.lblLocation = Label(battle, "Opponent");
            bc.lblTitle = Label(battle, "OpponentTitle");
            Button(battle, "OpenInstruction", gc);
            // These health and mana labels are bound too, but Program's Look lists only bound
            // labels under the top bar as values.
            bc.selfHealthLabel = Bound(gc, battle, "Health", "health");
            bc.selfManaLabel = Bound(gc, battle, "Mana", "mana");
            bc.opponentCharacter = Obj<UISprite>(battle, "OpponentCharacter");
            bc.opponentHealthBar = Obj<UIProgressBar>(battle, "OpponentHealthBar");
            // Each opponent bar carries a progress bar, a sprite and a 0.5 s fill tween. Look
            // prints the sprite's fillAmount as a rounded percent, so 0.456 prints as 46%.
            bc.opponentHealthBarSprite = bc.opponentHealthBar.gameObject.AddComponent<UISprite>();
            bc.opponentHealthBarTween = Tween<TweenFill>(bc.opponentHealthBar.gameObject, 0.5f);
            bc.opponentManaBar = Obj<UIProgressBar>(battle, "OpponentManaBar");
            bc.opponentManaBarSprite = bc.opponentManaBar.gameObject.AddComponent<UISprite>();
            bc.opponentManaBarTween = Tween<TweenFill>(bc.opponentManaBar.gameObject, 0.5f);
            // Three slot sprites, Slot0 to Slot2. Program's Slots reads the last digit of a slot's
            // name as quarter turns, so one named Slot2 prints @180.
            bc.selfStyleSlots = Slots(battle, "SelfStyles");
            bc.opponentStyleSlots = Slots(battle, "OpponentStyles");
            // One atlas under the key "npc", written into the private NpcAtlas list.
            SetPrivate(bc, "NpcAtlas", new List<BattleController.UIAtlasDictionary> { new BattleController.UIAtlasDictionary { key = "npc", value = Atlas("NpcAtlas") } });

            // The grid: nine cells, each with its marker as first child; a mask over them.
            GameObject grid = Obj(battle, "Grid");
            // Cells are named Cell1 to Cell9 from index i + 1. Look prints each one's animation
            // prefix if its animation is enabled and otherwise its sprite name, plus "*" when its
            // Marker is active.
            bc.cellHelpers = new CellHelper[9];
            for (int i = 0; i < 9; i++)
            {
                GameObject cell = Obj(grid, "Cell" + (i + 1));
                // The hidden Marker is created before anything else on the cell, so it is the
                // cell's first child.
                Tween<TweenRotation>(Obj<UISprite>(cell, "Marker", false).gameObject);
                cell.AddComponent<UISprite>();
                cell.AddComponent<UISpriteAnimation>();
                cell.AddComponent<BoxCollider>();
                cell.AddComponent<UIButton>();
                cell.AddComponent<UIEventTrigger>();
                Tween<TweenScale>(cell);
                bc.cellHelpers[i] = cell.AddComponent<CellHelper>();
            }
            // The grid mask follows the grid, so while it shows the nine cells and the earlier
            // OpenInstruction button cannot be tapped.
            bc.gridMask = Cover(Obj<UISprite>(battle, "GridMask", false).gameObject);
            Tween<TweenAlpha>(bc.gridMask, 0.2f);
            bc.gridHelper = Obj<BattleUIHelper>(battle, "GridEffect");
            bc.gridHelper.playPos = Tween<TweenPosition>(bc.gridHelper.gameObject);
            bc.gridHelper.playAlpha = Tween<TweenAlpha>(bc.gridHelper.gameObject);

            // The battle start banner starts hidden, and its label scales in over 1 s.
            bc.startBattleHelper = Obj<StartBattleHelper>(battle, "StartBattle", false);
            Tween<TweenScale>(Label(bc.startBattleHelper.gameObject, "Label", "開戰").gameObject, 1f);
            bc.RoundHelper = Obj<BattleRoundHelper>(battle, "RoundEffect");
            // The round effect plays a single 0.5 s scale tween.
            bc.RoundHelper.plays = new UITweener[] { Tween<TweenScale>(bc.RoundHelper.gameObject, 0.5f) };
            BattleSkillEffectHelper skill = bc.battleSkillEffectHelper = Obj<BattleSkillEffectHelper>(battle, "SkillEffect");
            // The skill banner's background and label each slide in over 1 s.
            skill.tweenBg = Tween<TweenPosition>(Obj<UISprite>(skill.gameObject, "Background").gameObject, 1f);
            skill.skillLabel = Obj<UISprite>(skill.gameObject, "Skill");
            skill.tweenLabel = Tween<TweenPosition>(skill.skillLabel.gameObject, 1f);

            BattleAttackEffectHelper hit = bc.battleAttackEffectHelper = Obj<BattleAttackEffectHelper>(battle, "AttackEffect");
            GameObject enemy = bc.opponentCharacter.gameObject;
            // The opponent sprite gets a color tween and two position tweens, of which only the
            // first is kept as enemyPos.
            hit.enemyColor = Tween<TweenColor>(enemy);
            hit.enemyPos = Tween<TweenPosition>(enemy);
            Tween<TweenPosition>(enemy);
            GameObject player = Obj(hit.gameObject, "Player");
            // The Player object likewise gets two position tweens, and only the first is stored.
            hit.playerHitPos = Tween<TweenPosition>(player);
            Tween<TweenPosition>(player);
            hit.playerHitAlpha = Tween<TweenAlpha>(Obj<UISprite>(hit.gameObject, "PlayerHit", false).gameObject);
            hit.playerManaAlpha = Tween<TweenAlpha>(Obj<UISprite>(hit.gameObject, "PlayerMana", false).gameObject);
            // The four damage and mana numbers start hidden, each with scale and alpha tweens.
            hit.enemyHpText = Popping(hit.gameObject, "EnemyHp");
            hit.playerHpText = Popping(hit.gameObject, "PlayerHp");
            hit.playerManaText = Popping(hit.gameObject, "PlayerManaGain");
            hit.comManaText = Popping(hit.gameObject, "EnemyManaGain");
            // The hit, miss and critical effects are hidden sprites with a frame animation.
            hit.enemyHitEffect = Animation(hit.gameObject, "EnemyHitEffect");
            hit.playerMissEffect = Animation(hit.gameObject, "PlayerMiss");
            hit.enemyMissEffect = Animation(hit.gameObject, "EnemyMiss");
            hit.playerCritHitEffect = Animation(hit.gameObject, "PlayerCritHit");
            hit.enemyCritHitEffect = Animation(hit.gameObject, "EnemyCritHit");

            bc.objBattleEnd = Obj(battle, "BattleEnd", false);
            // Both results live under the hidden BattleEnd object, each hidden itself with a 1 s
            // scale tween.
            foreach (string result in new[] { "Victory", "Defeated" })
            {
                BattleEndEffectHelper end = Obj<BattleEndEffectHelper>(bc.objBattleEnd, result, false);
                end.plays = new UITweener[] { Tween<TweenScale>(end.gameObject, 1f) };
                Label(end.gameObject, "Label", result == "Victory" ? "勝利" : "敗北");
            }
            // The black mask is stored as a Transform and is not a cover, so it never blocks taps.
            gc.blackMask = Obj<UISprite>(battle, "BlackMask").transform;
            Tween<TweenAlpha>(gc.blackMask.gameObject);
            // Created after the grid mask, so these two buttons stay tappable while it shows.
            Buttons(battle, bc, "OpenOpponentStatusPopup", "QuitBattle");
        }

        // ---- small builders ----

        private static GameObject Obj(GameObject parent, string name, bool active = true)
        {
            GameObject go = new GameObject(name);
            // With a null parent, the object stays a root.
            if (parent != null)
                go.transform.parent = parent.transform;
            // Deactivation comes after parenting. A child of an active parent is then inactive in
            // the hierarchy only through its own flag.
            if (!active)
                go.SetActive(false);
            return go;
        }

        private static T Obj<T>(GameObject parent, string name, bool active = true) where T : Component
        {
            // The new object's component is returned, not the object. Callers use .gameObject to
            // get the object back.
            return Obj(parent, name, active).AddComponent<T>();
        }

        private static UILabel Label(GameObject parent, string name, string text = "")
        {
            UILabel label = Obj<UILabel>(parent, name);
            // The default text is empty, and Program's Texts skips empty labels.
            label.text = text;
            return label;
        }

        /// <summary>An idle tween (as a scene's tweens are until something plays them).</summary>
        private static T Tween<T>(GameObject go, float duration = 0.3f) where T : UITweener
        {
            T tween = go.AddComponent<T>();
            tween.duration = duration;
            // A disabled tween does nothing until a script plays it. The default duration is 0.3
            // s.
            tween.enabled = false;
            return tween;
        }

        /// <summary>A sprite with a collider and a button whose onClick calls target's method of its name.</summary>
        private static GameObject Button(GameObject parent, string name, MonoBehaviour target)
        {
            GameObject go = Obj(parent, name);
            // The sprite is named after the button. Program's Greyed reads this sprite's color,
            // and a button counts as greyed when red, green and blue are all below 0.5.
            go.AddComponent<UISprite>().spriteName = name;
            go.AddComponent<BoxCollider>();
            UIButton button = go.AddComponent<UIButton>();
            // Row and District prefabs pass null, so their buttons get no handler here.
            if (target != null)
                button.onClick.Add(new EventDelegate(target, name));
            return go;
        }

        private static void Buttons(GameObject parent, MonoBehaviour target, params string[] names)
        {
            // Buttons come out in the order given, which is their order in the hierarchy.
            foreach (string name in names)
                Button(parent, name, target);
        }

        private GameObject Cover(GameObject go)
        {
            // Buttons already have a collider, so a button used as a cover does not get a second
            // one.
            if (go.GetComponent<BoxCollider>() == null)
                go.AddComponent<BoxCollider>();
            // The object is only registered here. Whether it blocks taps depends on Program's
            // Shows at tap time.
            Covers.Add(go);
            // Returning the same object allows chained assignments such as gc.popupBg =
            // Cover(...).
            return go;
        }

        /// <summary>A label showing a player value, refreshed by the player model.</summary>
        private static UILabel Bound(GameController gc, GameObject parent, string name, string key)
        {
            UILabel label = Label(parent, name);
            LabelHelper helper = label.gameObject.AddComponent<LabelHelper>();
            helper.label = label;
            helper.propertyKey = key;
            // Every bound label, in the top bar or elsewhere, joins the same gc.labels list.
            gc.labels.Add(helper);
            return label;
        }

        /// <summary>A bar of key over key + "Max" with its value label and caption.</summary>
        private static BarEffectHelper Bar(GameController gc, GameObject parent, string name, string key, string caption)
        {
            GameObject go = Obj(parent, name);
            SliderHelper slider = go.AddComponent<SliderHelper>();
            slider.slider = go.AddComponent<UIProgressBar>();
            slider.propertyKey = key;
            // For key "health" the bar reads health over healthMax.
            slider.propertyBaseKey = key + "Max";
            gc.sliders.Add(slider);
            BarEffectHelper bar = go.AddComponent<BarEffectHelper>();
            bar.slider = slider;
            bar.LabelText = Label(go, "Caption", caption);
            // The value text is itself a bound label, so it is also added to gc.labels and shown
            // by Look under the top bar.
            bar.barText = Bound(gc, go, "Value", key);
            return bar;
        }

        /// <summary>A popup window (inactive, fading in) under the popup, with a ClosePopup button when Escape may close it.</summary>
        private GameObject Window(GameObject popup, string name, out GameObject window, bool closable = true)
        {
            // Windows start inactive under Popup.
            window = Obj(popup, name, false);
            Tween<TweenAlpha>(window);
            // The ClosePopup button targets Game, so Game must already be set. Create sets it
            // before any Window call.
            if (closable)
                Button(window, "ClosePopup", Game);
            return window;
        }

        /// <summary>A popup's help page, hidden, toggled by its OpenInstruction buttons.</summary>
        private static GameObject Instruction(GameObject window, MonoBehaviour target)
        {
            GameObject page = Obj<UISprite>(window, "Instruction", false).gameObject;
            Tween<TweenAlpha>(page);
            // The page's own OpenInstruction button calls the window's helper, not the
            // GameController.
            Button(page, "OpenInstruction", target);
            return page;
        }

        private static TableHelper Table(GameObject parent, string name, GameObject rowPrefab)
        {
            TableHelper table = Obj<TableHelper>(parent, name);
            // The UITable sits on the same object as the TableHelper.
            table.table = table.gameObject.AddComponent<UITable>();
            table.objTableEntryPrefab = rowPrefab;
            return table;
        }

        /// <summary>
        /// A row prefab: labels Label0.., gameObjects Object0.. (those in bars hold a
        /// UIProgressBar) and one Button under the row (buttonIn -1), under gameObjects[buttonIn],
        /// or none (-2).
        /// </summary>
        private GameObject Row(string name, int labels, int objects, int buttonIn, params int[] bars)
        {
            // Rows are built under the inactive Prefabs object.
            GameObject row = Obj(prefabs, name);
            TableEntryHelper entry = row.AddComponent<TableEntryHelper>();
            for (int i = 0; i < labels; i++)
                entry.labels.Add(Label(row, "Label" + i));
            for (int i = 0; i < objects; i++)
            {
                entry.gameObjects.Add(Obj(row, "Object" + i));
                // Bar indexes name objects, so an index not below objects adds nothing.
                if (Array.IndexOf(bars, i) >= 0)
                    entry.gameObjects[i].AddComponent<UIProgressBar>();
            }
            // Only -2 skips the button. For example, Row("ItemRow", 5, 3, 0) places its Button
            // inside Object0.
            if (buttonIn > -2)
                entry.buttons.Add(Button(buttonIn < 0 ? row : entry.gameObjects[buttonIn], "Button", null).GetComponent<UIButton>());
            return row;
        }

        /// <summary>Creates a child named after each public UILabel, UISprite or UIProgressBar field still empty.</summary>
        private static void Widgets(MonoBehaviour helper, GameObject parent)
        {
            foreach (FieldInfo field in helper.GetType().GetFields())
            {
                // Only public fields whose type is exactly one of the three widget types, and
                // still null, are filled. Each gets a new child named after the field.
                if (field.GetValue(helper) == null && (field.FieldType == typeof(UILabel) || field.FieldType == typeof(UISprite) || field.FieldType == typeof(UIProgressBar)))
                    field.SetValue(helper, Obj(parent, field.Name).AddComponent(field.FieldType));
            }
        }

        private static UISprite[] Slots(GameObject parent, string name)
        {
            GameObject group = Obj(parent, name);
            UISprite[] slots = new UISprite[3];
            // Each slot gets an alpha tween and a scale tween.
            for (int i = 0; i < 3; i++)
            {
                slots[i] = Obj<UISprite>(group, "Slot" + i);
                Tween<TweenAlpha>(slots[i].gameObject);
                Tween<TweenScale>(slots[i].gameObject);
            }
            return slots;
        }

        /// <summary>A hidden number that pops up with its tweens.</summary>
        private static UILabel Popping(GameObject parent, string name)
        {
            UILabel label = Label(parent, name);
            Tween<TweenScale>(label.gameObject);
            Tween<TweenAlpha>(label.gameObject);
            // Deactivated last, after the tweens are added.
            label.gameObject.SetActive(false);
            return label;
        }

        private static UISpriteAnimation Animation(GameObject parent, string name)
        {
            GameObject go = Obj<UISprite>(parent, name, false).gameObject;
            // The animation sits on a hidden sprite object and is returned for the caller to
            // store.
            return go.AddComponent<UISpriteAnimation>();
        }

        private UIAtlas Atlas(string name, params string[] sprites)
        {
            UIAtlas atlas = Obj<UIAtlas>(prefabs, name);
            foreach (string sprite in sprites)
                atlas.spriteList.Add(new UISpriteData { name = sprite });
            return atlas;
        }

        private static AudioClip Clip(string name, float length)
        {
            // The clip has only a name and a length.
            return new AudioClip { name = name, length = length };
        }

        /// <summary>Fills a private serialized field, as the engine's scene loader does.</summary>
        private static void SetPrivate(object target, string field, object value)
        {
            // If the type has no such non-public instance field, GetField returns null and
            // SetValue throws a NullReferenceException.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
