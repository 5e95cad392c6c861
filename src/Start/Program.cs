// The start: what Unity's first scene would have started. It sets the data folder, registers the scene builders
// and prefabs, makes the first scene (a GameObject with ReviewScreenBehaviour, which loads "Managers") and runs
// the engine stand-in's loop until Application.Quit, or --frames N.
// Options: --data DIR (default ./data), --frames N, --keys FILE (lines "FRAME KEY": KEY pressed on that frame, and
// "FRAME pointer X Y": the pointer moved there, in the screen's units),
// --slot N (once the main menu is up, slot N is played: loaded into the town, a new game if it was never saved),
// --scene NAME (once the main menu is up, the developer scene NAME opens in its place, e.g. RoomEditor),
// --debug (GameManager.debug: the debug shortcuts, and the console panel that BackQuote opens),
// --tutorial N (once the main menu is up, slot N is played as a new game starts: the tutorial's next scene not yet
// played, from the intro; the town once the tutorial has been played).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = "data", keys = null, scene = null;
            bool debug = false;
            int frames = -1, slot = -1, tutorial = -1;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--data": data = args[++i]; break;
                    case "--frames": frames = int.Parse(args[++i]); break;
                    case "--keys": keys = args[++i]; break;
                    case "--slot": slot = int.Parse(args[++i]); break;
                    case "--scene": scene = args[++i]; break;
                    case "--debug": debug = true; break;
                    case "--tutorial": tutorial = int.Parse(args[++i]); break;
                    default:
                        Console.Error.WriteLine("usage: Game [--data DIR] [--frames N] [--keys FILE] [--slot N] [--scene NAME] [--debug] [--tutorial N]");
                        return 2;
                }
            }
            var presses = keys == null ? new List<KeyValuePair<int, Action>>() : ReadKeys(keys);
            Setup(data, slot, scene, debug, tutorial);
            while (!Application.isQuitting && (frames < 0 || Time.frameCount < frames))
            {
                foreach (var p in presses) if (p.Key == Time.frameCount + 1) p.Value();
                EngineLoop.Step();
            }
            return 0;
        }

        // Sets the game up as the program starts: a fresh world, the builders, then the first scene.
        public static void Setup(string dataFolder, int slot = -1, string scene = null, bool debug = false, int tutorial = -1)
        {
            Scenes.TutorialSlot = tutorial;
            Scenes.SlotToLoad = slot;
            Scenes.SceneToOpen = scene;
            Scenes.DebugTools = debug;
            EngineLoop.Reset();
            EngineLoop.DataFolder = dataFolder;
            Directory.CreateDirectory(EngineLoop.DataFolder);
            Scenes.Register();
            SceneManager.LoadScene(Scenes.First);
        }

        // The key script: lines "FRAME KEY", KEY a KeyCode name or a key name ("a", "space", "mouse 0"), and
        // "FRAME pointer X Y", where a screen reads the pointer (the room editor's).
        public static List<KeyValuePair<int, Action>> ReadKeys(string path)
        {
            var presses = new List<KeyValuePair<int, Action>>();
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                Action press;
                if (parts[1] == "pointer")
                {
                    var pointer = new Vector3(float.Parse(parts[2], CultureInfo.InvariantCulture), float.Parse(parts[3], CultureInfo.InvariantCulture));
                    press = () => Input.mousePosition = pointer;
                }
                else
                {
                    KeyCode key = Input.KeyFromName(string.Join(" ", parts, 1, parts.Length - 1));
                    press = () => Input.PressKey(key);
                }
                presses.Add(new KeyValuePair<int, Action>(int.Parse(parts[0]), press));
            }
            return presses;
        }
    }
}
