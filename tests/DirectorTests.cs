// Director: sequences of directions run by the DirectorController, their branches, stops and resumes
// after a snapshot; techniques' directions run their acts on the active mini scene.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DirectorSystem;
using Save;
using Spine;
using Spine.Unity;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs Sequence assets of DirectorSystem directions through a DirectorController and checks how
/// control moves from one direction to the next. Directions are ScriptableObject instances made
/// from a type name, with their serialized fields set by reflection, and joined by Transition
/// objects whose BoolRef conditions pick the next direction; a sequence begins at its
/// StartDirection. Snapshot tests write and read the director's state through SaveManager's private
/// methods inside SaveSystem save and load calls, then resume the saved directions on a new
/// controller. Card, winnings and technique tests drive single directions and read their results
/// back from vars, decks and the act's enabled flag.
/// </summary>
[Collection("Engine")]
public class DirectorTests
{
    /// <summary>
    /// Instance fields of any visibility, used for reflective lookups on the game's types.
    /// </summary>
    const BindingFlags All = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    static void SetField(object target, string field, object value)
    {
        // Walks from the runtime type up through each base class, because GetField on a derived
        // type does not return a base class's private fields; DeclaredOnly keeps each step to what
        // that class declares.
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, All | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, value); return; }
        }
        // Reached only when no class in the chain declares the field, so a misspelled name fails
        // here instead of leaving a default.
        throw new System.MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>A direction asset of the named DirectorSystem type, in the sequence, with its serialized fields.</summary>
    static Direction Dir(Sequence sequence, string type, params (string field, object value)[] fields)
    {
        var direction = (Direction)ScriptableObject.CreateInstance(typeof(Direction).Assembly.GetType("DirectorSystem." + type));
        direction.name = type;
        // Fields are set in the order given, before the direction is tied to its sequence.
        foreach (var (field, value) in fields) SetField(direction, field, value);
        // The resume test sorts directions by this Sequence link to resume one sequence's
        // directions after the other's.
        direction.Sequence = sequence;
        return direction;
    }

    /// <summary>
    /// A constant ref ignores any var, while Of reads its BoolVar each time the condition is
    /// checked, so changing the var before a start changes the branch.
    /// </summary>
    static BoolRef Const(bool value) => new BoolRef { _mode = RefMode.Constant, _constant = value };
    static BoolRef Of(BoolVar var) => new BoolRef { _mode = RefMode.Variable, _var = var };
    static FloatRef Const(float value) => new FloatRef { _mode = RefMode.Constant, _constant = value };

    /// <summary>Joins the directions in order, each leaving for the next when it stops.</summary>
    static void Chain(params Direction[] directions)
    {
        // For n directions this adds n - 1 transitions, so one direction or none adds nothing;
        // every link is named next and always holds.
        for (int i = 0; i + 1 < directions.Length; i++)
            directions[i].AddTransition(new Transition { name = "next", from = directions[i], to = directions[i + 1], condition = Const(true) });
    }

    static Sequence NewSequence(string name)
    {
        var sequence = ScriptableObject.CreateInstance<Sequence>();
        sequence.name = name;
        // Given an empty set list, so the sequence belongs to no SequenceSet.
        SetField(sequence, "m_IncludeInSets", new List<SequenceSet>());
        return sequence;
    }

    /// <summary>The host's save manager asset, after the start, saying whether a snapshot is loading.</summary>
    static SaveManager Saves(bool loadingSnapshot)
    {
        // The host's start runs first so SaveManager.Instance exists.
        TestKit.Started();
        LoadingSnapshot(SaveManager.Instance, loadingSnapshot);
        return SaveManager.Instance;
    }

    /// <summary>
    /// Writes through the private BoolVar the manager keeps for a loading snapshot; the field must
    /// already hold a BoolVar.
    /// </summary>
    static void LoadingSnapshot(SaveManager saves, bool value) =>
        ((BoolVar)typeof(SaveManager).GetField("m_IsLoadingSnapshot", All).GetValue(saves)).value = value;

    static DirectorController Controller(params Sequence[] startSequences)
    {
        // The object is active, so Awake runs inside AddComponent, before the lists below are
        // assigned; the start sequences take effect once a frame runs, as the tests assert after
        // RunFrame.
        var controller = new GameObject("Director").AddComponent<DirectorController>();
        SetField(controller, "m_StartSequences", startSequences.ToList());
        // No sequence can be resumed unless a test replaces this list, as the resumed-start test
        // does.
        SetField(controller, "m_ResumableSequences", new List<Sequence>());
        return controller;
    }

    class Counter : IGameEventListener
    {
        public int raised;
        public void OnEventRaised(GameEvent raisedEvent) => raised++;
    }

    static void Reset()
    {
        // Engine loop, registered resources and the static SaveManager instance are all cleared,
        // so no state from an earlier test in the collection reaches this one.
        EngineLoop.Reset();
        Resources.Clear();
        typeof(SaveManager).GetField("ms_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    }

    [Fact]
    public void StartSequenceRunsItsDirectionsInTurnToItsEnd()
    {
        Reset();
        // With no snapshot loading, the controller starts its start sequences normally.
        Saves(loadingSnapshot: false);
        var dealt = ScriptableObject.CreateInstance<BoolVar>();
        var sequence = NewSequence("Deal");
        var set = Dir(sequence, "SetBoolVar", ("var", dealt), ("value", Const(true)));
        var wait = Dir(sequence, "WaitForSeconds", ("waitDuration", Const(1f)));
        var exit = Dir(sequence, "ExitSequence");
        // set, then the one-second wait, then exit.
        Chain(set, wait, exit);
        sequence.StartDirection = set;
        var ended = new Counter();
        sequence.RegisterListener(ended);

        var controller = Controller(sequence);
        // In this 0.1 s frame the sequence runs SetBoolVar at once and stops at the wait.
        EngineLoop.RunFrame(0.1f);
        Assert.True(dealt.value);
        Assert.Same(wait, sequence.CurrentDirection);
        // At 0.6 s in, the one-second wait is not over, so the sequence is still running.
        EngineLoop.RunSeconds(0.5f);
        Assert.True(controller.IsSequenceRunning(sequence));

        // By 1.6 s the wait has passed and ExitSequence ends the sequence: no current direction,
        // and its listener hears the end once.
        EngineLoop.RunSeconds(1f);
        Assert.False(controller.IsSequenceRunning(sequence));
        Assert.Null(sequence.CurrentDirection);
        Assert.Equal(1, ended.raised);
    }

    [Fact]
    public void TransitionConditionChoosesTheBranch()
    {
        Reset();
        var toLeft = ScriptableObject.CreateInstance<BoolVar>();
        var wentLeft = ScriptableObject.CreateInstance<BoolVar>();
        var wentRight = ScriptableObject.CreateInstance<BoolVar>();
        var sequence = NewSequence("Fork");
        var fork = Dir(sequence, "Immediate");
        var left = Dir(sequence, "SetBoolVar", ("var", wentLeft), ("value", Const(true)));
        var right = Dir(sequence, "SetBoolVar", ("var", wentRight), ("value", Const(true)));
        var exit = Dir(sequence, "ExitSequence");
        // With toLeft true both transitions hold; the left one, added first, is the one followed,
        // so the order of AddTransition decides between conditions that both hold.
        fork.AddTransition(new Transition { name = "left", from = fork, to = left, condition = Of(toLeft) });
        fork.AddTransition(new Transition { name = "right", from = fork, to = right, condition = Const(true) });
        Chain(left, exit);
        Chain(right, exit);
        sequence.StartDirection = fork;
        var controller = Controller();
        EngineLoop.RunFrame();

        toLeft.value = true;
        // No direction here waits, so StartSequence runs the whole chain before it returns and the
        // asserts need no frame.
        controller.StartSequence(sequence);
        Assert.True(wentLeft.value);
        Assert.False(wentRight.value);
        Assert.False(controller.IsSequenceRunning(sequence));

        // The same sequence is started again after clearing the flags, so a finished sequence can
        // be restarted.
        wentLeft.value = false;
        toLeft.value = false;
        // With toLeft false only the always-true right transition holds.
        controller.StartSequence(sequence);
        Assert.False(wentLeft.value);
        Assert.True(wentRight.value);
    }

    [Fact]
    public void StoppedSequenceNoLongerFollowsItsDirections()
    {
        Reset();
        var go = ScriptableObject.CreateInstance<GameEvent>();
        var after = ScriptableObject.CreateInstance<BoolVar>();
        var sequence = NewSequence("Held");
        var hold = Dir(sequence, "HoldForEvent", ("continueAfter", go));
        var set = Dir(sequence, "SetBoolVar", ("var", after), ("value", Const(true)));
        Chain(hold, set);
        sequence.StartDirection = hold;
        var ended = new Counter();
        sequence.RegisterListener(ended);
        var controller = Controller();
        EngineLoop.RunFrame();
        controller.StartSequence(sequence);
        EngineLoop.RunFrame();

        // Stopped while HoldForEvent waits; the event raised afterwards must not move it on.
        controller.StopSequence(sequence);
        go.Raise();
        EngineLoop.RunFrame();

        Assert.False(controller.IsSequenceRunning(sequence));
        Assert.False(after.value);
        // A stop counts as an end: the listener is raised once.
        Assert.Equal(1, ended.raised);

        // Started twice, it runs once, and one stop ends it.
        controller.StartSequence(sequence);
        controller.StartSequence(sequence);
        controller.StopSequence(sequence);
        Assert.False(controller.IsSequenceRunning(sequence));
    }

    [Fact]
    public void SnapshotResumesTheDirectionsThatWereRunning()
    {
        Reset();
        var saves = Saves(loadingSnapshot: false);
        var go = ScriptableObject.CreateInstance<GameEvent>();
        var after = ScriptableObject.CreateInstance<BoolVar>();
        var sequence = NewSequence("Tavern");
        // The checkpoint passes straight on, so after the first frame the sequence sits on hold.
        var checkpoint = Dir(sequence, "Checkpoint", ("m_SaveID", "tavern"));
        var hold = Dir(sequence, "HoldForEvent", ("continueAfter", go));
        var set = Dir(sequence, "SetBoolVar", ("var", after), ("value", Const(true)));
        Chain(checkpoint, hold, set, Dir(sequence, "ExitSequence"));
        sequence.StartDirection = checkpoint;
        var controller = Controller(sequence);
        EngineLoop.RunFrame();
        Assert.Same(hold, sequence.CurrentDirection);

        // Director state is written between BeginSave and EndSave on the snapshot slot;
        // WriteDirector is private, so it is invoked by reflection.
        SaveSystem.BeginSave("snapshot");
        typeof(SaveManager).GetMethod("WriteDirector", All).Invoke(saves, null);
        SaveSystem.EndSave("snapshot");
        // Destroying the controller ends its sequences once the frame runs, as the null
        // CurrentDirection shows.
        Object.Destroy(controller.gameObject);
        EngineLoop.RunFrame();
        Assert.Null(sequence.CurrentDirection);

        // The scene loads again from the snapshot: its controller starts none of its start sequences and resumes the saved directions.
        LoadingSnapshot(saves, true);
        controller = Controller(sequence);
        EngineLoop.RunFrame();
        Assert.False(controller.IsSequenceRunning(sequence));
        var toResume = new HashSet<Direction>();
        SaveSystem.BeginLoad("snapshot");
        typeof(SaveManager).GetMethod("ReadDirector", All).Invoke(saves, new object[] { toResume });
        SaveSystem.EndLoad("snapshot");
        controller.ResumeDirections(toResume.ToArray());
        Assert.Same(hold, sequence.CurrentDirection);

        // The resumed hold behaves as before: the event moves it through SetBoolVar to
        // ExitSequence.
        go.Raise();
        EngineLoop.RunFrame();
        Assert.True(after.value);
        Assert.False(controller.IsSequenceRunning(sequence));
    }

    [Fact]
    public void AfterTheHostsStartMusicPlaysACheckpointsSnapshotLoadsBackAndAnAchievementReachesBothStores()
    {
        Reset();
        // Every scene and asset is registered before the host boots into the first scene, so the
        // later scene and snapshot loads find what they need.
        Host.Scenes.AddAll();
        Host.Scenes.AddAssets();
        Host.Boot.Start(Host.Scenes.First);
        // AudioClip.Create makes a mono clip of 441000 samples at 44100 Hz, ten seconds long.
        var theme = TestKit.Asset<Fentafen.Audio.MusicTrack>("Theme", ("m_Clip", AudioClip.Create("theme", 441000, 1, 44100, false)));
        var go = ScriptableObject.CreateInstance<GameEvent>();
        var after = ScriptableObject.CreateInstance<BoolVar>();
        var sequence = NewSequence("Tavern");
        var wait = Dir(sequence, "WaitForSeconds", ("waitDuration", Const(0.5f)));
        var hold = Dir(sequence, "HoldForEvent", ("continueAfter", go));
        // wait 0.5 s, Checkpoint, hold, set, exit; the checkpoint is reached within the one-second
        // run below.
        Chain(wait, Dir(sequence, "Checkpoint"), hold, Dir(sequence, "SetBoolVar", ("var", after), ("value", Const(true))), Dir(sequence, "ExitSequence"));
        sequence.StartDirection = wait;
        // The tavern scene is built by a callback that makes its controller, so each load of the
        // scene makes a new controller over the same sequence.
        UnityEngine.SceneManagement.SceneManager.AddScene("tavern", () => Controller(sequence));
        Fentafen.Audio.AudioManager.Music.Play(theme);
        UnityEngine.SceneManagement.SceneManager.LoadScene("tavern");
        EngineLoop.RunSeconds(1f);
        Assert.Same(theme, Fentafen.Audio.AudioManager.Music.Current);
        Assert.Same(hold, sequence.CurrentDirection);
        // Reaching the checkpoint wrote the snapshot save.
        Assert.True(SaveSystem.FileExists(SaveManager.SnapshotSaveID));

        // Loading the snapshot reloads the scene, resumes the held direction and the music saved with it.
        Fentafen.Audio.AudioManager.Music.Stop(0f);
        var loaded = 0;
        // Two seconds cover the scene reload and resume, and exactly one load completion is
        // expected.
        SaveManager.Instance.OnSnapshotLoadComplete += () => loaded++;
        SaveManager.Instance.Load();
        EngineLoop.RunSeconds(2f);
        Assert.Equal(1, loaded);
        Assert.Same(theme, Fentafen.Audio.AudioManager.Music.Current);
        Assert.Same(hold, sequence.CurrentDirection);
        go.Raise();
        EngineLoop.RunFrame();
        Assert.True(after.value);

        // An achievement with ID 1 and a TriggerAchievement that awards it; after one frame both
        // store managers list exactly that achievement.
        var achievement = TestKit.Asset<Achievements.Achievement>(null, ("m_ID", 1));
        TestKit.Make<Achievements.TriggerAchievement>("Award", ("m_Achievement", achievement));
        EngineLoop.RunFrame();
        Assert.Equal(new[] { achievement }, SteamManager.Instance.Triggered.ToArray());
        Assert.Equal(new[] { achievement }, GogGalaxyManager.Instance.Triggered.ToArray());
    }

    [Fact]
    public void ResumedStartSequenceWaitsForItsResumedSequenceWithoutStartingItAgain()
    {
        Reset();
        var saves = Saves(loadingSnapshot: false);
        var go = ScriptableObject.CreateInstance<GameEvent>();
        var done = ScriptableObject.CreateInstance<BoolVar>();
        var betPlaced = ScriptableObject.CreateInstance<BoolVar>();
        // Inner: bet sets betPlaced, then hold, then exit; outer: StartSequence of inner, then set
        // done. The snapshot is written while outer waits on StartSequence and inner on hold.
        var inner = NewSequence("Bet");
        var bet = Dir(inner, "SetBoolVar", ("var", betPlaced), ("value", Const(true)));
        inner.StartDirection = bet;
        var hold = Dir(inner, "HoldForEvent", ("continueAfter", go));
        Chain(bet, hold, Dir(inner, "ExitSequence"));
        var outer = NewSequence("Round");
        var start = Dir(outer, "StartSequence", ("sequenceToStart", inner));
        Chain(start, Dir(outer, "SetBoolVar", ("var", done), ("value", Const(true))));
        outer.StartDirection = start;
        var controller = Controller(outer);
        EngineLoop.RunFrame();
        SaveSystem.BeginSave("snapshot");
        typeof(SaveManager).GetMethod("WriteDirector", All).Invoke(saves, null);
        SaveSystem.EndSave("snapshot");
        Object.Destroy(controller.gameObject);
        EngineLoop.RunFrame();

        // Loading: the saved directions are read into the save manager's list, then resumed while it says so.
        betPlaced.value = false;
        // betPlaced was cleared just before, so if resuming reran inner from its start, the final
        // assert would find it true.
        LoadingSnapshot(saves, true);
        controller = Controller(outer);
        // Marks inner as resumable on this controller.
        SetField(controller, "m_ResumableSequences", new List<Sequence> { inner });
        EngineLoop.RunFrame();
        // The manager's own private set is used, and ReadDirector fills it with the saved
        // directions.
        var toResume = (HashSet<Direction>)typeof(SaveManager).GetField("m_DirectionsToResume", All).GetValue(saves);
        SaveSystem.BeginLoad("snapshot");
        typeof(SaveManager).GetMethod("ReadDirector", All).Invoke(saves, new object[] { toResume });
        SaveSystem.EndLoad("snapshot");
        var resuming = (BoolVar)typeof(SaveManager).GetField("m_IsResumingAfterLoad", All).GetValue(saves);
        // The resuming flag is true only around ResumeDirections; outer's StartSequence direction
        // then waits for inner without starting it again.
        resuming.value = true;
        // OrderBy on a bool puts false before true, so outer's directions resume first and inner's
        // last.
        controller.ResumeDirections(toResume.OrderBy(d => d.Sequence == inner).ToArray());
        resuming.value = false;
        Assert.Same(hold, inner.CurrentDirection);

        go.Raise();
        EngineLoop.RunFrame();
        // The event ends inner, outer's StartSequence sees that end and moves on to set done, and
        // bet never ran again.
        Assert.True(done.value);
        Assert.False(betPlaced.value);
        Assert.False(controller.IsSequenceRunning(inner));
    }

    [Fact]
    public void StartSequenceWaitsForTheSequenceItStartsToEnd()
    {
        Reset();
        var go = ScriptableObject.CreateInstance<GameEvent>();
        var done = ScriptableObject.CreateInstance<BoolVar>();
        var inner = NewSequence("Inner");
        var hold = Dir(inner, "HoldForEvent", ("continueAfter", go));
        Chain(hold, Dir(inner, "ExitSequence"));
        inner.StartDirection = hold;
        var outer = NewSequence("Outer");
        var start = Dir(outer, "StartSequence", ("sequenceToStart", inner));
        Chain(start, Dir(outer, "SetBoolVar", ("var", done), ("value", Const(true))));
        outer.StartDirection = start;
        var controller = Controller();
        EngineLoop.RunFrame();

        controller.StartSequence(outer);
        EngineLoop.RunFrame();
        // Outer stays on its StartSequence direction for as long as inner runs.
        Assert.True(controller.IsSequenceRunning(inner));
        Assert.Same(start, outer.CurrentDirection);

        go.Raise();
        EngineLoop.RunFrame();
        Assert.False(controller.IsSequenceRunning(inner));
        // Raising the event ends inner, and outer's next direction runs within the same frame.
        Assert.True(done.value);
    }

    [Fact]
    public void MultiDirectionFollowsTheFirstOfItsDirectionsToFinishAndStopsTheOthers()
    {
        Reset();
        var go = ScriptableObject.CreateInstance<GameEvent>();
        var byEvent = ScriptableObject.CreateInstance<BoolVar>();
        var byTime = ScriptableObject.CreateInstance<BoolVar>();
        var sequence = NewSequence("Race");
        var hold = Dir(sequence, "HoldForEvent", ("continueAfter", go));
        var wait = Dir(sequence, "WaitForSeconds", ("waitDuration", Const(1f)));
        Chain(hold, Dir(sequence, "SetBoolVar", ("var", byEvent), ("value", Const(true))));
        Chain(wait, Dir(sequence, "SetBoolVar", ("var", byTime), ("value", Const(true))));
        // hold and wait start together, each with its own chain; only the branch of whichever
        // finishes first is followed.
        var multi = Dir(sequence, "MultiDirection", ("directionsToRun", new List<Direction> { hold, wait }));
        sequence.StartDirection = multi;
        var controller = Controller();
        EngineLoop.RunFrame();

        controller.StartSequence(sequence);
        // By 1.5 s the one-second wait has finished first, so its branch set byTime.
        EngineLoop.RunSeconds(1.5f);
        go.Raise();
        // The event raised afterwards finds hold already stopped, so byEvent stays false.
        EngineLoop.RunFrame();

        Assert.True(byTime.value);
        Assert.False(byEvent.value);
    }

    [Fact]
    public void ConditionalMultiDirectionRunsOnlyTheDirectionsWhoseConditionHolds()
    {
        Reset();
        var seen = ScriptableObject.CreateInstance<BoolVar>();
        var warned = ScriptableObject.CreateInstance<BoolVar>();
        var ignored = ScriptableObject.CreateInstance<BoolVar>();
        var sequence = NewSequence("Suspicion");
        var warn = Dir(sequence, "SetBoolVar", ("var", warned), ("value", Const(true)));
        var ignore = Dir(sequence, "SetBoolVar", ("var", ignored), ("value", Const(true)));
        Chain(warn, Dir(sequence, "ExitSequence"));
        // ConditionalDirection is nested in ConditionalMultiDirection, so the list type is built
        // with MakeGenericType and filled through IList.
        var entryType = typeof(Direction).Assembly.GetType("DirectorSystem.ConditionalMultiDirection+ConditionalDirection");
        var entries = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(entryType));
        // Entry order: warn under Of(seen), then ignore under an always-true condition.
        foreach (var (condition, direction) in new[] { (Of(seen), warn), (Const(true), ignore) })
        {
            object entry = System.Activator.CreateInstance(entryType);
            entryType.GetField("condition").SetValue(entry, condition);
            entryType.GetField("direction").SetValue(entry, direction);
            entries.Add(entry);
        }
        var choose = Dir(sequence, "ConditionalMultiDirection", ("directions", entries));
        sequence.StartDirection = choose;
        var controller = Controller();
        EngineLoop.RunFrame();

        seen.value = true;
        controller.StartSequence(sequence);
        // With seen true, warned is set and ignored stays false, and the chain through
        // ExitSequence ends the sequence.
        Assert.True(warned.value);
        Assert.False(ignored.value);
        Assert.False(controller.IsSequenceRunning(sequence));

        warned.value = false;
        seen.value = false;
        controller.StartSequence(sequence);
        Assert.False(warned.value);
        // With seen false only the second entry's condition holds, so ignore runs instead.
        Assert.True(ignored.value);
    }

    [Fact]
    public void CardDirectionsDealAHandHoldingAtLeastMiniMaxOfOneSuit()
    {
        Reset();
        var deck = ScriptableObject.CreateInstance<CardsVar>();
        var hand = ScriptableObject.CreateInstance<CardsVar>();
        deck.value = new Cards();
        hand.value = new Cards();
        var sequence = NewSequence("Deal");
        // FreshDeck fills the deck var; DealCards then moves cards between the two vars through
        // variable-mode refs.
        var fresh = Dir(sequence, "FreshDeck", ("target", deck), ("shuffled", true));
        var deal = Dir(sequence, "DealCards", ("from", new CardsRef { _mode = RefMode.Variable, _var = deck }),
            ("to", new CardsRef { _mode = RefMode.Variable, _var = hand }), ("count", new IntRef { _constant = 5 }), ("miniMax", new IntRef { _constant = 4 }));
        Chain(fresh, deal, Dir(sequence, "ExitSequence"));
        sequence.StartDirection = fresh;
        var controller = Controller();
        EngineLoop.RunFrame();

        controller.StartSequence(sequence);

        Assert.False(controller.IsSequenceRunning(sequence));
        // Dealing 5 from a 52-card deck leaves 47.
        Assert.Equal(5, hand.value.Count);
        Assert.Equal(47, deck.value.Count);
        // miniMax 4: grouping the hand by suitIndex, the largest group holds at least four of the
        // five cards.
        Assert.True(hand.value.GroupBy(c => c.suitIndex).Max(g => g.Count()) >= 4);
        // Deck and hand together still hold 52 distinct ids, so dealing neither lost nor copied a
        // card.
        Assert.Equal(52, deck.value.Concat(hand.value).Select(c => c.id).Distinct().Count());
    }

    [Fact]
    public void MultiRiggedStackStopsOnceEveryDealtPlaceIsRiggedThoughItsConstraintsAskForMore()
    {
        Reset();
        var deck = ScriptableObject.CreateInstance<CardsVar>();
        deck.value = new Cards();
        deck.value.FreshDeck();
        // Constraint is a nested type, so both it and its List<> are made by reflection.
        var type = typeof(Direction).Assembly.GetType("DirectorSystem.MultiRiggedStack+Constraint");
        var constraints = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
        // Two constraints, each asking for 2 rigged cards, 4 in all.
        for (int i = 0; i < 2; i++)
        {
            var constraint = System.Activator.CreateInstance(type);
            SetField(constraint, "countToRig", new IntRef { _constant = 2 });
            SetField(constraint, "constraint", Const(true));
            constraints.Add(constraint);
        }
        var sequence = NewSequence("Rig");
        // Three cards are dealt, fewer than the 4 the constraints ask for, yet the sequence must
        // end rather than keep rigging.
        var rig = Dir(sequence, "MultiRiggedStack", ("deck", deck), ("countToDeal", new IntRef { _constant = 3 }), ("dealOffset", new IntRef { _constant = 0 }),
            ("dealStride", new IntRef { _constant = 2 }), ("rigCard", ScriptableObject.CreateInstance<CardVar>()), ("constraints", constraints));
        Chain(rig, Dir(sequence, "ExitSequence"));
        sequence.StartDirection = rig;
        var controller = Controller();
        EngineLoop.RunFrame();

        controller.StartSequence(sequence);

        Assert.False(controller.IsSequenceRunning(sequence));
        // Rigging moves cards but keeps all 52 distinct ones in the deck.
        Assert.Equal(52, deck.value.Select(c => c.id).Distinct().Count());
    }

    [Fact]
    public void DistributeDaubedCardsFinishesAndKeepsEveryCardOnADeckWithNoDaubedCards()
    {
        Reset();
        var deck = ScriptableObject.CreateInstance<CardsVar>();
        deck.value = new Cards();
        deck.value.FreshDeck();
        var talkers = new[] { ScriptableObject.CreateInstance<Talker>(), ScriptableObject.CreateInstance<Talker>() };
        // One seat per talker, each with its own hand var.
        var table = new TableData(talkers.Select(t => new TableData.Seat { hand = ScriptableObject.CreateInstance<CardsVar>(), talker = t }).ToArray());
        var sequence = NewSequence("Daub");
        // The deck is a fresh one, so the direction has to finish even though it finds no daubed
        // cards to hand out.
        var daub = Dir(sequence, "DistributeDaubedCards", ("cards", deck), ("table", new TableDataRef { _constant = table }),
            ("blackTarget", new TalkerRef { _constant = talkers[0] }), ("redTarget", new TalkerRef { _constant = talkers[1] }),
            ("handSize", new IntRef { _constant = 5 }), ("maxDaubedPairs", new IntRef { _constant = 2 }));
        Chain(daub, Dir(sequence, "ExitSequence"));
        sequence.StartDirection = daub;
        var controller = Controller();
        EngineLoop.RunFrame();

        controller.StartSequence(sequence);

        Assert.False(controller.IsSequenceRunning(sequence));
        // Distribution leaves all 52 distinct cards in the deck.
        Assert.Equal(52, deck.value.Select(c => c.id).Distinct().Count());
    }

    [Fact]
    public void AwardWinningsPaysTheWinnerTwiceTheBetAndKeepsTheNetProfit()
    {
        Reset();
        var won = ScriptableObject.CreateInstance<BoolVar>();
        var player = ScriptableObject.CreateInstance<IntVar>();
        var opponent = ScriptableObject.CreateInstance<IntVar>();
        var profit = ScriptableObject.CreateInstance<IntVar>();
        var sequence = NewSequence("Round");
        // A single bet of 10; playerWon is read from won each run, so flipping won between runs
        // picks the winner.
        var award = Dir(sequence, "AwardWinnings", ("playerWon", Of(won)), ("singleBetAmount", new IntRef { _constant = 10 }),
            ("playerMoney", player), ("opponentMoney", opponent), ("netProfit", profit), ("roundCount", ScriptableObject.CreateInstance<IntVar>()),
            ("ignoreSuspicion", true), ("invertAwardedWinnings", Const(false)));
        Chain(award, Dir(sequence, "ExitSequence"));
        sequence.StartDirection = award;
        var controller = Controller();
        EngineLoop.RunFrame();

        won.value = true;
        controller.StartSequence(sequence);
        // Win: player 0 + 2 × 10 = 20, opponent stays 0, net profit 0 + 20 − 10 = 10.
        Assert.Equal((20, 0, 10), (player.value, opponent.value, profit.value));

        won.value = false;
        controller.StartSequence(sequence);
        // Loss: opponent 0 + 20 = 20, player keeps 20, and profit falls by the bet, 10 − 10 = 0.
        Assert.Equal((20, 20, 0), (player.value, opponent.value, profit.value));
        Assert.False(controller.IsSequenceRunning(sequence));
    }

    // ---- Techniques: each direction runs its act on the active mini scene and waits for the act's finished event.

    /// <summary>The managers' assets, the suspicion system and the technique-finished event an act needs when it turns on.</summary>
    static (SuspicionSystem suspicion, SyncEvent finished) TechniqueSetup()
    {
        Reset();
        Host.Scenes.AddAssets();
        var suspicion = ScriptableObject.CreateInstance<SuspicionSystem>();
        SetField(suspicion, "suspicionContext", ScriptableObject.CreateInstance<SuspicionContextVar>());
        var finished = ScriptableObject.CreateInstance<SyncEvent>();
        finished.name = "Finished Technique";
        return (suspicion, finished);
    }

    /// <summary>The act on a mini scene made active, as a loaded technique prefab: fields set while inactive, the act itself off until run.</summary>
    static T Act<T>(SuspicionSystem suspicion, SyncEvent finished, params (string field, object value)[] fields) where T : Technique
    {
        var miniScene = new GameObject(typeof(T).Name);
        // Inactive while built, so the act's Awake runs with finishedTechnique, suspicionSystem
        // and the given fields already set.
        miniScene.SetActive(false);
        miniScene.AddComponent<MiniScene>();
        var act = miniScene.AddComponent<T>();
        SetField(act, "finishedTechnique", finished);
        SetField(act, "suspicionSystem", suspicion);
        foreach (var (field, value) in fields) SetField(act, field, value);
        // Disabled before activation, so waking the mini scene does not turn the act on; the
        // direction's run does, as DeckSquare checks through act.enabled.
        act.enabled = false;
        miniScene.SetActive(true);
        MiniSceneManager.ActiveMiniScene = miniScene;
        return act;
    }

    static SkeletonAnimation Skeleton(string name, float duration, params string[] animations)
    {
        var data = new SkeletonData { Name = name };
        data.AddBone("root");
        // duration doubles before each use: with 0.25 and three names the animations last 0.5, 1
        // and 2 s.
        foreach (var animation in animations) data.Animations.Add(new Spine.Animation(animation, duration *= 2));
        var go = new GameObject(name);
        go.SetActive(false);
        // Added while its object is inactive, so the component wakes with the data asset already
        // assigned.
        var skeleton = go.AddComponent<SkeletonAnimation>();
        skeleton.skeletonDataAsset = SkeletonDataAsset.CreateRuntimeInstance(data);
        go.SetActive(true);
        return skeleton;
    }

    /// <summary>A sequence running the technique's direction, then marking that it moved on.</summary>
    static (Sequence sequence, BoolVar movedOn) TechniqueSequence(string direction, params (string field, object value)[] fields)
    {
        var movedOn = ScriptableObject.CreateInstance<BoolVar>();
        var sequence = NewSequence(direction);
        var technique = Dir(sequence, direction, fields);
        // The technique direction is chained to a SetBoolVar, so movedOn turns true only after the
        // technique direction stops.
        Chain(technique, Dir(sequence, "SetBoolVar", ("var", movedOn), ("value", Const(true))));
        sequence.StartDirection = technique;
        return (sequence, movedOn);
    }

    [Fact]
    public void DeckSquareWaitsAtTheBarrierThenSquaresTheDeckAndFinishes()
    {
        var (suspicion, finished) = TechniqueSetup();
        var barrier = ScriptableObject.CreateInstance<StringVar>();
        // The phase controller gets its own barrier var, which this test sets and clears.
        var phases = TestKit.Asset<TechniquePhaseController>(null, ("barrier", barrier), ("completed", ScriptableObject.CreateInstance<StringVar>()));
        var act = Act<DeckSquareAct>(suspicion, finished, ("techPhaseController", phases),
            ("skeletonAnimation", Skeleton("deck", 0.25f, "injog", "outjog", "square")), ("injogOutjogSquareAnims", new[] { "injog", "outjog", "square" }));
        // The direction and the act share one finished event.
        var (sequence, movedOn) = TechniqueSequence("DeckSquare", ("finishedTechnique", finished));
        var controller = Controller();
        // The barrier is set before the start, so the technique halts at its first phase.
        barrier.value = "start";

        controller.StartSequence(sequence);
        EngineLoop.RunSeconds(2f);
        // After two seconds the act is running but held at the barrier, and the sequence has not
        // moved on.
        Assert.True(act.enabled);
        Assert.False(movedOn.value);

        // The dialogue lets the technique on past its first phase.
        phases.ClearBarrier();
        // Four seconds is longer than any of the 0.5, 1 and 2 s animations; by then the act is off
        // again and the sequence has moved on.
        EngineLoop.RunSeconds(4f);
        Assert.False(act.enabled);
        Assert.True(movedOn.value);
    }
}
