// Analytics: an event logged during play is collected by AnalyticsLogger, with its scene, and written out when the session ends.
using System;
using System.IO;
using System.Reflection;
using Fentafen.Analytics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Engine")]
public class AnalyticsTests
{
    /// <summary>A start-up method, as the engine runs it (host/ runs them all; the start may already have run these).</summary>
    static void StartUp(Type type, string method) => type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);

    [Fact]
    public void AnEventIsLoggedWithItsFieldsAndWrittenWhenTheSessionEnds()
    {
        EngineLoop.Reset();
        StartUp(typeof(AnalyticsManager), "BeginSession");
        var subscribed = (Delegate)typeof(AnalyticsManager).GetField("EventAdded", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        if (Array.TrueForAll(subscribed.GetInvocationList(), d => d.Method.DeclaringType != typeof(AnalyticsLogger)))
            StartUp(typeof(AnalyticsLogger), "Initialise");
        SceneManager.AddScene("Tavern", () => { });
        SceneManager.LoadScene("Tavern");
        EngineLoop.RunFrame();

        var folder = Directory.CreateTempSubdirectory().FullName;
        var previous = Environment.CurrentDirectory;
        Environment.CurrentDirectory = folder;
        try
        {
            AnalyticsManager.LogEvent("Tavern_Round1_PlayerMoney", "35");
            AnalyticsManager.SetState("Chapter", "2");
            Application.Quit();
        }
        finally { Environment.CurrentDirectory = previous; }

        // Each start-up in this test process adds a listener, so the log may be written more than once.
        var log = File.ReadAllText(System.Linq.Enumerable.Max(Directory.GetFiles(Path.Combine(folder, "Analytics"))));
        Assert.Contains("\"EventID\": \"Tavern_Round1_PlayerMoney\"", log);
        Assert.Contains("\"Value\": \"35\"", log);
        Assert.Contains("\"Scene\": \"Tavern\"", log);
        Assert.Contains("\"StateID\": \"Chapter\"", log);
    }
}
