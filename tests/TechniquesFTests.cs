using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DirectorSystem;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static TechniqueKit;

/// <summary>
/// The marking, mirror, palming and shiner techniques: each direction runs its act on the active mini scene, the act
/// plays through over frames with the player's input, and the act's finished event stops the direction.
/// </summary>
[Collection("Engine")]
public class TechniquesFTests
{
    /// <summary>A plain child object of the mini scene.</summary>
    static GameObject Part(Component parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    [Fact]
    public void MirrorMovesWithTheDraggedPointerThenStopsTheDirectionWhenThePlayerExits()
    {
        var spy = ScriptableObject.CreateInstance<Talker>();
        var stage = Play<MirrorAct>("Mirror", s =>
        {
            var settings = Get<MirrorSettings>(s.Act, "m_settings");
            settings.m_movementSpeed = 0.01f;
            settings.m_leftBoundary = 10f;
            settings.m_rightBoundary = -10f;
            settings.m_upperYBoundary = 10f;
            settings.m_lowerYBoundary = -10f;
            Set(s.Act, "m_background", Part(s.Act, "background"));
            Set(s.Act, "m_mirrorEnvironment", Part(s.Act, "mirror"));
            Set(s.Act, "m_cardsSkeleton", Skeleton(s.Act, "cards", new[] { "idle" }));
            var skins = (IList)Field(typeof(MirrorAct), "m_characterSkinData").GetValue(s.Act);
            var skin = Activator.CreateInstance(skins.GetType().GetGenericArguments()[0]);
            Set(skin, "characterName", new TalkerRef[0]);
            skins.Add(skin);
            var seats = Enumerable.Range(0, 3).Select(i => new TableData.Seat { hand = ScriptableObject.CreateInstance<CardsVar>(), talker = ScriptableObject.CreateInstance<Talker>() }).ToArray();
            seats[2].talker = spy;
            Get<TableDataVar>(s.Direction, "table").value = new TableData(seats);
            Set(s.Direction, "spyCharacter", new TalkerRef { _mode = RefMode.Constant, _constant = spy });
        });
        var background = Get<GameObject>(stage.Act, "m_background").transform;
        var mirror = Get<GameObject>(stage.Act, "m_mirrorEnvironment").transform;

        stage.Direction.Start();
        stage.Frames(2);
        Assert.Equal("swipe", Get<StringVar>(stage.Act, "m_objectiveText").value);
        Mouse.current.MoveTo(new Vector2(100f, 100f));
        Mouse.current.leftButton.Press();
        stage.Frames(2);
        Mouse.current.MoveTo(new Vector2(300f, 100f));
        stage.Frames(30);
        Mouse.current.leftButton.Release();
        stage.Frames(2);

        Assert.Equal(2f, background.position.x, 3);
        Assert.Equal(-2f, mirror.position.x, 3);
        Assert.Equal(0, stage.Handler.Completed);
        Get<MirrorSettings>(stage.Act, "m_settings").m_exitTechnique.Raise();
        stage.Frames(2);

        Assert.False(stage.Act.enabled);
        Assert.Equal(1, stage.Handler.Completed);
        Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
    }
}
