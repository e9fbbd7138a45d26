// Stand-in for DOTween's shortcut extensions (DG.Tweening.ShortcutExtensions and its UI module)
// (stubs/DOTween): the DO... members the project calls, each tweening its target's real property.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static readonly System.Random random = new System.Random();

        static Tweener To(object target, float duration, Func<Action<float>> startup)
        {
            return new Tweener(target, duration, startup);
        }

        // Transform
        public static Tweener DOMove(this Transform t, Vector3 endValue, float duration)
        {
            // Unlike DOTween's DOMove, this stub takes no snapping argument.
            return To(t, duration, () => { var s = t.position; return f => t.position = Vector3.LerpUnclamped(s, endValue, f); });
        }

        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration)
        {
            return To(t, duration, () => { var s = t.localPosition; return f => t.localPosition = Vector3.LerpUnclamped(s, endValue, f); });
        }

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration)
        {
            return To(t, duration, () =>
            {
                float s = t.localPosition.x;
                return f => { var p = t.localPosition; p.x = Mathf.LerpUnclamped(s, endValue, f); t.localPosition = p; };
            });
        }

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return To(t, duration, () => { var s = t.localScale; return f => t.localScale = Vector3.LerpUnclamped(s, endValue, f); });
        }

        public static Tweener DOScale(this Transform t, float endValue, float duration)
        {
            return t.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleY(this Transform t, float endValue, float duration)
        {
            return To(t, duration, () =>
            {
                float s = t.localScale.y;
                return f => { var v = t.localScale; v.y = Mathf.LerpUnclamped(s, endValue, f); t.localScale = v; };
            });
        }

        /// <summary>Fast takes the shortest way per axis; FastBeyond360 turns the full difference (e.g. 360 = one turn).</summary>
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return To(t, duration, () =>
            {
                var s = t.eulerAngles;
                var d = endValue - s;
                if (mode == RotateMode.Fast)
                    d = new Vector3(DeltaAngle(d.x), DeltaAngle(d.y), DeltaAngle(d.z));
                return f => t.eulerAngles = s + d * f;
            });
        }

        static float DeltaAngle(float d)
        {
            d %= 360;
            return d > 180 ? d - 360 : d < -180 ? d + 360 : d;
        }

        /// <summary>Random offsets around the start position, fading out, back at the start when done.</summary>
        public static Tweener DOShakePosition(this Transform t, float duration, float strength = 1)
        {
            // This stub draws a new random offset on every rendered frame, with z always 0,
            // whereas DOTween's shake moves through a set number of shake points given by its
            // vibrato argument.
            return To(t, duration, () => { var s = t.position; return f => t.position = s + Shake(strength, f); });
        }

        public static Tweener DOShakeScale(this Transform t, float duration, float strength = 1)
        {
            return To(t, duration, () => { var s = t.localScale; return f => t.localScale = s + Shake(strength, f); });
        }

        static Vector3 Shake(float strength, float f)
        {
            if (f >= 1)
                return Vector3.zero;
            float a = strength * (1 - f);
            return new Vector3((float)(random.NextDouble() * 2 - 1) * a, (float)(random.NextDouble() * 2 - 1) * a, 0);
        }

        /// <summary>Moves along the waypoints, starting from the current position.</summary>
        public static Tweener DOPath(this Transform t, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
        {
            return To(t, duration, () =>
            {
                var pts = new[] { t.position }.Concat(path).ToArray();
                return f => t.position = PathPoint(pts, f, pathType);
            });
        }

        static Vector3 PathPoint(Vector3[] p, float f, PathType type)
        {
            int segs = p.Length - 1;
            if (segs < 1)
                return p[0];
            // In this stub every segment gets the same share of the time, whatever its length;
            // DOTween spreads a path tween over the path's length, so the speed along the path
            // stays even.
            float x = Mathf.Clamp01(f) * segs;
            int i = Math.Min((int)x, segs - 1);
            float u = x - i;
            if (type == PathType.Linear)
                return Vector3.LerpUnclamped(p[i], p[i + 1], u);
            Vector3 p0 = p[Math.Max(i - 1, 0)], p1 = p[i], p2 = p[i + 1], p3 = p[Math.Min(i + 2, segs)];
            return 0.5f * (2 * p1 + (p2 - p0) * u + (2 * p0 - 5 * p1 + 4 * p2 - p3) * (u * u) + (3 * p1 - p0 - 3 * p2 + p3) * (u * u * u));
        }

        // RectTransform
        public static Tweener DOAnchorPos(this RectTransform t, Vector2 endValue, float duration)
        {
            return To(t, duration, () => { var s = t.anchoredPosition; return f => t.anchoredPosition = Vector2.LerpUnclamped(s, endValue, f); });
        }

        public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration)
        {
            return To(t, duration, () =>
            {
                float s = t.anchoredPosition.x;
                return f => { var p = t.anchoredPosition; p.x = Mathf.LerpUnclamped(s, endValue, f); t.anchoredPosition = p; };
            });
        }

        public static Tweener DOAnchorPosY(this RectTransform t, float endValue, float duration)
        {
            return To(t, duration, () =>
            {
                float s = t.anchoredPosition.y;
                return f => { var p = t.anchoredPosition; p.y = Mathf.LerpUnclamped(s, endValue, f); t.anchoredPosition = p; };
            });
        }

        // Colours and text
        public static Tweener DOFade(this Graphic g, float endValue, float duration)
        {
            return To(g, duration, () =>
            {
                float s = g.color.a;
                return f => { var c = g.color; c.a = Mathf.LerpUnclamped(s, endValue, f); g.color = c; };
            });
        }

        public static Tweener DOFade(this Material m, float endValue, float duration)
        {
            return To(m, duration, () =>
            {
                float s = m.color.a;
                return f => { var c = m.color; c.a = Mathf.LerpUnclamped(s, endValue, f); m.color = c; };
            });
        }

        /// <summary>Types the new text in from the left over the old one.</summary>
        public static Tweener DOText(this Text text, string endValue, float duration)
        {
            return To(text, duration, () =>
            {
                string s = text.text ?? "";
                return f =>
                {
                    int n = (int)Math.Round(endValue.Length * Mathf.Clamp01(f));
                    text.text = endValue.Substring(0, n) + (s.Length > n ? s.Substring(n) : "");
                };
            });
        }

        // Kill
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }
    }
}
