// Stand-in for UnityEngine's Time, Input, Application, Debug, SystemInfo, Resources, audio, colliders, Camera and attributes (the engine is not here), written from this project's calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>The frame's game time, set by Host.Step.</summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode
    {
        Escape = 27
    }

    /// <summary>Keys come from Host.PressKey and count as pressed during the next frame.</summary>
    public static class Input
    {
        private static HashSet<KeyCode> pending = new HashSet<KeyCode>();
        private static HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        internal static void Press(KeyCode key)
        {
            pending.Add(key);
        }

        internal static void BeginFrame()
        {
            down = pending;
            pending = new HashSet<KeyCode>();
        }

        internal static void EndFrame()
        {
            down.Clear();
        }

        internal static void Clear()
        {
            pending.Clear();
            down.Clear();
        }
    }

    public static class Application
    {
        /// <summary>Writes PlayerPrefs (as the engine does on quitting) and sets Host.QuitRequested.</summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            Host.QuitRequested = true;
        }
    }

    /// <summary>Writes to standard error.</summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }

    public static class SystemInfo
    {
        private static string id;

        /// <summary>This machine's id (/etc/machine-id, else the machine name); the same on every run.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (id == null)
                {
                    try
                    {
                        id = File.ReadAllText("/etc/machine-id").Trim();
                    }
                    catch (Exception)
                    {
                        id = "";
                    }
                    if (id.Length == 0)
                        id = Environment.MachineName;
                }
                return id;
            }
        }
    }

    public class TextAsset : Object
    {
        private readonly string text_;

        public TextAsset(string text)
        {
            text_ = text;
        }

        public string text
        {
            get { return text_; }
        }
    }

    public static class Resources
    {
        /// <summary>
        /// A TextAsset from Resources/&lt;path&gt;.json beside the program; null when there is
        /// none.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(TextAsset) && typeof(T) != typeof(Object))
                return null;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path) + ".json";
            if (!File.Exists(file))
                return null;
            TextAsset asset = new TextAsset(File.ReadAllText(file));
            asset.name = Path.GetFileNameWithoutExtension(file);
            return (T)(Object)asset;
        }
    }

    /// <summary>A sound; only its length is known (60 s unless set).</summary>
    public class AudioClip : Object
    {
        public float length = 60f;
    }

    /// <summary>Keeps its state; nothing is heard.</summary>
    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public AudioClip clip;

        public void Play()
        {
        }

        public void Stop()
        {
        }
    }

    public class BoxCollider : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged "MainCamera" on an active object, or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject root in Host.Roots)
                {
                    foreach (Camera camera in root.GetComponentsInChildren<Camera>())
                    {
                        if (camera.enabled && camera.tag == "MainCamera")
                            return camera;
                    }
                }
                return null;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    /// <summary>Names a method for the editor's menu; nothing here reads it.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }
}
