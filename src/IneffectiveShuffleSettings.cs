/*
 * Serialized asset holding what a shuffle-then-cut practice needs: shared references (a counter,
 * an exit event, a phase controller and a test deck), Spine skeleton data for the hand shuffle
 * section and for the cut section, and the skin, animation and event names picked from those
 * skeletons. It holds no logic. The Spine attributes only shape the Unity inspector, tying each
 * name to the skeleton asset field named in its dataField.
 */
using UnityEngine;
using Spine.Unity;
using Spine;

/// <summary>
/// Practice settings for the Ineffective Shuffle technique.
/// </summary>
[CreateAssetMenu(fileName = "Ineffective Shuffle Settings", menuName = "Technique Settings/Ineffective Shuffle Settings")]
public class IneffectiveShuffleSettings : SettingsHolder
{
    public IntVar injogCountVar;

    [Space]
    public GameEvent m_exit;

    [Space]
    public TechniquePhaseController techPhaseController;
    [Space]
    public int m_finishShuffleCutPoint;
    public CardsVar m_testDeck;
    #region Hand Animation Settings
    [Header("Section 1 - Shuffle")]
    public SkeletonDataAsset m_leftHandAnim;
    public SkeletonDataAsset m_rightHandAnim;

    [Header("Skins")]
    [SpineSkin(dataField: "m_leftHandAnim")]
    public string m_emptySkinLeft;
    [SpineSkin(dataField: "m_rightHandAnim")]
    public string m_emptySkinRight;

    [Space]
    [SpineSkin(dataField: "m_leftHandAnim")]
    public string[] m_cardsSkinLeft;
    [SpineSkin(dataField: "m_leftHandAnim")]
    public string m_cardsSkinLeft52;
    [SpineSkin(dataField: "m_rightHandAnim")]
    public string[] m_cardsSkinRight;
    [SpineSkin(dataField: "m_rightHandAnim")]
    public string m_cardsSkinRight52;

    [Space]
    [SpineSkin(dataField: "m_leftHandAnim")]
    public string[] m_injogSkinLeft;
    [Space]
    [SpineSkin(dataField: "m_leftHandAnim")]
    public string[] m_outjobSkinLeft;
    [Space]
    [SpineSkin(dataField: "m_leftHandAnim")]
    public string[] m_injogOutjogLeft;
    [SpineSkin(dataField:"m_leftHandAnim")]
    public string[] m_outjogInjogLeft;

    [Header("Animations")]
    [SpineAnimation(dataField: "m_leftHandAnim")]
    public string m_leftShuffleAnim;
    [SpineAnimation(dataField: "m_rightHandAnim")]
    public string[] m_rightShuffleAnim;
    [Space]
    [SpineAnimation(dataField:"m_rightHandAnim")]
    public string m_rightInjogAnim;
    [SpineAnimation(dataField:"m_rightHandAnim")]
    public string m_rightOutjobAnim;
    [Space]
    [SpineAnimation(dataField: "m_leftHandAnim")]
    public string m_leftDropAnim;
    [SpineAnimation(dataField: "m_rightHandAnim")]
    public string m_rightDropAnim;

    [Space]
    [Header("Events")]
    [SpineEvent(dataField: "m_rightHandAnim")]
    public string m_transferDownEvent;
    #endregion
    #region Cut Animation Settings
    [Space]
    [Header("Section 2 - Cut")]
    public SkeletonDataAsset m_playerAnim;
    public SkeletonDataAsset m_opponentAnim;
    public SkeletonDataAsset m_deckAnim_01;
    public SkeletonDataAsset m_deckAnim_02;

    [Header("Skins")]
    [SpineSkin(dataField:"m_deckAnim_01")]
    public string[] m_cardSkin_01;
    [SpineSkin(dataField: "m_deckAnim_01")]
    public string m_cardSkin52;
    [Space]
    [Header("Animations")]
    [SpineAnimation(dataField:"m_playerAnim")]
    public string m_playerOfferCutAnim;
    [SpineAnimation(dataField:"m_playerAnim")]
    public string m_playerCutCompleteAnim;
    [SpineAnimation(dataField:"m_playerAnim")]
    public string m_playerCutAnim;
    [Space]
    [SpineAnimation(dataField:"m_opponentAnim")]
    public string m_opponentIdle;
    [SpineAnimation(dataField:"m_opponentAnim")]
    public string m_opponentCut;
    [Space]
    [SpineAnimation(dataField:"m_deckAnim_01")]
    public string m_deckOverhandCutAnim_01;
    [SpineAnimation(dataField:"m_deckAnim_01")]
    public string m_deckOverhandOfferCutAnim_01;
    [SpineAnimation(dataField:"m_deckAnim_01")]
    public string m_deckOverhandCompleteAnim_01;
    [Space]
    [Header("Events")]
    [SpineEvent(dataField:"m_deckAnim_01")]
    public string m_straightCardsEvent;
    [SpineEvent(dataField: "m_deckAnim_01")]
    public string m_cutCardsEvent;
    [SpineEvent(dataField: "m_deckAnim_01")]
    public string m_moveCardsOnTopEvent;
    [SpineEvent(dataField: "m_deckAnim_01")]
    public string m_combineCardsEvent;
    #endregion

    [Space]
    [Header("Settings")]
    [Range(8, 12)]
    public int m_initialCutCards = 10;
}
