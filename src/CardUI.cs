/*
 * Shows one card image with a feedback image over it and a focus marker, with an optional scale-in
 * when the card sprite changes and an opacity fade for both images. SetSprites first resets
 * opacity to full through SetOpacity, which cancels any fade in progress. A fade runs as a
 * coroutine that starts two DOTween fades and keeps them in a shared list. A later SetOpacity call
 * uses that list to kill them, and both an instant opacity change and a new fade clear it first.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using System.Collections;

public class CardUI : MonoBehaviour {
    [SerializeField] private Image cardRenderer;
    [SerializeField] private Image feedbackRenderer;

    [SerializeField] private GameObject focusGO;
    /// <summary>
    /// When set, OnEnable leaves the renderers and the focus object as they are instead of hiding
    /// them.
    /// </summary>
    [SerializeField] private bool ignoreEnable;
    private readonly List<Tween> m_ongoingTweens = new();
    private Coroutine m_fade;

    private Sequence m_entryAnimation;

    private void OnEnable() {
        if (ignoreEnable) return;

        cardRenderer.enabled = false;
        feedbackRenderer.enabled = false;
        focusGO.SetActive(false);
    }


    public void SetSprites(Sprite card, Sprite feedback, bool animate = false) {
        SetSprites(card, feedback, Color.white, animate);
    }

    public void SetSprites(Sprite card, Sprite feedback, Color feedbackTint, bool animate, bool focus = false) {
        SetOpacity(1f);

        // Compares sprites by reference, so a repeated call with the same sprite neither restarts
        // nor cancels the entry animation.
        bool sameAsPrev = card == cardRenderer.sprite;

        // A different card cuts off an unfinished entry animation and restores full scale, so the
        // new card never keeps a half-grown size.
        if (!sameAsPrev && m_entryAnimation != null && !m_entryAnimation.IsComplete()) {
            m_entryAnimation.Kill();
            m_entryAnimation = null;
            cardRenderer.transform.localScale = Vector3.one;
        }

        // Entry animation grows the card from zero to 1.1x over 0.3 s, then settles to 1x over
        // 0.05 s, 0.35 s in total.
        if (!sameAsPrev && animate) {
            cardRenderer.transform.localScale = Vector3.zero;
            var seq = DOTween.Sequence();
            seq.Append(cardRenderer.transform.DOScale(1.1f * Vector3.one, 0.3f));
            seq.Append(cardRenderer.transform.DOScale(Vector3.one, 0.05f));

            m_entryAnimation = seq;
        }

        cardRenderer.sprite = card;
        // A null sprite hides the image instead of drawing it empty, and the same holds for the
        // feedback image below.
        cardRenderer.enabled = card != null;

        feedbackRenderer.sprite = feedback;
        feedbackRenderer.enabled = feedback != null;
        feedbackRenderer.color = feedbackTint;

        focusGO.SetActive(focus);
    }

    public Vector3 GetCardPosition() => cardRenderer.transform.position;

    public void SetOpacity(float opacity, float duration = 0f, float delay = 0f) {
        // Any running fade is stopped first. A duration of exactly 0 then sets alpha at once;
        // otherwise a new fade replaces it.
        if (m_fade != null) {
            StopCoroutine(m_fade);
            m_fade = null;
        }

        // KillOngoingTweens here stops the DOTween fades that a stopped coroutine may have left
        // running, because stopping the coroutine does not stop its tweens.
        if (duration == 0f) {
            KillOngoingTweens();
            cardRenderer.color = cardRenderer.color.NewAlpha(opacity);
            feedbackRenderer.color = feedbackRenderer.color.NewAlpha(opacity);
        }
        else {
            m_fade = StartCoroutine(FadeOpacityTo(opacity, duration, delay));
        }
    }

    private void KillOngoingTweens() {
        foreach (Tween tween in m_ongoingTweens) {
            tween.Kill();
        }
        m_ongoingTweens.Clear();
    }

    private IEnumerator FadeOpacityTo(float opacity, float duration, float delay) {
        KillOngoingTweens();

        if (delay > 0f) {
            yield return new WaitForSeconds(delay);
        }

        // Both fades start only after the delay, so tweens killed during the wait are ones left
        // from earlier fades.
        Tween cardTween = cardRenderer.DOFade(opacity, duration);
        Tween feedbackTween = feedbackRenderer.DOFade(opacity, duration);
        m_ongoingTweens.Add(cardTween);
        m_ongoingTweens.Add(feedbackTween);

        CustomYieldInstruction cardWait = cardTween.WaitForCompletion(true);
        CustomYieldInstruction feedbackWait = feedbackTween.WaitForCompletion(true);

        yield return cardWait;
        yield return feedbackWait;

        // This is reached only when neither wait is cut short; the list is then emptied and the
        // fade marked finished.
        m_ongoingTweens.Clear();

        m_fade = null;
    }
}
