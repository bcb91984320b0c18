/*
 * Animates a lamp. Awake records each light's scale and material alpha and each flame's scale, and
 * gives each flame one random sprite. On enable, the isOn state is applied and one endless
 * coroutine starts per renderer. Flames get randomly stretched heights, and lights get alpha
 * pulsed along a shared curve. The lights/lightData and flames/flameData lists are matched by
 * index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LampAct : MonoBehaviour
{
    public bool isOn;

    [SerializeField] List<SpriteRenderer> lights = default;
    [SerializeField] AnimationCurve lightCurve = default;
    [SerializeField] List<SpriteRenderer> flames = default;
    [SerializeField] List<Sprite> flameSprites = default;

    /// <summary>
    /// Snapshot taken once in Awake, so later animation works from the original values instead of
    /// compounding on its own output.
    /// </summary>
    private class LightData
    {
        public readonly Vector3 initialScale;
        public readonly float initialAlpha;

        public LightData(SpriteRenderer sp)
        {
            initialScale = sp.transform.localScale;
            initialAlpha = sp.material.color.a;
        }
    }
    private List<LightData> lightData;

    private class FlameData
    {
        public readonly Vector3 initialScale;

        public FlameData(SpriteRenderer sp)
        {
            initialScale = sp.transform.localScale;
        }
    }
    private List<FlameData> flameData;

    void Awake()
    {
        lightData = new List<LightData>();
        foreach (var l in lights)
        {
            lightData.Add(new LightData(l));
        }

        flameData = new List<FlameData>();
        foreach (var f in flames)
        {
            // The sprite is picked once per flame, before its scale is recorded.
            f.sprite = flameSprites[Util.RandInt(0, flameSprites.Count)];
            flameData.Add(new FlameData(f));
        }
    }

    void OnEnable()
    {
        if (isOn)
        {
            TurnOn();
        }
        else
        {
            TurnOff();
        }

        // lightData[i] belongs to lights[i] because Awake added them in list order. TurnOff only
        // disables the renderers, so these coroutines still run while the lamp is off.
        for (int i = 0; i < lights.Count; i++)
        {
            StartCoroutine(AnimateLights(lights[i], lightData[i]));
        }

        for (int i = 0; i < flames.Count; i++)
        {
            StartCoroutine(AnimateFlame(flames[i], flameData[i]));
        }
    }

    public void TurnOn()
    {
        isOn = true;

        foreach (var l in lights)
        {
            l.enabled = true;
        }

        foreach (var f in flames)
        {
            f.enabled = true;
        }
    }

    public void TurnOff()
    {
        isOn = false;

        foreach (var l in lights)
        {
            l.enabled = false;
        }

        foreach (var f in flames)
        {
            f.enabled = false;
        }
    }

    IEnumerator AnimateFlame(SpriteRenderer sp, FlameData fd)
    {
        float b;
        float wait;

        var delay = Util.Rand(0, 0.5f);
        yield return new WaitForSeconds(delay);

        while (true)
        {
            b = Util.Rand(0.7f, 1.1f);
            // The factor applies to the stored original height, not the current one. An initial Y
            // of 2 gives heights from 1.4 to 2.2 and never drifts.
            sp.transform.localScale = fd.initialScale.NewY(fd.initialScale.y * b);
            wait = Util.Rand(0.05f, 0.08f);
            yield return new WaitForSeconds(wait);
            // The extra null yield adds one frame after each timed wait.
            yield return null;
        }
    }

    IEnumerator AnimateLights(SpriteRenderer sp, LightData ld)
    {
        var strength = Util.Rand(0.8f, 1.1f);
        var delay = Util.Rand(0.0f, 1.0f);
        float a;
        Color c;

        while (true)
        {
            // Each light samples the curve at half real-time speed, scaled by its own strength and
            // offset by its delay, so lights drift out of sync. For example, initialAlpha 0.5, a
            // curve value of 0.8 and strength 1 give alpha 0.4.
            a = ld.initialAlpha * lightCurve.Evaluate(Time.realtimeSinceStartup * 0.5f * strength + delay) * strength;
            c = sp.material.color;
            c.a = a;
            // The colour is read and written through the renderer's material property, the same
            // one LightData sampled its alpha from.
            sp.material.SetColor("_Color", c);
            yield return 0;
        }
    }
}
