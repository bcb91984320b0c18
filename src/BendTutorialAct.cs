/*
 * Plays a scripted bend tutorial on three Spine skeletons: hand, thumb and cards. Run picks one of
 * two fixed sequences, high or low. Each sequence reports "start", then runs three steps. A step
 * starts matching hand, thumb and card animations, waits for the hand animation to finish and
 * reports "part-1" to "part-3". The sequence then reports "end" and disables the component. The
 * hand skin is rebuilt after every skeleton update from the player's character skin plus
 * initialSkin. _OnEnable poses all three skeletons on the first high animations.
 */
using System.Collections;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using AnimationState = Spine.AnimationState;

public class BendTutorialAct : Technique
{
    /// <summary>
    /// Receives every phase name the sequences report; each report is yielded on before continuing.
    /// </summary>
    [InspectorButton("DebugRunHigh")]
    [InspectorButton("DebugRunLow")]
    [SerializeField] private TechniquePhaseController techPhaseController = null;

    [Header("Skeletons")]
    [SerializeField] private SkeletonAnimation cardsSkeletonAnim = null;
    private AnimationState _cardsAnimState;
    /// <summary>
    /// Caches the AnimationState on the first non-null read; a null result is not stored, so the
    /// lookup repeats on the next read.
    /// </summary>
    private AnimationState cardsAnimState => _cardsAnimState ?? (_cardsAnimState = cardsSkeletonAnim.AnimationState);

    [SerializeField] private SkeletonAnimation handSkeletonAnim = null;
    private AnimationState _handAnimState;
    /// <summary>
    /// Same lazy caching as cardsAnimState.
    /// </summary>
    private AnimationState handAnimState => _handAnimState ?? (_handAnimState = handSkeletonAnim.AnimationState);

    [SerializeField] private SkeletonAnimation thumbSkeletonAnim = null;
    private AnimationState _thumbAnimState;
    private AnimationState thumbAnimState => _thumbAnimState ?? (_thumbAnimState = thumbSkeletonAnim.AnimationState);

    [Header("Skins")]
    [SerializeField, SpineSkin(dataField: nameof(handSkeletonAnim))] private string initialSkin;

    [Header("Card Anims")]
    [SerializeField, SpineAnimation(dataField: nameof(cardsSkeletonAnim))] private string low1Card = null;
    [SerializeField, SpineAnimation(dataField: nameof(cardsSkeletonAnim))] private string low2Card = null;
    [SerializeField, SpineAnimation(dataField: nameof(cardsSkeletonAnim))] private string low3Card = null;
    [SerializeField, SpineAnimation(dataField: nameof(cardsSkeletonAnim))] private string lowFullCard = null;

    [Space]
    [SerializeField, SpineAnimation(dataField: nameof(cardsSkeletonAnim))] private string high1Card = null;
    [SerializeField, SpineAnimation(dataField: nameof(cardsSkeletonAnim))] private string high2Card = null;
    [SerializeField, SpineAnimation(dataField: nameof(cardsSkeletonAnim))] private string high3Card = null;
    [SerializeField, SpineAnimation(dataField: nameof(cardsSkeletonAnim))] private string highFullCard = null;

    [Header("Hand Anims")]
    [SerializeField, SpineAnimation(dataField: nameof(handSkeletonAnim))] private string low1Hand = null;
    [SerializeField, SpineAnimation(dataField: nameof(handSkeletonAnim))] private string low2Hand = null;
    [SerializeField, SpineAnimation(dataField: nameof(handSkeletonAnim))] private string low3Hand = null;
    [SerializeField, SpineAnimation(dataField: nameof(handSkeletonAnim))] private string lowFullHand = null;

    [Space]
    [SerializeField, SpineAnimation(dataField: nameof(handSkeletonAnim))] private string high1Hand = null;
    [SerializeField, SpineAnimation(dataField: nameof(handSkeletonAnim))] private string high2Hand = null;
    [SerializeField, SpineAnimation(dataField: nameof(handSkeletonAnim))] private string high3Hand = null;
    [SerializeField, SpineAnimation(dataField: nameof(handSkeletonAnim))] private string highFullHand = null;

    [Header("Thumb Anims")]
    [SerializeField, SpineAnimation(dataField: nameof(thumbSkeletonAnim))] private string low1Thumb = null;
    [SerializeField, SpineAnimation(dataField: nameof(thumbSkeletonAnim))] private string low2Thumb = null;
    [SerializeField, SpineAnimation(dataField: nameof(thumbSkeletonAnim))] private string low3Thumb = null;
    [SerializeField, SpineAnimation(dataField: nameof(thumbSkeletonAnim))] private string lowFullThumb = null;

    [Space]
    [SerializeField, SpineAnimation(dataField: nameof(thumbSkeletonAnim))] private string high1Thumb = null;
    [SerializeField, SpineAnimation(dataField: nameof(thumbSkeletonAnim))] private string high2Thumb = null;
    [SerializeField, SpineAnimation(dataField: nameof(thumbSkeletonAnim))] private string high3Thumb = null;
    [SerializeField, SpineAnimation(dataField: nameof(thumbSkeletonAnim))] private string highFullThumb = null;

    public override string TechniqueName => "Bend Tutorial";

    /// <summary>
    /// Set in Run before subscribing and read in SkinkeletonUpdate on every hand update.
    /// </summary>
    private Skin m_playerSkin;

	/// <summary>
	/// Initialize(false) builds the hand's state without forcing a reload. Update(0) then applies
	/// high1Hand at time zero, so the hand shows that pose before any frame advances. Thumb and
	/// cards get their animation set but are not advanced here.
	/// </summary>
	protected override void _OnEnable()
	{
		base._OnEnable();

		handSkeletonAnim.Initialize(false);
		handAnimState.SetAnimation(0, high1Hand, false);
		handSkeletonAnim.Update(0);

		if (thumbAnimState != null) { thumbAnimState.SetAnimation(0, high1Thumb, false); }
		if (cardsAnimState != null) { cardsAnimState.SetAnimation(0, high1Card, false); }
	}

	#region Debug Run

    private void DebugRunLow()
    {
        Run(false);
    }

    private void DebugRunHigh()
    {
        Run(true);
    }

    #endregion

    public void Run(bool high)
    {
        // Turns the component back on, since each sequence turns it off when it ends.
        enabled = true;

        //Get the character's skin - this will be added to the empty base skin
        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", handSkeletonAnim.Skeleton);

        //Initialise the skeleton with a blank skin
        handSkeletonAnim.Skeleton.SetSkin(new Skin("displaySkin"));

        //Subscribe to update complete - this allows us to setup the skin at the right times
        handSkeletonAnim.UpdateComplete -= SkinkeletonUpdate;
        // Removing the handler first leaves one subscription however many times Run is called.
        handSkeletonAnim.UpdateComplete += SkinkeletonUpdate;

        // True plays the high sequence, false the low one.
        StartCoroutine(high ? High() : Low());
    }

    #region SETUP

    /// <summary>
    /// Runs after every hand update: clears the skin, adds player attachments and then
    /// initialSkin's, resets slots to the setup pose, and re-applies the animation state so the
    /// animation overrides the setup pose.
    /// </summary>
    void SkinkeletonUpdate(ISkeletonAnimation animated)
    {
        Skeleton hand = handSkeletonAnim.Skeleton;
        hand.Skin.Clear();

        //Add the base and player skins
        hand.Skin.AddAttachments(m_playerSkin);
        hand.Skin.AddAttachments(hand.Data.FindSkin(initialSkin));

        //Apply these skins to the setup pose
        hand.SetSlotsToSetupPose();

        handSkeletonAnim.AnimationState.Apply(hand);
    }

    #endregion

    #region LOW BEND

    /// <summary>
    /// Each step sets non-looping animations on track 0 of all three skeletons and waits only on
    /// the hand's TrackEntry. Thumb and card animations are replaced at the next step whether or
    /// not they have finished.
    /// </summary>
    IEnumerator Low()
    {
        InitialiseSkeletons();

        // Pauses for whatever CompletedPhase yields before the first bend starts.
        yield return techPhaseController.CompletedPhase("start");

        //Bend One
        TrackEntry track = handAnimState.SetAnimation(0, low1Hand, false);
        thumbAnimState.SetAnimation(0, low1Thumb, false);
        cardsAnimState.SetAnimation(0, low1Card, false);
        yield return new WaitForSpineAnimationComplete(track);
        yield return techPhaseController.CompletedPhase("part-1");

        //Bend Two
        track = handAnimState.SetAnimation(0, low2Hand, false);
        thumbAnimState.SetAnimation(0, low2Thumb, false);
        cardsAnimState.SetAnimation(0, low2Card, false);
        yield return new WaitForSpineAnimationComplete(track);
        yield return techPhaseController.CompletedPhase("part-2");

        //Bend Three
        track = handAnimState.SetAnimation(0, low3Hand, false);
        thumbAnimState.SetAnimation(0, low3Thumb, false);
        cardsAnimState.SetAnimation(0, low3Card, false);
        yield return new WaitForSpineAnimationComplete(track);
        yield return techPhaseController.CompletedPhase("part-3");

        //End
        yield return techPhaseController.CompletedPhase("end");
        // Ends the run; Run turns the component on again.
        enabled = false;
    }

    #endregion

    #region HIGH BEND

    /// <summary>
    /// Same structure as Low with the high animations; the phase names are identical, so the
    /// controller sees the same sequence either way.
    /// </summary>
    IEnumerator High()
    {
        InitialiseSkeletons();

        yield return techPhaseController.CompletedPhase("start");

        //Bend One
        TrackEntry track = handAnimState.SetAnimation(0, high1Hand, false);
        thumbAnimState.SetAnimation(0, high1Thumb, false);
        cardsAnimState.SetAnimation(0, high1Card, false);
        yield return new WaitForSpineAnimationComplete(track);
        yield return techPhaseController.CompletedPhase("part-1");

        //Bend Two
        track = handAnimState.SetAnimation(0, high2Hand, false);
        thumbAnimState.SetAnimation(0, high2Thumb, false);
        cardsAnimState.SetAnimation(0, high2Card, false);
        yield return new WaitForSpineAnimationComplete(track);
        yield return techPhaseController.CompletedPhase("part-2");

        //Bend Three
        track = handAnimState.SetAnimation(0, high3Hand, false);
        thumbAnimState.SetAnimation(0, high3Thumb, false);
        cardsAnimState.SetAnimation(0, high3Card, false);
        yield return new WaitForSpineAnimationComplete(track);
        yield return techPhaseController.CompletedPhase("part-3");

        //End
        yield return techPhaseController.CompletedPhase("end");
        enabled = false;
    }

    #endregion

    #region UTIL

    /// <summary>
    /// Calls Initialize(false) followed by a zero-time Update on the cards skeleton, so its state
    /// is current before the sequence reports "start".
    /// </summary>
    void InitialiseSkeletons()
    {
        //Setup the skeletons
        cardsSkeletonAnim.Initialize(false);
        cardsSkeletonAnim.Update(0);

        cardsSkeletonAnim.Initialize(false);
        cardsSkeletonAnim.Update(0);

        cardsSkeletonAnim.Initialize(false);
        cardsSkeletonAnim.Update(0);
    }

    #endregion
}
