// Stand-in for the DOTween tween library's core (DG.Tweening: Tween, Tweener, Sequence, DOTween,
// eases) (stubs/DOTween): tweens advance with Time.deltaTime from a hidden updater behaviour on a
// DontDestroyOnLoad object, honour delay, loops, ease and kill, and call onComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only these eight of DOTween's eases exist in this stub; a value outside them is evaluated as
    /// Linear below.
    /// </summary>
    public enum Ease { Linear, OutQuad, InBack, OutBack, InOutBack, OutBounce, InCirc, InQuart }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, FastBeyond360 }
    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Full3D }

    public abstract class Tween
    {
        internal object target;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal float duration;
        float position;
        bool started;
        bool complete;

        public TweenCallback onComplete;
        /// <summary>True until the tween is killed or has completed.</summary>
        public bool active { get; private set; } = true;

        public bool IsComplete()
        {
            return complete;
        }

        public void Kill(bool complete = false)
        {
            if (!active)
                return;
            if (complete && !this.complete && loops >= 0)
                Goto(float.PositiveInfinity);
            active = false;
        }

        internal float FullDuration
        {
            get { return loops < 0 ? float.PositiveInfinity : delay + duration * loops; }
        }

        internal void Advance(float dt)
        {
            if (target is UnityEngine.Object o && o == null)
            {
                active = false;
                return;
            }
            Goto(position + dt);
        }

        /// <summary>Moves to the given time (delay included), rendering and completing as needed.</summary>
        internal void Goto(float time)
        {
            if (!active || complete)
                return;
            position = time;
            float local = time - delay;
            if (local < 0)
                return;
            if (!started)
            {
                started = true;
                Startup();
            }
            if (loops >= 0 && local >= duration * loops)
            {
                complete = true;
                Render(Math.Max(loops, 1) - 1, duration);
                active = false;
                onComplete?.Invoke();
                return;
            }
            int loop = duration > 0 ? (int)(local / duration) : 0;
            Render(loop, local - loop * duration);
        }

        internal abstract void Startup();
        internal abstract void Render(int loop, float timeInLoop);
    }

    public class Tweener : Tween
    {
        readonly Func<Action<float>> startup;
        Action<float> apply;

        /// <summary>startup captures the start values when the tween begins and returns the setter of the eased fraction.</summary>
        internal Tweener(object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
            DOTween.Add(this);
        }

        internal override void Startup()
        {
            apply = startup();
        }

        internal override void Render(int loop, float timeInLoop)
        {
            float f = duration > 0 ? Math.Min(timeInLoop / duration, 1f) : 1f;
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
                f = 1 - f;
            apply(EaseFunc.Evaluate(ease, f));
        }
    }

    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();

        internal Sequence()
        {
            DOTween.Add(this);
        }

        /// <summary>Adds the tween after everything already in the sequence (its delay is kept as a gap).</summary>
        public Sequence Append(Tween t)
        {
            DOTween.Remove(t);
            items.Add((duration, t));
            duration += t.FullDuration;
            return this;
        }

        internal override void Startup()
        {
        }

        /// <summary>
        /// Nested tweens are complete after the first pass and then ignore Goto, so in this stub
        /// later loops of a sequence, Restart or Yoyo, do not replay them, whereas DOTween replays
        /// a looped sequence.
        /// </summary>
        internal override void Render(int loop, float timeInLoop)
        {
            foreach (var (at, t) in items)
            {
                if (timeInLoop >= at)
                    t.Goto(timeInLoop - at);
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static Updater updater;

        /// <summary>Drives the tweens once per frame; destroying it (engine reset) drops every tween.</summary>
        sealed class Updater : MonoBehaviour
        {
            void Update()
            {
                foreach (var t in tweens.ToArray())
                    t.Advance(Time.deltaTime);
                tweens.RemoveAll(t => !t.active || t.IsComplete());
            }

            void OnDestroy()
            {
                tweens.Clear();
            }
        }

        internal static void Add(Tween t)
        {
            if (updater == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                updater = go.AddComponent<Updater>();
            }
            tweens.Add(t);
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>Kills the running tweens of the target (completing them first if asked); returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int n = 0;
            foreach (var t in tweens.ToArray())
            {
                if (t.active && Equals(t.target, targetOrId))
                {
                    t.Kill(complete);
                    n++;
                }
            }
            tweens.RemoveAll(t => !t.active);
            return n;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }
    }

    static class EaseFunc
    {
        const float S = 1.70158f;

        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutQuad: return -t * (t - 2);
                case Ease.InBack: return t * t * ((S + 1) * t - S);
                case Ease.OutBack: t -= 1; return t * t * ((S + 1) * t + S) + 1;
                case Ease.InOutBack:
                    const float s2 = S * 1.525f;
                    t *= 2;
                    if (t < 1)
                        return 0.5f * (t * t * ((s2 + 1) * t - s2));
                    t -= 2;
                    return 0.5f * (t * t * ((s2 + 1) * t + s2) + 2);
                case Ease.OutBounce:
                    if (t < 1 / 2.75f) return 7.5625f * t * t;
                    if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                    if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                    t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
                case Ease.InCirc: return -(float)(Math.Sqrt(1 - t * t) - 1);
                case Ease.InQuart: return t * t * t * t;
            }
            return t;
        }
    }
}
