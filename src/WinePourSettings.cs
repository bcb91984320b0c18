/*
 * Asset holding tuning and references for the wine pouring technique: suspicion rules, shared
 * state variables for wine and lean, pour-rate curve and smoothing, thresholds, Spine data with
 * skin and animation names, sound effects and input mode. The Spine attributes tie each name field
 * to the skeleton data asset named beside it. This lets the Inspector offer names drawn from that
 * asset.
 */
using Fentafen.Audio;
using Spine.Unity;
using System;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Technique Settings/Wine Pour", fileName = "Wine Pour Settings")]
public class WinePourSettings : SettingsHolder {
    public IntVar overflowVar;

    [Header("Suspicion")]
    public bool passiveSuspicion;
    public bool isOverflowMistake;
    public bool isUnderFullMistake;
    [Range(0f, 1)]
    public float suspicionPerMistake;

    [Header("State References")]
    public WinePourStateVar state;
    public FloatVar wineAmount;
    public FloatVar leanAmount;
    public WinePourLeanAmountSetting leanAmountSetting;

    [Header("Settings")]
    [BigCurveBox(3)]
    public AnimationCurve winePourRateCurve;
    public float baseWinePourSpeed;
    [Tooltip("Higher values cause inputted lean to be adopted more quickly.")]
    [Range(0f, 5f)]
    public float inputSmoothingRate;
    [Range(0f, 1f)] public float lowWineThreshold;
    [FloatRef.Range(0f, 1f)] public FloatRef stoppedLeaningThreshold;
    /// <summary>
    /// FormerlySerializedAs makes Unity load data saved under the listed name into this field, and
    /// the same holds for the field below.
    /// </summary>
    [FormerlySerializedAs("m_perfectPourStopThreshold")] [Range(0f, 1f)] public float m_goodPourStopThreshold;
    [FormerlySerializedAs("m_fullLeanWithoutPouringFinishThreshold")][Range(0f, 1f)] public float m_fullLeanWithoutPouringTarget;

    [Header("Spine")]
    [SerializeField]
    private SkeletonDataAsset wineStream;
    [SerializeField]
    private SkeletonDataAsset wineCup;
    [Space]
    [SpineSkin(dataField: nameof(wineStream))]
    public string[] wineStreamSkins;
    [Space]
    [SpineAnimation(dataField: nameof(wineCup))]
    public string wineCupFillingAnim;
    [SpineAnimation(dataField: nameof(wineCup))]
    public string wineCupOverflowingAnim;
    [SpineSkin(dataField: nameof(wineCup))]
    public string wineFillingUpSkin;
    [SpineSkin(dataField: nameof(wineCup))]
    public string wineStopSkin;

    [Header("Sfx")]
    public SoundEffect sfxStart;
    public SoundEffect sfxEnd;
    public SoundEffect sfxSpill;

    [Header("Input")]
    public bool usePressedInputMode;
    [Range(25f, 500f)]
    public float leanSensitivity;
}
