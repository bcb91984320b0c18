/*
 * When auto-save is allowed, deletes the old auto-save, then saves and commits a snapshot under
 * the given ID. A missing save manager counts as not allowed.
 */
using UnityEngine;
using Save;

namespace DirectorSystem
{
	[CreateDirectionMenu("Checkpoint")]
	public class Checkpoint : Direction
	{
		[SerializeField] private string m_SaveID;

		public override void Start()
		{
			if (SaveManager.Instance.Ref()?.CanAutoSave ?? false)
            {
				var saveManager = SaveManager.Instance;
				saveManager.Ref()?.DeleteAutoSave();
				saveManager.Ref()?.SaveSnapshot(m_SaveID);
				saveManager.Ref()?.Commit();
			}

			Stop();
		}
	}
}
