/*
 * Drives several technique acts and a few preview and UI acts end to end on the engine loop. Each
 * test builds a stage through Play, passing a direction name, a setup callback that fills the
 * act's serialized fields and the direction's inputs, and sometimes the name of the event field
 * that finishes the act. It then starts the direction and advances frames while feeding a virtual
 * gamepad or touchscreen. Finally it checks shared variables, the act's enabled flag, the
 * handler's completion count and the collected errors. Devices, loop hooks and log handlers added
 * by a test are removed in finally blocks, so the next test in the non-parallel Engine collection
 * starts without them.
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
using Animation = Spine.Animation;

/// <summary>
/// The techniques from the end of the list (sticky hand, stacking hidden, table wiping, three card monte): each direction
/// runs its act on the active mini scene, the act plays through over frames (with the player's input where it takes
/// some), and the act's finished event stops the direction.
/// </summary>
[Collection("Engine")]
public class TechniquesCTests
{
    // ---- Techniques ----

    /// <summary>A card panel of the hand's UI: a card image and a feedback image.</summary>
    static CardUI CardPanel(Component parent)
    {
        // The object stays inactive while the CardUI and its references are added. In Unity, Awake
        // and OnEnable of a component on an inactive object wait until activation, so the final
        // SetActive(true) runs them with the renderer and focus fields already filled.
        var go = new GameObject("Card UI");
        go.SetActive(false);
        go.transform.SetParent(parent.transform);
        var card = go.AddComponent<CardUI>();
        Set(card, "cardRenderer", go.AddComponent<UnityEngine.UI.Image>());
        // The feedback and focus objects are created at the scene root, not under the panel; only
        // the references tie them to the card.
        Set(card, "feedbackRenderer", new GameObject("Feedback").AddComponent<UnityEngine.UI.Image>());
        Set(card, "focusGO", new GameObject("Focus"));
        go.SetActive(true);
        return card;
    }

    /// <summary>
    /// HandSlots and HandKeys pair by index: slot i shows the attachment keyed HandKeys[i], so
    /// "Common/cardblank3" pairs with "Card 3" and the last entry pairs the "TopCard" slot with the
    /// "TopCard" key. Both arrays hold seven entries in the same order and must stay aligned.
    /// </summary>
    static readonly string[] HandSlots = { "Common/cardblank0", "Common/cardblank1", "Common/cardblank2", "Common/cardblank3", "Common/cardblank4", "Common/cardblank5", "TopCard" };
    static readonly string[] HandKeys = { "Card 0", "Card 1", "Card 2", "Card 3", "Card 4", "Card 5", "TopCard" };

    [Fact]
    public void StickyHandPreviewShowsTheHandClosingAndThePerfectStealThenStopsTheDirection()
    {
        // The setup callback runs before the direction starts, so every field the act reads on
        // start is already in place.
        var stage = Play<StickyHandAct>("StickyHand", s =>
        {
            var settings = Get<StickyHandSettings>(s.Act, "m_settings");
            settings.m_stickyHandSkin = "cards";
            // Each animation list holds variants ending in a count. With the three-card hand dealt
            // below, the final assertion expects only the "3" variants of closing and stealing to
            // play.
            settings.m_staticAnim = new[] { "static 1", "static 2", "static 3" };
            settings.m_closeDeckAnim = new[] { "close 2", "close 3" };
            settings.m_perfectStealAnim = new[] { "steal 2", "steal 3" };
            // All seven names are joined so the hand skeleton can play any variant the act might
            // request, not only the ones the assertion expects.
            var animations = settings.m_staticAnim.Concat(settings.m_closeDeckAnim).Concat(settings.m_perfectStealAnim).ToArray();
            Set(s.Act, "m_handSkeleton", Skeleton(s.Act, "hand", animations, cardSlots: HandSlots, cardKeys: HandKeys));
            var cardUi = Child<SingleCardUIController>(s.Act, "Single Card UI");
            Set(cardUi, "cardUI", CardPanel(cardUi));
            Set(s.Act, "m_singleCardUI", cardUi);
            Set(s.Act, "m_sliderObject", Child<UnityEngine.UI.Slider>(s.Act, "Slider"));
            // These three UI objects are plain GameObjects under the scene, each stored in the act
            // field of the same name.
            foreach (var name in new[] { "m_showHintUI", "m_controllerHelpUI", "m_pressUIInteraction" })
            {
                var go = new GameObject(name);
                go.transform.SetParent(s.Scene.transform);
                Set(s.Act, name, go);
            }
            // The hand is the Ace, Five and King of spades, stored in the direction's "hand"
            // variable; its size of three is what the expected animation names match.
            var hand = new Cards();
            foreach (var value in new[] { CardValue.Ace, CardValue.Five, CardValue.King }) hand.Add(new Card(value, Suit.Spades));
            Get<CardsVar>(s.Direction, "hand").value = hand;
            // With preview on, the act runs through the 120 frames below with no input from the
            // player.
            Set(s.Direction, "preview", true);
        });
        var hand = Get<SkeletonAnimation>(stage.Act, "m_handSkeleton");
        var played = new List<string>();
        // Records the animation on track 0 whenever it changes and drops consecutive repeats. For
        // example, forty frames of "close 3" followed by "steal 3" yield ["close 3", "steal 3"].
        // An empty track gives null and is skipped.
        void Watch()
        {
            var name = hand.AnimationState.GetCurrent(0)?.Animation.Name;
            if (name != null && (played.Count == 0 || played[played.Count - 1] != name)) played.Add(name);
        }
        // The completed variable hangs off the settings' techPhaseController and is read here so
        // the end phase can be checked after the run.
        var completed = Get<StringVar>(Get<StickyHandSettings>(stage.Act, "m_settings").techPhaseController, "completed");

        // The hook is removed in finally so Watch does not keep firing in later tests when an
        // assertion here throws.
        EngineLoop.AfterLateUpdate += Watch;
        try
        {
            stage.Direction.Start();
            Assert.True(stage.Act.enabled);
            // Called once right after Start to catch the animation set during Start, before the
            // first frame's late update fires the hook.
            Watch();
            stage.Frames(120);
        }
        finally { EngineLoop.AfterLateUpdate -= Watch; }

        // Comparing the whole list also proves that no other animation, including any static one,
        // reached track 0 during the 120 frames.
        Assert.Equal(new[] { "close 3", "steal 3" }, played);
        Assert.Equal("end", completed.value);
        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }
    /// <summary>The StackingHidden direction and its act on the gamepad, its stack wanting <paramref name="wanted"/> first.</summary>
    static Stage<StackHiddenAct> StackHiddenStage(Cards deck, Card wanted) => Play<StackHiddenAct>("StackingHidden", s =>
    {
        // The gamepad scheme is set before the act starts, so the South presses below count as
        // selecting.
        ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
        var settings = Get<StackHiddenSettings>(s.Act, "m_stackHiddenSettings");
        settings.m_entryAnim = "entry";
        settings.m_advanceAnim = "advance";
        settings.m_selectAnim = "select";
        settings.m_exitAnim = "exit";
        settings.m_packSkins = new[] { "cards", "cards", "cards" };
        // The 52-card setting matches the fresh deck the tests hand in; the count is checked again
        // after the run.
        settings.m_use52 = true;
        settings.m_maximumSwipeSpeed = 20f;
        settings.m_autoScrollDuration = 0.2f;
        settings.m_finalShowDeckTime = 0.2f;
        // The four animation names match the entry, advance, select and exit settings above, and
        // the card slots reuse the hand's seven slot and key pairs.
        Set(s.Act, "m_skeletonAnim", Skeleton(s.Act, "deck", new[] { "entry", "advance", "select", "exit" }, cardSlots: HandSlots, cardKeys: HandKeys));
        // Six colliders, "card 0" to "card 5", one per blank card slot; the top card has its own
        // collider on the next line.
        Set(s.Act, "m_cardColliders", Enumerable.Range(0, 6).Select(i => (Collider2D)Child<BoxCollider2D>(s.Act, "card " + i)).ToArray());
        Set(s.Act, "m_topCardCollider", Child<BoxCollider2D>(s.Act, "top card"));
        Set(s.Act, "m_cardInteraction", Child<Interaction>(s.Act, "card interaction"));
        var ui = Child<HandStackUIController>(s.Act, "hand stack UI");
        ui.gameObject.SetActive(false);
        Set(s.Act, "m_handStackUI", ui);
        // The deck goes in as a constant reference, so the act works on the caller's own Cards
        // instance, which the tests then inspect.
        Set(s.Direction, "cards", new CardsRef { _mode = RefMode.Constant, _constant = deck });
        // The constraint wants the given card at stack index 0 with a depth of 1.
        Set(s.Direction, "constraint", new StackConstraintsRef { _mode = RefMode.Constant, _constant = new IndexedStackWithCustomDepthConstraint(0, new CardConstraint(wanted.value, wanted.suit), 1) });
    }, "finishedMinigame");

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void StackingHiddenSendsTheChosenCardToTheBottomThenClosesTheDeckAndStopsTheDirection(bool chosenIsWanted)
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            // A fresh deck holds 52 cards, the count asserted again once the act has finished.
            deck.FreshDeck();
            // The chosen card is the top card. The wanted card is either that same card or the
            // next one, which gives the success case and the failure case.
            var chosen = deck[0];
            var wanted = chosenIsWanted ? chosen : deck[1];
            var stage = StackHiddenStage(deck, wanted);

            stage.Direction.Start();
            // Thirty frames let the entry play out before the one-frame South tap selects a card.
            stage.Frames(30);
            pad.Press(GamepadButton.South);
            stage.Frames(1);
            pad.Release(GamepadButton.South);
            stage.Frames(30);
            // Checked before the long run, while the zero completion count shows the act is still
            // going, so the card's move is seen mid-act rather than after cleanup.
            Assert.Same(chosen, deck[0, true]);
            Assert.Equal(0, stage.Handler.Completed);

            stage.Frames(200);
            // The count of 52 shows the move neither lost nor duplicated a card.
            Assert.Equal(52, deck.Count);
            // The failure flag is the inverse of a match: choosing deck[0] while deck[1] is wanted
            // must set it.
            Assert.Equal(!chosenIsWanted, Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void StackingHiddenTakesACardAgainAfterAResetDuringTheSelectAnimation()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck();
            var stage = StackHiddenStage(deck, deck[0]);

            stage.Direction.Start();
            stage.Frames(30);
            pad.Press(GamepadButton.South);
            stage.Frames(1);
            pad.Release(GamepadButton.South);
            // Five frames after the release places the reset inside the select animation, as the
            // test name describes.
            stage.Frames(5);
            Get<StackHiddenSettings>(stage.Act, "m_stackHiddenSettings").resetTechnique.Raise();
            // Sixty frames give the act time to return to a state where it accepts a new
            // selection.
            stage.Frames(60);
            // Read only after the reset, so it names whatever card is on top when the second take
            // begins.
            var chosen = deck[0];
            pad.Press(GamepadButton.South);
            stage.Frames(1);
            pad.Release(GamepadButton.South);
            stage.Frames(30);
            // Passing here proves the act took a second card after being reset mid-selection.
            Assert.Same(chosen, deck[0, true]);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }
    [Theory]
    [InlineData(Suit.Diamonds, GamepadButton.DpadDown, GamepadButton.DpadUp)]
    [InlineData(Suit.Clubs, GamepadButton.DpadLeft, GamepadButton.DpadRight, GamepadButton.DpadLeft)]
    public void TableWipingStrokesSignalASuitAndStopTheDirectionWhenTheButtonIsLetGo(Suit signalled, params GamepadButton[] strokes)
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var stage = Play<TableWipeAct>("TableWiping", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<TableWipeSettings>(s.Act, "m_settings");
                // Four fresh score variables, one per suit. The assertions read index 2 for
                // diamonds and index 3 for clubs.
                settings.suitScores = Enumerable.Range(0, 4).Select(i => ScriptableObject.CreateInstance<FloatVar>()).ToArray();
                settings.enterAnim = "enter";
                settings.startWipeAnim = "start wipe";
                settings.wipeAnim = "wipe";
                settings.exitAnim = "exit";
                settings.bodyEnterAnim = "body enter";
                settings.bodyIdleAnim = "body idle";
                settings.bodyExitAnim = "body exit";
                settings.skinUpdateFPS = 10;
                settings.tableSoftBoundaryRange = 1f;
                settings.handSmoothingRate = 10f;
                // The wiping loop sound is cleared, so the act runs without that sound.
                Set(s.Act, "sfxWipingLoop", null);
                // The arm skeleton gets eight skins named by 45 times i for i from 0 to 7, giving
                // "0", "45", … "315"; for example, i = 3 gives "135".
                Set(s.Act, "handSkeletonAnimation", Skeleton(s.Act, "arm", new[] { "enter", "start wipe", "wipe", "exit" }, Enumerable.Range(0, 8).Select(i => (45 * i).ToString()).ToArray()));
                Set(s.Act, "bodySkeletonAnimation", Skeleton(s.Act, "body", new[] { "body enter", "body idle", "body exit" }));
                // The front hand skeleton is built with no animations.
                Set(s.Act, "frontHandSkeletonAnimation", Skeleton(s.Act, "front hand", new string[0]));
                Set(s.Act, "handCollider", Child<BoxCollider2D>(s.Act, "hand collider"));
                Set(s.Act, "interactions", Enumerable.Range(0, 4).Select(i => Child<Interaction>(s.Act, "gesture point " + i)).ToArray());
                var indicator = Child<TableWipeGestureIndicator>(s.Act, "gesture indicator");
                // The indicator's scores wrap the same FloatVars as the settings, so both read one
                // set of values.
                Set(indicator, "scores", settings.suitScores.Select(Float).ToArray());
                Set(indicator, "suitIcons", Enumerable.Range(0, 4).Select(i => Sprite.Create(null, new Rect(0f, 0f, 8f, 8f), Vector2.zero)).ToArray());
                Set(indicator, "m_counterIcons", new Sprite[0]);
                Parts(indicator);
                Set(s.Act, "m_gestureIndicatorUI", indicator);
                Parts(s.Act);
                // Diamonds is the winning suit as a constant; the assertions after the release
                // compare against it.
                Set(s.Direction, "winningSuits", new SuitRef { _mode = RefMode.Constant, _constant = Suit.Diamonds });
            }, "finishedTableWiping");
            var settings = Get<TableWipeSettings>(stage.Act, "m_settings");
            // One stroke takes six frames: three with the direction held and three released.
            void Tap(GamepadButton button)
            {
                pad.Press(button);
                stage.Frames(3);
                pad.Release(button);
                stage.Frames(3);
            }

            stage.Direction.Start();
            // South stays held through every stroke; the 45 frames before the first stroke let the
            // enter animations run.
            pad.Press(GamepadButton.South);
            stage.Frames(45);
            foreach (var stroke in strokes) Tap(stroke);
            // Exactly one full point is expected in the signalled suit's slot: two strokes for
            // diamonds and three for clubs. The direction must still be running at this point.
            Assert.Equal(1f, settings.suitScores[signalled == Suit.Diamonds ? 2 : 3].value);
            Assert.Equal(0, stage.Handler.Completed);

            // Letting go of South is what ends the wipe; the 30 frames that follow let the result
            // and the exit settle.
            pad.Release(GamepadButton.South);
            stage.Frames(30);
            // Diamonds are the suit the direction wants.
            Assert.Equal(signalled, settings.suit.value);
            Assert.Equal(signalled == Suit.Diamonds, settings.tableWipeResult.value);
            Assert.Equal(signalled != Suit.Diamonds, Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.Equal(signalled == Suit.Diamonds, Get<GameObject>(stage.Act, "suitCorrect").activeSelf);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }
    /// <summary>
    /// The card toss of the honest man acts: the player, the card and its shadow (with the bones the toss moves), the
    /// prefab of a landed card, the power bar, the start prompt on the South button, forces from 10 to 100 without
    /// wobble, and one rule for tosses between 50 and 100 (<paramref name="landing"/> says where they land).
    /// </summary>
    static void Tosser(MonoBehaviour act, (string field, bool value) landing)
    {
        // Each animation-name field is set to its own field name, so the skeletons built below
        // carry animations with exactly those names.
        foreach (var name in new[] { "m_playerStartAnim", "m_playerStopAnim", "m_playerChargeAnim", "m_playerReleaseAnim", "m_shotAnim", "m_shadowShotAnim" })
            Set(act, name, name);
        // The player skeleton gets the four player animations; the two shot animations go on the
        // card and shadow skeletons.
        Set(act, "m_playerSkeleton", Skeleton(act, "player", new[] { "m_playerStartAnim", "m_playerStopAnim", "m_playerChargeAnim", "m_playerReleaseAnim" }));
        var bones = new[] { "Angle and Distance control", "Rotation offset control", "Rotation", "Card Tilt" };
        foreach (var (field, animation) in new[] { ("m_cardSkeleton", "m_shotAnim"), ("m_shadowCardSkeleton", "m_shadowShotAnim") })
        {
            var card = Skeleton(act, field, new[] { animation }, bones: bones);
            // A MeshRenderer is added to each card skeleton's object, the component Spine normally
            // renders a skeleton through.
            card.gameObject.AddComponent<MeshRenderer>();
            Set(act, field, card);
        }
        // The landed-card prefab has one child named "face" that carries a SpriteRenderer.
        var prefab = new GameObject("tossed card");
        new GameObject("face").AddComponent<SpriteRenderer>().transform.SetParent(prefab.transform);
        Set(act, "m_tossCardPrefab", prefab);
        Set(act, "m_progressSlider", Child<UnityEngine.UI.Slider>(act, "power"));
        Set(act, "m_interaction", Prompt(act, InputUIManager.Buttons.South));
        Set(act, "m_minTossForce", 10f);
        Set(act, "m_maxTossForce", 100f);
        Set(act, "m_minScale", 0.5f);
        Set(act, "m_maxScale", 1f);
        Set(act, "m_slingSpeed", 0.2f);
        // A linear curve that is 0 at both ends evaluates to 0 across the whole range.
        Set(act, "m_slingRandomness", AnimationCurve.Linear(0f, 0f, 1f, 0f));
        // The rule's type is reached through reflection: the field's array element type is
        // instantiated, then its public fields are set by name.
        var rules = Field(act.GetType(), "m_cardSettingRules");
        var rule = Activator.CreateInstance(rules.FieldType.GetElementType());
        // The landing pair is boxed into the same (name, value) form, so the loop also sets the
        // one flag that says where tosses in the rule's 50 to 100 range land.
        foreach (var (name, value) in new (string, object)[] { ("minForce", 50f), ("maxForce", 100f), ("layer", 5), landing })
            rule.GetType().GetField(name).SetValue(rule, value);
        // The array is created with the rule's exact element type so that FieldInfo.SetValue
        // accepts it for the field.
        var array = Array.CreateInstance(rule.GetType(), 1);
        array.SetValue(rule, 0);
        rules.SetValue(act, array);
        Parts(act);
    }

    /// <summary>The player presses South to start, charges the toss with the stick held <paramref name="stick"/> down (0.8: a
    /// force of 80), and lets it fly with South.</summary>
    static void Toss(Gamepad pad, Action<int> frames, float stick = 0.8f)
    {
        // The first South tap starts the toss, and 30 frames let the start play out. The stick
        // then charges for 30 frames, and a second tap releases the card, taking 63 frames in all.
        pad.Press(GamepadButton.South);
        frames(1);
        pad.Release(GamepadButton.South);
        frames(30);
        pad.leftStick.Set(new Vector2(0f, -stick));
        frames(30);
        pad.Press(GamepadButton.South);
        frames(1);
        pad.Release(GamepadButton.South);
    }

    [Fact]
    public void HonestManTrainingTossesACardIntoTheHatOnTheGamepadAndStopsTheDirectionOnExit()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var stage = Play<HonestManTrainingAct>("HonestManTraining", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                // Tosses between 50 and 100 land in the hat.
                Tosser(s.Act, ("insideHatShot", true));
            });
            var act = stage.Act;

            stage.Direction.Start();
            // The lambda adapts stage.Frames to the Action<int> that Toss takes.
            Toss(pad, n => stage.Frames(n));
            // Thirty frames let the tossed card land before the counters and the score text are
            // read.
            stage.Frames(30);

            // One toss gives a count of 1, a success flag and a hat score shown as "1". The
            // direction only stops after the exit event below.
            Assert.Equal(1, Get<IntVar>(act, "m_cardsTossed").value);
            Assert.True(Get<BoolVar>(act, "m_cardTossSuccessful").value);
            Assert.Equal("1", Get<TMPro.TextMeshProUGUI>(act, "m_inHatScore").text);
            Assert.Equal(0, stage.Handler.Completed);

            Get<GameEvent>(act, "exitTechnique").Raise();
            stage.Frames(30);
            Assert.False(act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void HonestManTrainingAltTurnsTheSlingAfterTheStick()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            // Captured inside the setup callback so the card skeleton's bone can be read after the
            // frames run.
            SkeletonAnimation card = null;
            var stage = Play<HonestManTrainingAltAct>("HonestManTraining", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                foreach (var name in new[] { "m_playerStartAnim", "m_playerStopAnim", "m_playerChargeAnim", "m_playerReleaseAnim", "m_shotAnim", "m_shadowShotAnim" })
                    Set(s.Act, name, name);
                Set(s.Act, "m_playerSkeleton", Skeleton(s.Act, "player", new[] { "m_playerStartAnim", "m_playerStopAnim", "m_playerChargeAnim", "m_playerReleaseAnim" }));
                // Only the two control bones are added here; this act does not touch the rotation
                // or tilt bones.
                var bones = new[] { "Angle and Distance control", "Rotation offset control" };
                foreach (var (field, animation) in new[] { ("m_cardSkeleton", "m_shotAnim"), ("m_shadowCardSkeleton", "m_shadowShotAnim") })
                {
                    var skeleton = Skeleton(s.Act, field, new[] { animation }, bones: bones);
                    skeleton.gameObject.AddComponent<MeshRenderer>();
                    Set(s.Act, field, skeleton);
                }
                card = Get<SkeletonAnimation>(s.Act, "m_cardSkeleton");
                // The sling is limited to 90 degrees either way, which leaves room for the
                // expected 45.
                Set(s.Act, "m_lowerSlingLimitAngle", -90f);
                Set(s.Act, "m_upperSlingLimitAngle", 90f);
                Set(s.Act, "m_maxTossForce", 100f);
                // A power drop-off curve that is 1 at both ends is constant, so the power is not
                // scaled.
                Set(s.Act, "m_powerDropOff", AnimationCurve.Linear(0f, 1f, 1f, 1f));
                Parts(s.Act);
            });

            // The act is run directly, with no direction start, since only the sling's response to
            // the stick is checked.
            stage.Act.Run();
            stage.Frames(1);
            // Pulled down and to the right: 45 degrees from straight back.
            pad.leftStick.Set(new Vector2(0.6f, -0.6f));
            stage.Frames(2);

            // The third argument rounds both values to one decimal place, so a rotation of 45.04
            // passes and one of 45.2 fails.
            Assert.Equal(45f, card.Skeleton.FindBone("Angle and Distance control").Rotation, 1);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Theory]
    [InlineData(0.8f, true)]
    [InlineData(0.3f, false)]
    public void HonestManTossesTheCardWhileTheOpponentStandsAndStopsTheDirectionWhenHeSits(float stick, bool onChair)
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck();
            var stage = Play<HonestManAct>("HonestMan", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                // The single rule makes tosses with a force from 50 to 100 land on the chair.
                Tosser(s.Act, ("onChair", true));
                foreach (var name in new[] { "m_opponentStandUpAnim", "m_opponentSitDownAnim", "m_opponentSitIdleAnim" })
                    Set(s.Act, name, name);
                var opponent = Skeleton(s.Act, "opponent", new[] { "m_opponentStandUpAnim", "m_opponentSitDownAnim", "m_opponentSitIdleAnim" });
                opponent.gameObject.AddComponent<MeshRenderer>();
                Set(s.Act, "m_opponentSkeleton", opponent);
                // Play-test mode and a 0.2 feedback time are set before the act starts.
                Set(s.Act, "m_playTest", true);
                Set(s.Act, "m_feedbackDisplayTime", 0.2f);
                // The fresh 52-card deck goes into the direction's cards variable so the count can
                // be watched as the card is tossed.
                Get<CardsVar>(s.Direction, "cards").value = deck;
            });
            var act = stage.Act;

            stage.Direction.Start();
            // Fifty frames pass before the toss begins.
            stage.Frames(50);
            // The stick values come from the theory: 0.8 is expected to land on the chair and 0.3
            // to miss it.
            Toss(pad, n => stage.Frames(n), stick);
            stage.Frames(10);
            // One card leaves the deck for the toss whether it lands or not, giving 51, while the
            // direction is still running.
            Assert.Equal(51, deck.Count);
            Assert.Equal(0, stage.Handler.Completed);

            stage.Frames(60);
            // Only tosses between 50 and 100 land on the chair.
            Assert.Equal(onChair, Get<BoolVar>(act, "m_plantSuccessful").value);
            Assert.Equal(!onChair, Get<BoolVar>(act, "failedTechniqueVar").value);
            Assert.False(act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }
    [Fact]
    public void FingersPreviewShowsFiveDealtCardsOnItsEventAndGivesTheUiBackWhenDisabled()
    {
        // The act's preview event is the stage's finish event, and "toRaise" names the direction
        // field that is raised. The completion count is therefore already 1 right after Start.
        var stage = Play<FingersPreviewAct>("RaiseEvent", s =>
        {
            Set(s.Act, "previewEvent", s.Finished);
            Set(s.Act, "_neutralSkin", "cards");
            Set(s.Act, "_neutralAnim", "neutral");
            // Eight blank card slots plus the top card, nine pairs in all, matched by index with
            // the keys on the next line.
            var slots = Enumerable.Range(0, 8).Select(i => "Common/cardblank" + i).Append("TopCard").ToArray();
            var keys = Enumerable.Range(0, 8).Select(i => "Card " + i).Append("TopCard").ToArray();
            Set(s.Act, "_cardsSkeletonAnim", Skeleton(s.Act, "cards", new[] { "neutral" }, cardSlots: slots, cardKeys: keys));
            Parts(s.Act);
        }, "toRaise");
        var act = stage.Act;
        // The act is enabled by hand before the direction starts.
        act.enabled = true;
        var cards = Get<SkeletonAnimation>(act, "_cardsSkeletonAnim").Skeleton;
        var deck = new Cards();
        deck.FreshDeck();
        var dealt = new Cards();
        // The five dealt cards are the ones the preview is expected to show.
        deck.DealTo(dealt, 5);
        // Looks up the attachment the current skin holds for a slot and key, and returns the atlas
        // region it draws.
        AtlasRegion Shown(string slot, string key) => Get<AtlasRegion>(cards.Skin.GetAttachment(slot, key, cards), "region");

        stage.Direction.Start();
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(Get<GameObject>(act, "_firstScreen").activeSelf);
        Assert.False(Get<GameObject>(act, "_mainUI").activeSelf);
        // The first four dealt cards must show in blank slots 0 to 3 in order; the fifth goes to
        // the top card, and slots 4 to 7 are not checked.
        Assert.Equal(Enumerable.Range(0, 4).Select(i => CardAtlasRegions.instance[dealt[i]]), Enumerable.Range(0, 4).Select(i => Shown("Common/cardblank" + i, "Card " + i)));
        Assert.Same(CardAtlasRegions.instance[dealt[4]], Shown("TopCard", "TopCard"));
        Assert.Equal("neutral", Get<SkeletonAnimation>(act, "_cardsSkeletonAnim").AnimationState.GetCurrent(0).Animation.Name);

        // Disabling the act must switch the main UI and the first-stage UI back on.
        act.enabled = false;
        Assert.True(Get<GameObject>(act, "_mainUI").activeSelf);
        Assert.True(Get<GameObject>(act, "_firstStageUI").activeSelf);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }
    [Fact]
    public void WineSpyPreviewPosesThePourWithTheCupSeventyPercentFullAndTheSpiedHandShown()
    {
        var stage = Play<WineSpyPreviewAct>("RaiseEvent", s =>
        {
            Set(s.Act, "startPreviewEvent", s.Finished);
            // The spy object stays inactive while its act is filled and wired, and the act itself
            // stays disabled; the assertions expect it still disabled after the preview.
            var spyObject = new GameObject("Wine Spy");
            spyObject.SetActive(false);
            spyObject.transform.SetParent(s.Scene.transform);
            var spy = spyObject.AddComponent<WineSpyAct>();
            spy.enabled = false;
            Fill(spy);
            var settings = Get<WineSpySettings>(spy, "m_settings");
            settings.peakAnim = "peek";
            settings.idleAnim = "idle";
            // The spy's five card slots are "card01" to "card05", built from i = 1 to 5.
            Set(spy, "skeletonAnim", Skeleton(spy, "spy", new[] { "peek", "idle" }, cardSlots: Enumerable.Range(1, 5).Select(i => "card0" + i).ToArray()));
            foreach (var name in new[] { "windowTransform", "windowShownTransform", "windowHiddenTransform" })
                Set(spy, name, new GameObject(name).transform);
            // The shown window position has y = 5; after the preview, the window transform must
            // sit at that height.
            Get<Transform>(spy, "windowShownTransform").position = new Vector3(0f, 5f, 0f);
            spyObject.SetActive(true);
            Set(s.Act, "wineSpy", spy);

            Set(s.Act, "pourAnim", "pour");
            Set(s.Act, "wineStreamSkins", new[] { "thin", "gush" });
            Set(s.Act, "wineCupFillingAnim", "filling");
            Set(s.Act, "wineFillingUpSkin", "filling up");
            var player = Skeleton(s.Act, "player", new[] { "pour" }, bones: new[] { "BottleMouth" });
            // The BottleMouth bone's X in the skeleton data is 2, and the stream must then sit at
            // x = 2.
            player.skeletonDataAsset.GetSkeletonData(false).FindBone("BottleMouth").X = 2f;
            Set(s.Act, "player", player);
            Set(s.Act, "wineStream", Skeleton(s.Act, "wine stream", new string[0], new[] { "thin", "gush" }));
            Set(s.Act, "wineCup", Skeleton(s.Act, "wine cup", new[] { "filling" }, new[] { "filling up" }));
            // The main camera starts rotated 30 degrees so that its reset to identity can be
            // observed.
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.transform.rotation = Quaternion.Euler(0f, 0f, 30f);
        }, "toRaise");
        var act = stage.Act;
        act.enabled = true;
        var spy = Get<WineSpyAct>(act, "wineSpy");
        var stream = Get<SkeletonAnimation>(act, "wineStream");

        stage.Direction.Start();
        Assert.Equal(1, stage.Handler.Completed);
        Assert.Equal(Quaternion.identity, Camera.main.transform.rotation);
        Assert.Equal(0.35f, Get<SkeletonAnimation>(act, "wineCup").AnimationState.GetCurrent(0).TrackTime, 3);
        Assert.Equal("gush", stream.Skeleton.Skin.Name);
        Assert.True(stream.gameObject.activeSelf);
        Assert.Equal(2f, stream.transform.position.x, 3);
        var pour = Get<SkeletonAnimation>(act, "player").AnimationState.GetCurrent(0);
        // The pour is posed at its end: its track time equals the animation's end.
        Assert.Equal(pour.AnimationEnd, pour.TrackTime, 3);
        Assert.Equal(5f, Get<Transform>(spy, "windowTransform").position.y, 3);
        Assert.False(spy.enabled);

        // The spy's card only needs to show after three frames, not on the start itself.
        stage.Frames(3);
        var shown = Get<SkeletonAnimation>(spy, "skeletonAnim").Skeleton;
        Assert.NotNull(Get<AtlasRegion>(shown.Skin.GetAttachment("card01", "card01", shown), "region"));
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }
    [Fact]
    public void TouchResponseShowsAResponseWhereTheScreenIsTouchedOnMobileAndItsCopiesDoNotAnswer()
    {
        // The error list fills through the returned log handler, which is unhooked in finally
        // together with the touchscreen.
        TestKit.Started();
        var screen = InputSystem.AddDevice<Touchscreen>();
        var errors = new List<string>();
        var log = TestKit.CollectErrors(errors);
        try
        {
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Mobile);
            var prefab = new GameObject("Touch Response UI");
            prefab.AddComponent<RectTransform>();
            // The prefab's own act is disabled, so copies made from it are not expected to spawn
            // responses of their own.
            prefab.AddComponent<TouchResponseAct>().enabled = false;
            var manager = new GameObject("Touch Response");
            // The manager stays inactive until its prefab field is set.
            manager.SetActive(false);
            manager.AddComponent<RectTransform>();
            Set(manager.AddComponent<TouchResponseAct>(), "touchResponseUI", prefab);
            manager.SetActive(true);
            // One touch is a press for one frame at 30 fps and a release for another frame.
            void Touch(Vector2 at)
            {
                screen.primaryTouch.position.Set(at);
                screen.primaryTouch.press.Press();
                EngineLoop.RunFrame(1f / 30f);
                screen.primaryTouch.press.Release();
                EngineLoop.RunFrame(1f / 30f);
            }

            Touch(new Vector2(120f, 80f));
            Assert.Equal(1, manager.transform.childCount);
            var shown = (RectTransform)manager.transform.GetChild(0);
            // The copy's anchored position equals the touched point, (120, 80).
            Assert.Equal(new Vector2(120f, 80f), shown.anchoredPosition);

            Touch(new Vector2(30f, 40f));
            Touch(new Vector2(60f, 20f));
            // Three touches give exactly three copies, one per touch, and no errors are logged.
            Assert.Equal(3, manager.transform.childCount);
            Assert.Empty(errors);
            // Finishing the first copy's animation removes it after a frame, which leaves the copy
            // from the second touch at (30, 40) as the first child.
            shown.GetComponent<TouchResponseAct>().AnimationFinished();
            EngineLoop.RunFrame(1f / 30f);
            Assert.Equal(2, manager.transform.childCount);
            Assert.Equal(new Vector2(30f, 40f), ((RectTransform)manager.transform.GetChild(0)).anchoredPosition);
        }
        finally { InputSystem.RemoveDevice(screen); Application.logMessageReceived -= log; }
    }
    [Fact]
    public void GathererPreviewGathersEveryClumpIntoTheDeckAndTracksTheWantedPlaceThenStopsTheDirection()
    {
        var deck = new Cards();
        deck.FreshDeck();
        var table = new Cards();
        // Fourteen cards go to the table and 38 stay in the deck, so 52 after the run means every
        // table card was gathered back.
        deck.DealTo(table, 14);
        var stage = Play<GathererAltAct>("Gatherer", s =>
        {
            GathererTable(s.Act);
            var ui = Child<HandStackUIController>(s.Act, "hand stack UI");
            ui.gameObject.SetActive(false);
            Set(s.Act, "m_handStackUI", ui);
            Parts(s.Act);
            Get<CardsVar>(s.Direction, "deck").value = deck;
            Get<CardsVar>(s.Direction, "tableCards").value = table;
            // The wanted place is 2, with one card to stack and a deal stride of 4.
            Set(s.Direction, "targetPosition", Int(2));
            Set(s.Direction, "countToStack", Int(1));
            Set(s.Direction, "dealStride", Int(4));
            // The constraint accepts any card at stack index 0 with a depth of 1.
            Set(s.Direction, "stackConstraints", new StackConstraintsRef { _mode = RefMode.Constant, _constant = new IndexedStackWithCustomDepthConstraint(0, CardConstraint.none, 1) });
            Set(s.Direction, "preview", true);
        });

        stage.Direction.Start();
        Assert.True(stage.Act.enabled);
        // Six hundred frames are run with a 0.1 step argument, enough for the preview to gather
        // every clump and finish.
        stage.Frames(600, 0.1f);

        Assert.Equal(52, deck.Count);
        // Masking with Tracked ignores any other state bits, so only the tracked flag on the card
        // at place 2 is compared.
        Assert.Equal(CardState.Tracked, deck[2, true].cardState & CardState.Tracked);
        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }
}
