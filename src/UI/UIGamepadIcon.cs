/*
 * Shows the sprite that InputUIManager returns for the configured button on this object's Image.
 * The sprite is refreshed on enable and whenever InputManager raises its event, and the Image is
 * hidden when no sprite comes back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UIGamepadIcon : MonoBehaviour, IGameEventListener
    {
        [Header("Settings")]
        [SerializeField]
        private InputUIManager.Buttons m_Button;

        protected void OnEnable()
        {
            InputManager.Instance.Ref()?.RegisterListener(this);
            Sync();
        }

        protected void OnDisable()
        {
            InputManager.Instance.Ref()?.UnregisterListener(this);
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            // Only InputManager's own event triggers a refresh; any other event raised to this
            // listener is ignored.
            if (raisedEvent == (GameEvent)InputManager.Instance)
                Sync();
        }

        private void Sync()
        {
            // Fetched lazily because Sync first runs from OnEnable, and the lookup is repeated for
            // as long as no Image is found.
            if (m_Image == null)
                m_Image = GetComponent<Image>();

            if (m_Image != null)
            {
                Sprite sprite = InputUIManager.GetButton(m_Button);
                m_Image.sprite = sprite;
                m_Image.enabled = (sprite != null);
            }

        }

        private Image m_Image;
    }
}
