/*
 * Hit area for a UI RectTransform. Hover counts when the EventSystem has sent a pointer-enter not
 * yet matched by an exit, or when the current touch or mouse position lies inside the rectangle,
 * so the controller still sees hover without pointer events. Screen tests use m_Camera, which
 * stays null for overlay canvases.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Interactions
{
    [RequireComponent(typeof(RectTransform))]
    public class InteractionColliderUI : InteractionCollider, IPointerEnterHandler, IPointerExitHandler
    {
        [Tooltip("Specify the camera used to render the UI. Leave as 'None' if using an overlay camera.")]
        [SerializeField] private Camera m_Camera;

        private bool m_IsHover;

        public void OnPointerEnter(PointerEventData eventData)
        {
            m_IsHover = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            m_IsHover = false;
        }

        public override bool IsMouseOver => m_IsHover || CurrentScreenPointOverlaps();

        public bool CurrentScreenPointOverlaps()
        {
            Vector2 position = Vector2.zero;

            // Only the touch and mouse schemes have a pointer position to test; any other scheme
            // reports no overlap.
            if (InputManager.Instance.ActiveScheme == InputManager.Scheme.Mobile)
            {
                position = Touchscreen.current.position.ReadValue();
            }
            else if (InputManager.Instance.ActiveScheme == InputManager.Scheme.MouseAndKeyboard)
            {
                position = Mouse.current.position.ReadValue();
            }
            else
            {
                return false;
            }

            return ScreenPointOverlaps(position);
        }

        public override bool ScreenPointOverlaps(Vector2 point)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(transform as RectTransform, point, m_Camera);
        }

        public override bool WorldPointOverlaps(Vector3 point)
        {
            RectTransform rt = transform as RectTransform;
            // The world point is projected through Camera.main, but the rectangle test uses
            // m_Camera, the camera that renders the UI.
            Camera cam = Camera.main;

            if (cam != null)
            {
                Vector3 screenPoint = cam.WorldToScreenPoint(point);
                return RectTransformUtility.RectangleContainsScreenPoint(rt, screenPoint, m_Camera);
            }

            return false;
        }

        public override void Activated(InteractionController interaction)
        {
            base.Activated(interaction);

            // Clearing hover on both activation and deactivation keeps an enter event from an
            // earlier interaction from counting as hover in the next one.
            m_IsHover = false;
        }

        public override void Deactivated()
        {
            base.Deactivated();

            m_IsHover = false;
        }
    }
}
