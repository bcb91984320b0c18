/*
 * Plays six technique acts through a virtual gamepad and checks what each leaves behind. Every
 * test builds the act's mini scene inside the TechniqueKit Play callback: its settings, skeletons,
 * UI parts filled by Parts and MiniCards, and the direction's variables. It then starts the
 * direction, advances frames while pressing and releasing buttons, and asserts on the deck, the
 * act's state and the handler's completion count. Each pad is removed in a finally block, so a
 * failing assertion does not leave an extra device behind for later tests. The xUnit "Engine"
 * collection keeps these tests from running in parallel with others in that collection.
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
/// The techniques bend card, ineffective shuffle, intro shuffle UI, duel, pile unpile and single stack card: each direction
/// runs its act on the active mini scene, the player's input plays it through over frames, and the act's finished event
/// stops the direction.
/// </summary>
[Collection("Engine")]
public class TechniquesETests
{
    /// <summary>
    /// Paired by index with HandKeys: slot i goes with key i, and both arrays end in "TopCard". The
    /// bend card test hands both to Skeleton for the player's hand.
    /// </summary>
    static readonly string[] HandSlots = { "Common/cardblank0", "Common/cardblank1", "Common/cardblank2", "Common/cardblank3", "Common/cardblank4", "Common/cardblank5", "TopCard" };
    static readonly string[] HandKeys = { "Card 0", "Card 1", "Card 2", "Card 3", "Card 4", "Card 5", "TopCard" };

    /// <summary>The scene's plain parts under <paramref name="c"/>: a child for each serialized game object, transform or
    /// component field the test leaves empty (a box for a 2D collider; behaviours laid out as UI), its own fields and parts filled.</summary>
    static void Parts(Component c, int depth = 0)
    {
        // Only public fields or fields marked [SerializeField] are considered, found with the
        // kit's Fields binding flags.
        foreach (var f in c.GetType().GetFields(Fields).Where(f => f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
        {
            // A field typed Collider2D is given a BoxCollider2D, and that concrete type is what
            // the checks and AddComponent below use.
            var type = f.FieldType == typeof(Collider2D) ? typeof(BoxCollider2D) : f.FieldType;
            // A field is skipped if it is already set, for example one assigned earlier in the
            // Play callback. It is also skipped if its type is neither GameObject nor a Component,
            // as with an int or a string, or if the type is abstract, since AddComponent cannot
            // create one.
            if (f.GetValue(c) as UnityEngine.Object != null || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) || type.IsAbstract) continue;
            var go = new GameObject(f.Name);
            // The child stays inactive while it is wired. Unity defers Awake and OnEnable of the
            // components added to it until SetActive(true) at the end of the loop, by which time
            // Fill and any nested Parts have filled their fields.
            go.SetActive(false);
            go.transform.SetParent(c.transform);
            // Adding a RectTransform replaces the child's Transform. Fields typed RectTransform,
            // and every behaviour, therefore sit on a UI-style transform.
            if (type == typeof(RectTransform) || typeof(MonoBehaviour).IsAssignableFrom(type)) go.AddComponent<RectTransform>();
            // A GameObject field takes the child itself, and a Transform or RectTransform field
            // takes the child's transform. Any other type gets a new component on the child.
            if (type == typeof(GameObject)) f.SetValue(c, go);
            else if (type == typeof(Transform) || type == typeof(RectTransform)) f.SetValue(c, go.transform);
            else
            {
                var part = go.AddComponent(type);
                Fill(part);
                // depth bounds the recursion. At 0 only this component's own fields get parts.
                // Parts(ui, 1) also builds parts for each behaviour created for the UI, but for
                // nothing below those, and only MonoBehaviour parts ever recurse.
                if (depth > 0 && part is MonoBehaviour) Parts(part, depth - 1);
                f.SetValue(c, part);
            }
            go.SetActive(true);
        }
    }

    /// <summary>The deck display's parts and its mini card prefab: an image with its fading border.</summary>
    static void MiniCards(UICardDeckDisplay display)
    {
        // The card prefab has an Image and a CardUIFade, whose m_borderImage gets a separate
        // "Border" object. The deck display then has its own parts filled.
        var card = new GameObject("Mini Card", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(CardUIFade));
        Set(card.GetComponent<CardUIFade>(), "m_borderImage", new GameObject("Border"));
        Set(display, "m_deckPrefab", card);
        Parts(display);
    }

    /// <summary>
    /// Parses name into the enum type of the named field, so an enum-typed field can be set without
    /// the test naming that enum type. For example, Enum(direction, "uiMode", "Off") yields the Off
    /// member of uiMode's type.
    /// </summary>
    static object Enum(object target, string field, string name) => System.Enum.Parse(Field(target.GetType(), field).FieldType, name);

    /// <summary>
    /// A King bent to the left passes. A King bent to the right fails, and so does a Two bent to
    /// the left, so the side alone does not decide failure.
    /// </summary>
    [Theory]
    [InlineData(CardValue.King, GamepadButton.DpadLeft, false)]
    [InlineData(CardValue.King, GamepadButton.DpadRight, true)]
    [InlineData(CardValue.Two, GamepadButton.DpadLeft, true)]
    public void BendCardBendsTheLastCardWhichWayTheHandDropsAndStopsTheDirection(CardValue value, GamepadButton side, bool failed)
    {
        // A virtual gamepad is added to the Input System for this test only and removed in the
        // finally block.
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var card = new Card(value, Suit.Hearts);
            var stage = Play<BendCardAct>("BendCard", s =>
            {
                // Selects the gamepad control scheme to match the pad that drives the test.
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<BendCardSettings>(s.Act, "m_bendCardSettings");
                settings.m_bendCardSkin = "cards";
                // The act's hand holds five cards until it runs.
                settings.m_staticAnim = Enumerable.Range(1, 5).Select(n => "static " + n).ToArray();
                settings.m_selectAndPlayAnim = new[] { "play 1" };
                settings.m_emptyCardSkin = "default";
                settings.m_cardSkin = "cards";
                settings.m_initialSkin = "default";
                settings.m_bendEntryAnim = "entry";
                settings.m_bendAnim = "bend";
                settings.m_forwardDropAnim = "forward drop";
                settings.m_backwardDropAnim = "backward drop";
                settings.m_bendEntryShadowAnim = "entry";
                settings.m_bendShadowAnim = "bend";
                settings.m_forwardDropShadowAnim = "forward drop";
                settings.m_backwardDropShadowAnim = "backward drop";
                settings.m_cardFallAnim = "fall";
                settings.m_cardFlatAnim = "flat";
                // All three heights share one name per direction, so whichever height the drop
                // picks, the bent card skeleton, built with "forward" and "backward", has that
                // animation.
                settings.m_forwardHighAnim = settings.m_forwardMediumAnim = settings.m_forwardLowAnim = "forward";
                settings.m_backwardHighAnim = settings.m_backwardMediumAnim = settings.m_backwardLowAnim = "backward";
                // The hand starts at the origin inside an area from -3 to 3 on x and from -3 to 1
                // on y.
                settings.m_startHandPosition = Vector3.zero;
                settings.m_lowerYAxisBoundary = -3f;
                settings.m_upperYAxisBoundary = 1f;
                settings.m_leftXAxisBoundary = -3f;
                settings.m_rightXAxisBoundary = 3f;
                settings.m_tableSoftBoundaryRange = 3f;
                settings.m_joystickSensitivity = 4f;
                settings.m_bendBoneName = "card";
                settings.m_feedbackDisplayTime = 0.2f;
                // The hand skeleton is given the five static animations plus "play 1", so every
                // hand animation named in the settings exists on it.
                Set(s.Act, "m_handSkeleton", Skeleton(s.Act, "hand", settings.m_staticAnim.Append("play 1").ToArray(), cardSlots: HandSlots, cardKeys: HandKeys));
                var sideAnimations = new[] { "entry", "bend", "forward drop", "backward drop" };
                // The side hand wears its own skin from the start, which the act dresses in the player's hand.
                var side = Skeleton(s.Act, "side hand", sideAnimations, new[] { "side" }, new[] { "card" });
                side.initialSkinName = "side";
                Set(s.Act, "m_sideHandSkeleton", side);
                // The shadow skeleton gets the same four names as the side hand, matching the
                // shadow animation names set above.
                Set(s.Act, "m_sideHandShadowSkeleton", Skeleton(s.Act, "side hand shadow", sideAnimations));
                Set(s.Act, "m_bendCardSkeleton", Skeleton(s.Act, "bent card", new[] { "fall", "flat", "forward", "backward" }, cardSlots: new[] { "Common/cardblank" }));
                Parts(s.Act);
                Set(s.Direction, "cards", ScriptableObject.CreateInstance<CardsVar>());
                // The direction's cards hold the single test card, and one card is to be played.
                Get<CardsVar>(s.Direction, "cards").value = new Cards { card };
                Set(s.Direction, "cardsToPlay", Int(1));
                Set(s.Direction, "uiMode", Enum(s.Direction, "uiMode", "Off"));
            });
            // The destination is emptied once the stage is built. After 45 frames the test card is
            // expected to be its first entry.
            var destination = Get<CardsVar>(stage.Direction, "destination");
            destination.value = new Cards();

            stage.Direction.Start();
            stage.Frames(45);
            Assert.Same(card, destination.value[0]);
            // DpadDown and the chosen side are held together for 30 frames, then South is tapped
            // for two frames and everything is released.
            pad.Press(GamepadButton.DpadDown);
            pad.Press(side);
            stage.Frames(30);
            pad.Press(GamepadButton.South);
            stage.Frames(2);
            pad.Release(GamepadButton.South);
            pad.Release(GamepadButton.DpadDown);
            pad.Release(side);
            // Right after release the act has not yet finished, and the 120 frames that follow let
            // the drop play out.
            Assert.Equal(0, stage.Handler.Completed);

            stage.Frames(120);
            // A face card is bent backwards (the hand dropping to the left), any other forwards; else it is a mistake.
            Assert.Equal(side == GamepadButton.DpadRight ? BendCardAct.BendState.ForwardBig : BendCardAct.BendState.BackwardBig, stage.Act.bendState);
            Assert.Equal(failed, Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    /// <summary>A skeleton under <paramref name="parent"/> that draws with a mesh renderer, as the deck skeletons do.</summary>
    static SkeletonAnimation Drawn(Component parent, string name)
    {
        // The skeleton has no animations; the mesh renderer is added to it afterwards.
        var skeleton = Skeleton(parent, name, new string[0]);
        skeleton.gameObject.AddComponent<MeshRenderer>();
        return skeleton;
    }

    [Fact]
    public void IneffectiveShuffleCutAtTheInjogBringsTheStackBackOnTopAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck(true);
            // The stacked cards on top go off in the first pack.
            for (int i = 0; i < 5; i++) deck[i, true].SetState(CardState.Stacked);
            // The five stacked cards are captured in order, by reference, before any shuffle, so
            // the final check compares the same objects.
            var stacked = Enumerable.Range(0, 5).Select(i => deck[i, true]).ToList();
            // With no stack to keep, the hand stack display stays hidden.
            var stage = Play<IneffectiveShuffleAct>("IneffectiveShuffle", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<IneffectiveShuffleSettings>(s.Act, "m_settings");
                // Each skeleton is named after the act field it fills, which lets the loop below
                // assign every one with Set by its own name.
                var skeletons = new[] { "m_leftHandAnim", "m_rightHandAnim", "m_playerAnim", "m_opponentAnim", "m_deckAnim_01", "m_deckAnim_02" }.Select(f => Drawn(s.Act, f)).ToArray();
                Dress(settings, 10, skeletons);
                foreach (var (skeleton, f) in skeletons.Select(k => (k, k.name))) Set(s.Act, f, skeleton);
                // Pack shuffles, single-card shuffles and injogs are all switched on.
                foreach (var rule in new[] { "m_allowPackShuffle", "m_allowSingleCardShuffle", "m_allowInjog" }) Set(s.Act, rule, Bool(true));
                Parts(s.Act);
                MiniCards(Get<UICardDeckDisplay>(s.Act, "m_shuffleDeckUI"));
                Set(s.Direction, "cards", ScriptableObject.CreateInstance<CardsVar>());
                Get<CardsVar>(s.Direction, "cards").value = deck;
            });

            // Holds the button for two frames, then waits 25 frames for the act's move to play
            // before the next input.
            void Tap(GamepadButton button)
            {
                pad.Press(button);
                stage.Frames(2);
                pad.Release(button);
                stage.Frames(25);
            }

            stage.Direction.Start();
            stage.Frames(5);
            // A pack carries the stack off, an injog marks where the cut goes, and packs shuffle off the rest.
            Tap(GamepadButton.DpadDown);
            Tap(GamepadButton.DpadRight);
            // Up to ten more packs are cut, stopping as soon as the handler records completion so
            // no press lands after the act has ended.
            for (int i = 0; i < 10 && stage.Handler.Completed == 0; i++) Tap(GamepadButton.DpadDown);
            stage.Frames(200);

            // The cut at the injog brings the stack back on top, in its order.
            Assert.Equal(stacked, Enumerable.Range(0, 5).Select(i => deck[i, true]));
            // The deck still holds 52 cards, so the shuffle lost none.
            Assert.Equal(52, deck.Count);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void IntroDeckUIAltWithOffsetTurnsTheStackedMiniCardsRoundByTheOffsetAndStopsTheDirection()
    {
        var deck = new Cards();
        deck.FreshDeck(true);
        // The expected result turns five cards, which matches the 5 passed here.
        var stack = new IndexedStackWithCustomDepthConstraint(0, new CardConstraint(CardValue.Ace, Suit.Diamonds), 5);
        var stage = Play<IntroShuffleUIAltAct>("IntroDeckUIAltWithOffset", s =>
        {
            var settings = Get<IntroShuffleUISettings>(s.Act, "m_settings");
            settings.m_cardMoveSpeed = 0.1f;
            settings.bottomScale = 0.5f;
            Parts(s.Act);
            var display = Get<UICardDeckDisplay>(s.Act, "m_bottomUiDisplay");
            MiniCards(display);
            Set(s.Direction, "cards", ScriptableObject.CreateInstance<CardsVar>());
            Get<CardsVar>(s.Direction, "cards").value = deck;
            Set(s.Direction, "stackConstraints", new StackConstraintsRef { _mode = RefMode.Constant, _constant = stack });
            // With an offset of 3 and five stacked cards, positions 3 to 7 are the ones expected
            // to turn round.
            Set(s.Direction, "offset", Int(3));
        });

        stage.Direction.Start();
        stage.Frames(10);
        // The cards move one after another, a tenth of a second each.
        Assert.Equal(0, stage.Handler.Completed);
        // Ten frames in, the act has not finished; after 20 more it has.
        stage.Frames(20);

        // The five cards from the offset on are the ones turned round, each set down at the bottom scale.
        var cards = Get<UICardDeckDisplay>(stage.Act, "m_bottomUiDisplay").GetTransforms();
        Assert.Equal(52, cards.Count);
        // Worked example: index 2 stays at scale 1, indices 3 through 7 are at 0.5, and index 8 is
        // back at 1, matching i >= 3 && i < 8.
        Assert.Equal(Enumerable.Range(0, 52).Select(i => i >= 3 && i < 8 ? 0.5f : 1f), cards.Select(c => c.localScale.x));
        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    /// <summary>The duel's mini scene: three skeletons with every player and opponent animation, one round of two moves
    /// whose last is a counter, two seconds a move, and the UI's prompts (high on north, middle on west, low on south,
    /// ready on east), stage labels and one win/lose indicator.</summary>
    static Stage<DuelAct> DuelStage(bool clumsy)
    {
        return Play<DuelAct>("Duel", s =>
        {
            ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
            var settings = Get<DuelSettings>(s.Act, "m_settings");
            var skeletons = new[] { "m_bgSkeleton", "m_playerSkeleton", "m_opponentSkeleton" }.Select(f => Skeleton(s.Act, f, new string[0])).ToArray();
            Dress(settings, 5, skeletons);
            var names = new List<string>();
            foreach (var f in new[] { "m_PlayerAnimations", "m_OpponentAnimations" })
            {
                // Every field of the player and opponent animation sets is named after its
                // settings field plus its own name, and each name is collected. The value is
                // written back because, if the set is a struct, GetValue returns a boxed copy and
                // changes to it would otherwise be lost.
                var animations = Field(typeof(DuelSettings), f).GetValue(settings);
                foreach (var a in animations.GetType().GetFields()) { a.SetValue(animations, f + a.Name); names.Add(f + a.Name); }
                Field(typeof(DuelSettings), f).SetValue(settings, animations);
            }
            foreach (var skeleton in skeletons)
            {
                Set(s.Act, skeleton.name, skeleton);
                // Each collected name is added as a half-second animation to the data of all three
                // skeletons, so any animation the act asks for exists on every one.
                skeleton.skeletonDataAsset.GetSkeletonData(true).Animations.AddRange(names.Select(n => new Spine.Animation(n, 0.5f)));
            }
            Set(s.Direction, "clumsyCutscene", clumsy);
            settings.m_HasCounterMoves = true;
            settings.m_PerMoveTime = 2f;
            // A single round of two moves whose last is a counter, with two seconds allowed per
            // move.
            settings.m_Rounds = new[] { new DuelSettings.RoundData { m_Length = 2, m_HasCounter = true } };
            Parts(s.Act);
            var ui = Get<DuelUI>(s.Act, "m_UIComponent");
            Set(ui, "m_HighInteraction", Prompt(ui, InputUIManager.Buttons.North));
            Set(ui, "m_MiddleInteraction", Prompt(ui, InputUIManager.Buttons.West));
            Set(ui, "m_LowInteraction", Prompt(ui, InputUIManager.Buttons.South));
            Set(ui, "m_ReadyInteraction", Prompt(ui, InputUIManager.Buttons.East));
            // The stage labels are speech labels.
            foreach (var label in new[] { "m_PrepareLabel", "m_AttackLabel" })
            {
                var go = new GameObject(label);
                go.SetActive(false);
                go.transform.SetParent(ui.transform);
                // Each label object stays inactive until its DuelSpeechLabel has been filled and
                // given parts.
                var speech = go.AddComponent<DuelSpeechLabel>();
                Fill(speech);
                Parts(speech);
                Set(ui, label, speech);
                go.SetActive(true);
            }
            // Only an endless duel shows its score.
            var score = new GameObject("endless score");
            score.SetActive(false);
            // The score object is created inactive and never activated, and because the field is
            // already set, Parts(ui, 1) does not replace it.
            Set(ui, "m_EndlessScoreUI", score.AddComponent<DuelEndlessScoreUI>());
            // Depth 1 also gives parts to the behaviours that Parts creates for the UI itself.
            Parts(ui, 1);
            var indicator = new GameObject("win lose");
            indicator.transform.SetParent(ui.transform);
            Set(ui, "m_WinLoseIndicators", new[] { indicator.AddComponent<DuelWinLoseIndicator>() });
            // The indicator's own fields, including the m_WonIcon image the winning test checks,
            // are filled here.
            Parts(Get<DuelWinLoseIndicator[]>(ui, "m_WinLoseIndicators")[0]);
        });
    }

    [Fact]
    public void DuelClumsyCutscenePreviewShowsTheSequenceThenLosesAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            // The pad is added, but no button is pressed in this test, so the outcome comes from
            // the clumsy cutscene alone.
            var stage = DuelStage(clumsy: true);
            var settings = Get<DuelSettings>(stage.Act, "m_settings");

            stage.Direction.Start();
            stage.Frames(45);
            // The opponent shows the sequence (the start and two strokes), then the player is disarmed at once.
            Assert.Equal(0, stage.Handler.Completed);
            stage.Frames(120);
            // The result is false, meaning the player lost, and the phase controller's "completed"
            // value reads "end".
            Assert.False(settings.m_ResultVar.value);
            Assert.Equal("end", Get<StringVar>(settings.techPhaseController, "completed").value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    /// <summary>The act's areas as the duel UI's prompts answer them on the gamepad.</summary>
    static GamepadButton DuelButton(DuelAct.Areas area) =>
        area == DuelAct.Areas.High ? GamepadButton.North : area == DuelAct.Areas.Medium ? GamepadButton.West : GamepadButton.South;

    [Fact]
    public void DuelPlayedOnTheGamepadRepeatsTheStrokeThenBreaksTheCounterWinsAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var stage = DuelStage(clumsy: false);
            var settings = Get<DuelSettings>(stage.Act, "m_settings");
            var ui = Get<DuelUI>(stage.Act, "m_UIComponent");
            var high = Get<Interactions.InteractionController>(ui, "m_HighInteraction");

            // The duel reads input quickly, so each tap holds for two frames and waits only two
            // frames more.
            void Tap(GamepadButton button)
            {
                pad.Press(button);
                stage.Frames(2);
                pad.Release(button);
                stage.Frames(2);
            }

            stage.Direction.Start();
            stage.Frames(5);
            // The ready prompt counts a press and its release.
            ui.ShowReady();
            stage.Frames(2);
            // Before any press, showing the ready prompt alone does not count as a click.
            Assert.False(ui.IsReadyClicked());
            Tap(GamepadButton.East);
            Assert.True(ui.IsReadyClicked());
            ui.HideReady();

            // The opponent shows the sequence (the start, a stroke and the counter), then the player's prompts open.
            for (int i = 0; i < 120 && !high.IsActive; i++) stage.Frames(1);
            Assert.True(settings.m_PlayerTurn.value);
            Assert.Equal(0, settings.m_CurrentMoveIndex.value);
            var sequence = Get<DuelAct.Areas[]>(stage.Act, "m_Sequence");
            // The sequence length matches the round's m_Length of 2: one stroke, then the counter.
            Assert.Equal(2, sequence.Length);

            // The first stroke is repeated; the prompts open again for the counter.
            Tap(DuelButton(sequence[0]));
            // Waits up to 60 frames for the move index to advance past the repeated stroke, and
            // the result is still a win at that point.
            for (int i = 0; i < 60 && settings.m_CurrentMoveIndex.value < 1; i++) stage.Frames(1);
            Assert.Equal(1, settings.m_CurrentMoveIndex.value);
            Assert.True(settings.m_ResultVar.value);
            for (int i = 0; i < 60 && !high.IsActive; i++) stage.Frames(1);
            Assert.True(high.IsActive);

            // The counter is met in another area than the opponent's: the player wins the duel.
            var other = new[] { DuelAct.Areas.High, DuelAct.Areas.Medium, DuelAct.Areas.Low }.First(a => a != sequence[1]);
            Tap(DuelButton(other));
            Assert.Equal(0, stage.Handler.Completed);
            stage.Frames(200);

            Assert.True(settings.m_ResultVar.value);
            // The counter is not marked as improper, and the first indicator's won icon is active.
            Assert.False(settings.m_CounteredImproperly.value);
            Assert.True(Get<UnityEngine.UI.Image>(Get<DuelWinLoseIndicator[]>(ui, "m_WinLoseIndicators")[0], "m_WonIcon").gameObject.activeSelf);
            Assert.Equal("end", Get<StringVar>(settings.techPhaseController, "completed").value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void PileUnpileStartedThenRiffledOnTheDpadKeepsTheTrackedCardsAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck(true);
            // Tracks five cards, the count asserted once the act ends.
            deck.Track(5, true);
            var stage = Play<PileUnpileAct>("PileUnpile", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<PileUnpileSettings>(s.Act, "m_settings");
                var skeletons = new[] { "m_leftHandSkeleton", "m_rightHandSkeleton", "m_shuffledDeckSkeleton" }.Select(f => Skeleton(s.Act, f, new string[0])).ToArray();
                Dress(settings, 4, skeletons);
                foreach (var skeleton in skeletons) Set(s.Act, skeleton.name, skeleton);
                // A card drops every tenth of a second while the stick is pushed right up.
                settings.m_controllerShuffleSpeedCurve = settings.m_touchShuffleSpeedCurve = settings.m_mouseShuffleSpeedCurve = AnimationCurve.Linear(0f, 0.1f, 1f, 0.1f);
                settings.m_automaticRiffleSpeed = 0.1f;
                // The start prompt answers South, which the test presses after 30 frames.
                Set(s.Act, "m_initIniteraction", Prompt(s.Act, InputUIManager.Buttons.South));
                Parts(s.Act);
                var display = Get<PileUnpileDeckDisplay>(s.Act, "m_deckDisplay");
                // The deck prefab is a plain Image without the fading border MiniCards uses.
                var card = new GameObject("Mini Card", typeof(RectTransform), typeof(UnityEngine.UI.Image));
                Set(display, "m_deckPrefab", card);
                Parts(display);
                Set(s.Direction, "cards", ScriptableObject.CreateInstance<CardsVar>());
                Get<CardsVar>(s.Direction, "cards").value = deck;
            });
            // The phase controller's "completed" value is fetched before the run, so the assertion
            // message can show how far the act got.
            var completed = Get<StringVar>(Get<PileUnpileSettings>(stage.Act, "m_settings").techPhaseController, "completed");

            stage.Direction.Start();
            stage.Frames(30);
            pad.Press(GamepadButton.South);
            stage.Frames(2);
            pad.Release(GamepadButton.South);
            stage.Frames(60);
            // Holding DpadUp for 150 frames drives the riffle until the deck is through.
            pad.Press(GamepadButton.DpadUp);
            stage.Frames(150);
            pad.Release(GamepadButton.DpadUp);
            stage.Frames(60);

            Assert.True(stage.Handler.Completed == 1, completed.value + string.Join("\n", stage.Errors));
            Assert.Equal(52, deck.Count);
            // The tracked count is read with the direction's cards variable passed in, and it
            // still finds all five marked cards.
            Assert.Equal(5, deck.TrackedCount(Get<CardsVar>(stage.Direction, "cards")));
            Assert.False(Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.Equal("end", completed.value);
            Assert.False(stage.Act.enabled);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void StackSingleCardShuffledOffInPacksDropsTheRestAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck(true);
            var stage = Play<SingleStackCardAct>("StackSingleCard", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<SingleStackCardSettings>(s.Act, "m_settings");
                var skeletons = new[] { "m_leftHandSkeleton", "m_rightHandSkeleton" }.Select(f => Skeleton(s.Act, f, new string[0])).ToArray();
                Dress(settings, 10, skeletons);
                foreach (var skeleton in skeletons) Set(s.Act, skeleton.name, skeleton);
                // With no stack to show, the hand stack display stays hidden.
                var ui = new GameObject("hand stack UI");
                ui.SetActive(false);
                ui.transform.SetParent(s.Act.transform);
                Set(s.Act, "handStackUI", ui.AddComponent<HandStackUIController>());
                Parts(s.Act);
                MiniCards(Get<UICardDeckDisplay>(s.Act, "m_shuffleDeck"));
                Set(s.Direction, "cards", ScriptableObject.CreateInstance<CardsVar>());
                Get<CardsVar>(s.Direction, "cards").value = deck;
                // Stolen cards are a constant empty set, for a table of four players.
                Set(s.Direction, "stolenCards", new CardsRef { _mode = RefMode.Constant, _constant = new Cards() });
                Set(s.Direction, "playerCount", Int(4));
            }, "finishedTechnique");
            var completed = Get<StringVar>(Get<SingleStackCardSettings>(stage.Act, "m_settings").techPhaseController, "completed");
            // The phase reached after each tap is recorded for the final checks and the failure
            // message.
            var phases = new List<string>();
            void Tap(GamepadButton button)
            {
                pad.Press(button);
                stage.Frames(2);
                pad.Release(button);
                stage.Frames(25);
                phases.Add(completed.value);
            }

            stage.Direction.Start();
            stage.Frames(5);
            // Up to ten packs are cut, stopping once the handler records completion.
            for (int i = 0; i < 10 && stage.Handler.Completed == 0; i++) Tap(GamepadButton.DpadDown);
            stage.Frames(100);

            Assert.True(stage.Handler.Completed == 1, string.Join(",", phases) + completed.value + string.Join("\n", stage.Errors));
            // Each press of the d-pad down cuts off a pack, until one would reach the end of the deck.
            Assert.All(phases.Take(phases.Count - 1), p => Assert.Equal("pack-shuffle", p));
            Assert.True(phases.Count > 1);
            Assert.Equal(52, deck.Count);
            Assert.Equal("end", completed.value);
            Assert.False(stage.Act.enabled);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }
}
