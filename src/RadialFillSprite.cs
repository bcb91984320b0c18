/*
 * Drives a radial fill shader on a sprite's material through properties for the fill amount, its
 * starting point and its direction. Awake sets these from inspector values. Awake also passes the
 * shader the centre of the sprite's UV rectangle, computed from the sprite's actual UV coordinates
 * instead of assumed to be (0.5, 0.5).
 */
using UnityEngine;

public class RadialFillSprite : MonoBehaviour
{
    [SerializeField] SpriteRenderer spriteRenderer;
    [Space]
    [SerializeField] float initialFill;

    [SerializeField] float initialFillFrom;
    [SerializeField] bool initialClockwise;

    /// <summary>
    /// Shader property IDs are looked up once and shared by every instance.
    /// </summary>
    private static readonly int Fill = Shader.PropertyToID("_Fill");
    public float fill
    {
        // Reading renderer.material gives this renderer its own material instance, so values set
        // here leave other sprites using the same material unchanged.
        get => spriteRenderer.material.GetFloat(Fill);
        set => spriteRenderer.material.SetFloat(Fill, value);
    }
    private static readonly int FillFrom = Shader.PropertyToID("_FillFrom");
    public float fillFrom
    {
        get => spriteRenderer.material.GetFloat(FillFrom);
        set => spriteRenderer.material.SetFloat(FillFrom, value);
    }
    private static readonly int Clockwise = Shader.PropertyToID("_Clockwise");
    public bool clockwise
    {
        // The shader holds the direction as a float: 1 for clockwise and 0 otherwise. Any nonzero
        // value reads back as true.
        get => spriteRenderer.material.GetFloat(Clockwise) != 0f;
        set => spriteRenderer.material.SetFloat(Clockwise, value ? 1f : 0f);
    }

    void Awake()
    {
        fill = initialFill;
        fillFrom = initialFillFrom;
        clockwise = initialClockwise;

        ResetUvCenter();
    }

    public void ResetUvCenter()
    {
        // calculate uv bounding box
        var uvBounds = new Rect();
        // The box starts at the first UV so that Min and Max grow it outward from a real point.
        uvBounds.min = uvBounds.max = spriteRenderer.sprite.uv[0];
        foreach (var uv in spriteRenderer.sprite.uv)
        {
            uvBounds.min = Vector2.Min(uv, uvBounds.min);
            uvBounds.max = Vector2.Max(uv, uvBounds.max);
        }

        // For example, UVs spanning 0.5 to 0.75 in x and 0 to 0.25 in y give a centre of (0.625,
        // 0.125); z and w are set to 0.
        var uvCenter = new Vector4(uvBounds.center.x, uvBounds.center.y, 0, 0);
        spriteRenderer.material.SetVector(UvCenter, uvCenter);
    }

    private static readonly int UvCenter = Shader.PropertyToID("_UVCenter");
}
