/*
 * xUnit tests that run the audio mixers, music and ambient players, sound effects and achievements
 * inside the simulated engine loop, with time moved on only by EngineLoop.RunFrame, RunSeconds or
 * RunUntil. Most tests call TestKit.Started() first, then build ScriptableObject assets, fill
 * their private fields through TestKit.Set or reflection, play them, and read back AudioSource
 * state and the exposed mixer parameters that Param fetches. The achievement tests add Steam and
 * GOG store components and check what each was told through its Triggered list. Being in the
 * "Engine" collection keeps xUnit from running these tests in parallel with the other test classes
 * in that collection.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Achievements;
using Fentafen.Audio;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

[Collection("Engine")]
public class AudioTests
{
    /// <summary>
    /// GetField returns null for a misspelt or non-static name, and SetValue then throws a
    /// NullReferenceException rather than a clear error.
    /// </summary>
    static void SetStatic(Type type, string field, object value) =>
        type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);

    /// <summary>
    /// The sample count is seconds times 44100, truncated, so a 0.5 s clip is 22050 samples of one
    /// channel at 44100 Hz, not streamed.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    /// <summary>An exposed parameter of the Audio Manager's mixer, as the host's start makes it.</summary>
    static float Param(string name) { Assert.True(TestKit.Get<AudioMixer>(AudioManager.MasterMixer, "m_Mixer").GetFloat(name, out var v)); return v; }

    [Fact]
    public void MusicManagerSwitchesTrackAfterFadeAndFollowsIntensity()
    {
        // The host's start creates the mixers that Param reads, so this runs before any mixer or
        // music lookup.
        TestKit.Started();
        var music = AudioManager.Music;

        var theme = ScriptableObject.CreateInstance<MusicTrack>();
        TestKit.Set(theme, "m_Clip", Clip("theme", 30f));
        var layered = ScriptableObject.CreateInstance<IntensityMusicTrack>();
        var voices = (IList)layered.GetType().GetField("m_Voices", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(layered);
        // The base layer has threshold 0 and volume 0.6, and the drums have threshold 0.5 and
        // volume 1, so the intensity of 0.8 set later is above both thresholds.
        foreach (var (clip, threshold, volume) in new[] { (Clip("base", 20f), 0f, 0.6f), (Clip("drums", 20f), 0.5f, 1f) })
        {
            var voice = Activator.CreateInstance(voices.GetType().GetGenericArguments()[0]);
            TestKit.Set(voice, "Clip", clip);
            TestKit.Set(voice, "Volume", volume);
            TestKit.Set(voice, "IntensityThreshold", threshold);
            voices.Add(voice);
        }

        music.Play(theme);
        // The track only becomes Current after a frame has run.
        EngineLoop.RunFrame();
        Assert.Same(theme, music.Current);
        Assert.True(music.TryGetVoiceDetails(0, out _, out var themeSource));
        Assert.Equal("theme", themeSource.clip.name);
        Assert.Same(AudioManager.MusicMixer.Output, themeSource.outputAudioMixerGroup);
        EngineLoop.RunSeconds(2f);
        Assert.True(themeSource.isPlaying);
        // After 2 simulated seconds the source's time is within 0.1 s of 2, which shows playback
        // follows the loop's clock.
        Assert.InRange(themeSource.time, 1.9f, 2.1f);

        // The switch waits for the one-second fade out on the mixer before the new track's voices start.
        music.Play(layered);
        EngineLoop.RunSeconds(0.5f);
        Assert.Same(theme, music.Current);
        // Half a second into the fade, Music.Fade is neither 0 dB (full) nor -80 dB (silent).
        Assert.InRange(Param("Music.Fade"), -79f, -0.1f);
        // This brings the total to 1.1 s, just past the one-second fade.
        EngineLoop.RunSeconds(0.6f);
        Assert.Same(layered, music.Current);
        Assert.Equal(2, music.NumVoices);
        Assert.True(music.TryGetVoiceDetails(1, out _, out var drums));
        Assert.Equal("drums", drums.clip.name);
        Assert.True(drums.isPlaying);
        // Before Intensity is raised, the drums voice is already playing, but at volume 0.
        Assert.Equal(0f, drums.volume);

        // The drums fade in a frame's step at a time and are fully up after about a second.
        music.Intensity = 0.8f;
        EngineLoop.RunFrame();
        // One frame lifts the volume above 0 but leaves it under 0.1, so the rise is gradual and
        // not a jump.
        Assert.InRange(drums.volume, 0.001f, 0.1f);
        EngineLoop.RunSeconds(1f);
        // The last argument compares to 4 decimal places, so the drums have reached their full
        // authored volume of 1.
        Assert.Equal(1f, drums.volume, 4);
        // The base layer keeps its own mix level.
        Assert.True(music.TryGetVoiceDetails(0, out _, out var bass));
        Assert.Equal(0.6f, bass.volume);
        EngineLoop.RunFrame();
        // Once the switch is complete, the mixer's fade stage is back at 0 dB.
        Assert.Equal(0f, Param("Music.Fade"));
    }

    /// <summary>
    /// A looping ambience at volume 0.7 with a 10-second clip, so the clip never runs out during
    /// these tests.
    /// </summary>
    static AmbientEffect Ambience(string clip)
    {
        var effect = ScriptableObject.CreateInstance<AmbientEffect>();
        TestKit.Set(effect, "m_Clip", Clip(clip, 10f));
        TestKit.Set(effect, "m_Volume", 0.7f);
        TestKit.Set(effect, "m_Loop", true);
        return effect;
    }

    [Fact]
    public void AmbientSfxSwapsClipOnlyOnceFadedOutAndStopsInSilence()
    {
        TestKit.Started();
        var ambient = AudioManager.AmbientSfx;
        ambient.Play(Ambience("rain"));
        EngineLoop.RunSeconds(1.1f);
        Assert.True(ambient.TryGetVoiceDetails(0, out _, out var source, out var rain));
        Assert.Equal("rain", rain.name);
        Assert.Same(AudioManager.AmbientSfxMixer.Output, source.outputAudioMixerGroup);

        var wind = Ambience("wind");
        ambient.Play(wind);
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal("rain", source.clip.name);
        EngineLoop.RunSeconds(0.6f);
        Assert.Same(wind, ambient.Current);
        // The same AudioSource now holds wind, so the player reuses its voice instead of making a
        // new one.
        Assert.Equal("wind", source.clip.name);
        Assert.True(source.isPlaying && source.loop);
        Assert.Equal(0.7f, source.volume);

        // A half-second stop fade; 0.6 s later the voice has stopped and Ambient.Fade sits at -80
        // dB, the silent floor.
        ambient.Stop(0.5f);
        EngineLoop.RunSeconds(0.6f);
        Assert.False(ambient.IsPlaying);
        Assert.False(source.isPlaying);
        Assert.Equal(-80f, Param("Ambient.Fade"));
    }

    [Fact]
    public void ApplyAudioEffectDirectionSetsTheAmbientLevelAsALinearGain()
    {
        TestKit.Started();
        var effect = TestKit.Asset<AudioEffect>(null, ("m_HasAmbientLevel", true), ("m_AmbientLevel", 0.5f));
        var direction = (DirectorSystem.Direction)Host.Scenes.Asset(null, typeof(AudioEffect).Assembly.GetType("DirectorSystem.ApplyAudioEffect"),
            ("m_Effect", effect), ("m_Duration", TechniqueKit.Float(0.2f)));

        direction.Start();
        EngineLoop.RunSeconds(0.3f);
        // A linear gain of 0.5 is 20·log10(0.5) ≈ -6.02 dB, checked to 1 decimal place.
        Assert.Equal(-6.02f, Param("Ambient.Level"), 1);
    }

    static SoundEffect Effect(string clip, float seconds)
    {
        var effect = ScriptableObject.CreateInstance<SoundEffect>();
        var clips = (IList)typeof(SoundEffect).GetField("m_Clips", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(effect);
        // Passing true lets Activator use a non-public parameterless constructor of the clip entry
        // type.
        var data = Activator.CreateInstance(clips.GetType().GetGenericArguments()[0], true);
        TestKit.Set(data, "m_Clip", Clip(clip, seconds));
        clips.Add(data);
        return effect;
    }

    [Fact]
    public void SoundEffectPlaysOnSfxGroupAndMixerKeepsVolumeApartFromFade()
    {
        TestKit.Started();
        var effect = Effect("knock", 0.5f);

        int id = effect.Play(volume: 0.5f);
        Assert.NotEqual(0, id);
        Assert.True(AudioManager.Sfx.TryGetVoiceDetails(id, out var played, out var source, out _));
        Assert.Same(effect, played);
        Assert.Same(AudioManager.SfxMixer.Output, source.outputAudioMixerGroup);
        Assert.Equal(0.5f, source.volume);
        Assert.True(source.isPlaying);

        // The player's volume setting and the pause fade are two gain stages on the mixer.
        AudioManager.SfxMixer.Volume = 0.5f;
        AudioManager.SfxMixer.SetFade(0f, fadeDuration: 0.3f);
        EngineLoop.RunSeconds(0.4f);
        // A volume of 0.5 gives -6.02 dB on Sfx.Volume, while the fade to 0 drives Sfx.Fade
        // separately to -80 dB.
        Assert.Equal(-6.02f, Param("Sfx.Volume"), 2);
        Assert.Equal(-80f, Param("Sfx.Fade"));
        // Reading Volume back still gives 0.5, so the fade did not change the player's setting.
        Assert.Equal(0.5f, AudioManager.SfxMixer.Volume, 3);

        // Past the clip's end the source stops, and the watchdog sweeps the voice.
        EngineLoop.RunSeconds(0.2f);
        Assert.False(source.isPlaying);
        // RunUntil gives true once the voice is no longer playing, within the bound of 300 passed
        // to it.
        Assert.True(EngineLoop.RunUntil(() => !AudioManager.Sfx.IsPlaying(id), 300));
    }

    [Fact]
    public void SoundEffectRefusesVoicesBeyondItsLimitUntilOneEnds()
    {
        TestKit.Started();
        var effect = Effect("step", 0.2f);
        TestKit.Set(effect, "m_MaxVoices", 2);
        // With two voices allowed, the first play is delayed 0.1 s and so ends at 0.3 s, while the
        // undelayed one ends at 0.2 s.
        var longer = effect.Play(delay: 0.1f);
        effect.Play();

        Assert.Equal(0, effect.Play());
        // At 0.25 s only the undelayed voice has ended, so a third play is accepted while the
        // delayed voice is still audible.
        EngineLoop.RunSeconds(0.25f);
        Assert.NotEqual(0, effect.Play());
        Assert.True(AudioManager.Sfx.TryGetVoiceDetails(longer, out _, out var delayed, out _) && delayed.isPlaying);
    }

    static AchievementsManager Achievements(params Achievement[] achievements)
    {
        var manager = ScriptableObject.CreateInstance<AchievementsManager>();
        TestKit.Set(manager, "m_Achievements", achievements.ToList());
        // Reload runs after the list is set, so the manager works from these achievements.
        manager.Reload();
        // Writing the private static instance field makes any code that asks for the manager's
        // instance get this one.
        SetStatic(typeof(AchievementsManager), "ms_Instance", manager);
        return manager;
    }

    [Fact]
    public void VarAchievementIsRecordedOnceWhenItsVarTurnsTrueAndToldToBothStores()
    {
        EngineLoop.Reset();
        // The stores exist before any achievement fires, so each records every report it is sent.
        var steam = new GameObject("Steam").AddComponent<SteamManager>();
        var gog = new GameObject("Gog").AddComponent<GogGalaxyManager>();
        var metTheCaptain = ScriptableObject.CreateInstance<BoolVar>();
        var achievement = ScriptableObject.CreateInstance<VarAchievement>();
        TestKit.Set(achievement, "m_ID", 3);
        TestKit.Set(achievement, "m_Triggers", new System.Collections.Generic.List<GameEvent> { metTheCaptain });
        TestKit.Set(achievement, "m_Value", new BoolRef { _mode = RefMode.Variable, _var = metTheCaptain });
        var manager = Achievements(achievement);

        metTheCaptain.value = false;
        Assert.False(manager.IsAchieved(achievement));
        // Setting the var true, false, then true again gives two true transitions, yet each store
        // receives exactly one report.
        metTheCaptain.value = true;
        metTheCaptain.value = false;
        metTheCaptain.value = true;

        Assert.True(manager.IsAchieved(achievement));
        Assert.Equal(new Achievement[] { achievement }, steam.Triggered.ToArray());
        Assert.Equal(new Achievement[] { achievement }, gog.Triggered.ToArray());
    }

    [Fact]
    public void SceneAwardOfAnAchievedAchievementTellsNoStoreAndResetOnlyClearsRecordedOnes()
    {
        EngineLoop.Reset();
        var steam = new GameObject("Steam").AddComponent<SteamManager>();
        var gog = new GameObject("Gog").AddComponent<GogGalaxyManager>();
        var achievement = ScriptableObject.CreateInstance<Achievement>();
        TestKit.Set(achievement, "m_ID", 7);
        var other = ScriptableObject.CreateInstance<Achievement>();
        TestKit.Set(other, "m_ID", 8);
        var manager = Achievements(achievement, other);

        // Two scene objects award the same achievement: the second finds it achieved and tells no store.
        for (int i = 0; i < 2; i++) TestKit.Set(new GameObject("Award").AddComponent<TriggerAchievement>(), "m_Achievement", achievement);
        // One frame lets both TriggerAchievement components act.
        EngineLoop.RunFrame();

        Assert.True(manager.IsAchieved(achievement));
        Assert.False(manager.IsAchieved(other));
        Assert.Equal(new[] { achievement }, steam.Triggered.ToArray());
        Assert.Equal(new[] { achievement }, gog.Triggered.ToArray());

        // Unachieving one never recorded sends nothing; unachieving the recorded one resets it on both stores.
        manager.SetUnachieved(other);
        manager.SetAchieved(achievement, false);
        Assert.False(manager.IsAchieved(achievement));
        // The Triggered lists end empty, so the reset takes back the earlier report instead of
        // adding another entry.
        Assert.Empty(steam.Triggered);
        Assert.Empty(gog.Triggered);
    }

    /// <summary>
    /// A session of the game up to its first scene, in save slot 2: two achievements (IDs 5 and 6), the stores, and the
    /// host's assets for the rest, started as the engine does.
    /// </summary>
    static (AchievementsManager manager, Achievement achievement, Achievement other, SteamManager steam, GogGalaxyManager gog) StartSession()
    {
        EngineLoop.Reset();
        var achievement = TestKit.Asset<Achievement>(null, ("m_ID", 5));
        var other = TestKit.Asset<Achievement>(null, ("m_ID", 6));
        var manager = TestKit.Asset<AchievementsManager>("Achievements Manager", ("m_Achievements", new System.Collections.Generic.List<Achievement> { achievement, other }));
        Host.Scenes.AddAssets();
        // Initialisers run in the engine's order: those before the scene load, then those after
        // it.
        Host.Boot.RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
        Host.Boot.RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        Assert.True(SaveSystem.SetSlotID(2));
        // The stores are created after start-up, so in a second session their lists hold only what
        // the slot restore reports.
        return (manager, achievement, other, new GameObject("Steam").AddComponent<SteamManager>(), new GameObject("Gog").AddComponent<GogGalaxyManager>());
    }

    [Fact]
    public void AnAchievementSavedWithTheSlotIsRestoredNextSessionAndToldToTheStoresOnce()
    {
        var first = StartSession();
        // Clearing slot 2 first means nothing left over from an earlier session or run is loaded
        // back.
        Save.SaveManager.Instance.ResetSlot(2);
        TestKit.Make<TriggerAchievement>("Award", ("m_Achievement", first.achievement));
        EngineLoop.RunFrame();
        // The achievement recorded one frame earlier is saved with the campaign.
        Save.SaveManager.Instance.SaveCampaign();

        // The next session starts with nothing recorded until the slot data is loaded.
        var (manager, achievement, other, steam, gog) = StartSession();
        Assert.False(manager.IsAchieved(achievement));
        TestKit.Make<Save.DoSlotDataLoad>("Slot Data");
        Assert.True(manager.IsAchieved(achievement));
        Assert.False(manager.IsAchieved(other));
        Assert.Equal(new[] { achievement }, steam.Triggered.ToArray());

        // Loading the slot data again (back at the title) tells the stores nothing new.
        TestKit.Make<Save.DoSlotDataLoad>("Slot Data");
        Assert.Equal(new[] { achievement }, steam.Triggered.ToArray());
        Assert.Equal(new[] { achievement }, gog.Triggered.ToArray());
    }
}
