/*
 * Sets the player-control flag variable to true and finishes immediately.
 */
using UnityEngine;

namespace DirectorSystem
{
	class AllowPlayerControl : Direction
	{
		[SerializeField] BoolVar allowPlayerControl;

		public override void Start()
		{
			allowPlayerControl.value = true;
			Stop();
		}
	}
}
