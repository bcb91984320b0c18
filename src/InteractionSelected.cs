/*
 * Shows and hides a selection highlight by tweening a CanvasGroup's scale and alpha together.
 * Awake collapses it at once to zero scale and alpha. Activated grows it to full size and opacity
 * over 0.2 seconds, and Deactivated shrinks it back. Each call first kills the previous sequence,
 * so two tweens never drive the same properties.
 */
using UnityEngine;
using DG.Tweening;


public class InteractionSelected : MonoBehaviour
{
    [Header("Components")]
    [SerializeField] private CanvasGroup m_FadeCG = default;
    private Sequence m_ActivateTween = default;
    private Sequence m_PressedTween = default;

    public void Awake()
    {
        Immediate(m_FadeCG, 0f, 0f);
    }

    public void Activated()
    {
        // Killing the running sequence first lets a quick deactivate-then-activate start from the
        // current mid-animation values rather than fight the old tween.
        m_ActivateTween?.Kill(); 
        m_ActivateTween = Animate(m_FadeCG, 1f, 1f, 0.2f);
    }

    public void Deactivated()
    {
        m_ActivateTween?.Kill(false);
        m_ActivateTween = Animate(m_FadeCG, 0f, 0f, 0.2f);
    }

    private static void Immediate(CanvasGroup cg, float alpha, float scale)
    {
        if (cg != null)
        {
            cg.transform.localScale = new Vector3(scale, scale, 1f);
            cg.alpha = alpha;
        }
    }

    private static Sequence Animate(CanvasGroup cg, float alpha, float scale, float duration)
    {
        // With a null group this returns an empty sequence, so callers can still store and kill it
        // without null checks.
        Sequence sequence = DOTween.Sequence();
        if (cg != null)
        {
            // Both tweens are inserted at time 0, so scale and fade run in parallel. The Z scale
            // stays 1.
            sequence.Insert(0f, cg.transform.DOScale(new Vector3(scale, scale, 1f), duration));
            sequence.Insert(0f, cg.DOFade(alpha, duration));
        }

        return sequence;
    }
}
