/*
 * Holds the inspector data for the cut nullify crimp technique as a ScriptableObject asset created
 * from the Technique Settings menu. It has two sections. The shuffle section is built on separate
 * left- and right-hand skeletons. The cut section is built on player, opponent and deck skeletons.
 * Each skin, animation and event name is a string picked in the inspector from the skeleton data
 * asset that its attribute's dataField names, so the string only matches something in that asset.
 */
using Fentafen.Audio;
using Spine.Unity;
using UnityEngine;

[CreateAssetMenu(menuName = "Technique Settings/Cut Nullify Crimp", fileName = "Cut Nullify Crimp Settings")]
public class CutNullifyCrimpSettings : SettingsHolder
{
    public TechniquePhaseController techPhaseController;
    public IntVar injogCountVar;
    public CardsVar m_testDeck;
    [Header("Section 1 - Shuffle")]
    public SkeletonDataAsset m_leftHandAnim;
    public SkeletonDataAsset m_rightHandAnim;
    [Header("Skins")]
    [SpineSkin(dataField = "m_leftHandAnim")]
    public string m_emptySkinLeft;
    [SpineSkin(dataField = "m_rightHandAnim")]
    public string m_emptySkinRight;
    [SpineSkin(dataField = "m_leftHandAnim"), Space]
    public string[] m_cardsSkinLeft;
    [SpineSkin(dataField = "m_leftHandAnim")]
    public string m_cardsSkinLeft52;
    [SpineSkin(dataField = "m_rightHandAnim")]
    public string[] m_cardsSkinRight;
    [SpineSkin(dataField = "m_rightHandAnim")]
    public string m_cardsSkinRight52;
    [SpineSkin(dataField = "m_leftHandAnim"), Space]
    public string[] m_injogSkinLeft;
    [SpineSkin(dataField = "m_leftHandAnim"), Space]
    public string[] m_crimpSkinLeft;
    [Header("Animations")]
    [SpineAnimation(dataField = "m_leftHandAnim")]
    public string m_leftShuffleAnim;
    [SpineAnimation(dataField = "m_rightHandAnim")]
    public string[] m_rightShuffleAnim;
    [SpineAnimation(dataField = "m_rightHandAnim"), Space]
    public string m_rightInjogAnim;
    [SpineAnimation(dataField = "m_leftHandAnim"), Space]
    public string m_leftDropAnim;
    [SpineAnimation(dataField = "m_rightHandAnim")]
    public string m_rightDropAnim;
    [Space, Header("Events")]
    [SpineEvent(dataField = "m_rightHandAnim")]
    public string m_transferDownEvent;
    [SpineEvent(dataField = "m_leftHandAnim")]
    public string m_crimpEvent;
    [Space, Header("Secrion 2 - Cut")]
    public SkeletonDataAsset m_playerAnim;
    public SkeletonDataAsset m_opponentAnim;
    public SkeletonDataAsset m_deckAnim_01;
    [Space, Header("Skins")]
    [SpineSkin(dataField = "m_deckAnim_01")]
    public string[] m_cardSkin;
    [SpineSkin(dataField = "m_deckAnim_01")]
    public string m_cardSkin52;
    [SpineSkin(dataField = "m_deckAnim_01")]
    public string[] m_cardBentSkin;
    [Header("Animations")]
    [SpineAnimation(dataField = "m_playerAnim"), Space]
    public string m_playerOfferCutAnim;
    [SpineAnimation(dataField = "m_playerAnim")]
    public string m_playerCutCompleteAnim;
    [SpineAnimation(dataField = "m_playerAnim")]
    public string m_playerCutAnim;
    [SpineAnimation(dataField = "m_opponentAnim"), Space]
    public string m_opponentIdle;
    [SpineAnimation(dataField = "m_opponentAnim")]
    public string m_opponentCut;
    [SpineAnimation(dataField = "m_deckAnim_01"), Space]
    public string m_deckOverhandCutAnim;
    [SpineAnimation(dataField = "m_deckAnim_01")]
    public string m_deckOverhandOfferCutAnim;
    [SpineAnimation(dataField = "m_deckAnim_01")]
    public string m_deckOverhandCompleteAnim;
    [Space, Header("Events")]
    [SpineEvent(dataField = "m_deckAnim_01")]
    public string m_straightCardsEvent;
    [SpineEvent(dataField = "m_deckAnim_01")]
    public string m_cutCardsEvent;
    [SpineEvent(dataField = "m_deckAnim_01")]
    public string m_moveCardsOnTopEvent;
    [SpineEvent(dataField = "m_deckAnim_01")]
    public string m_combineCardsEvent;
    [Space, Header("Settings")]
    [Range(8, 12)]
    public int m_initialCutCards = 10;
}
