/*
 * Pairs a localised label with a button so callers can set the label text and reach the button.
 */
using UnityEngine;
using TMPro;
using Fentafen.Localisation;

public class SettingsButton : MonoBehaviour
{
	[SerializeField]
	private LocalisedText m_Label = null;

	[SerializeField]
	private UI.UIButton m_Button = null;

	public string Label { get => m_Label.Ref()?.Text; set => m_Label.Ref()?.SetText(value); }

	public UI.UIButton Button => m_Button;
}
