/*
 * Pairs a localised label with a stepper, so callers can set the label text and reach the stepper.
 */
using UnityEngine;
using TMPro;
using Fentafen.Localisation;
using UI;

public class SettingsStepper : MonoBehaviour
{
	[SerializeField]
	private LocalisedText m_Label = null;

	[SerializeField]
	private UIStepper m_Stepper = null;

	public string Label { get => m_Label.Ref()?.Text; set => m_Label.Ref()?.SetText(value); }

	public UIStepper Stepper => m_Stepper;
}
