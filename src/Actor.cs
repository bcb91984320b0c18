/*
 * Drives a Spine-animated character as a queue-based state machine. Public commands such as GoTo,
 * SitAt, DoCustomAnimation, RoomTransition and PoseAt clear or extend m_StateQueue, and NextState
 * dequeues the next ActorState, plays its animation through PerformStateBehaviour and raises the
 * binding event. The queue advances from Spine track completion callbacks, or from UpdateWalking
 * each frame once a target x is reached. Sitting adds the chair's skin to the skeleton and
 * occupies the chair; standing strips it and frees the chair. Talking coroutines, toggled by
 * IsTalking, wait for a resting state, and Serialise/Deserialise round-trip position, state,
 * queue, target and changed animation pools.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using Spine.Unity.Modules;
using UnityEngine;
using UnityEngine.Serialization;
using MeshRenderer = UnityEngine.MeshRenderer;
using AnimationState = Spine.AnimationState;

/// <summary>
/// The required Id component supplies ID, which prefixes every save key this actor writes, so two
/// actors sharing an ID would overwrite each other's saved data.
/// </summary>
[RequireComponent(typeof(Id))]
[RequireComponent(typeof(Zone))]
[GenerateVarType(typeof(Actor))]
public class Actor : MonoBehaviour
{
    /// <summary>
    /// Used only by ArrivedAtTarget when snapping is off. The actor counts as arrived once |x -
    /// targetX| is below this value; for example, x = 3.7 with a target of 4.0 gives 0.3 &lt; 0.5,
    /// so it has arrived.
    /// </summary>
    public const float WorldSpaceArrivalDistance = 0.5f;
    /// <summary>
    /// Set at the end of Init. OnEnable reads it to choose between a full Init and only replaying
    /// PerformStateBehaviour on later enables.
    /// </summary>
    private bool m_HasInitialised;

    /// <summary>
    /// Filled lazily by the ID property. It stays null, and is looked up again on the next read, if
    /// the Id component yields null.
    /// </summary>
    private string m_ID;

    #region Animations

    [Header("Binding")]
    [SerializeField] private ActorVar binding;
    /// <summary>
    /// PerformStateBehaviour disables this zone while the state is Hidden and enables it again for
    /// every other state.
    /// </summary>
    [SerializeField] private Zone actorZone;

    [Header("Animations")]
    [SerializeField] private AnimCollection walkAnims;
    [SerializeField] private AnimCollection runAnims;
    [SerializeField] private AnimCollection idleAnims;
    [SerializeField] private AnimCollection sitDownAnims;
    [SerializeField] private AnimCollection sitIdleAnims;
    [SerializeField] private AnimCollection standUpAnims;
    [SerializeField] private TalkAnimCollection standingTalkAnims;
    [SerializeField] private TalkAnimCollection sitTalkAnims;
    [SerializeField] private AnimCollection enterHiddenAnims;
    [SerializeField] private AnimCollection exitHiddenAnims;
    [SerializeField] private AnimCollection reactAnims;
    [SerializeField] private AnimCollection reactIdleAnims;

    /// <summary>
    /// The pool used by both Custom and CustomLoop. Each public DoCustomAnimation call replaces it.
    /// It is saved separately from the other pools and becomes null after a load that finds no
    /// saved names.
    /// </summary>
    private AnimCollection m_CustomAnim;
    /// <summary>
    /// The collection that PlayAnimation last started. PlayAnimation uses it to avoid restarting
    /// the same pool every time a state is reapplied. StopTalking_Coroutine clears it so that the
    /// idle animation is replayed.
    /// </summary>
    private AnimCollection m_CurrentAnimCollection;
    /// <summary>
    /// Cached by the AnimState property on first use.
    /// </summary>
    private AnimationState m_AnimState;
    private SkeletonAnimation m_SkeletonAnim;

    /// <summary>
    /// When true, the completion of a one-shot custom animation does not advance the queue. The
    /// actor stays in Custom until StopCustomAnim or another command moves it on. Looping custom
    /// animations never read this flag.
    /// </summary>
    private bool m_HoldCustom;
    /// <summary>
    /// A one-shot callback for the current custom animation. ClearFuture drops it, and
    /// InvokeCustomAnimCallback nulls it before calling it, so it runs at most once.
    /// </summary>
    private System.Action m_CustomCompleteAction;

    /// <summary>
    /// Guards UnshareSkin so that SkinUtilities.UnshareSkin is called at most once per actor. Later
    /// chair-skin and SetSkin changes all work on the skin produced by that first call.
    /// </summary>
    private bool m_HasUnsharedSkin;
    #endregion

    #region Crowd

    /// <summary>
    /// Crowd membership follows the enabled state: OnEnable adds this actor to the set and
    /// OnDisable removes it.
    /// </summary>
    [Header("Crowd")]
    [SerializeField]
    [FormerlySerializedAs("m_reactionGroup")]
    private ActorSet m_crowd;

    /// <summary>
    /// Holds the pending reaction. React stops any earlier one first, so only one reaction is ever
    /// in flight and a repeated call restarts the delay.
    /// </summary>
    private Coroutine m_reactCoroutine;
    /// <summary>
    /// Holds the pending delayed exit. ExitWithDelay replaces it in the same way, so only the
    /// latest request runs.
    /// </summary>
    private Coroutine m_exitWithDelayCoroutine;

    #endregion

    #region Rendering

    [Header("Rendering")]
    [SerializeField] private int defaultSortingOrder;
    /// <summary>
    /// PerformStateBehaviour applies this mask mode for every state whose isHidden flag is false,
    /// and hiddenMaskMode otherwise.
    /// </summary>
    [SerializeField] private SpriteMaskInteraction defaultMaskMode;
    [SerializeField] private SpriteMaskInteraction hiddenMaskMode;

    private MeshRenderer m_MeshRenderer;

    #endregion

    #region Saving

    /// <summary>
    /// Each key is appended to "actor.&lt;ID&gt;." to form a separate save entry per animation
    /// pool, for example "actor.&lt;ID&gt;.WalkAnims" for walkAnims.
    /// </summary>
    private const string KEY_WALK_ANIMS = "WalkAnims";
    private const string KEY_RUN_ANIMS  = "RunAnims";
    private const string KEY_IDLE_ANIMS = "IdleAnims";
    private const string KEY_SIT_DOWN_ANIMS = "SitDownAnims";
    private const string KEY_SIT_IDLE_ANIMS = "SitIdleAnims";
    private const string KEY_STAND_UP_ANIMS = "StandUpAnims";

    private const string KEY_STANDING_START_TALK_ANIMS = "StandingStartTalkAnims";
    private const string KEY_STANDING_TALK_ANIMS = "StandingTalkAnims";
    private const string KEY_STANDING_STOP_TALK_ANIMS = "StandingStopTalkAnims";
    private const string KEY_SIT_START_TALK_ANIMS = "SitStartTalkAnims";
    private const string KEY_SIT_TALK_ANIMS = "SitTalkAnims";
    private const string KEY_SIT_STOP_TALK_ANIMS = "SitStopTalkAnims";

    private const string KEY_ENTER_HIDDEN_ANIMS = "EnterHiddenAnims";
    private const string KEY_EXIT_HIDDEN_ANIMS = "ExitHiddenAnims";
    private const string KEY_CUSTOM_ANIMS       = "CustomAnims";

    /// <summary>
    /// These speaking and response entries are written and read only when the matching controller
    /// is assigned.
    /// </summary>
    private const string KEY_SPEAKING_SPEAK_ANIMS = "Speaking.SpeakAnims";
    private const string KEY_SPEAKING_SITSPEAK_ANIMS = "Speaking.SitSpeakAnims";

    private const string KEY_RESPONSE_NEGATIVE_ANIMS = "Response.NegativeAnims";
    private const string KEY_RESPONSE_NEUTRAL_ANIMS  = "Response.NeutralAnims";
    private const string KEY_RESPONSE_POSITIVE_ANIMS = "Response.PositiveAnims";
    private const string KEY_RESPONSE_SITTING_NEGATIVE_ANIMS = "Response.SittingNegativeAnims";
    private const string KEY_RESPONSE_SITTING_NEUTRAL_ANIMS = "Response.SittingNeutralAnims";
    private const string KEY_RESPONSE_SITTING_POSITIVE_ANIMS = "Response.SittingPositiveAnims";

    [System.Serializable]
    private struct ActorSaveData
    {
        public Vector3 Position;
        public string State;
        public string ChairID;

        public string StateBeforeCustom;

        public List<string> StateQueue;

        public bool FacingRight;

        public string Animation;
        public int SortingOrder;

        public bool IsWalking;
        public string TargetZone;
        public float TargetWorldPosition;
        public bool SnapToTarget;
    }

    [System.Serializable]
    private struct AnimListSaveData
    {
        public string[] Anims;
    }
    #endregion

    #region State

    [Header("State")]
    [FormerlySerializedAs("state")][SerializeField] public ActorState m_State;
    /// <summary>
    /// Non-null from the start of SittingDown, or from SitInChairImmediate, until
    /// TransitionToStanding clears it. A scene that starts in SittingIdle must assign it.
    /// </summary>
    [FormerlySerializedAs("chair")][SerializeField] private ZoneChair m_Chair;

    /// <summary>
    /// Crowd membership and the binding value are set even while a snapshot is loading. State setup
    /// is then skipped, because Deserialise ends by calling Init itself.
    /// </summary>
    protected void OnEnable()
    {
        m_crowd.Ref()?.Add(this);

        if (binding != null) binding.value = this;

        if (Save.SaveManager.Instance.IsLoadingSnapshot)
            return;

        if (!m_HasInitialised)
        {
            Init();
        }
        else
        {
            // Init already calls PerformStateBehaviour, so only run it here when initialised before
            PerformStateBehaviour();
        }
    }

    /// <summary>
    /// Mirrors OnEnable, so a disabled actor is neither in its crowd nor published through the
    /// binding.
    /// </summary>
    protected void OnDisable()
    {
        m_crowd.Ref()?.Remove(this);
        
        if (binding != null) binding.value = null;
    }

    /// <summary>
    /// Movement arrival checks run every frame, but they only act while m_IsWalking is set.
    /// </summary>
    protected void Update()
    {
        UpdateWalking();
    }

    /// <summary>
    /// Cached with ??=. The Id component is read at most once per successful lookup.
    /// </summary>
    public string ID => m_ID ??= GetComponent<Id>()?.ID;
    public GameEvent Binding => binding;
    /// <summary>
    /// This name is also the key passed to dialogueComplete.WaitFor and Resolve.
    /// </summary>
    public string BindingName => binding.name;

    /// <summary>
    /// Prepares the skeleton and the renderer order, seats the actor if the scene starts it in
    /// SittingIdle, and logs a mismatch between the state and the chair. Only after that does it
    /// play the state's animation. Deserialise calls this again after restoring saved fields.
    /// </summary>
    private void Init()
    {
        // This seeds the overshoot check with the real start position. With the default of 0, an
        // actor at x = 5 heading for x = 3 would compare Sign(5-3) with Sign(0-3) and count as
        // overshot on its first frame.
        m_LastWorldX = transform.position.x;
        SkeletonAnim.Initialize(false);
        MeshRenderer.sortingOrder = defaultSortingOrder;
        if (State == ActorStateLibrary.SittingIdle)
        {
            if (m_Chair != null)
            {
                // SitInChairImmediate sets the state, skin, position, sort order, facing and
                // occupancy but plays no animation. The PerformStateBehaviour call below then
                // starts the sit-idle loop.
                SitInChairImmediate(m_Chair);
            }
            else
            {
                Debug.LogError($"Actor {name} set up to be sitting from scene start but has no chair assigned.", this);
            }
        }
        else if (m_Chair != null)
        {
            Debug.LogError($"Actor {name} set up to be sitting at chair {m_Chair} from scene start but is not in SittingIdle state", this);
        }

        PerformStateBehaviour();
        
        // mark as initialized
        m_HasInitialised = true;
    }

    /// <summary>
    /// Undoes the chair setup: it frees the chair, restores the default sort order and removes each
    /// chair-skin attachment from the skeleton's skin. m_Chair is cleared last because ChairSkin
    /// reads it. The state itself is left for the caller to change.
    /// </summary>
    public void TransitionToStanding()
    {
        m_Chair.Ref()?.Deoccupy();
        MeshRenderer.sortingOrder = defaultSortingOrder;
        if (ChairSkin != null)
        foreach (var attachment in ChairSkin.Attachments)
        {
            SkeletonAnim.skeleton.Skin.RemoveAttachment(attachment.Key.SlotIndex, attachment.Key.Name);
        }
        m_Chair = null;
    }

    /// <summary>
    /// Wraps a single animation name in a fresh collection. It never holds on the final frame and
    /// has no completion callback.
    /// </summary>
    public void DoCustomAnimation(string anim, bool loop)
    {
        m_CustomAnim = new AnimCollection(anim);
        DoCustomAnimation(loop, false);
    }

    /// <summary>
    /// Replaces the custom pool before queuing, because PerformCustomBehaviour reads m_CustomAnim
    /// when the Custom state starts.
    /// </summary>
    public void DoCustomAnimation(AnimCollection anim, bool loop, bool hold=false, System.Action onComplete=null)
    {
        m_CustomAnim = anim;
        DoCustomAnimation(loop, hold, onComplete);
    }

    /// <summary>
    /// Ends a looping or held custom animation by moving to the state queued after it, which is the
    /// state recorded before the custom one. Called in any other state, it only logs an error.
    /// </summary>
    public void StopCustomAnim()
    {
        if(!State.isCustom)
        {
            Debug.LogError($"Direction to stop custom animation for actor ({name}) not in a Custom state.", gameObject);
            return;
        }
        NextState();
    }

    /// <summary>
    /// Starts the custom animation, then seeks the current track-0 entry. For example, a startTime
    /// of 1.5 jumps 1.5 seconds into it. GetAnimationTime reads the same TrackTime, so the two can
    /// pause and resume a clip.
    /// </summary>
    public void DoCustomAnimationFromTime(AnimCollection animCollection, float startTime, bool loop, bool hold=false, System.Action onComplete=null)
    {
        DoCustomAnimation(animCollection, loop, hold, onComplete);

        AnimState.GetCurrent(0).TrackTime = startTime;
    }

    /// <summary>
    /// Builds the queue [Custom or CustomLoop, previous state, plus a resting state when the
    /// previous state is transient]. Starting from Walking gives [Custom, Walking, Idle]: walking
    /// resumes toward the stored target, and its arrival advances the actor to Idle. The switch
    /// happens immediately, even when the current state is not interruptable.
    /// </summary>
    private void DoCustomAnimation(bool loop, bool hold=false, System.Action onComplete=null)
    {
        // This only logs. Because loop queues CustomLoop, and OnCustomAnimLoop ignores
        // m_HoldCustom, looping wins.
        if (hold && loop)
        {
            Debug.LogError("Custom animation can't hold and loop at the same time...");
        }
        
        m_HoldCustom = hold;

        // The previous state is recorded only when leaving a non-custom state. Chained calls such
        // as Idle, then custom A, then custom B therefore still return to Idle.
        if (!State.isCustom)
        {
            m_StateBeforeCustom = State;
        }

        // This must run before onComplete is stored, since ClearFuture nulls
        // m_CustomCompleteAction as well as clearing the queue.
        ClearFuture();

        m_CustomCompleteAction = onComplete;

        m_StateQueue.Enqueue(loop ? ActorStateLibrary.CustomLoop : ActorStateLibrary.Custom);
        m_StateQueue.Enqueue(m_StateBeforeCustom);
        if (m_StateBeforeCustom.isMoving || m_StateBeforeCustom == ActorStateLibrary.StandingUp) m_StateQueue.Enqueue(ActorStateLibrary.Idle);
        else if (m_StateBeforeCustom == ActorStateLibrary.SittingDown) m_StateQueue.Enqueue(ActorStateLibrary.SittingIdle);
        NextState();
    }
    
    /// <summary>
    /// Unsubscribes itself so the callback runs once per track entry. The queue is advanced before
    /// the user callback, so that callback already sees the following state.
    /// </summary>
    private void OnCustomAnimComplete(TrackEntry trackEntry)
    {
        trackEntry.Complete -= OnCustomAnimComplete;

        if (!m_HoldCustom)
        {
            NextState();
        }
        
        InvokeCustomAnimCallback();
    }

    /// <summary>
    /// For a looping entry, Spine raises Complete at the end of each loop. Unsubscribing after the
    /// first means the callback fires once, after the first pass, while the state stays CustomLoop.
    /// </summary>
    private void OnCustomAnimLoop(TrackEntry trackEntry)
    {
        trackEntry.Complete -= OnCustomAnimLoop;

        InvokeCustomAnimCallback();
    }

    /// <summary>
    /// Used for both EnterHidden and ExitHidden. Advances to whatever the room transition queued
    /// next: Hidden after entering, Idle after exiting.
    /// </summary>
    private void HiddenTransitionComplete(TrackEntry trackEntry)
    {
        NextState();
    }

    /// <summary>
    /// Moves from SittingDown to the SittingIdle that SitAt queued after it.
    /// </summary>
    private void FinishedSitting(TrackEntry trackEntry)
    {
        trackEntry.Complete -= FinishedStanding;
        NextState();
    }

    /// <summary>
    /// Clears the chair first, then advances. Resetting the slots to the setup pose and applying
    /// Update(0) makes the removed chair attachments disappear in the same frame, not on the next
    /// animation tick.
    /// </summary>
    private void FinishedStanding(TrackEntry trackEntry)
    {
        trackEntry.Complete -= FinishedStanding;
        TransitionToStanding();
        NextState();
        SkeletonAnim.skeleton.SetSlotsToSetupPose();
        SkeletonAnim.Update(0);
    }

    /// <summary>
    /// The action is copied and nulled before it is invoked. A callback that starts another custom
    /// animation can then store its own action without it being wiped afterwards.
    /// </summary>
    private void InvokeCustomAnimCallback()
    {
        var completeAction = m_CustomCompleteAction;
        m_CustomCompleteAction = null;
        completeAction?.Invoke();
    }

    /// <summary>
    /// Does nothing when the chair has no matching skin. Otherwise it unshares first, so that
    /// AddSkin edits this actor's skin, then resets slots and applies Update(0) so the chair
    /// attachments appear at once.
    /// </summary>
    private void AddChairSkinToSkeleton()
    {
        if(ChairSkin != null)
        {
            UnshareSkin();
            SkeletonAnim.skeleton.Skin.AddSkin(ChairSkin);
            SkeletonAnim.skeleton.SetSlotsToSetupPose();
            SkeletonAnim.Update(0);
        }
    }

    /// <summary>
    /// Only the first call reaches SkinUtilities.UnshareSkin. Later calls keep working on the skin
    /// already unshared.
    /// </summary>
    private void UnshareSkin()
    {
        if (!m_HasUnsharedSkin)
        {
            m_HasUnsharedSkin = true;
            SkinUtilities.UnshareSkin(SkeletonAnim.skeleton, false, true);
        }
    }

    #endregion

    #region Crowd

    /// <summary>
    /// The set this actor joins while enabled.
    /// </summary>
    public ActorSet Crowd => m_crowd;

    /// <summary>
    /// Ignored unless the actor is in Idle or SittingIdle. A second call within the delay stops the
    /// first coroutine, which restarts the timer.
    /// </summary>
    public void React(Zone focusOn, float delay)
    {
        if (!(State == ActorStateLibrary.Idle || State == ActorStateLibrary.SittingIdle)) return;
        
        if (m_reactCoroutine != null) StopCoroutine(m_reactCoroutine);
        m_reactCoroutine = StartCoroutine(React_Coroutine(focusOn, delay));
    }

    /// <summary>
    /// Runs after the delay, when the state may have changed. It permanently swaps the resting idle
    /// pool for the reaction idle variants, plays one reaction, then reapplies the current state.
    /// Because reactAnims differs from the idle pool, that final PerformStateBehaviour does replay
    /// idle.
    /// </summary>
    private IEnumerator React_Coroutine(Zone focusOn, float delay)
    {
        // wait for the delay
        yield return new WaitForSeconds(delay);
        
        // This is computed after the delay, and any state other than Idle counts as sitting at
        // that point.
        bool isSitting = State != ActorStateLibrary.Idle;

        // if the crowd has a different idle animation set, change to it
        if (!reactIdleAnims.IsEmpty)
        {
            if (isSitting)
            {
                sitIdleAnims.UpdateVariations(reactIdleAnims);
            }
            else
            {
                idleAnims.UpdateVariations(reactIdleAnims);
            }
        }
        
        // this should make sure the actor is facing the right way when doing the reaction
        if (focusOn != null && !isSitting) TurnToward(focusOn.transform);
        
        // play the one shot anim
        var track = PlayAnimation(reactAnims, false);
        
        // wait for it to complete
        yield return new WaitForSpineAnimationComplete(track);

        // do actor state cleanup, resets actors back to idle pose :)
        PerformStateBehaviour();
        
        // all done
        m_reactCoroutine = null;
    }
    
    /// <summary>
    /// One delayed exit is pending at a time. A null moveBy ends up as Walking inside the private
    /// GoTo.
    /// </summary>
    public void ExitWithDelay(Zone exitZone, float delay, ActorState moveBy)
    {
        if (m_exitWithDelayCoroutine != null) StopCoroutine(m_exitWithDelayCoroutine);
        m_exitWithDelayCoroutine = StartCoroutine(ExitWithDelay_Coroutine(exitZone, delay, moveBy));
    }

    private IEnumerator ExitWithDelay_Coroutine(Zone exitZone, float delay, ActorState moveBy)
    {
        // The exit zone's own snapToTarget setting applies, because GoTo(Zone) copies it.
        yield return new WaitForSeconds(delay);

        GoTo(exitZone, moveBy);
        
        m_exitWithDelayCoroutine = null;
    }

    #endregion

    #region Rendering

    /// <summary>
    /// This changes only the stored default. The renderer picks it up the next time Init or
    /// TransitionToStanding applies it, and it is the value that gets saved.
    /// </summary>
    public int SortingOrder
    {
        get => defaultSortingOrder;
        set => defaultSortingOrder = value;
    }

    /// <summary>
    /// Unity's overloaded null check also triggers a fresh GetComponent lookup if the cached
    /// renderer was destroyed.
    /// </summary>
    private MeshRenderer MeshRenderer
    {
        get
        {
            if (m_MeshRenderer != null) return m_MeshRenderer;

            return m_MeshRenderer = GetComponent<MeshRenderer>();
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Writes the main record under "actor.&lt;ID&gt;", then one entry per animation pool under
    /// "actor.&lt;ID&gt;.&lt;key&gt;". Pools that have not changed are skipped, so on load they
    /// keep their scene values. The custom pool is written whenever one exists.
    /// </summary>
    public void Serialise()
    {
        var key = "actor." + ID;

        // FacingRight comes from the sign of ScaleX. A missing skeleton is read as 0, which is
        // saved as facing right.
        var saveData = new ActorSaveData
        {
            Position = transform.position,
            State = SerialiseActorState(State),
            ChairID = SerialiseZoneChair(Chair),

            StateBeforeCustom = SerialiseActorState(m_StateBeforeCustom),
            StateQueue = SerialiseActorStateQueue(m_StateQueue),

            FacingRight = (SkeletonAnim.skeleton?.ScaleX ?? 0f) >= 0,
            Animation = SkeletonAnim.AnimationName,
            SortingOrder = SortingOrder,

            IsWalking = m_IsWalking,
            TargetZone = SerialiseZone(m_TargetZone),
            TargetWorldPosition = m_TargetWorldPosition,
            SnapToTarget = m_SnapToTarget
        };

        // The main record must exist for Deserialise to do anything, since it reads this key with
        // TryRead and returns without it.
        SaveSystem.Write(key, saveData);
        
        // SerialiseAnimList writes only non-null pools whose IsChanged is true.
        SerialiseAnimList(key + "." + KEY_WALK_ANIMS, walkAnims);
        SerialiseAnimList(key + "." + KEY_RUN_ANIMS, runAnims);
        SerialiseAnimList(key + "." + KEY_IDLE_ANIMS, idleAnims);
        SerialiseAnimList(key + "." + KEY_SIT_DOWN_ANIMS, sitDownAnims);
        SerialiseAnimList(key + "." + KEY_SIT_IDLE_ANIMS, sitIdleAnims);
        SerialiseAnimList(key + "." + KEY_STAND_UP_ANIMS, standUpAnims);
        
        SerialiseAnimList(key+"."+KEY_STANDING_START_TALK_ANIMS, standingTalkAnims.StartTalkAnimation);
        SerialiseAnimList(key+"."+KEY_STANDING_TALK_ANIMS, standingTalkAnims.TalkAnimations);
        SerialiseAnimList(key+"."+KEY_STANDING_STOP_TALK_ANIMS, standingTalkAnims.StopTalkAnimation);

        SerialiseAnimList(key + "." + KEY_SIT_START_TALK_ANIMS, sitTalkAnims.StartTalkAnimation);
        SerialiseAnimList(key+"."+KEY_SIT_TALK_ANIMS, sitTalkAnims.TalkAnimations);
        SerialiseAnimList(key+"."+KEY_SIT_STOP_TALK_ANIMS, sitTalkAnims.StopTalkAnimation);
        
        SerialiseAnimList(key + "." + KEY_ENTER_HIDDEN_ANIMS, enterHiddenAnims);
        SerialiseAnimList(key + "." + KEY_EXIT_HIDDEN_ANIMS, exitHiddenAnims);

        // Written only while m_CustomAnim is set. With no entry, loading leaves the custom pool
        // null.
        SerialiseCustomAnimList(key + "." + KEY_CUSTOM_ANIMS);

        // The speaking and response pools are optional and are saved only when their controllers
        // exist. Deserialise applies the same checks.
        if (speakingController != null)
        {
            // Speaking
            SerialiseAnimList(key + "." + KEY_SPEAKING_SPEAK_ANIMS, speakingController.speakAnims);
            SerialiseAnimList(key + "." + KEY_SPEAKING_SITSPEAK_ANIMS, speakingController.sitSpeakAnims);
        }
        
        if (responseController != null)
        {
            // Response
            SerialiseAnimList(key+"."+KEY_RESPONSE_NEGATIVE_ANIMS, responseController.negativeResponseAnims);
            SerialiseAnimList(key+"."+KEY_RESPONSE_NEUTRAL_ANIMS, responseController.neutralResponseAnims);
            SerialiseAnimList(key+"."+KEY_RESPONSE_POSITIVE_ANIMS, responseController.positiveResponseAnims);
            SerialiseAnimList(key + "." + KEY_RESPONSE_SITTING_NEGATIVE_ANIMS, responseController.sittingNegativeResponseAnims);
            SerialiseAnimList(key + "." + KEY_RESPONSE_SITTING_NEUTRAL_ANIMS, responseController.sittingNeutralResponseAnims);
            SerialiseAnimList(key + "." + KEY_RESPONSE_SITTING_POSITIVE_ANIMS, responseController.sittingPositiveResponseAnims);
        }
    }

    /// <summary>
    /// Returns without changing anything when no main record exists. Otherwise it restores fields
    /// directly, without playing state behaviour, and finally re-initialises the skeleton, clears
    /// track 0 and runs Init. Init re-seats the actor if it is SittingIdle and plays the restored
    /// state's animation.
    /// </summary>
    public void Deserialise()
    {
        var key = "actor." + ID;
        if (!SaveSystem.TryRead<ActorSaveData>(key, out var saveData)) return;

        transform.position = saveData.Position;

        // Assigned directly rather than through NextState, so no binding event is raised and no
        // behaviour runs yet.
        State = DeserialiseActorState(saveData.State);
        // Init needs the chair resolved here, since it seats the actor when the restored state is
        // SittingIdle and logs an error if no chair is found.
        Chair = DeserialiseZoneChair(saveData.ChairID);
        m_StateBeforeCustom = DeserialiseActorState(saveData.StateBeforeCustom);

        // SerialiseActorStateQueue writes null for an empty queue, which JsonUtility saves as an
        // empty list.
        DeserialiseActorStateQueue(m_StateQueue, saveData.StateQueue);

        // Facing is skipped when the skeleton does not exist yet.
        if(SkeletonAnim.skeleton != null)
        {
            SkeletonAnim.skeleton.ScaleX = saveData.FacingRight ? 1f : -1f;
        }

        // This sets only the stored default. Init, called below, writes it to the renderer.
        SortingOrder = saveData.SortingOrder;

        // Pools without a saved entry, or with an empty name list, keep their current variations.
        DeserialiseAnimList(key + "." + KEY_WALK_ANIMS, walkAnims);
        DeserialiseAnimList(key + "." + KEY_RUN_ANIMS, runAnims);
        DeserialiseAnimList(key + "." + KEY_IDLE_ANIMS, idleAnims);
        DeserialiseAnimList(key + "." + KEY_SIT_DOWN_ANIMS, sitDownAnims);
        DeserialiseAnimList(key + "." + KEY_SIT_IDLE_ANIMS, sitIdleAnims);
        DeserialiseAnimList(key + "." + KEY_STAND_UP_ANIMS, standUpAnims);

        DeserialiseAnimList(key+"."+KEY_STANDING_START_TALK_ANIMS, standingTalkAnims.StartTalkAnimation);
        DeserialiseAnimList(key+"."+KEY_STANDING_TALK_ANIMS, standingTalkAnims.TalkAnimations);
        DeserialiseAnimList(key+"."+KEY_STANDING_STOP_TALK_ANIMS, standingTalkAnims.StopTalkAnimation);
     
        DeserialiseAnimList(key + "." + KEY_SIT_START_TALK_ANIMS, sitTalkAnims.StartTalkAnimation);
        DeserialiseAnimList(key+"."+KEY_SIT_TALK_ANIMS, sitTalkAnims.TalkAnimations);
        DeserialiseAnimList(key+"."+KEY_SIT_STOP_TALK_ANIMS, sitTalkAnims.StopTalkAnimation);
        
        DeserialiseAnimList(key + "." + KEY_ENTER_HIDDEN_ANIMS, enterHiddenAnims);
        DeserialiseAnimList(key + "." + KEY_EXIT_HIDDEN_ANIMS, exitHiddenAnims);

        DeserialiseCustomAnimList(key + "." + KEY_CUSTOM_ANIMS);
        
        if (speakingController != null)
        {
            // Speaking
            DeserialiseAnimList(key + "." + KEY_SPEAKING_SPEAK_ANIMS, speakingController.speakAnims);
            DeserialiseAnimList(key + "." + KEY_SPEAKING_SITSPEAK_ANIMS, speakingController.sitSpeakAnims);
        }
        
        if (responseController != null)
        {
            // Response
            DeserialiseAnimList(key+"."+KEY_RESPONSE_NEGATIVE_ANIMS, responseController.negativeResponseAnims);
            DeserialiseAnimList(key+"."+KEY_RESPONSE_NEUTRAL_ANIMS, responseController.neutralResponseAnims);
            DeserialiseAnimList(key+"."+KEY_RESPONSE_POSITIVE_ANIMS, responseController.positiveResponseAnims);
            DeserialiseAnimList(key + "." + KEY_RESPONSE_SITTING_NEGATIVE_ANIMS, responseController.sittingNegativeResponseAnims);
            DeserialiseAnimList(key + "." + KEY_RESPONSE_SITTING_NEUTRAL_ANIMS, responseController.sittingNeutralResponseAnims);
            DeserialiseAnimList(key + "." + KEY_RESPONSE_SITTING_POSITIVE_ANIMS, responseController.sittingPositiveResponseAnims);
        }
        
        // Restored before Init so that a walking actor resumes toward the same target. Init
        // re-seeds m_LastWorldX from the restored position.
        m_IsWalking = saveData.IsWalking;
        m_TargetZone = DeserialiseZone(saveData.TargetZone);
        m_TargetWorldPosition = saveData.TargetWorldPosition;
        m_SnapToTarget = saveData.SnapToTarget;

        // The empty animation on track 0, with a mix duration of 0, drops whatever was playing
        // before Init plays the restored state's animation.
        SkeletonAnim.Initialize(false);

        SkeletonAnim.AnimationState.SetEmptyAnimation(0, 0);
        Init();
    }

    /// <summary>
    /// Writes all current names of the custom pool, without the IsChanged check used for the other
    /// pools.
    /// </summary>
    private void SerialiseCustomAnimList(string key)
    {
        if (m_CustomAnim != null)
        {
            var animListSaveData = new AnimListSaveData
            { Anims = m_CustomAnim.Items.ToArray() };
            SaveSystem.Write(key, animListSaveData);
        }
    }

    /// <summary>
    /// Any read result without names sets m_CustomAnim to null, so a custom pool from before the
    /// load never survives it.
    /// </summary>
    private void DeserialiseCustomAnimList(string key)
    {
        var animListSaveData = SaveSystem.Read<AnimListSaveData>(key);
        if (animListSaveData.Anims != null && animListSaveData.Anims.Length > 0)
        {
            m_CustomAnim = new AnimCollection(animListSaveData.Anims);
        }
        else
        {
            m_CustomAnim = null;
        }
    }

    /// <summary>
    /// Null pools and pools whose IsChanged is false are not written.
    /// </summary>
    private void SerialiseAnimList(string key, AnimCollection anims)
    {
        if (anims != null && anims.IsChanged)
        {
            var animListSaveData = new AnimListSaveData
                { Anims = anims.Items.ToArray() };
            SaveSystem.Write(key, animListSaveData);
        }
    }

    /// <summary>
    /// Saved names are wrapped in a constant StringListRef and applied with UpdateVariations, the
    /// same call the public Change*Animations methods use.
    /// </summary>
    private void DeserialiseAnimList(string key, AnimCollection anims)
    {
        var animListSaveData = SaveSystem.Read<AnimListSaveData>(key);
        if (animListSaveData.Anims != null && animListSaveData.Anims.Length > 0)
        {
            var stringListRef = CreateStringListRef(animListSaveData.Anims);
            anims.UpdateVariations(stringListRef);
        }
    }

    /// <summary>
    /// Chairs are stored by their Id string, with null for no chair.
    /// </summary>
    private string SerialiseZoneChair(ZoneChair chair)
    {
        if (chair == null) return null;
        return chair.Id;
    }

    /// <summary>
    /// An empty Id, an unknown Id or an object without a ZoneChair all give null.
    /// </summary>
    private ZoneChair DeserialiseZoneChair(string chairID)
    {
        if (string.IsNullOrEmpty(chairID)) return null;

        var obj = IdManager.Lookup(chairID).Ref();
        return obj?.GetComponent<ZoneChair>();
    }

    /// <summary>
    /// Zones are stored by Id in the same way as chairs.
    /// </summary>
    private string SerialiseZone(Zone zone)
    {
        if (zone == null) return null;
        return zone.Id;
    }

    /// <summary>
    /// Resolved through IdManager, giving null for an empty or unresolved Id, or for an object with
    /// no Zone.
    /// </summary>
    private Zone DeserialiseZone(string zoneID)
    {
        if (string.IsNullOrEmpty(zoneID)) return null;

        var obj = IdManager.Lookup(zoneID).Ref();
        return obj?.GetComponent<Zone>();
    }

    /// <summary>
    /// States are stored by their object name, with null for no state. StateFromName maps the name
    /// back on load.
    /// </summary>
    private string SerialiseActorState(ActorState state)
    {
        return state.Ref()?.name;
    }

    /// <summary>
    /// Null or empty names give a null state rather than a library lookup.
    /// </summary>
    private ActorState DeserialiseActorState(string stateName)
    {
        if (string.IsNullOrEmpty(stateName)) return null;
        return ActorStateLibrary.StateFromName(stateName);
    }

    /// <summary>
    /// Both null and empty queues are saved as null. States keep their queue order in the list.
    /// </summary>
    private List<string> SerialiseActorStateQueue(Queue<ActorState> states)
    {
        if (states is null || !states.Any()) return null;

        return states.Select(SerialiseActorState).ToList();
    }

    /// <summary>
    /// The queue is emptied first, so saved entries replace any pending states rather than being
    /// appended. An empty name becomes a null entry.
    /// </summary>
    private void DeserialiseActorStateQueue(Queue<ActorState> stateQueue, IEnumerable<string> stateNames)
    {
        stateQueue.Clear();

        foreach (var stateName in stateNames)
        {
            stateQueue.Enqueue(DeserialiseActorState(stateName));
        }
    }

    /// <summary>
    /// Builds a constant-mode reference around a new StringList holding the names in order, so that
    /// saved names can be passed to UpdateVariations.
    /// </summary>
    private StringListRef CreateStringListRef(IEnumerable<string> animNames)
    {
        var list = new StringList();

        foreach (var anim in animNames)
        {
            list.Add(anim);
        }
        
        return new StringListRef
        {
            _mode = RefMode.Constant,
            _constant = list
        };
    }
    #endregion

    #region Saving

    /// <summary>
    /// Pending states, consumed front first by NextState. It is readonly, so every command clears
    /// and refills this one instance.
    /// </summary>
    private readonly Queue<ActorState> m_StateQueue = new Queue<ActorState>();

    #endregion

    #region State

    /// <summary>
    /// A raw setter: assigning a state here neither plays its animation nor raises the binding
    /// event.
    /// </summary>
    public ActorState State { get => m_State; 
        set => m_State = value;
    }

    /// <summary>
    /// A raw setter that does not occupy or free the chair.
    /// </summary>
    public ZoneChair Chair { get => m_Chair; 
        set => m_Chair = value;
    }

    /// <summary>
    /// The state to return to after custom animations, captured only when entering the first custom
    /// state.
    /// </summary>
    private ActorState m_StateBeforeCustom;
    private Skin m_ChairSkin;
    /// <summary>
    /// Lazily found from the chair's skin name and then cached. The cache is looked up again when
    /// the chair's skin name differs from the cached skin.
    /// </summary>
    private Skin ChairSkin
    {
        get
        {
            // When m_Chair is null, the previously cached skin is returned unchanged.
            if (m_Chair != null && (m_ChairSkin == null || m_ChairSkin.Name != m_Chair.skin))
            {
                m_ChairSkin = SkeletonAnim.Ref()?.skeleton?.Data?.FindSkin(m_Chair.skin);
            }
            return m_ChairSkin;
        }
    }

    /// <summary>
    /// Queues [StandingUp when seated in a chair, moveBy, Idle]. It switches at once only if the
    /// current state is interruptable. Otherwise the queue waits until the current state's own
    /// completion calls NextState. A non-moving moveBy is logged but still used.
    /// </summary>
    private void GoTo(ActorState moveBy)
    {
        // A null moveBy defaults to Walking.
        moveBy = moveBy != null ? moveBy : ActorStateLibrary.Walking;
        if(moveBy != null && !moveBy.isMoving)
        {
            Debug.LogError($"Actor {name} is trying to move using state {moveBy.name} that isn't intended for moving.", gameObject);
        }

        ClearFuture();

        var isSitting = State == ActorStateLibrary.SittingDown || State == ActorStateLibrary.SittingIdle;
        if ((m_Chair != null) & isSitting)
        {
            m_StateQueue.Enqueue(ActorStateLibrary.StandingUp);
        }
        m_StateQueue.Enqueue(moveBy);
        m_StateQueue.Enqueue(ActorStateLibrary.Idle);
        
        // For example, an actor in SittingIdle with a chair gets [StandingUp, Walking, Idle], and
        // moves on from here only when SittingIdle is interruptable.
        if (State.isInterruptable)
        {
            NextState();
        }
    }

    /// <summary>
    /// Also drops any pending custom-animation callback, so that a cancelled custom animation never
    /// reports completion.
    /// </summary>
    private void ClearFuture()
    {
        m_StateQueue.Clear();
        m_CustomCompleteAction = null;
    }

    /// <summary>
    /// The queue must be non-empty, because Queue.Dequeue throws on an empty queue. m_IsWalking is
    /// reset so that only the walking and running behaviours can switch it back on.
    /// </summary>
    private void NextState()
    {
        State = m_StateQueue.Dequeue();
        m_IsWalking = false;
        PerformStateBehaviour();
        if (binding != null) binding.Raise();
    }

    // Performs the default main setup for the current animation state
    // Note: Movement doesn't call this method, Movement should always set the state queue
    // to a resting state before they finish
    private void PerformStateBehaviour()
    {
        // A state not matched in this chain plays nothing new, but the visibility and mask updates
        // at the end still run.
        if (State == ActorStateLibrary.Idle)
        {
            PerformIdleBehaviour();
        }
        else if (State == ActorStateLibrary.Walking || State == ActorStateLibrary.PlayerDirectedWalking)
        {
            PerformWalkingBehaviour();
        }
        else if (State == ActorStateLibrary.Running || State == ActorStateLibrary.PlayerDirectedRunning)
        {
            PerformRunningBehaviour();
        }
        else if (State == ActorStateLibrary.SittingDown)
        {
            PerformSittingDownBehaviour();
        }
        else if (State == ActorStateLibrary.SittingIdle)
        {
            PerformSittingIdleBehaviour();
        }
        else if (State == ActorStateLibrary.StandingUp)
        {
            PerformStandingUpBehaviour();
        }
        else if (State == ActorStateLibrary.Custom)
        {
            PerformCustomBehaviour();
        }
        else if (State == ActorStateLibrary.CustomLoop)
        {
            PerformCustomLoopBehaviour();
        }
        else if (State == ActorStateLibrary.EnterHidden)
        {
            PerformEnterHiddenBehaviour();
        }
        else if (State == ActorStateLibrary.ExitHidden)
        {
            PerformExitHiddenBehaviour();
        }
        else if (State == ActorStateLibrary.Hidden)
        {
            PerformHiddenBehaviour();
        }

        // Only Hidden itself disables the zone and renderer. EnterHidden and ExitHidden stay
        // visible, but they switch the mask mode whenever their isHidden flag is set.
        var isVisible = State != ActorStateLibrary.Hidden;
        if (actorZone != null) actorZone.enabled = isVisible;
        if (MeshRenderer != null) MeshRenderer.enabled = isVisible;
        SkeletonAnim.maskInteraction = State.isHidden ? hiddenMaskMode : defaultMaskMode;
    }

    /// <summary>
    /// A looping random idle. PlayAnimation does not restart it if idle is already the current
    /// collection.
    /// </summary>
    private void PerformIdleBehaviour()
    {
        PlayAnimation(idleAnims, true);
    }
    /// <summary>
    /// m_BlockIsWalking is a one-shot flag set by Move. Consuming it here leaves m_IsWalking false,
    /// so player-directed movement plays its animation without target arrival checks, and ends
    /// through PlayerDirectedStop.
    /// </summary>
    private void PerformWalkingBehaviour()
    {
        PlayAnimation(walkAnims, true);
        // if the internal value is set to block, we shouldn't mark as walking
        // this allows the actor to still play the walking animations but not move
        if (!m_BlockIsWalking)
        {
            m_IsWalking = true;
        }
        else
        {
            m_BlockIsWalking = false;
        }
    }
    
    /// <summary>
    /// The same one-shot blocking rule as walking, applied to the run pool.
    /// </summary>
    private void PerformRunningBehaviour()
    {
        PlayAnimation(runAnims, true);
        // if the internal value is set to block, we shouldn't mark as walking
        // this allows the actor to still play the walking animations but not move
        if (!m_BlockIsWalking)
        {
            m_IsWalking = true;
        }
        else
        {
            m_BlockIsWalking = false;
        }
    }

    /// <summary>
    /// Expects m_TargetZone to be the ZoneChair that SitAt set; the explicit cast throws for any
    /// other zone. It places the actor at the chair's arrival x, sorts and faces it for the chair,
    /// occupies the chair, then plays sit-down once.
    /// </summary>
    private void PerformSittingDownBehaviour()
    {
        m_Chair = (ZoneChair)m_TargetZone;
        AddChairSkinToSkeleton();
        var pos = transform.position;
        // Only x changes. ArrivalPosition takes the current x, and y and z stay where they were.
        pos = pos.NewX(m_Chair.ArrivalPosition(pos.x));
        transform.position = pos;
        MeshRenderer.sortingOrder = m_Chair.arrivalSortOrder;
        // forChair bypasses Turn's rule that ignores turning in sitting states.
        Turn(m_Chair.rightFacing, true);
        m_Chair.Occupy();

        // FinishedSitting advances the queue when this one-shot completes.
        PlayAnimation(sitDownAnims, false, FinishedSitting);
    }

    /// <summary>
    /// The seated resting loop. Reaction idle variants may have replaced its pool.
    /// </summary>
    private void PerformSittingIdleBehaviour()
    {
        PlayAnimation(sitIdleAnims, true);
    }

    private void PerformStandingUpBehaviour()
    {

        // FinishedStanding clears the chair and advances the queue once this one-shot completes.
        PlayAnimation(standUpAnims, false, FinishedStanding);
    }

    private void PerformCustomBehaviour()
    {
        // A one-shot custom animation. OnCustomAnimComplete decides whether to advance, depending
        // on m_HoldCustom.
        PlayAnimation(m_CustomAnim, false, OnCustomAnimComplete);
    }

    private void PerformCustomLoopBehaviour()
    {
        // A looping custom animation. It never advances the queue by itself.
        PlayAnimation(m_CustomAnim, true, OnCustomAnimLoop);
    }

    /// <summary>
    /// restartIfSame forces a replay even when the same pool was the last one played. An empty pool
    /// skips straight to the next queued state.
    /// </summary>
    private void PerformEnterHiddenBehaviour()
    {
        if (!enterHiddenAnims.IsEmpty)
        {
        PlayAnimation(enterHiddenAnims, false, HiddenTransitionComplete, true);
        }
        else
        {
            NextState();
        }
    }

    /// <summary>
    /// Mirrors EnterHidden, replaying exitHiddenAnims or skipping straight to the next state when
    /// the pool is empty.
    /// </summary>
    private void PerformExitHiddenBehaviour()
    {
        if (!exitHiddenAnims.IsEmpty)
        {
        PlayAnimation(exitHiddenAnims, false, HiddenTransitionComplete, true);
        }
        else
        {
            NextState();
        }
    }

    /// <summary>
    /// Plays nothing and replaces the queue with [ExitHidden, Idle]. The next NextState, issued by
    /// RoomTransition, therefore always leads back through ExitHidden.
    /// </summary>
    private void PerformHiddenBehaviour()
    {
        m_StateQueue.Clear();
        m_StateQueue.Enqueue(ActorStateLibrary.ExitHidden);
        m_StateQueue.Enqueue(ActorStateLibrary.Idle);
    }

    #endregion

    /// <summary>
    /// Returns the track-0 entry that plays the collection. A looping collection picks a random
    /// loop, otherwise it plays once. When a custom callback is pending, an Interrupt handler logs
    /// if the entry is cut off before completing.
    /// </summary>
    private TrackEntry PlayAnimation(AnimCollection animCollection, bool loop, AnimationState.TrackEntryDelegate onComplete=null, bool restartIfSame=false)
    {
        // When the collection is already current, the existing entry is returned and onComplete is
        // not attached to it.
        if(!restartIfSame && m_CurrentAnimCollection == animCollection)
        {
            return AnimState.GetCurrent(0);
        }

        var track = loop ? animCollection.PlayRandomLoop(AnimState, gameObject) : animCollection.PlayOnce(AnimState, gameObject);
        if (onComplete != null)
        {
            track.Complete += onComplete;
            // The pending custom callback is captured now, so the log names the callback that was
            // pending when the animation started.
            var completeAction = m_CustomCompleteAction;
            if(completeAction != null)
            {
                track.Interrupt += entry =>
                {
                    if (!entry.IsComplete)
                    {
                        // If we get interrupted by a track and the onComplete from a custom track
                        // is still hanging around ready to be called it can cause nested anim states
                        if (onComplete == OnCustomAnimComplete)
                        {
                            Debug.LogError($"Actor custom animation interrupted preventing transition to queued state and invocation of custom anim complete callback: {completeAction.Method.Name} from type {completeAction.Method.DeclaringType}");
                        }
                        else if (onComplete == OnCustomAnimLoop)
                        {
                            Debug.LogError($"Actor custom animation interrupted preventing invocation of custom anim loop callback: {completeAction.Method.Name} from type {completeAction.Method.DeclaringType}");
                        }
                        else
                        {
                            Debug.LogError(onComplete.Method.Name + " not called for actor " + name + " as animation interrupted.");
                        }
                    }
                };
            }
        }
        
        // Recorded after the play call, so the next identical request is skipped unless
        // restartIfSame is set.
        m_CurrentAnimCollection = animCollection;

        return track;
    }
    #region Internal State
    /// <summary>
    /// Cached after the first read of SkeletonAnim.AnimationState.
    /// </summary>
    private AnimationState AnimState => m_AnimState ??= SkeletonAnim.AnimationState;

    /// <summary>
    /// Lazily fetched and cached, with Unity's null check triggering a new lookup if the component
    /// is destroyed.
    /// </summary>
    private SkeletonAnimation SkeletonAnim
    {
        get
        {
            if (m_SkeletonAnim != null) return m_SkeletonAnim;
            
            return m_SkeletonAnim = GetComponent<SkeletonAnimation>();
        }
    }
    # endregion

    #region Other Public API

    /// <summary>
    /// Reads TrackTime of the current track-0 entry, the same value DoCustomAnimationFromTime sets.
    /// </summary>
    public float GetAnimationTime()
    {
        return AnimState.GetCurrent(0).TrackTime;
    }

    /// <summary>
    /// Unshares before changing skins. While seated, the chair skin is added back on top of the new
    /// skin, which also resets the slots and applies Update(0). Otherwise the slots only return to
    /// the setup pose.
    /// </summary>
    public void SetSkin(string skin)
    {
        UnshareSkin();
        SkeletonAnim.Skeleton.SetSkin(skin);
        if(m_Chair != null)
        {
           AddChairSkinToSkeleton();
        }
        else
        {
            SkeletonAnim.Skeleton.SetSlotsToSetupPose();
        }
    }

    /// <summary>
    /// Exposes the resting pools, for example to callers that want to inspect or change them.
    /// </summary>
    public AnimCollection IdleAnims => idleAnims;
    public AnimCollection SitIdleAnims => sitIdleAnims;

    /// <summary>
    /// Change the animations for a given actor state.
    /// The passed in animations will be the only alternatives used in the regular animation pool for that state.
    /// Animations are resolved using Spine's string hashtable so it is reliant on low collision rates to ensure we
    /// derive the correct animations.
    /// </summary>
    /// <param name="actorState">The actor state to assign the animation collection to.</param>
    /// <param name="newAnimations">The animation collection.</param>
    public void ChangeStateAnimations(ActorState actorState, StringListRef newAnimations)
    {
        // The player-directed walking and running states share the walk and run pools. Hidden has
        // no pool and is ignored. A change takes effect the next time that pool is played.
        if (actorState == ActorStateLibrary.Idle)
        {
            idleAnims.UpdateVariations(newAnimations);
        }
        else if (actorState == ActorStateLibrary.Walking || 
                 actorState == ActorStateLibrary.PlayerDirectedWalking)
        {
            walkAnims.UpdateVariations(newAnimations);
        }
        else if (actorState == ActorStateLibrary.Running || 
                 actorState == ActorStateLibrary.PlayerDirectedRunning)
        {
            runAnims.UpdateVariations(newAnimations);
        }
        else if (actorState == ActorStateLibrary.SittingDown)
        {
            sitDownAnims.UpdateVariations(newAnimations);
        }
        else if (actorState == ActorStateLibrary.SittingIdle)
        {
            sitIdleAnims.UpdateVariations(newAnimations);
        }
        else if (actorState == ActorStateLibrary.StandingUp)
        {
            standUpAnims.UpdateVariations(newAnimations);
        }
        else if (actorState == ActorStateLibrary.Custom)
        {
            // Custom and CustomLoop share m_CustomAnim, so changing either one changes both.
            m_CustomAnim.UpdateVariations(newAnimations);
        }
        else if (actorState == ActorStateLibrary.CustomLoop)
        {
            m_CustomAnim.UpdateVariations(newAnimations);
        }
        else if (actorState == ActorStateLibrary.EnterHidden)
        {
            enterHiddenAnims.UpdateVariations(newAnimations);
        }
        else if (actorState == ActorStateLibrary.ExitHidden)
        {
            exitHiddenAnims.UpdateVariations(newAnimations);
        }
    }

    /// <summary>
    /// Change the talking animations for a given actor state.
    /// The passed in animations will be the only alternatives used in that state.
    /// Animations are resolved using Spine's string hashtable so it is reliant on low collision rates to ensure we
    /// derive the correct animations.
    /// </summary>
    /// <param name="sitting">Are the animations to be stored in the sitting pool? (Single bool for this version)</param>
    /// <param name="startAnimations">If not empty, play these animations once before talking</param>
    /// <param name="talkAnimations">The animation collection that is played while talking.
    ///                              Plays one at a time, waiting for playback to complete before switching to another animation.</param>
    /// <param name="speakAnimations">If not empty, optionally play these animations during playback of the start and talking animations.</param>
    /// <param name="stopAnimations">If not empty, play these animations once at the end of talking</param>
    public void ChangeTalkingAnimations(bool sitting, StringListRef startAnimations, StringListRef talkAnimations, StringListRef speakAnimations, StringListRef stopAnimations)
    {
        // Chooses the sitting or standing pools, and changes the speak pool only when a speaking
        // controller exists.
        var talkAnimCollection = sitting ? sitTalkAnims : standingTalkAnims;
        talkAnimCollection.StartTalkAnimation.UpdateVariations(startAnimations);
        talkAnimCollection.TalkAnimations.UpdateVariations(talkAnimations);
        talkAnimCollection.StopTalkAnimation.UpdateVariations(stopAnimations);
        
        if (speakingController == null) return;

        var speakAnimCollection = sitting ? speakingController.sitSpeakAnims : speakingController.speakAnims;
        speakAnimCollection.UpdateVariations(speakAnimations);
    }
    
    /// <summary>
    /// Change the response animations for a given actor state.
    /// The passed in animations will be the only alternatives used in the regular animation pool for that state.
    /// Animations are resolved using Spine's string hashtable so it is reliant on low collision rates to ensure we
    /// derive the correct animations.
    ///
    /// This version allows you to modify talking and response animations simultaneously.
    /// </summary>
    /// <param name="sitting">Are the animations to be stored in the sitting pool? (Single bool for this version)</param>
    /// <param name="startAnimations">If not empty, play these animations once before talking</param>
    /// <param name="talkAnimations">The animation collection that is played while talking.
    ///                              Plays one at a time, waiting for playback to complete before switching to another animation.</param>
    /// <param name="stopAnimations">If not empty, play these animations once at the end of talking</param>
    /// <param name="negativeResponseAnimations">If not empty, play when a negative response is given</param>
    /// <param name="neutralResponseAnimations">If not empty, play when a neutral response is given</param>
    /// <param name="positiveResponseAnimations">If not empty, play when a positive response is given</param>
    public void ChangeResponseAnimations(bool sitting, StringListRef startAnimations, StringListRef talkAnimations, StringListRef stopAnimations, StringListRef negativeResponseAnimations, StringListRef neutralResponseAnimations, StringListRef positiveResponseAnimations)
    {
        // Changes the same talk pools as ChangeTalkingAnimations, then the three response pools
        // for the chosen posture, when a response controller exists.
        var talkAnimCollection = sitting ? sitTalkAnims : standingTalkAnims;
        talkAnimCollection.StartTalkAnimation.UpdateVariations(startAnimations);
        talkAnimCollection.TalkAnimations.UpdateVariations(talkAnimations);
        talkAnimCollection.StopTalkAnimation.UpdateVariations(stopAnimations);

        if (responseController == null) return;
        
        var negativeResponseAnimCollection = sitting ? responseController.sittingNegativeResponseAnims : responseController.negativeResponseAnims;
        var neutralResponseAnimCollection = sitting ? responseController.sittingNeutralResponseAnims : responseController.neutralResponseAnims;
        var positiveResponseAnimCollection = sitting ? responseController.sittingPositiveResponseAnims : responseController.positiveResponseAnims;
        
        negativeResponseAnimCollection.UpdateVariations(negativeResponseAnimations);
        neutralResponseAnimCollection.UpdateVariations(neutralResponseAnimations);
        positiveResponseAnimCollection.UpdateVariations(positiveResponseAnimations);
    }
    #endregion

    #region Talking

    [Header("Talking")]
    [SerializeField] private SyncEvent dialogueComplete;
    [FormerlySerializedAs("activeTalkingController")][SerializeField] private SpeakingController speakingController;
    [SerializeField] private ResponseController responseController;

    /// <summary>
    /// Set once the talk controller has passed its waiting stage. The IsTalking setter only stops
    /// talking after this point.
    /// </summary>
    private bool m_TalkingHasStarted;
    /// <summary>
    /// Non-null while the talk controller coroutine is waiting or running.
    /// </summary>
    private Coroutine m_TalkingController;
    private bool m_IsTalking;

    /// <summary>
    /// Has the other actor reached the point where we should start talking?
    /// </summary>
    public bool IsTalking
    {
        get => m_IsTalking;
        // Setting false after talking has started runs StopTalking. Setting false before that lets
        // the waiting controller see it and exit on its own. Setting true while no controller
        // exists starts one, and setting true during a stop makes StopTalking start a new one when
        // it finishes.
        set
        {
            m_IsTalking = value;
            if (m_TalkingHasStarted && !m_IsTalking && m_TalkingController != null)
            {
                StartCoroutine(StopTalking_Coroutine());
            }
            else if (m_IsTalking && m_TalkingController == null)
            {
                m_TalkingController = StartCoroutine(TalkingController_Coroutine());
            }
        }
    }

    /// <summary>
    /// Polled every frame by the talk loop. Speaking is checked first, so it wins when both flags
    /// are set.
    /// </summary>
    public bool IsSpeaking { get; set; }
    public bool IsResponding { get; set; }

    /// <summary>
    /// Idle picks the standing pools, and every other state picks the sitting pools.
    /// </summary>
    private TalkAnimCollection TalkAnims => State == ActorStateLibrary.Idle ? standingTalkAnims : sitTalkAnims;

    [System.Serializable]
    public struct TalkAnimCollection
    {
        [FormerlySerializedAs("startTalkAnimation")]
        public AnimCollection StartTalkAnimation;
        
        [FormerlySerializedAs("talkAnimations")]
        public AnimCollection TalkAnimations;
        
        [FormerlySerializedAs("stopTalkAnimation")]
        public AnimCollection StopTalkAnimation;
    }
    
    /// <summary>
    /// Polls each frame until the actor is in Idle or SittingIdle, exits if talking was cancelled
    /// meanwhile, then registers the dialogue wait. It plays the optional start animation once and
    /// loops random talk animations, yielding to a speak or response animation whenever a flag is
    /// set. It runs until StopTalking stops it.
    /// </summary>
    private IEnumerator TalkingController_Coroutine()
    {
        for (;;)
        {
            // talking controller idles in the background constantly checking we can talk
            if(State == ActorStateLibrary.Idle || State == ActorStateLibrary.SittingIdle)
            {
                break;
            }
            yield return null;
        }

        if (!IsTalking)
        {
            // the conversation got interrupted whilst waiting to start talking
            m_TalkingController = null;
            yield break;
        }

        // Registered just before m_TalkingHasStarted is set, so every wait that starts is matched
        // by the Resolve in StopTalking_Coroutine.
        dialogueComplete.WaitFor(binding.name);

        m_TalkingHasStarted = true;

        if (!TalkAnims.StartTalkAnimation.IsEmpty)
        {
            var startTalkTrackEntry = PlayAnimation(TalkAnims.StartTalkAnimation, false);
            yield return new WaitForSpineAnimationComplete(startTalkTrackEntry);
        }

        // This plays directly on AnimState, bypassing PlayAnimation, so m_CurrentAnimCollection
        // does not name the talk pool.
        TalkAnims.TalkAnimations.PlayRandomLoop(AnimState, gameObject);
        
        for (;;)
        {
            var playedAnimation = false;
            if (speakingController != null && IsSpeaking)
            {
                yield return speakingController.PlaySpeakingAnimation(AnimState, State);
                playedAnimation = true;
            }
            else if (responseController != null && IsResponding)
            {
                yield return responseController.PlayResponseAnimation(AnimState, State);
                playedAnimation = true;
            }

            if (playedAnimation)
            {
                // when we leave the loop the animation changes to another talking animation
                TalkAnims.TalkAnimations.PlayRandomLoop(AnimState, gameObject);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Stops the talk controller, plays the optional stop animation if still in a resting state,
    /// and resolves the dialogue wait. If IsTalking was set true again in the meantime, a new
    /// controller is started.
    /// </summary>
    private IEnumerator StopTalking_Coroutine()
    {
        m_TalkingHasStarted = false;
        StopCoroutine(m_TalkingController);

        // Cancel any in progress speak/response animations so they don't throw off idle loops after talking stops
        IsSpeaking = false;
        IsResponding = false;

        // Animations are restored only in a resting state. Otherwise the current state's own
        // animation is left playing.
        if (State == ActorStateLibrary.Idle || State == ActorStateLibrary.SittingIdle)
        {
            if (!TalkAnims.StopTalkAnimation.IsEmpty)
            {
                var stopTalkTrackEntry = PlayAnimation(TalkAnims.StopTalkAnimation, false);
                yield return new WaitForSpineAnimationComplete(stopTalkTrackEntry, true);
            }
            
            // Talk animations bypassed PlayAnimation, so the recorded collection can still be the
            // idle pool. Clearing it makes PerformStateBehaviour replay idle instead of returning
            // the talk track.
            m_CurrentAnimCollection = null;
            PerformStateBehaviour();
        }

        // Resolved regardless of state, closing the wait opened in TalkingController_Coroutine.
        dialogueComplete.Resolve(binding.name);
        
        if (IsTalking)
        {
            m_TalkingController = StartCoroutine(TalkingController_Coroutine());
        }
        else
        {
            m_TalkingController = null;
        }
    }
    #endregion

    #region Movement

    /// <summary>
    /// The zone being walked to, or null when the target is a plain world x.
    /// </summary>
    public Zone TargetZone => m_TargetZone;
    /// <summary>
    /// Reads the first walk animation's translate timeline for bone 0, taking the time and x of its
    /// last keyframe at index (FrameCount - 1) * ENTRIES. The speed is |x| * lossyScale.x / |time|;
    /// for example, x = 300, time = 2 and scale 0.01 give 1.5 units per second. It returns 0 only
    /// when there is no animation state.
    /// </summary>
    public float WalkingSpeed
    {
        get
        {
            if(AnimState == null)
            {
                return 0f;
            }
            var xAnim = AnimState.Data.SkeletonData.FindAnimation(walkAnims.GetAnimation(0));
            var timeline = xAnim.FindTranslateTimelineForBone(0);

            var finalFrameIndex = (timeline.FrameCount - 1) * TranslateTimeline.ENTRIES;
            var finalTime = Mathf.Abs(timeline.Frames[finalFrameIndex]);
            var finalX = Mathf.Abs(timeline.Frames[finalFrameIndex + 1]);
            return finalX * transform.lossyScale.x / finalTime;
        }
    }

    /// <summary>
    /// The zone's own snapToTarget decides whether arrival uses the overshoot test or the 0.5-unit
    /// distance test.
    /// </summary>
    public void GoTo(Zone zone, ActorState moveBy = null, bool? facingRight = null)
    {
        m_TargetZone = zone;
        m_TargetFaceRight = facingRight;
        m_SnapToTarget = zone.snapToTarget;
        GoTo(moveBy);
    }

    /// <summary>
    /// With relative set, the offset is added to the current x; for example, at x = 2, GoTo(3,
    /// true) targets x = 5. Setting a world target clears any target zone.
    /// </summary>
    public void GoTo(float xPosition, bool relative = false, ActorState moveBy = null, bool? facingRight = null, bool snapToTarget = false)
    {
        m_TargetZone = null;
        m_TargetWorldPosition = relative ? transform.position.x + xPosition : xPosition;
        m_TargetFaceRight = facingRight;
        m_SnapToTarget = snapToTarget;
        GoTo(moveBy);
    }

    /// <summary>
    /// Queues [StandingUp if in a chair and not already standing up, moveBy, SittingDown,
    /// SittingIdle], replacing any earlier plan. It switches now only if the current state is
    /// interruptable. If the actor is already standing up, FinishedStanding will dequeue moveBy.
    /// </summary>
    public void SitAt(ZoneChair target, ActorState moveBy = null)
    {
        m_TargetZone = target;
        m_TargetFaceRight = null;

        moveBy = moveBy != null ? moveBy : ActorStateLibrary.Walking;
        if (moveBy != null && !moveBy.isMoving)
        {
            Debug.LogError($"Actor {name} is trying to move using state {moveBy.name} that isn't intended for moving.", gameObject);
        }

        ClearFuture();

        if ((m_Chair != null) && State != ActorStateLibrary.StandingUp)
        {
            m_StateQueue.Enqueue(ActorStateLibrary.StandingUp);
        }

        m_StateQueue.Enqueue(moveBy);
        m_StateQueue.Enqueue(ActorStateLibrary.SittingDown);
        m_StateQueue.Enqueue(ActorStateLibrary.SittingIdle);
        
        if (State.isInterruptable)
        {
            NextState();
        }
    }

    /// <summary>
    /// Walking with the zone's snap setting. The faceRight value is used as the facing on arrival.
    /// </summary>
    public void WalkTo(Zone target, bool? faceRight = null, bool snapToTarget = false)
    {
        GoTo(target, ActorStateLibrary.Walking, faceRight);
    }

    /// <summary>
    /// A world-x walk that passes snapToTarget through to GoTo.
    /// </summary>
    public void WalkTo(float worldX, bool relative = false, bool? faceRight = null, bool snapToTarget = false)
    {
        GoTo(worldX, relative, ActorStateLibrary.Walking, faceRight, snapToTarget);
    }

    /// <summary>
    /// Running toward a zone, with the zone's snap setting.
    /// </summary>
    public void RunTo(Zone target, bool? faceRight = null, bool snapToTarget = false)
    {
        GoTo(target, ActorStateLibrary.Running, faceRight);
    }

    /// <summary>
    /// A world-x run that passes snapToTarget through to GoTo.
    /// </summary>
    public void RunTo(float worldX, bool relative = false, bool? faceRight = null, bool snapToTarget = false)
    {
        GoTo(worldX, relative, ActorStateLibrary.Running, faceRight, snapToTarget);
    }

    /// <summary>
    /// Ignored unless player-directed. It replaces the queue with Idle and switches immediately,
    /// even when the current state is not interruptable.
    /// </summary>
    public void PlayerDirectedStop()
    {
        if (State != ActorStateLibrary.PlayerDirectedWalking && State != ActorStateLibrary.PlayerDirectedRunning)
        {
            return;
        }
        
        m_StateQueue.Clear();
        m_StateQueue.Enqueue(ActorStateLibrary.Idle);
        NextState();
    }
    
    /// <summary>
    /// Player-directed walking in the given direction, handled by Move.
    /// </summary>
    public void PlayerDirected(bool facingRight)
    {
        Move(facingRight, ActorStateLibrary.PlayerDirectedWalking);
    }
    
    /// <summary>
    /// Player-directed running in the given direction, handled by Move.
    /// </summary>
    public void PlayerDirectedRun(bool facingRight)
    {
        Move(facingRight, ActorStateLibrary.PlayerDirectedRunning);
    }
    
    /// <summary>
    /// If the actor is already in moveBy, it only turns. A seated actor stands up, and this call
    /// does not move it. Only idle, walking and running states switch; any other state ignores the
    /// call.
    /// </summary>
    public void Move(bool facingRight, ActorState moveBy)
    {
        if (State == moveBy)
        {
            Turn(facingRight);
            return;
        }

        if (State == ActorStateLibrary.SittingIdle)
        {
            StandUp();
            return;
        }

        if (State != ActorStateLibrary.Idle && 
            State != ActorStateLibrary.Walking && 
            State != ActorStateLibrary.Running && 
            State != ActorStateLibrary.PlayerDirectedWalking &&
            State != ActorStateLibrary.PlayerDirectedRunning)
        {
            return;
        }

        Turn(facingRight);
        // The block makes PerformWalkingBehaviour or PerformRunningBehaviour leave m_IsWalking
        // false, so UpdateWalking never checks this move for arrival.
        m_BlockIsWalking = true;
        m_StateQueue.Clear();
        m_StateQueue.Enqueue(moveBy);
        NextState();
    }

    /// <summary>
    /// Appends to the queue without clearing it. A seated or sitting-down actor gets [StandingUp,
    /// Idle], and any other state gets Idle. It switches only if the current state is
    /// interruptable.
    /// </summary>
    public void StandUp()
    {
        if (State == ActorStateLibrary.SittingDown || State == ActorStateLibrary.SittingIdle)
        {
            m_StateQueue.Enqueue(ActorStateLibrary.StandingUp);
            m_StateQueue.Enqueue(ActorStateLibrary.Idle);
        }
        else
        {
            m_StateQueue.Enqueue(ActorStateLibrary.Idle);
        }
        
        if (State.isInterruptable)
        {
            NextState();
        }
    }

    /// <summary>
    /// Facing is the sign of the skeleton's ScaleX. Sitting, sitting-down and standing-up states
    /// ignore turns unless forChair is set.
    /// </summary>
    public void Turn(bool rightwards, bool forChair = false)
    {
        if(!forChair)
        {
            if(State == ActorStateLibrary.SittingIdle || State == ActorStateLibrary.SittingDown || State == ActorStateLibrary.StandingUp)
            {
                return;
            }
        }
        SkeletonAnim.skeleton.ScaleX = rightwards ? 1f : -1f;
    }

    /// <summary>
    /// When both x values are equal, the actor faces left.
    /// </summary>
    public void TurnToward(Transform other)
    {
        Turn(transform.position.x < other.position.x);
    }

    /// <summary>
    /// Teleports without animation. A chair target seats the actor directly; any other zone places
    /// it at the zone's position in Idle. Turn runs after NextState because a state that is still
    /// SittingIdle would ignore it.
    /// </summary>
    public void PoseAt(Zone zone, bool faceRight)
    {
        if (m_Chair != null)
        {
            TransitionToStanding();
        }

        switch (zone)
        {
            case ZoneChair chair:
                SitInChairImmediate(chair);
                PerformStateBehaviour();
                break;
            default:
                transform.position = zone.transform.position;
                m_StateQueue.Clear();
                m_StateQueue.Enqueue(ActorStateLibrary.Idle);
                NextState();
                Turn(faceRight);
                break;
        }
    }

    /// <summary>
    /// Only x is copied from the position. The actor always ends in Idle, keeping its facing when
    /// faceRight is null.
    /// </summary>
    public void PoseAt(Vector3 position, bool? faceRight)
    {
        if (m_Chair != null)
        {
            TransitionToStanding();
        }

        transform.position = transform.position.NewX(position.x);
        m_StateQueue.Clear();
        m_StateQueue.Enqueue(ActorStateLibrary.Idle);
        NextState();

        if (faceRight.HasValue) Turn(faceRight.Value);
    }

    /// <param name="door">Target Door</param>
    /// <param name="immediate">Actor hides/shows instead of walking in/out</param>
    public void RoomTransition(ZoneDoor door, bool immediate = false)
    {
        // Appends to the queue without clearing it, so NextState takes the front item. From
        // Hidden, the queue already holds [ExitHidden, Idle], so the actor shows itself through
        // ExitHidden. Otherwise Hidden is reached only when the queue was empty.
        if (immediate)
        {
            if (State == ActorStateLibrary.Hidden)
            {
                m_StateQueue.Enqueue(ActorStateLibrary.Idle);
            }
            else
            {
                if (State != ActorStateLibrary.Idle)
                {
                    Debug.LogError("Trying to perform room transition with actor in non-Idle state.");
                }
                m_StateQueue.Enqueue(ActorStateLibrary.Hidden);
            }
            NextState();
        }
        else
        {
            // From Hidden, the actor is placed at the door's entry start and faces into the room,
            // then NextState plays ExitHidden before Idle.
            if (State == ActorStateLibrary.Hidden)
            {
                transform.position = transform.position.NewX(door.FromDoorStart);
                Turn(!door.enterFromLeft);
                NextState();
            }
            else
            {
                if (State != ActorStateLibrary.Idle)
                {
                    Debug.LogError("Trying to perform room transition with actor in non-Idle state.");
                }

                // The actor walks out by standing at the door's exit start facing the door, then
                // queuing EnterHidden followed by Hidden.
                transform.position = transform.position.NewX(door.ToDoorStart);
                Turn(door.enterFromLeft);
                m_StateQueue.Enqueue(ActorStateLibrary.EnterHidden);
                m_StateQueue.Enqueue(ActorStateLibrary.Hidden);
                NextState();
            }
        }
    }

    /// <summary>
    /// Sets the state directly and plays no animation, so the caller must call
    /// PerformStateBehaviour. It uses the chair's full SeatedPosition rather than only the arrival
    /// x.
    /// </summary>
    private void SitInChairImmediate(ZoneChair targetChair)
    {
        m_Chair = targetChair;
        m_StateQueue.Clear();
        State = ActorStateLibrary.SittingIdle;
        AddChairSkinToSkeleton();
        transform.position = targetChair.SeatedPosition();
        MeshRenderer.sortingOrder = targetChair.arrivalSortOrder;
        Turn(targetChair.rightFacing, true);
        targetChair.Occupy();
    }

    /// <summary>
    /// The world x target, used only when m_TargetZone is null.
    /// </summary>
    private float m_TargetWorldPosition;
    /// <summary>
    /// The optional facing applied on arrival; null keeps the walking direction.
    /// </summary>
    private bool? m_TargetFaceRight;
    private Zone m_TargetZone;
    /// <summary>
    /// Set by the walking and running behaviours and cleared by every NextState. UpdateWalking does
    /// nothing while it is false.
    /// </summary>
    private bool m_IsWalking;
    /// <summary>
    /// A one-shot flag from Move, consumed by the next walking or running behaviour.
    /// </summary>
    private bool m_BlockIsWalking;
    /// <summary>
    /// Cleared on any frame the actor is not walking, so it must be set in the same call that
    /// starts the move.
    /// </summary>
    private bool m_SnapToTarget;

    /// <summary>
    /// In snap mode, arrival means the sign of the offset flipped since the last frame, and the
    /// actor is then placed exactly on the target. Otherwise arrival means being within
    /// WorldSpaceArrivalDistance. Until arrival the actor keeps facing the target. On arrival it
    /// applies any requested facing and advances the queue, usually to Idle or SittingDown.
    /// </summary>
    private void UpdateWalking()
    {
        if (!m_IsWalking)
        {
            m_SnapToTarget = false;
            return;
        }

        bool arrived = false;
        if (m_SnapToTarget)
        {
            arrived = HasOvershotTarget();
            if (arrived)
            {
                SnapToTarget();
            }
            else
            {
                Turn(TargetIsRightwards());
            }
        }
        else
        {
            arrived = ArrivedAtTarget();
            if (!arrived)
            {
                Turn(TargetIsRightwards());
            }
        }
        
        // Updated every walking frame, including the arrival frame, so the next overshoot test
        // compares consecutive positions.
        m_LastWorldX = transform.position.x;

        if (!arrived)
        {
            return;
        }

        if (m_TargetFaceRight.HasValue)
        {
            Turn(m_TargetFaceRight.Value);
        }

        NextState();
    }

    /// <summary>
    /// Only x is set. For a zone it uses the zone's arrival position for the current x.
    /// </summary>
    private void SnapToTarget()
    {
        var pos = transform.position;
        var x = pos.x;
        var targetX = m_TargetZone != null ? m_TargetZone.ArrivalPosition(x) : m_TargetWorldPosition;
        pos = pos.NewX(targetX);
        transform.position = pos;
    }

    /// <summary>
    /// A target exactly at x returns false, so the actor faces left.
    /// </summary>
    private bool TargetIsRightwards()
    {
        float x = transform.position.x;
        float targetX = m_TargetZone != null ? m_TargetZone.ArrivalPosition(x) : m_TargetWorldPosition;
        return (targetX - x) > 0;
    }

    /// <summary>
    /// Compares the straight distance to the target against WorldSpaceArrivalDistance.
    /// </summary>
    private bool ArrivedAtTarget()
    {
        float x = transform.position.x;
        float targetX = m_TargetZone != null ? m_TargetZone.ArrivalPosition(x) : m_TargetWorldPosition;

        return Mathf.Abs(x-targetX) < WorldSpaceArrivalDistance;
    }

    /// <summary>
    /// The x recorded on the previous walking frame, seeded by Init.
    /// </summary>
    private float m_LastWorldX;
    /// <summary>
    /// Mathf.Sign returns 1 for 0, so a position exactly on the target counts as the right-hand
    /// side. With a target of 4, moving from 3.8 (sign -1) to 4.0 (sign 1) counts as overshot, and
    /// so does moving from 3.8 to 4.1.
    /// </summary>
    private bool HasOvershotTarget()
    {
        float x = transform.position.x;
        float targetX = m_TargetZone != null ? m_TargetZone.ArrivalPosition(x) : m_TargetWorldPosition;
        var rightwards = Mathf.Sign(x - targetX) > 0;
        var lastTickRightwards = Mathf.Sign(m_LastWorldX - targetX) > 0;

        return rightwards != lastTickRightwards;
    }
    #endregion
}
