// Stand-in for the store front-ends' managers (Steam, GOG Galaxy), which wrap sign-in services: no service is
// reached; each manager records the achievements it is told to set or clear.
using System.Collections.Generic;
using UnityEngine;

/// <summary>What both store managers do with achievements here: keep the list of those they were told to set.</summary>
public abstract class StoreAchievements<TSelf> : MonoBehaviour where TSelf : StoreAchievements<TSelf>
{
    public static TSelf Instance { get; private set; }

    /// <summary>Each achievement told to set, once per call, less those reset since.</summary>
    public readonly List<ScriptableObject> Triggered = new List<ScriptableObject>();

    protected void Awake() { if (Instance == null) Instance = (TSelf)this; }
    protected void OnDestroy() { if (Instance == this) Instance = null; }

    public void TriggerAchievement(ScriptableObject achievement) => Triggered.Add(achievement);
    public void ResetAchievement(ScriptableObject achievement) => Triggered.RemoveAll(a => a == achievement);
    public void ResetAllAchievements() => Triggered.Clear();
}

public class SteamManager : StoreAchievements<SteamManager> { }

public class GogGalaxyManager : StoreAchievements<GogGalaxyManager> { }
