/*
 * Asset of tuning values for the Shuffle UI Intro: a debug deck, the shared panel inset it tweens
 * between -200 and 0, tween speeds and card scales.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Technique Settings/Intro Shuffle UI", fileName = "Intro Shuffle UI Settings")]
public class IntroShuffleUISettings : SettingsHolder 
{
    public TechniquePhaseController techPhaseController;

    [Header("Settings")]
    public CardsVar m_debugDeck;

    public FloatVar m_handStackUIInset;
    [Space]
    public float m_topMovementSpeed;
    public float m_cardMoveSpeed;
    [Range(0,1)]
    public float topScale;
    [Range(0, 2)]
    public float bottomScale;
}
