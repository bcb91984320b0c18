/*
 * Drives lighting over real time. Update samples the intensity curve at a slowly moving position
 * and, if both volumes are set, cross-fades their weights. For each tracked element not suspended,
 * it blends that element's light and dark colours. An element named after a bloom key sets the
 * bloom tint or intensity on the child Volume. Any other element goes to its Tintable, or else to
 * a colour property of its renderer's shared material.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Serialization;

using Predicate = System.Predicate<LightElement>;

/// <summary>
/// The name field doubles as the shader property to write and as the key that selects the bloom
/// cases in LightAct.
/// </summary>
[System.Serializable]
public class LightElement
{
	public string name;
	public Renderer rend;
	public Tintable target;
	public Color darkColor;
	public Color lightColor;
	public Color initColor;
	public bool suspended;
	public bool smooth;
	[Range(-1f, 1f)]
	public float delay;
	private Material _material;

	public Material material
	{
		get
		{
			// The shared material is cached on first use. Writing to it changes every renderer
			// that shares that material.
			if (null == _material)
			{
				_material = (null != rend) ? rend.sharedMaterial : null;
			}

			return _material;
		}
	}

	public void SetColor(float pos, Color one, Color two, bool ignoreSmooth)
	{
		// this is where we detect if we're using one of the new objects
		if(null != target)
		{
			// When a Tintable is assigned it takes precedence over the renderer, and ignoreSmooth
			// is not consulted on this path.
			target.SetColour(Color.Lerp(one,two,pos), smooth ? Time.deltaTime : 1f);
		}
		else 
		{
			// Old stuff
			if(!ignoreSmooth && smooth)
			{
				// Smoothing moves the current colour a deltaTime fraction toward the target each
				// frame. At 60 fps that is about 1/60 of the remaining gap.
				material?.SetColor(name, Color.Lerp(material.GetColor(name), Color.Lerp(one, two, pos), Time.deltaTime));
			}
			else
			{
				material?.SetColor(name, Color.Lerp(one, two, pos));
			}
		}
	}
}

public class LightAct : MonoBehaviour
{
	private const string BloomColor = "Bloom-Color";
	private const string BloomIntensity = "Bloom-Intensity";

	[FormerlySerializedAs("Intensity")]
	public AnimationCurve intensity;

	[FormerlySerializedAs("Tracked")]
	public List<LightElement> tracked;

	private float curvePos;
	private Bloom bloomLayer;
	private Volume volume;

	[SerializeField]
	private Volume volumeOne;
	[SerializeField]
	private Volume volumeTwo;

	void Awake()
	{
		volume = GetComponentInChildren<Volume>();
	}

	void Start()
	{
		volume?.Ref()?.sharedProfile?.Ref()?.TryGet(out bloomLayer);
	    foreach (LightElement el in tracked)
	    {
	        // Position 0 makes each Lerp return initColor exactly, and ignoreSmooth snaps it
	        // there. This runs even for suspended elements.
	        UpdateLightElement(el, 0, el.initColor, Color.white, true);
	    }
	}

	public void ActivateLight(string which)
	{
	    Predicate predicate = (it) => {
	        return it.rend.name == which;
	    };
	    
	    // The match is on the renderer's GameObject name, not the element's name field. Clearing
	    // suspended lets Update start animating the element.
	    var element = tracked.Find(predicate);
	    element.suspended = false;
	}

	void Update()
	{
		// The curve position advances by 1 every 50 seconds of real time.
		float x = Time.realtimeSinceStartup * 0.02f;

		if(volumeOne != null && volumeTwo != null)
		{
			volumeOne.weight = intensity.Evaluate(x);
			// The two weights are complementary, so they always sum to 1.
			volumeTwo.weight = 1 - intensity.Evaluate(x);
		}

	    foreach (LightElement el in tracked)
	    {
	        if (el.suspended)
	        {
	            continue;
	        }
	        // Delay shifts the sample along the curve. For example, delay 0.5 reads the value the
	        // curve will reach 25 seconds later.
	        this.curvePos = intensity.Evaluate(x + el.delay);
	        this.UpdateLightElement(el, curvePos, el.lightColor, el.darkColor, false);
	    }
	}

	private void UpdateLightElement(LightElement l, float position, Color colourOne, Color colourTwo, bool ignoreSmooth = false)
	{
		switch (l.name)
		{
			case BloomColor:
				{
					bloomLayer.tint.Interp(colourOne, colourTwo, position);
					break;
				}
			case BloomIntensity:
				{
					// The lerped alpha (0 to 1) maps to bloom intensity 1.5 to 3.5. Alphas 0 and 1
					// at position 0.5 give 2.5.
					bloomLayer.intensity.value = (1.5f + 2f * Mathf.Lerp(colourOne.a, colourTwo.a, position));
					break;
				}
			default:
				{
					l.SetColor(position, colourOne, colourTwo, ignoreSmooth);
					break;
				}
		}
	}
}
