/*
 * Asset naming the smallest screen diagonal, in inches, at which this size class applies.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Screen Sizes/Screen Size", order = 0)]
public class ScreenSize : ScriptableObject
{
    [SerializeField, Range(0f, 20f)]
    private float m_MinScreenSize;

    public float MinScreenSize
    {
        get { return m_MinScreenSize; }
    }
}
