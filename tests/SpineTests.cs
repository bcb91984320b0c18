/*
 * Exercises Spine-related game code against a skeleton built in code: the event logger reporting
 * "hit" on time and after a rebuild, the skin library choosing skins by costume bits, event-time
 * lookup, and IdManager lookups. HandData supplies the data, MakeSkeleton wraps it with any extra
 * components, and CaptureLogs gathers logged text. Each test resets EngineLoop first, so frames
 * and time start fresh.
 */
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using UnityEngine;
using Xunit;
using Animation = Spine.Animation;
using Event = Spine.Event;

[Collection("Engine")]
public class SpineTests
{
    // A hand skeleton made in code as the editor would load it: one bone, a hand and a card slot,
    // two costume skins and a card skin, and a swing animation that raises "hit" at 0.5 s.
    static SkeletonData HandData()
    {
        var data = new SkeletonData { Name = "hands" };
        data.AddBone("root");
        data.AddSlot("hand", "root", "hand");
        data.AddSlot("card", "root", "card");
        foreach (var name in new[] { "hands/poor", "hands/rich" })
        {
            var skin = new Skin(name);
            // The index is the slot's: "hand" was added first (0) and "card" second (1), which is
            // why the card skin uses 1.
            skin.SetAttachment(0, "hand", new Attachment(name + "-hand"));
            data.Skins.Add(skin);
        }
        var cards = new Skin("cards");
        cards.SetAttachment(1, "card", new Attachment("card-back"));
        data.Skins.Add(cards);
        var hit = new EventData("hit");
        data.Events.Add(hit);
        data.Animations.Add(new Animation("swing", 1f, new Event(0.5f, hit)));
        data.Animations.Add(new Animation("idle", 2f));
        return data;
    }

    static SkeletonAnimation MakeSkeleton(SkeletonData data, params System.Type[] components)
    {
        var go = new GameObject(data.Name);
        // The object stays inactive while components are added, so SkeletonAnimation and the extra
        // components wake only at the SetActive(true) below, after skeletonDataAsset has been
        // assigned.
        go.SetActive(false);
        var skeleton = go.AddComponent<SkeletonAnimation>();
        skeleton.skeletonDataAsset = SkeletonDataAsset.CreateRuntimeInstance(data);
        foreach (var c in components) go.AddComponent(c);
        go.SetActive(true);
        return skeleton;
    }

    static List<string> CaptureLogs()
    {
        var logs = new List<string>();
        // Only the message text is kept, and the handler stays attached, so the list keeps filling
        // as later frames log.
        Application.logMessageReceived += (text, stack, type) => logs.Add(text);
        return logs;
    }

    [Fact]
    public void AnimationEventReachesTheLoggerWhenItsTimeComes()
    {
        EngineLoop.Reset();
        var skeleton = MakeSkeleton(HandData(), typeof(SpineAnimationEventLogger));
        var logs = CaptureLogs();

        skeleton.AnimationState.SetAnimation(0, "swing", false);
        // 0.4 s is short of the event's 0.5 s, so there is no hit yet; another 0.2 s takes the
        // track to 0.6 s, and the hit must then be logged exactly once.
        EngineLoop.RunSeconds(0.4f);
        Assert.DoesNotContain(logs, l => l.Contains("event=hit"));

        EngineLoop.RunSeconds(0.2f);
        var line = Assert.Single(logs, l => l.Contains("event=hit"));
        Assert.Contains("anim=swing frame=12", line);
    }

    [Fact]
    public void LoggerFollowsARebuiltAnimationState()
    {
        EngineLoop.Reset();
        var skeleton = MakeSkeleton(HandData(), typeof(SpineAnimationEventLogger));
        var logs = CaptureLogs();

        // The test expects the logger to notice, within one frame, that the state it listened to
        // was replaced.
        skeleton.Initialize(true);
        EngineLoop.RunFrame();
        Assert.Contains(logs, l => l.Contains("State is different"));

        skeleton.AnimationState.SetAnimation(0, "swing", true);
        // Looping swing (1 s long) for 1.6 s passes 0.5 s and 1.5 s, so the rebuilt state must
        // deliver exactly two hits.
        EngineLoop.RunSeconds(1.6f);
        Assert.Equal(2, logs.FindAll(l => l.Contains("event=hit")).Count);
    }

    [Fact]
    public void CharacterSkinIsChosenByCostumeAndDressesTheSkeleton()
    {
        EngineLoop.Reset();
        var library = ScriptableObject.CreateInstance<ActorSkinLibrary>();
        library.fallbackSkin = "hands/poor";
        library.entries = new[]
        {
            new ActorSkinLibrary.Entry { matchType = ActorSkinLibrary.MatchType.Exact, costumeType = CostumeType.Duke, skin = "hands/duke", exteriorSkin = "coat/duke" },
            new ActorSkinLibrary.Entry { matchType = ActorSkinLibrary.MatchType.Partial, costumeType = CostumeType.Rich | CostumeType.Duke, skin = "hands/rich", exteriorSkin = "coat/rich" },
        };

        // Exact needs the same costume, Partial any shared bit; the first match wins, else the fallback.
        Assert.Equal("hands/duke", library.GetSkin(CostumeType.Duke, false));
        // Duke|Fancy is not equal to Duke, so the Exact entry misses, but it shares the Duke bit
        // with Rich|Duke, so the Partial entry answers.
        Assert.Equal("hands/rich", library.GetSkin(CostumeType.Duke | CostumeType.Fancy, false));
        Assert.Equal("coat/rich", library.GetSkin(CostumeType.Rich, true));
        // Poor is expected to share no bit with either entry, leaving the fallback.
        Assert.Equal("hands/poor", library.GetSkin(CostumeType.Poor, false));

        var skeleton = MakeSkeleton(HandData()).Skeleton;
        // An empty skin is set first and then filled, so the costume's hand and the card back
        // combine into one worn skin.
        skeleton.SetSkin(new Skin("displaySkin"));
        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(library.GetSkin(CostumeType.Rich, false)));
        skeleton.Skin.AddAttachments(skeleton.Data.FindSkin("cards"));
        skeleton.SetSlotsToSetupPose();
        Assert.Equal("hands/rich-hand", skeleton.FindSlot("hand").Attachment.Name);
        Assert.Equal("card-back", skeleton.FindSlot("card").Attachment.Name);
    }

    [Fact]
    public void EventTimeIsReadFromTheAnimation()
    {
        EngineLoop.Reset();
        var skeleton = MakeSkeleton(HandData());

        Assert.Equal(0.5f, SpineUtil.FindEventTime(skeleton, "swing", "hit"));
        // idle raises no events, and 0 is what the lookup is expected to return for an absent
        // event.
        Assert.Equal(0f, SpineUtil.FindEventTime(skeleton, "idle", "hit"));
    }

    [Fact]
    public void IdManagerFindsObjectsByIdEvenWhenInactive()
    {
        EngineLoop.Reset();
        var go = new GameObject("chair");
        var id = go.AddComponent<Id>();
        go.SetActive(false);

        Assert.Same(go, IdManager.Lookup(id.ID));
        Assert.Contains(id.ID, IdManager.AllIDs);
        // A freshly issued id belongs to no object yet, so its lookup is null.
        Assert.Null(IdManager.Lookup(IdManager.GetNewId()));
    }
}
