// The techniques' fixture: a direction and its act on a MiniScene, wired as the engine loads them.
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
using Animation = Spine.Animation;

static class TechniqueKit
{

    internal const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    internal sealed class CompleteHandler : IDirectionCompleteHandler
    {
        public int Completed;
        public void DirectionComplete(Direction direction) => Completed++;
    }

    internal static FieldInfo Field(Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var f = t.GetField(name, Fields);
            if (f != null) return f;
        }
        throw new MissingFieldException(type.Name, name);
    }

    internal static void Set(object target, string name, object value) => Field(target.GetType(), name).SetValue(target, value);
    internal static T Get<T>(object target, string name) => (T)Field(target.GetType(), name).GetValue(target);

    /// <summary>Awake and OnEnable, as the engine runs them on an asset once its fields are loaded.</summary>
    internal static readonly MethodInfo Load = typeof(ScriptableObject).GetMethod("Load", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// What a saved scene or asset holds where the test sets nothing: an asset for each asset reference (vars, events,
    /// settings, systems; each loaded once its own fields are), an instance for each serializable class, and empty arrays
    /// and lists.
    /// </summary>
    internal static void Fill(object target, int depth = 2)
    {
        for (var t = target.GetType(); t != null && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(Fields).Where(f => !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)))
            {
                var type = f.FieldType;
                var value = f.GetValue(target);
                if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && value as ScriptableObject == null)
                {
                    var asset = (ScriptableObject)Activator.CreateInstance(type, true);
                    asset.name = f.Name;
                    f.SetValue(target, asset);
                    if (depth > 0) Fill(asset, depth - 1);
                    Audible(asset);
                    Load.Invoke(asset, null);
                }
                else if (value == null && type.IsArray) f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                else if (value == null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(type));
                else if (value == null && type.IsClass && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type != typeof(string)
                         && type.IsSerializable && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null && depth > 0)
                {
                    var instance = Activator.CreateInstance(type);
                    f.SetValue(target, instance);
                    Fill(instance, depth - 1);
                }
            }
    }

    /// <summary>A sound effect as the game's have one: with a clip (blank, a tenth of a second) for the Sfx manager to play.</summary>
    internal static void Audible(ScriptableObject asset)
    {
        if (!(asset is Fentafen.Audio.SoundEffect)) return;
        var clips = Get<System.Collections.IList>(asset, "m_Clips");
        var clip = Activator.CreateInstance(clips.GetType().GetGenericArguments()[0]);
        Set(clip, "m_Clip", AudioClip.Create(asset.name, 4410, 1, 44100, false));
        clips.Add(clip);
    }

    /// <summary>A skeleton under <paramref name="parent"/> whose data holds a root bone, the "default" skin the skin selector
    /// dresses characters in, and the named animations (0.5 s each), skins and bones; with <paramref name="cardSlots"/>,
    /// it starts in a "cards" skin holding a blank card attachment in each of those slots (under <paramref name="cardKeys"/>, or
    /// the slot's name).</summary>
    internal static SkeletonAnimation Skeleton(Component parent, string name, string[] animations, string[] skins = null, string[] bones = null, string[] cardSlots = null, string[] cardKeys = null)
    {
        var data = new SkeletonData { Name = name };
        data.AddBone("root");
        foreach (var bone in bones ?? new string[0]) data.AddBone(bone, "root");
        foreach (var skin in new[] { "default" }.Concat(skins ?? new string[0])) data.Skins.Add(new Skin(skin));
        foreach (var animation in animations) data.Animations.Add(new Animation(animation, 0.5f));
        var cards = new Skin("cards");
        for (int i = 0; cardSlots != null && i < cardSlots.Length; i++)
            cards.SetAttachment(data.AddSlot(cardSlots[i], "root", cardSlots[i]).Index, cardKeys?[i] ?? cardSlots[i], new Attachment(cardSlots[i]));
        data.Skins.Add(cards);
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        var skeleton = go.AddComponent<SkeletonAnimation>();
        if (cardSlots != null) skeleton.initialSkinName = "cards";
        skeleton.skeletonDataAsset = SkeletonDataAsset.CreateRuntimeInstance(data);
        return skeleton;
    }

    /// <summary>Names each Spine animation, skin and event field of <paramref name="settings"/> left empty after the field
    /// (<paramref name="length"/> names for an array) and adds them all to each skeleton's data: animations of 0.5 s, each
    /// raising every event twice in the order they are named (so a wait begun after the first round still sees it).</summary>
    internal static void Dress(object settings, int length, params SkeletonAnimation[] skeletons)
    {
        var named = new Dictionary<Type, List<string>> { [typeof(SpineAnimation)] = new List<string>(), [typeof(SpineSkin)] = new List<string>(), [typeof(SpineEvent)] = new List<string>() };
        for (var t = settings.GetType(); t != null; t = t.BaseType)
            foreach (var f in t.GetFields(Fields))
            {
                var attribute = f.GetCustomAttribute<SpineAttributeBase>();
                if (attribute == null || !named.ContainsKey(attribute.GetType())) continue;
                if (f.FieldType == typeof(string) && string.IsNullOrEmpty((string)f.GetValue(settings))) f.SetValue(settings, f.Name);
                if (f.FieldType == typeof(string[]) && ((string[])f.GetValue(settings) ?? new string[0]).Length == 0) f.SetValue(settings, Enumerable.Range(0, length).Select(i => f.Name + i).ToArray());
                var value = f.GetValue(settings);
                named[attribute.GetType()].AddRange(value as string[] ?? new[] { (string)value });
            }
        var events = named[typeof(SpineEvent)].Distinct().Select(e => new EventData(e)).ToList();
        foreach (var skeleton in skeletons)
        {
            var data = skeleton.skeletonDataAsset.GetSkeletonData(true);
            data.Events.AddRange(events);
            var keys = events.SelectMany((e, i) => new[] { 0.05f, 0.25f }.Select(t => new Spine.Event(t + 0.2f * i / events.Count, e))).ToArray();
            foreach (var name in named[typeof(SpineAnimation)].Distinct()) data.Animations.Add(new Animation(name, 0.5f, keys));
            foreach (var name in named[typeof(SpineSkin)].Distinct()) if (data.FindSkin(name) == null) data.Skins.Add(new Skin(name));
        }
    }

    internal static IntRef Int(int value) => new IntRef { _mode = RefMode.Constant, _constant = value };
    internal static BoolRef Bool(bool value) => new BoolRef { _mode = RefMode.Constant, _constant = value };
    internal static FloatRef Float(float value) => new FloatRef { _mode = RefMode.Constant, _constant = value };
    internal static FloatRef Float(FloatVar var) => new FloatRef { _mode = RefMode.Variable, _var = var };

    /// <summary>The act on its mini scene and the direction that runs it, joined by one finished event.</summary>
    internal sealed class Stage<TAct> where TAct : MonoBehaviour
    {
        public GameObject Scene;
        public TAct Act;
        public Direction Direction;
        public SyncEvent Finished;
        public readonly CompleteHandler Handler = new CompleteHandler();
        /// <summary>Errors and exceptions logged while the stage plays (the engine logs what a frame throws).</summary>
        public readonly List<string> Errors = new List<string>();

        /// <summary>Runs frames until the direction completes, at most <paramref name="count"/>.</summary>
        public void Frames(int count, float dt = 1f / 30f)
        {
            for (int i = 0; i < count && Handler.Completed == 0; i++) EngineLoop.RunFrame(dt);
        }
    }

    /// <summary>
    /// Makes the mini scene (inactive while it is wired, as a loading scene is) with the act on it, disabled until
    /// it runs, every serialized field filled; the skin selector that dresses the player and the accomplice; and the
    /// direction, whose <paramref name="eventField"/> holds the same finished event as a technique act. The mini
    /// scene becomes the active one through the Mini Scene Manager asset. <paramref name="wire"/> sets what a test
    /// needs beyond that (skeletons, settings) before the scene wakes.
    /// </summary>
    internal static Application.LogCallback s_Errors;

    internal static Stage<TAct> Play<TAct>(string direction, Action<Stage<TAct>> wire, string eventField = "finishedTechnique") where TAct : MonoBehaviour
    {
        TestKit.Started();
        var stage = new Stage<TAct> { Scene = new GameObject(typeof(TAct).Name), Finished = ScriptableObject.CreateInstance<SyncEvent>() };
        if (s_Errors != null) Application.logMessageReceived -= s_Errors;
        s_Errors = (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) stage.Errors.Add(text + stack); };
        Application.logMessageReceived += s_Errors;
        stage.Scene.SetActive(false);
        stage.Scene.AddComponent<MiniScene>();
        stage.Act = stage.Scene.AddComponent<TAct>();
        stage.Act.enabled = false;
        Fill(stage.Act);
        if (stage.Act is Technique technique)
        {
            Set(technique, "finishedTechnique", stage.Finished);
            SuspicionMeter(technique);
        }

        var skins = new GameObject("Skins");
        skins.SetActive(false);
        var selector = skins.AddComponent<SpineSkinSelector>();
        Fill(selector);
        var characters = Field(typeof(SpineSkinSelector), "m_Characters");
        var array = Array.CreateInstance(characters.FieldType.GetElementType(), 2);
        foreach (var (name, i) in new[] { ("Player", 0), ("Accomplice", 1) })
        {
            var library = ScriptableObject.CreateInstance<ActorSkinLibrary>();
            library.fallbackSkin = "default";
            library.entries = new ActorSkinLibrary.Entry[0];
            var character = Activator.CreateInstance(characters.FieldType.GetElementType());
            Set(character, "name", name);
            Set(character, "skins", library);
            array.SetValue(character, i);
        }
        characters.SetValue(selector, array);
        skins.SetActive(true);

        stage.Direction = (Direction)ScriptableObject.CreateInstance(typeof(Direction).Assembly.GetType("DirectorSystem." + direction, true));
        Fill(stage.Direction);
        Set(stage.Direction, eventField, stage.Finished);
        stage.Direction.CompleteHandler = stage.Handler;

        MiniSceneManager.ActiveMiniScene = stage.Scene;

        wire(stage);
        stage.Scene.SetActive(true);
        return stage;
    }

    /// <summary>The suspicion meter of the main scene, which runs the technique's suspicion system (its slides take 0.2 s).</summary>
    internal static void SuspicionMeter(Technique technique)
    {
        var system = Get<SuspicionSystem>(technique, "suspicionSystem");
        Set(system, "slideTimeCurve", AnimationCurve.Linear(0f, 0.2f, 1f, 0.2f));
        var meter = new GameObject("Suspicion");
        meter.SetActive(false);
        Set(meter.AddComponent<SuspicionController>(), "system", system);
        meter.SetActive(true);
    }

    /// <summary>A child of the mini scene with the component <typeparamref name="T"/>, its serialized fields filled.</summary>
    internal static T Child<T>(Component parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent.transform);
        var c = go.AddComponent<T>();
        Fill(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>The scene's plain parts under <paramref name="c"/>: a child for each serialized game object, transform,
    /// image, sprite, slider or text field the test leaves empty.</summary>
    internal static void Parts(Component c)
    {
        foreach (var f in c.GetType().GetFields(Fields).Where(f => f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
        {
            if (f.GetValue(c) as UnityEngine.Object != null) continue;
            var go = new GameObject(f.Name);
            if (f.FieldType == typeof(RectTransform)) go.AddComponent<RectTransform>();
            go.transform.SetParent(c.transform);
            if (f.FieldType == typeof(GameObject)) f.SetValue(c, go);
            else if (f.FieldType == typeof(RectTransform) || f.FieldType == typeof(Transform)) f.SetValue(c, go.transform);
            else if (f.FieldType == typeof(UnityEngine.UI.Image)) f.SetValue(c, go.AddComponent<UnityEngine.UI.Image>());
            else if (f.FieldType == typeof(SpriteRenderer)) f.SetValue(c, go.AddComponent<SpriteRenderer>());
            else if (f.FieldType == typeof(UnityEngine.UI.Slider)) f.SetValue(c, go.AddComponent<UnityEngine.UI.Slider>());
            else if (f.FieldType == typeof(TMPro.TMP_Text) || f.FieldType == typeof(TMPro.TextMeshProUGUI)) f.SetValue(c, go.AddComponent<TMPro.TextMeshProUGUI>());
            else UnityEngine.Object.Destroy(go);
        }
    }

    /// <summary>A prompt of the scene, answering the gamepad button (and its keyboard key) given.</summary>
    internal static Interactions.InteractionController Prompt(Component parent, InputUIManager.Buttons button)
    {
        var go = new GameObject(button + " prompt");
        go.SetActive(false);
        go.transform.SetParent(parent.transform);
        var prompt = go.AddComponent<Interactions.InteractionController>();
        Set(prompt, "m_Behaviours", new Interactions.InteractionBehaviour[0]);
        Set(prompt, "m_GamepadButton", button);
        Set(prompt, "m_IgnoreGamepadStick", true);
        go.SetActive(true);
        return prompt;
    }

    /// <summary>The gatherer's table, as its scene holds it: the settings' hand and highlight animations named, the table,
    /// highlight and hand skeletons, and an interaction for each spot of the table.</summary>
    internal static void GathererTable(GathererAltAct act)
    {
        var settings = Get<GathererSettings>(act, "m_settings");
        var hands = new List<string>();
        var highlights = new List<string>();
        foreach (var f in typeof(GathererSettings).GetFields().Where(f => f.FieldType == typeof(string[])))
        {
            if (f.GetCustomAttribute<SpineSkin>() != null) f.SetValue(settings, Enumerable.Repeat("cards", 4).ToArray());
            else
            {
                var names = Enumerable.Range(0, 6).Select(i => f.Name + " " + i).ToArray();
                f.SetValue(settings, names);
                (f.Name.Contains("Hand") ? hands : highlights).AddRange(names);
            }
        }
        settings.m_leftCardHandSkin = settings.m_rightCardHandSkin = "cards";
        settings.m_pickupDelayTime = 0.1f;
        var slots = Field(typeof(GathererAltAct), "m_tableCardSlotNames");
        Set(act, "m_cards", Skeleton(act, "table cards", new string[0], cardSlots: (string[])slots.GetValue(act)));
        Set(act, "m_cardsHighlight", Skeleton(act, "highlights", highlights.ToArray(), new[] { "cards" }));
        Set(act, "m_leftHand", Skeleton(act, "left hand", hands.ToArray(), cardSlots: new[] { "Left Hand card" }));
        Set(act, "m_rightHand", Skeleton(act, "right hand", hands.ToArray(), cardSlots: new[] { "Right Hand card" }));
        foreach (var spot in new[] { "m_bottomLeftInteraction", "m_bottomRightInteraction", "m_bottomCentreInteraction", "m_topLeftInteraction", "m_topRightInteraction", "m_topCentreInteraction", "m_leftInteraction" })
            Set(act, spot, Child<Interaction>(act, spot));
    }
}
