/*
 * Drives each card-table technique end to end on the engine loop. Play builds a mini scene holding
 * the named direction and its act, and the setup callback fills the act's and direction's fields
 * by name. Each test then starts the direction, steps frames, presses keys and reads back skeleton
 * animations, skins, transforms and shared variables. A direction counts as stopped when
 * stage.Handler.Completed reaches one, and every full run ends by requiring stage.Errors to be
 * empty. The Engine collection keeps these tests from running alongside each other's keyboard and
 * frame state, and the one test that hooks the loop unhooks it in a finally.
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
/// The techniques from the indiscreet deal to the wine spy: each direction runs its act on the active mini scene, the
/// act plays through over frames (with the player's input where it takes some), and the act's finished event stops
/// the direction.
/// </summary>
[Collection("Engine")]
public class TechniquesBTests
{
    /// <summary>
    /// A wine pour act on a child of the mini scene, with its four skeletons and its settings: the pour rate climbs
    /// from nothing at half lean to full at full lean, half a cup a second, and a cup under half full is too little.
    /// </summary>
    static WinePourAct WinePour(Component parent, SyncEvent finished)
    {
        var go = new GameObject("Wine Pour");
        go.transform.SetParent(parent.transform);
        var pour = go.AddComponent<WinePourAct>();
        // The pour sits on a child of the caller's act and starts disabled; the wine spy test
        // checks that starting the direction turns it on.
        pour.enabled = false;
        Fill(pour);
        // The pour is given the caller's finished event, the one the stage's direction stops on.
        Set(pour, "finishedTechnique", finished);
        Set(pour, "winePourLoopPlayer", go.AddComponent<Fentafen.Audio.PlaySfxWhileEnabled>());
        SuspicionMeter(pour);

        var settings = Get<WinePourSettings>(pour, "m_settings");
        // Linear from (0.5, 0) to (1, 1): a lean of 0.75 reads 0.5 off the curve, and any lean at
        // or below half reads 0 because the curve clamps outside its keys.
        settings.winePourRateCurve = AnimationCurve.Linear(0.5f, 0f, 1f, 1f);
        settings.baseWinePourSpeed = 0.5f;
        settings.inputSmoothingRate = 5f;
        // The wine spy test stops pouring at 0.7, above this 0.5, and expects a well-poured cup
        // rather than too little.
        settings.lowWineThreshold = 0.5f;
        settings.stoppedLeaningThreshold = Float(0.1f);
        settings.leanSensitivity = 100f;
        // With overflow counted as a mistake, a cup past 1 costs one suspicionPerMistake; the
        // overflow test pours to 1.01 and reads a suspicion of 0.25.
        settings.isOverflowMistake = true;
        settings.suspicionPerMistake = 0.25f;
        settings.wineStreamSkins = new[] { "thin", "steady", "gush" };
        settings.wineCupFillingAnim = "filling";
        settings.wineCupOverflowingAnim = "overflowing";
        settings.wineFillingUpSkin = "filling up";
        settings.wineStopSkin = "still";

        pour.pourAnim = "pour";
        // Only the player skeleton carries the pour animation and a BottleMouth bone; the opponent
        // gets no animations at all.
        Set(pour, "player", Skeleton(pour, "player", new[] { "pour" }, bones: new[] { "BottleMouth" }));
        Set(pour, "opponent", Skeleton(pour, "opponent", new string[0]));
        // The stream skeleton is built with exactly the three stream skins above as its skins.
        Set(pour, "wineStream", Skeleton(pour, "wine stream", new string[0], settings.wineStreamSkins));
        // The cup's animation and skin names match the settings filled in above, so each name the
        // act looks up exists on the skeleton.
        Set(pour, "wineCup", Skeleton(pour, "wine cup", new[] { "filling", "overflowing" }, new[] { "filling up", "still" }));
        return pour;
    }

    /// <summary>The player leans the bottle with the right arrow until the cup holds <paramref name="wine"/>, then lets go.</summary>
    static void PourUntil(WinePourSettings settings, float wine, Action frame)
    {
        // The right arrow is held for the whole pour. The wine target is checked before each frame
        // and at most 300 frames run, so a pour that never reaches the target still returns with
        // the key released.
        Keyboard.current.Press(Key.RightArrow);
        for (int i = 0; i < 300 && settings.wineAmount.value < wine; i++) frame();
        Keyboard.current.Release(Key.RightArrow);
    }

    // ---- Techniques ----

    [Fact]
    public void PlayerDealPlaysTheDealForTheTableAndStopsTheDirection()
    {
        // The name given to Play picks the direction, and the callback fills every field the act
        // reads before the test calls Start.
        var stage = Play<PlayerDealAct>("PlayerDeal", s =>
        {
            Set(s.Act, "dealAnims", new[] { "deal 3", "deal 4" });
            Set(s.Act, "skeletonAnimation", Skeleton(s.Act, "player", new[] { "deal 3", "deal 4" }));
            // With four players, the test expects the second deal anim, "deal 4", to be playing as
            // soon as Start returns.
            Set(s.Direction, "playerCount", Int(4));
        });
        var skeleton = Get<SkeletonAnimation>(stage.Act, "skeletonAnimation");

        stage.Direction.Start();
        Assert.True(stage.Act.enabled);
        Assert.Equal("deal 4", skeleton.AnimationState.GetCurrent(0).Animation.Name);
        // After 10 frames the deal is still running. By 40 frames it has ended, the act has
        // switched itself off and the direction has stopped exactly once.
        stage.Frames(10);
        Assert.Equal(0, stage.Handler.Completed);

        stage.Frames(30);
        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        // Joining the collected errors into the message makes a failure show each one.
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    [Fact]
    public void OpponentDealDressesTheDealerAndStopsTheDirectionWhenTheBodyIsDone()
    {
        var stage = Play<OpponentDealAct>("OpponentDeal", s =>
        {
            Set(s.Act, "bodyAnims", new[] { "body 3" });
            Set(s.Act, "handAnims", new[] { "hand 3" });
            Set(s.Act, "dealerSkin", "dealer");
            Set(s.Act, "dealerHandSkin", "dealer hand");
            Set(s.Act, "noCardDealtSkin", "no card");
            Set(s.Act, "body", Skeleton(s.Act, "body", new[] { "body 3" }, new[] { "dealer" }));
            Set(s.Act, "hand", Skeleton(s.Act, "hand", new[] { "hand 3" }, new[] { "dealer hand", "no card" }));
            Set(s.Direction, "playerCount", Int(3));
        });
        var hand = Get<SkeletonAnimation>(stage.Act, "hand");
        var dealerHand = hand.Skeleton.Data.FindSkin("dealer hand");
        // An attachment put on the dealer hand skin before Start lets the test find it again in
        // the displaySkin the act dresses the hand with. This shows that the dealer hand skin's
        // entries end up in that skin.
        dealerHand.SetAttachment(0, "hand", new Attachment("dealer's hand"));

        stage.Direction.Start();
        Assert.Equal("displaySkin", hand.Skeleton.Skin.Name);
        Assert.Equal("dealer's hand", hand.Skeleton.Skin.GetAttachment(0, "hand").Name);
        stage.Frames(10);
        Assert.Equal(0, stage.Handler.Completed);

        stage.Frames(30);
        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    [Fact]
    public void MoneyExchangeBetDropsTheBetsChipsThenWaitsBeforeStopping()
    {
        var stage = Play<MoneyDropAct>("MoneyExchangeBet", s =>
        {
            var settings = Get<MoneyDropSettings>(s.Act, "m_settings");
            settings.m_betSkin = new[] { "one chip", "two chips" };
            settings.m_betAnim = new[] { "drop one", "drop two" };
            // The curve runs from 1 at a bet of 0 to 2 at a bet of 4 and clamps past its keys. The
            // bet of 5 set below therefore reads 2, and the test expects the second drop anim,
            // "drop two".
            settings.m_moneyBetCurve = AnimationCurve.Linear(0f, 1f, 4f, 2f);
            // The half-second wait after the anim is why 24 frames are not yet enough and 54 are.
            settings.m_postAnimWait = 0.5f;
            Set(s.Act, "m_moneySkeletonData", Skeleton(s.Act, "money", settings.m_betAnim, settings.m_betSkin));
            Set(s.Direction, "betAmount", Int(5));
            Set(s.Direction, "allIn", Bool(false));
        });
        var money = Get<SkeletonAnimation>(stage.Act, "m_moneySkeletonData");

        stage.Direction.Start();
        Assert.Equal("drop two", money.AnimationState.GetCurrent(0).Animation.Name);
        stage.Frames(24);
        Assert.Equal(0, stage.Handler.Completed);

        stage.Frames(30);
        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    [Fact]
    public void WineSpyingShowsTheHandWhileThePlayerPoursAndStopsOnAGoodPour()
    {
        WinePourAct pour = null;
        var stage = Play<WineSpyAct>("WineSpying", s =>
        {
            // The pour hangs under the spy act and gets the stage's finished event; its leanAmount
            // then feeds the spy's own settings.
            pour = WinePour(s.Act, s.Finished);
            Set(s.Act, "winePour", pour);
            var settings = Get<WineSpySettings>(s.Act, "m_settings");
            settings.leanAmount = Float(Get<WinePourSettings>(pour, "m_settings").leanAmount);
            settings.leanThreshold = 0.5f;
            settings.windowTransitionDuration = 0.2f;
            settings.peakAnim = "peek";
            settings.idleAnim = "idle";
            // The spy skeleton gets card slots card01 to card05, one for each of the five cards
            // dealt into the spied hand below.
            Set(s.Act, "skeletonAnim", Skeleton(s.Act, "spy", new[] { "peek", "idle" }, cardSlots: Enumerable.Range(1, 5).Select(i => "card0" + i).ToArray()));
            foreach (var name in new[] { "window", "shown", "hidden" })
            {
                var t = new GameObject(name).transform;
                t.SetParent(s.Scene.transform);
                // Maps each object to its field: "window" to windowTransform, "shown" to
                // windowShownTransform and "hidden" to windowHiddenTransform.
                Set(s.Act, "window" + (name == "window" ? "Transform" : char.ToUpper(name[0]) + name.Substring(1) + "Transform"), t);
            }
            // Only the shown position is moved, to y 5, so a window at 5 can only have come from
            // the shown transform; the hidden one stays at the origin.
            Get<Transform>(s.Act, "windowShownTransform").position = new Vector3(0f, 5f, 0f);
            var deck = new Cards();
            deck.FreshDeck();
            var hand = new Cards();
            deck.DealTo(hand, 5);
            // As a constant reference, the direction's hand is exactly these five cards dealt from
            // a fresh deck.
            Set(s.Direction, "hand", new CardsRef { _mode = RefMode.Constant, _constant = hand });
        }, "finishedWineSpying");
        var pourSettings = Get<WinePourSettings>(pour, "m_settings");
        var window = Get<Transform>(stage.Act, "windowTransform");

        // Seeding the state with OverFlowed means the WellPoured read at the end can only come
        // from this run setting it.
        pourSettings.state.value = WinePourState.OverFlowed;

        stage.Direction.Start();
        Assert.True(pour.enabled);
        // Pouring to 0.7 holds the lean long enough for the window to reach the shown height of 5,
        // while the direction keeps running.
        PourUntil(pourSettings, 0.7f, () => stage.Frames(1));
        Assert.Equal(5f, window.position.y, 3);
        Assert.Equal(0, stage.Handler.Completed);

        // With the key released, the cup at about 0.7 lies between too little (0.5) and
        // overflowing (1). The pour ends well poured, disables itself and stops the direction.
        stage.Frames(300);
        Assert.Equal(WinePourState.WellPoured, pourSettings.state.value);
        Assert.False(pour.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    [Fact]
    public void AnOverflowingPourIsAMistakeThatRaisesSuspicion()
    {
        WinePourAct pour = null;
        var stage = Play<WineSpyAct>("WineSpying", s =>
        {
            pour = WinePour(s.Act, s.Finished);
            Set(s.Act, "winePour", pour);
            // With spyCards off, the spy act gets no skeleton or window objects; only the pour is
            // wired.
            Set(s.Direction, "spyCards", false);
        }, "finishedWineSpying");
        var pourSettings = Get<WinePourSettings>(pour, "m_settings");
        var suspicion = Get<FloatVar>(Get<SuspicionSystem>(pour, "suspicionSystem"), "suspicion");

        stage.Direction.Start();
        // 1.01 is just past a full cup, so the pour overflows before the key is let go.
        PourUntil(pourSettings, 1.01f, () => stage.Frames(1));
        stage.Frames(300);
        // The extra half second lets anything timed after the overflow run before the reads below.
        EngineLoop.RunSeconds(0.5f);

        Assert.Equal(WinePourState.OverFlowed, pourSettings.state.value);
        // One overflow is recorded, the technique is marked failed, and suspicion reads 0.25, one
        // suspicionPerMistake.
        Assert.Equal(1, pourSettings.overflowVar.value);
        Assert.True(Get<BoolVar>(pour, "failedTechniqueVar").value);
        Assert.Equal(0.25f, suspicion.value, 3);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    [Fact]
    public void StealDeckDropsTheDeckInTheWindowAndStopsOnceThePourAndTheWindowAreDone()
    {
        WinePourAct pour = null;
        var stage = Play<StealDeckAct>("StealDeck", s =>
        {
            pour = WinePour(s.Act, s.Finished);
            Set(s.Act, "winePour", pour);
            var settings = Get<StealDeckSettings>(s.Act, "m_settings");
            // Both the steal settings and the pour are given the stage's finished event.
            settings.finishedTechnique = s.Finished;
            settings.leanAmount = Float(Get<WinePourSettings>(pour, "m_settings").leanAmount);
            settings.leanThreshold = 0.5f;
            settings.windowTransitionDuration = 0.2f;
            settings.dropAnim = "drop";
            Set(s.Act, "skeletonAnim", Skeleton(s.Act, "thief", new[] { "drop", "retrieve" }));
            Set(s.Act, "retrieveAnim", "retrieve");
            foreach (var name in new[] { "windowTransform", "windowShownTransform", "windowHiddenTransform" })
            {
                var t = new GameObject(name).transform;
                t.SetParent(s.Scene.transform);
                Set(s.Act, name, t);
            }
            Get<Transform>(s.Act, "windowShownTransform").position = new Vector3(0f, 5f, 0f);
            // Stealing rather than returning is the case the test expects to show as the drop
            // anim.
            Set(s.Direction, "isStealing", Bool(true));
            Set(s.Direction, "isReturning", Bool(false));
        });
        var thief = Get<SkeletonAnimation>(stage.Act, "skeletonAnim");
        var window = Get<Transform>(stage.Act, "windowTransform");

        stage.Direction.Start();
        // Right after Start, the thief's skeleton is frozen with timeScale 0.
        Assert.Equal(0f, thief.timeScale);
        float top = 0f;
        bool dropped = false;
        // Each frame of the pour records the window's highest point and whether the drop was
        // playing at full speed; both are checked once the pour ends.
        PourUntil(Get<WinePourSettings>(pour, "m_settings"), 0.6f, () =>
        {
            stage.Frames(1);
            top = Mathf.Max(top, window.position.y);
            dropped |= thief.timeScale == 1f && thief.AnimationState.GetCurrent(0).Animation.Name == "drop";
        });
        stage.Frames(300);

        // The window reached the shown height while the player leaned, and after the pour and the
        // window's transitions finish it is back at the hidden transform's y of 0.
        Assert.Equal(5f, top, 3);
        Assert.True(dropped);
        Assert.False(pour.enabled);
        Assert.Equal(0f, window.position.y, 3);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    [Fact]
    public void IntroduceSuitCountsRaisesEachCardOfTheCommonestSuitThenStopsWhenTheActExits()
    {
        // Seven slots, each with its own key: six blanks plus the top card.
        string[] slots = { "Common/cardblank0", "Common/cardblank1", "Common/cardblank2", "Common/cardblank3", "Common/cardblank4", "Common/cardblank5", "TopCard" };
        string[] keys = { "Card 0", "Card 1", "Card 2", "Card 3", "Card 4", "Card 5", "TopCard" };
        var stage = Play<IntroduceSuitCountAct>("IntroduceSuitCounts", s =>
        {
            // Every field whose name starts with m_5 is set to its own name, and the player
            // skeleton gets animations with those names. The playing animation's name therefore
            // says which field the act chose.
            var animations = typeof(IntroduceSuitCountAct).GetFields(Fields).Where(f => f.Name.StartsWith("m_5")).ToList();
            foreach (var f in animations) f.SetValue(s.Act, f.Name);
            Set(s.Act, "m_initSkin", "cards");
            Set(s.Act, "m_playerSkeleton", Skeleton(s.Act, "player", animations.Select(f => f.Name).ToArray(), cardSlots: slots, cardKeys: keys));
            var hand = new Cards();
            // Five fives: Hearts at positions one, three and five, Spades at two and Clubs at
            // four. Hearts is the commonest suit, so cards 01, 03 and 05 should be raised, in that
            // order.
            foreach (var suit in new[] { Suit.Hearts, Suit.Spades, Suit.Hearts, Suit.Clubs, Suit.Hearts }) hand.Add(new Card(CardValue.Five, suit));
            Get<CardsVar>(s.Direction, "hand").value = hand;
        });
        var raised = new List<string>();
        var player = Get<SkeletonAnimation>(stage.Act, "m_playerSkeleton");
        // Watch runs after each late update and records each raise animation once, in the order it
        // is first seen.
        EngineLoop.AfterLateUpdate += Watch;
        void Watch()
        {
            var name = player.AnimationState.GetCurrent(0)?.Animation.Name;
            if (name != null && name.StartsWith("m_5CardUpper") && !raised.Contains(name)) raised.Add(name);
        }
        // The phase controller's completed variable gives the last phase the act reached.
        var completed = Get<StringVar>(Get<TechniquePhaseController>(stage.Act, "techPhaseController"), "completed");

        try
        {
            stage.Direction.Start();
            stage.Frames(150);
        }
        finally { EngineLoop.AfterLateUpdate -= Watch; }
        Assert.Equal(new[] { "m_5CardUpperCard_01", "m_5CardUpperCard_03", "m_5CardUpperCard_05" }, raised);
        // The phase reaches "end", but the direction does not stop until the act is exited, which
        // the test then does directly.
        Assert.Equal("end", completed.value);
        Assert.Equal(0, stage.Handler.Completed);

        stage.Act.ExitTechnique();
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    [Fact]
    public void IndiscreetDealsFiveRoundsToEveryHandAndStopsTheDirection()
    {
        var stage = Play<IndiscreetAct>("Indiscreet", s =>
        {
            var deals = new[] { "deal to 2" };
            var selfDeals = Enumerable.Range(1, 5).Select(i => "deal self " + i).ToArray();
            var dealt = Enumerable.Range(1, 5).Select(i => "dealt " + i).ToArray();
            Set(s.Act, "dealAnims", new[] { "deal to 1", "deal to 2", "deal to 3" });
            Set(s.Act, "dealSelfAnims", selfDeals);
            Set(s.Act, "dealtSkins", dealt);
            // The hands skeleton plays the deal-to and self-deal anims, wears the five dealt skins
            // and has a single blank card slot.
            Set(s.Act, "handsSkeletonAnim", Skeleton(s.Act, "hands", new[] { "deal to 1", "deal to 2", "deal to 3" }.Concat(selfDeals).ToArray(), dealt, cardSlots: new[] { "Common/cardblank" }, cardKeys: new[] { "cardblank" }));
            Set(s.Act, "bodySkeletonAnim", Skeleton(s.Act, "body", new[] { "deal to 1", "deal to 2", "deal to 3" }.Concat(selfDeals).ToArray()));
            var deck = new Cards();
            deck.FreshDeck();
            Set(s.Direction, "deck", new CardsRef { _mode = RefMode.Constant, _constant = deck });
            Set(s.Direction, "spiedHand", new CardsRef { _mode = RefMode.Constant, _constant = new Cards() });
            Set(s.Direction, "playerHand", new CardsRef { _mode = RefMode.Constant, _constant = new Cards() });
            Set(s.Direction, "otherHands", new List<CardsRef> { new CardsRef { _mode = RefMode.Constant, _constant = new Cards() }, new CardsRef { _mode = RefMode.Constant, _constant = new Cards() } });
        });
        var hands = Get<SkeletonAnimation>(stage.Act, "handsSkeletonAnim").Skeleton.Data;
        // Each dealt skin gets a card on the cardblank slot before Start.
        foreach (var skin in Get<string[]>(stage.Act, "dealtSkins")) hands.FindSkin(skin).SetAttachment(0, "cardblank", new Attachment("dealt card"));
        var direction = stage.Direction;
        var spied = Get<CardsRef>(direction, "spiedHand").value;
        var self = Get<CardsRef>(direction, "playerHand").value;
        var others = Get<List<CardsRef>>(direction, "otherHands").Select(r => r.value).ToList();

        direction.Start();
        // The first card goes to the spied hand as soon as Start returns, and the player's own
        // hand has its first card by 20 frames.
        Assert.Equal(1, spied.Count);
        stage.Frames(20);
        Assert.Equal(1, self.Count);
        Assert.Equal(0, stage.Handler.Completed);

        stage.Frames(200);
        // Five rounds to four hands (the spied hand, the player's and two others) take 20 cards,
        // leaving 32 of the fresh 52.
        Assert.Equal(new[] { 5, 5, 5, 5 }, new[] { spied.Count, self.Count, others[0].Count, others[1].Count });
        Assert.Equal(52 - 20, Get<CardsRef>(direction, "deck").value.Count);
        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    [Fact]
    public void OpponentPlayCardsShowsEachOpponentInTurnThenStopsTheDirection()
    {
        var stage = Play<OpponentPlayCardsAct>("OpponentPlayCards", s =>
        {
            // Each of the four opponent objects parents its own skeletons; the second opponent has
            // separate body and hands skeletons.
            var opponents = Enumerable.Range(1, 4).Select(i => new GameObject("opponent " + i)).ToArray();
            foreach (var o in opponents) o.transform.SetParent(s.Scene.transform);
            Set(s.Act, "m_opponents", opponents);
            Set(s.Act, "m_oppSkeleton_01", Skeleton(opponents[0].transform, "opponent 1", new[] { "play" }, cardSlots: new[] { "CardBlank" }));
            Set(s.Act, "m_oppSkeleton_02_body", Skeleton(opponents[1].transform, "opponent 2 body", new[] { "play body" }));
            Set(s.Act, "m_oppSkeleton_02_hands", Skeleton(opponents[1].transform, "opponent 2 hands", new[] { "play hands" }, cardSlots: new[] { "Common/cardblank" }, cardKeys: new[] { "cardblank" }));
            Set(s.Act, "m_oppSkeleton_03", Skeleton(opponents[2].transform, "opponent 3", new[] { "play" }, cardSlots: new[] { "Common/cardblank" }));
            Set(s.Act, "m_oppSkeleton_04", Skeleton(opponents[3].transform, "opponent 4", new[] { "play" }, cardSlots: new[] { "cardblank", "cardblank2", "cardblank3", "cardblank4" }, cardKeys: Enumerable.Repeat("cardblank", 4).ToArray()));
            // Each pair names an act field and the anim or skin name it gets.
            foreach (var (field, value) in new[] { ("m_oppAnim_01", "play"), ("m_oppAnim_02_body", "play body"), ("m_oppAnim_02_hands", "play hands"), ("m_oppAnim_03", "play"), ("m_oppAnim_04", "play"),
                ("m_opponentTwoSkin", "default"), ("m_opponentThreeSkin", "default"), ("m_opponentFourSkin", "default"), ("m_opponentTwoDealSkin", "cards"), ("m_opponentThreeDealSkin", "cards"),
                ("m_opponentFourCardOneSkin", "cards"), ("m_opponentFourCardTwoSkin", "cards"), ("m_opponentFourCardThreeSkin", "cards"), ("m_opponentFourCardFourSkin", "cards") })
                Set(s.Act, field, value);
            var deck = new Cards();
            deck.FreshDeck();
            Set(s.Direction, "deck", new CardsRef { _mode = RefMode.Constant, _constant = deck });
            Set(s.Direction, "playerCount", Int(4));
        });
        var opponents = Get<GameObject[]>(stage.Act, "m_opponents");
        var shown = new List<int>();

        stage.Direction.Start();
        // For up to 120 frames, stopping once the direction stops, the loop samples which opponent
        // objects are active before each step.
        for (int i = 0; i < 120 && stage.Handler.Completed == 0; i++)
        {
            var active = Enumerable.Range(0, 4).Where(o => opponents[o].activeSelf).ToList();
            // At most one opponent may be shown at a time, and each change of the shown one is
            // recorded, so the list gives the order of turns.
            Assert.True(active.Count <= 1);
            if (active.Count == 1 && (shown.Count == 0 || shown[shown.Count - 1] != active[0])) shown.Add(active[0]);
            stage.Frames(1);
        }

        Assert.Equal(new[] { 0, 1, 2, 3 }, shown);
        Assert.All(opponents, o => Assert.False(o.activeSelf));
        // The opponents playing their cards leave the deck at its full 52.
        Assert.Equal(52, Get<CardsRef>(stage.Direction, "deck").value.Count);
        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    [Fact]
    public void PickCardsTakesTheCardTheKeyPointsToUntilAllFourAreInHand()
    {
        var stage = Play<PickCardsAct>("PickCards", s =>
        {
            var picks = new[] { "m_pickUpCard_01", "m_pickUpCard_02", "m_pickUpCard_03", "m_pickUpCard_04" };
            // Every string field with a Spine attribute gets its own name, and the player skeleton
            // below is built with animations and skins of those names.
            foreach (var f in typeof(PickCardsAct).GetFields(Fields).Where(f => f.FieldType == typeof(string) && f.GetCustomAttribute<SpineAttributeBase>() != null))
                f.SetValue(s.Act, f.Name);
            Set(s.Act, "m_playerSkinOverride", true);
            Set(s.Act, "m_playerOverrideSkin", "cards");
            var player = Skeleton(s.Act, "player", new[] { "m_handIdleAnim", "m_handFinishAnim" }.Concat(picks).ToArray(),
                new[] { "m_emptyHandSkin", "m_cardHandSkin", "m_cardSkin", "m_card_01_Skin", "m_card_02_Skin", "m_card_03_Skin", "m_card_04_Skin" },
                cardSlots: new[] { "cardblank", "cardblank2", "cardblank3", "cardblank4", "cardblank6" }, cardKeys: Enumerable.Repeat("cardblank", 5).ToArray());
            var data = player.skeletonDataAsset.GetSkeletonData(false);
            var pickUp = new EventData("m_pickUpEvent");
            data.Events.Add(pickUp);
            // Each pick-up anim becomes half a second long, with m_pickUpEvent fired at 0.25
            // seconds, well inside the 30 frames a tap waits.
            foreach (var pick in picks) data.Animations[data.Animations.FindIndex(a => a.Name == pick)] = new Animation(pick, 0.5f, new Spine.Event(0.25f, pickUp));
            Set(s.Act, "m_playerSkeleton", player);
            // One prompt per face button: North, East, South and West.
            Set(s.Act, "m_nInteraction", Prompt(s.Act, InputUIManager.Buttons.North));
            Set(s.Act, "m_eInteraction", Prompt(s.Act, InputUIManager.Buttons.East));
            Set(s.Act, "m_sInteraction", Prompt(s.Act, InputUIManager.Buttons.South));
            Set(s.Act, "m_wInteraction", Prompt(s.Act, InputUIManager.Buttons.West));
        });
        var player = Get<SkeletonAnimation>(stage.Act, "m_playerSkeleton");
        var phases = new List<string>();
        var completed = Get<StringVar>(Get<TechniquePhaseController>(stage.Act, "techPhaseController"), "completed");
        // A tap holds the key for one frame, waits 30 frames for the pick to play and records the
        // phase left behind.
        void Tap(Key key)
        {
            Keyboard.current.Press(key);
            stage.Frames(1);
            Keyboard.current.Release(key);
            stage.Frames(30);
            phases.Add(completed.value);
        }

        stage.Direction.Start();
        stage.Frames(2);
        Tap(Key.E);
        // The second E tap leaves the phase at pick-card0, and the test still needs three more
        // distinct keys before the direction stops.
        Tap(Key.E);
        Assert.Equal(new[] { "pick-card0", "pick-card0" }, phases);
        Tap(Key.Space);
        Tap(Key.Q);
        // Three distinct cards are in hand here and the direction is still running; the fourth, on
        // Escape, completes it.
        Assert.Equal(0, stage.Handler.Completed);
        Tap(Key.Escape);

        Assert.Equal(new[] { "pick-card0", "pick-card0", "pick-card2", "pick-card3", "pick-card1" }, phases);
        // Thirty frames after the last pick the phase is "end", the act has disabled itself and
        // the direction has stopped once.
        stage.Frames(30);
        Assert.Equal("end", completed.value);
        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    [Fact]
    public void InverseThreeCardMonteDemonstratesTheSecretSwapThenStopsTheDirection()
    {
        var stage = Play<Inverse3CMAct>("InverseThreeCardMonte", s =>
        {
            // Every string field starting with left or right is set to its own name and becomes an
            // animation of the matching hand.
            var left = typeof(Inverse3CMAct).GetFields(Fields).Where(f => f.Name.StartsWith("left") && f.FieldType == typeof(string)).ToList();
            var right = typeof(Inverse3CMAct).GetFields(Fields).Where(f => f.Name.StartsWith("right") && f.FieldType == typeof(string)).ToList();
            foreach (var f in left.Concat(right)) f.SetValue(s.Act, f.Name);
            foreach (var skin in new[] { "queenSkin", "spadesSkin", "clubsSkin", "startSkin" }) Set(s.Act, skin, skin);
            var skins = new[] { "queenSkin", "spadesSkin", "clubsSkin", "startSkin" };
            Set(s.Act, "leftSkeletonAnim", Skeleton(s.Act, "left hand", left.Select(f => f.Name).ToArray(), skins));
            Set(s.Act, "rightSkeletonAnim", Skeleton(s.Act, "right hand", right.Select(f => f.Name).ToArray(), skins));
            foreach (var card in new[] { "cardA", "cardB", "cardC", "cardBackA", "cardBackB", "cardBackC" })
            {
                var go = new GameObject(card);
                go.transform.SetParent(s.Scene.transform);
                var renderer = go.AddComponent<SpriteRenderer>();
                // Each sprite is named after its card field, so the swap can be read off the
                // sprite names afterwards.
                renderer.sprite = Sprite.Create(null, new Rect(0f, 0f, 64f, 96f), Vector2.zero);
                renderer.sprite.name = card;
                Set(s.Act, card, renderer);
            }
            foreach (var prompt in new[] { "interactionA", "interactionB", "interactionC" }) Set(s.Act, prompt, Prompt(s.Act, InputUIManager.Buttons.South));
            // roundSettings is a list: one entry of its element type, with maxHandSpeed 1, is
            // added as the round 0 chosen below.
            var rounds = Field(typeof(Inverse3CMAct), "roundSettings");
            var round = Activator.CreateInstance(rounds.FieldType.GetGenericArguments()[0]);
            Set(round, "maxHandSpeed", 1f);
            ((System.Collections.IList)rounds.GetValue(s.Act)).Add(round);
            // Cheating and demonstrating the secret, without a guaranteed loss, is the path
            // expected to end in the demonstrate-secret phase.
            Set(s.Direction, "performCheat", Bool(true));
            Set(s.Direction, "round", Int(0));
            Set(s.Direction, "guaranteeLoss", Bool(false));
            Set(s.Direction, "demonstrateSecret", Bool(true));
        });
        var completed = Get<StringVar>(Get<TechniquePhaseController>(stage.Act, "techPhaseController"), "completed");
        var right = Get<SkeletonAnimation>(stage.Act, "rightSkeletonAnim");

        stage.Direction.Start();
        stage.Frames(60);
        // After 60 frames the demonstration is still running; by 180 frames it has stopped.
        Assert.Equal(0, stage.Handler.Completed);
        stage.Frames(120);

        // The cheat's swap: the left card shows what the middle one did, the middle the right's, the right the left's.
        Assert.Equal(new[] { "cardB", "cardC", "cardA" }, new[] { "cardA", "cardB", "cardC" }.Select(c => Get<SpriteRenderer>(stage.Act, c).sprite.name));
        Assert.Equal("queenSkin", right.Skeleton.Skin.Name);
        Assert.Equal("demonstrate-secret", completed.value);
        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    [Fact]
    public void MoneyExchangeCollectGivesThePlayerTheChipsOfALossTheyWanted()
    {
        var stage = Play<MoneyDropAct>("MoneyExchangeCollect", s =>
        {
            var settings = Get<MoneyDropSettings>(s.Act, "m_settings");
            settings.m_betSkin = new[] { "one chip" };
            // A flat curve at 1 and a single threshold of 1 leave one collect anim on each side to
            // choose from.
            settings.m_moneyBetCurve = AnimationCurve.Linear(0f, 1f, 4f, 1f);
            settings.m_collectAnimThresholds = new[] { 1 };
            settings.m_playerCollectAnim = new[] { "player collects" };
            settings.m_opponentCollectAnim = new[] { "opponent collects" };
            settings.m_preCollectAnimWait = 0.2f;
            settings.m_postAnimWait = 0.2f;
            Set(s.Act, "m_winCollectionSkin", "won");
            Set(s.Act, "m_opponentSkin", "lost");
            Set(s.Act, "m_moneySkeletonData", Skeleton(s.Act, "money", new[] { "player collects", "opponent collects" }, new[] { "one chip", "won", "lost" }));
            // A lost round with invertAwardedWinnings on is expected to play the player's collect
            // anim with the won skin, so the player takes the chips.
            Set(s.Direction, "roundResult", Bool(false));
            Set(s.Direction, "invertAwardedWinnings", Bool(true));
            Set(s.Direction, "surpriseLoseRound", Bool(false));
        });
        var money = Get<SkeletonAnimation>(stage.Act, "m_moneySkeletonData");
        // The attachment on the won skin is how the test sees that the money skeleton wears that
        // skin after Start.
        money.Skeleton.Data.FindSkin("won").SetAttachment(0, "chips", new Attachment("chips to the player"));

        stage.Direction.Start();
        Assert.Equal("player collects", money.AnimationState.GetCurrent(0).Animation.Name);
        Assert.Equal("chips to the player", money.Skeleton.Skin.GetAttachment(0, "chips").Name);
        // The 0.2-second waits before and after the anim leave it running at 20 frames and done by
        // 40.
        stage.Frames(20);
        Assert.Equal(0, stage.Handler.Completed);

        stage.Frames(20);
        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    /// <summary>The three card monte on its two hands, the cards and a beat prompt for each card, all on North.</summary>
    static Stage<ThreeCardMonteAct> ThreeCardMonte() =>
        Play<ThreeCardMonteAct>("ThreeCardMonte", s =>
        {
            var settings = Get<ThreeCardMonteSettings>(s.Act, "m_settings");
            // Every public string field of the settings gets its own name. Fields ending in Skin,
            // plus "opponent", become the hand skins, and fields starting with left or right
            // become that hand's animations.
            var names = typeof(ThreeCardMonteSettings).GetFields().Where(f => f.FieldType == typeof(string)).ToList();
            foreach (var f in names) f.SetValue(settings, f.Name);
            settings.m_rhythmSignalDuration = 1f;
            settings.suspicionPerMistake = 0.2f;
            settings.roundSettings.Add(new ThreeCardMonteSettings.RoundSettings { maxInteractionCount = 3 });
            Set(s.Act, "m_bettingOpponentSkin", "opponent");
            var skins = names.Where(f => f.Name.EndsWith("Skin")).Select(f => f.Name).Concat(new[] { "opponent" }).ToArray();
            foreach (var side in new[] { "left", "right" })
            {
                var hand = Skeleton(s.Act, side + " hand", names.Where(f => f.Name.StartsWith(side)).Select(f => f.Name).ToArray(), skins);
                var data = hand.skeletonDataAsset.GetSkeletonData(false);
                // Each drop anim fires a Mistake event and each grab a hide event (Hide_B on the
                // left, Hide_C on the right), at 0.25 seconds into a half-second anim.
                foreach (var (animation, name) in new[] { (side + "Drop", "Mistake"), (side + "Grab", side == "left" ? "Hide_B" : "Hide_C") })
                {
                    var e = new EventData(name);
                    data.Events.Add(e);
                    data.Animations[data.Animations.FindIndex(a => a.Name == animation)] = new Animation(animation, 0.5f, new Spine.Event(0.25f, e));
                }
                // Initialized only after the events and animations are swapped into the data.
                hand.Initialize(false);
                Set(s.Act, side + "SkeletonAnim", hand);
            }
            foreach (var card in new[] { "cardA", "cardB", "cardC", "cardBackA", "cardBackB", "cardBackC" })
            {
                var go = new GameObject(card);
                go.transform.SetParent(s.Scene.transform);
                Set(s.Act, card, go.AddComponent<SpriteRenderer>());
            }
            foreach (var beat in new[] { "interactionA", "interactionB", "interactionC", "interactionNormal", "interactionCheat", "interactionEast", "interactionWest" })
            {
                var go = new GameObject(beat);
                // Created inactive, so the interaction's start-up on activation already sees the
                // filled fields and the North button.
                go.SetActive(false);
                go.transform.SetParent(s.Scene.transform);
                var interaction = go.AddComponent<Interaction>();
                Fill(interaction);
                Set(interaction, "m_desiredButton", InputUIManager.Buttons.North);
                go.SetActive(true);
                Set(s.Act, beat, interaction);
            }
            // The press prompts for A, B and C are on North and the start prompt on South.
            foreach (var press in new[] { "interactionAPress", "interactionBPress", "interactionCPress" }) Set(s.Act, press, Prompt(s.Act, InputUIManager.Buttons.North));
            Set(s.Act, "startInteraction", Prompt(s.Act, InputUIManager.Buttons.South));
            var label = new GameObject("cheat label");
            label.transform.SetParent(s.Scene.transform);
            Set(s.Act, "cheatLabel", label);
            Set(s.Direction, "round", Int(0));
            Set(s.Direction, "explainCheat", Bool(false));
        });

    [Fact]
    public void ThreeCardMonteEndsOnAMissedBeatAsAMistakeThatRaisesSuspicion()
    {
        var stage = ThreeCardMonte();
        var settings = Get<ThreeCardMonteSettings>(stage.Act, "m_settings");
        var suspicion = Get<FloatVar>(Get<SuspicionSystem>(stage.Act, "suspicionSystem"), "suspicion");

        stage.Direction.Start();
        // Twenty frames in, Space opens the round, and 20 frames later the right hand is in its
        // initial grab.
        stage.Frames(20);
        Keyboard.current.Press(Key.Space);
        stage.Frames(1);
        Keyboard.current.Release(Key.Space);
        stage.Frames(20);
        Assert.Equal("rightInitialGrab", Get<SkeletonAnimation>(stage.Act, "rightSkeletonAnim").AnimationState.GetCurrent(0).Animation.Name);
        Assert.Equal(0, stage.Handler.Completed);

        // The player lets the beat pass.
        stage.Frames(30);
        // The extra half second lets the missed beat be judged and the act close.
        EngineLoop.RunSeconds(0.5f);

        Assert.True(settings.hasMadeRhythmMistake.value);
        Assert.True(Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
        // One missed beat is one mistake: suspicion reads 0.2, the monte's suspicionPerMistake.
        Assert.Equal(0.2f, suspicion.value, 3);
        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }

    [Fact]
    public void ThreeCardMonteOpensBsBeatWhenAIsPressedOnTheFrameItIsDue()
    {
        var stage = ThreeCardMonte();
        // A's interaction supplies the timer start and press flag read below.
        var a = Get<Interaction>(stage.Act, "interactionA");
        // A's beat is well timed from its opening on.
        Set(Get<ScriptableObject>(a, "m_settings"), "m_wellTimedWindow", 1f);

        stage.Direction.Start();
        stage.Frames(20);
        Keyboard.current.Press(Key.Space);
        stage.Frames(1);
        Keyboard.current.Release(Key.Space);
        while (!a.isActive) stage.Frames(1);
        // B's beat is due half a beat after A's opened; A is pressed on the frame that passes it.
        var startB = Get<float>(a, "m_timerStart") + 0.5f;
        while (Time.time + 1f / 30f <= startB) stage.Frames(1);
        // Frames run at 1/30 s. If A opened at 1.0, B is due at 1.5: the loop above steps to 1.5
        // and stops there, since 1.5 plus 1/30 passes it, so E is pressed on the frame that
        // crosses 1.5.
        Keyboard.current.Press(Key.E);
        stage.Frames(1);
        Keyboard.current.Release(Key.E);

        // A counts as pressed on that boundary frame, and B's beat is open.
        Assert.True(a.hasPressed);
        Assert.True(Get<Interaction>(stage.Act, "interactionB").isActive);
    }
}
