/*
 * Turns input into player movement and zone interaction. Callbacks registered in OnEnable and
 * removed in OnDisable do one of three things: move the player directly, set a pointer walk target
 * for Update to act on, or interact with the zone that Update last chose as interactionZone.
 * Update picks that zone each frame, by player proximity for gamepad or pointer hover otherwise,
 * and sets the zones' focus prompts to match. Movement and interaction stop early when zones is
 * empty. A non-null constrainZone limits interaction to that one zone and blocks free movement.
 */
using Fentafen.Audio;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerController : MonoBehaviour
{
    public Actor player;

    public OrderedZoneSet zones;
    public ZoneVar constrainZone;
    [SerializeField] GameEvent playerInteraction;

    /// <summary>
    /// Set on pointer press and consumed on release, so a release counts as an interaction only if
    /// zones existed when the press began.
    /// </summary>
    bool inputInitiated = false;

    /// <summary>
    /// Pointer x positions inside any of these ranges are rejected as walk targets.
    /// </summary>
    [SerializeField, FloatRange.Options(0f, 1f, -1f, true, lower = -50f, upper = 50f)] List<FloatRange> deadZones;
    /// <summary>
    /// Bounds for pointer walk targets and for direct movement.
    /// </summary>
    [SerializeField, FloatRange.Options(0f, 1f, -1f, true, lower = -50f, upper = 50f)] FloatRange roomBounds;

    [SerializeField] SoundEffect interactionSfx;

    /// <summary>
    /// True while a zone interaction is under way. While it is set, UpdateZonePrompts leaves
    /// interactionZone null and the prompts unchanged.
    /// </summary>
    bool m_isEngagingZone = false;
    /// <summary>
    /// Zone chosen by the last UpdateZonePrompts, or null; interaction input acts on it.
    /// </summary>
    Zone interactionZone;

    // state by input type
    bool m_movingRight;
    /// <summary>
    /// Pointer walk target chosen in PerformInteraction and carried out by Update on a later frame
    /// when m_goToTargetPosition is set.
    /// </summary>
    float m_targetPosition;
    bool m_goToTargetPosition;
    /// <summary>
    /// Last position reported by PointerMove, used for hover tests and walk targets.
    /// </summary>
    Vector2 pointerPosition;

    /// <summary>
    /// Move input with a magnitude below this stops the player. For example, a stick value of 0.2
    /// stops the player instead of walking.
    /// </summary>
    const float WALK_THRESHOLD = 0.25f;
    void Awake()
    {
        ZonePromptManager.instance.CharacterScale = transform.localScale.x;
    }
    void OnEnable()
    {
        var im = InputManager.Instance;
        var input = im.GameplayInputActions;

        input.Character.PointerInteraction.started += OnPointerInteractionStarted;
        input.Character.PointerMove.performed += OnPointerMovePerformed;
        input.Character.PointerInteraction.canceled += OnPointerInteractionCanceled;

        input.Character.Move.performed += OnMovePerformed;
        input.Character.Move.canceled += OnMoveCanceled;
        input.Character.Interact.performed += OnInteractPerformed;

        im.RegisterActionMap(input.Character.Get());
        im.SchemeChanged += OnControlSchemeChanged;

        // Clears any engagement left over from before the component was disabled, so prompts
        // update again.
        m_isEngagingZone = false;
    }

    void OnDisable()
    {
        var im = InputManager.Instance;
        var input = im.GameplayInputActions;
        input.Character.PointerInteraction.started -= OnPointerInteractionStarted;
        input.Character.PointerMove.performed -= OnPointerMovePerformed;
        input.Character.PointerInteraction.canceled -= OnPointerInteractionCanceled;

        input.Character.Move.performed -= OnMovePerformed;
        input.Character.Move.canceled -= OnMoveCanceled;
        input.Character.Interact.performed -= OnInteractPerformed;
        
        InputManager.Instance.SchemeChanged -= OnControlSchemeChanged;
        InputManager.Instance.UnregisterActionMap(input.Character.Get());
    }

    void OnControlSchemeChanged(InputManager.Scheme newControlScheme)
    {
        // A scheme switch stops the player under the same conditions that let Move act, and it
        // also ends any zone engagement.
        if (zones.Count <= 0) return;
        if (constrainZone.value != null) return;
        if (!player.State.isInterruptable) return;
        RegisterPlayerInteraction();
        player.PlayerDirectedStop();
    }

    void OnPointerInteractionStarted(InputAction.CallbackContext ctx)
    {
        inputInitiated = zones.Count > 0;
    }
    void OnPointerInteractionCanceled(InputAction.CallbackContext ctx)
    {
        if (inputInitiated) PerformInteraction();
        inputInitiated = false;
    }

    void OnPointerMovePerformed(InputAction.CallbackContext ctx)
    {
        pointerPosition = ctx.ReadValue<Vector2>();
    }

    void OnMoveCanceled(InputAction.CallbackContext ctx)
    {
        // Cancel passes the action's released value to Move. If that value is below
        // WALK_THRESHOLD, the player stops.
        Move(ctx.ReadValue<float>());
    }
    void OnMovePerformed(InputAction.CallbackContext ctx)
    {
        Move(ctx.ReadValue<float>());
    }

    void PerformInteraction()
    {
        if (zones.Count <= 0) return;
        // Under a constraint only the constrained zone can be interacted with, and no walk target
        // is set.
        if (constrainZone.value != null)
        {
            if (constrainZone.value == interactionZone)
                InteractWithZone();
            return;
        }
        // A focused zone takes priority over walking to the pointer.
        if (interactionZone != null)
        {
            InteractWithZone();
            return;
        }
        // Only the pointer's x is used. With roomBounds of −50 to 50, for example, a pointer x of
        // 60 sets no target.
        m_targetPosition = pointerPosition.x;
        if (m_targetPosition < roomBounds.min || m_targetPosition > roomBounds.max) return;
        foreach (var dead in deadZones)
        {
            if (dead.Contains(m_targetPosition)) return;
        }
        // The walk is deferred to Update and is flagged only when the player's current state can
        // be interrupted.
        m_goToTargetPosition = player.State.isInterruptable;
    }

    void OnInteractPerformed(InputAction.CallbackContext obj)
    {
        if (zones.Count <= 0) return;
        if (constrainZone.value != null)
        {
            if (constrainZone.value == interactionZone)
                InteractWithZone();
            return;
        }
        // Unlike a pointer release, the interact action never starts a walk when there is no zone.
        if (interactionZone == null) return;
        InteractWithZone();
    }
    /// <summary>
    /// Callers make sure interactionZone is non-null. Engagement is set before moving so that
    /// prompts stay as they are while the player heads to the zone.
    /// </summary>
    void InteractWithZone()
    {
        interactionSfx.Ref()?.Play();
        RegisterPlayerInteraction(true);
        var binding = interactionZone.binding;
        if (binding != null) binding.Raise();
        var arrival = interactionZone.arrivalZone;
        // A zone marked doNotArriveAt ends engagement at once, because the player is not sent
        // anywhere.
        if (arrival.doNotArriveAt)
        {
            m_isEngagingZone = false;
            return;
        }
        // Chairs make the player sit; any other arrival zone is walked to.
        if (arrival is ZoneChair chair)
        {
            player.SitAt(chair, ActorStateLibrary.PlayerDirectedWalking);
        }
        else
        {
            player.GoTo(arrival, ActorStateLibrary.PlayerDirectedWalking);
        }
    }

    void Move(float value)
    {
        if (zones.Count <= 0) return;
        if (constrainZone.value != null) return;
        if (!player.State.isInterruptable) return;
        RegisterPlayerInteraction();

        // The direction is kept for Update's gamepad bound checks, where a value of zero counts as
        // moving left.
        m_movingRight = value > 0;
        if (Mathf.Abs(value) < WALK_THRESHOLD)
        {
            player.PlayerDirectedStop();
            return;
        }
        // Input that would take the player further past a room bound is refused. For example, with
        // max 50 and the player at 50.2, a rightward input stops the player instead.
        if (m_movingRight && player.transform.position.x >= roomBounds.max)
        {
            player.PlayerDirectedStop();
            return;
        }
        if (value < 0 && player.transform.position.x <= roomBounds.min)
        {
            player.PlayerDirectedStop();
            return;
        }

        player.PlayerDirected(m_movingRight);
    }

    /// <summary>
    /// Always raises the interaction event. A zone interaction also hides every zone and pauses
    /// prompt updates, while any other interaction ends engagement.
    /// </summary>
    void RegisterPlayerInteraction(bool zoneInteraction = false)
    {
        playerInteraction.Raise();
        if (zoneInteraction)
        {
            m_isEngagingZone = true;
            foreach (var zone in zones) zone.SetVisible(false);
        }
        else
        {
            m_isEngagingZone = false;
        }
    }

    /// <summary>
    /// Clears interactionZone, then focuses the first zone that passes check and unfocuses all the
    /// others. If no zone passes, every zone goes idle. While engaged, prompts stay as they are
    /// unless the zone set has emptied, which ends the engagement.
    /// </summary>
    void UpdateZonePrompts(Func<Zone, bool> check)
    {
        interactionZone = null;
        if (m_isEngagingZone)
        {
            if (zones.Count == 0) m_isEngagingZone = false;
            else return;
        }
        foreach (var zone in zones)
        {
            if (interactionZone == null && check(zone))
            {
                interactionZone = zone;
                zone.SetFocused();
                foreach (var other in zones)
                {
                    if (other == zone) continue;
                    other.SetUnfocused();
                }
            }
        }
        if (interactionZone == null)
        {
            foreach (var zone in zones) zone.SetIdle();
        }
    }

    bool IsPointerHovering(Zone zone)
    {
        // Hovering means the zone's prompt position lies within the manager's interaction radius
        // of the pointer.
        return (zone.promptPosition.AsVector2() - pointerPosition).magnitude < ZonePromptManager.instance.InteractionRadius;
    }
    void Update()
    {
        // With no zones the player is stopped on every frame.
        if (zones.Count <= 0) player.PlayerDirectedStop();
        if (InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad)
            UpdateZonePrompts(IsPlayerProximal);
        else
            UpdateZonePrompts(IsPointerHovering);

        // Keep reasserting this so that the player remains stopped even if the paradigm
        // state is rewritten.

        if (InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad && zones.Count > 0)
        {
            // Move runs only when the stick's input changes, so a stick held still would carry the
            // player past a bound. These checks catch that on every frame.
            if (m_movingRight && player.transform.position.x >= roomBounds.max)
                player.PlayerDirectedStop();
            if (!m_movingRight && player.transform.position.x <= roomBounds.min)
                player.PlayerDirectedStop();
        }

        // A pending pointer walk runs once and its flag is cleared before it starts.
        if (!m_goToTargetPosition) return;
        m_goToTargetPosition = false;
        RegisterPlayerInteraction();
        player.GoTo(m_targetPosition, false, ActorStateLibrary.PlayerDirectedWalking);
    }

    bool IsPlayerProximal(Zone zone)
    {
        // The constrained zone always passes this check, so it can stay focused wherever the
        // player stands.
        return constrainZone.value == zone || zone.Covers(player.transform.position.x);
    }

    void OnDrawGizmos()
    {
        // Dead zones are drawn as red crosses around this object's y, and room bounds as orange
        // vertical lines; the previous gizmo color is restored afterwards.
        var tmp = Gizmos.color;
        Gizmos.color = Color.red;
        var pos = transform.position;
        foreach (var range in deadZones)
        {
            Gizmos.DrawLine(pos.NewX(range.min).NewY(pos.y - 5), pos.NewX(range.max).NewY(pos.y + 5));
            Gizmos.DrawLine(pos.NewX(range.min).NewY(pos.y + 5), pos.NewX(range.max).NewY(pos.y - 5));
        }
        Gizmos.color = new Color(1f, 0.4f, 0f); // orange
        Gizmos.DrawLine(new Vector2(roomBounds.min, pos.y - 20), new Vector2(roomBounds.min, pos.y + 20));
        Gizmos.DrawLine(new Vector2(roomBounds.max, pos.y - 20), new Vector2(roomBounds.max, pos.y + 20));
        Gizmos.color = tmp;
    }
}
