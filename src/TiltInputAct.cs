/*
 * Holds the serialized settings and state for tilt input: a shared tilt value, a tilt range in
 * degrees limited in the Inspector to -180..180, a debug tilt override, and an animated hint
 * indicator with its delay.
 */
using DG.Tweening;
using UnityEngine;

public class TiltInputAct : MonoBehaviour
{
    public FloatVar tiltAmount;
    private Quaternion initialRotation;
    private float orinitial;

    [Tooltip("Minimum and maximum tilts for wine pouring (degrees).")]
    [SerializeField, FloatRange.Options(-180, 180, 1, true)] private FloatRange tiltRange;

    [SerializeField] private bool useDebugTilt;
    /// <summary>
    /// The Range attribute keeps the debug tilt between 0 and 1 in the Inspector.
    /// </summary>
    [SerializeField, Range(0, 1)] private float debugTilt;

    [SerializeField] private Animator gyroIndicator;
    [SerializeField] private float timeToShowHint;
    [Range(0,1)]
    public float lowTiltAmount;

    [SerializeField] private GameEvent resetTiltEvent;

    private float lastTiltingTime;
}
