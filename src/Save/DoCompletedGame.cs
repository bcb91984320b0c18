/*
 * On wake, marks the game as completed. It sets the completion setting, resets the game through
 * the save manager, records the completed flag and completion time, then saves the campaign.
 */
using UnityEngine;

namespace Save
{
    public class DoCompletedGame : MonoBehaviour
    {
        #region Fields
        [SerializeField] private BoolVar m_CompletedGameVar = null;
        [SerializeField] private FloatVar m_TotalTimeVar = null;
        [SerializeField] private FloatVar m_CompletedTimeVar = null;
        #endregion // Fields

        #region Methods
        protected void Awake()
        {
            // Captured before ResetGameAfterCompletion runs, so the completion time stored is the
            // value from before that call.
            float totalTime = m_TotalTimeVar.value;

            Settings.HasCompleted = true;

            SaveManager saveManager = SaveManager.Instance;
            if (saveManager.Ref() != null)
                saveManager.ResetGameAfterCompletion();

            m_CompletedGameVar.value = true;
            m_CompletedTimeVar.value = totalTime;

            saveManager.Ref()?.SaveCampaign();
        }
        #endregion // Methods
    }
}
