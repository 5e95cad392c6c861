// The engine stand-in's own loop (not Unity's): Step runs one frame of a fixed 1/60 s, Run runs frames until
// their count or Application.Quit, Reset clears the world between tests.
using System;
using System.IO;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static string dataFolder = Path.GetFullPath("data");

        // The start's data folder: Application's data paths and PlayerPrefs lie under it. Setting it makes the
        // folder of persistentDataPath, as the engine has it before the game runs (the game writes there as is).
        public static string DataFolder
        {
            get { return dataFolder; }
            set { dataFolder = Path.GetFullPath(value); Directory.CreateDirectory(Application.persistentDataPath); }
        }

        // Fires inside Reset: stand-ins with static state clear it here.
        public static event Action Resetting;

        public static void Step()
        {
            Time.Advance();
            Input.NextFrame();
            SceneManagement.SceneManager.RunPending();
            World.RunStarts();
            if (Time.timeScale > 0f)
            {
                World.SendFrameMessage("FixedUpdate");
                foreach (Rigidbody2D body in World.FindObjectsOfType(typeof(Rigidbody2D), false, false)) body.Step(Time.deltaTime);
                Scheduler.ResumeFixedUpdate();
            }
            World.SendFrameMessage("Update");
            Scheduler.RunInvokes();
            Scheduler.ResumeUpdate();
            World.SendFrameMessage("LateUpdate");
            Scheduler.ResumeEndOfFrame();
            World.RunDestroyQueue();
        }

        // Runs frames until the count is reached or Application.Quit is called; returns the frames run.
        public static int Run(int frames)
        {
            int n = 0;
            while (n < frames && !Application.isQuitting) { Step(); n++; }
            return n;
        }

        public static void Reset()
        {
            World.Reset();
            Scheduler.Reset();
            SceneManagement.SceneManager.Reset();
            Resources.Reset();
            Input.Reset();
            Time.Reset();
            Application.isQuitting = false;
            var handler = Resetting;
            if (handler != null) handler();
        }
    }
}
