// Stand-in for the engine's player loop and input (the engine is not here): builds the scene, runs
// the frames, and reads the player's typed commands (the console is the screen and the hands).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using WorkingHero.Controller;
using WorkingHero.Helper;

namespace WorkingHero.Start
{
    public static class Program
    {
        /// <summary>The scene that the commands act on (set by Boot).</summary>
        public static Scene Scene;

        private static readonly StringBuilder output = new StringBuilder();
        private static bool noticeShowing;
        private static string noticeText;
        private static bool quit;

        static void Main()
        {
            // The PlayerPrefs file is the engine stand-in's setting (PLAYERPREFS_PATH).
            Console.Write(Boot(Environment.GetEnvironmentVariable("SAVE_URL")));
            string line;
            while (!quit && !Host.QuitRequested && (line = Console.ReadLine()) != null)
                Console.Write(Run(line));
            if (!quit && !Host.QuitRequested)
            {
                Host.SetFocus(false);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Builds the scene, points the save upload at saveUrl (default http://127.0.0.1:8787/save)
        /// and runs the first frames, which open the menu. Returns what they printed.
        /// </summary>
        public static string Boot(string saveUrl = null)
        {
            Host.FrameEnd -= PollNotice;
            Host.FrameEnd += PollNotice;
            Host.AdShown -= ShowAd;
            Host.AdShown += ShowAd;
            output.Clear();
            noticeShowing = false;
            quit = false;
            Scene = Scene.Build();
            Scene.Main.uploadUrl = string.IsNullOrEmpty(saveUrl) ? "http://127.0.0.1:8787/save" : saveUrl;
            Host.RunUntilIdle();
            return Flush();
        }

        /// <summary>
        /// Runs one typed line and then the game until what it started has finished; returns what
        /// it printed. Commands joined by ';' follow each other one frame apart (a quick double
        /// tap or double Escape).
        /// </summary>
        public static string Run(string line)
        {
            string[] commands = line.Split(';');
            bool acted = false;
            for (int i = 0; i < commands.Length; i++)
            {
                if (i > 0)
                    Host.Step(0.05f);
                try
                {
                    acted |= Do(commands[i].Trim());
                }
                catch (Exception ex)
                {
                    // As in the engine, a failing handler is logged and the game goes on.
                    Exception error = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    Host.Exceptions.Add(error);
                    Debug.LogError(error);
                    acted = true;
                }
            }
            // Looking (or a mistyped command) starts nothing, so no game time passes for it.
            if (acted && !quit)
                Host.RunUntilIdle();
            return Flush();
        }

        /// <summary>Runs one command; false when it cannot have started anything (look, a typo).</summary>
        private static bool Do(string command)
        {
            string[] words = command.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.Length > 0 ? words[0] : string.Empty;
            string arg = words.Length > 1 ? words[1].Trim() : string.Empty;
            switch (verb)
            {
                case "":
                    return false;
                case "look":
                    Look();
                    return false;
                case "click":
                    GameObject button = FindButton(arg);
                    if (button == null)
                        output.AppendLine("nothing to tap: " + arg);
                    else
                        Tap(button);
                    break;
                case "key":
                    KeyCode key;
                    if (Enum.TryParse(arg, true, out key))
                        Host.PressKey(key);
                    else
                        output.AppendLine("no key " + arg);
                    break;
                case "focus":
                    Host.SetFocus(arg != "off");
                    break;
                case "set":
                    string[] parts = arg.Split(' ');
                    float value;
                    GameObject bar = Find(parts[0], g => g.activeInHierarchy && g.GetComponent<UIProgressBar>() != null);
                    if (bar == null || parts.Length < 2 || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        output.AppendLine("cannot set " + arg);
                    else
                        bar.GetComponent<UIProgressBar>().value = value;
                    break;
                case "wait":
                    float seconds;
                    if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                        Host.Wait(seconds);
                    break;
                case "quit":
                    // Closing the window: it loses focus, then the program ends and the engine
                    // writes PlayerPrefs, as it does on quitting.
                    Host.SetFocus(false);
                    PlayerPrefs.Save();
                    quit = true;
                    break;
                default:
                    output.AppendLine("commands: look, click NAME, key escape, focus off|on, set NAME VALUE, wait SECONDS, quit");
                    return false;
            }
            return true;
        }

        /// <summary>A tap: the button's and the event trigger's onClick run.</summary>
        public static void Tap(GameObject go)
        {
            foreach (UIButton button in go.GetComponents<UIButton>())
                EventDelegate.Execute(button.onClick);
            foreach (UIEventTrigger trigger in go.GetComponents<UIEventTrigger>())
                EventDelegate.Execute(trigger.onClick);
        }

        /// <summary>
        /// The button that `click name` taps: a tappable one named so (or whose path ends with the
        /// '/'-separated names, ancestors in between allowed), else the first tappable button under
        /// an active object of that name. Null when there is none.
        /// </summary>
        public static GameObject FindButton(string name)
        {
            List<GameObject> all = Objects();
            GameObject hit = all.FirstOrDefault(g => Matches(g, name) && Tappable(g, all));
            if (hit != null)
                return hit;
            foreach (GameObject parent in all.Where(g => g.activeInHierarchy && Matches(g, name)))
            {
                hit = all.FirstOrDefault(g => Below(g, parent) && Tappable(g, all));
                if (hit != null)
                    return hit;
            }
            return null;
        }

        /// <summary>The buttons the player can tap now, in the order of the hierarchy.</summary>
        public static List<GameObject> TappableButtons()
        {
            List<GameObject> all = Objects();
            return all.Where(g => Tappable(g, all)).ToList();
        }

        /// <summary>
        /// A button can be tapped when it is active, its collider (if any) is on, no panel above it
        /// is faded out, and no showing cover comes after it in the hierarchy (drawn over it).
        /// </summary>
        private static bool Tappable(GameObject go, List<GameObject> all)
        {
            if (go.GetComponent<UIButton>() == null && go.GetComponent<UIEventTrigger>() == null)
                return false;
            if (!Shows(go))
                return false;
            int index = all.IndexOf(go);
            return !Scene.Covers.Any(c => c != go && !Below(go, c) && Shows(c) && all.IndexOf(c) > index);
        }

        private static bool Shows(GameObject go)
        {
            if (!go.activeInHierarchy)
                return false;
            BoxCollider collider = go.GetComponent<BoxCollider>();
            if (collider != null && !collider.enabled)
                return false;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                UIPanel panel = t.GetComponent<UIPanel>();
                if (panel != null && panel.alpha < 0.001f)
                    return false;
            }
            return true;
        }

        /// <summary>Prints what the screen shows.</summary>
        private static void Look()
        {
            GameController gc = Scene.Game;
            bool menu = Scene.Main.objMenuPanel.activeInHierarchy;
            if (menu)
                output.AppendLine("menu");
            if (gc.topBar.activeInHierarchy && !menu)
            {
                output.AppendLine("place: " + gc.lblLocation.text + "   day: " + gc.lblDay.text + "   title: " + gc.lblTitle.text);
                output.AppendLine("values: " + string.Join("  ", gc.labels.Where(h => h.gameObject.activeInHierarchy && Below(h.gameObject, gc.topBar)).Select(h => h.propertyKey + " " + h.GetComponent<UILabel>().text)));
                if (gc.effectList != null)
                    output.AppendLine("icons: " + string.Join("  ", gc.effectList.Values.Select(e => e.iconSprite.spriteName)));
            }
            foreach (GameObject place in new[] { gc.objOffice, gc.objHome, gc.objField, gc.objBattle }.Where(p => p.activeInHierarchy))
                Texts(place, "  ");
            if (gc.objBattle.activeInHierarchy)
            {
                BattleController bc = Scene.Battle;
                output.AppendLine("  opponent health " + Percent(bc.opponentHealthBarSprite.fillAmount) + "  mana " + Percent(bc.opponentManaBarSprite.fillAmount));
                output.AppendLine("  styles: " + Slots(bc.selfStyleSlots) + "   opponent styles: " + Slots(bc.opponentStyleSlots));
                output.AppendLine("  grid: " + string.Join("  ", bc.cellHelpers.Select(c => c.name + " " + (c.GetComponent<UISpriteAnimation>().enabled ? c.GetComponent<UISpriteAnimation>().namePrefix : c.GetComponent<UISprite>().spriteName) + (c.marker.activeSelf ? "*" : string.Empty))));
            }
            GameObject window = gc.popup.activeInHierarchy ? gc.popups.FirstOrDefault(p => p.activeSelf) : null;
            if (window != null)
            {
                output.AppendLine("popup: " + window.name);
                Texts(window, "  ");
            }
            if (gc.incidentTrigger.activeInHierarchy)
                output.AppendLine("incident!");
            if (gc.openingPanel.alpha > 0f)
                output.AppendLine("opening: " + gc.openingSprite.GetComponent<UISprite>().spriteName);
            if (gc.endingPanel.alpha > 0f)
                output.AppendLine(gc.endingFinaleSprite.activeSelf ? "finale" : "ending: " + gc.endingSprite.GetComponent<UISprite>().spriteName);
            if (gc.instructionPanel.alpha > 0f)
                output.AppendLine("instruction: " + gc.instructionSprite.GetComponent<UISprite>().spriteName);
            List<UISlider> sliders = Objects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<UISlider>()).ToList();
            if (sliders.Count > 0)
                output.AppendLine("sliders: " + string.Join("  ", sliders.Select(s => s.name + " " + s.value.ToString("0.00", CultureInfo.InvariantCulture))));
            List<GameObject> buttons = TappableButtons();
            List<string> names = buttons.Select(ButtonName).ToList();
            output.AppendLine("buttons: " + string.Join("  ", names.Select((n, i) => (names.Count(m => m == n) > 1 ? buttons[i].transform.parent.name + "/" + n : n) + (Greyed(buttons[i]) ? " (greyed)" : string.Empty))));
        }

        /// <summary>Prints the active labels under root; a table row's labels go on one line.</summary>
        private static void Texts(GameObject root, string indent)
        {
            foreach (Transform child in Children(root))
            {
                GameObject go = child.gameObject;
                if (!go.activeSelf)
                    continue;
                UILabel label = go.GetComponent<UILabel>();
                if (go.GetComponent<TableEntryHelper>() != null)
                    output.AppendLine(indent + go.name + ": " + string.Join(" | ", go.GetComponentsInChildren<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)).Select(l => l.text)));
                else
                {
                    if (label != null && !string.IsNullOrEmpty(label.text))
                        output.AppendLine(indent + go.name + ": " + label.text);
                    Texts(go, indent);
                }
            }
        }

        private static string ButtonName(GameObject go)
        {
            Transform row = go.transform;
            while (row != null && row.GetComponent<TableEntryHelper>() == null)
                row = row.parent;
            return row != null && row.gameObject != go ? row.name + "/" + go.name : go.name;
        }

        /// <summary>The shown style icons: the pattern's sprite and how far it is turned (the slot's name ends with the quarter turns).</summary>
        private static string Slots(UISprite[] slots)
        {
            return string.Join(" ", slots.Where(s => s.gameObject.activeSelf).Select(s => s.spriteName + "@" + (s.name[s.name.Length - 1] - '0') * 90));
        }

        private static bool Greyed(GameObject go)
        {
            UISprite sprite = go.GetComponent<UISprite>();
            return sprite != null && sprite.color.r < 0.5f && sprite.color.g < 0.5f && sprite.color.b < 0.5f;
        }

        private static string Percent(float value)
        {
            return ((int)Math.Round(value * 100)) + "%";
        }

        private static void PollNotice()
        {
            if (Scene == null || Scene.Notice == null || Scene.Notice.noticeText == null)
                return;
            bool showing = Scene.Notice.isPlaying && Scene.Notice.noticePanel.activeInHierarchy;
            string text = Scene.Notice.noticeText.text;
            if (showing && (!noticeShowing || text != noticeText))
                output.AppendLine("notice: " + text);
            noticeShowing = showing;
            noticeText = text;
        }

        private static void ShowAd(string placement)
        {
            output.AppendLine("ad: " + placement);
        }

        private static string Flush()
        {
            string text = output.ToString();
            output.Clear();
            return text;
        }

        // ---- the hierarchy ----

        private static List<GameObject> Objects()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (GameObject root in Host.Roots)
                Collect(root, all);
            return all;
        }

        private static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in Children(go))
                Collect(child.gameObject, all);
        }

        private static IEnumerable<Transform> Children(GameObject go)
        {
            for (int i = 0; i < go.transform.childCount; i++)
                yield return go.transform.GetChild(i);
        }

        private static bool Below(GameObject go, GameObject ancestor)
        {
            for (Transform t = go.transform.parent; t != null; t = t.parent)
            {
                if (t.gameObject == ancestor)
                    return true;
            }
            return false;
        }

        /// <summary>name is the object's name, or names separated by '/' of it and some of its ancestors in order.</summary>
        private static bool Matches(GameObject go, string name)
        {
            string[] names = name.Split('/');
            if (go.name != names[names.Length - 1])
                return false;
            Transform t = go.transform.parent;
            for (int i = names.Length - 2; i >= 0; i--)
            {
                while (t != null && t.name != names[i])
                    t = t.parent;
                if (t == null)
                    return false;
                t = t.parent;
            }
            return true;
        }

        private static GameObject Find(string name, Func<GameObject, bool> filter)
        {
            return Objects().FirstOrDefault(g => Matches(g, name) && filter(g));
        }
    }
}
