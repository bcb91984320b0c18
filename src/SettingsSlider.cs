/*
 * Pairs a localised label with a slider so callers can set the label text and reach the slider.
 */
using UnityEngine;
using TMPro;
using Fentafen.Localisation;
using UI;

public class SettingsSlider : MonoBehaviour
{
	[SerializeField]
	private LocalisedText m_Label = null;

	[SerializeField]
	private UISlider m_Slider = null;

	public string Label { get => m_Label.Ref()?.Text; set => m_Label.Ref()?.SetText(value); }

	public UISlider Slider => m_Slider;
}
