/*
 * Plays slip spring, spring injog, peeking bubble, special limbo hand, sticky hand and gatherer
 * acts through their directions on a virtual gamepad. Each test calls Play with a setup lambda
 * that selects the gamepad scheme, fills the act's settings with animation names that match the
 * skeletons built for it, and gives the direction its card variables and constraints. The test
 * then starts the direction, steps frames, presses and releases pad buttons, and checks card
 * states, deck order, that the act is disabled, that the handler completed once and that no errors
 * were logged. Each pad is removed in a finally block, so a failing assertion still leaves no
 * extra device for the next test in the collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DirectorSystem;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static TechniqueKit;

/// <summary>
/// The slip spring, spring injog, peeking bubble, special limbo hand, and the played (not previewed) sticky hand and
/// gatherer: each direction runs its act on the active mini scene, the player's input plays it through over frames,
/// and the act's finished event stops the direction.
/// </summary>
[Collection("Engine")]
public class TechniquesGTests
{
    /// <summary>
    /// The sticky hand skeleton gets these two arrays together as cardSlots and cardKeys, so they
    /// are read in step. Entry i of one goes with entry i of the other, and both must keep the same
    /// length and order (seven each).
    /// </summary>
    static readonly string[] HandSlots = { "Common/cardblank0", "Common/cardblank1", "Common/cardblank2", "Common/cardblank3", "Common/cardblank4", "Common/cardblank5", "TopCard" };
    static readonly string[] HandKeys = { "Card 0", "Card 1", "Card 2", "Card 3", "Card 4", "Card 5", "TopCard" };

    /// <summary>The deck's row of mini cards: its prefab is an image with its fading border.</summary>
    static UICardDeckDisplay DeckDisplay(Component parent)
    {
        var go = new GameObject("Deck Display", typeof(RectTransform));
        // The object stays inactive while the component is added and its fields are set. Unity
        // holds back Awake and OnEnable on an inactive object until the activation below, so the
        // display never starts up without its prefab and parent.
        go.SetActive(false);
        go.transform.SetParent(parent.transform);
        var display = go.AddComponent<UICardDeckDisplay>();
        Fill(display);
        var card = new GameObject("Mini Card", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(CardUIFade));
        // The mini card prefab carries a CardUIFade, and this gives that fade a border object of
        // its own.
        Set(card.GetComponent<CardUIFade>(), "m_borderImage", new GameObject("Border"));
        Set(display, "m_deckPrefab", card);
        Set(display, "m_displayParent", go.transform);
        go.SetActive(true);
        return display;
    }

    [Fact]
    public void SlipSpringMarksTheFirstCardOnTheGamepadSlipsItToTheTopAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck();
            // The first card is read with the false flag. After the slip, the test expects this
            // same object at index 0 with the true flag.
            var first = deck[0, false];
            var stage = Play<SlipSpringAct>("SlipSpring", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<SlipSpringSettings>(s.Act, "m_settings");
                settings.m_rightEmptySkin = settings.m_rightNoSelectionSkin = settings.m_rightStartSelectionSkin = settings.m_rightEndSelectionSkin = "cards";
                settings.m_leftHandSkin = "cards";
                // Each animation setting takes its own field name as its value. The same names go
                // to the two Skeleton calls below (six for the left hand, two for the right), so
                // every animation the settings name is one the hand was built with.
                foreach (var name in new[] { "m_rightEntryAnimation", "m_rightExitAnimation", "m_leftEntryAnimation", "m_leftExitAnimation", "m_leftStartSpringAnimation", "m_leftEndSpringAnimation", "m_leftSpringAnimation", "m_leftSwitchAnimation" })
                    typeof(SlipSpringSettings).GetField(name).SetValue(settings, name);
                settings.m_dpadSpeedModifier = 1f;
                // Linear(0, 0.05, 1, 0.05) is flat: it evaluates to 0.05 at every point from 0 to
                // 1, so both swipe speeds stay constant whatever the input.
                settings.m_swipeCurveSpeedController = settings.m_swipeSelectionCurveSpeed = AnimationCurve.Linear(0f, 0.05f, 1f, 0.05f);
                settings.m_minSwipeSpeed = 0.1f;
                settings.m_maxSwipeSpeed = 0.01f;
                Set(s.Act, "m_leftHand", Skeleton(s.Act, "left hand", new[] { "m_leftEntryAnimation", "m_leftExitAnimation", "m_leftStartSpringAnimation", "m_leftEndSpringAnimation", "m_leftSpringAnimation", "m_leftSwitchAnimation" }, cardSlots: new[] { "BottomCard" }, cardKeys: new[] { "cardblank" }));
                Set(s.Act, "m_rightHand", Skeleton(s.Act, "right hand", new[] { "m_rightEntryAnimation", "m_rightExitAnimation" }, cardSlots: new[] { "Cards 49-52" }, cardKeys: new[] { "cardblank" }));
                Set(s.Act, "m_cardMarkInteraction", Child<Interaction>(s.Act, "mark"));
                Set(s.Act, "m_uiDeckDisplay", DeckDisplay(s.Act));
                // The hand stack UI has its own tests: here it stays disabled, so it ignores the act's refreshes.
                var ui = Child<HandStackUIController>(s.Act, "hand stack UI");
                ui.enabled = false;
                Set(s.Act, "handStackUI", ui);
                Get<CardsVar>(s.Direction, "cards").value = deck;
                // The constraint is built from the first card's value and suit, so the card the
                // act asks for is the one the test tracks.
                Set(s.Direction, "stackConstraints", new StackConstraintsRef { _mode = RefMode.Constant, _constant = new IndexedStackWithCustomDepthConstraint(0, new CardConstraint(first.value, first.suit), 1) });
            });

            // Input waits 60 frames after the start. Each press is held for 2 frames before
            // release, so the press and the release land on different frames.
            stage.Direction.Start();
            stage.Frames(60);
            pad.Press(GamepadButton.South);
            stage.Frames(2);
            pad.Release(GamepadButton.South);
            stage.Frames(5);
            // South alone marks the card (TrackedAndInjog), and the completed count is still 0, so
            // marking does not end the act.
            Assert.Equal(CardState.TrackedAndInjog, first.cardState);
            Assert.Equal(0, stage.Handler.Completed);

            // DpadLeft performs the slip. The 120 frames after the release give it time to finish
            // before the asserts.
            pad.Press(GamepadButton.DpadLeft);
            stage.Frames(2);
            pad.Release(GamepadButton.DpadLeft);
            stage.Frames(120);
            // The slipped card must now be at index 0 under the true flag and back to plain
            // Tracked. The technique must not be flagged as failed, and the direction must have
            // completed exactly once.
            Assert.Same(first, deck[0, true]);
            Assert.Equal(CardState.Tracked, first.cardState);
            Assert.False(Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void SpringInjogInjogsACardOnTheGamepadShufflesTheDeckAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck();
            // first and top are read from the two ends of the same fresh deck. The constraint
            // below is built from top, not from first.
            var first = deck[0, false];
            var top = deck[0, true];
            var stage = Play<SpringInjogAct>("SpringInjog", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<SpringInjogSettings>(s.Act, "m_settings");
                // The settings are filled by reflection over the type. A string field whose name
                // ends in "Skin" gets "cards", and any other string field gets its own name. The
                // next line gives every string[] field 13 copies of "cards".
                var names = typeof(SpringInjogSettings).GetFields().Where(f => f.FieldType == typeof(string)).ToList();
                foreach (var f in names) f.SetValue(settings, f.Name.EndsWith("Skin") ? "cards" : f.Name);
                foreach (var f in typeof(SpringInjogSettings).GetFields().Where(f => f.FieldType == typeof(string[]))) f.SetValue(settings, Enumerable.Repeat("cards", 13).ToArray());
                // The animation names are the string settings whose names contain "Anim". This
                // same array goes to every skeleton built below, so each hand has each animation.
                var animations = names.Where(f => f.Name.Contains("Anim")).Select(f => f.Name).ToArray();
                settings.m_dpadSpeedModifier = 1f;
                settings.m_swipeCurveSpeedController = settings.m_swipeSelectionCurveSpeed = AnimationCurve.Linear(0f, 0.05f, 1f, 0.05f);
                // For i = 0 this yields "Cards 1-4" and "Cards 1-4 Injogged". For i = 12 it yields
                // "Cards 49-52" and "Cards 49-52 Injogged". That gives 26 slot names, and the next
                // call pairs each one with the key "cardblank".
                var rightSlots = Enumerable.Range(0, 13).Select(i => $"Cards {4 * i + 1}-{4 * i + 4}").SelectMany(n => new[] { n, n + " Injogged" }).ToArray();
                Set(s.Act, "m_leftHand", Skeleton(s.Act, "left hand", animations, cardSlots: new[] { "BottomCard" }, cardKeys: new[] { "cardblank" }));
                Set(s.Act, "m_rightHand", Skeleton(s.Act, "right hand", animations, cardSlots: rightSlots, cardKeys: rightSlots.Select(n => "cardblank").ToArray()));
                foreach (var name in new[] { "m_skeletonA", "m_skeletonB" })
                {
                    var skeleton = Skeleton(s.Act, name, animations);
                    // The event name follows the same field-name-as-value pattern as the string
                    // settings above. It is added at 0.25 s to both shuffle drop animations of
                    // each of the two skeletons.
                    var transfer = new EventData("m_transferDownEvent");
                    foreach (var drop in new[] { "m_shuffleDropAnim", "m_shuffleDropLastAnim" })
                        skeleton.skeletonDataAsset.GetSkeletonData(true).FindAnimation(drop).Timelines.Add(new EventTimeline(new Spine.Event(0.25f, transfer)));
                    Set(s.Act, name, skeleton);
                }
                Set(s.Act, "m_cardMarkInteraction", Child<Interaction>(s.Act, "mark"));
                Set(s.Act, "m_uiDeckDisplay", DeckDisplay(s.Act));
                var ui = Child<HandStackUIController>(s.Act, "hand stack UI");
                ui.enabled = false;
                Set(s.Act, "m_handStackUI", ui);
                // Both part objects are plain GameObjects parented under the scene. The act only
                // needs references to them here.
                foreach (var name in new[] { "m_firstPartGameObject", "m_secondPartGameObject" })
                {
                    var go = new GameObject(name);
                    go.transform.SetParent(s.Scene.transform);
                    Set(s.Act, name, go);
                }
                Get<CardsVar>(s.Direction, "cards").value = deck;
                Set(s.Direction, "constraints", new StackConstraintsRef { _mode = RefMode.Constant, _constant = new IndexedStackWithCustomDepthConstraint(0, new CardConstraint(top.value, top.suit), 1) });
            });

            stage.Direction.Start();
            stage.Frames(60);
            // Nothing has completed after 60 idle frames, so the act waits for the press before
            // running.
            Assert.Equal(0, stage.Handler.Completed);
            pad.Press(GamepadButton.South);
            stage.Frames(2);
            pad.Release(GamepadButton.South);
            // A single South tap has to carry the whole injog and shuffle, so the test gives it
            // 300 frames before checking.
            stage.Frames(300);
            Assert.Equal(CardState.Tracked, first.cardState);
            // The deck's cardIndex is expected to be 52 once the shuffle is done.
            Assert.Equal(52, deck.cardIndex);
            Assert.False(Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void PeekingPalmPeeksAtTheTopAndBottomCardsOnTheGamepadThenStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck();
            var stage = Play<PeekingBubbleAct>("PeekingPalm", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<PeekingBubbleSettings>(s.Act, "m_settings");
                // These eight names are each written into the settings field of the same name and
                // passed to the hands skeleton, so every peek and palm animation the act plays
                // exists on it.
                var animations = new[] { "m_peekingBubbleAnim", "m_peekingBottomAnim", "m_palmTopAnim", "m_palmTopClumsyAnim", "m_palmBottomAnim", "m_palmBottomClumsyAnim", "m_peekTopStop", "m_peekBottomStop" };
                foreach (var name in animations) typeof(PeekingBubbleSettings).GetField(name).SetValue(settings, name);
                settings.m_handSkin = "cards";
                settings.m_controllerTriggerThreshold = 0.5f;
                settings.m_stealTextDelay = 0.1f;
                // Both mini card arrays point at one empty array, so no mini card sprites are
                // available.
                settings.m_miniCards.cards = settings.m_miniCards.cardsBordered = new SpriteCard[0];
                Set(s.Act, "m_handsSkeleton", Skeleton(s.Act, "hands", animations, cardSlots: new[] { "Common/cardblank" }, cardKeys: new[] { "cardblank" }));
                Set(s.Act, "m_overrideOpponentSkin", "default");
                Set(s.Act, "m_interaction", Child<Interaction>(s.Act, "peek"));
                Parts(s.Act);
                Get<CardsVar>(s.Direction, "deck").value = deck;
            });
            // The outcome is read from the "completed" StringVar on the settings'
            // techPhaseController. After the final press it must hold "peek-success".
            var completed = Get<StringVar>(Get<PeekingBubbleSettings>(stage.Act, "m_settings").techPhaseController, "completed");
            // Hold keeps a button down for 30 frames and then waits 30 more before the next step.
            // The final South press below is only a 2-frame tap.
            void Hold(GamepadButton button)
            {
                pad.Press(button);
                stage.Frames(30);
                pad.Release(button);
                stage.Frames(30);
            }

            stage.Direction.Start();
            stage.Frames(10);
            Hold(GamepadButton.DpadUp);
            // Peeking up tracks only the card at index 0 under the true flag. The card at index 0
            // under the false flag stays None until the DpadDown hold.
            Assert.Equal(CardState.Tracked, deck[0, true].cardState);
            Assert.Equal(CardState.None, deck[0, false].cardState);
            Hold(GamepadButton.DpadDown);
            Assert.Equal(CardState.Tracked, deck[0, false].cardState);
            // Both peeks are done and the direction has still not completed; only the South press
            // that follows ends it.
            Assert.Equal(0, stage.Handler.Completed);

            pad.Press(GamepadButton.South);
            stage.Frames(2);
            pad.Release(GamepadButton.South);
            stage.Frames(60);
            Assert.Equal("peek-success", completed.value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void SpecialLimboHandFollowsTheStickWhileDialogueRunsThenAscendsAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var stage = Play<SpecialLimboHandAct>("SpecialLimboHand", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var hands = new[] { "m_handPickupAnim", "m_handHoldAnim", "m_handLeftStopAnim", "m_handRightStopAnim", "m_handUpStopAnim", "m_handDownStopAnim" };
                var player = new[] { "m_playerPickupAnim", "m_playerHoldAnim", "m_playerLeftMoveAnim", "m_playerLeftStopAnim", "m_playerRightMoveAnim", "m_playerRightStopAnim", "m_playerUpMoveAnim", "m_playerUpStopAnim", "m_playerDownMoveAnim", "m_playerDownStopAnim" };
                // Every hand and player animation field takes its own name as its value. The two
                // Skeleton calls below get the same two lists, so each name the act plays exists
                // on its skeleton.
                foreach (var name in hands.Concat(player)) Set(s.Act, name, name);
                Set(s.Act, "m_handSkeleton", Skeleton(s.Act, "hand", hands));
                Set(s.Act, "m_playerSkeleton", Skeleton(s.Act, "player", player));
                Set(s.Act, "m_moveAnimSpeedRange", new FloatRange { min = 0.01f, max = 20f });
                Set(s.Act, "m_ascensionHeight", 3f);
                Set(s.Act, "m_ascensionDuration", 0.5f);
                // The soft boundaries and the right and upper limits are all 5, and the left and
                // lower limits below are -5. This gives the hand a ±5 box to move in.
                foreach (var name in new[] { "m_horizontalSoftBoundary", "m_downwardSoftBoundary", "m_upwardSoftBoundary", "m_rightXAxisBoundary", "m_upperYAxisBoundary" }) Set(s.Act, name, 5f);
                foreach (var name in new[] { "m_leftXAxisBoundary", "m_lowerYAxisBoundary" }) Set(s.Act, name, -5f);
                Set(s.Act, "m_pointerToHandCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
                Set(s.Act, "m_upwardPointerToHandCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
                Set(s.Act, "m_joystickSensitivity", 0.1f);
                Set(s.Act, "m_handSmoothingRate", 10f);
                // Dialogue is running while the player steers.
                var dialogue = new GameObject("Dialogue");
                // The dialogue object is kept inactive, so adding DialogueController runs none of
                // its Awake or OnEnable before m_Running is forced true.
                dialogue.SetActive(false);
                DialogueController.instance = dialogue.AddComponent<DialogueController>();
                Set(DialogueController.instance, "m_Running", true);
            });
            var transform = Get<SkeletonAnimation>(stage.Act, "m_playerSkeleton").transform;

            stage.Direction.Start();
            stage.Frames(40);
            // The stick is held fully right for 30 frames. The player skeleton must then be past x
            // = 1 and playing m_playerRightMoveAnim on track 0.
            pad.leftStick.Set(new Vector2(1f, 0f));
            stage.Frames(30);
            Assert.True(transform.position.x > 1f, transform.position.ToString());
            Assert.Equal("m_playerRightMoveAnim", Get<SkeletonAnimation>(stage.Act, "m_playerSkeleton").AnimationState.GetCurrent(0).Animation.Name);
            pad.leftStick.Set(Vector2.zero);
            stage.Frames(30);
            // With the stick centred and the dialogue still running, there is no ascent and no
            // completion yet.
            Assert.False(Get<BoolVar>(stage.Act, "m_hasAscended").value);
            Assert.Equal(0, stage.Handler.Completed);

            // Raising the dialogue-complete event lets the ascent start. After 60 frames the
            // player's y must be 3 to 3 decimal places, which is m_ascensionHeight.
            Get<GameEvent>(stage.Act, "m_dialogueCompleteEvent").Raise();
            stage.Frames(60);
            Assert.Equal(3f, transform.position.y, 3);
            Assert.True(Get<BoolVar>(stage.Act, "m_hasAscended").value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void StickyHandPlayedPicksTheTopCardOnTheGamepadStealsItOnTheBeatAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var hand = new Cards();
            // The hand is built in the order Ace, Five, King, so hand[2] read below as top is the
            // King of Spades.
            foreach (var value in new[] { CardValue.Ace, CardValue.Five, CardValue.King }) hand.Add(new Card(value, Suit.Spades));
            var stolen = new Cards();
            var stage = Play<StickyHandAct>("StickyHand", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<StickyHandSettings>(s.Act, "m_settings");
                settings.m_stickyHandSkin = "cards";
                settings.m_staticAnim = new[] { "static 1", "static 2", "static 3" };
                settings.m_closeDeckAnim = new[] { "close 2", "close 3" };
                settings.m_perfectStealAnim = new[] { "steal 2", "steal 3" };
                settings.m_mistakeStealAnim = new[] { "mistake 2", "mistake 3" };
                settings.m_discardAllAnim = new[] { "discard 2", "discard 3" };
                settings.m_sliderCompletionTime = 1f;
                settings.m_minimumRange = settings.m_maximumRange = 0.5f;
                settings.m_minCorrectRange = settings.m_maxCorrectRange = 0.1f;
                // The five animation arrays are joined into one list for the hand skeleton, so
                // every name the settings hold exists on it.
                var animations = settings.m_staticAnim.Concat(settings.m_closeDeckAnim).Concat(settings.m_perfectStealAnim).Concat(settings.m_mistakeStealAnim).Concat(settings.m_discardAllAnim).ToArray();
                Set(s.Act, "m_handSkeleton", Skeleton(s.Act, "hand", animations, cardSlots: HandSlots, cardKeys: HandKeys));
                var cardUi = Child<SingleCardUIController>(s.Act, "Single Card UI");
                var card = new GameObject("Card UI");
                // The card object is inactive while CardUI and its renderers are attached, then
                // activated once cardRenderer, feedbackRenderer and focusGO are set.
                card.SetActive(false);
                card.transform.SetParent(cardUi.transform);
                var panel = card.AddComponent<CardUI>();
                Set(panel, "cardRenderer", card.AddComponent<UnityEngine.UI.Image>());
                Set(panel, "feedbackRenderer", new GameObject("Feedback").AddComponent<UnityEngine.UI.Image>());
                Set(panel, "focusGO", new GameObject("Focus"));
                card.SetActive(true);
                Set(cardUi, "cardUI", panel);
                Set(s.Act, "m_singleCardUI", cardUi);
                var slider = Child<UnityEngine.UI.Slider>(s.Act, "Slider");
                slider.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(400f, 20f);
                Set(s.Act, "m_sliderObject", slider);
                Set(s.Act, "m_countdownController", Child<CountdownController>(s.Act, "Countdown"));
                Set(s.Act, "m_countdownSfx", null);
                // Seven selection arrows, named arrow 0 to arrow 6, are created as child
                // interactions.
                Set(s.Act, "m_selectionArrow", Enumerable.Range(0, 7).Select(i => Child<Interaction>(s.Act, "arrow " + i)).ToArray());
                Parts(s.Act);
                Get<CardsVar>(s.Direction, "hand").value = hand;
                Get<CardsVar>(s.Direction, "stolenCards").value = stolen;
                Set(s.Direction, "keepConstraint", new CardConstraintRef { _mode = RefMode.Constant, _constant = new CardConstraint(CardValue.All, Suit.Spades) });
            });
            var settings = Get<StickyHandSettings>(stage.Act, "m_settings");

            stage.Direction.Start();
            var top = hand[2];
            stage.Frames(10);
            // West from the first card wraps to the top card.
            pad.Press(GamepadButton.DpadLeft);
            stage.Frames(2);
            pad.Release(GamepadButton.DpadLeft);
            stage.Frames(2);
            pad.Press(GamepadButton.South);
            stage.Frames(2);
            pad.Release(GamepadButton.South);
            // Frames are stepped one at a time, up to 300, until the timing window opens. The
            // second South press must land inside that window, and the assert right after fails if
            // the window never opened.
            for (int i = 0; i < 300 && !settings.m_insideTimingWindow.value; i++) stage.Frames(1);
            Assert.True(settings.m_insideTimingWindow.value);
            Assert.Equal(0, stage.Handler.Completed);
            pad.Press(GamepadButton.South);
            stage.Frames(2);
            pad.Release(GamepadButton.South);
            stage.Frames(60);

            // The King is the only stolen card and the hand drops from three cards to two. No
            // rhythm mistake and no failed technique are recorded.
            Assert.Same(top, Assert.Single(stolen));
            Assert.Equal(CardState.Tracked, top.cardState);
            Assert.Equal(2, hand.Count);
            Assert.False(settings.rhythmMistake.value);
            Assert.False(Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            // The act activates the chosen arrow again on the validating press, which the interaction logs; nothing else may.
            Assert.True(stage.Errors.All(e => e.StartsWith("Activating already active interaction!")), string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void GathererPlayedPicksUpTheBottomCentreClumpOnTheGamepadGathersTheRestAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck();
            var table = new Cards();
            // Fourteen cards go from the fresh deck to the table before the act starts. Deck and
            // table are then given to the direction separately.
            deck.DealTo(table, 14);
            var stage = Play<GathererAltAct>("Gatherer", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                GathererTable(s.Act);
                // The hand stack UI has its own tests: here it stays disabled, so it ignores the act's refreshes.
                var ui = Child<HandStackUIController>(s.Act, "hand stack UI");
                ui.enabled = false;
                Set(s.Act, "m_handStackUI", ui);
                Parts(s.Act);
                Get<CardsVar>(s.Direction, "deck").value = deck;
                Get<CardsVar>(s.Direction, "tableCards").value = table;
                Set(s.Direction, "targetPosition", Int(2));
                Set(s.Direction, "countToStack", Int(1));
                Set(s.Direction, "dealStride", Int(4));
                Set(s.Direction, "stackConstraints", new StackConstraintsRef { _mode = RefMode.Constant, _constant = new IndexedStackWithCustomDepthConstraint(0, CardConstraint.none, 1) });
            });
            // The act's bottom centre list is read as a plain IList. Each entry's card is then
            // read by reflection from its "card" field.
            var bottomCentre = Get<System.Collections.IList>(stage.Act, "m_bottomCentreCardID");

            stage.Direction.Start();
            stage.Frames(100, 0.1f);
            Assert.Equal(0, stage.Handler.Completed);
            // The picked cards are copied into a list before any input, because the same list is
            // read again after the gather.
            var picked = bottomCentre.Cast<object>().Select(t => (Card)t.GetType().GetField("card").GetValue(t)).ToList();
            Assert.NotEmpty(picked);
            pad.Press(GamepadButton.South);
            stage.Frames(2, 0.1f);
            pad.Release(GamepadButton.South);
            pad.Press(GamepadButton.DpadLeft);
            stage.Frames(2, 0.1f);
            pad.Release(GamepadButton.DpadLeft);
            // After the South tap and the DpadLeft tap, 600 frames pass, each with the same 0.1f
            // argument as the earlier frames.
            stage.Frames(600, 0.1f);

            // The clump the right hand picked up lies on top of the gathered deck.
            Assert.Equal(picked.AsEnumerable().Reverse(), Enumerable.Range(0, picked.Count).Select(i => deck[i, true]));
            // All 52 cards are back in the deck once the table is gathered.
            Assert.Equal(52, deck.Count);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }
}
