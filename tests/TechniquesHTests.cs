/*
 * Drives the false second deal on a two-seat table. Table sets the gamepad scheme, fills the
 * settings with animation and event names, builds hand and opponent skeletons, and adds one card
 * place, signal canvas and timing label per seat. It then gives the direction the deck, a constant
 * TableData and a deal count of one. The first test deals the second card to the opponent and the
 * top card to the player and checks hands, deck size, lower suspicion and perfect-only timing. The
 * second test turns on preview mode and checks that one push deals both seats with no more input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static TechniqueKit;
using Animation = Spine.Animation;
using SpineEvent = Spine.Event;

/// <summary>
/// The false second deal: its direction runs the act on the active mini scene, the player deals round a seated table
/// on the gamepad, and the act's finished event stops the direction.
/// </summary>
[Collection("Engine")]
public class TechniquesHTests
{
    /// <summary>
    /// Shot makes a Spine event 0.1 s into an animation. The drop animations built below last 0.3
    /// s, so "shoot" and "deal down" fire partway through each drop.
    /// </summary>
    static SpineEvent Shot(string name) => new SpineEvent(0.1f, new Spine.EventData(name));

    /// <summary>The player (first) and one opponent at the table, each with a card place and a timing label; the direction deals
    /// one card a seat from <paramref name="deck"/> into <paramref name="hands"/>.</summary>
    static void Table(Stage<FalseSecondDealAct> s, Cards deck, CardsVar[] hands)
    {
        ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
        var act = s.Act;
        var settings = Get<FalseSecondDealSettings>(act, "m_settings");
        settings.m_opponentIdleAnim = new[] { "idle" };
        settings.m_leftWaitAnim = "wait";
        settings.m_leftPushAnim = "push";
        settings.m_leftReleaseAnim = "release";
        settings.m_rightNoCardAnim = "no card";
        settings.m_rightHoldAnim = "hold";
        settings.m_rightGrabAnim = "grab";
        settings.m_rightDropAnim = "drop";
        settings.m_rightPlayerDropAnim = "player drop";
        // These two event names match the events that Shot puts into the drop and player drop
        // animations below.
        settings.m_shootEvent = "shoot";
        settings.m_dealDownEvent = "deal down";
        // One skin entry, with an empty talker list and the skin "default", stands for every
        // character.
        settings.m_characterSkinData = new List<FalseSecondDealSettings.CharacterSkinData> { new FalseSecondDealSettings.CharacterSkinData { characterName = new TalkerRef[0], skinName = "default" } };
        settings.m_interactionTime = 2f;
        settings.m_rotationSpeed = 0.1f;
        settings.m_tossSpeed = 0.1f;
        settings.m_animationAcceleration = 1f;
        settings.m_perfectSuspicionReduction = 0.1f;
        settings.m_mistakeSuspicion = 0.2f;

        Set(act, "m_leftHandSkeleton", Skeleton(act, "left hand", new[] { "wait", "push", "release" }));
        // The right hand is built with three animations. The two drop animations are added after,
        // so they can carry the shoot and deal-down events.
        var right = Skeleton(act, "right hand", new[] { "no card", "hold", "grab" });
        right.Skeleton.Data.Animations.Add(new Animation("drop", 0.3f, Shot("shoot")));
        right.Skeleton.Data.Animations.Add(new Animation("player drop", 0.3f, Shot("deal down")));
        Set(act, "m_rightHandSkeleton", right);

        // The opponent's seat: its skeleton, name, portrait, and the place it is set at.
        var seat = new GameObject("opponent seat").transform;
        seat.SetParent(act.transform);
        var beat = new GameObject("beat").transform;
        beat.SetParent(act.transform);
        // Each per-opponent array has one entry for the single opponent. m_beat5Positions lists
        // the same beat transform twice.
        Set(act, "m_otherPlayersSkeleton", new[] { Skeleton(act, "opponent", new[] { "idle" }) });
        Set(act, "m_playerPositionTransforms", new[] { seat });
        Set(act, "m_opponentNamesText", new[] { Child<TMPro.TextMeshPro>(act, "name") });
        Set(act, "m_playerHeadDisplays", new[] { Child<SpriteRenderer>(act, "head") });
        Set(act, "m_beat5PlayerPositions", new[] { beat });
        Set(act, "m_beat5Positions", new[] { beat, beat });
        Parts(act);

        // Card places and timing labels for the player (first) and the opponent.
        var placements = (IList)Get<object>(act, "m_cardPlacementPositions");
        var type = placements.GetType().GetGenericArguments()[0];
        // Index 0 is the player and uses the act's own m_playerOrigin. Index 1 is the opponent,
        // whose origin is placed under the seat.
        var origins = new[] { Get<Transform>(act, "m_playerOrigin"), new GameObject("opponent origin").transform };
        origins[1].SetParent(seat);
        for (int i = 0; i < 2; i++)
        {
            var place = Activator.CreateInstance(type);
            var card = new GameObject("card " + i);
            card.transform.SetParent(act.transform);
            type.GetField("playerIndex").SetValue(place, i);
            type.GetField("cardPosition").SetValue(place, new List<GameObject> { card });
            type.GetField("originPosition").SetValue(place, origins[i]);
            placements.Add(place);
            var canvas = new GameObject("signal " + i);
            canvas.transform.SetParent(act.transform);
            // Each loop pass adds one signal canvas and one timing label next to the card place.
            // These lists keep one entry per seat, in seat order.
            Get<List<GameObject>>(act, "m_cardSignalCanvases").Add(canvas);
            var label = Child<TimingFeedbackController>(act, "label " + i);
            Parts(label);
            Get<List<TimingFeedbackController>>(act, "m_labels").Add(label);
        }

        Set(act, "m_interaction", Child<Interaction>(act, "interaction"));
        var start = Child<Interactions.InteractionController>(act, "start");
        // The start interaction gets an empty behaviour array.
        Set(start, "m_Behaviours", new Interactions.InteractionBehaviour[0]);
        Set(act, "m_initialInteraction", start);
        var ui = Child<FalseSecondDealerDeckDisplayUI>(act, "dealer deck");
        var prefab = new GameObject("card");
        prefab.AddComponent<SpriteRenderer>();
        Set(ui, "m_cardPrefab", prefab);
        Set(ui, "m_startPosition", ui.transform);
        Set(ui, "m_parentObject", ui.gameObject);
        Set(act, "m_falseSecondDeckUI", ui);

        var opponent = ScriptableObject.CreateInstance<Talker>();
        Fill(opponent);
        // The opponent's actor name is "King", which the first test later expects in the opponent
        // name text.
        opponent.actor.name = "King";
        var portrait = new Portrait { name = "neutral" };
        Set(portrait, "portraits", new List<Sprite> { Sprite.Create(null, new Rect(0f, 0f, 8f, 8f), Vector2.zero) });
        opponent.portraits.Add(portrait);
        // Seats follow the placements: the player first with hands[0], the opponent second with
        // hands[1].
        var table = new TableData(new[] { new TableData.Seat { hand = hands[0], talker = settings.m_playerTalkerRef }, new TableData.Seat { hand = hands[1], talker = opponent } });
        Get<CardsVar>(s.Direction, "hand").value = deck;
        Set(s.Direction, "tableData", new TableDataRef { _mode = RefMode.Constant, _constant = table });
        Set(s.Direction, "cardNumberToDeal", 1);
        Set(s.Direction, "overrideInitialPressSetting", true);
        Set(s.Direction, "overrideButtonDisplay", true);
    }

    [Fact]
    public void FalseSecondDealDealsTheSecondCardOnTheBeatToTheOpponentAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck();
            // The top card is the last element and the second card is the one before it. The test
            // expects these to land in the player's and the opponent's hands.
            var top = deck[deck.Count - 1];
            var second = deck[deck.Count - 2];
            var hands = new[] { ScriptableObject.CreateInstance<CardsVar>(), ScriptableObject.CreateInstance<CardsVar>() };
            foreach (var h in hands) h.value = new Cards();
            var stage = Play<FalseSecondDealAct>("FalseSecondDeal", s => Table(s, deck, hands));
            var suspicion = Get<SuspicionSystem>(stage.Act, "suspicionSystem");
            // Suspicion starts at 0.5, so the test can check later that a perfect deal lowers it.
            suspicion.SetSuspicion(0.5f);
            var settings = Get<FalseSecondDealSettings>(stage.Act, "m_settings");

            stage.Direction.Start();
            Assert.Equal("King", Get<TMPro.TextMeshPro[]>(stage.Act, "m_opponentNamesText")[0].text);
            stage.Frames(10);
            // East deals the second card, well inside the opponent's 2 s turn.
            pad.Press(GamepadButton.DpadRight);
            // East stays held until the opponent's hand gets a card, for up to 60 frames, and is
            // then released.
            for (int i = 0; i < 60 && hands[1].value.Count == 0; i++) stage.Frames(1);
            pad.Release(GamepadButton.DpadRight);
            stage.Frames(30);
            Assert.Equal(new[] { second }, hands[1].value);
            Assert.Equal(0, stage.Handler.Completed);

            // North deals the top card down to the player's own seat, which ends the deal.
            pad.Press(GamepadButton.DpadUp);
            stage.Frames(30);
            pad.Release(GamepadButton.DpadUp);
            stage.Frames(60);
            Assert.Equal(new[] { top }, hands[0].value);
            // Two cards have been dealt, one per seat, so 52 − 2 = 50 remain.
            Assert.Equal(50, deck.Count);
            // The deal must lower suspicion below its 0.5 start, keep onlyPerfectVar true and
            // record no rhythm failure.
            Assert.True(suspicion.Suspicion < 0.5f);
            Assert.True(settings.onlyPerfectVar.value);
            Assert.False(settings.hasFailedRhythm.value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }

    [Fact]
    public void FalseSecondDealPreviewDealsEverySeatACardOnItsOwnAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck();
            var hands = new[] { ScriptableObject.CreateInstance<CardsVar>(), ScriptableObject.CreateInstance<CardsVar>() };
            foreach (var h in hands) h.value = new Cards();
            // The same table is used with previewMode set on the direction before the act runs.
            var stage = Play<FalseSecondDealAct>("FalseSecondDeal", s => { Table(s, deck, hands); Set(s.Direction, "previewMode", true); });

            stage.Direction.Start();
            stage.Frames(10);
            // The first push starts the deal; the preview then deals round the table with no more input.
            pad.Press(GamepadButton.DpadUp);
            stage.Frames(5);
            pad.Release(GamepadButton.DpadUp);
            stage.Frames(120);
            Assert.Single(hands[0].value);
            Assert.Single(hands[1].value);
            // Each of the two seats takes one card, so 52 − 2 = 50 remain, and the direction still
            // completes once.
            Assert.Equal(50, deck.Count);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }
}
