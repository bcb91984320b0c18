/*
 * Plays a one-off reaction animation on an Actor's Spine skeleton. Respond records a mood and sets
 * the actor's IsResponding flag. PlayResponseAnimation, run as a coroutine, then picks a standing
 * or sitting animation set from the actor's state before talking and from the mood. It keeps the
 * flag set until that animation completes.
 */
using Spine;
using Spine.Unity;
using System.Collections;
using UnityEngine;

internal class ResponseController : MonoBehaviour
{
    private Actor _actor;

    /// <summary>
    /// Looks up the Actor component on first use and caches it.
    /// </summary>
    private Actor actor => _actor != null ? _actor : _actor = GetComponent<Actor>();

    public AnimCollection negativeResponseAnims;
    public AnimCollection neutralResponseAnims;
    public AnimCollection positiveResponseAnims;
    public AnimCollection sittingNegativeResponseAnims;
    public AnimCollection sittingNeutralResponseAnims;
    public AnimCollection sittingPositiveResponseAnims;

    private string currentResponse;

    public void Respond(string mood)
    {
        currentResponse = mood;
        actor.IsResponding = true;

    }

    public IEnumerator PlayResponseAnimation(Spine.AnimationState animState, ActorState stateBeforeTalking)
    {
        // Without a pending mood there is nothing to play, so the coroutine ends at once.
        if (currentResponse == null)
            yield break;

        while (actor.IsResponding)
        {
            if (currentResponse == null)
            {
                // After an animation starts, the mood is cleared and the loop waits one frame at a
                // time until the Complete handler clears IsResponding. A new Respond call in the
                // meantime plays another animation.
                yield return null;
            }
            else
            {
                TrackEntry trackEntry = null;
                // Only the Idle state uses the standing sets; every other state uses the sitting
                // ones. Any mood other than "negative" or "positive" falls through to neutral.
                if (stateBeforeTalking == ActorStateLibrary.Idle)
                {
                    switch (currentResponse)
                    {
                        case "negative":
                            if (!negativeResponseAnims.IsEmpty) trackEntry = negativeResponseAnims.PlayOnce(animState, gameObject);
                            break;
                        case "positive":
                            if (!positiveResponseAnims.IsEmpty) trackEntry = positiveResponseAnims.PlayOnce(animState, gameObject);
                            break;
                        default:
                            if (!neutralResponseAnims.IsEmpty) trackEntry = neutralResponseAnims.PlayOnce(animState, gameObject);
                            break;
                    }
                }
                else
                {
                    switch (currentResponse)
                    {
                        case "negative":
                            if (!sittingNegativeResponseAnims.IsEmpty) trackEntry = sittingNegativeResponseAnims.PlayOnce(animState, gameObject);
                            break;
                        case "positive":
                            if (!sittingPositiveResponseAnims.IsEmpty) trackEntry = sittingPositiveResponseAnims.PlayOnce(animState, gameObject);
                            break;
                        default:
                            if (!sittingNeutralResponseAnims.IsEmpty) trackEntry = sittingNeutralResponseAnims.PlayOnce(animState, gameObject);
                            break;
                    }
                }

                if (trackEntry != null)
                {
                    trackEntry.Complete += (entry) =>
                    {
                        actor.IsResponding = false;
                    };
                }
                else
                {
                    // With no animation to play, the response ends immediately and the loop exits.
                    actor.IsResponding = false;
                }
                currentResponse = null;
            }
        }
    }
}
