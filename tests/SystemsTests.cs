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
        Resources.Clear();
        Host.Scenes.AddAll();
        Host.Scenes.AddAssets();
        Host.Boot.Start(Host.Scenes.First);
        Assert.Equal(Host.Scenes.First, SceneManager.GetActiveScene().name);
        var logo = Object.FindObjectOfType<CanvasGroup>(true);
        float shown = 0f;
        System.Action watch = () => { if (logo != null) shown = Mathf.Max(shown, logo.alpha); };
        EngineLoop.AfterLateUpdate += watch;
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
        monitor.transform.SetParent(gui.transform);
        gui.State = DebugGUI.DebugGUI.States.Minimal;
        Assert.Same(gui, monitor.Owner);

        var message = "Deck lost " + System.Guid.NewGuid();
        Debug.LogError(message);
        monitor.Sync(gui.State);

        Assert.True(monitor.GetIsVisible(gui.State));
        Assert.Contains(message, TestKit.Get<string>(monitor, "m_FirstError") + TestKit.Get<string>(monitor, "m_LastError"));
        gui.State = DebugGUI.DebugGUI.States.Off;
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

    [Fact]
    public void ABetRaisedAndConfirmedTakesTheStakeFromThePlayer()
    {
        EngineLoop.Reset();
        Resources.Clear();
        Host.Scenes.AddAssets();
        TestKit.Asset<Fentafen.Localisation.LocalisationManager>("Localisation Manager");
        var money = TestKit.Asset<IntVar>();
        money.value = 100;
        var spent = TestKit.Asset<IntVar>();
        var confirm = Button("Confirm");
        var label = confirm.gameObject.AddComponent<Fentafen.Localisation.LocalisedText>();
        var doubleDown = new GameObject("Double Down").AddComponent<UI.UIShowable>();
        var bet = TestKit.Make<BettingUI>("Betting UI",
            ("m_MoneyChangeComplete", TestKit.Asset<SyncEvent>()), ("m_AmountLabel", new GameObject("Amount").AddComponent<TMPro.TextMeshProUGUI>()),
            ("m_IncreaseButton", Button("Increase")), ("m_DecreaseButton", Button("Decrease")), ("m_ConfirmButton", confirm), ("m_ConfirmLabel", label),
            ("m_CancelButton", Button("Cancel")), ("m_TransactionResultVar", TestKit.Asset<BoolVar>()), ("m_TransactionAmountVar", TestKit.Asset<IntVar>()),
            ("m_MoneyVar", money), ("m_SpentVar", spent), ("m_RepeatDelayCurve", new AnimationCurve(new Keyframe(0f, 0.5f))),
            ("m_RefreshTriggers", new GameEvent[0]), ("m_DoubleDownShowable", doubleDown), ("m_ValueChangeButtons", new GameObject("Value Buttons")));
        bet.gameObject.SetActive(false);
        EngineLoop.RunFrame();

        var result = bet.Show(BettingUI.Preset, 10, isAdjustable: true, minimum: 10, maximum: 50);
        EngineLoop.RunFrame();
        bet.IncreasePressed();
        EngineLoop.RunFrame();
        bet.IncreaseReleased();
        confirm.Click();

        Assert.True(result.value);
        Assert.Equal(20, spent.value);
        Assert.Equal(80, money.value);
        Assert.False(bet.gameObject.activeSelf);
    }
}
