/*
 * Plays the deck-squaring animations in a coroutine that waits on phases of the
 * TechniquePhaseController. In full mode it plays the first three animations in turn, waiting for
 * the "start", "injog" and "outjog" phases. With OnlyInjog it keeps the first animation frozen
 * until "start" completes, then lets it finish before "injog". The component disables itself at
 * the end.
 */
using System.Collections;
using UnityEngine;
using Spine;
using Spine.Unity;
public class DeckSquareAct : Technique
{

    [SerializeField] private TechniquePhaseController techPhaseController;
    [SerializeField] private SkeletonAnimation skeletonAnimation;

    [SerializeField, SpineAnimation(dataField = "skeletonAnimation")]
    private string[] injogOutjogSquareAnims;

    public bool OnlyInjog = false;


    public override string TechniqueName => "DeckSquare";

    public void Run()
    {
        enabled = true;
        StartCoroutine(DeckSquare());
    }

    private IEnumerator DeckSquare()
    {
        skeletonAnimation.Initialize(false);
        var animState = skeletonAnimation.AnimationState;

        if (OnlyInjog)
        {
            var track = animState.SetAnimation(0, injogOutjogSquareAnims[0], false);
            var wait = new WaitForSpineAnimationComplete(track);
            // The wait is created on the track before it is frozen; TimeScale 0 holds the
            // animation until the start phase completes.
            track.TimeScale = 0f;
            yield return techPhaseController.CompletedPhase("start");
            track.TimeScale = 1f;
            yield return wait;
            yield return techPhaseController.CompletedPhase("injog");
        }

        if (!OnlyInjog)
        {
            // The first animation is not waited on; it is replaced by the second as soon as the
            // start phase completes.
            TrackEntry track = animState.SetAnimation(0, injogOutjogSquareAnims[0], false);
            yield return techPhaseController.CompletedPhase("start");

            track = animState.SetAnimation(0, injogOutjogSquareAnims[1], false);
            yield return new WaitForSpineAnimationComplete(track);
            yield return techPhaseController.CompletedPhase("injog");

            track = animState.SetAnimation(0, injogOutjogSquareAnims[2], false);
            yield return new WaitForSpineAnimationComplete(track);
            yield return techPhaseController.CompletedPhase("outjog");
        }

        enabled = false;
    }
}
