/*
 * Lets the player steer a held hand with pointer deltas or a gamepad stick, then lifts it to a set
 * height. Run enables the component, which subscribes the input callbacks, prepares both
 * skeletons, puts the virtual pointer at the player's position and starts SceneSequence.
 * SceneSequence plays the pickup after the "start" phase and turns motion on after "pick-up".
 * While motion is on, Update maps input to a target through UpdateHandPositionWithWorldDelta,
 * damps the player transform toward it, and scrubs a directional animation by speed. Rising above
 * m_ascensionHeight, or the scripted tween after dialogue, sets m_hasAscended.
 */
using UnityEngine;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Serialization = UnityEngine.Serialization;
using UnityEngine.InputSystem;
public class SpecialLimboHandAct : Technique
{
    public override string TechniqueName
    {
        get
        {
            return "Special Limbo Hand";
        }
    }

    [InspectorButton(nameof(DebugRun), typeof(SpecialLimboHandAct))]
    [SerializeField] TechniquePhaseController techPhaseController;
    [SerializeField] GameEvent m_dialogueCompleteEvent;
    [SerializeField] BoolVar m_hasAscended;

    [Header("Skeletons")]
    [SerializeField] SkeletonAnimation m_handSkeleton;
    [SerializeField] SkeletonAnimation m_playerSkeleton;

    [Header("Animations")]
    [SerializeField, SpineAnimation(dataField = nameof(m_handSkeleton))] string m_handPickupAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_handSkeleton))] string m_handHoldAnim;
    [SerializeField, Space, SpineAnimation(dataField = nameof(m_handSkeleton))] string m_handLeftStopAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_handSkeleton))] string m_handRightStopAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_handSkeleton))] string m_handUpStopAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_handSkeleton))] string m_handDownStopAnim;

    [Space]
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_playerPickupAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_playerHoldAnim;

    [Space]
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_playerLeftMoveAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_playerLeftStopAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_playerRightMoveAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_playerRightStopAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_playerUpMoveAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_playerUpStopAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_playerDownMoveAnim;
    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))] string m_playerDownStopAnim;
    [Header("Hand Motion")]
    [SerializeField, FloatRange.Options(0, 20, -1)] FloatRange m_moveAnimSpeedRange;
    /// <summary>
    /// World Y used twice: as the threshold Update checks and as the target of the ascent tween.
    /// </summary>
    [Serialization::FormerlySerializedAs("ascensionHeight")] [SerializeField] float m_ascensionHeight;
    [SerializeField, Range(0, 5)] float m_ascensionDuration;
    
    [Space]
    [SerializeField, PositionField("Boundary Centre")] Vector3 m_boundaryCenter;
    [SerializeField] float m_horizontalSoftBoundary;
    [SerializeField] float m_downwardSoftBoundary;
    [SerializeField] float m_upwardSoftBoundary;

    /// <summary>
    /// Input is the pointer offset divided by a soft boundary; output is the fraction of that
    /// boundary the hand moves. The last key's time also sets how far the virtual pointer may go
    /// sideways and down.
    /// </summary>
    [SerializeField] AnimationCurve m_pointerToHandCurve;
    [SerializeField] AnimationCurve m_upwardPointerToHandCurve;
    
    [Space]
    [SerializeField] float m_leftXAxisBoundary;
    [SerializeField] float m_rightXAxisBoundary ;
    [SerializeField] float m_lowerYAxisBoundary;
    [SerializeField] float m_upperYAxisBoundary;

    [Space]
    [SerializeField] float m_joystickSensitivity;
    [SerializeField] float m_pointerSensitivity;
    [SerializeField] float m_handSmoothingRate;
    /// <summary>
    /// A new scrub time closer than this to the current track time keeps the old time, so small
    /// speed changes do not flicker the pose.
    /// </summary>
    [SerializeField, Range(0, 0.1f)] float m_moveJitterEpsilon;
    [SerializeField] bool m_debugNeverFinish;

    /// <summary>
    /// Gate for Update; SceneSequence sets and clears it, and ascending in Update clears it.
    /// </summary>
    bool m_allowMotion;
    Transform m_playerTransform;

    /// <summary>
    /// Keeps the last performed value until the action is canceled, and Update adds it again every
    /// frame until then.
    /// </summary>
    Vector2 m_pointerDelta;
    Vector2 m_stickPosition;
    Vector3 m_startHandPosition;
    Vector3 m_targetHandPosition;
    /// <summary>
    /// Unmapped, accumulated pointer in world space; clamped each frame and drawn as a gizmo.
    /// </summary>
    Vector3 m_virtualPointerPosition;

    static bool ControllerDeviceInput => InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
    Spine.AnimationState m_handAnimState => m_handSkeleton.AnimationState;
    Spine.AnimationState m_playerAnimState => m_playerSkeleton.AnimationState;

    public void DebugRun() => Run();

    public void Run()
	{
        // Enabling first runs _OnEnable, so the input callbacks are live before motion is allowed.
        enabled = true;

        m_handSkeleton.Initialize(false);
        m_playerSkeleton.Initialize(false);

        m_playerTransform = m_playerSkeleton.transform;

        m_startHandPosition = m_playerTransform.position;
        // Starting the virtual pointer at the player keeps the first mapped target near where the
        // hand already is.
        m_virtualPointerPosition = m_startHandPosition;

        StartCoroutine(SceneSequence());
    }

    protected override void _OnEnable()
    {
        base._OnEnable();

        var sg = InputManager.Instance.GameplayInputActions;

        InputManager.Instance.RegisterActionMap(sg.Pointer.Get());
        sg.Pointer.PointerDelta.canceled += OnPointerDeltaCanceled;
        sg.Pointer.PointerDelta.performed += OnPointerDeltaPerformed;
        sg.Pointer.PointerInteractionController.canceled += OnPointerInteractionControllerCanceled;
        sg.Pointer.PointerInteractionController.performed += OnPointerInteractionControllerPerformed;

        InputManager.Instance.RegisterMouseVisibility(this, false);
    }

    /// <summary>
    /// Must undo exactly what _OnEnable added, or handlers would stack up across enables.
    /// </summary>
    protected override void _OnDisable()
    {
        base._OnDisable();

        var sg = InputManager.Instance.GameplayInputActions;

        InputManager.Instance.UnregisterActionMap(sg.Pointer.Get());
        sg.Pointer.PointerDelta.canceled -= OnPointerDeltaCanceled;
        sg.Pointer.PointerDelta.performed -= OnPointerDeltaPerformed;
        sg.Pointer.PointerInteractionController.canceled -= OnPointerInteractionControllerCanceled;
        sg.Pointer.PointerInteractionController.performed -= OnPointerInteractionControllerPerformed;

        InputManager.Instance.UnregisterMouseVisibility(this);
    }

    void OnPointerInteractionControllerCanceled(InputAction.CallbackContext ctx)
    {
        m_stickPosition = Vector2.zero;
    }

    void OnPointerInteractionControllerPerformed(InputAction.CallbackContext ctx)
    {
        m_stickPosition = ctx.ReadValue<Vector2>();
    }

    void OnPointerDeltaPerformed(InputAction.CallbackContext ctx)
    {
        m_pointerDelta = ctx.ReadValue<Vector2>();
    }

    void OnPointerDeltaCanceled(InputAction.CallbackContext ctx)
    {
        m_pointerDelta = Vector2.zero;
    }

    void ProcessPointerInput()
    {
        var camera = Camera.main;

        if (camera == null) return;

        // For an orthographic camera, orthographicSize * 2 / Screen.height is world units per
        // pixel: size 5 at 1000 pixels gives 0.01, so a 20-pixel delta at sensitivity 1 moves the
        // pointer 0.2 units.
        Vector2 worldDelta = camera.orthographicSize * 2f / Screen.height * m_pointerSensitivity * m_pointerDelta;

        UpdateHandPositionWithWorldDelta(worldDelta);
    }

    void ProcessJoystickInput()
    {
        // The stick value is added as a world offset once per frame.
        Vector2 worldDelta = m_joystickSensitivity * m_stickPosition;

        UpdateHandPositionWithWorldDelta(worldDelta);
    }

    void UpdateHandPositionWithWorldDelta(Vector2 worldDelta)
    {
        m_virtualPointerPosition += (Vector3)worldDelta;

        // xAxis and yAxis are read before clamping, so this frame's mapping uses the unclamped
        // offset.
        Vector3 relativePointer = m_virtualPointerPosition - m_boundaryCenter;

        float xAxis = relativePointer.x;
        float yAxis = relativePointer.y;

        // For example, a last key at time 1.5 with a horizontal soft boundary of 2 limits the
        // pointer to 3 units either side of the centre.
        float clampLimit = m_pointerToHandCurve.keys[m_pointerToHandCurve.length - 1].time * m_horizontalSoftBoundary;
        float bottomClampLimit = m_pointerToHandCurve.keys[m_pointerToHandCurve.length - 1].time * m_downwardSoftBoundary;
        Vector3 clamp = Vector3.zero;
        clamp.x = Mathf.Clamp(xAxis, -clampLimit, clampLimit);
        // Only the downward side is clamped; the pointer may rise without limit.
        clamp.y = Mathf.Max(yAxis, -bottomClampLimit);
        m_virtualPointerPosition = m_boundaryCenter + clamp;

        float horizontalDeltaPercentage = m_pointerToHandCurve.Evaluate(Mathf.Abs(xAxis) / m_horizontalSoftBoundary);
        float downwardDeltaPercentage = m_pointerToHandCurve.Evaluate(Mathf.Abs(yAxis) / m_downwardSoftBoundary);
        float upwardDeltaPercentage = m_upwardPointerToHandCurve.Evaluate(Mathf.Abs(yAxis) / m_upwardSoftBoundary);
            
        // Mirror the curve output by the offset's sign: offset 1, soft boundary 2 and a curve
        // value of 0.4 at 0.5 give centre.x + 0.8.
        float horizontalDelta = m_boundaryCenter.x + m_horizontalSoftBoundary * horizontalDeltaPercentage * Mathf.Sign(xAxis);
        float downwardDelta = m_boundaryCenter.y - m_downwardSoftBoundary * downwardDeltaPercentage;
        float upwardDelta = m_boundaryCenter.y + m_upwardSoftBoundary * upwardDeltaPercentage;
        // An offset of exactly zero on y takes the upward mapping.
        Vector3 delta = new Vector3(horizontalDelta, yAxis < 0 ? downwardDelta : upwardDelta, 0f);

        if (delta.x < m_leftXAxisBoundary)
        {
            delta.x = m_leftXAxisBoundary;
        }
        else if (delta.x > m_rightXAxisBoundary)
        {
            delta.x = m_rightXAxisBoundary;
        }

        if (delta.y < m_lowerYAxisBoundary)
        {
            delta.y = m_lowerYAxisBoundary;
        }

        if (delta.y > m_upperYAxisBoundary)
        {
            delta.y = m_upperYAxisBoundary;
        }

        m_targetHandPosition = delta;
    }

    /// <summary>
    /// Starts true so a slow first frame does not play a stop animation; a stop plays once, then
    /// waits for the next valid move.
    /// </summary>
    bool m_stopped = true;
    enum MoveDirection{
        Stopped = 0,
        Left = 1,
        Right = 2,
        Up = 3,
        Down = 4
    }

    private void Update()
    {
        // Order matters: input sets the target, the ascension check runs on last frame's position,
        // then damping, then animation from the resulting speed.
        if (!m_allowMotion)
            return;

        // movement towards target
        if (!ControllerDeviceInput)
        {
            ProcessPointerInput();
        }
        else
        {
            ProcessJoystickInput();
        }

        if (m_playerTransform.position.y > m_ascensionHeight)
        {
            m_hasAscended.value = true;
            m_allowMotion = false;
            return;
        }

        var newPos = m_playerTransform.position;
        var oldPos = newPos;
        newPos = Util.DampenTo(newPos, m_targetHandPosition, m_handSmoothingRate);
        m_playerTransform.position = newPos;
        // Velocity in world units per second, used both to pick a direction and as the scrub
        // speed.
        var delta = (newPos - oldPos) / Time.deltaTime;

        // animation
        var dir = (MoveDirection)(Mathf.Abs(delta.x) > Mathf.Abs(delta.y) ? (delta.x > 0 ? MoveDirection.Right : MoveDirection.Left) : (delta.y > 0 ? MoveDirection.Up : MoveDirection.Down));
        bool invalidMove = false;
        string animName = "";
        string handAnimName = default;

        // calculate whether the move is valid - if invalid then no animation and stop momentum
        float dot = 0;
        switch(dir)
        {
            case MoveDirection.Left:
                dot = Vector3.Dot(delta, Vector3.left);
                // Because the direction matches the sign of the velocity, dot is a non-negative
                // speed; below min the frame counts as a stop.
                invalidMove = dot < m_moveAnimSpeedRange.min;
                animName = invalidMove ? m_playerLeftStopAnim : m_playerLeftMoveAnim;
                // On a valid move the hand is not animated; it only gets an animation when
                // stopping.
                handAnimName = invalidMove ? m_handLeftStopAnim : default;
                break;
            case MoveDirection.Right:
                dot = Vector3.Dot(delta, Vector3.right);
                invalidMove = dot < m_moveAnimSpeedRange.min;
                animName = invalidMove ? m_playerRightStopAnim : m_playerRightMoveAnim;
                handAnimName = invalidMove ? m_handRightStopAnim : default;
                break;
            case MoveDirection.Up:
                dot = Vector3.Dot(delta, Vector3.up);
                invalidMove = dot < m_moveAnimSpeedRange.min;
                animName = invalidMove ? m_playerUpStopAnim : m_playerUpMoveAnim;
                handAnimName = invalidMove ? m_handUpStopAnim : default;
                break;
            case MoveDirection.Down:
                dot = Vector3.Dot(delta, Vector3.down);
                invalidMove = dot < m_moveAnimSpeedRange.min;
                animName = invalidMove ? m_playerDownStopAnim : m_playerDownMoveAnim;
                handAnimName = invalidMove ? m_handDownStopAnim : default;
                break;
        }

        // current track entry, used to avoid jitter between frames
        var cur = m_playerAnimState.GetCurrent(0);

        if (!invalidMove)
        {
            m_stopped = false;

            var trackEntry = m_playerAnimState.SetAnimation(0, animName, false);
            // Speed picks the pose instead of time: with max 10 and speed 5, t is 0.5 and the
            // frozen track sits halfway through the move animation.
            var t = Mathf.Clamp01(dot / m_moveAnimSpeedRange.max);
            trackEntry.TimeScale = 0;
            trackEntry.TrackTime = t * trackEntry.AnimationEnd;

            // Reusing the previous time when the same animation lands within epsilon keeps tiny
            // speed changes from jittering the pose.
            if (trackEntry.Animation == cur.Animation && Mathf.Abs(trackEntry.TrackTime - cur.TrackTime) < m_moveJitterEpsilon)
            {
                trackEntry.TrackTime = cur.TrackTime;
            }

            // Zero-time update of the animation state after changing the frozen entry.
            m_playerAnimState.Update(0);
        }
        else
        {
            // Further slow frames leave the queued hold loops playing instead of restarting the
            // stop animations.
            if (m_stopped)
                return;

            m_stopped = true;

            m_playerAnimState.SetAnimation(0, animName, false);
            m_handAnimState.SetAnimation(0, handAnimName, false);

            // Hold loops are queued to follow the stop animations on both skeletons.
            m_playerAnimState.AddAnimation(0, m_playerHoldAnim, true, 0);
            m_handAnimState.AddAnimation(0, m_handHoldAnim, true, 0);
        }
    }

    IEnumerator SceneSequence()
    {
        //start
        m_allowMotion = false;
        // Motion stays off until the phase controller reports "start".
        yield return techPhaseController.CompletedPhase("start");
        //reach to hand
        m_handAnimState.SetAnimation(0, m_handPickupAnim, false);
        TrackEntry reachTrack = m_playerAnimState.SetAnimation(0, m_playerPickupAnim, false);
        // Only the player's pickup is awaited; the hand pickup is assumed to run alongside it.
        yield return new WaitForSpineAnimationComplete(reachTrack);

        //grab hand
        m_handAnimState.SetAnimation(0, m_handHoldAnim, true);
        m_playerAnimState.SetAnimation(0, m_playerHoldAnim, true);

        yield return techPhaseController.CompletedPhase("pick-up");
        // Motion lasts only while dialogue is running; if none is running here, motion is switched
        // off again before the next frame.
        m_allowMotion = true;

        if(DialogueController.instance.isDialogueRunning)
            yield return new WaitForEvent(m_dialogueCompleteEvent);
        // Debug option that keeps motion on indefinitely and never reaches the ascent.
        if(m_debugNeverFinish)
        {
            while(true) yield return null;
        }
        //ascend
        m_allowMotion = false;
        yield return m_playerSkeleton.transform.DOMoveY(m_ascensionHeight, m_ascensionDuration).WaitForCompletion();

        m_hasAscended.value = true;

        //end
        enabled = false;
    }

    private void OnDrawGizmos()
    {
        // Skipped in edit mode, where the virtual pointer has not been seeded.
        if (!Application.isPlaying)
            return;

        var old = Gizmos.color;
        Gizmos.color = Color.magenta;
        Gizmos.DrawSphere(m_virtualPointerPosition, 0.5f);
        Gizmos.color = old;
    }
}
