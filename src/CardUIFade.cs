/*
 * Holds two public flags and a serialized border object that is exposed read-only.
 */
using UnityEngine;

public class CardUIFade : MonoBehaviour {
    // Settable in Inspector
    public bool isActive;
    public bool ignore;
    [SerializeField] private GameObject m_borderImage;
    public GameObject borderImage => m_borderImage;
}
