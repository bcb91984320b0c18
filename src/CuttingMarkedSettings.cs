/*
 * Holds the tuning for the marked-card cut: the CardVar that receives the cut card, the sweep
 * speed in cards per second and the snap radius in cards. It also holds animation and skin names
 * from one skeleton asset, on-time, late and early feedback events, and highlight, snap and cut
 * sounds.
 */
using System.Collections.Generic;
using UnityEngine;
using Fentafen.Audio;
using Spine.Unity;

/* Data file for the cutting marked technique */
[CreateAssetMenu(menuName = "Technique Settings/Cutting Marked", fileName = "Cutting Marked Settings")]
public class CuttingMarkedSettings : SettingsHolder
{
    public CardVar cutCard;

    [Space] public float handSpeed;
    public int snapDistance;

    [Space] public SkeletonDataAsset cardsSkeletonAnim;

    [Space, SpineAnimation(dataField = "cardsSkeletonAnim")]
    public string enterAnim;
    [SpineAnimation(dataField = "cardsSkeletonAnim")]
    public string selectAnim;
    /// <summary>
    /// Each cutAnim entry covers four cards, so the list needs one entry per group that the sweep
    /// can reach.
    /// </summary>
    [SpineAnimation(dataField = "cardsSkeletonAnim")]
    public List<string> cutAnim;

    [Space, SpineSkin(dataField = "cardsSkeletonAnim")]
    public string cutSkin;
    [SpineSkin(dataField = "cardsSkeletonAnim")]
    public List<string> cardSkins;
    [SpineSkin(dataField = "cardsSkeletonAnim")]
    public List<string> markedCardSkins;

    [Header("Feedback Events")]
    public GameEvent feedbackOnTime;
    public GameEvent feedbackTooLate;
    public GameEvent feedbackTooEarly;

    [Header("Sound Effects")]
    public SoundEffect highlightSfx;
    public SoundEffect snapSfx;
    public SoundEffect cutSfx;
}
