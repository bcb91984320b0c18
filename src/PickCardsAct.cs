/*
 * Runs a card-picking sequence on a Spine player skeleton. Run resets all state, installs a
 * display skin that is rebuilt every update, and starts the PickUpCards coroutine. PickUpCards may
 * first play an epilogue animation, then waits for the controller's "start" phase and polls four
 * directional interactions each frame, passing each press to ChosenCard. ChosenCard plays that
 * direction's pick-up animation and advances the shared pick count. UpdateCards, hooked to the
 * skeleton's UpdateComplete, reads that count, m_pickupIndex and m_lastPickedCard after every
 * animation update to decide which card skins and faces to show.
 */
using System.Collections;
using System.Collections.Generic;
using Interactions;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using TrackEntry = Spine.TrackEntry;

public class PickCardsAct : Technique
{
    /// <summary>
    /// Supplies the phase waits ("start", "pick-card{index}", "end") that gate each step of the
    /// sequence.
    /// </summary>
    [SerializeField] private TechniquePhaseController techPhaseController;

    public override string TechniqueName => "Picking Cards";
    
    /// <summary>
    /// When set, PickUpCards only plays m_epilogueStart and stops without any picking. This is
    /// checked before m_epiloguePickup.
    /// </summary>
    [Header("Settings")] [SerializeField]
    private bool m_epilogueDrop;

    /// <summary>
    /// When set and m_epilogueDrop is not, m_epilogueStart2 plays to completion before the idle
    /// pose and normal picking begin.
    /// </summary>
    [SerializeField] private bool m_epiloguePickup;

    /// <summary>
    /// Chooses the character skin in Run: true takes m_playerOverrideSkin from the skeleton data,
    /// false asks SpineSkinSelector for the "Player" skin.
    /// </summary>
    [SerializeField] private bool m_playerSkinOverride;

    [InspectorButton(nameof(DebugRun))] [Header("Skeleton")] [SerializeField]
    private SkeletonAnimation m_playerSkeleton;

    Spine.AnimationState m_playerAnimState => m_playerSkeleton.AnimationState;

    [Header("Skins")] [SerializeField, SpineSkin(dataField = nameof(m_playerSkeleton))]
    private string m_playerOverrideSkin;

    [SerializeField, SpineSkin(dataField = nameof(m_playerSkeleton))]
    private string m_emptyHandSkin;

    [SerializeField, SpineSkin(dataField = nameof(m_playerSkeleton))]
    private string m_cardHandSkin;

    [SerializeField, SpineSkin(dataField = nameof(m_playerSkeleton))]
    private string m_cardSkin;

    [SerializeField, SpineSkin(dataField = nameof(m_playerSkeleton))]
    private string m_card_01_Skin;

    [SerializeField, SpineSkin(dataField = nameof(m_playerSkeleton))]
    private string m_card_02_Skin;

    [SerializeField, SpineSkin(dataField = nameof(m_playerSkeleton))]
    private string m_card_03_Skin;

    [SerializeField, SpineSkin(dataField = nameof(m_playerSkeleton))]
    private string m_card_04_Skin;

    [Header("Animations")] [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))]
    private string m_handIdleAnim;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))]
    private string m_handFinishAnim;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))]
    private string m_pickUpCard_01;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))]
    private string m_pickUpCard_02;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))]
    private string m_pickUpCard_03;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))]
    private string m_pickUpCard_04;

    [Space] [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))]
    private string m_epilogueStart;

    [SerializeField, SpineAnimation(dataField = nameof(m_playerSkeleton))]
    private string m_epilogueStart2;

    [Header("Event")] [SerializeField, SpineEvent(dataField = nameof(m_playerSkeleton))]
    private string m_pickUpEvent;


    [Header("Interactions")]
    [SerializeField] private InteractionController m_nInteraction;

    [SerializeField] private InteractionController m_eInteraction;
    [SerializeField] private InteractionController m_sInteraction;
    [SerializeField] private InteractionController m_wInteraction;

    [Header("Debug")]
    [SerializeField] private CardsRef m_debugDeck;
    
    /// <summary>
    /// Table card slots; UpdateCards sets the region of the m_attachmentName attachment in each of
    /// them.
    /// </summary>
    private readonly string[] m_slotName =
    {
        "cardblank",
        "cardblank2",
        "cardblank3",
        "cardblank4",
    };

    /// <summary>
    /// Slot for the card held in the hand, filled with m_lastPickedCard once at least one card has
    /// been picked.
    /// </summary>
    private readonly string m_handCardSlotName = "cardblank6";
    private readonly string m_attachmentName = "cardblank";

    /// <summary>
    /// Directions already picked, in pick order. AddMissingSkins skips their card skins, so picked
    /// cards disappear from the table.
    /// </summary>
    private List<int> m_pickupIndex;
    /// <summary>
    /// Directions 0–3 (N, E, S, W) not yet picked; ChosenCard re-arms only these after each pick.
    /// </summary>
    private List<int> m_availableInputs;

    private Cards m_displayCards;
    private Cards m_aceCards;

    private Card m_lastPickedCard;

    private Skin m_playerSkin;

    /// <summary>
    /// Starts at 0, becomes 1–4 at each pick-up event and 5 once the polling loop ends; UpdateCards
    /// branches on this value.
    /// </summary>
    private int m_pickedUpCount;

    /// <summary>
    /// Read only when PickUpCards starts, so it must be set before Run is called.
    /// </summary>
    public bool EpilogueDrop
    {
        set { m_epilogueDrop = value; }
    }

    public bool EpiloguePickup
    {
        set { m_epiloguePickup = value; }
    }

    public void DebugRun()
    {
        Run();
    }

    /// <summary>
    /// Can be called again: StopAllCoroutines ends any earlier run, and all per-run state is
    /// rebuilt before the coroutine starts.
    /// </summary>
    public void Run()
    {
        enabled = true;
        StopAllCoroutines();

        m_aceCards = new Cards();
        m_aceCards.Add(new Card(CardValue.Ace, Suit.Clubs));
        m_aceCards.Add(new Card(CardValue.Ace, Suit.Hearts));
        m_aceCards.Add(new Card(CardValue.Ace, Suit.Spades));
        m_aceCards.Add(new Card(CardValue.Ace, Suit.Diamonds));

        // UpdateCards and ChosenCard index this list up to 3, so it must hold at least four cards.
        m_displayCards = Cards.GetPrologueCards();

        // Keeps all four directions disarmed until the "start" phase has completed.
        DeactivateInput();

        m_pickedUpCount = 0;

        m_availableInputs = new List<int>
        {
            0,
            1,
            2,
            3,
        };

        m_pickupIndex = new List<int>();

        m_playerSkin = m_playerSkinOverride
            ? m_playerSkeleton.Skeleton.Data.FindSkin(m_playerOverrideSkin)
            : SpineSkinSelector.Instance.GetCharacterSkin("Player", m_playerSkeleton.Skeleton);

        // A fresh skin owned by this component. UpdateCards clears and refills it on every update,
        // so m_playerSkin and the data skins are only copied from.
        m_playerSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
        // Rebuilds the card attachments after every animation update. Removing the handler first
        // keeps a single one over repeated runs.
        m_playerSkeleton.UpdateComplete -= UpdateCards;
        m_playerSkeleton.UpdateComplete += UpdateCards;
        StartCoroutine(PickUpCards());
    }

    /// <summary>
    /// Rebuilds the display skin from scratch: player skin first, then hand and card skins chosen
    /// by pick count, then card faces assigned through CardAtlasRegions.
    /// </summary>
    void UpdateCards(ISkeletonAnimation skeletonAnimation)
    {
        Skeleton skeleton = m_playerSkeleton.Skeleton;

        skeleton.Skin.Clear();
        skeleton.Skin.AddAttachments(m_playerSkin);

        // Count 0 shows an empty hand and all four table cards. Counts 1–3 show a hand holding a
        // card plus only the unpicked table cards. Count 4 shows the hand skin alone, and count 5
        // shows m_cardSkin with all four table cards, which then display aces.
        if (m_pickedUpCount == 0)
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_emptyHandSkin));

            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_card_01_Skin));
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_card_02_Skin));
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_card_03_Skin));
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_card_04_Skin));
        }

        else if (m_pickedUpCount == 1)
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_cardHandSkin));
            AddMissingSkins(skeleton);
        }
        else if (m_pickedUpCount == 2)
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_cardHandSkin));
            AddMissingSkins(skeleton);
        }
        else if (m_pickedUpCount == 3)
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_cardHandSkin));
            AddMissingSkins(skeleton);
        }
        else if (m_pickedUpCount == 4)
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_cardHandSkin));
        }
        else
        {
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_cardSkin));
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_card_01_Skin));
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_card_02_Skin));
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_card_03_Skin));
            skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_card_04_Skin));
        }

        if (m_pickedUpCount < 5)
        {
            // All table slots get the same face: the next card to be picked, m_displayCards[count]
            // capped at index 3. For example, after one pick every slot shows m_displayCards[1]
            // and the hand shows m_displayCards[0].
            for (int i = 0; i < m_slotName.Length; i++)
            {
                Card card = m_pickedUpCount == 0 ? m_displayCards[0] :
                    m_pickedUpCount == 1 ? m_displayCards[1] :
                    m_pickedUpCount == 2 ? m_displayCards[2] :
                    m_displayCards[3];

                skeleton.Skin
                    .GetAttachment(m_slotName[i], m_attachmentName, skeleton)
                    .SetRegion(CardAtlasRegions.instance[card]);
            }

            if (m_pickedUpCount > 0)
            {
                skeleton.Skin
                    .GetAttachment(m_handCardSlotName, m_attachmentName, skeleton)
                    .SetRegion(CardAtlasRegions.instance[m_lastPickedCard]);
            }
        }
        else
        {
            // After the loop sets the count to 5, slot i shows m_aceCards[i]: clubs, hearts,
            // spades, diamonds.
            for (int i = 0; i < m_slotName.Length; i++)
            {
                skeleton.Skin
                    .GetAttachment(m_slotName[i], m_attachmentName, skeleton)
                    .SetRegion(CardAtlasRegions.instance[m_aceCards[i]]);
            }

            skeleton.Skin.GetAttachment(m_handCardSlotName, m_attachmentName, skeleton)
                .SetRegion(CardAtlasRegions.instance[m_lastPickedCard]);
        }

        // Resetting slots to setup pose makes them take the attachments just placed in the skin.
        // Reapplying the animation state afterwards restores this frame's animated slot state.
        skeleton.SetSlotsToSetupPose();
        m_playerAnimState.Apply(skeleton);
    }

    /// <summary>
    /// Adds the card skin for each table position whose index is not in m_pickupIndex, mapping
    /// indices 0–3 to m_card_01_Skin through m_card_04_Skin.
    /// </summary>
    void AddMissingSkins(Skeleton skeleton)
    {
        for (var i = 0; i < 4; i++)
        {
            if (!m_pickupIndex.Contains(i))
            {
                if (i == 0)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_card_01_Skin));
                }
                else if (i == 1)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_card_02_Skin));
                }
                else if (i == 2)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_card_03_Skin));
                }
                else if (i == 3)
                {
                    skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_card_04_Skin));
                }
            }
        }
    }

    IEnumerator PickUpCards()
    {
        // The drop epilogue replaces the whole sequence: one animation, then the component is
        // disabled, with no phases and no input.
        if (m_epilogueDrop)
        {
            TrackEntry epilogueStartTrack = m_playerAnimState.SetAnimation(0, m_epilogueStart, false);
            yield return new WaitForSpineAnimationComplete(epilogueStartTrack);
            enabled = false;
            yield break;
        }

        if (m_epiloguePickup)
        {
            TrackEntry epilogueStartTrack = m_playerAnimState.SetAnimation(0, m_epilogueStart2, false);
            yield return new WaitForSpineAnimationComplete(epilogueStartTrack);
        }

        TrackEntry trackEntry = m_playerAnimState.SetAnimation(0, m_handIdleAnim, true);

        // Input stays disarmed until the controller's "start" phase completes.
        yield return techPhaseController.CompletedPhase("start");

        // Activate NSWE-Inputs
        m_nInteraction.Activate(InteractionFlags.Pressed);
        m_eInteraction.Activate(InteractionFlags.Pressed);
        m_sInteraction.Activate(InteractionFlags.Pressed);
        m_wInteraction.Activate(InteractionFlags.Pressed);

        while (true)
        {
            // Directions are checked in N, E, S, W order, so at most one press is handled per
            // frame. Polling only resumes after ChosenCard has finished.
            if (m_nInteraction.HasPressed)
            {
                m_availableInputs.Remove(0);
                yield return StartCoroutine(ChosenCard(m_nInteraction, 0));
            }
            else if (m_eInteraction.HasPressed)
            {
                m_availableInputs.Remove(1);
                yield return StartCoroutine(ChosenCard(m_eInteraction, 1));
            }
            else if (m_sInteraction.HasPressed)
            {
                m_availableInputs.Remove(2);
                yield return StartCoroutine(ChosenCard(m_sInteraction, 2));
            }
            else if (m_wInteraction.HasPressed)
            {
                m_availableInputs.Remove(3);
                yield return StartCoroutine(ChosenCard(m_wInteraction, 3));
            }

            // Reached after the fourth ChosenCard returns. Raising the count to 5 switches
            // UpdateCards to the ace layout before the finish animation plays.
            if (m_pickedUpCount >= 4)
            {
                m_pickedUpCount++;
                break;
            }

            // Polls once per frame.
            yield return null;
        }

        // Play anim -> Hand with cards
        trackEntry = m_playerAnimState.SetAnimation(0, m_handFinishAnim, false);
        yield return new WaitForSpineAnimationComplete(trackEntry);

        yield return techPhaseController.CompletedPhase("end");
        enabled = false;
    }

    /// <summary>
    /// Handles one pick. It disarms input, plays the pick-up animation for the chosen direction,
    /// and updates the pick state at the pick-up event. It then waits for the animation and the
    /// phase, re-arms the unpicked directions and returns to the idle loop.
    /// </summary>
    IEnumerator ChosenCard(InteractionController interaction, int index)
    {
        interaction.Deactivate();

        // Check which inputs are active (E.g.: In case N interaction got pressed, N gets removed from list)
        List<InteractionController> activeInteractions = new List<InteractionController>();
        if (m_availableInputs.Contains(0))
        {
            activeInteractions.Add(m_nInteraction);
        }

        if (m_availableInputs.Contains(1))
        {
            activeInteractions.Add(m_eInteraction);
        }

        if (m_availableInputs.Contains(2))
        {
            activeInteractions.Add(m_sInteraction);
        }

        if (m_availableInputs.Contains(3))
        {
            activeInteractions.Add(m_wInteraction);
        }

        // The remaining directions were captured above so they can be re-armed later. Meanwhile
        // all four are flushed and disarmed for the length of the animation.
        DeactivateInput();

        TrackEntry track = null;
        switch (index)
        {
            case 0:
                track = m_playerAnimState.SetAnimation(0, m_pickUpCard_01, false);
                break;
            case 1:
                track = m_playerAnimState.SetAnimation(0, m_pickUpCard_02, false);
                break;
            case 2:
                track = m_playerAnimState.SetAnimation(0, m_pickUpCard_03, false);
                break;
            case 3:
                track = m_playerAnimState.SetAnimation(0, m_pickUpCard_04, false);
                break;
        }

        // The count and last card change at the pick-up event rather than at animation start, so
        // UpdateCards moves the card into the hand partway through the animation.
        yield return new WaitForSpineEvent(m_playerSkeleton, m_pickUpEvent);

        m_pickedUpCount++;
        m_pickupIndex.Add(index);

        // The card taken depends on pick order, not direction: the nth pick takes
        // m_displayCards[n-1], capped at index 3. For example, pressing W first gives index 3,
        // takes m_displayCards[0] and hides m_card_04_Skin from the table.
        m_lastPickedCard = m_pickedUpCount == 1 ? m_displayCards[0] :
            m_pickedUpCount == 2 ? m_displayCards[1] :
            m_pickedUpCount == 3 ? m_displayCards[2] :
            m_displayCards[3];

        yield return new WaitForSpineAnimationComplete(track);

        // The phase name carries the direction index, for example "pick-card2" for S.
        yield return techPhaseController.CompletedPhase($"pick-card{index}");

        // Reactivate NSWE-Inputs
        if (activeInteractions.Count > 0)
        {
            for (int i = 0; i < activeInteractions.Count; i++)
            {
                activeInteractions[i].Activate(InteractionFlags.Pressed);
            }
        }

        // Play anim -> Player hand idle again
        m_playerAnimState.SetAnimation(0, m_handIdleAnim, true);
    }

    /// <summary>
    /// Called from Run and ChosenCard; it calls FlushState and then Deactivate on all four
    /// controllers.
    /// </summary>
    private void DeactivateInput()
    {
        m_nInteraction.FlushState();
        m_nInteraction.Deactivate();
        m_eInteraction.FlushState();
        m_eInteraction.Deactivate();
        m_sInteraction.FlushState();
        m_sInteraction.Deactivate();
        m_wInteraction.FlushState();
        m_wInteraction.Deactivate();
    }
}
