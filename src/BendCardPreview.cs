/*
 * Previews the bend-card technique by moving a hand through a fixed list of points and bending a
 * card bone once the hand dips low enough. Run snaps the hand to its start, prepares the side-hand
 * skin, then starts three coroutines. UpdateHandPosition eases the hand toward
 * m_targetHandPosition every frame. PreviewHandPath sets that target point by point and reports
 * phases. BendCard plays the bend animations and turns the hand's y position into bone rotation.
 * The coroutines share only m_targetHandPosition and the hand's position; when the path ends,
 * StopAllCoroutines halts all three.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using Spine;

public class BendCardPreview : MonoBehaviour, IGameEventListener
{
    [InspectorButton("DebugRun")]
    [SerializeField] GameEvent previewEvent;
    [SerializeField] TechniquePhaseController techPhaseController = null;
    [SerializeField] BoolVar displayButtons = null;

    [Space]
    [SerializeField] Vector3[] path = null;
    [SerializeField] string[] pathPhases = null;

    [Space]
    [SerializeField] BoolRef useAlternatePath = null;
    [SerializeField] Vector3[] alternatePath = null;
    [SerializeField] string[] alternatePathPhases = null;

    [Space]
    [SerializeField] GameObject m_partOne = null;
    [SerializeField] GameObject m_partTwo = null;

    [Header("Skeletons")]
    [SerializeField] SkeletonAnimation m_sideHandSkeleton = null;
    [SerializeField] SkeletonAnimation m_bendCardSkeleton = null;
    [SerializeField] SkeletonAnimation m_sideHandShadowSkeleton = null;

    [Header("Skins")]
    [SerializeField, SpineSkin(dataField: nameof(m_bendCardSkeleton))] string m_emptyCardSkin;
    [SerializeField, SpineSkin(dataField: nameof(m_bendCardSkeleton))] string m_cardSkin;
    [SerializeField, SpineSkin(dataField: nameof(m_sideHandSkeleton))] string m_initialSkin;

    [Header("Animations")]
    [SerializeField, SpineAnimation(dataField: nameof(m_sideHandSkeleton))] string m_bendEntryAnim = null;
    [SerializeField, SpineAnimation(dataField: nameof(m_sideHandSkeleton))] string m_bendAnim = null;
    [SerializeField, SpineAnimation(dataField: nameof(m_sideHandShadowSkeleton))] string m_bendEntryShadowAnim = null;
    [SerializeField, SpineAnimation(dataField: nameof(m_sideHandShadowSkeleton))] string m_bendShadowAnim = null;

    [Header("Settings")]
    [SerializeField] Transform m_hand = null;
    /// <summary>
    /// The hand is snapped here at the start of every Run, before any damping.
    /// </summary>
    [SerializeField] Vector3 m_startHandPosition = default;
    [SerializeField] float m_handSmoothingRate = 0;
    [SerializeField] Collider2D m_handCollider = null;
    /// <summary>
    /// Depth at which the bend reaches 90 degrees, measured from the fixed trigger at y = -1.
    /// </summary>
    [SerializeField] float m_lowerYAxisBoundary = 0;
    [SerializeField] string m_bendBoneName = null;

    /// <summary>
    /// Damping target written by PreviewHandPath and read each frame by UpdateHandPosition; it
    /// keeps its last value between runs.
    /// </summary>
    Vector3 m_targetHandPosition;
    /// <summary>
    /// Player skin fetched in Run and merged into the side-hand skin on every skeleton update.
    /// </summary>
    Skin m_sidePlayerHand;

    #region Debug Methods

    public void DebugRun()
    {
        Run();
    }

    #endregion

    public void Run()
    {
        m_hand.position = m_startHandPosition;

        //Get the character's skin - this will be added to the empty base skin
        m_sidePlayerHand = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_sideHandSkeleton.Skeleton);

        //Initialise the skeletons with blank skins
        m_sideHandSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));

        //Subscribe to update complete - this allows us to setup the skin at the right times
        m_sideHandSkeleton.UpdateComplete -= SkinSideSkeletonUpdate;
        // Removing the handler first leaves a single subscription however many times Run is
        // called.
        m_sideHandSkeleton.UpdateComplete += SkinSideSkeletonUpdate;

        SetupBendCard();
        // StartCoroutine runs each coroutine up to its first yield immediately, so the hand takes
        // one damped step toward the previous target before PreviewHandPath sets the first point.
        StartCoroutine(UpdateHandPosition());
        StartCoroutine(PreviewHandPath());
    }

    #region Game Event Registration

    void OnEnable()
    {
        // displayButtons is optional; when assigned it is set true each time this component is
        // enabled.
        if (displayButtons != null)
        {
            displayButtons.value = true;
        }

        // Paired with the unregister in OnDisable, so a disabled preview ignores previewEvent.
        previewEvent.RegisterListener(this);
    }

    void OnDisable()
    {
        previewEvent.UnregisterListener(this);
    }

    public void OnEventRaised(GameEvent raisedEvent)
    {
        Run();
    }

    #endregion

    #region SETUP

    /// <summary>
    /// Runs after every side-hand skeleton update and rebuilds the working skin from scratch:
    /// player attachments first, then m_initialSkin's. It then resets slots to the setup pose and
    /// re-applies the animation state, so the current animation's slot changes override the setup
    /// pose for this frame.
    /// </summary>
    void SkinSideSkeletonUpdate(ISkeletonAnimation animated)
    {
        Skeleton sideHand = m_sideHandSkeleton.Skeleton;
        sideHand.Skin.Clear();

        //Add the base and player skins
        sideHand.Skin.AddAttachments(m_sidePlayerHand);
        sideHand.Skin.AddAttachments(sideHand.Data.FindSkin(m_initialSkin));

        //Apply these skins to the setup pose
        sideHand.SetSlotsToSetupPose();

        m_sideHandSkeleton.AnimationState.Apply(sideHand);
    }

    #endregion

    #region CARD BEND TYPE

    void SetupBendCard()
    {
        m_partOne.SetActive(false);
        m_partTwo.SetActive(true);

        StartCoroutine(BendCard());
    }

    #endregion

    #region BEND ACT

    IEnumerator UpdateHandPosition()
    {
        while (true)
        {
            // Each frame the position is replaced by Util.DampenTo's result toward the target; the
            // loop only stops through StopAllCoroutines or the GameObject being deactivated.
            m_hand.position = Util.DampenTo(m_hand.position, m_targetHandPosition, m_handSmoothingRate);
            yield return null;
        }
    }

    IEnumerator PreviewHandPath()
    {
        Vector3[] pathToFollow = (bool)useAlternatePath ? alternatePath : path;
        string[] pathPhasesToReport = (bool)useAlternatePath ? alternatePathPhases : pathPhases;
        for (int i = 0; i < pathToFollow.Length; i++)
        {
            Vector3 point = pathToFollow[i];
            m_targetHandPosition = point;

            // The target counts as reached once the hand is within 0.5 units; until then this
            // waits frame by frame.
            while (Vector3.Distance(m_hand.position, m_targetHandPosition) > 0.5f)
            {
                yield return null;
            }
            
            if (pathPhasesToReport[i] != "")
            {
                // The value CompletedPhase returns is yielded before the next point is targeted.
                yield return techPhaseController.CompletedPhase(pathPhasesToReport[i]);
            }
        }
        // Stops UpdateHandPosition and BendCard too, leaving the hand and card bone as they were
        // on the last frame.
        StopAllCoroutines();
    }

    IEnumerator BendCard()
    {
        //Hide the card and setup the anim
        m_bendCardSkeleton.Skeleton.SetSkin(m_bendCardSkeleton.Skeleton.Data.FindSkin(m_emptyCardSkin));
        // An empty animation with zero mix and delay, followed by the setup pose and Apply, shows
        // the empty-skinned card at rest.
        m_bendCardSkeleton.AnimationState.AddEmptyAnimation(0, 0, 0);
        m_bendCardSkeleton.Skeleton.SetSlotsToSetupPose();
        m_bendCardSkeleton.AnimationState.Apply(m_bendCardSkeleton.Skeleton);

        //Cache the hand bend bone
        Bone cardBone = m_sideHandSkeleton.Skeleton.FindBone(m_bendBoneName);
        // A missing bone only logs; every later rotation write checks for null, so the animations
        // still play without it.
        if (cardBone == null)
        {
            Debug.Log("Card bone to bend card was not found!");
        }

        //Reset the rotation of the card bone if found
        if (cardBone != null) cardBone.Rotation = 0;

        //Play the bend animation
        TrackEntry bindEntry = m_sideHandSkeleton.AnimationState.SetAnimation(0, m_bendEntryAnim, false);
        m_sideHandShadowSkeleton.AnimationState.SetAnimation(0, m_bendEntryShadowAnim, false);
        // Only the hand's entry is awaited; both skeletons switch to their looping bend animations
        // when it completes.
        yield return new WaitForSpineAnimationComplete(bindEntry);

        m_sideHandSkeleton.AnimationState.SetAnimation(0, m_bendAnim, true);
        m_sideHandShadowSkeleton.AnimationState.SetAnimation(0, m_bendShadowAnim, true);

        //Enable the collider
        m_handCollider.enabled = true;
        // Previous frame's hand position. It starts at zero, so a first-frame dip compares x
        // against 0.
        Vector3 lastHandPosiion = Vector3.zero;

        //Bend trigger point
        float bendTriggerPoint = -1f;
        bool bending = false;
        bool forwardBend = false;

        //This determines how extreme the bend becomes based on how low the card is being dragged
        float bendStep = 90.0f / Mathf.Abs(m_lowerYAxisBoundary - bendTriggerPoint); //The bend amount should reach 90 degrees at its lowest

        while (true)
        {
            // The direction is fixed when the hand first reaches y <= -1. Moving right or holding
            // still in x gives a forward bend; moving left gives a backward one.
            if(m_hand.position.y <= bendTriggerPoint && !bending) //If we haven't passed the bend trigger by tempo but we are dragging
            {
                bending = true;
                if(lastHandPosiion.x <= m_hand.position.x)
                {
                    forwardBend = true;
                }
                else
                {
                    forwardBend = false;
                }
            }
            else if(m_hand.position.y > bendTriggerPoint & bending ) //If we have passed the bend trigger by tempo and we aren't dragging
            {
                bending = false;
                if (cardBone != null) cardBone.Rotation = 0;
            }

            if(bending)
            {
                float bendAmount = bendStep * Mathf.Abs(m_hand.position.y - bendTriggerPoint);
                // Forward rotates negatively and backward positively; nothing clamps the amount,
                // so it exceeds 90 below the lower boundary.
                if (cardBone != null) cardBone.Rotation = forwardBend ? -bendAmount : bendAmount;
            }

            lastHandPosiion = m_hand.position;
            yield return null;
        }
    }

    #endregion
}
