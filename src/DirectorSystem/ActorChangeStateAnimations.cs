/*
 * Passes the actor one ActorState and its new animation list through ChangeStateAnimations, then
 * ends at once. The list's AnimationField attribute names the hidden skeleton data field.
 */
using Spine.Unity;

using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Actors/Change State Animations")]
	class ActorChangeStateAnimations : Direction
	{
		[SerializeField, HideInInspector] SkeletonDataAsset characterSkeletonData;

		[SerializeField]
		private ActorVar actor;
		[SerializeField]
		private ActorState state;
		[SerializeField, StringListRef.AnimationField(dataRefName: nameof(characterSkeletonData))]
		private StringListRef newAnimations;

		public override void Start()
		{
			actor.value.ChangeStateAnimations(state, newAnimations);
			Stop();
		}
	}
}
