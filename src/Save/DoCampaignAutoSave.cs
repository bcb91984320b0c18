/*
 * Saves the campaign when the object starts, but only if the save manager is present and reports
 * that auto-saving is allowed; otherwise it logs the skip.
 */
using UnityEngine;

namespace Save
{
    public class DoCampaignAutoSave : MonoBehaviour
    {
        protected void Start()
        {
            SaveManager saveManager = SaveManager.Instance;
            if (saveManager.Ref()?.CanAutoSave ?? false)
            {
                Debug.Log("[DoCampaignAutoSave] Auto-saving");
                saveManager.SaveCampaign();
            }
            else
            {
                Debug.Log("[DoCampaignAutoSave] Auto-saving skipped");
            }
        }
    }
}
