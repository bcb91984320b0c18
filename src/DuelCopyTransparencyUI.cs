/*
 * Keeps the TextMeshPro text on this object nearly transparent, starting it at alpha 0.05 on
 * Awake, and UpdateAlpha changes only alpha while keeping RGB.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DuelCopyTransparencyUI : MonoBehaviour
{
    [SerializeField] private Image m_toCopy;
    private TextMeshProUGUI m_image;

    private void Awake()
    {
        m_image = GetComponent<TextMeshProUGUI>();
        Color rgba = m_image.color;
        rgba.a = 0.05f;
        m_image.color = rgba;
    }

    public void UpdateAlpha(float value)
    {
        Color rgba = m_image.color;
        rgba.a = value;
        m_image.color = rgba;
    }
}
