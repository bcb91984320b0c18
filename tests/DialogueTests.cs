// Dialogue: variables set by a running dialogue land in the project's DialogueVariables, and a dialogue
// achievement fires on its line. The dialogue scene (controller, act, view, options) runs its nodes: lines reach the
// view with their talkers, a chosen option goes down its branch, commands run, and a director's dialogue waits on them.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Achievements;
using Fentafen.Localisation;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;
using Yarn;
using Yarn.Unity;

/// <summary>
/// Drives the game's dialogue code and checks what a maintainer can see from outside. The first two
/// tests check that Yarn variables land in ScriptableObject vars and that a line-ID achievement
/// fires. Load builds a fully wired dialogue scene under an inactive root, filling the view,
/// options, variable storage, act and controller by reflection before waking it, so each scene test
/// starts from the same state. Those tests start a node on the controller or through a director
/// direction, advance engine time, sometimes press Next through PressNext, and assert on the view's
/// text fields, the controller's vars or a completion count.
/// </summary>
[Collection("Engine")]
public class DialogueTests
{
    /// <summary>Stands where the dialogue UI stands: keeps each line and lets it through.</summary>
    class LineLog : DialogueUIBehaviour
    {
        /// <summary>
        /// Raw line texts in the order the runner delivered them; no view splits the speaker off,
        /// so each entry keeps its speaker prefix, as the expected "Sam: rich" shows.
        /// </summary>
        public readonly List<string> lines = new List<string>();
        /// <summary>
        /// Finishes at once, so the runner goes straight on to the next step of the node instead of
        /// waiting for input.
        /// </summary>
        public override IEnumerator RunLine(Line line) { lines.Add(line.text); yield break; }
        /// <summary>
        /// Always answers with the first option, so any options in a script take their first
        /// branch.
        /// </summary>
        public override IEnumerator RunOptions(Options optionsCollection, OptionChooser optionChooser) { optionChooser(0); yield break; }
        /// <summary>
        /// Commands are accepted and ignored here, so a script's commands matter only through what
        /// the runner and storage do themselves.
        /// </summary>
        public override IEnumerator RunCommand(Command command) { yield break; }
    }

    /// <summary>
    /// GetField here searches the target's own type and inherited public or protected fields, so a
    /// private field declared on a base class is not found and the call throws.
    /// </summary>
    static void SetField(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    /// <summary>Scene variables holding the given var under a name, as the inspector fills them.</summary>
    static DialogueVariables SceneVariables(string name, GenericVar var)
    {
        // The private entries list made by this constructor is where the inspector's rows live, so
        // appending to it is the only way to register a name.
        var variables = new DialogueVariables();
        // VarEntry is private and nested, so its type is looked up by name and instantiated
        // through Activator.
        var entryType = typeof(DialogueVariables).GetNestedType("VarEntry", BindingFlags.NonPublic);
        var entry = System.Activator.CreateInstance(entryType);
        SetField(entry, "name", name);
        SetField(entry, "var", var);
        // Relies on the constructor having made the list already; the entry is added only after
        // its name and var are set, so the list never holds a half-filled row.
        var entries = (IList)typeof(DialogueVariables).GetField("entries", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(variables);
        entries.Add(entry);
        return variables;
    }

    [Fact]
    public void VariableSetInDialogueIsReadBackThroughDialogueVariables()
    {
        // Resets the engine loop before any object is made, so this test begins on a fresh loop.
        EngineLoop.Reset();
        var gold = ScriptableObject.CreateInstance<IntVar>();
        var library = ScriptableObject.CreateInstance<DialogueVariableLibrary>();
        // The shared library is left empty, so $gold can resolve only through the scene-specific
        // entry and $met through neither set.
        library.variables = new DialogueVariables();

        var go = new GameObject("Dialogue");
        var storage = go.AddComponent<DialogueVariableInterface>();
        SetField(storage, "sharedVariableLibrary", library);
        // Binds the Yarn name, dollar sign included, to the IntVar, so the runner's reads and
        // writes of $gold go to gold.value.
        SetField(storage, "sceneSpecificVariables", SceneVariables("$gold", gold));
        var ui = go.AddComponent<LineLog>();
        var runner = go.AddComponent<DialogueRunner>();
        runner.variableStorage = storage;
        runner.dialogueUI = ui;
        // Traced: gold starts at 0 and the set makes it 0 + 5 = 5; $met becomes true; 5 >= 5 and
        // true selects the first branch, so only "Sam: rich" reaches LineLog.
        runner.AddScript("title: Start\n---\n<<set $gold to $gold + 5>>\n<<set $met to true>>\n<<if $gold >= 5 and $met>>\nSam: rich\n<<else>>\nSam: poor\n<<endif>>\n===\n");

        runner.StartDialogue("Start");
        // A single frame is enough for the asserts below because LineLog never waits, so nothing
        // holds the node between its steps.
        EngineLoop.RunFrame();

        Assert.Equal(5, gold.value);
        // $met has no entry in either variable set, yet it reads back true through the storage, so
        // names without a bound var are kept by the storage itself.
        Assert.True(storage.GetValue("$met").AsBool);
        Assert.Equal(new[] { "Sam: rich" }, ui.lines);
    }

    [Fact]
    public void DialogueAchievementIsAwardedOnlyOnItsLine()
    {
        EngineLoop.Reset();
        var lineID = ScriptableObject.CreateInstance<StringVar>();
        var achievement = ScriptableObject.CreateInstance<DialogueAchievement>();
        // The achievement compares the value of this StringVar with its listed line IDs.
        SetField(achievement, "m_DialogueLineID", lineID);
        // Only barkeep_07 counts; writing any other ID leaves awarded unchanged, as the barkeep_06
        // step asserts.
        SetField(achievement, "m_LineIDs", new List<string> { "barkeep_07" });
        int awarded = 0;
        achievement.Triggered += a => awarded++;
        // The asserts below check a non-matching ID, the matching ID, and the matching ID again
        // after OnDeactivated.
        achievement.OnActivated();

        // The counter is read straight after each write with no frame run, so the match is handled
        // synchronously inside the assignment.
        lineID.value = "barkeep_06";
        Assert.Equal(0, awarded);
        lineID.value = "barkeep_07";
        Assert.Equal(1, awarded);

        achievement.OnDeactivated();
        lineID.value = "barkeep_07";
        Assert.Equal(1, awarded);
    }

    /// <summary>The dialogue part of a scene as loaded: the controller with its act, one view and the options with two buttons.</summary>
    sealed class Scene
    {
        /// <summary>
        /// The scene's controller; tests start nodes on it and read its vars and events.
        /// </summary>
        public DialogueController controller;
        /// <summary>
        /// text holds the shown line and name the speaking talker's name, which is what the line
        /// tests compare.
        /// </summary>
        public TMP_Text text, name;
        /// <summary>
        /// The two option buttons in slot order: index 0 shows the script's first option and 1 its
        /// second.
        /// </summary>
        public UIButton[] buttons;
    }

    /// <summary>
    /// SetParent with false keeps the new child's local transform as created instead of preserving
    /// a world position.
    /// </summary>
    static T Child<T>(string name, Component parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// Made with an empty portraits list, so the mood test can add portraits to it later, and found
    /// again through Talker.GetTalkerByName.
    /// </summary>
    static Talker TalkerAsset(string name) =>
        TestKit.Asset<Talker>("Talkers/" + name, ("characterName", name), ("portraits", new List<Portrait>()));

    /// <summary>
    /// The host's assets after its start, the talkers, and the dialogue objects
    /// made under an inactive root that then wakes, as a loaded scene does; the node source is the controller's TextAsset, and
    /// <paramref name="localised"/> its English lines file (id, speaker and text by tabs).
    /// </summary>
    static Scene Load(string source, string localised = "")
    {
        // The host's start runs first so its shared assets exist when the dialogue components
        // wake.
        TestKit.Started();
        // The path pairs the English folder with the source name Tavern.yarn given to the
        // controller's TextAsset below; an empty string gives a lines file with no rows.
        Resources.Register("en/en.Tavern.yarn", new TextAsset(localised));
        // All three talkers exist before any node runs, since lines name their speakers and the
        // controller looks them up by name.
        TalkerAsset("player");
        TalkerAsset("Sam");
        TalkerAsset("Ada");

        var root = new GameObject("Dialogue");
        // Kept inactive while built: Unity holds back Awake and OnEnable of components on an
        // inactive object until it activates, so every field wired below is in place when they
        // run.
        root.SetActive(false);
        // The EventSystem sits under the root so it wakes with the rest, giving
        // EventSystem.current for the option test's submit.
        new GameObject("EventSystem").AddComponent<EventSystem>().transform.SetParent(root.transform);
        Child<UIScreenManager>("UIScreenManager", root.transform);
        var scene = new Scene();

        var view = Child<DialogueView>("View", root.transform);
        view.gameObject.AddComponent<UIShowable>();
        scene.text = Child<TextMeshProUGUI>("Text", view);
        scene.name = Child<TextMeshProUGUI>("Name", view);
        TestKit.Set(view, "m_Showable", view.GetComponent<UIShowable>());
        TestKit.Set(view, "m_DialogueText", scene.text);
        TestKit.Set(view, "m_LocalisedDialogueText", scene.text.gameObject.AddComponent<LocalisedText>());
        TestKit.Set(view, "m_NameText", scene.name);
        TestKit.Set(view, "m_LocalisedNameText", scene.name.gameObject.AddComponent<LocalisedText>());

        var options = Child<DialogueOptionsView>("Options", root.transform);
        var screen = Child<UIScreen>("Choices", options);
        TestKit.Set(screen, "m_PanelID", "Choices");
        var optionUIs = new List<DialogueOptionUI>();
        scene.buttons = new UIButton[2];
        for (int i = 0; i < 2; i++)
        {
            var option = Child<DialogueOptionUI>("Option " + i, screen);
            option.gameObject.AddComponent<UIInteractable>();
            scene.buttons[i] = option.gameObject.AddComponent<UIButton>();
            TestKit.Set(option, "m_Text", option.gameObject.AddComponent<TextMeshProUGUI>());
            TestKit.Set(option, "m_LocalisedText", option.gameObject.AddComponent<LocalisedText>());
            TestKit.Set(option, "m_Icon", option.gameObject.AddComponent<UnityEngine.UI.Image>());
            TestKit.Set(option, "m_Button", scene.buttons[i]);
            optionUIs.Add(option);
        }
        // The options view gets its screen and the option list in slot order, which is what lets
        // buttons[i] match the script's i-th option.
        TestKit.Set(options, "m_Screen", screen);
        TestKit.Set(options, "m_Buttons", optionUIs);

        var storage = Child<DialogueVariableInterface>("Variables", root.transform);
        var library = TestKit.Asset<DialogueVariableLibrary>();
        library.variables = new DialogueVariables();
        TestKit.Set(storage, "sharedVariableLibrary", library);
        // Both variable sets start empty, so every Yarn variable in these scripts is held by the
        // storage alone.
        TestKit.Set(storage, "sceneSpecificVariables", new DialogueVariables());

        var act = Child<DialogueAct>("Act", root.transform);
        TestKit.Set(act, "m_DialogueViews", new[] { view });
        TestKit.Set(act, "m_OptionsView", options);
        TestKit.Set(act, "m_DialogueViewID", TestKit.Asset<DialogueStyleVar>());
        // A new BoolRef left at its default mode and value.
        TestKit.Set(act, "m_HideBetweenTechPhases", new BoolRef());

        var controller = scene.controller = Child<DialogueController>("Controller", root.transform);
        controller.variableStorage = storage;
        controller.dialogueUI = act;
        // The name Tavern.yarn matches the lines file registered above, so a localised line can
        // find its row.
        controller.sourceText = new[] { new TextAsset(source) { name = "Tavern.yarn" } };
        // Each event and var the controller raises or writes gets its own new asset, so tests can
        // read dialogueEvent, dialogueLineID, objectiveText and the others back from the
        // controller.
        TestKit.Set(controller, "dialogueComplete", TestKit.Asset<SyncEvent>());
        TestKit.Set(controller, "m_blockGameplayInput", TestKit.Asset<BoolVar>());
        foreach (var e in new[] { "showDialogueUI", "showDialogueChoiceUI", "dialogueMoodChange" }) TestKit.Set(controller, e, TestKit.Asset<GameEvent>());
        foreach (var v in new[] { "dialogueEvent", "dialogueEventAlt", "dialogueLineID", "objectiveText", "tutorialPromptController" }) TestKit.Set(controller, v, TestKit.Asset<StringVar>());
        TestKit.Set(controller, "techniquePhaseController", TestKit.Asset<TechniquePhaseController>(null, ("barrier", TestKit.Asset<StringVar>()), ("completed", TestKit.Asset<StringVar>())));
        foreach (var v in new[] { "isDialogueShowing", "onlyWaitIfPassive", "hidePlayerMoney", "hideOpponentMoney", "hideCampMoney" }) TestKit.Set(controller, v, TestKit.Asset<BoolVar>());

        // Every object, inactive ones included, is reported as loaded before the root wakes, in
        // the order a loaded scene would see.
        foreach (var t in root.GetComponentsInChildren<Transform>(true)) TestKit.Loaded(t.gameObject);
        root.SetActive(true);
        // One frame lets the woken components run Start and a first update before any test starts
        // a node.
        EngineLoop.RunFrame();
        return scene;
    }

    /// <summary>A press of the dialogue's Next key (space), a frame down and a frame up.</summary>
    static void PressNext()
    {
        // Press and release fall on separate frames, so input code sees the key go down and then
        // come up.
        Keyboard.current.Press(Key.Space);
        EngineLoop.RunFrame();
        Keyboard.current.Release(Key.Space);
        EngineLoop.RunFrame();
    }

    [Fact]
    public void LinesReachTheViewInOrderWithTheirTalkers()
    {
        var scene = Load("title: Bar\n---\nSam: Deal me in.\nAda: Cut first.\n===\n");
        // Sam is passed as the default talker, but the asserted name follows each line's own
        // speaker, as Ada's line shows.
        scene.controller.StartDialogue("Bar", Talker.GetTalkerByName("Sam"));
        // Each line gets a second of engine time before the view's fields are read.
        EngineLoop.RunSeconds(1f);
        Assert.Equal(("Deal me in.", "Sam"), (scene.text.text, scene.name.text));

        PressNext();
        EngineLoop.RunSeconds(1f);
        Assert.Equal(("Cut first.", "Ada"), (scene.text.text, scene.name.text));
    }

    [Fact]
    public void AnOptionChosenInTheViewGoesDownItsBranch()
    {
        // Options are written as mood, colon, text; the buttons show only the text after the mood,
        // as the label assertion checks.
        var scene = Load("title: Bar\n---\nSam: Stay for a hand?\n-> positive: Deal me in.\n    Sam: Sit down.\n-> negative: Not tonight.\n    Sam: Suit yourself.\n===\n");
        scene.controller.StartDialogue("Bar", Talker.GetTalkerByName("Sam"));
        EngineLoop.RunSeconds(1f);
        // The first Next moves from Sam's question to the two options.
        PressNext();
        EngineLoop.RunSeconds(1f);
        Assert.Equal("Not tonight.", scene.buttons[1].GetComponent<TMP_Text>().text);

        // The choice goes through the EventSystem as a player's submit would: the second button is
        // selected, then submitted.
        EventSystem.current.SetSelectedGameObject(scene.buttons[1].gameObject);
        EventSystem.current.Submit();
        EngineLoop.RunSeconds(1f);
        // The second branch's reply shows, and the first branch's line never reaches the view.
        Assert.Equal("Suit yourself.", scene.text.text);
    }

    [Fact]
    public void ACommandRunsItsHandlerAfterTheLineBeforeIt()
    {
        var scene = Load("title: Bar\n---\nSam: Watch the deck.\n<<event deck-watched>>\nSam: Hm.\n===\n");
        scene.controller.StartDialogue("Bar", Talker.GetTalkerByName("Sam"));
        EngineLoop.RunSeconds(1f);
        // While Sam's first line shows, the command after it has not run, so dialogueEvent is
        // still unset.
        Assert.Null(scene.controller.dialogueEvent.value);

        PressNext();
        // Checked straight after PressNext with no extra time: moving past the line runs the
        // command, which writes its argument to dialogueEvent.
        Assert.Equal("deck-watched", scene.controller.dialogueEvent.value);
    }

    /// <summary>
    /// Counts how many times a direction reports that it has completed.
    /// </summary>
    class Completion : DirectorSystem.IDirectionCompleteHandler
    {
        public int count;
        public void DirectionComplete(DirectorSystem.Direction direction) => count++;
    }

    [Fact]
    public void ADialogueDirectionStartsItsNodeAndStopsWhenTheDialogueCompletes()
    {
        var scene = Load("title: Bar\n---\nSam: Last call.\n===\n");
        // The direction gets the controller's own dialogueComplete SyncEvent, so it learns of the
        // end through the same asset the controller raises.
        var direction = TestKit.Asset<DirectorSystem.Dialogue>(null, ("dialogueComplete", TestKit.Get<SyncEvent>(scene.controller, "dialogueComplete")),
            ("node", "Bar"), ("defaultTalker", Talker.GetTalkerByName("Sam")));
        var completion = new Completion();
        direction.CompleteHandler = completion;

        direction.Start();
        EngineLoop.RunSeconds(1f);
        Assert.Equal("Last call.", scene.text.text);
        // Still zero while the only line shows: the direction completes when the dialogue ends,
        // not when it starts.
        Assert.Equal(0, completion.count);

        PressNext();
        EngineLoop.RunSeconds(1f);
        // Next past the last line ends the node, and the direction completes exactly once.
        Assert.Equal(1, completion.count);
    }

    /// <summary>
    /// Looks the type up in the game assembly by its full DirectorSystem name, so the name must
    /// match a type exactly; the pairs fill its serialized fields.
    /// </summary>
    static DirectorSystem.Direction Direction(string type, params (string field, object value)[] fields) =>
        (DirectorSystem.Direction)Host.Scenes.Asset(null, Host.Boot.Game.GetType("DirectorSystem." + type), fields);

    [Fact]
    public void GameplayDialogueIgnoresTheNextKeyAndMovesOnWhenGameplayAdvancesIt()
    {
        var scene = Load("title: Tip\n---\nSam: Cut the deck.\nSam: Good.\n===\n");
        Direction("GameplayDialogue", ("node", "Tip"), ("defaultTalker", Talker.GetTalkerByName("Sam"))).Start();
        EngineLoop.RunSeconds(1f);
        Assert.Equal("Cut the deck.", scene.text.text);
        // Gameplay dialogue leaves gameplay input unblocked while its line shows.
        Assert.False(TestKit.Get<BoolVar>(scene.controller, "m_blockGameplayInput").value);

        PressNext();
        EngineLoop.RunSeconds(1f);
        // The Next press did nothing: the first line is still showing.
        Assert.Equal("Cut the deck.", scene.text.text);

        // This separate direction moves the gameplay dialogue on to its second line.
        Direction("AdvanceGameplayDialogue").Start();
        EngineLoop.RunSeconds(1f);
        Assert.Equal("Good.", scene.text.text);
    }

    [Fact]
    public void StopDialogueEndsTheNodeAtOnceAndCountsItVisited()
    {
        var scene = Load("title: Bar\n---\nSam: Deal me in.\nAda: Cut first.\n===\n");
        scene.controller.StartDialogue("Bar", Talker.GetTalkerByName("Sam"));
        EngineLoop.RunSeconds(1f);
        // StopDialogue is given the controller's dialogueComplete, sharing the asset the
        // controller raises.
        var stop = Direction("StopDialogue", ("dialogueComplete", TestKit.Get<SyncEvent>(scene.controller, "dialogueComplete")));
        var completion = new Completion();
        stop.CompleteHandler = completion;

        stop.Start();
        EngineLoop.RunSeconds(1f);
        // The stop completes within the second, and the view still shows Sam's line, so Ada's line
        // never ran.
        Assert.Equal(1, completion.count);
        Assert.Equal("Deal me in.", scene.text.text);
        // A node ended by a stop still counts as visited once.
        Assert.Equal(1, scene.controller.dialogue.visitedNodeCount["Bar"]);
    }

    class Raised : IGameEventListener
    {
        public int count;
        public void OnEventRaised(GameEvent raisedEvent) => count++;
    }

    [Fact]
    public void AMoodOnALineShowsItsPortraitAndRaisesTheMoodChange()
    {
        var scene = Load("title: Bar\n---\nSam: Evening.\nSam>angry: You cheat!\n===\n");
        // Two distinct sprites compared by reference below, so only their identity matters.
        Sprite neutral = Sprite.Create(null, default, default), angry = Sprite.Create(null, default, default);
        var sam = Talker.GetTalkerByName("Sam");
        // Portraits are added after Load and named by mood; a line with no mood shows the neutral
        // one, as the first assert checks.
        foreach (var (mood, sprite) in new[] { ("neutral", neutral), ("angry", angry) })
        {
            var portrait = new Portrait { name = mood };
            TestKit.Set(portrait, "portraits", new List<Sprite> { sprite });
            sam.portraits.Add(portrait);
        }
        var image = new GameObject("Portrait").AddComponent<UnityEngine.UI.Image>();
        // The view's portrait image is set after the scene has woken, on the one DialogueView that
        // Load made.
        TestKit.Set(Object.FindObjectOfType<DialogueView>(), "m_Portrait", image);
        var moodChanges = new Raised();
        // Counts each raise of the controller's mood-change event.
        scene.controller.dialogueMoodChange.RegisterListener(moodChanges);

        scene.controller.StartDialogue("Bar", sam);
        EngineLoop.RunSeconds(1f);
        Assert.Same(neutral, image.sprite);
        PressNext();
        EngineLoop.RunSeconds(1f);
        // The speaker and mood prefix is stripped from the shown text; the count of 1 shows the
        // first line, which has no mood, raised nothing and the angry line raised one change.
        Assert.Equal(("You cheat!", 1), (scene.text.text, moodChanges.count));
        Assert.Same(angry, image.sprite);
    }

    [Fact]
    public void ALocalisedLineShowsItsEnglishTextWithVariablesFilledAndSetsItsLineID()
    {
        // The trailing @bar_01 tags the line; the lines-file row gives ID, speaker and English
        // text separated by tabs.
        var scene = Load("title: Bar\n---\n<<set $pot to 40>>\nSam: Pot's {$pot}. @bar_01\n===\n", "bar_01\tSam\tThe pot holds {$pot} coins.\n");
        scene.controller.StartDialogue("Bar", Talker.GetTalkerByName("Sam"));
        EngineLoop.RunSeconds(1f);
        // Traced: $pot is set to 40, the tagged line's text is replaced by the file's English row,
        // and {$pot} there is filled, giving "The pot holds 40 coins." rather than the source
        // text.
        Assert.Equal("The pot holds 40 coins.", scene.text.text);
        // The tag, without its @, becomes the controller's current line ID.
        Assert.Equal("bar_01", scene.controller.dialogueLineID.value);
    }

    [Fact]
    public void AnObjectiveCommandShowsInTheCentralTextUntilCleared()
    {
        var scene = Load("title: Bar\n---\nSam: Find him.\n<<objective \"Spot the cheat\">>\nSam: Go.\n<<clear-objective>>\n===\n");
        var container = new GameObject("Objective");
        var text = Child<TextMeshProUGUI>("Text", container.transform);
        // The central text controller takes the dialogue controller's own objectiveText var as its
        // message, so the two share the value the commands write.
        TestKit.Make<CentralTextUIController>("Central Text", ("message", scene.controller.objectiveText), ("container", container), ("text", text),
            ("localisedText", text.gameObject.AddComponent<LocalisedText>()));
        scene.controller.StartDialogue("Bar", Talker.GetTalkerByName("Sam"));
        EngineLoop.RunSeconds(1f);
        // The objective command has not run yet, so the container stays hidden.
        Assert.False(container.activeSelf);

        PressNext();
        EngineLoop.RunSeconds(1f);
        // After Next the objective command has run: the container shows the quoted argument
        // without its quotes.
        Assert.True(container.activeSelf);
        Assert.Equal("Spot the cheat", text.text);

        PressNext();
        EngineLoop.RunSeconds(1f);
        // clear-objective after the second line hides the container again.
        Assert.False(container.activeSelf);
    }

    [Fact]
    public void PassiveDialogueMovesOnByItselfAndWaitsOnlyForItsWaitCommands()
    {
        var scene = Load("title: Aside\n---\nSam: Psst.\n<<wait 1>>\nAda: What?\n===\n");
        var completion = new Completion();
        // Only a node is given, with no default talker, so each line names its own speaker.
        var passive = Direction("PassiveDialogue", ("node", "Aside"));
        passive.CompleteHandler = completion;
        passive.Start();
        // Completes on Start with no frame run, so whatever follows the direction goes on while
        // the dialogue plays by itself.
        Assert.Equal(1, completion.count);
        // Passive dialogue also leaves gameplay input unblocked.
        Assert.False(TestKit.Get<BoolVar>(scene.controller, "m_blockGameplayInput").value);

        EngineLoop.RunSeconds(0.6f);
        // The first line shows within 0.6 s with no Next pressed.
        Assert.Equal("Psst.", scene.text.text);
        EngineLoop.RunSeconds(1f);
        // One more second passes the wait of 1 and the next line shows, 1.6 s in, again with no
        // input.
        Assert.Equal("What?", scene.text.text);
    }
}
