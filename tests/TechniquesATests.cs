/*
 * Tests that run technique acts the way the engine loads them, each started by a direction. Play
 * builds a stage for each test. It makes an inactive mini scene and adds the act, disabled, with
 * every serialized field filled by reflection. Fill creates the child objects, assets and
 * serializable instances, and Skeleton and AddToSkeleton give the Spine skeletons the animations,
 * skins and events the act names. Play also adds a skin selector and a direction asset that shares
 * one finished event with the act, and calls the test's wire callback before the scene is
 * activated. Each test then calls Direction.Start, drives EngineLoop frames and virtual gamepad or
 * keyboard input, records phases and feedback through Listener, and checks that the direction
 * completed exactly once with no errors logged.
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
using UnityEngine.U2D;
using Xunit;
using static TestKit;
using Animation = Spine.Animation;

/// <summary>
/// The techniques from the wine pour to the honest man: each direction runs its act on the active mini scene, the
/// player plays it through over frames, and the act's finished event stops the direction.
/// </summary>
[Collection("Engine")]
public class TechniquesATests
{
    // ---- Fixture: a direction and its act on a MiniScene, wired as the engine loads them ----

    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>
    /// Counts completions. Stage.Frames stops stepping once this is non-zero, and the tests assert
    /// it ends at exactly 1.
    /// </summary>
    sealed class CompleteHandler : IDirectionCompleteHandler
    {
        public int Completed;
        public void DirectionComplete(Direction direction) => Completed++;
    }

    /// <summary>
    /// Walks the type and its base types, stopping at the first type in the assembly that defines
    /// MonoBehaviour, so fields of the engine's own base classes are never touched. DeclaredOnly
    /// keeps each field from being returned again at every level of the walk. A field is yielded
    /// when it is public or carries SerializeField, and is not marked NonSerialized.
    /// </summary>
    static IEnumerable<FieldInfo> SerializedFields(Type type)
    {
        for (var t = type; t != null && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(Fields))
                if (!f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
                    yield return f;
    }

    /// <summary>
    /// Gives every serialized field what a scene saved in the editor holds: an asset for each asset reference (vars,
    /// events, settings, systems), an instance for each serializable class, empty arrays and lists, and a skeleton
    /// for each SkeletonAnimation, holding the animations and skins the fields name (each animation lasts 0.5 s).
    /// </summary>
    static void Fill(object target, Transform parent, int depth = 2)
    {
        // Taken as a list because Skeleton needs every field of the same target to find the Spine
        // names aimed at a skeleton field.
        var fields = SerializedFields(target.GetType()).ToList();
        foreach (var f in fields)
        {
            var type = f.FieldType;
            var value = f.GetValue(target);
            // This is tested before the general Component case, so a SkeletonAnimation field gets
            // a built skeleton rather than a bare component. The cast with as makes the comparison
            // use Unity's == for objects, so a field already holding a live object keeps it.
            if (typeof(SkeletonAnimation).IsAssignableFrom(type) && value as SkeletonAnimation == null && parent != null)
                f.SetValue(target, Skeleton(target, f.Name, fields, parent));
            else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform) && value as Component == null && parent != null && depth > 0)
            {
                // Each new object gets a RectTransform and is parented under the owner's
                // transform, so it wakes when the mini scene is activated. Transform itself is
                // excluded because every GameObject already has one.
                var go = new GameObject(f.Name, typeof(RectTransform));
                go.transform.SetParent(parent);
                var component = go.AddComponent(type);
                f.SetValue(target, component);
                // The depth falls by one for each nested component. With the default of 2, the
                // act's components are filled, their own components are created but filled at
                // depth 0, and nothing below that is created.
                Fill(component, go.transform, depth - 1);
            }
            else if (type == typeof(GameObject) && value as GameObject == null && parent != null)
            {
                var go = new GameObject(f.Name);
                go.transform.SetParent(parent);
                f.SetValue(target, go);
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && value as ScriptableObject == null)
            {
                // Assets are made even with no parent, so fields that are already set survive
                // because only null values are replaced. The asset's own fields are filled before
                // Asset runs its load step, and always at a depth one lower than the owner's.
                f.SetValue(target, Asset(type, f.Name, asset => { if (depth > 0) Fill(asset, null, depth - 1); TechniqueKit.Audible(asset); }));
            }
            else if (value == null && type == typeof(AnimationCurve)) f.SetValue(target, new AnimationCurve());
            else if (value == null && type.IsArray) f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
            else if (value == null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(type));
            else if (value == null && type.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type != typeof(string)
                     && type.IsSerializable && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null && depth > 0)
            {
                var instance = Activator.CreateInstance(type);
                f.SetValue(target, instance);
                Fill(instance, null, depth - 1);
            }
        }
    }

    /// <summary>An asset as loading makes it: its fields set by <paramref name="fill"/> first, then Awake and OnEnable.</summary>
    static ScriptableObject Asset(Type type, string name, Action<ScriptableObject> fill)
    {
        // The second argument allows a non-public constructor.
        var asset = (ScriptableObject)Activator.CreateInstance(type, true);
        asset.name = name;
        // The fill callback runs before the non-public Load method is invoked, so any setup that
        // runs on load already sees the filled fields. Play relies on this to set
        // finishedTechnique on the direction first.
        fill(asset);
        typeof(ScriptableObject).GetMethod("Load", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(asset, null);
        return asset;
    }

    /// <summary>
    /// Builds a runtime skeleton for one SkeletonAnimation field of owner. It has one root bone and
    /// a "player" skin, the same name the skin library at Play uses as its fallback. It gets every
    /// animation, skin and event that owner's string fields name, through Spine attributes whose
    /// dataField is this field.
    /// </summary>
    static SkeletonAnimation Skeleton(object owner, string field, List<FieldInfo> fields, Transform parent)
    {
        // The skeleton data is named after the field, and so is its GameObject.
        var data = new SkeletonData { Name = field };
        data.AddBone("root");
        data.Skins.Add(new Skin("player"));
        var go = new GameObject(field);
        go.transform.SetParent(parent);
        var skeleton = go.AddComponent<SkeletonAnimation>();
        skeleton.skeletonDataAsset = SkeletonDataAsset.CreateRuntimeInstance(data);
        // Only these three attribute types are collected. GetType is compared exactly, so the
        // lookup keys must match the attribute's own class.
        var named = new Dictionary<Type, List<string>> { [typeof(SpineAnimation)] = new List<string>(), [typeof(SpineSkin)] = new List<string>(), [typeof(SpineEvent)] = new List<string>() };
        foreach (var f in fields.Where(f => f.FieldType == typeof(string) || f.FieldType == typeof(string[])))
        {
            var attribute = f.GetCustomAttribute<SpineAttributeBase>();
            // Skips fields with no Spine attribute, fields aimed at another skeleton field, and
            // other Spine attribute kinds.
            if (attribute == null || attribute.dataField != field || !named.ContainsKey(attribute.GetType())) continue;
            // A null array counts as no names.
            var names = f.FieldType == typeof(string) ? new[] { (string)f.GetValue(owner) } : (string[])f.GetValue(owner) ?? new string[0];
            // A lone empty name is replaced by the field's name, both in the owner and in the
            // list. For example, an empty SpineSkin string m_leftInitSkin becomes
            // "m_leftInitSkin", and DemonstrationDeal later looks up a skin by exactly that name.
            if (names.Length == 1 && string.IsNullOrEmpty(names[0])) f.SetValue(owner, names[0] = f.Name);
            named[attribute.GetType()].AddRange(names.Where(n => !string.IsNullOrEmpty(n)));
        }
        AddToSkeleton(skeleton, named[typeof(SpineAnimation)], named[typeof(SpineSkin)], named[typeof(SpineEvent)]);
        return skeleton;
    }

    /// <summary>Each event fires twice in an animation, in the order the events were named, so a wait begun after the first round still sees it.</summary>
    static float[] EventTimes(int index) => new[] { 0.05f + 0.02f * index, 0.25f + 0.02f * index };

    /// <summary>
    /// Adds animations (0.5 s each) and skins named elsewhere, such as in the act's settings, to a skeleton's data; every
    /// animation of the skeleton raises each event given (see <see cref="EventTimes"/>).
    /// </summary>
    static void AddToSkeleton(SkeletonAnimation skeleton, IEnumerable<string> animations, IEnumerable<string> skins = null, IEnumerable<string> events = null)
    {
        // Animations, skins and events are added to the runtime data asset's shared SkeletonData,
        // so they are visible to the SkeletonAnimation built on it.
        var data = skeleton.skeletonDataAsset.GetSkeletonData(true);
        // A new animation gets one event pair for each event the data already holds, at times
        // chosen by the event's index. The event with index 1, for example, fires at 0.07 s and
        // 0.27 s. Names already present are skipped, so repeated calls add nothing twice.
        foreach (var name in animations) if (data.FindAnimation(name) == null) data.Animations.Add(new Animation(name, 0.5f, data.Events.SelectMany((e, i) => EventTimes(i).Select(t => new Spine.Event(t, e))).ToArray()));
        // A null skin list counts as empty.
        foreach (var name in skins ?? new string[0]) if (data.FindSkin(name) == null) data.Skins.Add(new Skin(name));
        foreach (var name in events ?? new string[0])
        {
            if (data.FindEvent(name) != null) continue;
            // Events are added after the animations, so the new event's timeline also goes onto
            // the animations added just above. Every animation ends up raising every event.
            data.Events.Add(new EventData(name));
            // The new event's index is Count - 1. With two events already present it is 2, so its
            // times are 0.09 s and 0.29 s.
            foreach (var animation in data.Animations) animation.Timelines.Add(new EventTimeline(EventTimes(data.Events.Count - 1).Select(t => new Spine.Event(t, data.Events.Last())).ToArray()));
        }
    }

    /// <summary>
    /// Names each Spine animation, skin and event a settings asset lists after its field (<paramref name="length"/> names,
    /// for arrays left empty), and puts them on the skeleton.
    /// </summary>
    static void SettingsOnSkeleton(object settings, SkeletonAnimation skeleton, int length = 1)
    {
        // Unlike Skeleton, this ignores dataField and puts every Spine-named item of the settings
        // on the one skeleton given. Calling it for each hand therefore gives both hands the same
        // names.
        var named = new Dictionary<Type, List<string>> { [typeof(SpineAnimation)] = new List<string>(), [typeof(SpineSkin)] = new List<string>(), [typeof(SpineEvent)] = new List<string>() };
        foreach (var f in SerializedFields(settings.GetType()))
        {
            var attribute = f.GetCustomAttribute<SpineAttributeBase>();
            if (attribute == null || !named.ContainsKey(attribute.GetType())) continue;
            // An empty string field is set to its own name, for example m_stallPart_03, which is
            // the animation name CutNullify later expects on track 0.
            if (f.FieldType == typeof(string) && string.IsNullOrEmpty((string)f.GetValue(settings))) f.SetValue(settings, f.Name);
            // A null or empty array becomes length names ending in 0 to length - 1. With length
            // 13, a field m_x becomes m_x0 through m_x12. Arrays that already hold names, such as
            // the thirteen deck skins set for CutNullifyCrimp, are kept.
            if (f.FieldType == typeof(string[]) && ((string[])f.GetValue(settings) ?? new string[0]).Length == 0) f.SetValue(settings, Enumerable.Range(0, length).Select(i => f.Name + i).ToArray());
            var value = f.GetValue(settings);
            // Reads the field back so names set just above are included.
            named[attribute.GetType()].AddRange(value as string[] ?? (value is string one ? new[] { one } : new string[0]));
        }
        AddToSkeleton(skeleton, named[typeof(SpineAnimation)], named[typeof(SpineSkin)], named[typeof(SpineEvent)]);
    }

    /// <summary>
    /// Points at the Errors list of the stage most recently built by Play. It is null until then,
    /// so the handler's ?. drops anything logged before the first stage.
    /// </summary>
    static List<string> s_Errors;
    /// <summary>
    /// The static constructor subscribes once for the whole test class, so every stage shares this
    /// one handler through s_Errors.
    /// </summary>
    static TechniquesATests() => Application.logMessageReceived += (text, stack, type) =>
    {
        // Only errors and exceptions are kept, with their stack traces. Warnings and ordinary logs
        // are ignored.
        if (type == LogType.Error || type == LogType.Exception) s_Errors?.Add(text + " " + stack);
    };

    /// <summary>The act on its mini scene and the direction that runs it, joined by one finished event.</summary>
    sealed class Stage<TAct> where TAct : MonoBehaviour
    {
        public GameObject Scene;
        public TAct Act;
        /// <summary>
        /// The direction asset that starts the act.
        /// </summary>
        public Direction Direction;
        /// <summary>
        /// The same SyncEvent is set as finishedTechnique on both the direction and a Technique
        /// act.
        /// </summary>
        public GameEvent Finished;
        public readonly CompleteHandler Handler = new CompleteHandler();
        /// <summary>Errors and exceptions logged while the stage runs.</summary>
        public readonly List<string> Errors = new List<string>();

        /// <summary>
        /// The failure message shows at most the first three errors logged.
        /// </summary>
        public void NoErrors() => Assert.True(Errors.Count == 0, string.Join("\n", Errors.Take(3)));

        /// <summary>
        /// Steps the engine at most count frames of dt seconds each. For example, Frames(120)
        /// covers up to 4 s at the default 30 fps.
        /// </summary>
        public void Frames(int count, float dt = 1f / 30f)
        {
            // Stepping stops as soon as the direction has completed, so later frames never run
            // after the finish.
            for (int i = 0; i < count && Handler.Completed == 0; i++) EngineLoop.RunFrame(dt);
        }
    }

    /// <summary>
    /// Makes the mini scene (inactive while it is wired, as a loading scene is), the act on it with every serialized
    /// field filled, the player's skin selector, and the direction with the same finished event as the act; the
    /// mini scene becomes the active one through the Mini Scene Manager asset. <paramref name="wire"/> sets what a
    /// test needs beyond that, before the scene wakes.
    /// </summary>
    static Stage<TAct> Play<TAct>(string direction, Action<Stage<TAct>> wire = null) where TAct : MonoBehaviour
    {
        // Called before anything else in the stage is built.
        TestKit.Started();
        var stage = new Stage<TAct> { Scene = new GameObject(typeof(TAct).Name) };
        // From here on, every error logged goes into this stage's list.
        s_Errors = stage.Errors;
        // The scene stays inactive while it is wired, so its objects do not wake until the end of
        // Play, after the test's wire callback has run.
        stage.Scene.SetActive(false);
        stage.Scene.AddComponent<MiniScene>();
        stage.Act = stage.Scene.AddComponent<TAct>();
        // The act starts disabled. BendTutorial checks that Direction.Start enables it.
        stage.Act.enabled = false;
        // With the scene's transform as parent, every created child object sits under the mini
        // scene.
        Fill(stage.Act, stage.Scene.transform);

        var skins = new GameObject("Skins");
        // The selector stays inactive until its private character list is set, so it never wakes
        // without one.
        skins.SetActive(false);
        var selector = skins.AddComponent<SpineSkinSelector>();
        var library = ScriptableObject.CreateInstance<ActorSkinLibrary>();
        library.fallbackSkin = "player";
        // With no entries, any character lookup can only fall back to "player", the skin every
        // built skeleton has.
        library.entries = new ActorSkinLibrary.Entry[0];
        // m_Characters is private and its element type is not public here, so both the array and
        // its elements are created through reflection.
        var characters = typeof(SpineSkinSelector).GetField("m_Characters", BindingFlags.Instance | BindingFlags.NonPublic);
        var names = new[] { "Player", "King", "Magician" };
        var array = Array.CreateInstance(characters.FieldType.GetElementType(), names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            var character = Activator.CreateInstance(characters.FieldType.GetElementType());
            Set(character, "name", names[i]);
            Set(character, "skins", library);
            array.SetValue(character, i);
        }
        characters.SetValue(selector, array);
        // The null parent means no components or GameObjects are created for the selector, only
        // assets, collections and plain instances.
        Fill(selector, null);
        skins.SetActive(true);

        stage.Finished = ScriptableObject.CreateInstance<SyncEvent>();
        // The direction class is looked up by name in the DirectorSystem namespace of Direction's
        // assembly. The true argument makes a wrong name throw instead of returning null.
        stage.Direction = (Direction)Asset(typeof(Direction).Assembly.GetType("DirectorSystem." + direction, true), direction, d =>
        {
            // Set before Fill, so Fill finds the field non-null and keeps the shared event instead
            // of making a new asset.
            Set(d, "finishedTechnique", stage.Finished);
            Fill(d, null);
        });
        // Only acts derived from Technique get the shared finished event and a suspicion
        // controller.
        if (stage.Act is Technique)
        {
            Set(stage.Act, "finishedTechnique", stage.Finished);
            // The scene's suspicion controller runs the suspicion system's timing.
            var suspicion = new GameObject("Suspicion");
            suspicion.SetActive(false);
            // The act's suspicionSystem is the asset Fill created, so the controller and the act
            // share one system. CutNullify listens on that system's mistake event.
            Set(suspicion.AddComponent<SuspicionController>(), "system", Get<SuspicionSystem>(stage.Act, "suspicionSystem"));
            suspicion.SetActive(true);
        }
        stage.Direction.CompleteHandler = stage.Handler;

        // The active mini scene is set before the wire callback, so the callback already sees the
        // scene as active.
        MiniSceneManager.ActiveMiniScene = stage.Scene;

        // The callback runs while the scene is still inactive, so settings and references it
        // changes are in place before the act's objects wake.
        wire?.Invoke(stage);
        stage.Scene.SetActive(true);
        return stage;
    }

    // ---- Techniques ----

    [Fact]
    public void BabyFalseShuffleEnoughSingleShufflesThenExitIsWellDoneAndStopsTheDirection()
    {
        // A virtual gamepad is added for the test and removed in finally, so later tests do not
        // see it.
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck(false);
            // The deck's last card is marked as tracked before the act sees the deck.
            deck[deck.Count - 1, false].SetState(CardState.Tracked);
            var stage = Play<BabyFalseShuffleAct>("BabyFalseShuffle", s =>
            {
                // The gamepad scheme is chosen before the scene wakes.
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<BabyFalseShuffleSettings>(s.Act, "m_settings");
                // Set to 5, below the six shuffles the test makes.
                settings.m_convincingShuffleThreshold = 5;
                foreach (var (hand, skin) in new[] { ("m_leftHandSkeleton", "m_cardsLeftSkin"), ("m_rightHandSkeleton", "m_cardsRightSkin") })
                {
                    var skeleton = Get<SkeletonAnimation>(s.Act, hand);
                    // Because SettingsOnSkeleton gives an empty skin array the single name field
                    // name plus "0", each hand gets a skin named m_cardsLeftSkin0 and
                    // m_cardsRightSkin0, which are looked up below.
                    SettingsOnSkeleton(settings, skeleton);
                    // One packet skin per hand, whose card back shows the card last moved.
                    var data = skeleton.skeletonDataAsset.GetSkeletonData(true);
                    data.FindSkin(skin + "0").SetAttachment(data.AddSlot("Cards 1-4", "root").Index, "Back", new Attachment("Back"));
                }
                MiniCards(Get<UICardDeckDisplay>(s.Act, "m_deckDisplay"));
                // The direction's deck variable is a fresh asset holding the test's deck, so the
                // test can read the deck afterwards.
                Set(s.Direction, "deck", Asset(typeof(CardsVar), "deck", v => ((CardsVar)v).value = deck));
                Dialogue();
            });
            // Each listener records the raised event's name. Fill names every asset after its
            // field, so the names match the settings' field names.
            var settingsAsset = Get<BabyFalseShuffleSettings>(stage.Act, "m_settings");
            var feedback = new List<string>();
            foreach (var e in new[] { settingsAsset.wellDoneFeedback, settingsAsset.notEnoughFeedback, settingsAsset.tooMuchFeedback })
                e.RegisterListener(new Listener(raised => feedback.Add(raised.name)));

            stage.Direction.Start();
            // Lets the act settle before the first input.
            stage.Frames(5);
            // Six single shuffles on the d-pad, the stick at rest in between, then the player stops.
            for (int i = 0; i < 6; i++)
            {
                // Each shuffle holds the button for 2 frames and then waits 25 frames, about 0.9 s
                // at 30 fps.
                pad.Press(GamepadButton.DpadUp);
                stage.Frames(2);
                pad.Release(GamepadButton.DpadUp);
                stage.Frames(25);
            }
            stage.NoErrors();
            // After six shuffles, the card index sits at six.
            Assert.Equal(6, deck.cardIndex);
            // Raising the exit event directly stands in for the player's exit input.
            settingsAsset.exitTechnique.Raise();
            stage.Frames(90);

            stage.NoErrors();
            // The list must hold exactly one entry, so neither of the other two feedback events
            // may have been raised.
            Assert.Equal(new[] { "wellDoneFeedback" }, feedback);
            Assert.False(Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            // At the end, the index has reached the deck's count.
            Assert.Equal(deck.Count, deck.cardIndex);
            Assert.Equal(1, stage.Handler.Completed);
        }
        finally
        {
            InputSystem.RemoveDevice(pad);
        }
    }

    [Fact]
    public void BendTutorialPlaysItsThreeBendsAndStopsTheDirection()
    {
        // The direction's high flag is set before the scene wakes.
        var stage = Play<BendTutorialAct>("BendTutorial", s => Set(s.Direction, "high", true));
        var completed = Get<TechniquePhaseController>(stage.Act, "techPhaseController");
        var phases = new List<string>();
        // The StringVar passes itself as the raised event, so its current value is the phase that
        // was just completed.
        Get<StringVar>(completed, "completed").RegisterListener(new Listener(e => phases.Add(((StringVar)e).value)));

        stage.Direction.Start();
        // Start enables the act at once, before any frame runs.
        Assert.True(stage.Act.enabled);
        // Ten frames are too few for the three bends to finish.
        stage.Frames(10);
        Assert.Equal(0, stage.Handler.Completed);
        stage.Frames(120);

        stage.NoErrors();
        Assert.Equal(new[] { "start", "part-1", "part-2", "part-3", "end" }, phases);
        // The act is disabled again once it finishes.
        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
    }

    [Fact]
    public void CutNullifyCrimpShuffleEndedOnTheGamepadIsCutCombinedAndJudged()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck(false);
            deck[deck.Count - 1, false].SetState(CardState.Tracked);
            var stage = Play<CutNullifyCrimpAct>("CutNullifyCrimp", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<CutNullifyCrimpSettings>(s.Act, "m_settings");
                // The cut deck is drawn in thirteen packets of four.
                settings.m_cardSkin = Enumerable.Range(1, 13).Select(i => "deck" + i).ToArray();
                foreach (var field in new[] { "m_leftHandAnim", "m_rightHandAnim", "m_playerAnim", "m_opponentAnim", "m_deckAnim_01", "m_deckAnim_02" })
                {
                    var skeleton = Get<SkeletonAnimation>(s.Act, field);
                    SettingsOnSkeleton(settings, skeleton);
                    // Each hand, actor and deck skeleton also gets a MeshRenderer.
                    skeleton.gameObject.AddComponent<MeshRenderer>();
                }
                MiniCards(Get<UICardDeckDisplay>(s.Act, "m_shuffleDeckUI"));
                // This direction takes its cards through a field named cards, not deck.
                Set(s.Direction, "cards", Asset(typeof(CardsVar), "cards", v => ((CardsVar)v).value = deck));
                Dialogue();
            });
            var phases = new List<string>();
            var settingsAsset = Get<CutNullifyCrimpSettings>(stage.Act, "m_settings");
            Get<StringVar>(settingsAsset.techPhaseController, "completed").RegisterListener(new Listener(e => phases.Add(((StringVar)e).value)));

            stage.Direction.Start();
            stage.Frames(5);
            // One single shuffle on the d-pad, then the south button ends the shuffle.
            pad.Press(GamepadButton.DpadUp);
            stage.Frames(2);
            pad.Release(GamepadButton.DpadUp);
            stage.Frames(25);
            // After one shuffle, the south button ends the shuffling.
            pad.Press(GamepadButton.South);
            stage.Frames(2);
            pad.Release(GamepadButton.South);
            stage.Frames(150);

            stage.NoErrors();
            // The exact order of phases from start through the cut to combine.
            Assert.Equal(new[] { "start", "single", "endshuffle", "shuffle", "cut-entry", "cut", "combine" }, phases);
            // The cut and combine leave all 52 cards in the deck.
            Assert.Equal(52, deck.Count);
            // The crimp holds only while a card is still plainly tracked after the combine.
            Assert.Equal(!deck.Any(c => c.cardState == CardState.Tracked), Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.Equal(1, stage.Handler.Completed);
        }
        finally
        {
            InputSystem.RemoveDevice(pad);
        }
    }

    /// <summary>The cut of a fresh deck of <paramref name="size"/> cards with card 30 marked; the feedback events raised are counted by name.</summary>
    static Stage<CuttingMarkedAct> CuttingMarked(Dictionary<string, int> feedback, int size = 52)
    {
        // Removes cards from the end until size are left. For size 50, the deck's positions run 0
        // to 49 and the last four are 46 to 49.
        var deck = new Cards();
        deck.FreshDeck(false);
        while (deck.Count > size) deck.Take(deck.Count - 1);
        // Position 30 is marked. It lies within both the 52 and the 50 card decks.
        deck[30].Mark();
        var stage = Play<CuttingMarkedAct>("CuttingMarked", s =>
        {
            // Fourteen cut animations, cut0 through cut13, each 0.5 s long like every added
            // animation.
            var cuts = Enumerable.Range(0, 14).Select(i => "cut" + i).ToList();
            var settings = Get<CuttingMarkedSettings>(s.Act, "m_settings");
            settings.enterAnim = "enter";
            settings.selectAnim = "select";
            settings.cutAnim = cuts;
            settings.cutSkin = "cut";
            settings.handSpeed = 20f;
            settings.snapDistance = 2;
            // All three skeletons get the cut animations, enter and select, plus the cut skin.
            foreach (var field in new[] { "cardsSkeletonAnim", "handSkeletonAnim", "thumbSkeletonAnim" })
                AddToSkeleton(Get<SkeletonAnimation>(s.Act, field), cuts.Concat(new[] { "enter", "select" }), new[] { "cut" });
            var cards = Get<SkeletonAnimation>(s.Act, "cardsSkeletonAnim").skeletonDataAsset.GetSkeletonData(true);
            cards.AddSlot("CutMarked/CutCard", "root");
            // The cut skin shows a CutCard attachment in a slot made only on the cards skeleton.
            cards.FindSkin("cut").SetAttachment(cards.FindSlotIndex("CutMarked/CutCard"), "CutCard", new Attachment("CutCard"));
            // The direction's cardsToCut reference holds the test's deck as its constant.
            Get<CardsRef>(s.Direction, "cardsToCut")._constant = deck;
            Dialogue();
        });
        var settingsAsset = Get<CuttingMarkedSettings>(stage.Act, "m_settings");
        foreach (var e in new[] { settingsAsset.feedbackOnTime, settingsAsset.feedbackTooEarly, settingsAsset.feedbackTooLate })
            e.RegisterListener(new Listener(raised => feedback[raised.name] = feedback.TryGetValue(raised.name, out var n) ? n + 1 : 1));
        return stage;
    }

    static void PressSpace()
    {
        // Space is held for a single 1/60 s frame, then released.
        Keyboard.current.Press(Key.Space);
        EngineLoop.RunFrame(1f / 60f);
        Keyboard.current.Release(Key.Space);
    }

    [Fact]
    public void CuttingMarkedCutOnTheSnappedMarkedCardIsOnTimeAndStopsTheDirection()
    {
        var feedback = new Dictionary<string, int>();
        var stage = CuttingMarked(feedback);

        stage.Direction.Start();
        // The hand sweeps along the deck until it snaps to the marked card; the player cuts there.
        for (int i = 0; i < 300 && !Get<bool>(stage.Act, "isSnapped"); i++) EngineLoop.RunFrame(1f / 60f);
        Assert.True(Get<bool>(stage.Act, "isSnapped"));
        PressSpace();
        stage.Frames(60);

        stage.NoErrors();
        // The whole dictionary is compared, so on-time feedback must be raised exactly once and
        // the other two never.
        Assert.Equal(new Dictionary<string, int> { ["feedbackOnTime"] = 1 }, feedback);
        // The card the cut landed on is the marked one.
        Assert.True(Get<CuttingMarkedSettings>(stage.Act, "m_settings").cutCard.value.isMarked);
        Assert.False(Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
        Assert.Equal(1, stage.Handler.Completed);
    }

    [Fact]
    public void CuttingMarkedCutBeforeTheHandReachesTheMarkedCardIsTooEarlyAndFailsTheTechnique()
    {
        var feedback = new Dictionary<string, int>();
        var stage = CuttingMarked(feedback);

        stage.Direction.Start();
        // The enter animation takes 0.5 s; a quarter second later the hand is about five cards in, far short of card 30.
        stage.Frames(45, 1f / 60f);
        // Cuts at that early point, before the hand has reached the marked card.
        PressSpace();
        stage.Frames(60);

        stage.NoErrors();
        Assert.Equal(new Dictionary<string, int> { ["feedbackTooEarly"] = 1 }, feedback);
        // An early cut lands on an unmarked card.
        Assert.False(Get<CuttingMarkedSettings>(stage.Act, "m_settings").cutCard.value.isMarked);
        Assert.True(Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
        Assert.Equal(1, stage.Handler.Completed);
    }

    [Fact]
    public void CuttingMarkedCutInTheLastFourCardsOfAFiftyCardDeckIsTooLate()
    {
        var feedback = new Dictionary<string, int>();
        var stage = CuttingMarked(feedback, 50);

        stage.Direction.Start();
        // The hand sweeps past the marked card into the deck's last four cards; the player cuts there.
        for (int i = 0; i < 300 && Get<float>(stage.Act, "handPosition") < 48.5f; i++) EngineLoop.RunFrame(1f / 60f);
        PressSpace();
        stage.Frames(60);

        stage.NoErrors();
        Assert.Equal(new Dictionary<string, int> { ["feedbackTooLate"] = 1 }, feedback);
        Assert.Equal(1, stage.Handler.Completed);
    }

    [Fact]
    public void DemonstrationDealDealsEachHandItsCardsAndPutsThemBackWhenItEnds()
    {
        var deck = new Cards();
        deck.FreshDeck(false);
        var stage = Play<DemonstrationDealAct>("DemonstrationDeal", s =>
        {
            var deals = Enumerable.Range(1, 5).Select(i => "deal" + i).ToArray();
            // Both hands get the same five deal animations, deal1 through deal5.
            Set(s.Act, "m_leftDealAnims", deals);
            Set(s.Act, "m_rightDealAnims", deals);
            var left = Get<SkeletonAnimation>(s.Act, "m_leftHandSkeleton");
            var right = Get<SkeletonAnimation>(s.Act, "m_rightHandSkeleton");
            AddToSkeleton(left, deals);
            AddToSkeleton(right, deals);
            // The left hand shows the deck's top card; the right lays each card at its seat (two hands, two cards each).
            var leftData = left.skeletonDataAsset.GetSkeletonData(true);
            Set(s.Act, "m_cardSlotName", "card");
            Set(s.Act, "m_cardAttachmentName", "card");
            // The skin m_leftInitSkin exists because Skeleton named the act's empty skin field
            // after itself. The slot and attachment names match the act's card slot and attachment
            // fields set just above.
            leftData.FindSkin("m_leftInitSkin").SetAttachment(leftData.AddSlot("card", "root").Index, "card", new Attachment("card"));
            var rightData = right.skeletonDataAsset.GetSkeletonData(true);
            // Two seats times two card positions give four slots, each with its own StackDeal skin
            // holding one attachment.
            foreach (var seat in new[] { "02", "04" })
                foreach (var position in new[] { "04", "05" })
                {
                    var slot = rightData.AddSlot($"Player{seat}_Card{position}", "root");
                    var skin = new Skin($"StackDeal/Player{seat}/Card{position}");
                    skin.SetAttachment(slot.Index, slot.Name, new Attachment(slot.Name));
                    rightData.Skins.Add(skin);
                }
            Set(s.Direction, "deck", Asset(typeof(CardsVar), "deck", v => ((CardsVar)v).value = deck));
            // Two hands of two cards each, which is the four deal-card phases checked below.
            Get<IntRef>(s.Direction, "handsToDeal")._constant = 2;
            Get<IntRef>(s.Direction, "cardsToDeal")._constant = 2;
        });
        var phases = new List<string>();
        Get<StringVar>(Get<TechniquePhaseController>(stage.Act, "techPhaseController"), "completed").RegisterListener(new Listener(e => phases.Add(((StringVar)e).value)));
        // The top card is kept to check later that it was dealt first.
        var top = deck[deck.Count - 1];

        stage.Direction.Start();
        stage.Frames(8);
        // After 8 frames, one card has left the deck.
        Assert.Equal(51, deck.Count);
        stage.Frames(120);

        stage.NoErrors();
        // Two deal-card phases per deal cycle, one cycle per hand, then the deal completes.
        Assert.Equal(new[] { "run", "deal-card", "deal-card", "deal-cycle", "deal-card", "deal-card", "deal-cycle", "deal-complete" }, phases);
        var dealt = Get<SkeletonAnimation>(stage.Act, "m_rightHandSkeleton").Skeleton.Skin;
        var first = dealt.GetAttachment(Get<SkeletonAnimation>(stage.Act, "m_rightHandSkeleton").Skeleton.Data.FindSlotIndex("Player02_Card04"), "Player02_Card04");
        // The first seat's first card shows a region named after the top card's sprite path.
        Assert.Equal(top.spritePath, Get<AtlasRegion>(first, "region").name);
        // Once the deal ends, the dealt cards are back in the deck.
        Assert.Equal(52, deck.Count);
        Assert.Equal(1, stage.Handler.Completed);
    }

    [Fact]
    public void CutNullifyStallWithItsBeatMissedIsAMistakeAndStillFinishes()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var stage = Play<CutNullifyAct>("CutNullify", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<CutNullifySettings>(s.Act, "m_settings");
                SettingsOnSkeleton(settings, Get<SkeletonAnimation>(s.Act, "m_handsSkeleton"));
                // A single stall pattern whose input is N, replacing whatever Fill put in the
                // list.
                settings.m_techniquesData = new List<CutNullifyAct.Pattern>
                {
                    new CutNullifyAct.Pattern { cutType = CutNullifyAct.CutNullify.Stall, inputOrder = new List<CutNullifyAct.InteractionPoint> { CutNullifyAct.InteractionPoint.N } },
                };
                settings.m_rhythmSignalDuration = 1f;
                settings.m_mistakeSuspicion = 0.2f;
            });
            var settingsAsset = Get<CutNullifySettings>(stage.Act, "m_settings");
            int mistakes = 0;
            // Counts raises of the mistake event on the suspicion system the act shares with its
            // controller.
            Get<GameEvent>(Get<SuspicionSystem>(stage.Act, "suspicionSystem"), "mistakeEvent").RegisterListener(new Listener(_ => mistakes++));

            stage.Direction.Start();
            stage.Frames(30);
            // The player picks the stall with the south button, then lets its beat pass.
            pad.Press(GamepadButton.South);
            // The button is held for exactly one 1/30 s frame.
            EngineLoop.RunFrame(1f / 30f);
            pad.Release(GamepadButton.South);
            stage.Frames(150);

            stage.NoErrors();
            Assert.Equal(1, mistakes);
            // The settings' rhythm mistake flag is left true.
            Assert.True(settingsAsset.m_hasMadeRhythmMistake.value);
            Assert.True(Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            // Track 0 ends on the animation named after the m_stallPart_03 field.
            Assert.Equal("m_stallPart_03", Get<SkeletonAnimation>(stage.Act, "m_handsSkeleton").AnimationState.GetCurrent(0).Animation.Name);
            Assert.Equal(1, stage.Handler.Completed);
        }
        finally
        {
            InputSystem.RemoveDevice(pad);
        }
    }

    [Fact]
    public void ExpertShuffleShuffledThroughWithoutAJogFails()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            // Unlike the single-card techniques, this deck is made with FreshDeck(true).
            deck.FreshDeck(true);
            var stage = Play<ExpertShuffleAct>("ExpertShuffle", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<ExpertShuffleSettings>(s.Act, "m_settings");
                foreach (var hand in new[] { "m_leftHandSkeleton", "m_rightHandSkeleton" })
                    SettingsOnSkeleton(settings, Get<SkeletonAnimation>(s.Act, hand), 13);
                MiniCards(Get<UICardDeckDisplay>(s.Act, "m_deckDisplay"));
                // The hand stack display stays hidden; it skips its updates while inactive.
                Get<HandStackUIController>(s.Act, "m_handStackUI").gameObject.SetActive(false);
                Set(s.Direction, "cards", Asset(typeof(CardsVar), "cards", v => ((CardsVar)v).value = deck));
                // The direction's stack constraint is one face card of any suit.
                Get<StackConstraintsRef>(s.Direction, "stackConstraints")._constant = new StackOfKindConstraint(1, new CardConstraint(CardValue.Face, Suit.All));
                // A table of four empty seats.
                settings.m_activeTable.value = new TableData(Enumerable.Range(0, 4).Select(_ => new TableData.Seat()).ToArray());
                // The initial shuffle size ranges from 5 to 10.
                settings.m_initialShuffleSize = new IntRange { min = 5, max = 10 };
                Dialogue();
            });
            var phases = new List<string>();
            Get<StringVar>(Get<ExpertShuffleSettings>(stage.Act, "m_settings").techPhaseController, "completed").RegisterListener(new Listener(e => phases.Add(((StringVar)e).value)));

            stage.Direction.Start();
            stage.Frames(5);
            // Packs only, no injog or outjog to hold the stack: the deck runs out.
            for (int i = 0; i < 30 && stage.Handler.Completed == 0; i++)
            {
                pad.Press(GamepadButton.DpadDown);
                stage.Frames(2);
                pad.Release(GamepadButton.DpadDown);
                stage.Frames(25);
            }
            stage.Frames(60);

            stage.NoErrors();
            Assert.Equal("start", phases.First());
            Assert.Contains("pack", phases);
            // The last two phases must be begin-end, then end.
            Assert.Equal(new[] { "begin-end", "end" }, phases.Skip(phases.Count - 2));
            // All 52 cards are back in the deck.
            Assert.Equal(52, deck.Count);
            Assert.True(Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.Equal(1, stage.Handler.Completed);
        }
        finally
        {
            InputSystem.RemoveDevice(pad);
        }
    }

    [Fact]
    public void FingersTutorialSignalsTheSuitOnTheDpadAndStopsTheDirection()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var hand = new Cards();
            hand.FreshDeck(false);
            while (hand.Count > 1) hand.Take(hand.Count - 1);
            var stage = Play<FingersAltAct>("Fingers", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<FingersSettings>(s.Act, "m_fingersSettings");
                // Five signal skins and five suit icons. The icons are sprites made with a null
                // texture.
                settings._signalSkins = Enumerable.Range(0, 5).Select(i => "signal" + i).ToArray();
                settings._suitsIcons = Enumerable.Range(0, 5).Select(_ => Sprite.Create(null, default, default)).ToArray();
                var cards = Get<SkeletonAnimation>(s.Act, "_cardsSkeletonAnim");
                SettingsOnSkeleton(settings, cards);
                // The top card of the hand shows on the player's hand skin.
                var data = cards.skeletonDataAsset.GetSkeletonData(true);
                // A TopCard attachment on the "player" skin that Skeleton adds to every built
                // skeleton.
                data.FindSkin("player").SetAttachment(data.AddSlot("TopCard", "root").Index, "TopCard", new Attachment("TopCard"));
                Set(s.Direction, "tutorialRun", true);
                // The direction is asked to signal the ace of hearts.
                Get<SuitRef>(s.Direction, "suitToSignal")._constant = Suit.Hearts;
                Get<CardValueRef>(s.Direction, "valueToSignal")._constant = CardValue.Ace;
                Get<CardsRef>(s.Direction, "playerHand")._constant = hand;
                Dialogue();
            });

            stage.Direction.Start();
            stage.Frames(5);
            // Two steps down on the d-pad go past clubs to hearts; the south button signals it.
            foreach (var button in new[] { GamepadButton.DpadDown, GamepadButton.DpadDown, GamepadButton.South })
            {
                // Each button is held 3 frames, then released for 3 frames.
                pad.Press(button);
                stage.Frames(3);
                pad.Release(button);
                stage.Frames(3);
            }
            stage.Frames(30);

            stage.NoErrors();
            // The suit variable ends on hearts.
            Assert.Equal(Suit.Hearts, Get<FingersSettings>(stage.Act, "m_fingersSettings")._suit.value);
            Assert.True(Get<GameObject>(stage.Act, "correctSuit").activeSelf);
            Assert.False(Get<GameObject>(stage.Act, "wrongSuit").activeSelf);
            Assert.Equal(1, stage.Handler.Completed);
        }
        finally
        {
            InputSystem.RemoveDevice(pad);
        }
    }

    [Fact]
    public void FingersCrossUiShownForADurationFadesInTheReferencedCard()
    {
        EngineLoop.Reset();
        var ace = new Sprite();
        var ui = Make<FingersCrossUI>("Fingers UI", ("m_background", new GameObject("Background").AddComponent<UnityEngine.UI.Image>()),
            ("m_card", new GameObject("Card").AddComponent<UnityEngine.UI.Image>()), ("m_aCard", ace),
            ("m_cardRef", Asset<CardValueVar>(null, ("_value", CardValue.Ace))));

        // Shows the choice for 1 s. The check below comes at 0.6 s.
        ui.SetChoice(1f);
        EngineLoop.RunSeconds(0.6f);

        var card = Get<UnityEngine.UI.Image>(ui, "m_card");
        Assert.Same(ace, card.sprite);
        // The card's alpha is 1, to three decimal places.
        Assert.Equal(1f, card.color.a, 3);
    }

    [Fact]
    public void HaymowShuffleShuffledThroughInPacksOnTheDpadIsJudgedByItsStack()
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var deck = new Cards();
            deck.FreshDeck(true);
            // The same constraint object goes to the direction and into the verdict check below,
            // so both judge the deck by one rule.
            var stack = new StackOfKindConstraint(1, new CardConstraint(CardValue.Face, Suit.All));
            var stage = HaymowStage(deck, stack);
            var phases = new List<string>();
            Get<StringVar>(Get<HaymowShuffleSettings>(stage.Act, "m_settings").techPhaseController, "completed").RegisterListener(new Listener(e => phases.Add(((StringVar)e).value)));

            stage.Direction.Start();
            stage.Frames(5);
            // Packs are shuffled off with the d-pad until too few cards are left for another.
            for (int i = 0; i < 10 && stage.Handler.Completed == 0; i++)
            {
                pad.Press(GamepadButton.DpadDown);
                stage.Frames(2);
                pad.Release(GamepadButton.DpadDown);
                stage.Frames(25);
            }
            stage.Frames(60);

            stage.NoErrors();
            Assert.Equal("start", phases.First());
            Assert.Contains("pack", phases);
            Assert.Equal("end", phases.Last());
            Assert.Equal(52, deck.Count);
            // The act fails exactly when the final deck does not satisfy the stack.
            Assert.Equal(!stack.IsSatisfiedBy(deck), Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.Equal(1, stage.Handler.Completed);
        }
        finally
        {
            InputSystem.RemoveDevice(pad);
        }
    }

    [Fact]
    public void HaymowShuffleEndsOnTheExitEvent()
    {
        var deck = new Cards();
        deck.FreshDeck(true);
        var stage = HaymowStage(deck, new StackOfKindConstraint(1, new CardConstraint(CardValue.Face, Suit.All)));
        var phases = new List<string>();
        var settings = Get<HaymowShuffleSettings>(stage.Act, "m_settings");
        Get<StringVar>(settings.techPhaseController, "completed").RegisterListener(new Listener(e => phases.Add(((StringVar)e).value)));

        stage.Direction.Start();
        stage.Frames(5);
        // Raised after 5 frames, before any pack is shuffled.
        settings.exitTechnique.Raise();
        stage.Frames(60);

        stage.NoErrors();
        Assert.Equal("end", phases.Last());
        // Even when ended at once, the deck is whole again.
        Assert.Equal(52, deck.Count);
        Assert.Equal(1, stage.Handler.Completed);
    }

    /// <summary>
    /// Shared wiring for both Haymow tests. This direction takes its constraint through
    /// constraintsRef, where the expert shuffle uses stackConstraints.
    /// </summary>
    static Stage<HaymowShuffleAct> HaymowStage(Cards deck, StackConstraints stack) => Play<HaymowShuffleAct>("HaymowShuffle", s =>
    {
        ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
        var settings = Get<HaymowShuffleSettings>(s.Act, "m_settings");
        foreach (var hand in new[] { "m_leftHandSkeleton", "m_rightHandSkeleton" })
            SettingsOnSkeleton(settings, Get<SkeletonAnimation>(s.Act, hand), 13);
        MiniCards(Get<UICardDeckDisplay>(s.Act, "m_deckDisplay"));
        // The hand stack display stays hidden; it skips its updates while inactive.
        Get<HandStackUIController>(s.Act, "m_handStackUI").gameObject.SetActive(false);
        Set(s.Direction, "cards", Asset(typeof(CardsVar), "cards", v => ((CardsVar)v).value = deck));
        Get<StackConstraintsRef>(s.Direction, "constraintsRef")._constant = stack;
        Dialogue();
    });

    /// <summary>The deck display's mini card prefab: an image with its fading border.</summary>
    static void MiniCards(UICardDeckDisplay display)
    {
        // The prefab is not parented to the scene. Its CardUIFade border is a bare GameObject.
        var card = new GameObject("Mini Card", typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(CardUIFade));
        Set(card.GetComponent<CardUIFade>(), "m_borderImage", new GameObject("Border"));
        Set(display, "m_deckPrefab", card);
    }

    /// <summary>The dialogue controller the acts ask whether dialogue is showing; none is.</summary>
    static void Dialogue()
    {
        var go = new GameObject("Dialogue");
        // The object stays inactive, so the controller never wakes. Its static instance and its
        // BoolVar are assigned by hand instead.
        go.SetActive(false);
        DialogueController.instance = go.AddComponent<DialogueController>();
        DialogueController.instance.isDialogueShowing = ScriptableObject.CreateInstance<BoolVar>();
    }

    /// <summary>
    /// Adapts a callback to IGameEventListener, so tests can register lambdas on GameEvents and
    /// StringVars.
    /// </summary>
    sealed class Listener : IGameEventListener
    {
        readonly Action<GameEvent> m_Raised;
        public Listener(Action<GameEvent> raised) => m_Raised = raised;
        public void OnEventRaised(GameEvent raisedEvent) => m_Raised(raisedEvent);
    }
}
