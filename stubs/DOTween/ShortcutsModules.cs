// Stand-in for DOTween: the shortcut tweens on UI and rendering targets (CanvasGroup, Graphic - so Image and TMP_Text -, SpriteRenderer,
// RectTransform, Slider, ScrollRect, LayoutElement), writing the engine's own members. Each tween targets the object it was made on.
using System;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        static float Lerp(float a, float b, float k) => a + (b - a) * k;
        static float Snap(float v, bool snapping) => snapping ? Mathf.Round(v) : v;
        static Vector2 Snap(Vector2 v, bool snapping) => snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v;
        static Color Alpha(Color c, float a) { c.a = a; return c; }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => DOTween.To(target, () => target.alpha, v => target.alpha = v, endValue, duration, Lerp);

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => DOTween.To(target, () => target.color.a, v => target.color = Alpha(target.color, v), endValue, duration, Lerp);
        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => DOTween.To(target, () => target.color, v => target.color = v, endValue, duration, Color.LerpUnclamped);
        /// <summary>Adds the change towards endValue onto whatever the colour is, so several blendable tweens on one graphic add up.</summary>
        public static Tweener DOBlendableColor(this Graphic target, Color endValue, float duration)
        {
            Color applied = new Color(0f, 0f, 0f, 0f);
            var t = DOTween.To(target, () => applied, v => { target.color += v - applied; applied = v; }, endValue, duration, Color.LerpUnclamped);
            // DOTween subtracts the colour when the tween is created; this stub does it when the
            // tween first plays, so a tween started later, such as one placed further along a
            // sequence, aims from the colour at that moment.
            t.prepare = _ => endValue - target.color;
            return t;
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
            => DOTween.To(target, () => target.color.a, v => target.color = Alpha(target.color, v), endValue, duration, Lerp);
        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
            => DOTween.To(target, () => target.color, v => target.color = v, endValue, duration, Color.LerpUnclamped);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, (a, b, k) => Snap(Vector2.LerpUnclamped(a, b, k), snapping));
        /// <summary>Moves y only: x keeps the value it has when the tween starts.</summary>
        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            // Unlike DOTween, whose Y constraint rereads x from the target on each update, this
            // stub writes back the x read at first play on every frame, so a change to x made
            // elsewhere during the tween is overwritten.
            var t = DOTween.To(target, () => target.anchoredPosition, v => target.anchoredPosition = v, default, duration, (a, b, k) => Snap(Vector2.LerpUnclamped(a, b, k), snapping));
            t.prepare = s => new Vector2(s.x, endValue);
            return t;
        }
        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => target.anchorMin, v => target.anchorMin = v, endValue, duration, (a, b, k) => Snap(Vector2.LerpUnclamped(a, b, k), snapping));
        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => target.anchorMax, v => target.anchorMax = v, endValue, duration, (a, b, k) => Snap(Vector2.LerpUnclamped(a, b, k), snapping));
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, (a, b, k) => Snap(Vector2.LerpUnclamped(a, b, k), snapping));

        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => target.value, v => target.value = v, endValue, duration, (a, b, k) => Snap(Lerp(a, b, k), snapping));

        public static Tweener DONormalizedPos(this ScrollRect target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => target.normalizedPosition, v => target.normalizedPosition = v, endValue, duration, (a, b, k) => Snap(Vector2.LerpUnclamped(a, b, k), snapping));
        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = v, endValue, duration, (a, b, k) => Snap(Lerp(a, b, k), snapping));

        /// <summary>Tweens (preferredWidth, preferredHeight) together.</summary>
        public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.To(target, () => new Vector2(target.preferredWidth, target.preferredHeight),
                v => { target.preferredWidth = v.x; target.preferredHeight = v.y; }, endValue, duration, (a, b, k) => Snap(Vector2.LerpUnclamped(a, b, k), snapping));
    }
}
