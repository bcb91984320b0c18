/*
 * Runs the mirror card-peek technique. Run lays out the table: the spy's card-holding skeleton
 * goes into one chair and the other known characters into the remaining chairs. Run then starts a
 * per-frame loop that moves the background one way and the mirror environment the opposite way.
 * Input callbacks registered in _OnEnable only write fields, and InteractionMovement polls those
 * fields each frame and passes a delta to MirrorMove, which clamps and tweens both transforms.
 * After each cards skeleton update, UpdateCards re-skins the card attachments from the spy's hand,
 * and exit or reset arrive as game events through OnEventRaised.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;
using DG.Tweening;
using Spine.Unity.AttachmentTools;

public class MirrorAct : Technique, IGameEventListener
{
    /// <summary>
    /// Hand size: DebugRun deals this many cards per seat, and UpdateCards draws nothing until the
    /// hand holds at least this many.
    /// </summary>
    const int CARDS_IN_HAND = 5;

    [System.Serializable]
    struct CharacterSkinData
    {
        /// <summary>
        /// Every talker in this array shares the same three skins; SetupTable falls back to the
        /// last list entry when the spy matches none.
        /// </summary>
        public TalkerRef[] characterName;
        [Spine.Unity.SpineSkin(dataField = "m_frontSkeleton")] public string frontSkinName;
        [Spine.Unity.SpineSkin(dataField = "m_backFaceSkeleton")] public string backSkinName;
        [Spine.Unity.SpineSkin(dataField = "m_cardsSkeleton")] public string cardsSkinName;
    }

    [System.Serializable]
    struct PlayerData
    {
        /// <summary>
        /// Marks the entry SetupTable uses for the spy; the second placement pass steps over it
        /// when seating the other characters.
        /// </summary>
        public bool holdCards;
        public Spine.Unity.SkeletonAnimation skeletonBg;
        public Spine.Unity.SkeletonAnimation skeletonMirror;
        public Spine.Unity.SkeletonAnimation cards;
    }

    [System.Serializable]
    struct PlayerSitPosition
    {
        /// <summary>
        /// Non-spy characters seated in a chair with this set get the front skin instead of the
        /// back skin.
        /// </summary>
        public bool faceForwardPosition;
        /// <summary>
        /// Chairs with this set give both skeletons an x scale of -1 and, for the spy, play the
        /// mirrored idle card animation.
        /// </summary>
        public bool flipXAxis;
        public Transform bgPosition;
        public Transform mirrorPosition;
        public GameObject chairBg;
        public GameObject chairMirror;
    }

    [SerializeField, InspectorButton(nameof(DebugRun), typeof(MirrorAct))] MirrorSettings m_settings;
    [SerializeField] StringVar m_objectiveText;

    [Header("Skeletons")]
    [SerializeField] Spine.Unity.SkeletonAnimation m_cardsSkeleton;
    [SerializeField] Spine.Unity.SkeletonAnimation m_frontSkeleton;
    [SerializeField] Spine.Unity.SkeletonAnimation m_backFaceSkeleton;
    [SerializeField] List<PlayerData> m_playerData;

    [Header("Skins")]
    [SerializeField] List<CharacterSkinData> m_characterSkinData;

    [Header("References")]
    [SerializeField] GameObject m_background;
    [SerializeField] GameObject m_mirrorEnvironment;
    [Space()]
    [SerializeField] List<PlayerSitPosition> m_playerPositions;
    /// <summary>
    /// Read every frame by InteractionMovement on touch devices; ToggleGyroscope flips it at
    /// runtime.
    /// </summary>
    [SerializeField] bool m_useGyroscope;

    [Header("Tutorial")]
    [SerializeField] bool m_reminderMode;
    [SerializeField] bool m_tutorialMode;

    [Header("Haptics")]
    [SerializeField] HapticsEffect m_cardsVisibleHaptic;

    /// <summary>
    /// Assigned only when a seat from index 1 up holds the spy's talker; UpdateCards draws nothing
    /// while it is null or short.
    /// </summary>
    Cards m_handCards;
    TableData m_tableData;

    /// <summary>
    /// The scheme flags are captured once in _OnEnable, and _OnDisable reads the same flags to
    /// remove exactly the handlers that were added, so they must not change in between.
    /// </summary>
    bool m_controllerInputDevice;
    bool m_touchInput;
    bool m_inputPressed;
    bool m_controllerExit;

    /// <summary>
    /// Side of the start x the background was on while m_boundaryCrossed was false;
    /// InteractionMovement compares against it to count mirror rotations.
    /// </summary>
    bool m_leftMoveDirection;
    bool m_boundaryCrossed;

    Vector2 m_inputPosition;
    Vector3 m_gyroscopePosition;
    GameplayInputActions m_inputActions;

    /// <summary>
    /// Each D-pad flag stays true from performed until canceled, so InteractionMovement sees a held
    /// direction on every frame.
    /// </summary>
    bool m_dpadNorthButtonPress;
    bool m_dpadSouthButtonPress;
    bool m_dpadWestButtonPress;
    bool m_dpadEastButtonPress;

    public override string TechniqueName => "The Mirror";

    public bool UseGyroscope { get => m_useGyroscope; set => m_useGyroscope = value; }

    public bool ReminderMode { set => m_reminderMode = value; }
    public bool TutorialMode { set => m_tutorialMode = value; }

    /// <summary>
    /// Caches the shared action asset so that _OnEnable and _OnDisable subscribe and unsubscribe on
    /// the same instance.
    /// </summary>
    private void Awake() => m_inputActions = InputManager.Instance.GameplayInputActions;

    protected override void _OnEnable()
    {
        base._OnEnable();
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
        m_touchInput = InputManager.Instance.ActiveScheme == InputManager.Scheme.Mobile;
        m_settings.m_exitTechnique.RegisterListener(this);
        m_settings.m_resetTechnique.RegisterListener(this);

        InputManager.Instance.RegisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.RegisterActionMap(m_inputActions.DPad.Get());

        // A gamepad gets joystick, quit and D-pad handlers; otherwise pointer press and position
        // handlers are added, plus the gyroscope handler on mobile only. Only one of the two sets
        // is attached per enable.
        if (m_controllerInputDevice)
        {
            m_inputActions.Pointer.ControllerLeftJoystick.performed += OnInputUpdate;
            m_inputActions.Pointer.QuitBinding.started += OnControllerExit;

            m_inputActions.DPad.Up.performed += OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed += OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed += OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed += OnDpadEastBindingStarted;
            m_inputActions.DPad.Up.canceled += OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled += OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled += OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled += OnDpadEastBindingCanceled;
        }
        else
        {
            m_inputActions.Pointer.PointerPress.started += OnPointerPress;
            m_inputActions.Pointer.PointerPress.canceled += OnPointerRelease;
            m_inputActions.Pointer.PointerInteraction.performed += OnInputUpdate;
            if (m_touchInput) m_inputActions.Pointer.Gyroscope.performed += OnGyroUpdate;
        }

        preventRightButtonDisplayVar.value = true;
    }

    protected override void _OnDisable()
    {
        base._OnDisable();
        m_settings.m_exitTechnique.UnregisterListener(this);
        m_settings.m_resetTechnique.UnregisterListener(this);

        InputManager.Instance.UnregisterActionMap(m_inputActions.Pointer.Get());
        InputManager.Instance.UnregisterActionMap(m_inputActions.DPad.Get());

        if (m_controllerInputDevice)
        {
            m_inputActions.Pointer.ControllerLeftJoystick.performed -= OnInputUpdate;
            m_inputActions.Pointer.QuitBinding.started -= OnControllerExit;

            m_inputActions.DPad.Up.performed -= OnDpadNorthBindingStarted;
            m_inputActions.DPad.Down.performed -= OnDpadSouthBindingStarted;
            m_inputActions.DPad.Left.performed -= OnDpadWestBindingStarted;
            m_inputActions.DPad.Right.performed -= OnDpadEastBindingStarted;
            m_inputActions.DPad.Up.canceled -= OnDpadNorthBindingCanceled;
            m_inputActions.DPad.Down.canceled -= OnDpadSouthBindingCanceled;
            m_inputActions.DPad.Left.canceled -= OnDpadWestBindingCanceled;
            m_inputActions.DPad.Right.canceled -= OnDpadEastBindingCanceled;
        }
        else
        {
            m_inputActions.Pointer.PointerPress.started -= OnPointerPress;
            m_inputActions.Pointer.PointerPress.canceled -= OnPointerRelease;
            m_inputActions.Pointer.PointerInteraction.performed -= OnInputUpdate;
            if (m_touchInput) m_inputActions.Pointer.Gyroscope.performed -= OnGyroUpdate;
        }
    }

    /// <summary>
    /// These handlers only store the latest input; all movement happens in InteractionMovement,
    /// which reads these fields once per frame.
    /// </summary>
    void OnInputUpdate(InputAction.CallbackContext ctx) => m_inputPosition = ctx.ReadValue<Vector2>();
    void OnGyroUpdate(InputAction.CallbackContext ctx) => m_gyroscopePosition = ctx.ReadValue<Vector3>();
    void OnPointerPress(InputAction.CallbackContext ctx) => m_inputPressed = true;
    void OnPointerRelease(InputAction.CallbackContext ctx) => m_inputPressed = false;
    void OnControllerExit(InputAction.CallbackContext ctx) => m_controllerExit = true;

    void OnDpadNorthBindingStarted(InputAction.CallbackContext ctx) => m_dpadNorthButtonPress = true;
    void OnDpadSouthBindingStarted(InputAction.CallbackContext ctx) => m_dpadSouthButtonPress = true;
    void OnDpadWestBindingStarted(InputAction.CallbackContext ctx) => m_dpadWestButtonPress = true;
    void OnDpadEastBindingStarted(InputAction.CallbackContext ctx) => m_dpadEastButtonPress = true;

    void OnDpadNorthBindingCanceled(InputAction.CallbackContext ctx) => m_dpadNorthButtonPress = false;
    void OnDpadSouthBindingCanceled(InputAction.CallbackContext ctx) => m_dpadSouthButtonPress = false;
    void OnDpadWestBindingCanceled(InputAction.CallbackContext ctx) => m_dpadWestButtonPress = false;
    void OnDpadEastBindingCanceled(InputAction.CallbackContext ctx) => m_dpadEastButtonPress = false;

    /// <summary>
    /// Editor button entry point. It refreshes the debug deck and deals CARDS_IN_HAND cards to
    /// every debug seat, each time passing the deck's last index to Take. It then runs with seat 2
    /// as spy, so the debug table needs at least three seats.
    /// </summary>
    public void DebugRun()
    {
        m_settings.m_debugDeck.value.FreshDeck(true);

        // Deal se cards for testing
        for (int s = 0; s < m_settings.m_debugTableData.value.seats.Length; s++)
        {
            for (int i = 0; i < CARDS_IN_HAND; i++)
            {
                m_settings.m_debugTableData.value.seats[s].hand.value.Add(m_settings.m_debugDeck.value.Take(m_settings.m_debugDeck.value.Count - 1));
            }
        }

        this.Run(m_settings.m_debugTableData, 2);
    }

    /// <summary>
    /// Starts a round. StopAllCoroutines keeps a second InteractionMovement loop from running
    /// alongside an earlier one, and both transforms snap to the origin before the layout is
    /// rebuilt around the talker at spyIndex.
    /// </summary>
    public void Run(TableData tableData, int spyIndex)
    {
        enabled = true;
        StopAllCoroutines();
        m_background.GetComponent<Transform>().position = Vector3.zero;
        m_mirrorEnvironment.GetComponent<Transform>().position = Vector3.zero;
        m_controllerExit = false;
        m_tableData = tableData;
        m_boundaryCrossed = false;
        // This overrides the true set in _OnEnable, so the flag stays true only in reminder or
        // tutorial mode.
        preventRightButtonDisplayVar.value = m_reminderMode || m_tutorialMode;

        ClearTable();
        SetupTable(tableData.seats[spyIndex].talker);

        if (m_handCards == null)
        {
            Debug.Log("[MIRROR ACT] No Character found, spy cards are empty");
        }

        // Removing before adding keeps UpdateCards from being subscribed twice when Run is called
        // again without ExitTechnique.
        m_cardsSkeleton.UpdateComplete -= UpdateCards;
        m_cardsSkeleton.UpdateComplete += UpdateCards;
        if (m_settings.mirrorRotationsVar != null) m_settings.mirrorRotationsVar.value = 0;

        // Reminder and tutorial modes only slide the mirror environment to the preset position,
        // over 0.1s or 2s. They never start the input loop, so the player cannot move the scene.
        if (m_reminderMode)
        {
            m_mirrorEnvironment.GetComponent<Transform>().DOMove(m_settings.m_reminderScenePosition, 0.1f);
        }
        else if (m_tutorialMode) 
        {
            m_mirrorEnvironment.GetComponent<Transform>().DOMove(m_settings.m_reminderScenePosition, 2f);
        }
        else
        {
            StartCoroutine(InteractionMovement());
        }
    }

    /// <summary>
    /// Hides every chair and character skeleton, so SetupTable shows only the ones it places.
    /// </summary>
    void ClearTable()
    {
        for (int i = 0; i < m_playerPositions.Count; i++)
        {
            m_playerPositions[i].chairBg.SetActive(false);
            m_playerPositions[i].chairMirror.SetActive(false);
        }

        for (int i = 0; i < m_playerData.Count; i++)
        {
            m_playerData[i].skeletonBg.gameObject.SetActive(false);
            m_playerData[i].skeletonMirror.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Seats characters in two passes over a copy of m_playerPositions, removing each chair once it
    /// is used so that no chair is filled twice. The first pass finds the spy among seats 1 and up,
    /// places the holdCards skeleton there and sets its card skin. The second pass seats, in seat
    /// order, every other talker that has a skin entry into the next free chair.
    /// </summary>
    void SetupTable(Talker spyName)
    {
        List<PlayerSitPosition> playerPos = new List<PlayerSitPosition>(m_playerPositions);
        for (int i = 1; i < m_tableData.seats.Length; i++)
        {
            if (m_tableData.seats[i].talker == spyName)
            {
                m_handCards = m_tableData.seats[i].hand;

                CharacterSkinData skinData = new CharacterSkinData();
                bool foundSkin = false;
                for (int j = 0; j < m_characterSkinData.Count; j++)
                {
                    for (int l = 0; l < m_characterSkinData[j].characterName.Length; l++)
                    {
                        if (m_characterSkinData[j].characterName[l].value == spyName)
                        {
                            skinData = m_characterSkinData[j];
                            foundSkin = true;
                            break;
                        }
                    }

                    if (foundSkin) break;
                }

                // default skin is exception
                if (!foundSkin) skinData = m_characterSkinData[m_characterSkinData.Count - 1];

                // Unity's integer Random.Range excludes the maximum, so with six positions the spy
                // sits in chair 2, 3, 4 or 5, and chairs 0 and 1 never hold the spy. Tutorial and
                // reminder modes fix the spy at chair 3, which needs at least four positions.
                int pos = m_tutorialMode || m_reminderMode ? 3 : UnityEngine.Random.Range(2, playerPos.Count);
                for (int j = 0; j < m_playerData.Count; j++)
                {
                    if (m_playerData[j].holdCards)
                    {
                        playerPos[pos].chairBg.SetActive(true);
                        playerPos[pos].chairMirror.SetActive(true);
                        m_playerData[j].skeletonBg.gameObject.SetActive(true);
                        m_playerData[j].skeletonMirror.gameObject.SetActive(true);
                        m_playerData[j].skeletonBg.gameObject.transform.localPosition = playerPos[pos].bgPosition.localPosition;
                        m_playerData[j].skeletonMirror.gameObject.transform.localPosition = playerPos[pos].mirrorPosition.localPosition;

                        // change skin and mirror character depending on chair
                        if (playerPos[pos].flipXAxis)
                        {
                            Vector3 value = m_playerData[j].skeletonBg.gameObject.transform.localScale;
                            value.x = -1f;
                            m_playerData[j].skeletonBg.gameObject.transform.localScale = value;
                            m_playerData[j].skeletonMirror.gameObject.transform.localScale = value;
                            m_playerData[j].cards.AnimationState.SetAnimation(0, m_settings.m_idleMirroredAnim, true);
                        }
                        else
                        {
                            Vector3 value = m_playerData[j].skeletonBg.gameObject.transform.localScale;
                            value.x = 1f;
                            m_playerData[j].skeletonBg.gameObject.transform.localScale = value;
                            m_playerData[j].skeletonMirror.gameObject.transform.localScale = value;
                            m_playerData[j].cards.AnimationState.SetAnimation(0, m_settings.m_idleAnim, true);
                        }

                        m_playerData[j].cards.Skeleton.SetSkin(skinData.cardsSkinName);
                        m_playerData[j].skeletonBg.Skeleton.SetSkin(skinData.backSkinName);
                        m_playerData[j].skeletonMirror.Skeleton.SetSkin(skinData.backSkinName);

                        // Removing the spy's chair shifts later chairs down, so the second pass,
                        // which always takes index 0, cannot reuse it.
                        playerPos.RemoveAt(pos);
                        break;
                    }
                }

                break;
            }
        }

        // k walks through m_playerData, one entry per placed character.
        int k = 0;
        for (int i = 0; i < m_tableData.seats.Length; i++)
        {
            CharacterSkinData skinData = new CharacterSkinData();
            bool foundSkin = false;
            for (int j = 0; j < m_characterSkinData.Count; j++)
            {
                for (int l = 0; l < m_characterSkinData[j].characterName.Length; l++)
                {
                    // Names equal to the spy are skipped here, so a seat whose talker is the spy
                    // finds no skin and is left empty in this pass.
                    if (m_characterSkinData[j].characterName[l].value != spyName &&
                        m_characterSkinData[j].characterName[l].value == m_tableData.seats[i].talker)
                    {
                        skinData = m_characterSkinData[j];
                        foundSkin = true;
                        break;
                    }
                }

                if (foundSkin) break;
            }

            if (foundSkin)
            {
                // Steps past the card-holding entry only when k points at it. With entries
                // [normal, holdCards, normal], the first character uses 0, the second skips 1 and
                // uses 2, and a third finds k = 3 and is not placed.
                if (k + 1 < m_playerData.Count && m_playerData[k].holdCards) k++;

                if (k < m_playerData.Count)
                {
                    // Stops the whole layout once chairs run out, leaving any remaining talkers
                    // unseated.
                    if (playerPos.Count == 0) return;
                    playerPos[0].chairBg.SetActive(true);
                    playerPos[0].chairMirror.SetActive(true);
                    m_playerData[k].skeletonBg.gameObject.SetActive(true);
                    m_playerData[k].skeletonMirror.gameObject.SetActive(true);

                    m_playerData[k].skeletonBg.gameObject.transform.position = playerPos[0].bgPosition.position;
                    m_playerData[k].skeletonMirror.gameObject.transform.position = playerPos[0].mirrorPosition.position;

                    if (playerPos[0].flipXAxis)
                    {
                        Vector3 value = m_playerData[k].skeletonBg.gameObject.transform.localScale;
                        value.x = -1f;
                        m_playerData[k].skeletonBg.gameObject.transform.localScale = value;
                        m_playerData[k].skeletonMirror.gameObject.transform.localScale = value;
                    }
                    else
                    {
                        Vector3 value = m_playerData[k].skeletonBg.gameObject.transform.localScale;
                        value.x = 1f;
                        m_playerData[k].skeletonBg.gameObject.transform.localScale = value;
                        m_playerData[k].skeletonMirror.gameObject.transform.localScale = value;
                    }

                    // Forward-facing chairs show the character's front skin; all others show the
                    // back skin, on both the background and mirror skeletons.
                    if (playerPos[0].faceForwardPosition)
                    {
                        m_playerData[k].skeletonBg.Skeleton.SetSkin(skinData.frontSkinName);
                        m_playerData[k].skeletonMirror.Skeleton.SetSkin(skinData.frontSkinName);
                    }
                    else
                    {
                        m_playerData[k].skeletonBg.Skeleton.SetSkin(skinData.backSkinName);
                        m_playerData[k].skeletonMirror.Skeleton.SetSkin(skinData.backSkinName);
                    }

                    k++;
                    playerPos.RemoveAt(0);
                }
            }
        }
    }

    /// <summary>
    /// Runs after every cards skeleton update and points each card attachment at the atlas region
    /// for the matching hand card. The slot and the attachment share one name built from the index,
    /// so i = 0 gives card01 and i = 4 gives card05.
    /// </summary>
    void UpdateCards(Spine.Unity.ISkeletonAnimation skeletonAnimation)
    {
        if (m_handCards == null || m_handCards.Count < CARDS_IN_HAND) return;

        var skeleton = m_cardsSkeleton.Skeleton;
        for (int i = 0; i < CARDS_IN_HAND; i++)
        {
            skeleton.Skin.GetAttachment(string.Format("card0{0}", i + 1), string.Format("card0{0}", i + 1), skeleton)
                .SetRegion(CardAtlasRegions.instance[m_handCards[i]]);
        }
    }

    /// <summary>
    /// Per-frame input loop started by Run and ended only by StopAllCoroutines. Each frame it turns
    /// the active input into a delta for MirrorMove, then updates the rotation counter from the
    /// background's x relative to where it started.
    /// </summary>
    IEnumerator InteractionMovement()
    {
        m_objectiveText.value = "swipe";

        Vector2 pos = Vector2.zero;
        bool setNewPos = true;
        Vector3 startPos = Vector3.zero;

        // On touch devices the first gyro delta is measured from the reading at start, not from
        // zero.
        if (m_touchInput) startPos = m_gyroscopePosition;
        suspicionSystem.StartTiming();

        Vector3 startPosition = m_background.GetComponent<Transform>().position;
        Vector3 currentPosition = m_background.GetComponent<Transform>().position;

        while (true)
        {
            if (!m_controllerInputDevice)
            {
                if (m_touchInput)
                {
                    // gyro movement
                    if (UseGyroscope)
                    {
                        // Gyro moves use the raw change since the previous frame, with no speed
                        // factor. While the gyroscope is off, startPos keeps tracking, so turning
                        // it back on does not jump.
                        Vector3 temp = m_gyroscopePosition;
                        Vector3 diff = temp - startPos;
                        Vector2 direction = new Vector2(diff.x, diff.y);
                        startPos = temp;

                        MirrorMove(direction);
                    }
                    else
                    {
                        startPos = m_gyroscopePosition;
                        m_objectiveText.value = "";
                    }
                }
                else
                {
                    // drag movement
                    if (m_inputPressed)
                    {
                        // On the first frame of a press, the anchor is set to the current pointer
                        // position and the cursor is hidden.
                        if (m_inputPressed && setNewPos)
                        {
                            m_objectiveText.value = "";
                            InputManager.Instance.RegisterMouseVisibility(this, false);

                            setNewPos = false;
                            pos = m_inputPosition;
                        }

                        Vector2 diff = m_inputPosition - pos;

                        // The anchor moves only after a move, so slow drags build up until they
                        // pass one unit. For example, anchor (100,100) and pointer (100.6,100.9)
                        // give a magnitude of about 1.08, and the scene moves by that diff times
                        // m_movementSpeed.
                        if (diff.magnitude > 1f)
                        {
                            diff *= m_settings.m_movementSpeed;
                            MirrorMove(diff);
                            pos = m_inputPosition;
                        }
                    }
                    else if (!m_inputPressed && !setNewPos)
                    {
                        // Releasing restores the cursor and arms the anchor for the next press.
                        InputManager.Instance.UnregisterMouseVisibility(this);
                        setNewPos = true;
                    }
                }
            }
            else if (m_controllerInputDevice)
            {
                // Stick input below 0.15 magnitude is ignored. Any pressed D-pad direction
                // replaces the stick entirely, with east winning over west and north over south,
                // so east plus north gives (1,1) times m_controllerSpeed.
                if (m_inputPosition.magnitude > 0.15f ||
                    m_dpadEastButtonPress || m_dpadNorthButtonPress || m_dpadSouthButtonPress || m_dpadWestButtonPress)
                {
                    m_objectiveText.value = "";
                    
                    Vector2 dpadDir;
                    dpadDir.x = m_dpadEastButtonPress ? 1 : (m_dpadWestButtonPress ? -1 : 0);
                    dpadDir.y = m_dpadNorthButtonPress ? 1 : (m_dpadSouthButtonPress ? -1 : 0);

                    Vector2 offset = (m_dpadEastButtonPress || m_dpadNorthButtonPress || 
                        m_dpadSouthButtonPress || m_dpadWestButtonPress ? dpadDir : m_inputPosition) * 
                        m_settings.m_controllerSpeed;
                    MirrorMove(offset);
                }
            }

            currentPosition = m_background.GetComponent<Transform>().position;
            if (m_settings.mirrorRotationsVar != null)
            {
                // While no crossing is flagged, the side is recorded again every frame. Once
                // m_boundaryCrossed is set, the counter goes up by one when the background is
                // again on the recorded side of its start x, and the flag clears.
                if (!m_boundaryCrossed)
                {
                    m_leftMoveDirection = currentPosition.x < startPosition.x;
                }
                else if (m_boundaryCrossed)
                {
                    if (m_leftMoveDirection && currentPosition.x < startPosition.x)
                    {
                        m_settings.mirrorRotationsVar.value += 1;
                        m_boundaryCrossed = false;
                    }
                    else if (!m_leftMoveDirection && currentPosition.x > startPosition.x)
                    {
                        m_settings.mirrorRotationsVar.value += 1;
                        m_boundaryCrossed = false;
                    }
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Moves the background by diff and the mirror environment by the opposite amount, each from
    /// its own current position, then clamps. m_leftBoundary is the highest allowed background x
    /// and m_rightBoundary the lowest. A clamped x puts the mirror at the negated bound, while a
    /// clamped y puts it at the opposite bound: with upper 2 and lower -1, a background y of 3
    /// gives background 2 and mirror -1.
    /// </summary>
    void MirrorMove(Vector2 diff)
    {
        m_settings._objectiveText.value = "";
        Vector3 backgroundPos = m_background.GetComponent<Transform>().position;
        Vector3 mirrorPos = m_mirrorEnvironment.GetComponent<Transform>().position;

        backgroundPos = new Vector3(backgroundPos.x + diff.x, backgroundPos.y + diff.y, backgroundPos.z);
        mirrorPos = new Vector3(mirrorPos.x - diff.x, mirrorPos.y - diff.y, mirrorPos.z);

        // X
        if (backgroundPos.x > m_settings.m_leftBoundary)
        {
            backgroundPos.x = m_settings.m_leftBoundary;
            mirrorPos.x = -m_settings.m_leftBoundary;
        }
        else if (backgroundPos.x < m_settings.m_rightBoundary)
        {
            backgroundPos.x = m_settings.m_rightBoundary;
            mirrorPos.x = -m_settings.m_rightBoundary;
        }

        // Y
        if (backgroundPos.y > m_settings.m_upperYBoundary)
        {
            backgroundPos.y = m_settings.m_upperYBoundary;
            mirrorPos.y = m_settings.m_lowerYBoundary;
        }
        else if (backgroundPos.y < m_settings.m_lowerYBoundary)
        {
            backgroundPos.y = m_settings.m_lowerYBoundary;
            mirrorPos.y = m_settings.m_upperYBoundary;
        }

        // Killing the running tweens first lets each call restart a 0.25s tween from the current
        // position. Because this runs every frame while input is held, the transforms keep easing
        // toward the latest target.
        m_background.GetComponent<Transform>().DOKill();
        m_mirrorEnvironment.GetComponent<Transform>().DOKill();
        m_background.GetComponent<Transform>().DOMove(backgroundPos, 0.25f);
        m_mirrorEnvironment.GetComponent<Transform>().DOMove(mirrorPos, 0.25f);
    }

    public void ToggleGyroscope()
    {
        UseGyroscope = !UseGyroscope;
    }

    /// <summary>
    /// Raised by the reset event: restores the cursor and eases both transforms back to the origin,
    /// but leaves the input loop and the rotation count running.
    /// </summary>
    void ResetTechnique()
    {
        if (!m_controllerInputDevice) InputManager.Instance.UnregisterMouseVisibility(this);
        m_background.GetComponent<Transform>().DOMove(Vector3.zero, 0.5f);
        m_mirrorEnvironment.GetComponent<Transform>().DOMove(Vector3.zero, 0.5f);
    }

    /// <summary>
    /// Stops the input loop and the card re-skinning before disabling the component, so no later
    /// frame passes new moves or re-skins the cards.
    /// </summary>
    public void ExitTechnique()
    {
        preventRightButtonDisplayVar.value = true;
        if (!m_controllerInputDevice) InputManager.Instance.UnregisterMouseVisibility(this);
        suspicionSystem.StopTiming();
        StopAllCoroutines();
        m_cardsSkeleton.UpdateComplete -= UpdateCards;
        enabled = false;
    }

    /// <summary>
    /// Only the two events registered in _OnEnable reach here; any other event is ignored.
    /// </summary>
    public void OnEventRaised(GameEvent raisedEvent)
    {
        if (raisedEvent == m_settings.m_exitTechnique)
        {
            ExitTechnique();
        }
        else if (raisedEvent == m_settings.m_resetTechnique)
        {
            ResetTechnique();
        }
    }

    void CardsBecameVisible()
    {
        m_cardsVisibleHaptic.Ref()?.Play();
    }
}
