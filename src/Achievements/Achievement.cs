/*
 * Defines an achievement asset whose integer ID builds its localization keys; subclasses can react
 * to being switched on or off and announce themselves through Triggered via RaiseTriggered.
 */
using System;
using UnityEngine;

namespace Achievements
{
    [CreateAssetMenu(fileName = "Achievement", menuName = "Achievements/Achievement")]
    public class Achievement : ScriptableObject
    {
        #region Editor

        [Header("Achievement")]

        [SerializeField]
        private int m_ID = 0;

        #endregion

        #region Interface

        public int ID => m_ID;

        public string Label => $"ACHIEVEMENT_NAME{ID}";

        public string Description => $"ACHIEVEMENT_DESCRIPTION{ID}";

        public virtual void OnActivated() { }

        public virtual void OnDeactivated() { }

        #endregion

        #region Event

        /// <summary>
        /// Starts with an empty handler so RaiseTriggered can invoke it without a null check.
        /// </summary>
        public event Action<Achievement> Triggered = (a) => { };

        #endregion

        #region Handlers

        protected void RaiseTriggered()
        {
            Triggered(this);
        }

        #endregion
    }
}
