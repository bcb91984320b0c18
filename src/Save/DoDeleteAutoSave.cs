/*
 * On start, has the save manager, if present, delete the auto-save.
 */
using UnityEngine;

namespace Save
{
    public class DoDeleteAutoSave : MonoBehaviour
    {
        protected void Start()
        {
            SaveManager.Instance.Ref()?.DeleteAutoSave();
        }
    }
}
