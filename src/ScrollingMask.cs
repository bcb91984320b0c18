/*
 * Slides a masking rect by an offset while moving its child by the opposite amount, so the child
 * stays in place and the mask window reveals or hides it. FadeIn tweens the offset to zero and
 * FadeOut tweens it away from zero; Update applies the current offset every frame.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Mask))]
public class ScrollingMask : MonoBehaviour
{
    [InspectorButton(nameof(FadeIn))]
    [InspectorButton(nameof(FadeOut))]
    [SerializeField]
    private Vector2 m_FadeInStartOffset;

    [SerializeField]
    private Vector2 m_FadeOutEndOffset;

    [SerializeField]
    private Vector2 m_Offset;

    [SerializeField]
    private RectTransform m_Child;

    protected void Update()
    {
        Sync();
    }

    public void FadeIn(float duration)
    {
        if (duration > 0.0f)
        {
            m_Offset = m_FadeInStartOffset;
            DOTween.To(() => m_Offset, value => m_Offset = value, Vector2.zero, duration);
        }
        else
        {
            m_Offset = Vector2.zero;
            // With no tween, Sync runs at once so the new offset shows without waiting for the
            // next Update.
            Sync();
        }
    }

    public void FadeOut(float duration)
    {
        if (duration > 0.0f)
        {
            m_Offset = Vector2.zero;
            DOTween.To(() => m_Offset, value => m_Offset = value, m_FadeOutEndOffset, duration);
        }
        else
        {
            m_Offset = m_FadeOutEndOffset;
            Sync();
        }
    }

    private void Sync()
    {
        (transform as RectTransform).anchoredPosition = m_Offset;

        if (m_Child != null)
            m_Child.anchoredPosition = -m_Offset;
    }
}
