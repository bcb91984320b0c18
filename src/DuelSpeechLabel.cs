/*
 * Speech bubble that pops in by scaling up from half size with an overshoot while fading in, and
 * shrinks back to half size while fading out. A visibility flag turns repeated Show or Hide calls
 * into no-ops, and a zero duration snaps straight to the end values.
 */
using DG.Tweening;
using UnityEngine;

public class DuelSpeechLabel : ShowableUI
{
    [SerializeField]
    private Transform m_Container;

    [SerializeField]
    private CanvasGroup m_CanvasGroup;

    [SerializeField]
    [Min(0.0f)]
    private float m_FadeDuration;

    private bool m_IsVisible;

    protected void Start()
    {
        // Zero durations snap the label to scale 0 and alpha 0, so it starts invisible while the
        // flag is already false.
        Scale(m_Container, 0.0f, 0.0f, 0.0f);
        Fade(m_CanvasGroup, 0.0f, 0.0f, 0.0f);
    }

    public override bool IsVisible => m_IsVisible;

    public override void Show(bool immediate = false)
    {
        if (!m_IsVisible)
        {
            m_IsVisible = true;

            // An immediate call, or an inspector duration of 0, takes the snap path in Scale and
            // Fade.
            float duration = immediate ? 0.0f : m_FadeDuration;

            Scale(m_Container, 0.5f, 1.0f, duration);
            Fade(m_CanvasGroup, 0.0f, 1.0f, duration);
        }
    }

    public override void Hide(bool immediate = false)
    {
        if (m_IsVisible)
        {
            m_IsVisible = false;

            float duration = immediate ? 0.0f : m_FadeDuration;

            Scale(m_Container, 1.0f, 0.5f, duration);
            Fade(m_CanvasGroup, 1.0f, 0.0f, duration);
        }
    }

    private void Scale(Transform transform, float from, float to, float duration)
    {
        if (transform != null)
        {
            // Killing any tween still running on the transform keeps a half-finished Show from
            // fighting a new Hide.
            transform.DOKill();
            if (duration > 0.0f)
            {
                transform.localScale = new Vector3(from, from, 1.0f);
                transform.DOScale(new Vector3(to, to, 1.0f), duration)
                         .SetEase(Ease.OutBack);
            }
            else
                transform.localScale = new Vector3(to, to, 1.0f);
        }
    }

    private void Fade(CanvasGroup cg, float from, float to, float duration)
    {
        if (cg != null)
        {
            cg.DOKill();
            if (duration > 0.0f)
            {
                cg.alpha = from;
                cg.DOFade(to, duration);
            }
            else
                cg.alpha = to;
        }
    }
}
