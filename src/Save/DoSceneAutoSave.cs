/*
 * Saves the current scene on start when the save manager is present and allows auto-saving, and
 * otherwise logs that the save was skipped.
 */
using UnityEngine;

namespace Save
{
    public class DoSceneAutoSave : MonoBehaviour
    {
        protected void Start()
        {
            SaveManager saveManager = SaveManager.Instance;
            if (saveManager.Ref()?.CanAutoSave ?? false)
            {
                Debug.Log("[DoSceneAutoSave] Auto-saving");
                saveManager.SaveScene();
            }
            else
            {
                Debug.Log("[DoSceneAutoSave] Auto-saving skipped");
            }
        }
    }
}
