using Spine.Unity;
using System.Collections;
using UnityEngine;

internal class SpeakingController : MonoBehaviour
{
    private Actor _actor;

    private Actor actor => _actor != null ? _actor : _actor = GetComponent<Actor>();

    public AnimCollection speakAnims;
    public AnimCollection sitSpeakAnims;

    /// <summary>
    /// Plays speak animations one after another while the actor is speaking; the standing set
    /// when it was idle before talking, the sitting set otherwise. With none set it just waits.
    /// </summary>
    public IEnumerator PlaySpeakingAnimation(Spine.AnimationState animState, ActorState stateBeforeTalking)
    {
        var anims = stateBeforeTalking == ActorStateLibrary.Idle ? speakAnims : sitSpeakAnims;
        while (actor.IsSpeaking)
        {
            if (anims.IsEmpty)
            {
                yield return null;
                continue;
            }
            yield return new WaitForSpineAnimationComplete(anims.PlayOnce(animState, gameObject));
        }
    }
}
