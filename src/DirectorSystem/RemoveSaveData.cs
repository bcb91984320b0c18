/*
 * Deletes the current save through the SaveManager instance when one exists, then stops at once.
 */
using UnityEngine;
using Save;

namespace DirectorSystem {
	[CreateDirectionMenu("Save/Delete Current Save")]
	class RemoveSaveData : Direction {
		public override void Start() {
			ObjectExtensions.Ref(SaveManager.Instance)?.DeleteSaveFromPermadeath();
			Stop();
		}
	}
}
