/*
 * Plays lightning flashes. While allowRandomLightning is set, Update fires a strike each time the
 * scheduled time passes; Strike can also be called directly. Each strike plays thunder after a
 * delay, with a volume read from a curve at that delay. It then runs a coroutine that feeds an
 * intensity curve into the background alpha and every silhouette effect until the curve's last
 * key. The static instance points at the most recently enabled controller.
 */
using System.Collections;
using UnityEngine;



public class LightningController : MonoBehaviour
{
    /// <summary>
    /// Set on enable and cleared only by the same controller on disable. A second controller
    /// overwrites it with a warning.
    /// </summary>
    public static LightningController instance;
    
    [SerializeField] BoolRef allowRandomLightning = default;
    [SerializeField, FloatRange.Options(0f, 1f, -1f, true, lower = 0f, upper = 60f)] FloatRange strikeSpacing = default;
    [SerializeField] AnimationCurve[] intensityCurves = default;
    [SerializeField, Range(0, 1)] float intensity = default;
    [SerializeField] SilhouetteEffectSet _silhouetteEffects = default;
    [SerializeField] SpriteRenderer lightningBackground = default;
    [Header("Thunder")]
    [SerializeField] Fentafen.Audio.SoundEffect thunderSfx = default;
    [SerializeField, FloatRange.Options(0f, 1f, -1f, true, lower = 0f, upper = 10f)] FloatRange thunderDelay = default;
    [SerializeField] AnimationCurve thunderDelayVolume = default;

    Coroutine lightningStrike = default;
    /// <summary>
    /// Absolute Time.time of the next random strike. Every Strike call, manual or random, pushes it
    /// back by a fresh random spacing.
    /// </summary>
    float nextStrikeTime = default;

    
    /// <summary>
    /// Play a lightning anim and thunder sound.
    /// </summary>
    /// <param name="intensityCurve"></param> Strike intensity curve. If not specified, will select random curve in intensityCurves
    /// <param name="delay"></param> Delay for the play of the thunder sound, if not specified will be a random selection within thunderDelay
    public void Strike(AnimationCurve intensityCurve, float? delay = null)
    {
        // Volume comes from sampling thunderDelayVolume at the chosen delay in seconds, so the
        // curve decides how loud each delay sounds.
        var delayValue = delay ?? Random.Range(thunderDelay.min, thunderDelay.max);
        var thunderVolume = thunderDelayVolume.Evaluate(delayValue);
        thunderSfx.Ref()?.Play(false, thunderVolume, delayValue);
        
        // Stopping the running strike keeps two coroutines from writing intensity; the new curve
        // starts from its beginning.
        if (lightningStrike != null) StopCoroutine(lightningStrike);
        // With no curve given, one of intensityCurves is chosen at random.
        var curve = intensityCurve ?? intensityCurves[Util.RandInt(0, intensityCurves.Length)];
        lightningStrike = StartCoroutine(LightningStrike(curve));

        nextStrikeTime = Time.time + strikeSpacing.Random();
    }

    void OnEnable() {
        if (instance != null)
        {
            Debug.LogWarning($"More than one active Lightning controller. Old: {instance}", instance);
            Debug.LogWarning($"More than one active Lightning controller. New: {this}", this);
        }
        instance = this;
        nextStrikeTime = Time.time + strikeSpacing.Random();
    }

    void OnDisable() {
        if (instance == this)
        {
            instance = null;
        }
        // lightningStrike is never cleared after a strike ends. So once any strike has run,
        // disabling always resets intensity to zero.
        if (lightningStrike == null) return;
        StopCoroutine(lightningStrike);
        intensity = 0f;
        ApplyIntensity();
    }

    void Update() {
        if (!allowRandomLightning) return;
        // A strike fires on the first frame where Time.time exceeds nextStrikeTime. With spacing 5
        // set at time 10, that happens just after 15.
        if (nextStrikeTime >= Time.time) return;
        Strike(null);
    }

    IEnumerator LightningStrike(AnimationCurve intensityCurve)
    {
        var start = Time.time;
        while (true)
        {
            var time = Time.time - start;
            // The strike ends after the last key's time. Intensity is then forced to 0 so the
            // background does not stay at the curve's final value.
            if (time > intensityCurve.keys[intensityCurve.length-1].time) {
                intensity = 0;
                ApplyIntensity();
                yield break;
            }
            intensity = intensityCurve.Evaluate(time);
            ApplyIntensity();
            yield return null;
        }
    }

    void ApplyIntensity() {
        // Intensity is used directly as the background alpha.
        lightningBackground.color = lightningBackground.color.NewAlpha(intensity);

        foreach (var effect in _silhouetteEffects) {
            effect.ApplyIntensity(intensity);
        }
    }
}
