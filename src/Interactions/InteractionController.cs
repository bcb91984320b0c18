/*
 * Runs one player interaction on a GameObject. Activate sets the wanted type flags; input
 * callbacks and Update then turn pointer, touch, stick and button input into state flags, clamp
 * drag offsets to the allowed swipe directions, and deactivate as soon as any state flag matches a
 * type flag. Attached behaviours may change the flags each frame, the view hears about every
 * change, and the collider decides whether the pointer is over the interaction. State survives
 * Deactivate, so callers can read the outcome until the next Activate or FlushState.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Interactions
{
    public class InteractionController : MonoBehaviour, IGameEventListener
    {
        [Header("Components")]
        [SerializeField] private InteractionBehaviour[] m_Behaviours;
        [SerializeField] private InteractionView m_View;
        [SerializeField] private InteractionCollider m_Collider;

        [Header("Settings")]
        [SerializeField] private bool m_ReleaseToSwipe;
        /// <summary>
        /// Drag distance in world units, multiplied by the transform's lossy scale, that maps to an
        /// X or Y of plus or minus one and bounds the drag offset.
        /// </summary>
        [SerializeField] private float m_SwipeThreshold;
        /// <summary>
        /// Only this button's action is subscribed in OnEnable, and HandleGamepadButton ignores
        /// every other button.
        /// </summary>
        [SerializeField] private InputUIManager.Buttons m_GamepadButton;
        /// <summary>
        /// When true, the stick never drives press, drag or release, leaving the configured button
        /// as the only gamepad input.
        /// </summary>
        [SerializeField] private bool m_IgnoreGamepadStick;

        /// <summary>
        /// Flags the current activation asks for; any one of them appearing in m_State completes
        /// the interaction.
        /// </summary>
        private InteractionFlags m_Type;
        /// <summary>
        /// Flags for what has happened since the last Activate or FlushState.
        /// </summary>
        private InteractionFlags m_State;
        private bool m_IsActive;
        private float m_Time;
        private float m_Duration;
        /// <summary>
        /// Where the current press began, in screen pixels and in world units; swipe tests use the
        /// screen value, drag offsets the world value.
        /// </summary>
        private Vector3 m_OriginalScreenMousePosition;
        private Vector3 m_OriginalWorldMousePosition;
        /// <summary>
        /// Each constraint is 1 when the type allows a swipe that way and 0 otherwise, so the clamp
        /// in HandlePointerDrag only permits movement toward wanted directions.
        /// </summary>
        private int m_LeftConstraint;
        private int m_RightConstraint;
        private int m_UpConstraint;
        private int m_DownConstraint;
        /// <summary>
        /// Offset at the last release, added back to new drags for Scrolled types so scrolling
        /// continues from where it stopped.
        /// </summary>
        private Vector3 m_OldDelta;
        private Vector3 m_PositionDelta;
        /// <summary>
        /// Pointer position in screen pixels, or the stick vector on gamepad;
        /// PointerInteraction_Performed writes it, and Update and the handlers read it.
        /// </summary>
        private Vector2 m_InputPosition;
        /// <summary>
        /// Held state of the pointer, tracked even while inactive so Activate can tell whether
        /// input is already down.
        /// </summary>
        private bool m_IsInputDown;
        private bool m_IsGamepad;
        private GameplayInputActions m_InputActions;

#region MonoBehaviour

        protected void Awake()
        {
            // Deactivate runs first so the components start inactive with no type; it does not
            // need the input actions fetched below.
            Deactivate();

            m_InputActions = InputManager.Instance.GameplayInputActions;
        }

        protected void OnEnable()
        {
            // The listener is only registered while enabled, so the scheme is read again here
            // rather than relying on OnEventRaised.
            m_IsGamepad = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;

            InputManager.Instance.RegisterListener(this);
            InputManager.Instance.RegisterActionMap(m_InputActions.Pointer.Get());
            InputManager.Instance.RegisterActionMap(m_InputActions.Interaction.Get());

            m_InputActions.Pointer.PointerInteraction.performed += PointerInteraction_Performed;
            m_InputActions.Pointer.PointerPress.started += PointerPress_Started;
            m_InputActions.Pointer.PointerPress.canceled += PointerPress_Canceled;

            // Only the action matching m_GamepadButton gets a handler; OnDisable removes all six,
            // which does nothing for handlers never added.
            switch (m_GamepadButton)
            {
                case InputUIManager.Buttons.South:
                    m_InputActions.Interaction.Zero.performed += ButtonSouth_Performed;
                    break;
                case InputUIManager.Buttons.East:
                    m_InputActions.Interaction.One.performed += ButtonEast_Performed;
                    break;
                case InputUIManager.Buttons.West:
                    m_InputActions.Interaction.Two.performed += ButtonWest_Performed;
                    break;
                case InputUIManager.Buttons.North:
                    m_InputActions.Interaction.Three.performed += ButtonNorth_Performed;
                    break;
                case InputUIManager.Buttons.Submit:
                    m_InputActions.Interaction.Submit.performed += ButtonSubmit_Performed;
                    break;
                case InputUIManager.Buttons.Cancel:
                    m_InputActions.Interaction.Cancel.performed += ButtonCancel_Performed;
                    break;
            }
        }

        protected void OnDisable()
        {
            m_InputActions.Pointer.PointerInteraction.performed -= PointerInteraction_Performed;
            m_InputActions.Pointer.PointerPress.started -= PointerPress_Started;
            m_InputActions.Pointer.PointerPress.canceled -= PointerPress_Canceled;

            InputManager.Instance.UnregisterListener(this, false);
            InputManager.Instance.UnregisterActionMap(m_InputActions.Pointer.Get());
            InputManager.Instance.UnregisterActionMap(m_InputActions.Interaction.Get());

            m_InputActions.Interaction.Zero.performed -= ButtonSouth_Performed;
            m_InputActions.Interaction.One.performed -= ButtonEast_Performed;
            m_InputActions.Interaction.Two.performed -= ButtonWest_Performed;
            m_InputActions.Interaction.Three.performed -= ButtonNorth_Performed;
            m_InputActions.Interaction.Submit.performed -= ButtonSubmit_Performed;
            m_InputActions.Interaction.Cancel.performed -= ButtonCancel_Performed;
        }

        private void Update()
        {
            if (!IsActive)
            {
                return;
            }

            // Pointer schemes compare last frame's Over flag with the collider's hover to raise
            // enter or exit; with no change, a held press that was registered becomes a drag.
            if (!m_IsGamepad)
            {
                bool prevMouseOver = IsOver;
                // When Ref() yields null, the pointer counts as over.
                bool isMouseOver = m_Collider.Ref()?.IsMouseOver ?? true;

                if (!prevMouseOver && isMouseOver)
                {
                    HandlePointerEnter();
                }
                else if (prevMouseOver && !isMouseOver)
                {
                    HandlePointerExit();
                }
                else
                {
                    if (m_IsInputDown && HasPressed)
                    {
                        HandlePointerDrag();
                    }
                }
            }

            if (m_IsGamepad)
            {
                // The stick acts as a virtual pointer: leaving the 0.1 dead zone presses, staying
                // out drags, and returning inside releases.
                if (!m_IgnoreGamepadStick)
                {
                    if (Mathf.Abs(m_InputPosition.magnitude) > .1f) // arbitrary threshold for the analogue sticks
                    {
                        if (m_IsInputDown == false)
                        {
                            HandlePointerPress();
                        }
                        else if (m_IsInputDown)
                        {
                            HandlePointerDrag();
                        }
                    }
                    else if (Mathf.Abs(m_InputPosition.magnitude) <= .1f) // arbitrary threshold for the analogue sticks
                    {
                        HandlePointerRelease();
                    }
                }
            }

            // Each enabled behaviour sees the flags left by the one before it, and the view is
            // told after every change.
            foreach (var behaviour in m_Behaviours)
            {
                if (behaviour != null && behaviour.enabled)
                {
                    var prevState = m_State;
                    var newState = behaviour.Tick(prevState);
                    if (newState != prevState)
                    {
                        m_State = newState;
                        m_View.Ref()?.StateChanged();
                    }
                }
            }
        }

#endregion MonoBehaviour

        /// <summary>
        /// Example: a threshold of 2 at lossy scale 1.5 gives a scaled distance of 3, so a drag
        /// offset of 1.5 in x reads as X = 0.5.
        /// </summary>
        public float X => m_PositionDelta.x / ScaledDistanceX;              // float ranging from -1 .. 1 depending on position on X-axis within stretch constraints
        public float Y => m_PositionDelta.y / ScaledDistanceY;              // float ranging from -1 .. 1 depending on position on Y-axis within stretch constraints
        public IEnumerable<InteractionBehaviour> Behaviours => m_Behaviours;
        public InteractionView View => m_View;
        public InteractionCollider Collider => m_Collider;

        /// <summary>
        /// True when the type and the argument share any bit; one shared bit is enough.
        /// </summary>
        public bool TypeHas(InteractionFlags type)
        {
            return ((int)m_Type & (int)type) > 0;
        }

        public bool IsActive
        {
            get => m_IsActive;
            // Setting the value either way also enables or disables the collider component and
            // stops every coroutine running on this controller.
            set
            {
                m_IsActive = value;

                if (m_Collider != null)
                {
                    m_Collider.enabled = value;
                }

                StopAllCoroutines();
            }
        }

        public InputUIManager.Buttons GamepadButton => m_GamepadButton;
        public float Time { get => m_Time; set => m_Time = value; }
        public float Duration { get => m_Duration; set => m_Duration = value; }

        // These properties are just for convenience when querying what happened as opposed
        // to the state just being flags

        public bool HasInteractionBeenSatisfied => (m_State & m_Type) > 0;
        /// <summary>
        /// A miss is either a timeout or an early interaction.
        /// </summary>
        public bool HasMissedRhythm => HasTimedOut || HasInteractedEarly;

        public bool HasTouched
        {
            get => StateHasAll(InteractionFlags.Touched);
            private set => SetState(InteractionFlags.Touched, value);
        }

        public bool HasExited
        {
            get => StateHasAll(InteractionFlags.Exited);
            private set => SetState(InteractionFlags.Exited, value);
        }

        public bool IsOver
        {
            get => StateHasAll(InteractionFlags.Over);
            private set => SetState(InteractionFlags.Over, value);
        }

        public bool IsDown
        {
            get => StateHasAll(InteractionFlags.Down);
            private set => SetState(InteractionFlags.Down, value);
        }

        public bool HasPressed
        {
            get => StateHasAll(InteractionFlags.Pressed);
            private set => SetState(InteractionFlags.Pressed, value);
        }

        public bool HasReleased
        {
            get => StateHasAll(InteractionFlags.Released);
            private set => SetState(InteractionFlags.Released, value);
        }

        public bool HasPressedAndReleased
        {
            get => StateHasAll(InteractionFlags.PressedAndReleased);
            private set => SetState(InteractionFlags.PressedAndReleased, value);
        }

        public bool HasSwipedLeft
        {
            get => StateHasAll(InteractionFlags.SwipedLeft);
            private set => SetState(InteractionFlags.SwipedLeft, value);
        }

        public bool HasSwipedRight
        {
            get => StateHasAll(InteractionFlags.SwipedRight);
            private set => SetState(InteractionFlags.SwipedRight, value);
        }

        public bool HasSwipedUp
        {
            get => StateHasAll(InteractionFlags.SwipedUp);
            private set => SetState(InteractionFlags.SwipedUp, value);
        }

        public bool HasSwipedDown
        {
            get => StateHasAll(InteractionFlags.SwipedDown);
            private set => SetState(InteractionFlags.SwipedDown, value);
        }

        public bool HasTimedOut
        {
            get => ((int)m_State & (int)InteractionFlags.TimedOut) > 0;
            private set => SetState(InteractionFlags.TimedOut, value);
        }

        public bool HasInteractedEarly
        {
            get => ((int)m_State & (int)InteractionFlags.InteractedEarly) > 0;
            private set => SetState(InteractionFlags.InteractedEarly, value);
        }

        /// <summary>
        /// contClick makes a press already held at activation count as a new press right away;
        /// without it, the held press only sets the origin for drags.
        /// </summary>
        public void Activate(InteractionFlags type, bool contClick = false)
        {
            // Activating twice is logged but still proceeds, and the new type flags are merged
            // into the existing ones.
            if (IsActive)
            {
                Debug.LogError("Activating already active interaction!", this);
            }

            // Timed and scrolled types are logged as errors here but are still merged into the
            // type below.
            if (((int)type & (int)InteractionFlags.TimedOut) > 0)
            {
                Debug.LogError(
                    "Activating interaction with TimedOut type. Instead, use ActivateTimed so a duration can be supplied (no need to pass TimedOut as part of the type).",
                    this);
            }

            if (((int)type & (int)InteractionFlags.Scrolled) > 0)
            {
                Debug.LogError(
                    "Activating interaction with Scrolled type. Instead, use ActivateScrolled so bounds can be supplied.",
                    gameObject);
            }

            IsActive = true;
            m_Type |= type;
            // State starts empty on each activation, so results from the previous run are lost at
            // this point.
            m_State = InteractionFlags.None;

            foreach (InteractionBehaviour behaviour in m_Behaviours)
            {
                behaviour.Ref()?.Activated(this);
            }

            m_View.Ref()?.Activated(this);
            m_Collider.Ref()?.Activated(this);

            m_PositionDelta = Vector3.zero;
            m_OldDelta = Vector3.zero;

            // For example, a SwipedLeft-only type gives left 1 and the rest 0, so x is clamped to
            // [-scaled distance, 0] and y to 0.
            m_LeftConstraint = TypeHas(InteractionFlags.SwipedLeft) ? 1 : 0;
            m_RightConstraint = TypeHas(InteractionFlags.SwipedRight) ? 1 : 0;
            m_UpConstraint = TypeHas(InteractionFlags.SwipedUp) ? 1 : 0;
            m_DownConstraint = TypeHas(InteractionFlags.SwipedDown) ? 1 : 0;

            if (contClick && m_IsInputDown)
            {
                HandlePointerPress();
            }
            else if (m_IsInputDown)
            {
                m_OriginalScreenMousePosition = m_InputPosition;
                m_OriginalWorldMousePosition = Camera.main.ScreenToWorldPoint(m_InputPosition);
            }
        }

        public void Deactivate()
        {
            // Components are told first, then the flags change; m_State is kept so callers can
            // still read the outcome.
            foreach (InteractionBehaviour behaviour in m_Behaviours)
            {
                behaviour.Ref()?.Deactivated();
            }

            m_View.Ref()?.Deactivated();
            m_Collider.Ref()?.Deactivated();

            IsActive = false;
            m_Type = InteractionFlags.None;
            // Clearing Over lets Update detect a fresh enter on the next activation if the pointer
            // is still on the collider.
            IsOver = false;
        }

        public void Reset()
        {
            // Differs from Deactivate only by asking the view to restore its initial look.
            Deactivate();
            m_View.Ref()?.ResetUI();
        }

        public void FlushState()
        {
            // Clears the results without touching activation or type, and without notifying the
            // view.
            m_State = InteractionFlags.None;
        }

        public void SwitchUI<T>() where T : InteractionView
        {
            // Looks only on this GameObject; the swap sends no Activated call to the new view and
            // no Deactivated call to the old one.
            m_View = GetComponent<T>();

            if (m_View == null)
            {
                Debug.LogError("Interaction " + gameObject.name + " failed to switch to UI type T as component not on same game object.");
            }
        }

        public void SwitchUI(InteractionView view)
        {
            m_View = view;
        }

        public void OnEventRaised(GameEvent raisedEvent)
        {
            // Only the InputManager's own event matters here. On a scheme change, the held input
            // and position are dropped so nothing carries over between devices.
            if (raisedEvent == InputManager.Instance)
            {
                m_IsGamepad = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
                m_InputPosition = Vector2.zero;
                m_IsInputDown = false;

                if (m_IsGamepad)
                {
                    // Gamepad has no hover, so the flag is cleared here.
                    IsOver = false;
                }

                if (m_View != null)
                {
                    m_View.InputSchemeUpdate();
                }
            }
        }

        /// <summary>
        /// Both scaled distances follow the transform's world scale, so a scaled-up object needs a
        /// proportionally longer drag.
        /// </summary>
        private float ScaledDistanceX => m_SwipeThreshold * this.transform.lossyScale.x;
        private float ScaledDistanceY => m_SwipeThreshold * this.transform.lossyScale.y;

        private void HandlePointerPress()
        {
            m_IsInputDown = true;

            if (IsActive == false)
            {
                return;
            }

            // The position is read straight from the action at press time rather than waiting for
            // the next movement callback.
            m_InputPosition = m_InputActions.Pointer.PointerInteraction.ReadValue<Vector2>();

            // A pointer press outside the collider is ignored apart from recording that input is
            // down; gamepad presses skip this check.
            if (!m_IsGamepad)
            {
                if (m_Collider != null && !m_Collider.IsMouseOver)
                {
                    return;
                }
            }

            IsDown = true;
            HasPressed = true;
            m_OriginalScreenMousePosition = m_InputPosition;
            m_OriginalWorldMousePosition = Camera.main.ScreenToWorldPoint(m_InputPosition);
            DeactivateIfRequired();
        }

        private void HandlePointerDrag()
        {
            if (IsActive == false)
            {
                return;
            }

            // World-space offset from the press origin; assigning the Vector3 difference to a
            // Vector2 keeps only x and y.
            Vector2 tapDelta = Camera.main.ScreenToWorldPoint(m_InputPosition) - m_OriginalWorldMousePosition;
            // Scrolled types add the offset kept at the last release, so a second drag continues
            // from where the first ended.
            m_PositionDelta = TypeHas(InteractionFlags.Scrolled) ? tapDelta + m_OldDelta.AsVector2() : tapDelta;

            // For a type with only SwipedRight and a scaled distance of 3, x lies in [0, 3] and y
            // stays 0.
            m_PositionDelta.x = Mathf.Clamp(m_PositionDelta.x, -m_LeftConstraint * ScaledDistanceX, m_RightConstraint * ScaledDistanceX);
            m_PositionDelta.y = Mathf.Clamp(m_PositionDelta.y, -m_DownConstraint * ScaledDistanceY, m_UpConstraint * ScaledDistanceY);
            m_View.Ref()?.PositionUpdate(m_PositionDelta);

            if (!m_ReleaseToSwipe)
            {
                Vector2 startPos = new Vector2(m_OriginalScreenMousePosition.x, m_OriginalScreenMousePosition.y);
                Vector2 delta = m_InputPosition - startPos;

                // A dot product with a unit axis is the signed distance along it. For example,
                // delta (-20, 3) gives 20 for left and 3 for up, so only SwipedLeft is set; a
                // diagonal can set two flags.
                if (Vector2.Dot(delta, Vector2.left) > 15f)
                {
                    HasSwipedLeft = true;
                }

                if (Vector2.Dot(delta, Vector2.right) > 15f)
                {
                    HasSwipedRight = true;
                }

                if (Vector2.Dot(delta, Vector2.up) > 15f)
                {
                    HasSwipedUp = true;
                }

                if (Vector2.Dot(delta, Vector2.down) > 15f)
                {
                    HasSwipedDown = true;
                }
            }

            DeactivateIfRequired();
        }

        private void HandlePointerRelease()
        {
            m_IsInputDown = false;

            if (IsActive == false)
            {
                return;
            }

            m_InputPosition = m_InputActions.Pointer.PointerInteraction.ReadValue<Vector2>();

            // Saved so Scrolled types can resume from here on the next drag.
            m_OldDelta = m_PositionDelta;

            // Release always checks for swipes, with a 5-pixel threshold, lower than the 15 used
            // during drags.
            Vector2 startPos = new Vector2(m_OriginalScreenMousePosition.x, m_OriginalScreenMousePosition.y);
            Vector2 swipe = m_InputPosition - startPos;

            if (Vector2.Dot(swipe, Vector2.left) > 5f)
            {
                HasSwipedLeft = true;
            }

            if (Vector2.Dot(swipe, Vector2.right) > 5f)
            {
                HasSwipedRight = true;
            }

            if (Vector2.Dot(swipe, Vector2.up) > 5f)
            {
                HasSwipedUp = true;
            }

            if (Vector2.Dot(swipe, Vector2.down) > 5f)
            {
                HasSwipedDown = true;
            }

            // Released is set even if the press began outside the collider, as long as the
            // interaction is active.
            IsDown = false;
            HasReleased = true;

            DeactivateIfRequired();
        }

        private void HandlePointerEnter()
        {
            if (IsActive == false)
            {
                return;
            }

            // Touched records that the pointer has entered at least once; Over tracks whether it
            // is there now.
            HasTouched = true;
            IsOver = true;
            DeactivateIfRequired();
        }

        private void HandlePointerExit()
        {
            if (IsActive == false)
            {
                return;
            }

            IsOver = false;
            // Exited stays set after re-entry, while Over follows the pointer.
            HasExited = true;
            DeactivateIfRequired();
        }

        private void HandleGamepadButton(InputUIManager.Buttons button, bool isPressed)
        {
            InputUIManager.Buttons buttonToHandle = m_GamepadButton;

            if (IsActive && button == buttonToHandle)
            {
                // IsDown mirrors the button. Pressed is set on the first press, and Released only
                // on a release after that, so a release with no recorded press is ignored.
                IsDown = isPressed;

                if (HasPressed && isPressed == false)
                {
                    HasReleased = true;
                    DeactivateIfRequired();
                }
                else if (HasPressed == false && isPressed)
                {
                    HasPressed = true;
                    DeactivateIfRequired();
                }
            }
        }

        private bool StateHasAny(InteractionFlags interactions)
        {
            return (m_State & interactions) != InteractionFlags.None;
        }

        private bool StateHasAll(InteractionFlags interactions)
        {
            // True only when every bit of the argument is present in the state.
            return (m_State & interactions) == interactions;
        }

        private void SetState(InteractionFlags interaction, bool value)
        {
            InteractionFlags prevState = m_State;
            // The view hears about a change only when the flags actually differ, so setting a flag
            // that is already set is silent.
            m_State = value ? m_State | interaction : m_State & ~interaction;

            if (prevState != m_State)
            {
                m_View.Ref()?.StateChanged();
            }
        }

        private void DeactivateIfRequired()
        {
            // Satisfied means any type flag appears in the state, so a type combining several
            // flags finishes on the first of them.
            if (IsActive && HasInteractionBeenSatisfied)
            {
                Deactivate();
            }
        }

        private void PointerInteraction_Performed(InputAction.CallbackContext ctx)
        {
            // Only stores the position; Update and the press handlers act on it.
            m_InputPosition = ctx.ReadValue<Vector2>();
        }

        private void PointerPress_Started(InputAction.CallbackContext ctx)
        {
            HandlePointerPress();
        }

        private void PointerPress_Canceled(InputAction.CallbackContext ctx)
        {
            HandlePointerRelease();
        }

        private void ButtonSouth_Performed(InputAction.CallbackContext ctx)
        {
            HandleGamepadButton(InputUIManager.Buttons.South, ctx.ReadValueAsButton());
        }

        private void ButtonEast_Performed(InputAction.CallbackContext ctx)
        {
            HandleGamepadButton(InputUIManager.Buttons.East, ctx.ReadValueAsButton());
        }

        private void ButtonWest_Performed(InputAction.CallbackContext ctx)
        {
            HandleGamepadButton(InputUIManager.Buttons.West, ctx.ReadValueAsButton());
        }

        private void ButtonNorth_Performed(InputAction.CallbackContext ctx)
        {
            HandleGamepadButton(InputUIManager.Buttons.North, ctx.ReadValueAsButton());
        }

        private void ButtonSubmit_Performed(InputAction.CallbackContext ctx)
        {
            HandleGamepadButton(InputUIManager.Buttons.Submit, ctx.ReadValueAsButton());
        }

        private void ButtonCancel_Performed(InputAction.CallbackContext ctx)
        {
            HandleGamepadButton(InputUIManager.Buttons.Cancel, ctx.ReadValueAsButton());
        }
    }
}
