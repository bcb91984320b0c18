/*
 * On wake, has the save manager, if present, load slot data.
 */
using UnityEngine;

namespace Save
{
    public class DoSlotDataLoad : MonoBehaviour
    {
        protected void Awake()
        {
            SaveManager.Instance.Ref()?.LoadSlotData();
        }
    }
}
