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
}
