/*
 * Holds the prevent-auto-save flag true for as long as this component is enabled and sets it back
 * to false when it is disabled.
 */
using UnityEngine;

namespace Save
{
    public class PreventAutoSave : MonoBehaviour
    {
        #region Fields
        [HideInInspector]
        [SerializeField] private BoolVar m_PreventAutoSave = null;
        #endregion // Fields

        #region Methods
        protected void OnEnable()
        {
            m_PreventAutoSave.value = true;
        }

        protected void OnDisable()
        {
            m_PreventAutoSave.value = false;
        }
        #endregion // Methods
    }
}
