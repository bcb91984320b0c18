// The game's systems through their own joins, and the host's start.
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Engine")]
public class SystemsTests
{
    [Fact]
    public void TheStartShowsTheSplashScreenThenReachesTheTitle()
    {
        EngineLoop.Reset();
        // Each run starts from a reset loop and emptied resources, then registers every scene and
        // the shared assets before booting into the first scene.
        Resources.Clear();
        Host.Scenes.AddAll();
        Host.Scenes.AddAssets();
        Host.Boot.Start(Host.Scenes.First);
        Assert.Equal(Host.Scenes.First, SceneManager.GetActiveScene().name);
        // The splash logo is taken to be the first CanvasGroup found; true includes inactive
        // objects, so it is found even before it shows.
        var logo = Object.FindObjectOfType<CanvasGroup>(true);
        float shown = 0f;
        // The watch records the highest alpha seen after each frame's LateUpdate, so a fade that
        // peaks and falls back before the title still counts.
        System.Action watch = () => { if (logo != null) shown = Mathf.Max(shown, logo.alpha); };
        EngineLoop.AfterLateUpdate += watch;
        // At most 600 frames may pass before the title scene is active; the finally detaches the
        // watch so later tests' frames don't call it.
        try { Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == Host.Scenes.Title, 600)); }
        finally { EngineLoop.AfterLateUpdate -= watch; }
        Assert.Equal(1f, shown);
        Assert.NotNull(InputManager.Instance);
        Assert.NotNull(Object.FindObjectOfType<ControlSchemeSwitcher>());
    }

    [Fact]
    public void TheErrorMonitorShowsAnErrorOnceOneIsLogged()
    {
        EngineLoop.Reset();
        Resources.Clear();
        Host.Scenes.AddAssets();
        Host.Boot.RunInitializers(RuntimeInitializeLoadType.AfterAssembliesLoaded);
        var gui = TestKit.Make<DebugGUI.DebugGUI>("Debug GUI");
        var monitor = TestKit.Make<DebugGUI.LastErrorMonitor>("Errors");
        // The monitor is parented under the overlay and must then report the overlay as its Owner.
        monitor.transform.SetParent(gui.transform);
        gui.State = DebugGUI.DebugGUI.States.Minimal;
        Assert.Same(gui, monitor.Owner);

        // A fresh Guid makes the message unique, so an error logged by any earlier test cannot
        // satisfy the check.
        var message = "Deck lost " + System.Guid.NewGuid();
        Debug.LogError(message);
        // Sync hands the current state to the monitor before its visibility is asked for.
        monitor.Sync(gui.State);

        Assert.True(monitor.GetIsVisible(gui.State));
        // The message may sit in either the first-error or the last-error field, so both are
        // joined and searched.
        Assert.Contains(message, TestKit.Get<string>(monitor, "m_FirstError") + TestKit.Get<string>(monitor, "m_LastError"));
        gui.State = DebugGUI.DebugGUI.States.Off;
    }

    /// <summary>The debug overlay as its scene holds it: the cheats and FPS monitors under it, the input manager's debug block as its block.</summary>
    static DebugGUI.DebugGUI Overlay(BoolVar win, BoolVar lose, out DebugGUI.CheatMonitor cheats)
    {
        var go = new GameObject("Debug GUI");
        // The object is inactive while it is wired, so DebugGUI wakes at the SetActive below with
        // its block var and both monitors already in place.
        go.SetActive(false);
        var gui = go.AddComponent<DebugGUI.DebugGUI>();
        // The block var is the one read from the input manager's private field, so the overlay and
        // the input manager hold the same var.
        TestKit.Set(gui, "m_BlockInput", TestKit.Get<BoolVar>(InputManager.Instance, "m_BlockInputForDebug"));
        // The cheat monitor's auto-win and auto-lose fields take the test's vars, so pressing its
        // buttons shows up as their values.
        cheats = TestKit.Make<DebugGUI.CheatMonitor>("Cheats", ("m_AutoWin", win), ("m_AutoLose", lose));
        cheats.transform.SetParent(go.transform);
        TestKit.Make<DebugGUI.FPSMonitor>("FPS").transform.SetParent(go.transform);
        go.SetActive(true);
        return gui;
    }

    static void Tap(UnityEngine.InputSystem.Key key)
    {
        // Press and release each get their own frame, so the press is seen and the next tap starts
        // from a released key.
        UnityEngine.InputSystem.Keyboard.current.Press(key);
        EngineLoop.RunFrame();
        UnityEngine.InputSystem.Keyboard.current.Release(key);
        EngineLoop.RunFrame();
    }

    [Fact]
    public void TheOverlayShowsOnItsKeyRunsTheFocusedButtonOnSubmitAndANewOverlayKeepsItsStateAndMonitors()
    {
        TestKit.Started();
        // Prefs are seeded before any overlay is built; the first overlay is expected to start
        // hidden from them.
        PlayerPrefs.SetInt("DebugGUI.State", (int)DebugGUI.DebugGUI.States.Off);
        PlayerPrefs.SetInt("DebugGUI.FPS", 1);
        var win = TestKit.Asset<BoolVar>();
        var lose = TestKit.Asset<BoolVar>();
        var gui = Overlay(win, lose, out var cheats);
        // The finally resets the keyboard, so no key still held when an assertion fails carries
        // into later tests.
        try
        {
            EngineLoop.RunFrame();
            // A submit made while hidden is the game's: it presses nothing (Win, the first control) once the overlay shows.
            Tap(UnityEngine.InputSystem.Key.Enter);
            // F3 is expected to take the overlay from Off straight to All.
            Tap(UnityEngine.InputSystem.Key.F3);
            Assert.Equal(DebugGUI.DebugGUI.States.All, gui.State);
            // Win still false shows that the Enter pressed while hidden was not replayed onto the
            // focused button.
            Assert.False(win.value);
            Assert.Same(gui, cheats.Owner);

            // The cheats' first row is Win then Lose: right moves the focus to Lose, and submit presses it.
            Tap(UnityEngine.InputSystem.Key.RightArrow);
            Tap(UnityEngine.InputSystem.Key.Enter);
            Assert.True(lose.value);
            Assert.False(win.value);

            Object.DestroyImmediate(gui.gameObject);
            gui = Overlay(win, lose, out cheats);
            Assert.True(gui.IsVisible);
            Assert.Same(gui, cheats.Owner);
            // A monitor switched off, as its menu toggle does, is saved off when the overlay hides, and a new hidden overlay keeps it off.
            gui.GetComponentInChildren<DebugGUI.FPSMonitor>().gameObject.SetActive(false);
            Tap(UnityEngine.InputSystem.Key.F3);
            Assert.False(gui.IsVisible);
            Object.DestroyImmediate(gui.gameObject);
            gui = Overlay(win, lose, out cheats);
            // F3 shows the new overlay; true in the lookup below is needed because the FPS
            // monitor's object is expected to be inactive.
            Tap(UnityEngine.InputSystem.Key.F3);
            Assert.False(gui.GetComponentInChildren<DebugGUI.FPSMonitor>(true).gameObject.activeSelf);
        }
        finally { UnityEngine.InputSystem.InputSystem.ResetDevice(UnityEngine.InputSystem.Keyboard.current); }
    }

    static UI.UIButton Button(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<UI.UIInteractable>();
        go.AddComponent<UI.UIPointable>();
        var button = go.AddComponent<UI.UIButton>();
        TestKit.Loaded(go);
        return button;
    }

    /// <summary>The betting dialog as its scene holds it (hidden), with the player's money var.</summary>
    static BettingUI Betting(out IntVar money, out IntVar spent, out UI.UIButton confirm, out UI.UIButton cancel)
    {
        // Each call resets the engine and registers the shared assets, so every betting test
        // builds its own world.
        EngineLoop.Reset();
        Host.Scenes.AddAssets();
        money = TestKit.Asset<IntVar>();
        money.value = 100;
        spent = TestKit.Asset<IntVar>();
        confirm = Button("Confirm");
        cancel = Button("Cancel");
        // Fields are wired by name as the scene would hold them; the repeat delay curve has a
        // single key, so it is a constant 0.5.
        var bet = TestKit.Make<BettingUI>("Betting UI",
            ("m_MoneyChangeComplete", TestKit.Asset<SyncEvent>()), ("m_AmountLabel", new GameObject("Amount").AddComponent<TMPro.TextMeshProUGUI>()),
            ("m_IncreaseButton", Button("Increase")), ("m_DecreaseButton", Button("Decrease")), ("m_ConfirmButton", confirm),
            ("m_ConfirmLabel", confirm.gameObject.AddComponent<Fentafen.Localisation.LocalisedText>()),
            ("m_CancelButton", cancel), ("m_TransactionResultVar", TestKit.Asset<BoolVar>()), ("m_TransactionAmountVar", TestKit.Asset<IntVar>()),
            ("m_MoneyVar", money), ("m_SpentVar", spent), ("m_RepeatDelayCurve", new AnimationCurve(new Keyframe(0f, 0.5f))),
            ("m_RefreshTriggers", new GameEvent[0]), ("m_DoubleDownShowable", new GameObject("Double Down").AddComponent<UI.UIShowable>()),
            ("m_ValueChangeButtons", new GameObject("Value Buttons")));
        bet.gameObject.SetActive(false);
        EngineLoop.RunFrame();
        return bet;
    }

    [Fact]
    public void ABetRaisedAndConfirmedTakesTheStakeAndAWinPaysThePot()
    {
        var bet = Betting(out var money, out var spent, out var confirm, out _);

        // Show starts the stake at 10 within 10 to 50 and returns the var that will hold the
        // result.
        var result = bet.Show(BettingUI.Preset, 10, isAdjustable: true, minimum: 10, maximum: 50);
        EngineLoop.RunFrame();
        // Increase is held for one frame and then released; the test expects that to raise the
        // stake by one step of 10.
        bet.IncreasePressed();
        EngineLoop.RunFrame();
        bet.IncreaseReleased();
        confirm.Click();

        Assert.True(result.value);
        // A stake of 20 is recorded as spent and leaves 100 − 20 = 80, and the dialog closes once
        // confirmed.
        Assert.Equal(20, spent.value);
        Assert.Equal(80, money.value);
        Assert.False(bet.gameObject.activeSelf);

        // The director pays out the round: the pot is twice the stake.
        var opponent = TestKit.Asset<IntVar>();
        var netProfit = TestKit.Asset<IntVar>();
        // The AwardWinnings direction is made by type name from the game's assembly, with its
        // fields set by name: a constant win and the stake read from the spent var.
        var award = (DirectorSystem.Direction)Host.Scenes.Asset(null, Host.Boot.Game.GetType("DirectorSystem.AwardWinnings"),
            ("playerWon", Ref<BoolRef>(true)), ("singleBetAmount", Ref<IntRef>(var: spent)), ("playerMoney", money),
            ("opponentMoney", opponent), ("netProfit", netProfit), ("roundCount", TestKit.Asset<IntVar>()), ("ignoreSuspicion", true));
        award.Start();
        // Paying 2 × 20 = 40 takes money from 80 to 120; the net profit expected is 20, and the
        // opponent's fresh var stays at 0.
        Assert.Equal(120, money.value);
        Assert.Equal(20, netProfit.value);
        Assert.Equal(0, opponent.value);
    }

    /// <summary>The suspicion system asset with its vars, on a fresh engine with the managers' assets.</summary>
    static SuspicionSystem Suspicion(out FloatVar suspicion, out GameEvent full, int segments = 4)
    {
        // Each call resets the engine; segments defaults to 4, and the slide curve is a constant
        // 0.5 s, well under the 1 s each test waits.
        EngineLoop.Reset();
        Host.Scenes.AddAssets();
        suspicion = TestKit.Asset<FloatVar>();
        full = TestKit.Asset<GameEvent>();
        var segmentCount = TestKit.Asset<IntVar>();
        segmentCount.value = segments;
        return TestKit.Asset<SuspicionSystem>(null,
            ("suspicion", suspicion), ("m_targetSuspicion", TestKit.Asset<FloatVar>()), ("segmentCount", segmentCount),
            ("suspicionFull", full), ("suspicionContext", TestKit.Asset<SuspicionContextVar>()), ("mistakeEvent", TestKit.Asset<GameEvent>()),
            ("suspicionSliding", TestKit.Asset<SyncEvent>()), ("slideTimeCurve", new AnimationCurve(new Keyframe(0f, 0.5f))),
            ("suspicionMessage", TestKit.Asset<StringVar>()), ("hideBar", TestKit.Asset<BoolVar>()), ("lockSuspicion", TestKit.Asset<BoolVar>()),
            ("useFreeplaySuspicion", TestKit.Asset<BoolVar>()));
    }

    [Fact]
    public void MistakesRaiseSuspicionAndPastTheLimitTheFullEventsListenerRuns()
    {
        var system = Suspicion(out var suspicion, out var full);
        int caught = 0;
        var response = new UnityEngine.Events.UnityEvent();
        response.AddListener(() => caught++);
        TestKit.Make<GameEventListener>("Caught", ("gameEvent", full), ("response", response));
        TestKit.Make<SuspicionController>("Suspicion", ("system", system));

        system.Mistake(0.4f);
        EngineLoop.RunSeconds(1f);
        // 0.4 is under the limit, so suspicion settles at 0.4 (to three decimals) and the full
        // event has not fired.
        Assert.Equal(0.4f, suspicion.value, 3);
        Assert.Equal(0, caught);

        system.Mistake(0.7f);
        EngineLoop.RunSeconds(1f);
        // 0.4 + 0.7 = 1.1 passes the limit; the value is expected to stop at 1 and the full event
        // to fire once.
        Assert.Equal(1f, suspicion.value, 3);
        Assert.Equal(1, caught);
    }

    [Fact]
    public void AnUnlockedStrategyIsOfferedAndTheChosenOneBecomesCurrent()
    {
        EngineLoop.Reset();
        Strategy MakeStrategy(int id) { var s = TestKit.Asset<Strategy>(); s.id = id; s.techniqueEntries = new Strategy.TechniqueEntry[0]; return s; }
        var option = TestKit.Asset<StrategyVar>();
        var current = TestKit.Asset<StrategyVar>();
        var strategies = new[] { MakeStrategy(1), MakeStrategy(2) };
        // Both unlock states start false; only the first of the two selection options is checked.
        var manager = TestKit.Asset<StrategyManager>("Strategy Manager",
            ("strategies", strategies), ("unlockStates", new bool[2]), ("unlockedStrategy", TestKit.Asset<StrategyVar>()),
            ("currentStrategy", current), ("strategySelectionOptions", new[] { option, TestKit.Asset<StrategyVar>() }),
            ("limboStrategies", new LimboStrategy[0]));
        Strategy announced = null;
        manager.StrategyUnlocked += s => announced = s;

        // Unlock takes the id, not the index: id 2 is strategies[1], which must be announced and
        // be the only one unlocked.
        manager.Unlock(2);
        Assert.Same(strategies[1], announced);
        Assert.True(manager.IsUnlocked(strategies[1]));
        Assert.False(manager.IsUnlocked(strategies[0]));

        // With one strategy unlocked, the first option is expected to offer it, and choosing that
        // option makes it current.
        manager.PopulateOptions();
        Assert.Same(strategies[1], option.value);
        manager.ChosenStrategyOption(option);
        Assert.Same(strategies[1], current.value);
    }

    [Fact]
    public void ASceneSwitchShowsTheLoadingScreenUntilTheSceneIsIn()
    {
        EngineLoop.Reset();
        Host.Scenes.AddAssets();
        SceneManager.AddScene("camp", () => new GameObject("Camp"));
        SceneManager.AddScene("tavern", () => new GameObject("Tavern"));
        SceneManager.LoadScene("camp");
        EngineLoop.RunFrame();
        var loading = TestKit.Get<BoolVar>(Scenes.SceneLoadManager.Instance, "m_IsLoadingScene");
        var shownRef = new BoolRef();
        // The showable's ref reads the loading var, and the same var, as a GameEvent, is its
        // trigger.
        TestKit.Set(shownRef, "mode", RefMode.Variable);
        TestKit.Set(shownRef, "var", loading);
        var screen = new GameObject("Loading Screen");
        screen.SetActive(false);
        var showable = screen.AddComponent<UI.UIShowable>();
        var trigger = screen.AddComponent<UI.UIShowableVarTrigger>();
        TestKit.Set(trigger, "m_Shown", shownRef);
        TestKit.Set(trigger, "m_Triggers", new GameEvent[] { loading });
        TestKit.Loaded(screen);
        // The screen is kept across the switch, so it can outlive the scene it covers.
        Object.DontDestroyOnLoad(screen);
        screen.SetActive(true);
        EngineLoop.RunFrame();
        Assert.False(showable.IsShown);

        var shownWhileLoading = false;
        // The flag latches true if the screen is ever shown while camp is still the active scene.
        System.Action watch = () => shownWhileLoading |= showable.IsShown && SceneManager.GetActiveScene().name == "camp";
        EngineLoop.AfterLateUpdate += watch;
        try
        {
            Scenes.SceneLoadManager.Instance.LoadScene("tavern");
            // Tavern must be active within 10 frames; one more frame lets the cleared flag reach
            // the screen.
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "tavern", 10));
            EngineLoop.RunFrame();
        }
        finally { EngineLoop.AfterLateUpdate -= watch; }
        Assert.True(shownWhileLoading);
        Assert.False(loading.value);
        Assert.False(showable.IsShown);
    }

    [Fact]
    public void PausingStopsGameTimeAndBlocksInputAndResumingRestoresBoth()
    {
        EngineLoop.Reset();
        Host.Scenes.AddAssets();
        var blockInput = TestKit.Asset<BoolVar>();
        var pause = TestKit.Make<PauseManager>("Pause Manager", ("m_BlockInput", blockInput));
        EngineLoop.RunFrame();

        // Two pauses are stacked with their priorities; the menu's is expected to win and name the
        // current pause.
        pause.Pause(PauseData.PauseMenuID, PauseData.PauseMenuPriority);
        pause.Pause(PauseData.ReminderExplanationID, PauseData.ReminderExplanationPriority);
        EngineLoop.RunFrame();
        // Game time is read once paused and must not move over a further second of frames, while
        // input stays blocked.
        var pausedAt = Time.time;
        EngineLoop.RunSeconds(1f);
        Assert.Equal(pausedAt, Time.time);
        Assert.True(blockInput.value);
        Assert.Equal(PauseData.PauseMenuID, pause.PauseID);

        // Lifting the menu pause leaves the reminder's, so the game stays paused under the
        // reminder's id.
        pause.Unpause(PauseData.PauseMenuID);
        EngineLoop.RunFrame();
        Assert.True(pause.IsPaused);
        Assert.Equal(PauseData.ReminderExplanationID, pause.PauseID);
        // With no pause left, the time scale is back to 1, and a second of frames advances game
        // time by more than 0.9 s.
        pause.Unpause(PauseData.ReminderExplanationID);
        EngineLoop.RunSeconds(1f);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Time.time > pausedAt + 0.9f);
        Assert.False(blockInput.value);
    }

    /// <summary>A reference as the inspector sets one: to a constant, or to a var.</summary>
    static TR Ref<TR>(object constant = null, Object var = null) where TR : new()
    {
        // A var, when given, puts the ref in Variable mode and is stored; otherwise the ref holds
        // the constant, so Ref<MapLocationRef>(inn) stores inn as a constant.
        var r = new TR();
        TestKit.Set(r, "mode", var != null ? RefMode.Variable : RefMode.Constant);
        if (var != null) TestKit.Set(r, "var", var); else TestKit.Set(r, "constant", constant);
        return r;
    }

    [Fact]
    public void AVisitToALocationIsRecordedAndItsMapNodeShowsItCompleted()
    {
        TestKit.Started();
        // The manager's vars are captured up front, so the assertions read the same objects that
        // SetMapVisit writes.
        var (currentLocation, currentVisit, revisit) = (SetMapVisitManager.Instance.currentLocation, SetMapVisitManager.Instance.currentVisit, SetMapVisitManager.Instance.revisit);
        var inn = TestKit.Location("inn", ("UnavailableIf", MapVisitResult.Won), ("MainScene", "inn_main"));

        // The visit's scene names its location and visit.
        TestKit.Make<SetMapVisit>("Set Map Visit", ("location", Ref<MapLocationRef>(inn)), ("visit", Ref<IntRef>(0)));
        Assert.Same(inn, currentLocation.value);
        Assert.False(revisit.value);

        // The director records the result of the current visit.
        var record = TestKit.Asset<DirectorSystem.UpdateMapLocationHistory>(null,
            ("m_MapLocation", Ref<MapLocationRef>(var: currentLocation)), ("m_Visit", Ref<IntRef>(var: currentVisit)));
        // The results field's enum type is taken from the field itself, so its value is set with
        // Enum.ToObject.
        var results = TestKit.Get<object>(record, "m_Results").GetType();
        TestKit.Set(record, "m_Results", System.Enum.ToObject(results, 1));
        record.Start();
        // One recorded win is expected for the inn's visit 0.
        Assert.Equal(1, MapManager.Instance.GetWinCount(inn, 0));

        // The map shows the location done.
        Sprite star = new Sprite(), available = new Sprite();
        var node = TestKit.Make<MapLocationUI>("Inn Node",
            ("locationData", inn), ("interaction", new GameObject("Interaction").AddComponent<Interaction>()),
            ("localisedMainName", new GameObject("Main").AddComponent<Fentafen.Localisation.LocalisedText>()),
            ("localisedLocationName", new GameObject("Location").AddComponent<Fentafen.Localisation.LocalisedText>()),
            ("icon", new GameObject("Icon").AddComponent<SpriteRenderer>()), ("selectionRing", new GameObject("Ring").AddComponent<SpriteRenderer>()),
            ("star", star), ("available", available), ("unavailable", new Sprite()));
        // Init is expected to succeed and give the icon the star sprite of a completed location.
        Assert.True(node.Init());
        Assert.Same(star, TestKit.Get<SpriteRenderer>(node, "icon").sprite);
    }

    [Fact]
    public void AVisitWithNoUnavailableFlagsCanBePlayed()
    {
        TestKit.Started();
        var cellar = TestKit.Location("cellar");

        Assert.False(MapManager.Instance.State.IsUnavailable(cellar));
    }

    static Journal.JournalPage Page(string name, out TMPro.TMP_Text title, out TMPro.TMP_Text pageLabel)
    {
        var titleGo = new GameObject(name + " Title");
        title = titleGo.AddComponent<TMPro.TextMeshProUGUI>();
        pageLabel = new GameObject(name + " Page Number").AddComponent<TMPro.TextMeshProUGUI>();
        // The title's text and its LocalisedText share one object, so the page's title is read
        // back from that text.
        var text = TestKit.Make<Journal.JournalText>(name + " Text", ("m_Title", titleGo.AddComponent<Fentafen.Localisation.LocalisedText>()), ("m_PageLabel", pageLabel));
        var showable = new GameObject(name + " Showable").AddComponent<UI.UIShowable>();
        TestKit.Loaded(showable.gameObject);
        return TestKit.Make<Journal.JournalPage>(name, ("m_Showable", showable), ("m_Text", text));
    }

    [Fact]
    public void AWonVisitAddsItsJournalEntryAndThePagesShowIt()
    {
        TestKit.Started();
        var inn = TestKit.Asset<MapLocation>(null, ("m_SaveID", "inn"));
        var entry = TestKit.Asset<Journal.JournalEntry>(null, ("m_SaveID", "inn_1"), ("m_TitleID", "JOURNAL_INN_TITLE"), ("m_Location", inn));
        TestKit.Set(Journal.JournalManager.Instance, "m_Entries", new System.Collections.Generic.List<Journal.JournalEntry> { entry });
        var state = Journal.JournalManager.Instance.State;

        // A win on visit 1 unlocks nothing; a win on visit 0 is expected to unlock the entry as
        // the first one.
        MapManager.Instance.State.RecordVisitWin(inn, 1);
        Assert.Equal(0, state.NumUnlocked);
        MapManager.Instance.State.RecordVisitWin(inn, 0);
        Assert.Same(entry, state.GetEntry(0));

        var pages = TestKit.Make<Journal.JournalPages>("Pages", ("m_FgPage", Page("Front", out _, out _)), ("m_BgPage", Page("Back", out var title, out var pageLabel)));
        // ShowEntry shows the entry as page 1 of the unlocked count, and a second of frames lets
        // it finish.
        pages.ShowEntry(state.GetEntry(0), 1, state.NumUnlocked);
        EngineLoop.RunSeconds(1f);
        Assert.Equal("JOURNAL_INN_TITLE", title.text);
        Assert.Equal("1/1", pageLabel.text);
    }

    [Fact]
    public void ALostRoundCollapsesSuspicionToItsSegmentAndALockHoldsIt()
    {
        // With 4 segments, each spans 0.25; 0.6 lies in the third, from 0.5 up to 0.75.
        var system = Suspicion(out var suspicion, out _, segments: 4);
        TestKit.Make<SuspicionController>("Suspicion", ("system", system));
        system.Mistake(0.6f);
        EngineLoop.RunSeconds(1f);

        // Collapsing drops the incomplete part of that segment, bringing 0.6 down to its start,
        // 0.5.
        system.CollapseIncompleteSegment();
        EngineLoop.RunSeconds(1f);
        Assert.Equal(0.5f, suspicion.value, 3);

        // With the lock set, a further 0.3 mistake must leave suspicion at 0.5.
        TestKit.Get<BoolVar>(system, "lockSuspicion").value = true;
        system.Mistake(0.3f);
        EngineLoop.RunSeconds(1f);
        Assert.Equal(0.5f, suspicion.value, 3);
    }

    [Fact]
    public void AQuietUnlockIsNotAnnouncedAndTogglingLocksItAgain()
    {
        EngineLoop.Reset();
        var strategy = TestKit.Asset<Strategy>();
        strategy.id = 7;
        var manager = TestKit.Asset<StrategyManager>(null,
            ("strategies", new[] { strategy }), ("unlockStates", new bool[1]), ("unlockedStrategy", TestKit.Asset<StrategyVar>()),
            ("currentStrategy", TestKit.Asset<StrategyVar>()));
        var announced = 0;
        manager.StrategyUnlocked += _ => announced++;

        // A silent unlock still unlocks but raises no StrategyUnlocked.
        manager.Unlock(7, silent: true);
        Assert.True(manager.IsUnlocked(strategy));
        Assert.Equal(0, announced);
        // Toggling an unlocked strategy locks it again, leaving no strategies unlocked.
        manager.ToggleLockedState(7);
        Assert.False(manager.IsUnlocked(strategy));
        Assert.Equal(0, manager.TotalUnlocked);
    }

    [Fact]
    public void TheSplashScreenRunsOnRealTimeWhileTheGameIsPaused()
    {
        EngineLoop.Reset();
        Host.Scenes.AddAll();
        SceneManager.LoadScene(Host.Scenes.First);
        EngineLoop.RunFrame();
        // With the time scale at 0, game time stands still; the splash must still reach the title
        // within 600 frames, so it has to run on unscaled time.
        Time.timeScale = 0f;
        var pausedAt = Time.time;
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == Host.Scenes.Title, 600));
        Assert.Equal(pausedAt, Time.time);
    }

    [Fact]
    public void ABetThePlayerCannotAffordCannotBeCancelledAndConfirmingItTakesNothing()
    {
        var bet = Betting(out var money, out var spent, out var confirm, out var cancel);

        // A fixed stake of 150 is more than the 100 the player holds.
        var result = bet.Show(BettingUI.Preset, 150, isAdjustable: false, minimum: 150);
        EngineLoop.RunFrame();
        Assert.False(cancel.gameObject.activeSelf);
        confirm.Click();

        // Confirming reports false and leaves money at 100 and spent at 0.
        Assert.False(result.value);
        Assert.Equal(100, money.value);
        Assert.Equal(0, spent.value);
    }
}
