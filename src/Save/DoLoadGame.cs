/*
 * One second after start, loads game data from the campaign, the scene or the snapshot, chosen by
 * the serialized load type, through the save manager if it is present.
 */
using System.Collections;
using UnityEngine;

namespace Save
{
    public class DoLoadGame : MonoBehaviour
    {
        private enum LoadTypes
        {
            Campaign,
            Scene,
            Snapshot
        }

        #region Fields
        [SerializeField] private LoadTypes m_LoadType = LoadTypes.Snapshot;
        #endregion // Fields

        #region Methods
        protected IEnumerator Start()
        {
            // WaitForSeconds counts scaled time, so a time scale of zero holds the load back.
            yield return new WaitForSeconds(1f);

            switch (m_LoadType)
            {
                case LoadTypes.Campaign:
                    SaveManager.Instance.Ref()?.LoadFromCampaign();
                break;
                case LoadTypes.Scene:
                    SaveManager.Instance.Ref()?.LoadFromScene();
                    break;
                // Snapshot, the serialized default, lands here.
                default:
                    SaveManager.Instance.Ref()?.Load();
                    break;
            }    
        }
        #endregion // Methods
    }
}
