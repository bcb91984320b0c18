/*
 * Asks the first LightAct found in the scene to activate the named light, then ends.
 */
using UnityEngine;

namespace DirectorSystem
{
	[CreateDirectionMenu("Activate Light")]
	class ActivateLight : Direction
	{
		[SerializeField]
		private string lightName;


		public override void Start()
		{
			Object.FindObjectOfType<LightAct>().ActivateLight(lightName);
			Stop();
		}
	}
}
