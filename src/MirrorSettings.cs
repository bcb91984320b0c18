/*
 * Stores the Mirror technique's tuning as an editor-created asset. It holds the events MirrorAct
 * listens for, the Spine idle card animations, movement speeds, and the bounds MirrorMove clamps
 * the background to. It also holds debug deal data and the target position used in tutorial and
 * reminder modes.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Mirror Settings", menuName = "Technique Settings/Mirror")]
public class MirrorSettings : SettingsHolder
{
    public FloatVar mirrorRotationsVar;

    public GameEvent m_exitTechnique;
    public GameEvent m_resetTechnique;
    public TechniquePhaseController _techPhaseController;

    public StringVar _objectiveText;

    [Header("Skeletons")]
    public Spine.Unity.SkeletonDataAsset m_cardsSkeleton;

    [Header("Animations")]
    [Spine.Unity.SpineAnimation(dataField = "m_cardsSkeleton")] public string m_idleAnim;
    [Spine.Unity.SpineAnimation(dataField = "m_cardsSkeleton")] public string m_idleMirroredAnim;

    [Header("Settings")]
    public float m_movementSpeed;
    public float m_upperYBoundary;
    public float m_lowerYBoundary;
    [Space()]
    public float m_leftBoundary;
    public float m_rightBoundary;
    [Space()]
    public float m_leftTeleportPoint;
    public float m_leftMirrorTeleportPoint;
    public float m_rightTeleportPoint;
    public float m_rightMirrorTeleportPoint;
    [Space()]
    public float m_controllerSpeed;

    [Header("Debug")]
    public CardsVar m_debugDeck;
    public TableDataRef m_debugTableData;

    [Header("Tutorial")]
    public Vector3 m_reminderScenePosition;
}
