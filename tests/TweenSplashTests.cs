/*
 * Checks that the splash fade advances while Time.timeScale is zero, sampling alpha after fade-in
 * and fade-out.
 */
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class TweenSplashTests
{
    [Fact]
    public void SplashFadeRunsOnRealTimeWhileTheGameIsPaused()
    {
        EngineLoop.Reset();
        Time.timeScale = 0f;
        var go = new GameObject("Splash");
        go.SetActive(false);
        var cg = go.AddComponent<CanvasGroup>();
        go.AddComponent<Fentafen.SplashScreen.FadeAnimation>(); // 1 s delay, 1 s fade in, 2 s shown, 1 s fade out
        go.SetActive(true);

        // 2.1 s passes the 1 s delay and 1 s fade-in.
        EngineLoop.RunSeconds(2.1f);
        Assert.Equal(1f, cg.alpha);
        // At 5.1 s the full 5 s sequence has ended.
        EngineLoop.RunSeconds(3f);
        Assert.Equal(0f, cg.alpha);
    }
}
