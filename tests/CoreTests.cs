// Tests of the core systems: vars and their events, saving to a slot, localisation.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Fentafen.Localisation;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Engine")]
public class CoreTests
{
    /// <summary>
    /// Counts raises on a var or event it is registered with directly, with no GameObject involved.
    /// </summary>
    class CountingListener : IGameEventListener
    {
        public int calls;
        public void OnEventRaised(GameEvent raisedEvent) => calls++;
    }

    /// <summary>
    /// Marked Serializable so SaveSystem.Write can store its public fields and Read can rebuild
    /// them.
    /// </summary>
    [System.Serializable]
    public class DeckState
    {
        public List<string> cards = new List<string>();
        public bool shuffled;
    }

    [Fact]
    public void SettingAVarRaisesItsEventToAnEnabledListener()
    {
        EngineLoop.Reset();
        var flag = ScriptableObject.CreateInstance<BoolVar>();
        var go = new GameObject("Listener");
        // The listener is set up while inactive, so it begins listening on activation with its
        // event and response already in place.
        go.SetActive(false);
        var listener = go.AddComponent<GameEventListener>();
        int calls = 0;
        var response = new UnityEvent();
        response.AddListener(() => calls++);
        TestKit.Set(listener, "gameEvent", flag);
        TestKit.Set(listener, "response", response);
        go.SetActive(true);

        flag.value = true;
        Assert.Equal(1, calls);

        // Disabled, the listener must ignore the next change.
        go.SetActive(false);
        flag.value = false;
        Assert.Equal(1, calls);
    }

    [Fact]
    public void AGameStateSavedToASlotIsReadBackFromTheCompressedFile()
    {
        EngineLoop.Reset();
        var gold = ScriptableObject.CreateInstance<IntVar>();
        gold.name = "Camp Gold";
        gold.value = 120;
        Assert.True(SaveSystem.SetSlotID(1));

        SaveSystem.BeginSave("campaign");
        gold.Save();
        SaveSystem.Write("deck", new DeckState { cards = { "AS", "KH" }, shuffled = true });
        string json = SaveSystem.EndSave("campaign");
        // Commit writes the slot to its file, which the next lines read.
        SaveSlots.Commit();

        var platform = new StandalonePlatformFileSystem();
        string slotFile = platform.GetSlotFilename(SaveSlots.GetSlotName(1));
        string raw = File.ReadAllText(slotFile);
        // The file does not begin with '{', so the slot is not stored as plain JSON.
        Assert.NotEqual('{', raw[0]);
        Assert.True(new BufferedFileSystem(platform, slotFile).ReadFile("campaign", out var fromDisk));
        Assert.Equal(json, fromDisk);

        // Gold is cleared so that the value of 120 can only come back from the load.
        gold.value = 0;
        SaveSystem.BeginLoad("campaign");
        gold.Load((text, ok) => { if (ok) gold.OnLoadComplete(text); });
        var deck = SaveSystem.Read<DeckState>("deck");
        SaveSystem.EndLoad("campaign");
        Assert.Equal(120, gold.value);
        Assert.Equal(new[] { "AS", "KH" }, deck.cards);
        Assert.True(deck.shuffled);
    }

    [Fact]
    public void ALocalisedKeyReadsInTwoLanguagesAndAMissingKeyIsNotFound()
    {
        EngineLoop.Reset();
        var file = new TextAsset("") { name = "Menu" };
        // The English file has a line comment and a trailing " // button" that the parser must
        // drop, leaving "Play".
        Resources.Register("en/en.Menu", new TextAsset("// main menu\nmenu.play = Play // button\nmenu.quit = Quit\n"));
        // The French text holds a literal backslash-n, which GetText must return as a newline.
        Resources.Register("fr/fr.Menu", new TextAsset("menu.play = Jouer\nmenu.quit = Quitter\\nle jeu\n"));
        var manager = ScriptableObject.CreateInstance<LocalisationManager>();
        manager.SetLanguage(Languages.English);
        manager.LoadFiles(new[] { file });

        Assert.True(manager.GetText("menu.play", out _, out var english));
        Assert.Equal("Play", english);

        manager.SetLanguage(Languages.French);
        Assert.True(manager.GetText("menu.quit", out _, out var french));
        Assert.Equal("Quitter\nle jeu", french);

        Assert.False(manager.GetText("menu.options", out _, out var missing));
        // A missing key gives false and a null text.
        Assert.Null(missing);
    }

    [Fact]
    public void AReadOnlyVarRefusesAWriteAndRaisesNothing()
    {
        EngineLoop.Reset();
        var lives = ScriptableObject.CreateInstance<IntVar>();
        // Setting the private fields directly builds the read-only var without going through its
        // setter.
        TestKit.Set(lives, "_value", 3);
        TestKit.Set(lives, "readOnly", true);
        var listener = new CountingListener();
        lives.RegisterListener(listener);

        lives.value = 0;

        Assert.Equal(3, lives.value);
        Assert.Equal(0, listener.calls);
        // A refused write also leaves the var clean, so it has nothing to save.
        Assert.False(lives.IsDirty);
    }

    [Fact]
    public void ASyncEventRaisesWhenItsLastWaitResolvesAndASceneUnloadClearsItsWaits()
    {
        EngineLoop.Reset();
        var sync = ScriptableObject.CreateInstance<SyncEvent>();
        var manager = ScriptableObject.CreateInstance<SyncEventManager>();
        TestKit.Set(manager, "m_Events", new List<SyncEvent> { sync });
        Resources.Register("SyncEvent Manager", manager);
        var listener = new CountingListener();
        sync.RegisterListener(listener);

        sync.WaitFor(new[] { "dealer", "player" });
        sync.Resolve("dealer");
        // One of the two waits is still open, so nothing is raised yet.
        Assert.Equal(0, listener.calls);
        sync.Resolve("player");
        Assert.Equal(1, listener.calls);

        // This wait is left open so the scene unload has something to clear.
        sync.WaitFor("dealer");
        LoadAndUnload("Core Table");

        Assert.Empty(sync.WaitingFor);
        Assert.False(sync.isBlocked);
        Assert.Same(manager, SyncEventManager.Instance);
    }

    [Fact]
    public void ASceneUnloadResetsThePhaseEventsAndIsLoggedWithTheScenesName()
    {
        EngineLoop.Reset();
        var phase = ScriptableObject.CreateInstance<PhaseEvent>();
        var manager = ScriptableObject.CreateInstance<PhaseEventManager>();
        TestKit.Set(manager, "m_Events", new List<PhaseEvent> { phase });
        phase.WaitFor("dealer");
        var logs = new List<string>();
        Application.LogCallback log = (text, stack, type) => logs.Add(text);
        Application.logMessageReceived += log;

        LoadAndUnload("Phase Table");
        // The handler is removed before the assertions so that a failing test does not leave it
        // attached.
        Application.logMessageReceived -= log;

        Assert.Empty(phase.WaitingFor);
        Assert.Contains("[PhaseEventManager] Scene unloaded: Phase Table", logs);
    }

    /// <summary>Loads a scene beside the others, then unloads it, each at the end of a frame as the engine does.</summary>
    static void LoadAndUnload(string scene)
    {
        // The scene's builder adds a "Table" object when the scene loads.
        SceneManager.AddScene(scene, () => new GameObject("Table"));
        // Loading additively keeps the other loaded scenes, so only this scene's unload is
        // observed.
        SceneManager.LoadScene(scene, LoadSceneMode.Additive);
        EngineLoop.RunFrame();
        SceneManager.UnloadSceneAsync(scene);
        EngineLoop.RunFrame();
    }
}
