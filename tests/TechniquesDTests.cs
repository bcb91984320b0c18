/*
 * Tests six card-technique acts (coin flip, choose suit, choose value with and without its
 * explanation, cop cut, false cut, fan) by playing each through a virtual gamepad. Each test
 * builds its stage with Play and a setup callback. The callback forces the gamepad scheme, gives
 * animation fields their own names, and fills scene references with generated rect-transform
 * children. The test then starts the direction, advances frames and taps buttons. It asserts the
 * outcome variables, that the act disabled itself, that Handler.Completed went from 0 to 1 only
 * after the final input, and that no errors were logged. Frame hooks on EngineLoop.AfterLateUpdate
 * and the added gamepad are removed in finally blocks, so later tests in the Engine collection do
 * not inherit them.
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
/// The techniques of the middle of the list (coin flip, choosing a suit or value, cop cut, false cut, false second deal,
/// fan): each direction runs its act on the active mini scene, the player plays it through over frames, and the act's
/// finished event stops the direction.
/// </summary>
[Collection("Engine")]
public class TechniquesDTests
{
    /// <summary>A child of the mini scene on a rect transform with the component <typeparamref name="T"/>, its serialized fields filled.</summary>
    static T RectChild<T>(Component parent, string name) where T : Component
    {
        var go = new GameObject(name);
        // The object stays inactive while the component is added and filled, so Unity defers Awake
        // and OnEnable until SetActive(true), when the serialized fields already hold values.
        go.SetActive(false);
        go.transform.SetParent(parent.transform);
        // Adding RectTransform replaces the plain Transform, so UI components such as Slider,
        // Image or Interaction sit on a rect transform as they would in a canvas.
        go.AddComponent<RectTransform>();
        var c = go.AddComponent<T>();
        Fill(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>The scene's plain parts under <paramref name="c"/>: a child for each serialized game object, transform,
    /// image or text field the test leaves empty.</summary>
    static void RectParts(Component c)
    {
        // Only public or [SerializeField] fields are filled, matching what Unity itself would
        // serialize for the component.
        foreach (var f in c.GetType().GetFields(Fields).Where(f => f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
        {
            // The `as` cast returns null for non-Unity field types, so those fields also fall
            // through; they get a child that the last branch destroys again.
            if (f.GetValue(c) as UnityEngine.Object != null) continue;
            var go = new GameObject(f.Name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(c.transform);
            // Game object, transform and rect transform fields take the child itself, while image
            // and text fields get a fresh component added to the child.
            if (f.FieldType == typeof(GameObject)) f.SetValue(c, go);
            else if (f.FieldType == typeof(RectTransform)) f.SetValue(c, go.transform);
            else if (f.FieldType == typeof(Transform)) f.SetValue(c, go.transform);
            else if (f.FieldType == typeof(UnityEngine.UI.Image)) f.SetValue(c, go.AddComponent<UnityEngine.UI.Image>());
            else if (f.FieldType == typeof(TMPro.TMP_Text) || f.FieldType == typeof(TMPro.TextMeshProUGUI)) f.SetValue(c, go.AddComponent<TMPro.TextMeshProUGUI>());
            else UnityEngine.Object.Destroy(go);
        }
    }

    /// <summary>
    /// Holds the button for two frames, then releases it for two, so the act sees the press and the
    /// release on separate updates; each tap costs four frames, and three taps cost twelve.
    /// </summary>
    static void Tap(Gamepad pad, GamepadButton button, Action<int> frames)
    {
        pad.Press(button);
        frames(2);
        pad.Release(button);
        frames(2);
    }

    [Fact]
    public void CoinFlipPicksHeadsAndTossesItOnTheBeatOnTheGamepadThenStopsTheDirection()
    {
        // The virtual gamepad is removed in finally, even when an assertion fails, so no later
        // test sees a leftover device.
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var stage = Play<CoinFlipAct>("CoinFlip", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<CoinFlipSettings>(s.Act, "m_settings");
                // Every public CoinFlipSettings field ending in "Anim" gets its own name as its
                // value, and the same names become the coin skeleton's animations. The assertions
                // can then compare the playing animation against field names such as
                // "m_headsSetAnim".
                var names = typeof(CoinFlipSettings).GetFields().Where(f => f.Name.EndsWith("Anim")).ToArray();
                foreach (var f in names) f.SetValue(settings, f.Name);
                // The single-element arrays suggest per-round values; the test gives only one
                // round.
                settings.m_minimumMoveSpeed = new[] { 0.5f };
                settings.m_maximumMoveSpeed = 1f;
                settings.m_initialCorrectZoneArea = new[] { 0.1f };
                settings.m_minimumCorrectZoneArea = 0.05f;
                settings.m_decrementTime = 2f;
                // A straight 0-to-1 curve keeps the coin's motion plain so frame counts stay
                // predictable.
                settings.m_coinAnimationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                Set(s.Act, "m_handSkin", "cards");
                Set(s.Act, "m_coinSkeleton", Skeleton(s.Act, "coin", names.Select(f => f.Name).ToArray()));
                Set(s.Act, "m_pressUIInteraction", RectChild<Interactions.InteractionController>(s.Act, "press UI"));
                Set(s.Act, "m_pressInteraction", RectChild<Interaction>(s.Act, "press"));
                Set(s.Act, "m_sideText", RectChild<Fentafen.Localisation.LocalisedText>(s.Act, "side text"));
                Set(s.Act, "m_movementSlider", RectChild<UnityEngine.UI.Slider>(s.Act, "slider"));
                RectParts(s.Act);
                // The direction asks for heads, so landing on heads is what makes roundResult
                // true.
                Set(s.Direction, "wantsHeads", Bool(true));
            });
            var coin = Get<SkeletonAnimation>(stage.Act, "m_coinSkeleton");
            // Reads track 0 of the coin skeleton and yields null when nothing plays there.
            string Playing() => coin.AnimationState.GetCurrent(0)?.Animation.Name;

            stage.Direction.Start();
            stage.Frames(5);
            // Five frames after the start the coin shows tails, so the test must switch sides
            // before tossing.
            Assert.Equal("m_tailsSetAnim", Playing());
            // DpadRight flips the side; the 30 frames that follow let the heads pose settle before
            // it is checked.
            Tap(pad, GamepadButton.DpadRight, n => stage.Frames(n));
            stage.Frames(30);
            Assert.Equal("m_headsSetAnim", Playing());
            // The first South press starts the swing; the second, below, tosses the coin during
            // it.
            Tap(pad, GamepadButton.South, n => stage.Frames(n));
            Assert.Equal("m_headsSwingAnim", Playing());
            // The swing starts at 0, inside the first window: a press straight away tosses it well.
            Tap(pad, GamepadButton.South, n => stage.Frames(n));
            stage.Frames(20);
            // The landing animation must be a heads one whose name carries Good or Perfect,
            // proving the press fell inside a timing window.
            Assert.StartsWith("m_heads", Playing());
            Assert.Matches("Good|Perfect", Playing());
            // The direction must not finish while the landing is still playing; the completion
            // check comes after the next 120 frames.
            Assert.Equal(0, stage.Handler.Completed);

            stage.Frames(120);
            Assert.True(Get<BoolVar>(stage.Direction, "roundResult").value);
            Assert.True(Get<GameObject>(stage.Act, "m_correctFeedbackLabel").activeSelf);
            Assert.False(Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    /// <summary>
    /// These two arrays have the same length and order, entry for entry: six blank card slots plus
    /// the top card.
    /// </summary>
    static readonly string[] HandSlots = { "Common/cardblank0", "Common/cardblank1", "Common/cardblank2", "Common/cardblank3", "Common/cardblank4", "Common/cardblank5", "TopCard" };
    static readonly string[] HandKeys = { "Card 0", "Card 1", "Card 2", "Card 3", "Card 4", "Card 5", "TopCard" };

    /// <summary>Every string field of <paramref name="target"/> ending in "Anim" or holding a card's raise or lowering
    /// gets its own name, and those names are the animations returned.</summary>
    static string[] NameAnimations(object target, Func<string, bool> isAnimation)
    {
        // Fields are taken with the kit's Fields binding flags and kept only if they are strings
        // whose name passes isAnimation.
        var fields = target.GetType().GetFields(Fields).Where(f => f.FieldType == typeof(string) && isAnimation(f.Name)).ToArray();
        // Each field holds its own name afterwards, for example a field named "m_anim_Cut" would
        // hold "m_anim_Cut".
        foreach (var f in fields) f.SetValue(target, f.Name);
        return fields.Select(f => f.Name).ToArray();
    }

    /// <summary>The phases the technique's phase controller completes, in order, watched after every frame until
    /// <paramref name="stop"/> is called.</summary>
    static List<string> Phases(TechniquePhaseController controller, out Action stop)
    {
        // The controller's "completed" string variable names the phase it last finished.
        var completed = Get<StringVar>(controller, "completed");
        var phases = new List<string>();
        void Watch()
        {
            // A value is recorded only when it is non-null and differs from the last recorded one.
            // A phase seen for many frames is listed once, while "a, b, a" is kept as three
            // entries.
            if (completed.value != null && (phases.Count == 0 || phases[phases.Count - 1] != completed.value)) phases.Add(completed.value);
        }
        EngineLoop.AfterLateUpdate += Watch;
        // The caller must invoke stop, or Watch keeps running in later tests; each test does so in
        // its finally.
        stop = () => EngineLoop.AfterLateUpdate -= Watch;
        return phases;
    }

    [Fact]
    public void ChooseSuitPicksACardOfTheLeadingSuitOnTheGamepadThenStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        // Starts as null so the finally block can skip unwatching when setup throws before Phases
        // runs.
        Action unwatch = null;
        try
        {
            var stage = Play<ChooseSuitAct>("ChoosingSuit", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                // Fields ending in "Anim" or containing "Card_0" become the skeleton's animations.
                var animations = NameAnimations(s.Act, n => n.EndsWith("Anim") || n.Contains("Card_0"));
                Set(s.Act, "m_initSkin", "cards");
                Set(s.Act, "m_playerSkeleton", Skeleton(s.Act, "player", animations, cardSlots: HandSlots, cardKeys: HandKeys));
                // Five arrows, one per card position of the selection hand.
                Set(s.Act, "m_selectionArrow", Enumerable.Range(0, 5).Select(i => RectChild<Interaction>(s.Act, "arrow " + i)).ToArray());
                Set(s.Direction, "skipExplanation", true);
            });
            var phases = Phases(Get<TechniquePhaseController>(stage.Act, "techPhaseController"), out unwatch);

            stage.Direction.Start();
            stage.Frames(30);
            // With the explanation skipped, 30 frames are enough to reach the test phase.
            Assert.Equal("begin-test", phases.Last());
            var hand = Get<Cards>(stage.Act, "m_cardSelectionCards");
            var leading = Get<Suit>(stage.Act, "m_selectionHighestSuit");
            // Takes the last of the first five cards whose suit is the leading one; Last throws,
            // failing the test, if no such card exists.
            var card = Enumerable.Range(0, 5).Last(i => hand[i].suit == leading);
            // The arrow starts on card 0, so reaching card 3 needs three DpadRight taps (twelve
            // frames).
            for (int i = 0; i < card; i++) Tap(pad, GamepadButton.DpadRight, n => stage.Frames(n));
            Assert.True(Get<Interaction[]>(stage.Act, "m_selectionArrow")[card].isActive);
            Tap(pad, GamepadButton.South, n => stage.Frames(n));
            Assert.Equal(0, stage.Handler.Completed);

            stage.Frames(200);
            // The phase name is "correct-" plus the lower-cased suit, so Suit.Hearts gives
            // "correct-hearts".
            Assert.Contains("correct-" + leading.ToString().ToLower(), phases);
            Assert.Equal("end", phases.Last());
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); unwatch?.Invoke(); }
    }

    /// <summary>The ChoosingValue direction and its act on the gamepad, the explanation skipped or not.</summary>
    static Stage<ChooseValueAct> ChooseValueStage(bool skipExplanation) => Play<ChooseValueAct>("ChoosingValue", s =>
    {
        // Both tests of ChooseValue share this setup and differ only in skipExplanation.
        ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
        var animations = NameAnimations(s.Act, n => n.EndsWith("Anim") || n.Contains("Card_0"));
        Set(s.Act, "m_initSkin", "cards");
        Set(s.Act, "m_packSkins", new[] { "cards", "cards", "cards" });
        Set(s.Act, "m_scrollSpeed", 0.2f);
        // The hand and high-values skeletons get the same animation names and card slots.
        Set(s.Act, "m_handSkeleton", Skeleton(s.Act, "hand", animations, cardSlots: HandSlots, cardKeys: HandKeys));
        Set(s.Act, "m_highValuesSkeleton", Skeleton(s.Act, "high values", animations, cardSlots: HandSlots, cardKeys: HandKeys));
        // Four arrows here, against five for the suit choice, since the value test offers four
        // answers.
        Set(s.Act, "m_selectionArrow", Enumerable.Range(0, 4).Select(i => RectChild<Interaction>(s.Act, "arrow " + i)).ToArray());
        Set(s.Direction, "skipExplanation", skipExplanation);
    });

    /// <summary>Picks the ace among the test's answers on the gamepad, and sees the act end and stop the direction.</summary>
    static void PickTheAce(Stage<ChooseValueAct> stage, Gamepad pad, List<string> phases)
    {
        var hand = Get<Cards>(stage.Act, "m_cardSelectionCards");
        // Single throws unless exactly one of the four answers is an ace, so a hand without a
        // unique ace fails the test here.
        var ace = Enumerable.Range(0, 4).Single(i => hand[i].value == CardValue.Ace);
        for (int i = 0; i < ace; i++) Tap(pad, GamepadButton.DpadRight, n => stage.Frames(n));
        Assert.True(Get<Interaction[]>(stage.Act, "m_selectionArrow")[ace].isActive);
        Tap(pad, GamepadButton.South, n => stage.Frames(n));
        Assert.Equal(0, stage.Handler.Completed);

        stage.Frames(200);
        Assert.Contains("correct-ace", phases);
        Assert.Equal("end", phases.Last());
        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    [Fact]
    public void ChooseValueShowsTheLowThenHighCardsThenPicksTheAceOnTheGamepadAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        Action unwatch = null;
        try
        {
            var stage = ChooseValueStage(skipExplanation: false);
            var phases = Phases(Get<TechniquePhaseController>(stage.Act, "techPhaseController"), out unwatch);

            stage.Direction.Start();
            stage.Frames(300);
            // The whole explanation must run in exactly this order within 300 frames, from the low
            // cards through each highlighted court card and ace to the test.
            Assert.Equal(new[] { "start", "low-cards", "begin-highlight", "highlight-jack", "highlight-queen", "highlight-king", "highlight-ace", "end-highlight", "end-explain", "begin-test" }, phases);
            PickTheAce(stage, pad, phases);
        }
        finally { InputSystem.RemoveDevice(pad); unwatch?.Invoke(); }
    }

    [Fact]
    public void ChooseValueWithItsExplanationSkippedGoesStraightToTheTestAndPicksTheAce()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        Action unwatch = null;
        try
        {
            var stage = ChooseValueStage(skipExplanation: true);
            var phases = Phases(Get<TechniquePhaseController>(stage.Act, "techPhaseController"), out unwatch);

            stage.Direction.Start();
            stage.Frames(30);
            // Skipping must leave out the explanation entirely, not just shorten it.
            Assert.DoesNotContain("low-cards", phases);
            Assert.Equal("begin-test", phases.Last());
            PickTheAce(stage, pad, phases);
        }
        finally { InputSystem.RemoveDevice(pad); unwatch?.Invoke(); }
    }

    /// <summary>An interaction of the scene answering the gamepad <paramref name="button"/>, its rhythm window the last
    /// half of the signal and its perfect window the last fifth.</summary>
    static Interaction Button(Component parent, InputUIManager.Buttons button)
    {
        var interaction = RectChild<Interaction>(parent, button + " interaction");
        // Ignoring the stick leaves only the face button to trigger the interaction.
        Set(interaction, "m_desiredButton", button);
        Set(interaction, "m_controllerIgnoreStick", true);
        // The settings object the interaction already references is changed in place through
        // reflection.
        var settings = Get<ScriptableObject>(interaction, "m_settings");
        Set(settings, "m_wellTimedWindow", 0.5f);
        Set(settings, "m_perfectTimeWindow", 0.2f);
        return interaction;
    }

    /// <summary>Adds <paramref name="name"/> to the characters the skin selector dresses (in the "default" skin).</summary>
    static void Character(string name)
    {
        // The character list is a fixed-length array, so it is copied into one a slot longer and
        // the new entry goes in the last index.
        var characters = Field(typeof(SpineSkinSelector), "m_Characters");
        var old = (Array)characters.GetValue(SpineSkinSelector.Instance);
        var array = Array.CreateInstance(old.GetType().GetElementType(), old.Length + 1);
        old.CopyTo(array, 0);
        var library = ScriptableObject.CreateInstance<ActorSkinLibrary>();
        library.fallbackSkin = "default";
        library.entries = new ActorSkinLibrary.Entry[0];
        // The element type is read at run time and instantiated with Activator, so it needs a
        // parameterless constructor.
        var character = Activator.CreateInstance(array.GetType().GetElementType());
        Set(character, "name", name);
        Set(character, "skins", library);
        array.SetValue(character, old.Length);
        // The grown array is stored back on the SpineSkinSelector singleton, and each call appends
        // another entry.
        characters.SetValue(SpineSkinSelector.Instance, array);
    }

    /// <summary>
    /// South is missing because it starts the cut; only these three can carry the rhythm signal.
    /// </summary>
    static readonly (InputUIManager.Buttons ui, GamepadButton pad)[] FaceButtons =
        { (InputUIManager.Buttons.North, GamepadButton.North), (InputUIManager.Buttons.West, GamepadButton.West), (InputUIManager.Buttons.East, GamepadButton.East) };

    [Fact]
    public void CopCutStealsABentCardOnAPerfectBeatOnTheGamepadAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck();
            // Card 7 of the fresh deck is bent, and it is the only card the test expects the cut
            // to take.
            var bent = deck[7];
            bent.BendBackwards();
            var stage = Play<CopCutAct>("CopCut", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<CopCutSettings>(s.Act, "m_settings");
                // Settings fields starting with "m_anim" name the hands' animations.
                var animations = NameAnimations(settings, n => n.StartsWith("m_anim"));
                settings.m_handSkin = "cards";
                Character("King");
                settings.m_rhythmSignalDuration = 1f;
                settings.m_perfectRhythmReduction = 0.1f;
                Set(s.Act, "m_handsSkeleton", Skeleton(s.Act, "hands", animations, cardSlots: new[] { "Common/cardblank" }, cardKeys: new[] { "cardblank" }));
                // The start controller has no behaviours and answers South with the stick ignored,
                // so one South tap begins the cut.
                var start = RectChild<Interactions.InteractionController>(s.Act, "start");
                Set(start, "m_Behaviours", new Interactions.InteractionBehaviour[0]);
                Set(start, "m_GamepadButton", InputUIManager.Buttons.South);
                Set(start, "m_IgnoreGamepadStick", true);
                Set(s.Act, "m_interaction", start);
                // Each of the four direction interactions gets a face-button child built by
                // Button.
                foreach (var (name, button) in new[] { ("m_sInteraction", InputUIManager.Buttons.South), ("m_nInteraction", InputUIManager.Buttons.North), ("m_wInteraction", InputUIManager.Buttons.West), ("m_eInteraction", InputUIManager.Buttons.East) })
                    Set(s.Act, name, Button(s.Act, button));
                // The direction's cards variable holds this same deck object, so the card taken
                // during the act shows up in deck.Count.
                Get<CardsVar>(s.Direction, "cards").value = deck;
                Get<CardsVar>(s.Direction, "takenCard").value = new Cards();
            });
            var suspicion = Get<SuspicionSystem>(stage.Act, "suspicionSystem");
            // Suspicion is set to 0.5 before starting so the test can check that a clean cut
            // lowers it.
            suspicion.SetSuspicion(0.5f);

            stage.Direction.Start();
            stage.Frames(20);
            Tap(pad, GamepadButton.South, n => stage.Frames(n));
            // The active interaction's field name is built from the button's first letter, so
            // North gives "m_nInteraction"; Single fails unless exactly one face interaction is
            // active.
            var (_, button) = FaceButtons.Single(b => Get<Interaction>(stage.Act, "m_" + b.ui.ToString().ToLower()[0] + "Interaction").isActive);
            // The signal lasts 1 s; its last fifth is the perfect window.
            stage.Frames(25);
            Tap(pad, button, n => stage.Frames(n));
            Assert.Equal(0, stage.Handler.Completed);

            stage.Frames(60);
            // Exactly the bent card, and nothing else, must end up in takenCard.
            Assert.Equal(new[] { bent }, Get<CardsVar>(stage.Direction, "takenCard").value);
            Assert.Equal(51, deck.Count);
            Assert.True(suspicion.Suspicion < 0.5f);
            Assert.Equal("success", Get<StringVar>(Get<CopCutSettings>(stage.Act, "m_settings").techPhaseController, "completed").value);
            Assert.False(Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void FalseCutFollowsTheBottomBluffGestureOnTheDpadAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        Action unwatch = null;
        try
        {
            var stage = Play<FalseCutAct>("FalseCut", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<FalseCutSettings>(s.Act, "m_settings");
                var animations = NameAnimations(settings, n => n.Contains("Anim"));
                settings.m_tutorialPointTime = 0.1f;
                settings.m_interactionFailureTime = 2f;
                // Right, left, up, down: one part of the cut each.
                settings.m_gestures = new List<Gesture> { new Gesture { cutType = FalseCutType.BluffBottom, gestureOrder = new List<int> { 1, 5, 7, 3 }, animationProgressPoint = new List<int> { 1, 2, 3, 4 } } };
                Set(s.Act, "m_handsSkeleton", Skeleton(s.Act, "hands", animations));
                // Eight points each for interactions, selection markers and images, indexed the
                // same way as gestureOrder.
                Set(s.Act, "m_interactions", Enumerable.Range(0, 8).Select(i => RectChild<Interaction>(s.Act, "point " + i)).ToArray());
                Set(s.Act, "m_interactionPoints", Enumerable.Range(0, 8).Select(i => RectChild<InteractionSelected>(s.Act, "selected " + i)).ToArray());
                Set(s.Act, "m_interactionPointsImage", Enumerable.Range(0, 8).Select(i => RectChild<UnityEngine.UI.Image>(s.Act, "image " + i)).ToArray());
                Set(s.Act, "m_interaction_centre", RectChild<Interaction>(s.Act, "centre"));
                Set(s.Act, "m_interactionCentralPoint", RectChild<InteractionSelected>(s.Act, "centre selected"));
                Set(s.Act, "m_trailLine", RectChild<LineRenderer>(s.Act, "trail"));
                Set(s.Act, "iconSprite", RectChild<SpriteRenderer>(s.Act, "icon"));
                RectParts(s.Act);
                Get<CardsVar>(s.Direction, "deck").value = new Cards();
                // A constant reference makes bluff-bottom the required cut regardless of any
                // variable.
                Set(s.Direction, "requiredCut", new FalseCutTypeRef { _mode = RefMode.Constant, _constant = FalseCutType.BluffBottom });
            });
            var settings = Get<FalseCutSettings>(stage.Act, "m_settings");
            var phases = Phases(settings.techPhaseController, out unwatch);
            var hands = Get<SkeletonAnimation>(stage.Act, "m_handsSkeleton");
            var played = new List<string>();
            void Watch()
            {
                var name = hands.AnimationState.GetCurrent(0)?.Animation.Name;
                // Like Phases, this records an animation only when it differs from the last one
                // recorded.
                if (name != null && (played.Count == 0 || played[played.Count - 1] != name)) played.Add(name);
            }

            stage.Direction.Start();
            stage.Frames(60);
            // After 60 frames only "run" is done, so the gesture input has not been consumed yet.
            Assert.Equal(new[] { "run" }, phases);
            // Watching starts only now so the list holds just the animations the strokes trigger.
            EngineLoop.AfterLateUpdate += Watch;
            // Chaining with += lets the single invoke in finally remove both the phase hook and
            // this one.
            unwatch += () => EngineLoop.AfterLateUpdate -= Watch;
            foreach (var stroke in new[] { GamepadButton.DpadRight, GamepadButton.DpadLeft, GamepadButton.DpadUp, GamepadButton.DpadDown })
                Tap(pad, stroke, n => stage.Frames(n));
            stage.Frames(90);

            // Each stroke must advance the cut by exactly one part, in order.
            Assert.Equal(new[] { "m_falseCutAnim_Part01", "m_falseCutAnim_Part02", "m_falseCutAnim_Part03", "m_falseCutAnim_Part04" }, played);
            Assert.Equal(new[] { "run", "bluff-bottom" }, phases);
            Assert.Equal(FalseCutType.BluffBottom, settings.m_performedFalseCut.value);
            Assert.False(Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); unwatch?.Invoke(); }
    }

    [Fact]
    public void FanSignalsHeartsAndThreeOnTheDpadAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var stage = Play<FanAct>("Fan", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<FanSettings>(s.Act, "m_settings");
                // Fan and fanning poses plus "Anim" fields become the fan skeleton's animations.
                var animations = NameAnimations(settings, n => n.Contains("Fan_0") || n.Contains("fanning_0") || n.EndsWith("Anim"));
                settings.m_fanTriggerThreshold = 1f;
                // These set what the act asks the player to signal; the direction's winning suit
                // and count below are set to the same values.
                settings.m_suitToSignal.value = Suit.Hearts;
                settings.m_countToSignal.value = 3;
                Set(s.Act, "m_fanSkeleton", Skeleton(s.Act, "fan", animations));
                Set(s.Act, "m_interaction", RectChild<Interaction>(s.Act, "swipe"));
                var indicator = RectChild<FanGestureIndicator>(s.Act, "gesture indicator");
                Set(indicator, "suitIcons", Enumerable.Range(0, 4).Select(i => Sprite.Create(null, new Rect(0f, 0f, 8f, 8f), Vector2.zero)).ToArray());
                Set(indicator, "m_counterIcons", Enumerable.Range(0, 7).Select(i => Sprite.Create(null, new Rect(0f, 0f, 8f, 8f), Vector2.zero)).ToArray());
                // The indicator is filled before the act, so its own text and image fields are
                // already set when the act is filled.
                RectParts(indicator);
                Set(s.Act, "m_gestureIndicatorUI", indicator);
                RectParts(s.Act);
                Set(s.Direction, "winningSuits", new SuitRef { _mode = RefMode.Constant, _constant = Suit.Hearts });
                Set(s.Direction, "winningCount", Int(3));
            });
            var settings = Get<FanSettings>(stage.Act, "m_settings");
            Action<int> frames = n => stage.Frames(n);

            stage.Direction.Start();
            stage.Frames(5);
            // The count hint shows "x" followed by the count to signal, here "x3".
            Assert.Equal("x3", Get<TMPro.TMP_Text>(stage.Act, "hintUICount").text);
            // Up twice opens the fan to its second pose, hearts.
            Tap(pad, GamepadButton.DpadUp, frames);
            stage.Frames(20);
            Tap(pad, GamepadButton.DpadUp, frames);
            stage.Frames(20);
            Assert.Equal(Suit.Hearts, settings.m_suit.value);
            // South confirms the suit before the count is fanned.
            Tap(pad, GamepadButton.South, frames);
            stage.Frames(20);
            // Three strokes down fan three cards.
            for (int i = 0; i < 3; i++) Tap(pad, GamepadButton.DpadDown, frames);
            // The count is checked right after the three taps, without extra frames.
            Assert.Equal(3, Get<FanGestureIndicator>(stage.Act, "m_gestureIndicatorUI").countAmount);
            Tap(pad, GamepadButton.South, frames);
            Assert.Equal(0, stage.Handler.Completed);

            stage.Frames(120);
            // The performed count must match the requested 3 once the act has finished.
            Assert.Equal(3, settings.m_count.value);
            Assert.True(Get<GameObject>(stage.Act, "m_correctFeedback").activeSelf);
            Assert.False(Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }
}
