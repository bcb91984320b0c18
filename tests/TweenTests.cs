/*
 * Tests the punch-scale tween on the engine loop: a punch lifts scale above rest, then settles at
 * exactly one and clears IsAnimating; a second punch mid-tween snaps scale back to one first.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class TweenTests
{
    static PunchScaleOnTrigger MakePuncher()
    {
        var go = new GameObject("Puncher");
        // Setting fields while inactive puts them in place before Awake and OnEnable run on
        // activation.
        go.SetActive(false);
        var p = go.AddComponent<PunchScaleOnTrigger>();
        void Set(string field, object value) => typeof(PunchScaleOnTrigger).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(p, value);
        Set("scale", 0.5f);
        Set("duration", 0.5f);
        Set("vibrato", 10);
        Set("elasticity", 1f);
        // No triggers, so only direct Punch calls start the tween.
        Set("triggers", new GameEvent[0]);
        go.SetActive(true);
        return p;
    }

    [Fact]
    public void PunchSwellsOnTheEngineLoopThenSettlesAtRestAndReportsDone()
    {
        EngineLoop.Reset();
        var p = MakePuncher();

        p.Punch();
        Assert.True(p.IsAnimating);
        EngineLoop.RunFrame();
        Assert.True(p.transform.localScale.x > 1.2f);

        // RunUntil's result is asserted with a limit of 60, so a tween that never ends fails
        // instead of hanging.
        Assert.True(EngineLoop.RunUntil(() => !p.IsAnimating, 60));
        Assert.Equal(Vector3.one, p.transform.localScale);
    }

    [Fact]
    public void APunchDuringAPunchSnapsTheFirstToRestSoTheyDoNotPileUp()
    {
        EngineLoop.Reset();
        var p = MakePuncher();

        p.Punch();
        EngineLoop.RunFrame();
        Assert.NotEqual(Vector3.one, p.transform.localScale);
        p.Punch();
        Assert.Equal(Vector3.one, p.transform.localScale);
        Assert.True(p.IsAnimating);

        Assert.True(EngineLoop.RunUntil(() => !p.IsAnimating, 60));
        Assert.Equal(Vector3.one, p.transform.localScale);
    }
}
