/*
 * Runs a card-stealing technique as a scripted hand animation with timed input. Run builds a
 * combined Spine skin and starts the Sequence coroutine. Sequence plays an intro clip, waits for a
 * press, then opens a rhythm window on one randomly chosen interaction. The result of that window
 * decides whether a card moves from the deck to the taken cards, how suspicion changes and which
 * closing clip plays. While a card is taken, UpdateCardSkin repaints the card attachment after
 * every skeleton update.
 */
using Interactions;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class CopCutAct : Technique
{
    [InspectorButton(nameof(DebugRun))]
    [SerializeField]
    private CopCutSettings m_settings = null;

    [Header("Skeletons")]
    [SerializeField]
    private SkeletonAnimation m_handsSkeleton = null;

    [Space]
    [SerializeField]
    private bool m_overrideOpponentSkin = false;

    [SpineSkin(dataField:"m_handsSkeleton")]
    [SerializeField]
    private string m_opponentSkin = null;

    [Header("Interactions")]
    [SerializeField] private Interaction m_sInteraction = null;
    [SerializeField] private Interaction m_nInteraction = null;
    [SerializeField] private Interaction m_wInteraction = null;
    [SerializeField] private Interaction m_eInteraction = null;

    [SerializeField]
    private InteractionController m_interaction = null;


    private Cards m_deck = null;
    private Cards m_takenCard = null;
    private Skin m_playerSkin = null;
    private Skin m_initialOpponentSkin = null;
    private GameplayInputActions m_inputActions = null;

    public override string TechniqueName => "Cop Cut";

    Spine.AnimationState m_handAnimState => m_handsSkeleton.AnimationState;

    /// <summary>
    /// Registers the CutNullify action map while the technique is enabled and _OnDisable removes
    /// it; Run and the end of Sequence toggle enabled.
    /// </summary>
    protected override void _OnEnable()
    {
        base._OnEnable();
        InputManager.Instance.RegisterActionMap(m_inputActions.CutNullify.Get());
    }

    protected override void _OnDisable()
    {
        base._OnDisable();
        InputManager.Instance.UnregisterActionMap(m_inputActions.CutNullify.Get());
    }

    private void Awake()
    {
        m_inputActions = InputManager.Instance.GameplayInputActions;
    }

    /// <summary>
    /// Editor shortcut that resets the debug deck, points the debug opponent talker at the debug
    /// talker and runs with an empty taken-card list.
    /// </summary>
    public void DebugRun()
    {
        m_settings.m_debugDeck.value.FreshDeck(true);
        m_settings.m_debugOpponentTalker.value = m_settings.m_debugTalker;
        Run(m_settings.m_debugDeck, new Cards());
    }

    public void Run(Cards deck, Cards takenCard)
    {
        enabled = true;
        // Stopping coroutines first lets Run restart a sequence that is still playing without two
        // running at once.
        StopAllCoroutines();

        m_deck = deck;
        m_takenCard = takenCard;
        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_handsSkeleton.Skeleton);
        m_initialOpponentSkin = SpineSkinSelector.Instance.GetOpponentSkin(m_handsSkeleton.Skeleton, "King");
        // The display skin is rebuilt on each run, and later AddAttachments calls replace entries
        // with the same slot and name, so the hand skin wins.
        m_handsSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        m_handsSkeleton.Skeleton.Skin.AddAttachments(m_playerSkin);
        if (!m_overrideOpponentSkin)
        {
            m_handsSkeleton.Skeleton.Skin.AddAttachments(m_initialOpponentSkin);
        }
        else
        {
            m_handsSkeleton.Skeleton.Skin.AddAttachments(m_handsSkeleton.Skeleton.Data.FindSkin(m_opponentSkin));
        }
        m_handsSkeleton.Skeleton.Skin.AddAttachments(m_handsSkeleton.Skeleton.Data.FindSkin(m_settings.m_handSkin));
        m_handsSkeleton.Skeleton.SetSlotsToSetupPose();
        m_handAnimState.Apply(m_handsSkeleton.Skeleton);
        // Removing before adding keeps exactly one UpdateComplete subscription when Run is called
        // repeatedly.
        m_handsSkeleton.UpdateComplete -= UpdateCardSkin;
        m_handsSkeleton.UpdateComplete += UpdateCardSkin;
        DeactivateInput();
        StartCoroutine(Sequence());
    }

    private IEnumerator Sequence()
    {
        var track = m_handAnimState.SetAnimation(0, m_settings.m_anim_part00, false);
        yield return new WaitForSpineAnimationComplete(track);
        yield return m_settings.techPhaseController.CompletedPhase("start");

        // Waits for a single press on the main interaction, polling once per frame, before the
        // rhythm part begins.
        m_interaction.Activate(InteractionFlags.Pressed);
        while (true)
        {
            if (m_interaction.HasPressed)
            {
                m_interaction.Deactivate();
                break;
            }
            yield return null;
        }

        track = m_handAnimState.SetAnimation(0, m_settings.m_anim_part01, false);
        // Fits part01 to the rhythm window: a 0.5 s clip with a 1.0 s window gets TimeScale 0.5
        // and so lasts 1.0 s.
        if (track.AnimationEnd < m_settings.m_rhythmSignalDuration)
        {
            var timeScale = track.AnimationEnd / m_settings.m_rhythmSignalDuration;
            track.TimeScale = timeScale;
        }
        else
        {
            while (true)
            {
                // Waits until the rest of the clip is shorter than the signal window less 0.1 s,
                // so the window closes just after the clip ends.
                if (track.AnimationEnd - track.AnimationTime < m_settings.m_rhythmSignalDuration - 0.1f)
                    break;
                yield return null;
            }
        }

        //set interaction
        var randInteraction = UnityEngine.Random.Range(0, 3);
        // Random.Range with int bounds excludes the upper bound, so 0, 1 and 2 pick
        // m_nInteraction, m_wInteraction and m_eInteraction with equal odds.
        Interaction interaction;
        if (randInteraction == 0)
        {
            interaction = m_nInteraction;
        }
        else if (randInteraction == 1)
        {
            interaction = m_wInteraction;
        }
        else
        {
            interaction = m_eInteraction;
        }

        interaction.ActivateRhythm(InteractionType.Pressed, m_settings.m_rhythmSignalDuration);

        //steal card
        var cardToBeStolen = Util.RandInt(0, m_deck.Count);
        // Scans the deck circularly from a random start for the first card bent backwards; with 5
        // cards and start 3 it checks 3, 4, 0, 1, 2, and if none is bent the random index stays.
        for (int i = 0; i < m_deck.Count; i++)
        {
            var card = (cardToBeStolen + i) % m_deck.Count;
            if (m_deck[card].isBentBackwards)
            {
                cardToBeStolen = card;
                break;
            }
        }

        //wait
        bool mistake = false;
        // Polls each frame until the rhythm interaction closes: an early press is a mistake but
        // still takes the card, a missed rhythm is a mistake with no card, anything else succeeds
        // and takes it.
        while (true)
        {
            if (!interaction.isActive && interaction.hasInteractedEarly)
            {
                mistake = true;
                suspicionSystem.Mistake(m_settings.m_clumsyCopSuspicion);
                // Only flips the failure flag from false to true, and a null variable is skipped.
                if (failedTechniqueVar != null && failedTechniqueVar.value == false)
                {
                    failedTechniqueVar.value = true;
                }
                // Part01 is set back to normal speed and allowed to finish before the closing clip
                // replaces it, so a slowed clip is not cut off.
                if (!track.IsComplete)
                {
                    track.TimeScale = 1.0f;
                    yield return new WaitForSpineAnimationComplete(track);
                }
                // The card is marked Tracked before leaving the deck and is then appended to the
                // taken cards, which makes UpdateCardSkin start showing it.
                m_deck[cardToBeStolen].SetState(CardState.Tracked);
                m_takenCard.Add(m_deck.Take(cardToBeStolen));
                track = m_handAnimState.SetAnimation(0, m_settings.m_anim_clumsy_part02, false);
                break;
            }
            else if (!interaction.isActive && interaction.hasMissedRhythm)
            {
                mistake = true;
                suspicionSystem.Mistake(m_settings.m_clumsyCopSuspicion);
                if (failedTechniqueVar != null && failedTechniqueVar.value == false)
                {
                    failedTechniqueVar.value = true;
                }
                if (!track.IsComplete)
                {
                    track.TimeScale = 1.0f;
                    yield return new WaitForSpineAnimationComplete(track);
                }
                track = m_handAnimState.SetAnimation(0, m_settings.m_anim_mistake_part02, false);
                break;
            }
            else if (!interaction.isActive && !interaction.hasMissedRhythm)
            {
                if (interaction.PerfectTimed)
                {
                    suspicionSystem.PerfectRhythm(m_settings.m_perfectRhythmReduction);
                }
                if (!track.IsComplete)
                {
                    track.TimeScale = 1.0f;
                    yield return new WaitForSpineAnimationComplete(track);
                }
                m_deck[cardToBeStolen].SetState(CardState.Tracked);
                m_takenCard.Add(m_deck.Take(cardToBeStolen));
                track = m_handAnimState.SetAnimation(0, m_settings.m_anim_perfect_part02, false);
                break;
            }
            yield return null;
        }

        // The component stays enabled until the closing clip finishes and the controller completes
        // the result phase.
        yield return new WaitForSpineAnimationComplete(track);
        yield return m_settings.techPhaseController.CompletedPhase(mistake ? "fail" : "success");
        enabled = false;
    }

    /// <summary>
    /// Runs after each skeleton update and points the "cardblank" attachment at the first taken
    /// card's atlas region; it does nothing while no card is taken.
    /// </summary>
    private void UpdateCardSkin(ISkeletonAnimation animated)
    {
        if (m_takenCard.Count == 0)
        {
            return;
        }
        var s = m_handsSkeleton.Skeleton;
        s.Skin.GetAttachment("Common/cardblank", "cardblank", s).SetRegion(CardAtlasRegions.instance[m_takenCard[0]]);

    }

    /// <summary>
    /// Flushes the main interaction and deactivates all five interactions so none is live when
    /// Sequence starts; Sequence activates them later one at a time.
    /// </summary>
    void DeactivateInput()
    {
        m_interaction.FlushState();
        m_interaction.Deactivate();
        m_sInteraction.Deactivate();
        m_nInteraction.Deactivate();
        m_wInteraction.Deactivate();
        m_eInteraction.Deactivate();
    }
}
