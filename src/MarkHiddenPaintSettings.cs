/*
 * Holds inspector-edited settings for a paint-marking technique as a project asset. It has no
 * logic, so other code reads these fields. It references shared variable and event assets, a phase
 * controller, a strategy manager and two Spine skeletons. Its animation and skin name fields are
 * picked from dropdowns bound to those skeletons.
 */
using UnityEngine;
using Yarn.Unity;
using Spine.Unity;

/// <summary>
/// CreateAssetMenu adds this asset under Technique Settings in the editor's Create menu, and
/// fileName is the default name of the new asset.
/// </summary>
[CreateAssetMenu(fileName = "Mark Hidden Paint Settings", menuName = "Technique Settings/Mark Hidden Paint")]
public class MarkHiddenPaintSettings : SettingsHolder
{
    #region Variables
    /// <summary>
    /// Unity serializes public fields by name, so renaming any field here drops the value already
    /// stored in existing assets unless the old name is mapped.
    /// </summary>
    public IntVar paintCountVar;
    [Space]
    public TechniquePhaseController techPhaseController;

    public CardVar m_contextCard;
    public StringVar m_objectiveText;
    public GameEvent m_exitTechnique;

    [Space]
    public SkeletonDataAsset m_handsSkeleton;
    public SkeletonDataAsset m_brushSkeleton;

    [Header("Animations")]
    [SpineAnimation(dataField = "m_handsSkeleton")] public string m_entryAnim;
    [SpineAnimation(dataField = "m_handsSkeleton")] public string m_advanceAnim;
    [SpineAnimation(dataField = "m_handsSkeleton")] public string m_selectAnim;
    [SpineAnimation(dataField = "m_handsSkeleton")] public string m_exitAnim;
    [SpineAnimation(dataField = "m_handsSkeleton")] public string m_brushNoPaintAnim;
    [SpineAnimation(dataField = "m_handsSkeleton")] public string m_finalExitAnim;
    [Space]
    [SpineAnimation(dataField = "m_handsSkeleton")] public string[] m_highlightAnimations;


    [Header("Skins")]
    [SpineSkin(dataField = "m_handsSkeleton")] public string m_playerInitSkin;
    /// <summary>
    /// For string arrays, each element gets its own skin dropdown from the hands skeleton.
    /// </summary>
    [SpineSkin(dataField = "m_handsSkeleton")] public string[] m_packSkins;
    [SpineSkin(dataField = "m_handsSkeleton")] public string[] m_otherPackSkins;
    [Space]
    [SpineSkin(dataField = "m_handsSkeleton")] public string[] m_rowMarkSkins;

    [Header("Sliders")]
    [Range(0, 20)]public float m_maximumSwipeSpeed;
    [Range(0, 20)]public float m_swipeDeadzone;
    [Range(0, 5)] public float m_timeBeforeShowExit;

    [Header("More Settings")]
    [Range(0, 4)] public float m_interactionWaitToDisplay;
    [Range(0, 4)] public float m_swipeInteractionWaitToDisplay;

    [Space]
    [Range(0, 500)] public float m_maxScrollSpeedThreshhold;
    [Range(0, 50)] public float m_maximumScrollSpeed;
    [Range(0, 50)] public float m_maximumControllerScrollSpeed;
    [Space]
    public bool m_use52;

    [Space]
    public float m_autoScrollDuration;
    public float m_scrollSpeedDecay;
    public float m_scrollAcceleration;

    [Space]
    public Sprite m_selectedSprite;
    public Sprite m_unselectedSprite;
    public float m_minXValue;
    public float m_minXTouchValue;
    public float m_minYValue;
    public float m_minYTouchValue;
    public float m_maxXValue;
    public float m_maxXTouchValue;
    public float m_maxYValue;
    public float m_maxYTouchValue;

    [Space]
    public int highValuePeekReminderCount;

    [Header("BRUSH Settings")]
    //Brush Animations
    [SpineAnimation(dataField = "m_brushSkeleton")]public string m_startBrushAnim;
    [SpineAnimation(dataField = "m_brushSkeleton")]public string m_endBrushAnim;
    [SpineAnimation(dataField = "m_brushSkeleton")]public string m_paintBrushAnim;
    [Space]
    //Brush HORIZONTALS & VERTICALS
    public Vector3 m_controllerOriginalBrushPosition;
    public float m_controllerBrushSpeed;
    [Space]
    public Vector3 m_horizontalMinCoord;
    public Vector3 m_horizontalMaxCoord;
    public Vector3 m_verticalMinCoord;
    public Vector3 m_verticalMaxCoord;
    
    [Header("Counter Settings")]
    public int m_toPaintCount;
    public int m_allowedMistakeEditor;
    
    [Header("Feedback")]
    public GameEvent notEnoughFeedback;
    public GameEvent wellDoneFeedback;
    
    [Space]
    public Vector3 m_startHandPosition;
    public Vector3 m_brushHandPosition;

    /// <summary>
    /// Space and Header only change inspector layout and have no effect at runtime.
    /// </summary>
    [Space] [Header("Strategy Unlocking")]
    public StrategyManager strategyManager;
    public SyncEvent strategyUnlockCelebration;
    #endregion

}
