// Stand-in for the DOTween package (DG.Tweening): tweens advanced by the engine's frame clock.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only eight eases exist in this stub, while DOTween's Ease enum also has Sine, Expo, Circ,
    /// Elastic, Back, Bounce, Flash and other curves; asking for any of these will not compile
    /// here.
    /// </summary>
    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic }

    public enum LoopType { Restart, Yoyo }

    /// <summary>
    /// Every tween not inside a sequence. The engine calls Tick once per frame (tweens run on scaled
    /// time; src never asks for unscaled updates) and Reset between runs.
    /// </summary>
    public static class DOTween
    {
        internal const float Epsilon = 0.0001f;
        static readonly List<Tween> tweens = new List<Tween>();

        public static void Tick(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.killed)
                    t.Step(deltaTime);
            }
            tweens.RemoveAll(t => t.killed);
        }

        public static void Reset()
        {
            foreach (var t in tweens)
                t.killed = true;
            tweens.Clear();
        }

        internal static void Add(Tween t)
        {
            tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Add(s);
            return s;
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Tweener.Make(null, getter, setter, endValue, duration, (a, b, k) => a + (b - a) * k);
        }

        /// <summary>Completes the tweens with this id or target (endless loops excepted).</summary>
        public static int Complete(object targetOrId)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!t.killed && t.Matches(targetOrId) && t.loops >= 0)
                {
                    t.Complete();
                    n++;
                }
            }
            return n;
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (!t.killed && t.Matches(targetOrId))
                {
                    t.Kill(complete);
                    n++;
                }
            }
            return n;
        }

        internal static float Evaluate(Ease ease, float k)
        {
            switch (ease)
            {
                case Ease.Linear: return k;
                case Ease.InQuad: return k * k;
                case Ease.InOutQuad: return k < 0.5f ? 2f * k * k : 1f - 2f * (1f - k) * (1f - k);
                case Ease.InCubic: return k * k * k;
                case Ease.OutCubic: return 1f - (1f - k) * (1f - k) * (1f - k);
                case Ease.InOutCubic: return k < 0.5f ? 4f * k * k * k : 1f - 4f * (1f - k) * (1f - k) * (1f - k);
                default: return 1f - (1f - k) * (1f - k); // OutQuad, DOTween's default
            }
        }
    }

    /// <summary>
    /// A tween's timeline is its delay, then its duration once per loop. Move renders the stretch
    /// between two timeline positions, loop by loop, so sequences can drive their children the same way.
    /// </summary>
    public abstract class Tween
    {
        internal object id;
        internal object target;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool killed;
        internal bool sequenced;
        internal TweenCallback onComplete;
        float position;

        internal abstract float Duration { get; }

        /// <summary>Renders the loop-local stretch from..to (to less than from when played backwards).</summary>
        internal abstract void Render(float from, float to);

        internal virtual void OnLoopStart()
        {
        }

        internal float FullDuration
        {
            get { return delay + Duration * Math.Max(loops, 1); }
        }

        internal bool Matches(object targetOrId)
        {
            return Equals(id, targetOrId) || (target != null && Equals(target, targetOrId));
        }

        internal bool TargetDestroyed
        {
            get { return target is UnityEngine.Object o && o == null; }
        }

        internal void Step(float dt)
        {
            if (TargetDestroyed)
            {
                Kill();
                return;
            }
            float from = position;
            position += dt;
            bool done = loops >= 0 && position >= FullDuration - DOTween.Epsilon;
            if (done)
                position = FullDuration;
            Move(from, position);
            if (done && !killed)
                Finish();
        }

        void Finish()
        {
            killed = true;
            DOTween.Remove(this);
            if (onComplete != null)
            {
                try
                {
                    onComplete();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
        }

        internal void Move(float from, float to)
        {
            float a = Math.Max(from - delay, 0f);
            float b = Math.Max(to - delay, 0f);
            if (to < delay && from < delay)
                return;
            float d = Duration;
            if (d <= 0f)
            {
                Render(0f, 0f);
                return;
            }
            if (loops >= 0)
            {
                float total = d * Math.Max(loops, 1);
                a = Math.Min(a, total);
                b = Math.Min(b, total);
            }
            int la = LoopIndex(a, d);
            int lb = LoopIndex(b, d);
            if (b >= a)
            {
                for (int l = la; l <= lb; l++)
                {
                    if (l != la)
                        OnLoopStart();
                    RenderLoop(l, l == la ? a - l * d : 0f, l == lb ? b - l * d : d);
                }
            }
            else
            {
                for (int l = la; l >= lb; l--)
                    RenderLoop(l, l == la ? a - l * d : d, l == lb ? b - l * d : 0f);
            }
        }

        int LoopIndex(float x, float d)
        {
            int l = (int)(x / d);
            if (loops >= 0 && l >= Math.Max(loops, 1))
                l = Math.Max(loops, 1) - 1;
            return l;
        }

        void RenderLoop(int loop, float from, float to)
        {
            float d = Duration;
            from = Math.Min(Math.Max(from, 0f), d);
            to = Math.Min(Math.Max(to, 0f), d);
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
                Render(d - from, d - to);
            else
                Render(from, to);
        }

        public void Kill(bool complete = false)
        {
            if (killed)
                return;
            if (complete && loops >= 0)
            {
                Complete();
                return;
            }
            killed = true;
            DOTween.Remove(this);
        }

        public void Complete()
        {
            if (killed || loops < 0)
                return;
            float from = position;
            position = FullDuration;
            Move(from, position);
            if (!killed)
                Finish();
        }
    }

    /// <summary>A tween of one value from the getter's value at start to the end value.</summary>
    public class Tweener : Tween
    {
        Action capture;
        Action<float> apply;
        float duration;
        bool started;

        internal static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            var t = new Tweener();
            T start = default(T);
            t.target = target;
            t.duration = duration;
            t.capture = () => start = getter();
            t.apply = k => setter(k >= 1f ? endValue : k <= 0f ? start : lerp(start, endValue, k));
            DOTween.Add(t);
            return t;
        }

        internal override float Duration
        {
            get { return duration; }
        }

        internal override void Render(float from, float to)
        {
            if (TargetDestroyed)
                return;
            try
            {
                if (!started)
                {
                    started = true;
                    capture();
                }
                apply(to >= duration - DOTween.Epsilon ? 1f : to <= 0f ? 0f : DOTween.Evaluate(ease, to / duration));
            }
            catch (Exception)
            {
                // Like DOTween's safe mode: a tween whose target went away stops quietly.
                if (sequenced)
                    killed = true;
                else
                    Kill();
            }
        }
    }

    /// <summary>Tweens and callbacks placed on one timeline.</summary>
    public class Sequence : Tween
    {
        class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Item> items = new List<Item>();
        float duration;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal override float Duration
        {
            get { return duration; }
        }

        public Sequence Append(Tween t)
        {
            return Insert(duration, t);
        }

        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.Remove(t);
            t.sequenced = true;
            Place(new Item { at = atPosition, tween = t });
            duration = Math.Max(duration, atPosition + t.FullDuration);
            return this;
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            Place(new Item { at = atPosition, callback = callback });
            duration = Math.Max(duration, atPosition);
            return this;
        }

        void Place(Item item)
        {
            int i = items.Count;
            while (i > 0 && items[i - 1].at > item.at)
                i--;
            items.Insert(i, item);
        }

        internal override void OnLoopStart()
        {
            foreach (var item in items)
                item.fired = false;
        }

        internal override void Render(float from, float to)
        {
            bool forward = to >= from;
            float lo = Math.Min(from, to);
            float hi = Math.Max(from, to);
            for (int n = 0; n < items.Count; n++)
            {
                var item = items[forward ? n : items.Count - 1 - n];
                if (item.callback != null)
                {
                    if (forward && !item.fired && item.at <= to)
                    {
                        item.fired = true;
                        item.callback();
                    }
                    continue;
                }
                var t = item.tween;
                if (t.killed || hi < item.at || lo > item.at + t.FullDuration)
                    continue;
                t.Move(from - item.at, to - item.at);
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        /// <summary>-1 loops forever: such a tween never completes.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.id = id;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>Tweens play as soon as they are made; Play is kept for the callers that ask.</summary>
        public static T Play<T>(this T t) where T : Tween
        {
            return t;
        }
    }

    /// <summary>The DO... shortcuts src calls, each tweening one property of its target.</summary>
    public static class ShortcutExtensions
    {
        static Vector3 Lerp(Vector3 a, Vector3 b, float k)
        {
            return a + (b - a) * k;
        }

        static Color Lerp(Color a, Color b, float k)
        {
            return new Color(a.r + (b.r - a.r) * k, a.g + (b.g - a.g) * k, a.b + (b.b - a.b) * k, a.a + (b.a - a.a) * k);
        }

        static float Lerp(float a, float b, float k)
        {
            return a + (b - a) * k;
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Tweener.Make(target, () => target.position, v => target.position = v, endValue, duration, Lerp);
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return Tweener.Make(target, () => target.position.y, y => { var p = target.position; p.y = y; target.position = p; }, endValue, duration, Lerp);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Tweener.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerp);
        }

        /// <summary>
        /// This stub moves each Euler angle in a straight line from start to end, so going from 10
        /// to 350 degrees turns 340 degrees. DOTween's DORotate defaults to RotateMode.Fast, which
        /// takes the shortest way, turning 20 degrees. This stub also has no RotateMode argument.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return Tweener.Make(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, Lerp);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return Tweener.Make(target, () => target.anchoredPosition.y, y => { var p = target.anchoredPosition; p.y = y; target.anchoredPosition = p; }, endValue, duration, Lerp);
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return Tweener.Make(target, () => target.color, c => target.color = c, endValue, duration, Lerp);
        }

        /// <summary>Image, TextMeshPro and TextMeshProUGUI are all Graphics.</summary>
        public static Tweener DOColor(this UnityEngine.UI.Graphic target, Color endValue, float duration)
        {
            return Tweener.Make(target, () => target.color, c => target.color = c, endValue, duration, Lerp);
        }

        /// <summary>Kills the tweens whose target or id is this component.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}
