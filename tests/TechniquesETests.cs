using System;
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
/// The techniques bend card, ineffective shuffle, intro shuffle UI, duel, pile unpile and single stack card: each direction
/// runs its act on the active mini scene, the player's input plays it through over frames, and the act's finished event
/// stops the direction.
/// </summary>
[Collection("Engine")]
public class TechniquesETests
{
    static readonly string[] HandSlots = { "Common/cardblank0", "Common/cardblank1", "Common/cardblank2", "Common/cardblank3", "Common/cardblank4", "Common/cardblank5", "TopCard" };
    static readonly string[] HandKeys = { "Card 0", "Card 1", "Card 2", "Card 3", "Card 4", "Card 5", "TopCard" };

    /// <summary>The scene's plain parts under <paramref name="c"/>: a child for each serialized game object, transform or
    /// component field the test leaves empty (a box for a 2D collider), its own fields filled.</summary>
    static void Parts(Component c)
    {
        foreach (var f in c.GetType().GetFields(Fields).Where(f => f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
        {
            var type = f.FieldType == typeof(Collider2D) ? typeof(BoxCollider2D) : f.FieldType;
            if (f.GetValue(c) as UnityEngine.Object != null || !(type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) || type.IsAbstract) continue;
            var go = new GameObject(f.Name);
            go.SetActive(false);
            go.transform.SetParent(c.transform);
            if (type == typeof(GameObject)) f.SetValue(c, go);
            else if (type == typeof(Transform)) f.SetValue(c, go.transform);
            else
            {
                var part = go.AddComponent(type);
                Fill(part);
                f.SetValue(c, part);
            }
            go.SetActive(true);
        }
    }

    static object Enum(object target, string field, string name) => System.Enum.Parse(Field(target.GetType(), field).FieldType, name);

    [Theory]
    [InlineData(CardValue.King, GamepadButton.DpadLeft, false)]
    [InlineData(CardValue.King, GamepadButton.DpadRight, true)]
    [InlineData(CardValue.Two, GamepadButton.DpadLeft, true)]
    public void BendCardBendsTheLastCardWhichWayTheHandDropsAndStopsTheDirection(CardValue value, GamepadButton side, bool failed)
    {
        var pad = InputSystem.AddDevice<Gamepad>();
        try
        {
            var card = new Card(value, Suit.Hearts);
            var stage = Play<BendCardAct>("BendCard", s =>
            {
                ControlSchemeSwitcher.Instance.SetScheme(InputManager.Scheme.Gamepad);
                var settings = Get<BendCardSettings>(s.Act, "m_bendCardSettings");
                settings.m_bendCardSkin = "cards";
                // The act's hand holds five cards until it runs.
                settings.m_staticAnim = Enumerable.Range(1, 5).Select(n => "static " + n).ToArray();
                settings.m_selectAndPlayAnim = new[] { "play 1" };
                settings.m_emptyCardSkin = "default";
                settings.m_cardSkin = "cards";
                settings.m_initialSkin = "default";
                settings.m_bendEntryAnim = "entry";
                settings.m_bendAnim = "bend";
                settings.m_forwardDropAnim = "forward drop";
                settings.m_backwardDropAnim = "backward drop";
                settings.m_bendEntryShadowAnim = "entry";
                settings.m_bendShadowAnim = "bend";
                settings.m_forwardDropShadowAnim = "forward drop";
                settings.m_backwardDropShadowAnim = "backward drop";
                settings.m_cardFallAnim = "fall";
                settings.m_cardFlatAnim = "flat";
                settings.m_forwardHighAnim = settings.m_forwardMediumAnim = settings.m_forwardLowAnim = "forward";
                settings.m_backwardHighAnim = settings.m_backwardMediumAnim = settings.m_backwardLowAnim = "backward";
                settings.m_startHandPosition = Vector3.zero;
                settings.m_lowerYAxisBoundary = -3f;
                settings.m_upperYAxisBoundary = 1f;
                settings.m_leftXAxisBoundary = -3f;
                settings.m_rightXAxisBoundary = 3f;
                settings.m_tableSoftBoundaryRange = 3f;
                settings.m_joystickSensitivity = 4f;
                settings.m_bendBoneName = "card";
                settings.m_feedbackDisplayTime = 0.2f;
                Set(s.Act, "m_handSkeleton", Skeleton(s.Act, "hand", settings.m_staticAnim.Append("play 1").ToArray(), cardSlots: HandSlots, cardKeys: HandKeys));
                var sideAnimations = new[] { "entry", "bend", "forward drop", "backward drop" };
                // The side hand wears its own skin from the start, which the act dresses in the player's hand.
                var side = Skeleton(s.Act, "side hand", sideAnimations, new[] { "side" }, new[] { "card" });
                side.initialSkinName = "side";
                Set(s.Act, "m_sideHandSkeleton", side);
                Set(s.Act, "m_sideHandShadowSkeleton", Skeleton(s.Act, "side hand shadow", sideAnimations));
                Set(s.Act, "m_bendCardSkeleton", Skeleton(s.Act, "bent card", new[] { "fall", "flat", "forward", "backward" }, cardSlots: new[] { "Common/cardblank" }));
                Parts(s.Act);
                Set(s.Direction, "cards", ScriptableObject.CreateInstance<CardsVar>());
                Get<CardsVar>(s.Direction, "cards").value = new Cards { card };
                Set(s.Direction, "cardsToPlay", Int(1));
                Set(s.Direction, "uiMode", Enum(s.Direction, "uiMode", "Off"));
            });
            var destination = Get<CardsVar>(stage.Direction, "destination");
            destination.value = new Cards();

            stage.Direction.Start();
            stage.Frames(45);
            Assert.Same(card, destination.value[0]);
            pad.Press(GamepadButton.DpadDown);
            pad.Press(side);
            stage.Frames(30);
            pad.Press(GamepadButton.South);
            stage.Frames(2);
            pad.Release(GamepadButton.South);
            pad.Release(GamepadButton.DpadDown);
            pad.Release(side);
            Assert.Equal(0, stage.Handler.Completed);

            stage.Frames(120);
            // A face card is bent backwards (the hand dropping to the left), any other forwards; else it is a mistake.
            Assert.Equal(side == GamepadButton.DpadRight ? BendCardAct.BendState.ForwardBig : BendCardAct.BendState.BackwardBig, stage.Act.bendState);
            Assert.Equal(failed, Get<BoolVar>(stage.Act, "failedTechniqueVar").value);
            Assert.False(stage.Act.enabled);
            Assert.Equal(1, stage.Handler.Completed);
            Assert.True(stage.Errors.Count == 0, string.Join("\n", stage.Errors));
        }
        finally { InputSystem.RemoveDevice(pad); }
    }
}
