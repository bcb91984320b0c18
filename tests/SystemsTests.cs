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
}
