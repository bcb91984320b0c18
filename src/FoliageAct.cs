/*
 * Sways a set of transforms by sampling five AnimationCurves each frame and applying the results
 * to each element's starting position, z rotation and scale, which Awake captures. Each element's
 * curve time is shifted by Perlin noise taken at its starting position, so neighbours move out of
 * step. One sound voice is shared by all elements. Inside the loop, each element in turn can start
 * it (movement above the threshold) or stop it, and can set its volume, so the later elements in
 * the array decide the voice's state at the end of the frame.
 */
using UnityEngine;
using UnityEngine.Serialization;

using Fentafen.Audio;

public class FoliageAct : MonoBehaviour {
    /// <summary>
    /// Multiplies the local position before sampling noise; larger values make nearby elements
    /// differ more.
    /// </summary>
    [Tooltip("How much one sprite is offset from another on curves based " + 
             "of world space distance.")]
    [SerializeField]
    private float spatialScale;
    /// <summary>
    /// The displacement curves are added to the initial position, and the rotation curve adds
    /// degrees to the initial z angle.
    /// </summary>
    [SerializeField]
    private AnimationCurve horizontalDisplacement;
    [SerializeField]
    private AnimationCurve verticalDisplacement;
    [Tooltip("Deflection in degrees from initial rotation.")]
    [SerializeField]
    private AnimationCurve rotationalDeflection;
    /// <summary>
    /// The scale curves multiply the initial scale, so a value of 1 keeps the size and 0 collapses
    /// that axis.
    /// </summary>
    [SerializeField]
    private AnimationCurve horizontalScaleVariation;
    [SerializeField]
    private AnimationCurve verticalScaleVariation;
    [Space]
    [SerializeField]
    private Transform[] elements;

    [Header("Sound Effects")]
    [Tooltip("The amount of movement to exceed to trigger the sfx.")]
    [SerializeField]
    private float m_sfxThreshold = 5.0f;
    [SerializeField]
    private SoundEffect m_sfx;
    /// <summary>
    /// 0 means no voice is held.
    /// </summary>
    private int m_sfxVoice = 0;

    /// <summary>
    /// Snapshot of an element's starting transform, plus its noise phase offset, which lies roughly
    /// between 0 and 1.
    /// </summary>
    private struct InitialData {
        public float offset;
        public readonly float x;
        public readonly float y;
        public readonly float angle;
        public readonly float xScale;
        public readonly float yScale;

        /// <summary>
        /// offset is set to 0 before SetOffset because a struct constructor must assign every field
        /// before it calls an instance method.
        /// </summary>
        public InitialData(Transform element, float spatialScale) {
            var position = element.localPosition;
            x = position.x;
            y = position.y;
            angle = element.localRotation.eulerAngles.z;
            xScale = element.localScale.x;
            yScale = element.localScale.y;
            offset = 0;
            SetOffset(spatialScale);
        }

        public void SetOffset(float spatialScale) {
            // With spatialScale 0.5, an element at (2, 4) samples noise at (1, 2).
            offset = Mathf.PerlinNoise(spatialScale * x, 
                                       spatialScale * y);
        }
    }

    private InitialData[] m_initialData;

    private void Awake() {
        // Slots for missing elements keep an all-zero default, which Update never reads.
        m_initialData = new InitialData[elements.Length];
        for (int i = 0; i < elements.Length; ++i) {
            if (elements[i] != null) {
                m_initialData[i] = new InitialData(elements[i], 
                                                   spatialScale);
            } else {
                Debug.LogWarning($"Missing transform in Elements[{i}]", 
                                 this);
            }
        }
    }

    private void Update() {
        // Traverse all elements to update their positions, rotations and
        // scales.
        for (int i = 0; i < elements.Length; ++i) {
            var element = elements[i];
            if (element != null) {
                InitialData initialData = m_initialData[i];

                // Retrieve sample parameters.
                float horizontalDisplacementParam =
                    Time.time + initialData.offset 
                        * Util.Duration(horizontalDisplacement);
                float verticalDisplacementParam =
                    Time.time + initialData.offset 
                        * Util.Duration(verticalDisplacement);
                float rotationalDeflectionParam =
                    Time.time + initialData.offset 
                        * Util.Duration(rotationalDeflection);
                float horizontalScaleVariationParam =
                    Time.time + initialData.offset 
                        * Util.Duration(horizontalScaleVariation);
                float verticalScaleVariationParam =
                    Time.time + initialData.offset 
                        * Util.Duration(verticalScaleVariation);

                // Retrieve sample values.
                float horizontalDisplacementOffset =
                    horizontalDisplacement.Evaluate(
                        horizontalDisplacementParam);
                float verticalDisplacementOffset =
                    verticalDisplacement.Evaluate(
                        verticalDisplacementParam);
                float rotationalDeflectionOffset =
                    rotationalDeflection.Evaluate(
                        rotationalDeflectionParam);
                float horizontalScaleVariationOffset =
                    horizontalScaleVariation.Evaluate(
                        horizontalScaleVariationParam);
                float verticalScaleVariationOffset =
                    verticalScaleVariation.Evaluate(
                        verticalScaleVariationParam);

                // Retrieve current values.
                var position = element.localPosition;

                // Cache current value to gauge viabilty of sfx.
                float xDelta = Mathf.Abs(position.x - (initialData.x 
                                                       + horizontalDisplacementOffset));
                float yDelta = Mathf.Abs(position.y - (initialData.y 
                                                       + verticalDisplacementOffset));

                // Apply computed values.
                element.localPosition = Util.NewY(
                                            Util.NewX(position,
                                                      (initialData.x
                                                       + horizontalDisplacementOffset)),
                                            (initialData.y
                                             + verticalDisplacementOffset));
                // The current x and y Euler angles are kept, and only z is replaced.
                element.localRotation = Quaternion.Euler(
                                            Util.NewZ(
                                                element.localRotation.eulerAngles,
                                                initialData.angle
                                                    + rotationalDeflectionOffset));
                element.localScale = Util.NewY(
                                        Util.NewX(element.localScale,
                                                    (initialData.xScale
                                                     * horizontalScaleVariationOffset)),
                                        (initialData.yScale
                                         * verticalScaleVariationOffset));

                // The sound is driven only when an effect is assigned.
                if (m_sfx != null) {
                    var sfxManager = AudioManager.Sfx;
                    var delta = xDelta + yDelta;
                    var playOverride = delta > m_sfxThreshold;
                    // A voice of 0 is never queried.
                    var isPlaying = m_sfxVoice > 0 &&
                                    sfxManager.IsPlaying(m_sfxVoice);
                    // Acts only when the wanted state differs from the actual one, so a playing
                    // voice is not restarted every frame.
                    if (playOverride != isPlaying) {
                        if (playOverride) {
                            m_sfxVoice = sfxManager.Play(m_sfx, null);
                        } else { 
                            // Sfx Index at 0 denotes the failure to find the
                            // voice, will not attempt to seal it and force to
                            // 0 for clarity.
                            sfxManager.Stop(m_sfxVoice, 0);
                            m_sfxVoice = 0;
                        }
                    }

                    if (m_sfxVoice > 0) {
                        // Set volume interpolant proportional to delta.
                        var volume = Mathf.Clamp01(delta);
                        sfxManager.SetVolume(m_sfxVoice, volume);
                    }
                }
            }
        }
    }
}
