// Host API standing in for the Unity player loop (engine not available): registers scenes and resources, runs frames, resets the engine state.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        static double fixedAccumulator;

        public static readonly List<Action> FixedStepHooks = new List<Action>();
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static void RegisterScene(int buildIndex, string name, Action build)
        {
            Engine.EnsureContext();
            scenes[buildIndex] = (name, build);
        }
        public static void RegisterResource(string path, Object asset) =>
            Resources.assets.Add(((path ?? "").Replace('\\', '/').Trim('/'), asset));

        public static GameObject Prefab(string name, Action<GameObject> build = null)
        {
            Engine.assetDepth++;
            try
            {
                var g = new GameObject(name);
                build?.Invoke(g);
                return g;
            }
            finally { Engine.assetDepth--; }
        }

        public static void Step(float dt = 1f / 60f)
        {
            Engine.EnsureContext();
            Input.BeginFrame();
            Time.frameCount++;
            Time.frameUnscaledDelta = dt;
            Time.frameDelta = dt * Time.timeScale;
            Time.unscaledTimeD += dt;
            Time.timeD += Time.frameDelta;
            SceneManager.ProcessOps();
            Engine.StartPass();

            // Fixed steps here catch up on all the accumulated time in one frame, with no upper
            // limit, whereas Unity caps how much time a frame counts through
            // Time.maximumDeltaTime.
            fixedAccumulator += Time.frameDelta;
            while (Time.fixedDeltaTime > 0 && fixedAccumulator + 1e-7 >= Time.fixedDeltaTime)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTimeD += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    Engine.Tick(m => m.FixedUpdate);
                    foreach (var h in FixedStepHooks.ToArray()) h();
                    Coroutines.fixedSteps++;
                    Coroutines.Resume(Phase.Fixed);
                }
                finally { Time.inFixedStep = false; }
            }

            Engine.StartPass();
            Engine.Tick(m => m.Update);
            Invoker.Run();
            Coroutines.Resume(Phase.Update);
            Engine.Context.Pump();
            Engine.Tick(m => m.LateUpdate);
            Engine.Tick(m => m.OnGUI);
            Coroutines.Resume(Phase.End);
            Engine.ProcessDestroys();
        }

        public static void RunFor(float seconds, float dt = 1f / 60f)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / dt - 1e-4));
            for (int i = 0; i < frames; i++) Step(dt);
        }

        public static void Reset()
        {
            Engine.ResetAll();
            Coroutines.Clear();
            Invoker.Clear();
            SceneManager.Reset();
            scenes.Clear();
            Resources.assets.Clear();
            Input.Reset();
            Time.Reset();
            PlayerPrefs.Forget();
            fixedAccumulator = 0;
            Exceptions.Clear();
            Application.quitRequested = false;
        }
    }
}
