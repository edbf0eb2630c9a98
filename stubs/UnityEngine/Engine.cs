// Stand-in for Unity's player loop: the host (example, tests) drives frames, scenes and application events here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Runs the game without Unity. A frame is 1/60 s unscaled: starts, fixed steps (FixedUpdate, physics,
    /// WaitForFixedUpdate), Update, coroutines, tweens, LateUpdate, mouse-over messages, WaitForEndOfFrame,
    /// destroys, then the one-frame input edges are cleared.
    /// </summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        internal static int lastId;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<AsyncOperation> loading = new List<AsyncOperation>();
        internal static int fixedSteps;
        internal static int endOfFrames;
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static double fixedClock;
        static double unscaledClock;
        static GameObject mouseOver;

        /// <summary>Every line Debug and the stand-ins logged.</summary>
        public static List<string> Log { get; } = new List<string>();

        /// <summary>Also write each log line to the console.</summary>
        public static bool Echo { get; set; }

        /// <summary>Set by Application.Quit.</summary>
        public static bool HasQuit { get; internal set; }

        /// <summary>The scene last loaded by LoadScene or SceneManager.LoadSceneAsync.</summary>
        public static string CurrentScene { get; private set; }

        internal static void Write(string line)
        {
            Log.Add(line);
            if (Echo) Console.WriteLine(line);
        }

        /// <summary>Forgets every object (without messages), scene, coroutine, tween, input, log and
        /// PlayerPrefs cache; time starts again at 0 with timeScale 1.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            destroyQueue.Clear();
            loading.Clear();
            scenes.Clear();
            Coroutine.running.Clear();
            Physics2D.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            Random.rng = new System.Random(0);
            Time.timeD = 0;
            Time.unscaledDeltaTime = 0f;
            Time.frameDelta = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            fixedClock = 0;
            unscaledClock = 0;
            fixedSteps = 0;
            endOfFrames = 0;
            mouseOver = null;
            Log.Clear();
            HasQuit = false;
            CurrentScene = null;
            DG.Tweening.DOTween.Reset();
        }

        /// <summary>build makes the scene's objects, as Unity's scene file would.</summary>
        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        /// <summary>Destroys the current scene's objects (not DontDestroyOnLoad ones) and builds the named scene.</summary>
        public static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            // Unlike Unity's SceneManager.LoadScene, which finishes loading in the next frame,
            // this method removes the old objects and runs build within the call, so code after it
            // already sees the new scene.
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parentT == null && !go.keepOnLoad) DestroyNow(go);
            }
            CurrentScene = name;
            build();
        }

        /// <summary>Runs frames until this much unscaled time has passed.</summary>
        public static void Advance(float seconds)
        {
            double end = unscaledClock + seconds - 1e-6;
            while (unscaledClock < end) Frame();
        }

        /// <summary>Sends OnApplicationPause(paused) to every behaviour on an active object.</summary>
        public static void SetApplicationPause(bool paused)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.destroyed && mb.go.activeInHierarchy) mb.Send("OnApplicationPause", paused);
            }
        }

        public static void Frame()
        {
            unscaledClock += FrameTime;
            Time.unscaledDeltaTime = FrameTime;
            Time.frameDelta = FrameTime * Time.timeScale;
            Time.timeD += Time.frameDelta;
            Time.frameCount++;

            AdvanceLoading();
            RunStarts();
            fixedClock += Time.frameDelta;
            while (Time.fixedDeltaTime > 0f && fixedClock >= Time.fixedDeltaTime - 1e-7)
            {
                fixedClock -= Time.fixedDeltaTime;
                Time.inFixed = true;
                try
                {
                    Broadcast("FixedUpdate");
                    Physics2D.Step(Time.fixedDeltaTime);
                    fixedSteps++;
                    Coroutine.Resume(Coroutine.Wait.Fixed);
                }
                finally
                {
                    Time.inFixed = false;
                }
            }
            RunStarts();
            Broadcast("Update");
            Coroutine.Resume(Coroutine.Wait.Frame);
            DG.Tweening.DOTween.Tick(Time.frameDelta, FrameTime);
            Broadcast("LateUpdate");
            MouseEvents();
            endOfFrames++;
            Coroutine.Resume(Coroutine.Wait.EndOfFrame);
            foreach (Object o in destroyQueue.ToArray()) DestroyNow(o);
            destroyQueue.Clear();
            Input.EndFrame();
        }

        static void AdvanceLoading()
        {
            foreach (AsyncOperation op in loading.ToArray())
            {
                // Loading takes a fixed number of frames rather than following real work as
                // Unity's progress does. Starting from 0, progress reads 0.3, 0.6 and then 0.9
                // over three frames, and Math.Min holds it at 0.9 against float overshoot. The
                // next frame loads the scene and sets isDone.
                if (op.progress < 0.9f)
                {
                    op.progress = Math.Min(0.9f, op.progress + 0.3f);
                    continue;
                }
                loading.Remove(op);
                LoadScene(op.scene);
                op.progress = 1f;
                op.isDone = true;
            }
        }

        static void RunStarts()
        {
            while (pendingStart.Count > 0)
            {
                MonoBehaviour[] batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb.destroyed || mb.started || !mb.live) continue;
                    mb.started = true;
                    mb.Send("Start");
                }
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.live && mb.started && !mb.destroyed && mb.Has(message)) mb.Send(message);
            }
        }

        /// <summary>
        /// Only OnMouseOver, OnMouseDown and OnMouseExit are sent here. Unity also sends
        /// OnMouseEnter, OnMouseUp, OnMouseDrag and OnMouseUpAsButton, and behaviours never receive
        /// those in this stub.
        /// </summary>
        static void MouseEvents()
        {
            Camera cam = Camera.main;
            Collider2D under = cam == null ? null : Physics2D.UnderPoint(cam.ScreenToWorldPoint(Input.mousePosition));
            GameObject now = under == null ? null : under.go;
            if ((object)mouseOver != null && (object)mouseOver != now)
            {
                GameObject old = mouseOver;
                mouseOver = null;
                if (old.activeInHierarchy) SendLive(old, "OnMouseExit");
            }
            mouseOver = now;
            if (now != null) SendLive(now, "OnMouseOver");
            if (now != null && Input.GetMouseButtonDown(0)) SendLive(now, "OnMouseDown");
        }

        static void SendLive(GameObject go, string message)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (mb.live) mb.Send(message);
            }
        }

        static void Subtree(Transform t, List<Transform> list)
        {
            list.Add(t);
            foreach (Transform child in t.children) Subtree(child, list);
        }

        /// <summary>Brings the behaviours under root in line with their object's active state: Awake when
        /// first active, OnEnable / OnDisable on change (Start queued), coroutines stopped when inactive.</summary>
        internal static void Refresh(Transform root, bool deep = true)
        {
            var list = new List<Transform>();
            if (deep) Subtree(root, list);
            else list.Add(root);
            foreach (Transform t in list)
            {
                GameObject go = t.go;
                foreach (Component c in go.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed || go.destroyed) continue;
                    if (!mb.awoken && go.activeInHierarchy)
                    {
                        mb.awoken = true;
                        mb.Send("Awake");
                    }
                    bool should = go.activeInHierarchy && mb.enabledFlag && !mb.destroyed;
                    if (should && !mb.live)
                    {
                        mb.live = true;
                        mb.Send("OnEnable");
                        if (!mb.started) pendingStart.Add(mb);
                    }
                    else if (!should && mb.live)
                    {
                        mb.live = false;
                        mb.Send("OnDisable");
                    }
                    if (!go.activeInHierarchy) Coroutine.StopAll(mb);
                }
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            if (o is GameObject go)
            {
                var list = new List<Transform>();
                Subtree(go.transform, list);
                var mbs = list.SelectMany(t => t.go.components.OfType<MonoBehaviour>()).ToArray();
                foreach (MonoBehaviour mb in mbs) Retire(mb);
                foreach (Transform t in list)
                {
                    t.go.destroyed = true;
                    foreach (Component c in t.go.components) c.destroyed = true;
                    objects.Remove(t.go);
                }
                go.transform.parentT?.children.Remove(go.transform);
                go.transform.parentT = null;
            }
            else if (o is Component c)
            {
                // Unity only logs an error when asked to destroy a Transform and carries on. Here
                // the exception stops the caller.
                if (c is Transform) throw new InvalidOperationException("Can't destroy Transform component.");
                if (c is MonoBehaviour mb) Retire(mb);
                c.destroyed = true;
                c.go.components.Remove(c);
            }
            else
            {
                o.destroyed = true;
            }
        }

        static void Retire(MonoBehaviour mb)
        {
            if (mb.live)
            {
                mb.live = false;
                mb.Send("OnDisable");
            }
            Coroutine.StopAll(mb);
            if (mb.awoken) mb.Send("OnDestroy");
            behaviours.Remove(mb);
        }
    }
}
