/*
 * Plays the marking daub, marking hidden, mark hidden paint, palming hidden, shiner and mirror
 * acts through a virtual gamepad or the mouse, then checks what each act left behind. Each test
 * hands Play a setup callback that fills the act's and direction's fields by name, starts the
 * direction, advances frames around input, and asserts the card state, that the act is disabled,
 * that the handler's completion count went from 0 to 1, and that no errors were logged. A gamepad
 * added by a test is removed in its finally block, so later tests in the "Engine" collection do
 * not see it.
 */
using System;
using System.Collections;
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
/// The marking, mirror, palming and shiner techniques: each direction runs its act on the active mini scene, the act
/// plays through over frames with the player's input, and the act's finished event stops the direction.
/// </summary>
[Collection("Engine")]
public class TechniquesFTests
{
    /// <summary>A plain child object of the mini scene.</summary>
    static GameObject Part(Component parent, string name) => Part(parent.transform, name);
    /// <summary>
    /// Only creates and parents the object, with no components, so each caller adds the Image,
    /// collider or RectTransform it needs; the Component overload above forwards here.
    /// </summary>
    static GameObject Part(Transform parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }

    /// <summary>An interaction of the scene (a selection arrow, a drag area), its serialized fields filled.</summary>
    static Interaction Beat(Component parent, string name)
    {
        var go = new GameObject(name);
        // The object stays inactive while the Interaction is added and filled, so Unity runs the
        // component's Awake and OnEnable only at SetActive(true), after its fields are set.
        go.SetActive(false);
        go.transform.SetParent(parent.transform);
        var interaction = go.AddComponent<Interaction>();
        Fill(interaction);
        go.SetActive(true);
        return interaction;
    }

    /// <summary>
    /// The button is held for two frames and released for two, so the act sees the press and the
    /// release on separate updates before the next tap begins.
    /// </summary>
    static void Tap(Stage<MarkingDaubAct> stage, Gamepad pad, GamepadButton button)
    {
        pad.Press(button);
        stage.Frames(2);
        pad.Release(button);
        stage.Frames(2);
    }

    /// <summary>
    /// HandSlots and HandKeys are paired by index and passed together as cardSlots and cardKeys:
    /// slot "Common/cardblank0" goes with key "Card 0", and so on up to "TopCard" with "TopCard",
    /// seven pairs in all.
    /// </summary>
    static readonly string[] HandSlots = { "Common/cardblank0", "Common/cardblank1", "Common/cardblank2", "Common/cardblank3", "Common/cardblank4", "Common/cardblank5", "TopCard" };
    static readonly string[] HandKeys = { "Card 0", "Card 1", "Card 2", "Card 3", "Card 4", "Card 5", "TopCard" };

    /// <summary>The marking daub's table on the gamepad: the hand (each animation named, the first ones as the test
    /// reads them), the ink prompts, the drag area, an arrow a card and the corner UI; a hand of the two of clubs under
    /// <paramref name="top"/> is dealt.</summary>
    static void DaubingHand(Stage<MarkingDaubAct> s, Card top)
    {
        // Sets the gamepad scheme before the act starts, so the taps on the virtual pad are the
        // input this setup prepares for.
        ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
        var settings = Get<MarkingDaubSettings>(s.Act, "m_settings");
        // The chained assignment puts the one skin name "cards" in all three skin fields.
        settings.m_initSkin = settings.m_redSkin = settings.m_blackSkin = "cards";
        settings.m_staticAnim = new[] { "static 1", "static 2" };
        settings.m_selectAnim = new[] { "select 1", "select 2" };
        settings.m_redSelectAnim = new[] { "red 1", "red 2" };
        settings.m_blackSelectAnim = new[] { "black 1", "black 2" };
        settings.m_playTRAnim = new[] { "top right 1", "top right 2" };
        // The second entry, "to top 2", is the animation the first test expects on the hand after
        // it moves to the top corner.
        settings.m_moveBr_TrAnim = new[] { "to top 1", "to top 2" };
        var handSkeleton = Skeleton(s.Act, "hand", new string[0], cardSlots: HandSlots, cardKeys: HandKeys);
        Dress(settings, 2, handSkeleton);
        Set(s.Act, "m_handSkeleton", handSkeleton);
        // Red ink is bound to the East button and black to West, so the East tap in the tests
        // picks red, as the Red daub marks asserted later confirm.
        Set(s.Act, "m_interactionRed", Prompt(s.Act, InputUIManager.Buttons.East));
        Set(s.Act, "m_interactionBlack", Prompt(s.Act, InputUIManager.Buttons.West));
        Set(s.Act, "m_interactionMain", Beat(s.Act, "main"));
        Set(s.Act, "m_selectionArrow", new[] { Beat(s.Act, "arrow 0"), Beat(s.Act, "arrow 1") });
        var ui = new GameObject("ui");
        // Same inactive-then-activate pattern as Beat: the image and holder are set before
        // MarkingDaubUI is enabled.
        ui.SetActive(false);
        ui.transform.SetParent(s.Scene.transform);
        var uiController = ui.AddComponent<MarkingDaubUI>();
        Fill(uiController);
        Set(uiController, "m_fillCircle", ui.AddComponent<UnityEngine.UI.Image>());
        // The holder is a new root object and is not parented under the ui object.
        Set(uiController, "m_uiHolder", new GameObject("holder").AddComponent<RectTransform>());
        ui.SetActive(true);
        Set(s.Act, "m_uiController", uiController);
        // The hand holds the two of clubs first and the given card second, so the top card sits
        // last in the direction's "cards" variable.
        var hand = new Cards();
        hand.Add(new Card(CardValue.Two, Suit.Clubs));
        hand.Add(top);
        Get<CardsVar>(s.Direction, "cards").value = hand;
    }

    [Fact]
    public void MarkingDaubMarksTheChosenTopCardInTheChosenInkAndCornerJudgesThatCardThenStopsTheDirection()
    {
        // A virtual gamepad is added for this test and always removed in the finally block, even
        // when an assert fails.
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var top = new Card(CardValue.Ace, Suit.Hearts);
            var stage = Play<MarkingDaubAct>("MarkingDaub", s => DaubingHand(s, top), "finishedMinigame");
            var deck = Get<CardsVar>(stage.Direction, "deck");

            stage.Direction.Start();
            stage.Frames(2);
            // DpadRight then South makes the card choice; the asserts below expect the ace of
            // hearts, the second card of the hand, to be the one marked.
            Tap(stage, pad, GamepadButton.DpadRight);
            Tap(stage, pad, GamepadButton.South);
            stage.Frames(20);
            Tap(stage, pad, GamepadButton.East);
            stage.Frames(20);
            // After the East tap has picked red ink, the objective text is expected to read
            // "scroll" while the corner is chosen.
            Assert.Equal("scroll", Get<MarkingDaubSettings>(stage.Act, "m_settings").m_objectiveText.value);
            // DpadUp steers to the top corner, which the hand skeleton shows with "to top 2".
            Tap(stage, pad, GamepadButton.DpadUp);
            stage.Frames(20);
            Assert.Equal("to top 2", Get<SkeletonAnimation>(stage.Act, "m_handSkeleton").AnimationState.GetCurrent(0).Animation.Name);
            Tap(stage, pad, GamepadButton.South);
            // The completion count is still 0 right after the confirming tap; the direction
            // completes only during the 20 frames that follow.
            Assert.Equal(0, stage.Handler.Completed);
            stage.Frames(20);

            Assert.Equal(Daub.RedTopRight, top.DaubMark);
            // The marked card is expected as the last entry of the direction's "deck" variable
            // after the act ends.
            Assert.Equal(top, deck.value[deck.value.Count - 1]);
            // Red ink and the top-right corner on the ace of hearts leave the failed-technique
            // flag false on this path.
            Assert.False(Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void MarkingDaubStopsTheCardChoiceWhenThePlayerExits()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var stage = Play<MarkingDaubAct>("MarkingDaub", s => DaubingHand(s, new Card(CardValue.Ace, Suit.Hearts)), "finishedMinigame");
            var settings = Get<MarkingDaubSettings>(stage.Act, "m_settings");

            stage.Direction.Start();
            stage.Frames(2);
            // The exit event is raised before any card is chosen, so the taps that follow must not
            // mark a card, and the hand is expected to end on the exit animation.
            settings.m_exitEvent.Raise();
            Tap(stage, pad, GamepadButton.DpadRight);
            Tap(stage, pad, GamepadButton.South);
            stage.Frames(20);

            // Compares with whatever name m_exitAnim holds in the settings, not with a fixed
            // string.
            Assert.Equal(settings.m_exitAnim, Get<SkeletonAnimation>(stage.Act, "m_handSkeleton").AnimationState.GetCurrent(0).Animation.Name);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void MarkingDaubTutorialLetsThePlayerMarkTheCornerTheGuidedDemoEndsOn()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var top = new Card(CardValue.Jack, Suit.Hearts);
            var stage = Play<MarkingDaubAct>("MarkingDaub", s =>
            {
                DaubingHand(s, top);
                // Runs in tutorial mode from checkpoint 1, so the first input the act waits for is
                // the ink choice.
                Set(s.Direction, "tutorialMode", true);
                // Resumes at the ink choice, where red passes and the guided demo follows.
                Get<MarkingDaubSettings>(s.Act, "m_settings").m_tutorialCheckpointIndex.value = 1;
            }, "finishedMinigame");

            stage.Direction.Start();
            // Thirty frames let the tutorial reach the ink choice before East picks red.
            stage.Frames(30);
            Tap(stage, pad, GamepadButton.East);
            // The red ink, then the demo's four moves, ending on the left (Jack's) corner.
            stage.Frames(150);
            // DpadLeft steers to the left corner, which the assert below expects as
            // Daub.RedTopLeft on the jack of hearts.
            Tap(stage, pad, GamepadButton.DpadLeft);
            Tap(stage, pad, GamepadButton.South);
            stage.Frames(20);

            Assert.Equal(Daub.RedTopLeft, top.DaubMark);
            Assert.False(stage.Act.enabled);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    /// <summary>The single card UI: a card panel with a card image and a feedback image.</summary>
    static SingleCardUIController SingleCardUI(Component parent)
    {
        // Builds the card panel with the same inactive-until-filled pattern as Beat; the Feedback
        // and Focus objects are new root objects, not children of the card.
        var ui = Child<SingleCardUIController>(parent, "Single Card UI");
        var go = new GameObject("Card UI");
        go.SetActive(false);
        go.transform.SetParent(ui.transform);
        var card = go.AddComponent<CardUI>();
        Set(card, "cardRenderer", go.AddComponent<UnityEngine.UI.Image>());
        Set(card, "feedbackRenderer", new GameObject("Feedback").AddComponent<UnityEngine.UI.Image>());
        Set(card, "focusGO", new GameObject("Focus"));
        go.SetActive(true);
        Set(ui, "cardUI", card);
        return ui;
    }

    [Theory]
    [InlineData(CardValue.Ace, false)]
    [InlineData(CardValue.Two, true)]
    public void MarkingHiddenBendsTheChosenCardThenClosesTheDeckAndStopsTheDirection(CardValue chosenValue, bool mistake)
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            // Ten spades: index 0 holds the value under test and the other nine are nines, so the
            // chosen card is the only one that differs between the two cases.
            for (int i = 0; i < 10; i++) deck.Add(new Card(i == 0 ? chosenValue : CardValue.Nine, Suit.Spades));
            // Keeps a reference to the first card, which the single South press is expected to
            // mark.
            var chosen = deck[0, false];
            var stage = Play<MarkingHiddenAct>("MarkingHidden", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<MarkingHiddenSettings>(s.Act, "m_markingHiddenSettings");
                settings.entryAnim = "entry";
                settings.advanceAnim = "advance";
                settings.markAnim = "mark";
                settings.exitAnim = "exit";
                settings.bendEvent = "bend";
                // Three pack skins, all "cards"; onlyMarkOne lets the test expect exactly one
                // marked card.
                settings.packSkins = new[] { "cards", "cards", "cards" };
                settings.onlyMarkOne = Bool(true);
                settings.m_autoScrollDuration = 0.2f;
                var deckSkeleton = Skeleton(s.Act, "deck", new[] { "entry", "advance", "exit" }, cardSlots: HandSlots, cardKeys: HandKeys);
                // The "mark" animation is built here rather than listed above so it can carry a
                // key: it lasts 0.5 s and fires the "bend" event at 0.25 s, the event name the
                // settings give as bendEvent.
                var data = deckSkeleton.skeletonDataAsset.GetSkeletonData(false);
                var bend = new EventData("bend");
                data.Events.Add(bend);
                data.Animations.Add(new Spine.Animation("mark", 0.5f, new Spine.Event(0.25f, bend)));
                Set(s.Act, "skeletonAnim", deckSkeleton);
                // Six card colliders, "card 0" to "card 5", plus a separate collider for the top
                // card.
                Set(s.Act, "cardColliders", Enumerable.Range(0, 6).Select(i => (Collider2D)Child<BoxCollider2D>(s.Act, "card " + i)).ToArray());
                Set(s.Act, "topCardCollider", Child<BoxCollider2D>(s.Act, "top card"));
                Set(s.Act, "m_cardInteraction", Child<Interaction>(s.Act, "card interaction"));
                Set(s.Act, "m_swipeInteraction", Child<Interaction>(s.Act, "swipe interaction"));
                Set(s.Act, "m_singleCardUI", SingleCardUI(s.Act));
                // The deck goes to the direction as a constant reference to the same Cards the
                // asserts read afterwards.
                Set(s.Direction, "cards", new CardsRef { _mode = RefMode.Constant, _constant = deck });
            }, "finishedMinigame");

            stage.Direction.Start();
            stage.Frames(30);
            // South is held for a single frame to make one selection.
            pad.Press(GamepadButton.South);
            stage.Frames(1);
            pad.Release(GamepadButton.South);
            stage.Frames(12);
            // Within 12 frames the chosen card is marked, yet the completion count is still 0, so
            // marking comes before the deck closes.
            Assert.True(chosen.isMarked);
            Assert.Equal(0, stage.Handler.Completed);

            stage.Frames(60);
            // Across all ten cards exactly one is marked after the act ends.
            Assert.Equal(1, deck.Count(c => c.isMarked));
            // The failed-technique flag follows the inline data: false when the chosen card is the
            // ace, true when it is the two.
            Assert.Equal(mistake, Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void MarkHiddenPaintFreeExplanationPreviewShowsTheMarkIconsThenStopsTheDirection()
    {
        // No gamepad here: with both explanation flags set on the direction, the preview plays
        // through without input.
        var stage = Play<MarkHiddenPaintAct>("MarkHiddenPaint", s =>
        {
            var settings = Get<MarkHiddenPaintSettings>(s.Act, "m_settings");
            settings.m_entryAnim = "entry";
            settings.m_selectAnim = "select";
            settings.m_use52 = true;
            settings.m_packSkins = new[] { "cards", "cards", "cards" };
            // The brush hand position is later expected as the hands skeleton's local position.
            settings.m_brushHandPosition = new Vector3(1f, 2f, 0f);
            Set(s.Act, "m_handsSkeleton", Skeleton(s.Act, "hands", new[] { "entry", "select" }, cardSlots: HandSlots, cardKeys: HandKeys));
            Set(s.Act, "m_cardColliders", Enumerable.Range(0, 6).Select(i => (Collider2D)Child<BoxCollider2D>(s.Act, "card " + i)).ToArray());
            Set(s.Act, "m_topCardCollider", Child<BoxCollider2D>(s.Act, "top card"));
            Set(s.Act, "m_brushSkeleton", Skeleton(s.Act, "brush", new[] { "brush" }));
            Set(s.Act, "m_painterUI", Child<PainterUI>(s.Act, "painter UI"));
            Set(s.Act, "m_interaction", Child<Interaction>(s.Act, "interaction"));
            // Three explanation icons, each a child object with an Image.
            Set(s.Act, "m_explanationIcons", Enumerable.Range(0, 3).Select(i => { var icon = Part(s.Act, "icon " + i); icon.AddComponent<UnityEngine.UI.Image>(); return icon; }).ToArray());
            Parts(s.Act);
            var deck = new Cards();
            deck.FreshDeck();
            Get<CardsVar>(s.Direction, "deck").value = deck;
            // Both explanation flags are set, the free-mode preview case.
            Set(s.Direction, "painterExplanation", true);
            Set(s.Direction, "painterFreeModeExplanation", true);
        });
        var icons = Get<GameObject[]>(stage.Act, "m_explanationIcons");
        var hands = Get<SkeletonAnimation>(stage.Act, "m_handsSkeleton");

        stage.Direction.Start();
        stage.Frames(10);
        // Ten frames in, only the first two icons are active and the hands play "select"; thirty
        // frames later all three are active and the act has stopped.
        Assert.Equal(new[] { true, true, false }, icons.Select(i => i.activeSelf));
        Assert.Equal(new Vector3(1f, 2f, 0f), hands.transform.localPosition);
        Assert.Equal("select", hands.AnimationState.GetCurrent(0).Animation.Name);
        Assert.Equal(0, stage.Handler.Completed);

        stage.Frames(30);
        Assert.All(icons, i => Assert.True(i.activeSelf));
        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PalmingHiddenPalmsTheChosenCardForEachSeatThenStopsTheDirection(bool scrollThroughTheDeckFirst)
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck();
            // The first two cards of the fresh deck are expected to be palmed in that order, one
            // per seat.
            var first = deck[0, false];
            var second = deck[1, false];
            // The palm variable is created here and handed to the direction so the test can read
            // what was palmed.
            var palm = ScriptableObject.CreateInstance<CardsVar>();
            palm.value = new Cards();
            var stage = Play<PalmingHiddenAct>("PalmHidden", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<PalmingHiddenSettings>(s.Act, "m_settings");
                settings.m_entryAnim = "entry";
                settings.m_advanceAnim = "advance";
                settings.m_selectAnim = "select";
                settings.m_palmAnim = "palm";
                settings.m_use52 = true;
                settings.m_packSkins = new[] { "cards", "cards", "cards" };
                // Two palm skins, matching the two palm slots added to the deck skeleton below.
                settings.m_palmSkins = new[] { "cards", "cards" };
                settings.m_autoScrollDuration = 0.2f;
                settings.m_maximumControllerScrollSpeed = 30f;
                var palmSlots = new[] { "PalmSelect1", "PalmSelect2" };
                // Both arrays get the two palm slot names appended, so slots and keys stay aligned
                // and each palm slot uses its own name as its key.
                Set(s.Act, "m_skeletonAnim", Skeleton(s.Act, "deck", new[] { "entry", "advance", "select", "palm" }, cardSlots: HandSlots.Concat(palmSlots).ToArray(), cardKeys: HandKeys.Concat(palmSlots).ToArray()));
                Set(s.Act, "m_bodyAnim", Skeleton(s.Act, "body", new[] { "cut" }));
                Set(s.Act, "m_handAnim", Skeleton(s.Act, "hand", new[] { "cut" }));
                Set(s.Act, "m_cardColliders", Enumerable.Range(0, 6).Select(i => (Collider2D)Child<BoxCollider2D>(s.Act, "card " + i)).ToArray());
                Set(s.Act, "m_topCardCollider", Child<BoxCollider2D>(s.Act, "top card"));
                Set(s.Act, "m_interaction", Child<Interaction>(s.Act, "interaction"));
                var ui = Child<HandStackUIController>(s.Act, "hand stack UI");
                // The hand stack UI starts inactive.
                ui.gameObject.SetActive(false);
                Set(s.Act, "m_handStackUI", ui);
                var count = Child<RequiredActionCountUI>(s.Act, "action count");
                Parts(count);
                Set(count, "localisedLabel", Child<Fentafen.Localisation.LocalisedText>(count, "label"));
                Set(s.Act, "m_requiredActionCountUI", count);
                var hint = Child<DuplicateCardHintUI>(s.Act, "hint");
                Parts(hint);
                Set(s.Act, "m_hintUI", hint);
                Parts(s.Act);
                Get<CardsVar>(s.Direction, "cards").value = deck;
                Set(s.Direction, "palmedCards", palm);
                // Two empty seats, so the act palms two cards.
                Get<TableDataVar>(s.Direction, "tableData").value = new TableData(Enumerable.Range(0, 2).Select(_ => new TableData.Seat()).ToArray());
                // The field's type is read at run time, so the enum value is built with
                // Enum.ToObject from its underlying value 1 rather than by name.
                var mode = Field(s.Direction.GetType(), "mode");
                mode.SetValue(s.Direction, Enum.ToObject(mode.FieldType, 1));
            });

            stage.Direction.Start();
            stage.Frames(30);
            // In the scrolling case the pad scrolls right for 20 frames, toward the middle of the
            // deck, then left for 60 frames back to the top; both cases must then palm the same
            // two cards.
            if (scrollThroughTheDeckFirst)
            {
                // To the middle of the deck, where the middle pack skins show, and back to the top.
                pad.Press(GamepadButton.DpadRight);
                stage.Frames(20);
                pad.Release(GamepadButton.DpadRight);
                stage.Frames(20);
                pad.Press(GamepadButton.DpadLeft);
                stage.Frames(60);
                pad.Release(GamepadButton.DpadLeft);
                stage.Frames(20);
            }
            // One South press per seat: the first palms the top card, and the second, after 30
            // frames, palms the next card.
            pad.Press(GamepadButton.South);
            stage.Frames(1);
            pad.Release(GamepadButton.South);
            stage.Frames(30);
            Assert.Equal(new[] { first }, palm.value);
            pad.Press(GamepadButton.South);
            stage.Frames(1);
            pad.Release(GamepadButton.South);
            stage.Frames(20);
            Assert.Equal(new[] { first, second }, palm.value);
            // A fresh deck of 52 less the two palmed cards leaves 50.
            Assert.Equal(50, deck.Count);
            Assert.Equal(0, stage.Handler.Completed);

            // Thirty more frames let the act finish after the second palm.
            stage.Frames(30);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ShinerDealsACardToEachSpotTheHandIsSteeredToThenStopsTheDirection(bool blackWhite)
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck();
            // The last card of the deck is expected at the first spot, the other hand, and the
            // card before it at the player's spot.
            var tossed = deck[deck.Count - 1, false];
            var dropped = deck[deck.Count - 2, false];
            var other = ScriptableObject.CreateInstance<CardsVar>();
            other.value = new Cards();
            var stage = Play<ShinerAct>("Shiner", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<ShinerSettings>(s.Act, "m_settings");
                // Every string field of ShinerSettings is set to its own field name, so each
                // animation name equals its field name, for example m_rightDealDownAnim; the next
                // line then puts "cards" back in the two skin fields.
                foreach (var f in typeof(ShinerSettings).GetFields().Where(f => f.FieldType == typeof(string))) f.SetValue(settings, f.Name);
                settings.m_defaultSkin = settings.m_cardSkin = "cards";
                // Hand bounds run from -10 to 10 on both axes with a soft range of 5, so both
                // spots, at x 5 and x -5, lie inside them.
                settings.m_handSmoothingRate = settings.m_autoMoveToTargetSmoothingRate = 5f;
                settings.m_leftXAxisBoundary = settings.m_lowerYAxisBoundary = -10f;
                settings.m_rightXAxisBoundary = settings.m_upperYAxisBoundary = 10f;
                settings.m_tableSoftBoundaryRange = 5f;
                // Deal index 1 is the player's; with the spots below, that is the spot at x -5.
                settings.m_playerDealIndex = 1;
                // The animation list is the names of the fields ending in "Anim", the same strings
                // the loop above stored, so every skeleton has each animation the settings name.
                var anims = typeof(ShinerSettings).GetFields().Where(f => f.Name.EndsWith("Anim")).Select(f => f.Name).ToArray();
                Set(s.Act, "m_leftHandSkeleton", Skeleton(s.Act, "left hand", anims));
                var right = Skeleton(s.Act, "right hand", anims);
                var data = right.skeletonDataAsset.GetSkeletonData(false);
                // The right hand's deal-down animation is replaced by one lasting 0.5 s that fires
                // an event named m_downEvent at 0.25 s, the value the loop above gives a string
                // field of that name.
                var down = new EventData("m_downEvent");
                data.Events.Add(down);
                data.Animations[data.Animations.FindIndex(a => a.Name == "m_rightDealDownAnim")] = new Spine.Animation("m_rightDealDownAnim", 0.5f, new Spine.Event(0.25f, down));
                Set(s.Act, "m_rightHandSkeleton", right);
                Set(s.Act, "m_reflectionSkeleton", Skeleton(s.Act, "reflection", anims, cardSlots: new[] { "card_A" }, cardKeys: new[] { "Card_A" }));
                var hand = Part(s.Act, "hand");
                Set(s.Act, "m_hand", hand.transform);
                Set(s.Act, "m_handCollider", hand.AddComponent<BoxCollider2D>());
                Set(s.Act, "m_cardCollider", Child<BoxCollider2D>(s.Act, "card"));
                Set(s.Act, "m_shinerCollider", Child<BoxCollider2D>(s.Act, "shiner"));
                // Spot 0 sits at x 5 and spot 1 at x -5; each gets a collider and a
                // ShinerDealSpotUI filled while the spot is inactive.
                var spots = new[] { 5f, -5f }.Select((x, i) =>
                {
                    var spot = Part(s.Act, "spot " + i);
                    spot.SetActive(false);
                    spot.transform.position = new Vector3(x, 0f, 0f);
                    spot.AddComponent<BoxCollider2D>();
                    var ui = spot.AddComponent<ShinerDealSpotUI>();
                    Fill(ui);
                    Set(ui, "m_portraitContainer", Part(spot.transform, "portrait").AddComponent<RectTransform>());
                    var bg = Part(spot.transform, "bg");
                    bg.AddComponent<RectTransform>();
                    Set(ui, "m_bgPartToFade", bg.AddComponent<UnityEngine.UI.Image>());
                    Parts(ui);
                    return spot;
                }).ToArray();
                Set(s.Act, "m_dealOrder", spots);
                Set(s.Act, "m_portraits", spots.Select(spot => Part(spot.transform, "portrait image").AddComponent<UnityEngine.UI.Image>()).ToArray());
                Set(s.Act, "m_selfDealtCards", new[] { Child<SpriteRenderer>(s.Act, "self dealt") });
                Parts(s.Act);
                // One seat per spot, each with a talker holding a single "neutral" portrait of a 1
                // by 1 sprite.
                var seats = spots.Select(_ =>
                {
                    var talker = ScriptableObject.CreateInstance<Talker>();
                    var portrait = new Portrait { name = "neutral" };
                    Set(portrait, "portraits", new List<Sprite> { Sprite.Create(null, new Rect(0f, 0f, 1f, 1f), Vector2.zero) });
                    talker.portraits = new List<Portrait> { portrait };
                    return new TableData.Seat { talker = talker };
                }).ToArray();
                Set(s.Act, "table", new TableDataRef { _mode = RefMode.Constant, _constant = new TableData(seats) });
                Get<BoolVar>(s.Act, "m_enableBlackWhite").value = blackWhite;
                Get<CardsVar>(s.Direction, "deck").value = deck;
                Get<CardsVar>(s.Direction, "playerHand").value = new Cards();
                // One card per player over two spots deals two cards, leaving 50 of the fresh 52.
                Set(s.Direction, "cardsPerPlayer", Int(1));
                Set(s.Direction, "useTableData", false);
                Set(s.Direction, "otherHands", new List<CardsVar> { other });
            });
            var player = Get<CardsVar>(stage.Direction, "playerHand");
            // Each steer holds the button for 60 frames, then waits 90 frames after release for
            // the deal to play out.
            void Steer(GamepadButton button)
            {
                pad.Press(button);
                stage.Frames(60);
                pad.Release(button);
                stage.Frames(90);
            }

            stage.Direction.Start();
            stage.Frames(40);
            // Right steers to spot 0 at x 5, the other hand, which receives the last card; left
            // then steers to spot 1, the player's deal index, which receives the one before it.
            Steer(GamepadButton.DpadRight);
            Assert.Equal(new[] { tossed }, other.value);
            Steer(GamepadButton.DpadLeft);
            Assert.Equal(new[] { dropped }, player.value);
            Assert.Equal(50, deck.Count);

            // After both deals, 120 frames let the act finish and stop the direction.
            stage.Frames(120);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void MirrorMovesWithTheDraggedPointerThenStopsTheDirectionWhenThePlayerExits()
    {
        var spy = ScriptableObject.CreateInstance<Talker>();
        var stage = Play<MirrorAct>("Mirror", s =>
        {
            var settings = Get<MirrorSettings>(s.Act, "m_settings");
            // Speed 0.01 with a 200-pixel drag, from x 100 to x 300, matches the expected x of 2
            // for the background and -2 for the mirror.
            settings.m_movementSpeed = 0.01f;
            settings.m_leftBoundary = 10f;
            settings.m_rightBoundary = -10f;
            settings.m_upperYBoundary = 10f;
            settings.m_lowerYBoundary = -10f;
            Set(s.Act, "m_background", Part(s.Act, "background"));
            Set(s.Act, "m_mirrorEnvironment", Part(s.Act, "mirror"));
            Set(s.Act, "m_cardsSkeleton", Skeleton(s.Act, "cards", new[] { "idle" }));
            // The element type of m_characterSkinData is read from the list at run time, and one
            // entry with an empty characterName array is added.
            var skins = (IList)Field(typeof(MirrorAct), "m_characterSkinData").GetValue(s.Act);
            var skin = Activator.CreateInstance(skins.GetType().GetGenericArguments()[0]);
            Set(skin, "characterName", new TalkerRef[0]);
            skins.Add(skin);
            // Three seats, each with a hand and a talker; seat 2's talker is also set as the
            // direction's spy character.
            var seats = Enumerable.Range(0, 3).Select(i => new TableData.Seat { hand = ScriptableObject.CreateInstance<CardsVar>(), talker = ScriptableObject.CreateInstance<Talker>() }).ToArray();
            seats[2].talker = spy;
            Get<TableDataVar>(s.Direction, "table").value = new TableData(seats);
            Set(s.Direction, "spyCharacter", new TalkerRef { _mode = RefMode.Constant, _constant = spy });
        });
        var background = Get<GameObject>(stage.Act, "m_background").transform;
        var mirror = Get<GameObject>(stage.Act, "m_mirrorEnvironment").transform;

        stage.Direction.Start();
        stage.Frames(2);
        // Two frames after start, the objective text is expected to read "swipe".
        Assert.Equal("swipe", Get<StringVar>(stage.Act, "m_objectiveText").value);
        Mouse.current.MoveTo(new Vector2(100f, 100f));
        // The left button is held across the move and released two frames after the pointer has
        // settled.
        Mouse.current.leftButton.Press();
        stage.Frames(2);
        Mouse.current.MoveTo(new Vector2(300f, 100f));
        stage.Frames(30);
        Mouse.current.leftButton.Release();
        stage.Frames(2);

        Assert.Equal(2f, background.position.x, 3);
        Assert.Equal(-2f, mirror.position.x, 3);
        Assert.Equal(0, stage.Handler.Completed);
        // Raising the exit event ends the act within two frames and raises the completion count
        // from 0 to 1.
        Get<MirrorSettings>(stage.Act, "m_settings").m_exitTechnique.Raise();
        stage.Frames(2);

        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }
}
