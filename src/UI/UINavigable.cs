/*
 * Handles move events for a UISelectable by resolving a target for each direction. The target
 * comes either from NavigationHelper's directional search over all UISelectables or from an
 * explicit per-direction target. FindNext keeps stepping past candidates that NavigationHelper
 * reports as not navigable, each time using that candidate's own settings, until it finds one,
 * reaches null, or returns to the start. OnMove raises the matching direction event, plays a
 * sound, and then either moves the EventSystem selection or keeps it here and marks the event
 * used.
 */
using System;
using System.Collections.Generic;
using Fentafen.Audio;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    [RequireComponent(typeof(UISelectable))]
    public class UINavigable : MonoBehaviour, IMoveHandler
    {
        [Serializable]
        private struct DirectionConfig
        {
            public Modes m_Mode;
            public UISelectable m_Target;
        }

        public class NavigationResult
        {
            /// <summary>
            /// Result is null when no navigable target was found.
            /// </summary>
            public UINavigable Start { get; set; }
            public MoveDirection Direction { get; set; }
            public UISelectable Result { get; set; }
        }

        public enum Modes
        {
            Automatic, // UI Hints
            Explicit, // Works similarly to UI Navigation
        }

        [Header("Settings")]
        [SerializeField]
        private DirectionConfig m_Left;

        [SerializeField]
        private DirectionConfig m_Right;

        [SerializeField]
        private DirectionConfig m_Up;

        [SerializeField]
        private DirectionConfig m_Down;

        [Header("Sfx")]
        [SerializeField]
        private SoundEffect m_NavigatedSfx;

        [SerializeField]
        private SoundEffect m_UnableToNavigateSfx;

        private UISelectable m_Selectable;

        public void OnMove(AxisEventData eventData)
        {
            MoveDirection direction = eventData.moveDir;

            // The direction event fires before the selection changes, and it fires with a null
            // Result too.
            UISelectable result = FindNext(direction);
            Action<NavigationResult> @event = GetNavigatedEvent(direction);
            @event?.Invoke(new NavigationResult { Start = this, Direction = direction, Result = result });

            if (result != null)
            {
                m_NavigatedSfx.Ref()?.Play();

                // The target is notified before the selection is moved to it.
                result.OnNavigatedTo(eventData);
                eventData.selectedObject = result.gameObject;
            }
            else
            {
                m_UnableToNavigateSfx.Ref()?.Play();

                // Selection stays on this object, and Use() marks the move event as used.
                eventData.selectedObject = gameObject;
                eventData.Use();
            }
        }

        /// <summary>
        /// Cached lazily; RequireComponent guarantees a UISelectable on this GameObject.
        /// </summary>
        public UISelectable Selectable => (m_Selectable = (m_Selectable != null) ? m_Selectable : GetComponent<UISelectable>());

        public Modes LeftMode
        {
            get => m_Left.m_Mode;
            set => m_Left.m_Mode = value;
        }


        public UISelectable LeftTarget
        {
            get => m_Left.m_Target;
            set => m_Left.m_Target = value;
        }

        public Modes RightMode
        {
            get => m_Right.m_Mode;
            set => m_Right.m_Mode = value;
        }

        public UISelectable RightTarget
        {
            get => m_Right.m_Target;
            set => m_Right.m_Target = value;
        }

        public Modes UpMode
        {
            get => m_Up.m_Mode;
            set => m_Up.m_Mode = value;
        }

        public UISelectable UpTarget
        {
            get => m_Up.m_Target;
            set => m_Up.m_Target = value;
        }


        public Modes DownMode
        {
            get => m_Down.m_Mode;
            set => m_Down.m_Mode = value;
        }

        public UISelectable DownTarget
        {
            get => m_Down.m_Target;
            set => m_Down.m_Target = value;
        }

        public UISelectable FindLeft()
        {
            return FindNext(MoveDirection.Left);
        }

        public UISelectable FindRight()
        {
            return FindNext(MoveDirection.Right);
        }

        public UISelectable FindUp()
        {
            return FindNext(MoveDirection.Up);
        }

        public UISelectable FindDown()
        {
            return FindNext(MoveDirection.Down);
        }

        public UISelectable FindNext(MoveDirection direction)
        {
            UISelectable currentSelectable = Selectable;
            UISelectable result = null;

            // Based on Unity's NavigationHelper.FindNextSelectable, but updated to get around some pitfalls:
            // - Original: only checks the next object (once), ignoring any additional objects skipped over.
            // - This one: repeat the check multiple times until we get a valid result.
            // This has the effect of properly skipping over skipped objects like "Mainframe Login Screen".

            IEnumerable<UISelectable> navigables = UISelectable.All;
            // Each pass reads the current candidate's own UINavigable, so a skipped object's
            // settings choose the next hop. For example, moving Right from A finds B, and if B is
            // not navigable, B's Right setting finds C.
            while (currentSelectable != null)
            {
                var component = currentSelectable.GetComponent<UINavigable>();
                
                switch (component.GetMode(direction))
                {
                    case Modes.Automatic:
                        currentSelectable = NavigationHelper.FindInDirection(currentSelectable, direction, navigables);
                        break;
                    case Modes.Explicit:
                        currentSelectable = component.GetTarget(direction);
                        break;
                }
                
                // Reaching nothing, or coming back to this object, ends the search with no result.
                if ((currentSelectable == null) || (currentSelectable == Selectable))
                {
                    result = null;
                    break;
                }

                // A candidate that is not navigable does not end the search; the loop continues
                // from it.
                if (NavigationHelper.IsNavigable(currentSelectable))
                {
                    result = currentSelectable;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Only the four cardinal directions are valid; MoveDirection.None throws.
        /// </summary>
        private Modes GetMode(MoveDirection direction)
        {
            return direction switch
            {
                MoveDirection.Left => m_Left.m_Mode,
                MoveDirection.Right => m_Right.m_Mode,
                MoveDirection.Up => m_Up.m_Mode,
                MoveDirection.Down => m_Down.m_Mode,
                _ => throw new ArgumentOutOfRangeException(nameof(direction), direction, null)
            };
        }

        private UISelectable GetTarget(MoveDirection direction)
        {
            return direction switch
            {
                MoveDirection.Left => m_Left.m_Target,
                MoveDirection.Right => m_Right.m_Target,
                MoveDirection.Up => m_Up.m_Target,
                MoveDirection.Down => m_Down.m_Target,
                _ => throw new ArgumentOutOfRangeException(nameof(direction), direction, null)
            };
        }

        /// <summary>
        /// OnMove calls this for every move, so a None direction would throw here as well.
        /// </summary>
        private Action<NavigationResult> GetNavigatedEvent(MoveDirection direction)
        {
            return direction switch
            {
                MoveDirection.Left => LeftNavigated,
                MoveDirection.Right => RightNavigated,
                MoveDirection.Up => UpNavigated,
                MoveDirection.Down => DownNavigated,
                _ => throw new ArgumentOutOfRangeException(nameof(direction), direction, null)
            };
        }

        /// <summary>
        /// Initialised with no-op handlers, so invoking them works even with no subscribers.
        /// </summary>
        public event Action<NavigationResult> LeftNavigated = (_) => { };
        public event Action<NavigationResult> RightNavigated = (_) => { };
        public event Action<NavigationResult> UpNavigated = (_) => { };
        public event Action<NavigationResult> DownNavigated = (_) => { };
    }
}
