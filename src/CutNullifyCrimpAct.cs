/*
 * Runs a two-part card technique driven by Spine animations: a shuffle where gestures move cards
 * one at a time or in packs, then an opponent cut that splits and recombines the deck. Run resets
 * all state, hooks SkinLeftUpdate and SkinRightUpdate to each hand skeleton's update, and starts
 * the Shuffle coroutine. Shuffle calls the pack, single and injog moves, each of which advances
 * m_cardIndex. The two skin handlers redraw the card stacks from m_cardIndex and m_injogPos every
 * frame. CrimpAndDrop then moves the remaining cards and hands off to OpponentCut, which uses
 * m_cardCutIndex and m_initialCutBucketIndex to draw the cut and to call
 * FinalBackDeckArragenement.
 */
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CutNullifyCrimpAct : Technique {

    public override string TechniqueName => "CutNullifyCrimp";

    /// <summary>
    /// Used only by DebugRun as the length of its repeating pattern, where every fourth card gets
    /// the Tracked state.
    /// </summary>
    const int SWIPE_COUNT = 4;


    /// <summary>
    /// Supplies every animation, event and skin name, the phase controller and the optional injog
    /// counter used below.
    /// </summary>
    [InspectorButton("DebugRun")][SerializeField] CutNullifyCrimpSettings m_settings;
    [SerializeField] GameObject m_sectionOne;
    [SerializeField] GameObject m_sectionTwo;
    [Space] [SerializeField] bool m_tutorial;
    /// <summary>
    /// When true, Run skips the shuffle and goes straight to OpponentCut with the bent card already
    /// shown.
    /// </summary>
    [SerializeField] bool m_previewSecondSection;
    public bool Tutorial { get => m_tutorial; set => m_tutorial = value; }
    public bool PreviewSecondSection { set => m_previewSecondSection = value; }

    [Header("Section 1 - Shuffle")]
    [SerializeField] SkeletonAnimation m_leftHandAnim;
    [SerializeField] SkeletonAnimation m_rightHandAnim;

    [Space]
    [SerializeField] UICardDeckDisplay m_shuffleDeckUI;

    [Space]
    [Header("Interactions")]
    [SerializeField] ShuffleInputMap m_input;

    [Space]
    [Header("Secrion 2 - Cut")]
    // Spine SETUP
    // Character
    [SerializeField] SkeletonAnimation m_playerAnim;
    [SerializeField] SkeletonAnimation m_opponentAnim;
    // Deck
    [SerializeField] SkeletonAnimation m_deckAnim_01;
    [SerializeField] SkeletonAnimation m_deckAnim_02;


    // ====================================== SPINE VAR
    // Hand Animations
    Spine.AnimationState m_leftAnimState => m_leftHandAnim.AnimationState;
    Spine.AnimationState m_rightAnimState => m_rightHandAnim.AnimationState;
    // Characters
    Spine.AnimationState m_playerAnimState => m_playerAnim.AnimationState;
    Spine.AnimationState m_opponentAnimState => m_opponentAnim.AnimationState;
    // Deck
    Spine.AnimationState m_deck01AnimState => m_deckAnim_01.AnimationState;
    Spine.AnimationState m_deck02AnimState => m_deckAnim_02.AnimationState;



    /// <summary>
    /// The deck given to Run; every move changes its value, sets value.cardIndex and calls Raise.
    /// </summary>
    CardsVar m_cards;

    // === Anim Set up === \\
    int m_cardIndex, m_lastCardIndex;
    int m_nextRightCardIndex, m_lastRightCardIndex;
    /// <summary>
    /// True only while InjogCardShuffle waits for its transfer event; SkinRightUpdate draws one
    /// extra card then.
    /// </summary>
    bool m_injogAnimationPlaying;

    // == Cut Set up
    //Last Injog Position
    bool m_showBentCard;
    /// <summary>
    /// Holds m_cards.value.Count until the first injog; InjogCardShuffle uses that value to spot
    /// the first injog and then stores m_cardIndex here.
    /// </summary>
    int m_injogPosition;
    /// <summary>
    /// Bucket index of each injog, in order; index 0 is the first one, and repeated buckets are
    /// possible.
    /// </summary>
    List<int> m_injogPos = new List<int>();
    /// <summary>
    /// Skin bucket of the first injog, or -1 until one is known; OpponentCut picks one at random if
    /// it is still -1.
    /// </summary>
    int m_initialCutBucketIndex;
    /// <summary>
    /// Card index of the first injog, or -1; it is the cut point handed to
    /// FinalBackDeckArragenement.
    /// </summary>
    int m_cardCutIndex;
    int m_trackedCardCount;
    /// <summary>
    /// Set by PackCardShuffle when a pack would reach the end of the deck; it ends the Shuffle
    /// loop.
    /// </summary>
    bool m_firstPartEndShuffle;

    /// <summary>
    /// m_playerSkin is the base of every right-hand rebuild; m_playerSkinPart2 dresses the player
    /// skeleton in the cut section.
    /// </summary>
    Skin m_playerSkin, m_playerSkinPart2;

    /// <summary>
    /// Read once on enable; Shuffle uses it to pick the gamepad or the pointer gesture branch.
    /// </summary>
    private bool m_controllerInputDevice;

    protected override void _OnEnable() {
        m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
    }

    protected override void _OnDisable() {
        m_input.Deactivate();
    }

    /// <summary>
    /// Fills the test deck and marks its last 11 cards: tracing aux gives Tracked at i = 3 and i =
    /// 7 (positions Count-4 and Count-8) and Stacked at the other nine.
    /// </summary>
    private void DebugRun() {
        m_settings.m_testDeck.value.FreshDeck();
        int aux = 0;
        for (int i = 0; i <= 10; i++) {
            if (aux == SWIPE_COUNT) {
                aux = 0;
            }
            if(aux == 3){
                m_settings.m_testDeck.value[m_settings.m_testDeck.value.Count - 1 - i, false].SetState(CardState.Tracked);
            }else{
                m_settings.m_testDeck.value[m_settings.m_testDeck.value.Count - 1 - i, false].SetState(CardState.Stacked);
            }
            aux++;
        }
        Run(m_settings.m_testDeck);
    }


    /// <summary>
    /// Entry point; it must run before either skin handler fires, because both read m_cards.
    /// </summary>
    public void Run(CardsVar hand) {
        enabled = true;

        m_cards = hand;

        m_cardIndex = 0;
        m_trackedCardCount = 0;

        // Counts Stacked and Tracked cards; PackCardShuffle adds this count to the first pack.
        for (int i = 0; i < m_cards.value.Count; i++) {
            if (m_cards.value[i, false].cardState == CardState.Stacked ||
                m_cards.value[i, false].cardState == CardState.Tracked) {
                m_trackedCardCount++;
            }
        }
        // An injog count of 5 or more is kept from an earlier run; any lower count is reset to 0.
        if(m_settings.injogCountVar != null)
            if(m_settings.injogCountVar.value < 5)
                m_settings.injogCountVar.value = 0;

        // === Cut Set up ===\\
        m_initialCutBucketIndex = -1;
        m_cardCutIndex = -1;

        // === Anim Set up === \\
        m_lastCardIndex = 0;
        m_nextRightCardIndex = 0;
        m_lastRightCardIndex = 0;
        m_injogPosition = m_cards.value.Count;
        m_showBentCard = false;
        m_firstPartEndShuffle = false;
        m_injogPos = new List<int>();
        m_injogPos.Clear();
        m_injogAnimationPlaying = false;

        m_sectionOne.SetActive(true);
        m_sectionTwo.SetActive(false);

        // === Skins Set up === \\
        // Display Deck UI
        m_shuffleDeckUI.SetupDisplay(m_cards, false, false);
        m_shuffleDeckUI.trackedDeck = true;

        // Shuffle Deck Skins
        //Default Track Anim
        TrackEntry leftEntry = m_leftAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
        TrackEntry rightEntry = m_rightAnimState.SetAnimation(0, m_settings.m_rightShuffleAnim[0], false);
        leftEntry.TimeScale = 0f;
        rightEntry.TimeScale = 0f;

        m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_rightHandAnim.Skeleton);
        m_playerSkinPart2 = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_playerAnim.Skeleton);

        // === Shuffle Deck Update Skins === \\
        m_leftHandAnim.Skeleton.SetSkin(new Skin("displaySkin"));
        // Removing the handler before adding it keeps repeated calls to Run from subscribing it
        // twice.
        m_leftHandAnim.UpdateComplete -= SkinLeftUpdate;
        m_leftHandAnim.UpdateComplete += SkinLeftUpdate;

        m_rightHandAnim.Skeleton.SetSkin(new Skin("displaySkin"));
        m_rightHandAnim.UpdateComplete -= SkinRightUpdate;
        m_rightHandAnim.UpdateComplete += SkinRightUpdate;

        m_input.Activate();
        // ===== CUT SET UP =====\\
        if (!m_previewSecondSection) {
            StartCoroutine(Shuffle());
        } else {
            m_showBentCard = true;
            m_sectionOne.SetActive(false);
            m_sectionTwo.SetActive(true);
            StartCoroutine(OpponentCut());
        }
    }

    // === Skins Set up ===
    void SkinLeftUpdate(ISkeletonAnimation animated) {
        Skeleton leftSkeleton = m_leftHandAnim.Skeleton;
        int deckLenght = m_cards.value.Count;
        int injogCardsUpdated = 0;

        leftSkeleton.Skin.Clear();
        int skinLenght = m_settings.m_cardsSkinLeft.Length;

        int skinIndexCeil = Mathf.CeilToInt(skinLenght * Mathf.InverseLerp(injogCardsUpdated, deckLenght, (float)m_cardIndex)) - 1;
        // With no cards moved the left hand shows the empty skin; from Count-1 on it shows every
        // bucket.
        if (m_cardIndex <= injogCardsUpdated) {
            // No card

            leftSkeleton.Skin.AddAttachments(leftSkeleton.Data.FindSkin(m_settings.m_emptySkinLeft));
        } else if (m_cardIndex >= m_cards.value.Count - 1) {
            // Full left deck
            for (int i = 0; i < m_settings.m_cardsSkinLeft.Length; i++) {
                int tempResult = 0;
                if(m_injogPos.Count > 0) {
                    tempResult = m_injogPos[0];
                }
                // Card Show Bent
                if (m_showBentCard && m_injogPos.Count > 0 && tempResult == i) {
                    leftSkeleton.Skin.AddAttachments(leftSkeleton.Data.FindSkin(m_settings.m_crimpSkinLeft[m_settings.m_crimpSkinLeft.Length - 1 - tempResult]));
                } else if (!m_showBentCard && m_injogPos.Count > 0 && m_injogPos.Contains(i)) {
                    // Injog Last Position
                    leftSkeleton.Skin.AddAttachments(leftSkeleton.Data.FindSkin(m_settings.m_injogSkinLeft[m_settings.m_injogSkinLeft.Length - 1 - i]));
                } else {
                    leftSkeleton.Skin.AddAttachments(leftSkeleton.Data.FindSkin(m_settings.m_cardsSkinLeft[m_settings.m_cardsSkinLeft.Length - 1 - i]));
                }
            }

        } else {
            for (int i = 0; i <= skinIndexCeil; i++) {
                if (m_injogPos.Contains(i)) {
                    leftSkeleton.Skin.AddAttachments(leftSkeleton.Data.FindSkin(m_settings.m_injogSkinLeft[m_settings.m_injogSkinLeft.Length - 1 - i]));
                    // When the first injog bucket is the top drawn bucket and m_cardIndex exceeds
                    // Count minus m_injogPosition, the plain skin of the bucket above is also
                    // added, with its index clamped into the array.
                    if (m_cards.value.Count - m_injogPosition < m_cardIndex && m_injogPos[0] == skinIndexCeil) {
                        leftSkeleton.Skin.AddAttachments(leftSkeleton.Data.FindSkin(m_settings.m_cardsSkinLeft[Mathf.Clamp(skinLenght - 1 - (i + 1), 0, skinLenght - 1)]));
                    }

                } else {
                    leftSkeleton.Skin.AddAttachments(leftSkeleton.Data.FindSkin(m_settings.m_cardsSkinLeft[skinLenght - 1 - i]));
                }
            }

            // Add base skin to avoid stretch
            leftSkeleton.Skin.AddAttachments(leftSkeleton.Data.FindSkin(m_settings.m_cardsSkinLeft52));
        }

        // Slots go back to setup pose so they pick up the rebuilt skin, then the animation is
        // applied again so that it still sets the current pose.
        leftSkeleton.SetSlotsToSetupPose();
        m_leftAnimState.Apply(leftSkeleton);
    }

    /// <summary>
    /// Mirrors the left handler for the cards still held, but measures against Count-1. With 13
    /// skins, 52 cards and m_cardIndex 10: ceil(13 * 10/51) - 1 = 2, so the loop draws buckets 0 to
    /// 11. The clamp to at least 1 caps the stack at all 13 buckets.
    /// </summary>
    void SkinRightUpdate(ISkeletonAnimation animated) {
        Skeleton rightSkeletonUpdate = m_rightHandAnim.Skeleton;
        int deckLenght = m_cards.value.Count - 1;
        int injogCardsUpdated = 0;

        rightSkeletonUpdate.Skin.Clear();
        // The player's own skin goes in first, so the hand is drawn under the card attachments.
        rightSkeletonUpdate.Skin.AddAttachments(m_playerSkin);

        if (m_cardIndex <= injogCardsUpdated) {
            // Full right deck
            for (int i = 0; i < m_settings.m_cardsSkinRight.Length; i++) {
                rightSkeletonUpdate.Skin.AddAttachments(rightSkeletonUpdate.Data.FindSkin(m_settings.m_cardsSkinRight[m_settings.m_cardsSkinRight.Length - 1 - i]));
            }
        } else if (m_cardIndex >= m_cards.value.Count) {
            // No card
            rightSkeletonUpdate.Skin.AddAttachments(rightSkeletonUpdate.Data.FindSkin(m_settings.m_emptySkinRight));
        } else {
            int skinLenght = m_settings.m_cardsSkinRight.Length;
            int skinIndex = Mathf.CeilToInt(skinLenght * Mathf.InverseLerp(injogCardsUpdated, deckLenght, (float)m_cardIndex)) - 1;
            skinIndex = Mathf.Clamp(skinIndex, 1, skinLenght);
            for (int i = 0; i <= skinLenght - 1 - (skinIndex - 1); i++) {
                rightSkeletonUpdate.Skin.AddAttachments(rightSkeletonUpdate.Data.FindSkin(m_settings.m_cardsSkinRight[skinLenght - 1 - i]));
            }

            // Add base skin to avoid stretch
            rightSkeletonUpdate.Skin.AddAttachments(rightSkeletonUpdate.Data.FindSkin(m_settings.m_cardsSkinRight52));
        }
        // Added after every case, so the card being injogged stays visible in the right hand
        // during its animation.
        if (m_injogAnimationPlaying) {
            rightSkeletonUpdate.Skin.AddAttachments(rightSkeletonUpdate.Data.FindSkin(m_settings.m_cardsSkinRight[0]));
        }
        rightSkeletonUpdate.SetSlotsToSetupPose();
        m_rightAnimState.Apply(rightSkeletonUpdate);
    }

    /// <summary>
    /// Polls input once per frame after the "start" phase and runs at most one move per frame. Each
    /// move is awaited to the end before the next poll, so moves never overlap.
    /// </summary>
    IEnumerator Shuffle() {

        yield return m_settings.techPhaseController.CompletedPhase("start");

        suspicionSystem.StartTiming();

        // Lives outside the loop: on a gamepad it latches after a move until a Tap comes with no
        // d-pad direction held, so one held press runs one move.
        bool press = false;
        while (true) {
            bool onpack = false;
            bool onsingle = false;
            bool injog = false;
            if (m_controllerInputDevice) {
                if (!press) {
                    // Gamepad priority is south for a pack, then east for an injog, then north for
                    // a single card.
                    if (m_input.SwipeDown || m_input.ControllerDpadPressSouth) {
                        press = true;
                        onpack = true;
                    }
                }

                if (!press) {
                    if (m_input.SwipeRight || m_input.ControllerDpadPressEast) {
                        press = true;
                        injog = true;
                    }
                }

                if (!press) {
                    if (m_input.SwipeTop || m_input.ControllerDpadPressNorth) {
                        press = true;
                        onsingle = true;
                    }
                }

                if (press) {
                    if (m_input.Tap && (!m_input.ControllerDpadPressEast) && (!m_input.ControllerDpadPressSouth) && (!m_input.ControllerDpadPressNorth)) {
                        press = false;
                    }
                }

            } else if (!m_controllerInputDevice) {
                // Pointer gestures count only once the pointer is no longer touching, and the
                // latch and input are reset in the same frame, so each gesture triggers one move.
                if (!press && !m_input.PointerTouch && m_input.Tap) {
                    press = true;
                    onsingle = true;
                } else if (!press && !m_input.PointerTouch && m_input.SwipeRight) {
                    press = true;
                    injog = true;
                } else if (!press && !m_input.PointerTouch && m_input.SwipeDown) {
                    press = true;
                    onpack = true;
                }

                if (press && !m_input.PointerTouch) {
                    press = false;
                    m_input.Reset();
                }
            }

            if (onpack) {
                yield return StartCoroutine(PackCardShuffle());
            }

            if (onsingle) {
                yield return StartCoroutine(SingleCardShuffle());
            }

            if (injog) {
                yield return StartCoroutine(InjogCardShuffle());
            }

            // Ends when at most one card is left, on the south controller button, or when a pack
            // reached the end.
            if (m_cardIndex >= m_cards.value.Count - 1 || m_input.ControllerPressSouth || m_firstPartEndShuffle) {
                break;
            }
            yield return null;
        }

        // Timing stops before the crimp and drop, so only the gesture phase is timed.
        suspicionSystem.StopTiming();

        yield return StartCoroutine(CrimpAndDrop());

        yield return null;
    }

    /// <summary>
    /// The deck data changes at the animation's transfer event, and m_cardIndex is set to Count.
    /// The right handler then shows the empty hand and the left handler the full stack. OpponentCut
    /// is started without being awaited, so this coroutine ends as soon as the cut begins.
    /// </summary>
    IEnumerator CrimpAndDrop() {

        yield return m_settings.techPhaseController.CompletedPhase("endshuffle");

        m_leftAnimState.SetAnimation(0, m_settings.m_leftDropAnim, false);
        TrackEntry rightHand = m_rightAnimState.SetAnimation(0, m_settings.m_rightDropAnim, false);


        yield return new WaitForSpineEvent(m_rightAnimState, m_settings.m_transferDownEvent);

        // Moves every card not yet shuffled, from m_cardIndex to the end, in one step.
        m_cards.value.ShuffleBackDeck(m_cardIndex, m_cards.value.Count);

        m_cardIndex = m_cards.value.Count;

        m_cards.value.cardIndex = m_cardIndex;
        m_cards.Raise();

        yield return new WaitForSpineEvent(m_leftAnimState, m_settings.m_crimpEvent);

        m_showBentCard = true;
        yield return new WaitForSpineAnimationComplete(rightHand);

        m_sectionOne.SetActive(false);
        m_sectionTwo.SetActive(true);
        StartCoroutine(OpponentCut());

    }

    /// <summary>
    /// Random.Range with ints excludes the max, so a pack starts at 9 to 23 cards. An overshoot is
    /// trimmed so the sum is exactly Count-1, which always trips the end check below. Example: 52
    /// cards, index 40 and a pack of 20 gives a difference of 9, a pack of 11, and 51, which ends
    /// the shuffle.
    /// </summary>
    IEnumerator PackCardShuffle() {
        int skinLenght = m_settings.m_rightShuffleAnim.Length;
        int randomPack = UnityEngine.Random.Range(9, 24);

        if (m_cardIndex + randomPack > m_cards.value.Count - 1) {
            int difference = (m_cardIndex + randomPack) - (m_cards.value.Count - 1);
            if (randomPack - difference > 0) {
                randomPack -= difference;
            }
        }
        // Only the first pack also carries all Stacked or Tracked cards; for example 15 plus 11
        // tracked moves 26 cards.
        if (m_cardIndex == 0) {
            randomPack += m_trackedCardCount;
        }
        // Reaching the end moves no cards and plays no animation here; CrimpAndDrop moves the
        // rest.
        if (m_cardIndex + randomPack >= m_cards.value.Count - 1) {
            m_firstPartEndShuffle = true;
            yield break;
        }

        // Picks the right-hand animation by where the pack ends. With 4 animations and 52 cards,
        // ending at 26: 26/51 times 4 is about 2.04, ceil 3, minus 1 gives 2. The clamp covers the
        // -1 at index 0.
        int skinId = Mathf.CeilToInt(skinLenght * Mathf.InverseLerp(0, m_cards.value.Count - 1, m_cardIndex + randomPack)) - 1;
        skinId = Mathf.Clamp(skinId, 0, skinLenght - 1);

        m_leftAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
        m_rightAnimState.SetAnimation(0, m_settings.m_rightShuffleAnim[skinId], false);

        m_nextRightCardIndex = m_cardIndex + randomPack;


        // The data is changed only at the transfer event, so the deck UI updates as the cards
        // visibly land.
        yield return new WaitForSpineEvent(m_rightAnimState, m_settings.m_transferDownEvent);


        m_cards.value.ShuffleBackDeck(m_cardIndex, m_cardIndex + randomPack);

        m_lastCardIndex = m_cardIndex;
        m_lastRightCardIndex = m_nextRightCardIndex;
        m_cardIndex = m_cardIndex + randomPack;


        m_cards.value.cardIndex = m_cardIndex;
        m_cards.Raise();
        yield return m_settings.techPhaseController.CompletedPhase("pack");
    }


    /// <summary>
    /// Same flow as a pack but moves one card, with the animation chosen from the current index.
    /// </summary>
    IEnumerator SingleCardShuffle() {
        int skinLenght = m_settings.m_rightShuffleAnim.Length;
        int skinId = Mathf.CeilToInt(skinLenght * Mathf.InverseLerp(0, m_cards.value.Count - 1, m_cardIndex)) - 1;
        skinId = Mathf.Clamp(skinId, 0, skinLenght - 1);

        m_leftAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
        m_rightAnimState.SetAnimation(0, m_settings.m_rightShuffleAnim[skinId], false);

        m_nextRightCardIndex = m_cardIndex + 1;

        yield return new WaitForSpineEvent(m_rightAnimState, m_settings.m_transferDownEvent);


        m_cards.value.ShuffleBackDeck(m_cardIndex, m_cardIndex + 1);
        m_lastCardIndex = m_cardIndex;
        m_lastRightCardIndex = m_nextRightCardIndex;
        m_cardIndex++;

        m_cards.value.cardIndex = m_cardIndex;
        m_cards.Raise();
        yield return m_settings.techPhaseController.CompletedPhase("single");
    }

    /// <summary>
    /// Like a single move, but it uses the injog animation and records where the injog happened.
    /// The first injog also fixes the cut point for OpponentCut.
    /// </summary>
    IEnumerator InjogCardShuffle() {
        m_injogAnimationPlaying = true;

        int skinLenght = m_settings.m_rightShuffleAnim.Length;
        int bucketIndex = Mathf.CeilToInt(skinLenght * Mathf.InverseLerp(0, m_cards.value.Count - 1, m_cardIndex)) - 1;
        // Bucket uses the same ceil-minus-one scale as the hand skins, so it matches the index
        // read by SkinLeftUpdate.
        bucketIndex = Mathf.Clamp(bucketIndex, 0, skinLenght);

        m_leftAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
        m_rightAnimState.SetAnimation(0, m_settings.m_rightInjogAnim, false);

        m_nextRightCardIndex = m_cardIndex + 1;

        yield return new WaitForSpineEvent(m_rightAnimState, m_settings.m_transferDownEvent);


        m_injogPos.Add(bucketIndex);

        if (m_injogPosition == m_cards.value.Count) {
            m_injogPosition = m_cardIndex;
        }

        if (m_cardCutIndex == -1) {
            m_cardCutIndex = m_cardIndex;
            m_initialCutBucketIndex = bucketIndex;
        }

        // The card at position Count-1 of the unflagged view gets its injog state before
        // ShuffleBackDeck runs, and a Tracked card keeps that flag as TrackedAndInjog.
        if (m_cards.value[m_cards.value.Count - 1, false].cardState == CardState.Tracked) {
            m_cards.value[m_cards.value.Count - 1, false].SetState(CardState.TrackedAndInjog);
        } else {
            m_cards.value[m_cards.value.Count - 1, false].SetState(CardState.Injog);
        }

        m_cards.value.ShuffleBackDeck(m_cardIndex, m_cardIndex + 1);
        m_lastCardIndex = m_cardIndex;
        m_lastRightCardIndex = m_nextRightCardIndex;
        m_cardIndex++;

        m_cards.value.cardIndex = m_cardIndex;
        m_cards.Raise();
        m_injogAnimationPlaying = false;

        // Save injog num var
        if(m_settings.injogCountVar != null)
            m_settings.injogCountVar.value++;


        yield return m_settings.techPhaseController.CompletedPhase("injog");
    }


    /// <summary>
    /// Plays the cut with two deck skeletons, deck 01 as the top part and deck 02 as the bottom.
    /// Each step waits for a phase or a Spine event, and skins are swapped at those events.
    /// </summary>
    IEnumerator OpponentCut() {

        if (m_cardCutIndex == -1) {
            // No cut before, cut randomly
            m_cardCutIndex = UnityEngine.Random.Range(m_settings.m_initialCutCards + 5, m_cards.value.Count - 10);
            m_initialCutBucketIndex = Mathf.CeilToInt(m_settings.m_cardSkin.Length * Mathf.InverseLerp(0, m_cards.value.Count, m_cardCutIndex));
        }

        // Player reset cards
        m_playerAnim.Skeleton.SetSkin(m_playerSkinPart2);
        m_playerAnim.Skeleton.SetSlotsToSetupPose();
        m_playerAnimState.Apply(m_playerAnim.Skeleton);


        // Splits the bucket skins between the two deck skeletons before the offer animation plays.
        CutSetup();


        TrackEntry charcterEntry = m_playerAnimState.SetAnimation(0, m_settings.m_playerOfferCutAnim, false);
        TrackEntry opponentEntry = m_opponentAnimState.SetAnimation(0, m_settings.m_opponentIdle, true);

        m_deck01AnimState.SetAnimation(0, m_settings.m_deckOverhandOfferCutAnim, false);
        TrackEntry deck02Entry = m_deck02AnimState.SetAnimation(0, m_settings.m_deckOverhandOfferCutAnim, false);

        // All four states are frozen on their first frame until the "shuffle" phase completes.
        m_playerAnimState.TimeScale = 0.0f;
        m_opponentAnimState.TimeScale = 0.0f;
        m_deck01AnimState.TimeScale = 0.0f;
        m_deck02AnimState.TimeScale = 0.0f;


        yield return m_settings.techPhaseController.CompletedPhase("shuffle");


        m_playerAnimState.TimeScale = 1.0f;
        m_opponentAnimState.TimeScale = 1.0f;
        m_deck01AnimState.TimeScale = 1.0f;
        m_deck02AnimState.TimeScale = 1.0f;


        yield return new WaitForSpineAnimationComplete(charcterEntry);


        yield return m_settings.techPhaseController.CompletedPhase("cut-entry");


        charcterEntry = m_playerAnimState.SetAnimation(0, m_settings.m_playerCutAnim, false);
        opponentEntry = m_opponentAnimState.SetAnimation(0, m_settings.m_opponentCut, false);

        m_deck01AnimState.SetAnimation(0, m_settings.m_deckOverhandCutAnim, false);


        // Straight the cards
        yield return new WaitForSpineEvent(m_deck01AnimState, m_settings.m_straightCardsEvent);
        // Attachments are removed from a copy of the collection, because the removal changes the
        // collection being enumerated.
        if (m_deckAnim_01.Skeleton.Skin.Attachments.Count > 0) {
            var attachments = m_deckAnim_01.Skeleton.Skin.Attachments;
            foreach (var attach in attachments.ToList()) {
                m_deckAnim_01.Skeleton.Skin.RemoveAttachment(attach.Key.SlotIndex, attach.Value.Name);
            }
            attachments.Clear();
        }

        // With 13 skins and bucket 7 this draws buckets 0 to 7 on the straightened top part.
        for (int i = 0; i < m_settings.m_cardSkin.Length; i++) {
            if (i <= m_settings.m_cardSkin.Length - m_initialCutBucketIndex + 1) {
                m_deckAnim_01.Skeleton.Skin.AddAttachments(m_deckAnim_01.Skeleton.Data.FindSkin(m_settings.m_cardSkin[i]));
            }
        }

        m_deckAnim_01.Skeleton.SetSlotsToSetupPose();

        m_deck01AnimState.Apply(m_deckAnim_01.Skeleton);

        // Cut the cards
        yield return new WaitForSpineEvent(m_deck01AnimState, m_settings.m_cutCardsEvent);

        if (m_deckAnim_01.Skeleton.Skin.Attachments.Count > 0) {
            var attachments = m_deckAnim_01.Skeleton.Skin.Attachments;
            foreach (var attach in attachments.ToList()) {
                m_deckAnim_01.Skeleton.Skin.RemoveAttachment(attach.Key.SlotIndex, attach.Value.Name);
            }
            attachments.Clear();
        }

        // After the cut, deck 01 shows the buckets from the last one down to bucket-1; with bucket
        // 7 that is 12 down to 6.
        for (int i = m_settings.m_cardSkin.Length - 1; i >= Mathf.Clamp(m_initialCutBucketIndex - 1, 0, m_settings.m_cardSkin.Length - 1); i--) {
            m_deckAnim_01.Skeleton.Skin.AddAttachments(m_deckAnim_01.Skeleton.Data.FindSkin(m_settings.m_cardSkin[i]));
        }

        m_deckAnim_01.Skeleton.SetSlotsToSetupPose();

        m_deck01AnimState.Apply(m_deckAnim_01.Skeleton);

        yield return new WaitForSpineAnimationComplete(charcterEntry);

        yield return m_settings.techPhaseController.CompletedPhase("cut");

        opponentEntry = m_opponentAnimState.SetAnimation(0, m_settings.m_opponentIdle, true);
        charcterEntry = m_playerAnimState.SetAnimation(0, m_settings.m_playerCutCompleteAnim, false);

        deck02Entry = m_deck02AnimState.SetAnimation(0, m_settings.m_deckOverhandCompleteAnim, false);

        yield return new WaitForSpineEvent(m_deck02AnimState, m_settings.m_moveCardsOnTopEvent);

        // The three entries are paused so no frame advances while the sorting orders and skins are
        // swapped.
        opponentEntry.TimeScale = 0.0f;
        charcterEntry.TimeScale = 0.0f;
        deck02Entry.TimeScale = 0.0f;

        int bottomDeckLayer = m_deckAnim_01.gameObject.GetComponent<MeshRenderer>().sortingOrder;
        int topDeckLayer = m_deckAnim_02.gameObject.GetComponent<MeshRenderer>().sortingOrder;

        // The sorting orders are swapped so deck 01 draws above deck 02 while its cards move on
        // top; they are restored after the animation.
        m_deckAnim_01.gameObject.GetComponent<MeshRenderer>().sortingOrder = topDeckLayer;
        m_deckAnim_02.gameObject.GetComponent<MeshRenderer>().sortingOrder = bottomDeckLayer;

        // Combine first, in order to remove all attachments
        var topSKel = m_deckAnim_02.Skeleton;
        if (topSKel.Skin.Attachments.Count > 0) {
            var attachments = topSKel.Skin.Attachments;
            foreach (var attach in attachments.ToList()) {
                topSKel.Skin.RemoveAttachment(attach.Key.SlotIndex, attach.Value.Name);
            }
            attachments.Clear();
        }

        // Set skin to be complete and apply in order to take all attachments of new from first skeleton and take attachments that first one doesn't have
        List<Skin> attachmentsToAdd = new List<Skin>();
        // Adds buckets 0 to m_initialCutBucketIndex inclusive; bucket 7 gives 8 skins.
        for (int i = 0; i <= m_initialCutBucketIndex; i++) {
            Skin skinToAdd = m_deckAnim_02.Skeleton.Data.FindSkin(m_settings.m_cardSkin[i]);
            attachmentsToAdd.Add(skinToAdd);
        }
        for (int i = 0; i < attachmentsToAdd.Count; i++) {
            m_deckAnim_02.Skeleton.Skin.AddSkin(attachmentsToAdd[i]);
        }




        topSKel.SetSlotsToSetupPose();
        opponentEntry.TimeScale = 1.0f;
        charcterEntry.TimeScale = 1.0f;
        deck02Entry.TimeScale = 1.0f;

        yield return new WaitForSpineEvent(m_deck02AnimState, m_settings.m_combineCardsEvent);

        // At the combine event all cards go to deck 02, and the deck data is rearranged around
        // m_cardCutIndex.
        CutCombine();

        m_cards.value.FinalBackDeckArragenement(m_cardCutIndex);




        yield return new WaitForSpineAnimationComplete(deck02Entry);


        m_deckAnim_01.gameObject.GetComponent<MeshRenderer>().sortingOrder = bottomDeckLayer;
        m_deckAnim_02.gameObject.GetComponent<MeshRenderer>().sortingOrder = topDeckLayer;

        // Injog and Outjog flags are cleared to None; pass records whether any card still has the
        // Tracked state.
        bool pass = false;
        for (int i = 0; i < m_cards.value.Count; i++) {
            if (m_cards.value[i, false].cardState == CardState.Injog ||
                m_cards.value[i, false].cardState == CardState.Outjog) {
                m_cards.value[i, false].SetState(CardState.None);
            }
            if (m_cards.value[i, false].cardState == CardState.Tracked) {
                pass = true;
            }
        }

        yield return null;

        yield return m_settings.techPhaseController.CompletedPhase("combine");

        m_input.Deactivate();
        // When no Tracked card remains, failedTechniqueVar is set to true, and the component then
        // disables itself.
        if (!pass && failedTechniqueVar != null) {
            if (!failedTechniqueVar.value) {

                failedTechniqueVar.value = true;
            }
        }

        enabled = false;
    }
    /// <summary>
    /// The top part, deck 01, gets buckets 0 to L-1-bucket and deck 02 the rest plus the base skin.
    /// With 13 skins and bucket 7, the top gets 0 to 5, with 5 bent if any injog happened, and the
    /// bottom gets 6 to 12.
    /// </summary>
    void CutSetup() {
        Skeleton topSkeleton = m_deckAnim_01.Skeleton;
        Skeleton bottomSkeleton = m_deckAnim_02.Skeleton;

        topSkeleton.SetSkin(new Skin("topDeckSkin"));
        bottomSkeleton.SetSkin(new Skin("bottomDeckSkin"));


        for (int i = 0; i < m_settings.m_cardSkin.Length; i++) {
            if (i <= m_settings.m_cardSkin.Length - 1 - m_initialCutBucketIndex) {
                if (m_injogPos.Count > 0 && i == m_settings.m_cardSkin.Length - 1 - m_initialCutBucketIndex) {
                    topSkeleton.Skin.AddAttachments(topSkeleton.Data.FindSkin(m_settings.m_cardBentSkin[i]));
                } else {
                    topSkeleton.Skin.AddAttachments(topSkeleton.Data.FindSkin(m_settings.m_cardSkin[i]));
                }
            } else {
                bottomSkeleton.Skin.AddAttachments(bottomSkeleton.Data.FindSkin(m_settings.m_cardSkin[i]));
            }
        }
        bottomSkeleton.Skin.AddAttachments(bottomSkeleton.Data.FindSkin(m_settings.m_cardSkin52));

        topSkeleton.SetSlotsToSetupPose();
        bottomSkeleton.SetSlotsToSetupPose();

        m_deck01AnimState.Apply(topSkeleton);
        m_deck02AnimState.Apply(bottomSkeleton);
        // Fixed orders 2 and 1 draw deck 01 above deck 02.
        m_deckAnim_01.gameObject.GetComponent<MeshRenderer>().sortingOrder = 2;
        m_deckAnim_02.gameObject.GetComponent<MeshRenderer>().sortingOrder = 1;
    }

    /// <summary>
    /// Empties both skins, then draws the whole stack of buckets on deck 02, so deck 01 shows no
    /// cards.
    /// </summary>
    void CutCombine() {
        Skeleton topSkeleton = m_deckAnim_01.Skeleton;
        Skeleton bottomSkeleton = m_deckAnim_02.Skeleton;

        if (topSkeleton.Skin.Attachments.Count > 0) {
            var attachments = topSkeleton.Skin.Attachments;
            foreach (var attach in attachments.ToList()) {
                topSkeleton.Skin.RemoveAttachment(attach.Key.SlotIndex, attach.Value.Name);
            }
            attachments.Clear();
        }

        if (bottomSkeleton.Skin.Attachments.Count > 0) {
            var attachments = bottomSkeleton.Skin.Attachments;
            foreach (var attach in attachments.ToList()) {
                bottomSkeleton.Skin.RemoveAttachment(attach.Key.SlotIndex, attach.Value.Name);
            }
            attachments.Clear();
        }

        for (int i = 0; i < m_settings.m_cardSkin.Length; i++) {
            bottomSkeleton.Skin.AddAttachments(bottomSkeleton.Data.FindSkin(m_settings.m_cardSkin[i]));
        }

        topSkeleton.SetSlotsToSetupPose();
        bottomSkeleton.SetSlotsToSetupPose();

        m_deck01AnimState.Apply(topSkeleton);
        m_deck02AnimState.Apply(bottomSkeleton);
    }
}
