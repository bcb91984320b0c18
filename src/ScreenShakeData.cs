/*
 * Serializable holder for arrays of screen-shake durations, strengths, vibration values and sound
 * effects.
 */
using Fentafen.Audio;
using System;
using UnityEngine;

[Serializable]
[GenerateVarType(typeof(ScreenShakeData))]
public class ScreenShakeData
{
    public float[] shakeDuration;
    public float[] shakeStrength;
    public int[] shakeVibration;
    public SoundEffect[] shakeSfx;
}
