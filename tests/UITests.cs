// Tests of the project's UI, run on the engine stand-in: objects are made in code as a loaded scene would hold them.
using System;
using System.Reflection;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Builds small UI object trees in code, drives them through layout passes, property setters,
/// simulated seconds and pointer events, and checks the resulting sizes, positions, colours and
/// flags. Every test calls EngineLoop.Reset first, and the shared "Engine" collection keeps xUnit
/// from running these tests in parallel with others in that collection. Rect and Grid build the
/// hierarchies. Private serialized fields are filled through TestKit.Set or reflection, often while
/// the GameObject is inactive, so that the later SetActive(true) sees them already set.
/// </summary>
[Collection("Engine")]
public class UITests
{
    /// <summary>
    /// A null parent leaves the object at the root; passing false to SetParent keeps the local
    /// values instead of the world position.
    /// </summary>
    static RectTransform Rect(string name, Transform parent, Vector2 size)
    {
        var rt = new GameObject(name).AddComponent<RectTransform>();
        if (parent != null) rt.SetParent(parent, false);
        rt.sizeDelta = size;
        return rt;
    }

    /// <summary>
    /// Builds Canvas, then a 200 by 200 grid, then the given number of 10 by 10 cells; the layout
    /// is expected to replace those cell sizes.
    /// </summary>
    static UIFlexibleGridLayout Grid(int children)
    {
        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        var grid = Rect("Grid", canvas.transform, new Vector2(200, 200)).gameObject.AddComponent<UIFlexibleGridLayout>();
        for (int i = 0; i < children; i++) Rect("Cell" + i, grid.transform, new Vector2(10, 10));
        return grid;
    }

    [Fact]
    public void FlexibleGrid_LaysChildrenOutInEqualCells()
    {
        EngineLoop.Reset();
        var grid = Grid(4);

        LayoutHelper.UpdateLayout(grid.transform);

        // Four children give a 2 by 2 grid, and 200 split two ways gives the 100 by 100 cells
        // checked below.
        Assert.Equal(2, grid.Rows);
        Assert.Equal(2, grid.Columns);
        var last = (RectTransform)grid.transform.GetChild(3);
        Assert.Equal(new Vector2(100, 100), last.rect.size);
        // The fourth cell is bottom right: its centre is 50 right of and 50 below the grid's centre.
        Assert.Equal(new Vector3(50, -50, 0), last.localPosition);
    }

    [Fact]
    public void LayoutParticipationProxy_TakesItsTargetOutOfTheLayoutWhileDisabled()
    {
        EngineLoop.Reset();
        var grid = Grid(5);
        var proxy = new GameObject("Proxy");
        // The proxy stays inactive until its target is set, so enabling it, then disabling it,
        // runs its enable and disable handling with the target present.
        proxy.SetActive(false);
        var participation = proxy.AddComponent<LayoutParticipationProxy>();
        // The fifth cell, index 4, gets a LayoutElement and becomes the proxy's target.
        TestKit.Set(participation, "target", grid.transform.GetChild(4).gameObject.AddComponent<LayoutElement>());
        proxy.SetActive(true);
        proxy.SetActive(false);

        LayoutHelper.UpdateLayout(grid.transform);

        // Four cells take part, so the grid is 2 by 2 rather than 3 by 3.
        Assert.Equal(2, grid.Rows);
        Assert.Equal(new Vector2(100, 100), ((RectTransform)grid.transform.GetChild(3)).rect.size);
    }

    [Fact]
    public void UIScrollRect_NormalisedPositionMovesTheContentWithinTheViewport()
    {
        EngineLoop.Reset();
        var scroll = Rect("Scroll", null, new Vector2(100, 100)).gameObject.AddComponent<UIScrollRect>();
        // The content is 500 tall in a 100 tall viewport, which leaves 400 of travel.
        var content = Rect("Content", scroll.transform, new Vector2(100, 500));
        scroll.content = content;

        // At 1 the content's top (-200 + 250) meets the viewport's top (50).
        scroll.VerticalNormalisedPosition = 1;
        Assert.Equal(-200f, content.anchoredPosition.y, 3);

        // At the halfway point the content is centred, so its anchored y is 0, and reading the
        // property back gives 0.5 again.
        scroll.VerticalNormalisedPosition = 0.5f;
        Assert.Equal(0.5f, scroll.VerticalNormalisedPosition, 3);
        Assert.Equal(0f, content.anchoredPosition.y, 3);
    }

    [Fact]
    public void LoopedAnimation_DrivesTheTargetFromTheClockAndRestoresItWhenDisabled()
    {
        EngineLoop.Reset();
        var target = Rect("Target", null, new Vector2(10, 10));
        var looped = new GameObject("Looped");
        looped.SetActive(false);
        var anims = looped.AddComponent<UILoopedAnimations>();
        // AnimData is a private nested type, so it is found with NonPublic, created with Activator
        // and filled field by field by name.
        var dataType = typeof(UILoopedAnimations).GetNestedType("AnimData", BindingFlags.NonPublic);
        object data = Activator.CreateInstance(dataType);
        void Set(string field, object value) => dataType.GetField(field).SetValue(data, value);
        Set("m_Target", target);
        // Each enum value is parsed from that field's own type, so the names Size, Linear and X
        // must exist in those enums.
        Set("m_Type", Enum.Parse(dataType.GetField("m_Type").FieldType, "Size"));
        Set("m_Function", Enum.Parse(dataType.GetField("m_Function").FieldType, "Linear"));
        Set("m_Axes", Enum.Parse(dataType.GetField("m_Axes").FieldType, "X"));
        Set("m_Max", 1000f);
        Set("m_TimeFactor", 100f);
        // The array is built with Array.CreateInstance because the element type is only known at
        // run time.
        var list = Array.CreateInstance(dataType, 1);
        list.SetValue(data, 0);
        TestKit.Set(anims, "m_Animations", list);
        TestKit.Set(anims, "m_RestoreOnDisable", true);
        looped.SetActive(true);

        EngineLoop.RunSeconds(1f);

        // Linear: one second at a time factor of 100 gives a width of 100; the height is left alone.
        Assert.InRange(target.sizeDelta.x, 99f, 101f);
        Assert.Equal(10f, target.sizeDelta.y);

        looped.SetActive(false);
        // With m_RestoreOnDisable set, disabling leaves a width of 0, not the 10 the Rect was
        // created with.
        Assert.Equal(0f, target.sizeDelta.x);
    }

    [Fact]
    public void DuelCopyTransparency_StartsFaintAndFollowsTheGivenAlpha()
    {
        EngineLoop.Reset();
        var go = new GameObject("Label");
        var text = go.AddComponent<TextMeshProUGUI>();
        text.color = new Color(1f, 0.5f, 0f, 1f);
        var copy = go.AddComponent<DuelCopyTransparencyUI>();

        // Adding the component alone is enough to bring alpha to 0.05.
        Assert.Equal(0.05f, text.color.a, 3);

        copy.UpdateAlpha(0.7f);
        // Only alpha changes; the orange RGB set earlier is kept.
        Assert.Equal(new Color(1f, 0.5f, 0f, 0.7f), text.color);
    }

    [Fact]
    public void InverseMask_DrawsWithOneNotEqualStencilCopyOfItsMaterial()
    {
        EngineLoop.Reset();
        var mask = new GameObject("Mask").AddComponent<UIInverseMask>();
        // The cast selects the Material(Shader) constructor over Material(Material).
        mask.material = new Material((Shader)null);

        var drawn = mask.materialForRendering;

        // Two reads return one instance, so the stencil copy is not remade on each read.
        Assert.Same(drawn, mask.materialForRendering);
        Assert.NotSame(mask.material, drawn);
        // 6 is NotEqual in Unity's CompareFunction, as the test name says.
        Assert.Equal(6f, drawn.GetFloat("_StencilComp"));
    }

    [Fact]
    public void TransitionUI_AForcedFadeStartsFromClearInTheGivenColour()
    {
        EngineLoop.Reset();
        var image = new GameObject("Transition").AddComponent<Image>();
        var transition = image.gameObject.AddComponent<TransitionUI>();

        transition.Fade(true, 1f, Color.red, forceFade: true);

        Assert.Equal(new Color(1f, 0f, 0f, 0f), image.color);
        EngineLoop.RunSeconds(0.5f);
        // The range is loose so the check does not depend on the curve of the fade.
        Assert.InRange(image.color.a, 0.1f, 0.9f);
    }

    [Fact]
    public void Draggable_ReportsADragOfItsScrollViewUntilRelease()
    {
        EngineLoop.Reset();
        var events = new GameObject("EventSystem").AddComponent<EventSystem>();
        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        var view = Rect("ScrollView", canvas.transform, new Vector2(200, 200)).gameObject;
        view.AddComponent<RawImage>();
        var scroll = view.AddComponent<ScrollRect>();
        scroll.content = Rect("Content", view.transform, new Vector2(200, 1000));
        var draggable = view.AddComponent<UIDraggable>();

        events.PointerDown(Vector2.zero);
        // A 5 unit move is not yet a drag while 40 is; the test relies on the drag threshold lying
        // between them.
        events.PointerDrag(new Vector2(0, 5));
        Assert.False(draggable.IsDragging);
        events.PointerDrag(new Vector2(0, 40));
        Assert.True(draggable.IsDragging);

        events.PointerUp(new Vector2(0, 40));
        Assert.False(draggable.IsDragging);
    }
}
