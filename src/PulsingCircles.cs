/*
 * Makes two sprite circles pulse by adding the same sine-based offset to both their scales every
 * frame, from a coroutine started on enable.
 */
using System.Collections;
using UnityEngine;

public class PulsingCircles : MonoBehaviour
{
    [SerializeField] SpriteRenderer innerCircle;
    [SerializeField] SpriteRenderer outerCircle;
    [SerializeField] float outerMinScale;
    [SerializeField] float pulseScale;
    [SerializeField] float pulseRate;
    Vector3 baseInnerScale;
    void Awake()
    {
        // The inner circle's starting scale is captured once, so each frame's offset is added to
        // it instead of building up.
        baseInnerScale = innerCircle.transform.localScale;
    }
    void OnEnable()
    {
        // Each start resets startTime, so the sine begins again at zero.
        StartCoroutine(Pulsing());
    }
    IEnumerator Pulsing()
    {
        var startTime = Time.time;
        while (true)
        {
            // Adjust the local scale of the circles to make it look like they're pulsing
            var scaleAdjustment = pulseScale * Mathf.Sin(pulseRate * (Time.time - startTime)) * Vector3.one;
            innerCircle.transform.localScale = baseInnerScale + scaleAdjustment;
            // The outer circle ignores its own scale and swings around outerMinScale. With
            // pulseScale 0.1, for example, it ranges from outerMinScale − 0.1 to outerMinScale +
            // 0.1.
            outerCircle.transform.localScale = outerMinScale * Vector3.one + scaleAdjustment;
            yield return null;
        }
    }
}
