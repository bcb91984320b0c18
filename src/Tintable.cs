/*
 * Base for anything LightElement can recolour with a smoothing factor.
 */
using UnityEngine;

public abstract class Tintable : MonoBehaviour
{
    public abstract void SetColour(Color colour, float smoothingFactor);
}
