using UnityEngine;

// Controls a pulsing scale for selectable game objects.
public class PulseController : MonoBehaviour
{
    [SerializeField] float m_duration;
    [SerializeField, FloatRange.Options(0f, 1f, -1f, true, bounded = false)] FloatRange m_scaleRange;
    
    void Update()
    {
        // Cosine wave remapped to 0..1 and scaled according to parameters.
        var x = Mathf.Cos((Time.time / m_duration) * 2 * Mathf.PI);
        // The cosine starts at 1, so each cycle begins at the top of the scale range; a zero
        // duration gives a non-finite value.
        transform.localScale = m_scaleRange.Lerp((x + 1.0f) * 0.5f) * Vector3.one;
    }

    void OnDisable()
    {
        // Leaves the object at its smallest scale, not its scale from before enabling.
        transform.localScale = m_scaleRange.min * Vector3.one;
    }
}
