/*
 * Advances the current gameplay dialogue through the dialogue controller singleton, then finishes
 * at once.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Dialogue/Advance Gameplay Dialogue")]
	class AdvanceGameplayDialogue : Direction
	{
		public override void Start()
		{
			DialogueController.instance.AdvanceDialogue();

			Stop();
		}
	}
}
