using System.Collections;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Touch-style prompt: a dot that flashes once from full opacity back to its resting alpha the
/// first time the interaction is touched.
/// </summary>
class InteractionTouchUI : InteractionUI {
    [SerializeField] SpriteRenderer dot = default;
    [SerializeField] float flashDuration = default;

    private float initialDotAlpha = default;
    Interaction m_interaction;
    Coroutine flashCoroutine;
    bool hasFlashed;
    Tween flashTween;

    // Set the default alpha values
    private void Start()
    {
        // Resting alpha comes from the sprite as authored, so Activated and Flash return to that
        // value rather than to a fixed number.
        initialDotAlpha = dot.color.a;
    }

    public override void Activated(Interaction interaction, bool includePulse = false)
    {
        m_interaction = interaction;
        dot.enabled = true;
        hasFlashed = false;
        // NOTE: Fairly hacky check for having any flashes. Should be moved to an actual variable.
        if (flashCoroutine == null)
        {
            // Resetting while a flash has ever run would fight the running tween, so the alpha is
            // only restored when no flash coroutine has been started.
            dot.color = dot.color.NewAlpha(initialDotAlpha);
        }
    }

    public override void Deactivated()
    {
        dot.enabled = false;
    }
    
    IEnumerator Flash() {
        dot.color = dot.color.NewAlpha(1f);
        // The target colour is built after alpha is set to 1, so only alpha animates and RGB stays
        // as it is.
        flashTween = dot.DOColor(dot.color.NewAlpha(initialDotAlpha), flashDuration);
        // Yield flash until the animation completes.
        yield return new DOTweenCYInstruction.WaitForCompletion(flashTween);
        flashTween = null;
    }

    public override void StateChanged() {
        // Flashes at most once per activation; hasFlashed is cleared again only in Activated.
        if (hasFlashed || !m_interaction.hasTouched) {
            return;
        }
        // Set that we have flashed before,
        // and if there was a previous flash in progress, stop it
        hasFlashed = true;
        if (flashCoroutine != null) StopCoroutine(flashCoroutine);
        // Stopping the coroutine does not stop its tween, so the tween is killed separately to
        // keep two fades from driving the same colour.
        flashTween?.Kill();
        flashCoroutine = StartCoroutine(Flash());
    }
}
