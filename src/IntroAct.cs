/*
 * Plays a timed intro each time this component is enabled: a wait, then the logo and the continue
 * prompt fade in one after the other, then the scene transitioner is enabled. logoBeforeContinue
 * picks which fade comes first.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class IntroAct : MonoBehaviour
{
    [SerializeField] bool logoBeforeContinue = default;
    [Space]
    [SerializeField] float initialWait = default;
    [SerializeField] float intraFadeWait = default;
    [Space]
    [SerializeField] float logoFadeDuration = default;
    [SerializeField] SpriteRenderer logo = default;
    [SerializeField] SpriteRenderer logoBack = default;
    [Space]
    [SerializeField] float continueFadeDuration = default;
    [SerializeField] TMP_Text continueText = default;
    [SerializeField] TMP_Text continueDots = default;
    [SerializeField] Image continueBG = default;
    [Space]
    [SerializeField] SceneTransitioner sceneTransitioner = default;


    void OnEnable()
    {
        StartCoroutine(IntroSequence());
    }

    IEnumerator IntroSequence()
    {
        yield return new WaitForSeconds(initialWait);
        // The two ternaries are mirrored, so each fade runs exactly once. If true, the logo fades
        // then continue; if false, continue fades then the logo.
        yield return logoBeforeContinue ? LogoFadeIn() : ContinueFadeIn();
        yield return new WaitForSeconds(intraFadeWait);
        yield return !logoBeforeContinue ? LogoFadeIn() : ContinueFadeIn();
        // Enabling the transitioner only after both fades complete keeps the player from moving on
        // before the prompt is visible.
        sceneTransitioner.enabled = true;
    }

    IEnumerator LogoFadeIn()
    {
        // Only the first tween is awaited. The companion fades share its duration, so they finish
        // at the same time.
        var fadeLogo = logo.DOFade(1f, logoFadeDuration);
        logoBack.DOFade(1f, logoFadeDuration);
        yield return new DOTweenCYInstruction.WaitForCompletion(fadeLogo);     
    }

    IEnumerator ContinueFadeIn()
    {
        var fadeContinue = continueText.DOFade(1f, continueFadeDuration);
        continueBG.DOFade(1f, continueFadeDuration);
        continueDots.DOFade(1f, continueFadeDuration);
        yield return new DOTweenCYInstruction.WaitForCompletion(fadeContinue);
    }
}
