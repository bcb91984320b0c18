// Director: sequences of directions run by the DirectorController, their branches, stops and resumes
// after a snapshot; techniques' directions run their acts on the active mini scene.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DirectorSystem;
using Save;
using Spine;
using Spine.Unity;
using UnityEngine.InputSystem;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class DirectorTests
{
    const BindingFlags All = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    static void SetField(object target, string field, object value)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, All | BindingFlags.DeclaredOnly);
            if (f != null) { f.SetValue(target, value); return; }
        }
        throw new System.MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>A direction asset of the named DirectorSystem type, in the sequence, with its serialized fields.</summary>
    static Direction Dir(Sequence sequence, string type, params (string field, object value)[] fields)
    {
        var direction = (Direction)ScriptableObject.CreateInstance(typeof(Direction).Assembly.GetType("DirectorSystem." + type));
        direction.name = type;
        foreach (var (field, value) in fields) SetField(direction, field, value);
        direction.Sequence = sequence;
        return direction;
    }

    static BoolRef Const(bool value) => new BoolRef { _mode = RefMode.Constant, _constant = value };
    static BoolRef Of(BoolVar var) => new BoolRef { _mode = RefMode.Variable, _var = var };
    static FloatRef Const(float value) => new FloatRef { _mode = RefMode.Constant, _constant = value };

    /// <summary>Joins the directions in order, each leaving for the next when it stops.</summary>
    static void Chain(params Direction[] directions)
    {
        for (int i = 0; i + 1 < directions.Length; i++)
            directions[i].AddTransition(new Transition { name = "next", from = directions[i], to = directions[i + 1], condition = Const(true) });
    }

    static Sequence NewSequence(string name)
    {
        var sequence = ScriptableObject.CreateInstance<Sequence>();
        sequence.name = name;
        SetField(sequence, "m_IncludeInSets", new List<SequenceSet>());
        return sequence;
    }

    /// <summary>The save manager asset, loadable by its path, saying whether a snapshot is loading.</summary>
    static SaveManager Saves(bool loadingSnapshot)
    {
        var saves = ScriptableObject.CreateInstance<SaveManager>();
        foreach (var flag in new[] { "m_IsSaving", "m_IsLoading", "m_IsLoadingSnapshot", "m_IsResumingAfterLoad", "m_IsRecentlyLoaded" })
            SetField(saves, flag, ScriptableObject.CreateInstance<BoolVar>());
        SetField(saves, "m_PreventAutoSave", new BoolVar[0]);
        ((BoolVar)typeof(SaveManager).GetField("m_IsLoadingSnapshot", All).GetValue(saves)).value = loadingSnapshot;
        Resources.Register("Save Manager", saves);
        return saves;
    }

    static DirectorController Controller(params Sequence[] startSequences)
    {
        var controller = new GameObject("Director").AddComponent<DirectorController>();
        SetField(controller, "m_StartSequences", startSequences.ToList());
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
        EngineLoop.Reset();
        Resources.Clear();
        typeof(SaveManager).GetField("ms_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    }

    [Fact]
    public void StartSequenceRunsItsDirectionsInTurnToItsEnd()
    {
        Reset();
        Saves(loadingSnapshot: false);
        var dealt = ScriptableObject.CreateInstance<BoolVar>();
        var sequence = NewSequence("Deal");
        var set = Dir(sequence, "SetBoolVar", ("var", dealt), ("value", Const(true)));
        var wait = Dir(sequence, "WaitForSeconds", ("waitDuration", Const(1f)));
        var exit = Dir(sequence, "ExitSequence");
        Chain(set, wait, exit);
        sequence.StartDirection = set;
        var ended = new Counter();
        sequence.RegisterListener(ended);

        var controller = Controller(sequence);
        EngineLoop.RunFrame(0.1f);
        Assert.True(dealt.value);
        Assert.Same(wait, sequence.CurrentDirection);
        EngineLoop.RunSeconds(0.5f);
        Assert.True(controller.IsSequenceRunning(sequence));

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
        fork.AddTransition(new Transition { name = "left", from = fork, to = left, condition = Of(toLeft) });
        fork.AddTransition(new Transition { name = "right", from = fork, to = right, condition = Const(true) });
        Chain(left, exit);
        Chain(right, exit);
        sequence.StartDirection = fork;
        var controller = Controller();
        EngineLoop.RunFrame();

        toLeft.value = true;
        controller.StartSequence(sequence);
        Assert.True(wentLeft.value);
        Assert.False(wentRight.value);
        Assert.False(controller.IsSequenceRunning(sequence));

        wentLeft.value = false;
        toLeft.value = false;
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

        controller.StopSequence(sequence);
        go.Raise();
        EngineLoop.RunFrame();

        Assert.False(controller.IsSequenceRunning(sequence));
        Assert.False(after.value);
        Assert.Equal(1, ended.raised);
    }

    [Fact]
    public void SnapshotResumesTheDirectionsThatWereRunning()
    {
        Reset();
        var saves = Saves(loadingSnapshot: false);
        var go = ScriptableObject.CreateInstance<GameEvent>();
        var after = ScriptableObject.CreateInstance<BoolVar>();
        var sequence = NewSequence("Tavern");
        var checkpoint = Dir(sequence, "Checkpoint", ("m_SaveID", "tavern"));
        var hold = Dir(sequence, "HoldForEvent", ("continueAfter", go));
        var set = Dir(sequence, "SetBoolVar", ("var", after), ("value", Const(true)));
        Chain(checkpoint, hold, set, Dir(sequence, "ExitSequence"));
        sequence.StartDirection = checkpoint;
        var controller = Controller(sequence);
        EngineLoop.RunFrame();
        Assert.Same(hold, sequence.CurrentDirection);

        SaveSystem.BeginSave("snapshot");
        typeof(SaveManager).GetMethod("WriteDirector", All).Invoke(saves, null);
        SaveSystem.EndSave("snapshot");
        Object.Destroy(controller.gameObject);
        EngineLoop.RunFrame();
        Assert.Null(sequence.CurrentDirection);

        // The scene loads again from the snapshot: its controller starts nothing and resumes the saved directions.
        saves = Saves(loadingSnapshot: true);
        controller = Controller();
        SetField(controller, "m_ResumableSequences", new List<Sequence> { sequence });
        EngineLoop.RunFrame();
        var toResume = new HashSet<Direction>();
        SaveSystem.BeginLoad("snapshot");
        typeof(SaveManager).GetMethod("ReadDirector", All).Invoke(saves, new object[] { toResume });
        SaveSystem.EndLoad("snapshot");
        controller.ResumeDirections(toResume.ToArray());
        Assert.Same(hold, sequence.CurrentDirection);

        go.Raise();
        EngineLoop.RunFrame();
        Assert.True(after.value);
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
        miniScene.SetActive(false);
        miniScene.AddComponent<MiniScene>();
        var act = miniScene.AddComponent<T>();
        SetField(act, "finishedTechnique", finished);
        SetField(act, "suspicionSystem", suspicion);
        foreach (var (field, value) in fields) SetField(act, field, value);
        act.enabled = false;
        miniScene.SetActive(true);
        MiniSceneManager.ActiveMiniScene = miniScene;
        return act;
    }

    static SkeletonAnimation Skeleton(string name, float duration, params string[] animations)
    {
        var data = new SkeletonData { Name = name };
        data.AddBone("root");
        foreach (var animation in animations) data.Animations.Add(new Spine.Animation(animation, duration *= 2));
        foreach (var skin in new[] { "dealer", "no card" }) data.Skins.Add(new Skin(skin));
        var go = new GameObject(name);
        go.SetActive(false);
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
        Chain(technique, Dir(sequence, "SetBoolVar", ("var", movedOn), ("value", Const(true))));
        sequence.StartDirection = technique;
        return (sequence, movedOn);
    }

    [Fact]
    public void DeckSquareWaitsAtTheBarrierThenSquaresTheDeckAndFinishes()
    {
        var (suspicion, finished) = TechniqueSetup();
        var barrier = ScriptableObject.CreateInstance<StringVar>();
        var phases = TestKit.Asset<TechniquePhaseController>(null, ("barrier", barrier), ("completed", ScriptableObject.CreateInstance<StringVar>()));
        var act = Act<DeckSquareAct>(suspicion, finished, ("techPhaseController", phases),
            ("skeletonAnimation", Skeleton("deck", 0.25f, "injog", "outjog", "square")), ("injogOutjogSquareAnims", new[] { "injog", "outjog", "square" }));
        var (sequence, movedOn) = TechniqueSequence("DeckSquare", ("finishedTechnique", finished));
        var controller = Controller();
        barrier.value = "start";

        controller.StartSequence(sequence);
        EngineLoop.RunSeconds(2f);
        Assert.True(act.enabled);
        Assert.False(movedOn.value);

        // The dialogue lets the technique on past its first phase.
        phases.ClearBarrier();
        EngineLoop.RunSeconds(4f);
        Assert.False(act.enabled);
        Assert.True(movedOn.value);
    }

    [Fact]
    public void OpponentDealPlaysTheDealForTheTableSizeThenFinishes()
    {
        var (suspicion, finished) = TechniqueSetup();
        // Each deal takes longer than the last: 1 s for three players, 2 s for four, 4 s for five.
        var act = Act<OpponentDealAct>(suspicion, finished,
            ("body", Skeleton("dealer", 0.5f, "body3", "body4", "body5")), ("hand", Skeleton("dealer hand", 0.5f, "hand3", "hand4", "hand5")),
            ("bodyAnims", new[] { "body3", "body4", "body5" }), ("handAnims", new[] { "hand3", "hand4", "hand5" }),
            ("dealerSkin", "dealer"), ("dealerHandSkin", "dealer"), ("noCardDealtSkin", "no card"));
        var (sequence, movedOn) = TechniqueSequence("OpponentDeal", ("finishedTechnique", finished), ("playerCount", new IntRef { _constant = 4 }));
        var controller = Controller();

        controller.StartSequence(sequence);
        EngineLoop.RunSeconds(1.5f);
        Assert.True(act.enabled);
        Assert.False(movedOn.value);

        EngineLoop.RunSeconds(1f);
        Assert.False(act.enabled);
        Assert.True(movedOn.value);
    }

    [Fact]
    public void CuttingMarkedCutOnTheMarkedCardFinishesWithoutAMistake()
    {
        var (suspicion, finished) = TechniqueSetup();
        typeof(InputManager).GetMethod("InitializeInputManager", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        new GameObject("Skins").AddComponent<SpineSkinSelector>();
        var dialogue = new GameObject("Dialogue");
        dialogue.SetActive(false);
        DialogueController.diff = dialogue.AddComponent<DialogueController>();
        DialogueController.diff.isDialogueShowing = ScriptableObject.CreateInstance<BoolVar>();
        var cards = new Cards();
        cards.FreshDeck(false);
        cards[20].Mark();
        var marked = cards[20];
        var texture = new Texture2D(8, 8, TextureFormat.RGBA32, false);
        var sprite = Sprite.Create(texture, new Rect(0, 0, 8, 8), Vector2.zero);
        sprite.name = marked.spritePath;
        Resources.Register("Bent Card Sprites", new UnityEngine.U2D.SpriteAtlas(sprite));

        // The deck's skeleton has the cut card's slot, shown by the cut skin.
        var deck = Skeleton("deck", 0.25f, "enter", "select");
        deck.skeletonDataAsset.GetSkeletonData(true).Animations.Add(new Spine.Animation("cut", 0.5f));
        var data = deck.skeletonDataAsset.GetSkeletonData(true);
        data.AddSlot("CutMarked/CutCard", "root");
        var cutSkin = new Skin("cut");
        cutSkin.SetAttachment(0, "CutCard", new Attachment("CutCard"));
        data.Skins.Add(cutSkin);
        deck.Initialize(true);
        var settings = ScriptableObject.CreateInstance<CuttingMarkedSettings>();
        settings.cutCard = ScriptableObject.CreateInstance<CardVar>();
        settings.handSpeed = 10f;
        settings.snapDistance = 3;
        settings.enterAnim = "enter";
        settings.selectAnim = "select";
        settings.cutAnim = Enumerable.Repeat("cut", 13).ToList();
        settings.cutSkin = "cut";
        settings.cardSkins = new List<string>();
        settings.markedCardSkins = new List<string>();
        var onTime = new Counter();
        (settings.feedbackOnTime = ScriptableObject.CreateInstance<GameEvent>()).RegisterListener(onTime);
        settings.feedbackTooEarly = ScriptableObject.CreateInstance<GameEvent>();
        settings.feedbackTooLate = ScriptableObject.CreateInstance<GameEvent>();
        var failed = ScriptableObject.CreateInstance<BoolVar>();
        var act = Act<CuttingMarkedAct>(suspicion, finished, ("m_settings", settings), ("failedTechniqueVar", failed),
            ("cardsSkeletonAnim", deck), ("handSkeletonAnim", Skeleton("hand", 0.25f, "enter", "select", "cut")),
            ("thumbSkeletonAnim", Skeleton("thumb", 0.25f, "enter", "select", "cut")), ("m_controllerInputInstruction", new GameObject("Instruction")));
        SetField(act, "touchInteraction", act.gameObject.AddComponent<Interaction>());
        var (sequence, movedOn) = TechniqueSequence("CuttingMarked", ("finishedTechnique", finished), ("cardsToCut", new CardsRef { _constant = cards }));
        var controller = Controller();

        // The hand sweeps the deck from its left at ten cards a second once the deck is in, and is over the marked card after two seconds.
        controller.StartSequence(sequence);
        EngineLoop.RunSeconds(2.5f);
        Keyboard.current.Press(Key.Space);
        EngineLoop.RunFrame();
        Keyboard.current.Release(Key.Space);
        EngineLoop.RunSeconds(1f);

        Assert.Equal(1, onTime.raised);
        Assert.False(failed.value);
        Assert.Same(marked, settings.cutCard.value);
        Assert.False(act.enabled);
        Assert.True(movedOn.value);
        InputSystem.ResetDevice(Keyboard.current);
    }
}
