/*
 * Assigns InputUIManager's TMP sprite asset to this object's TMP_Text on enable and on every
 * InputManager event, so inline sprite tags resolve against the asset that is current at that
 * time.
 */
using TMPro;
using UnityEngine;

namespace UI
{
    public class UIGamepadText : MonoBehaviour, IGameEventListener
    {
        protected void OnEnable()
        {
            InputManager.Instance.RegisterListener(this);
            Sync();
        }

        protected void OnDisable()
        {
            InputManager.Instance.UnregisterListener(this);
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            if (raisedEvent == (GameEvent)InputManager.Instance)
                Sync();
        }

        private void Sync()
        {
            if (m_Text == null)
                m_Text = GetComponent<TMP_Text>();

            TMP_SpriteAsset sprite = InputUIManager.Instance.tmpIcons;
            // A null asset leaves the previously assigned spriteAsset in place instead of clearing
            // it.
            if (m_Text != null && sprite != null)
                m_Text.spriteAsset = sprite;
        }

        private TMP_Text m_Text;
    }
}
