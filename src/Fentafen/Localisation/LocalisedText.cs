/*
 * Fills a legacy Text or TextMeshPro component on the same GameObject with a string chosen by ID
 * from the localisation manager, falling back to the raw text and then to the ID itself. Sync runs
 * in Start, on each language change and on SetText. It also passes the result through an optional
 * callback and swaps the TMP font to suit the current language.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace Fentafen.Localisation
{
	public class LocalisedText : MonoBehaviour
	{
		protected void Start()
		{
			// Initial sync.
			Sync();

			// Subscribe to localisation manager changes.
			LocalisationManager.Instance.LanguageChanged += LocalisationManager_LanguageChanged;
		}

		protected void OnDestroy()
		{
			LocalisationManager.Instance.LanguageChanged -= LocalisationManager_LanguageChanged;
		}

		public string ID
		{
			get { return m_ID; }
		}

		public string RawText
		{
			get { return m_RawText; }
		}

		public string Text
		{
			get
			{
				// Returns null until the first Sync has cached the components.
				if (m_TextComponent != null)
				{
					return m_TextComponent.text;
				}
				else if (m_TMPTextComponent != null)
				{
					return m_TMPTextComponent.text;
				}

				return null;
			}
		}

		public void SetText(string textID, string rawText = null)
		{
			m_ID = textID;
			// A null rawText clears any earlier fallback.
			m_RawText = rawText;
			Sync();
		}

		private void LocalisationManager_LanguageChanged()
		{
			Sync();
		}

		private void Sync()
		{
			LocalisationManager manager = LocalisationManager.Instance;

			// Get text.
			string result;
			if (string.IsNullOrWhiteSpace(m_ID))
			{
				// No ID - used raw text.
				result = manager.Language == Languages.None ? "<color=#ff00ff>" + m_RawText + "</color>" : m_RawText;
			}
			else
			{
				// Check localisation manager for text by ID.
				if (manager.GetText(m_ID, out string prefix, out string text))
				{
					switch (m_TextType)
					{
						default:
						case TextTypes.TextOnly: result = text; break;
						case TextTypes.PrefixOnly: result = prefix; break;
						// Example: prefix "1." and text "Start" give "1. Start".
						case TextTypes.PrefixAndText: result = prefix + " " + text; break;
					}
				}
				else if (!string.IsNullOrWhiteSpace(m_RawText))
				{
					// Found nothing, use raw text.
					result = m_RawText;
				}
				else
				{
					// Found nothing, no raw text - use ID.
					Debug.LogWarning("[LocalisedText] No localisation found: id='" + m_ID + "'");
					result = m_ID;
				}
			}

			// Process text.
			if (m_ProcessTextCallback != null)
			{
				// The callback sees whichever string was chosen, including a fallback raw text or
				// ID.
				result = m_ProcessTextCallback(result);
			}


			// Cache renderer components.
			if (m_TextComponent == null && m_TMPTextComponent == null)
			{
				// This lookup repeats on every Sync for as long as neither component exists.
				m_TextComponent = GetComponent<Text>();
				m_TMPTextComponent = GetComponent<TMP_Text>();

				if (m_TMPTextComponent != null)
				{
					// The starting font is captured only once, so each language maps from that
					// base font rather than from the last font applied.
					m_OriginalFont = m_TMPTextComponent.font;
				}
			}

			if (m_TextComponent != null)
			{
				m_TextComponent.text = result;
			}

			if (m_TMPTextComponent != null)
			{
				// Change font if exists in localisation settings.
				if (m_OriginalFont != null)
				{
					TMP_FontAsset font = LocalisationManager.Instance.GetFont(m_OriginalFont);
					if (font != m_TMPTextComponent.font)
					{
						m_TMPTextComponent.font = font;
					}
				}

				m_TMPTextComponent.text = result;
			}
		}

		private enum TextTypes
		{
			TextOnly,
			PrefixOnly,
			PrefixAndText
		}

		[InspectorButton("Sync", typeof(LocalisedText))]
		[SerializeField]
		private string m_ID;
		[SerializeField]
		private string m_RawText;
		[SerializeField]
		private TextTypes m_TextType;

		private Text m_TextComponent;
		private TMP_Text m_TMPTextComponent;

		private Func<string, string> m_ProcessTextCallback;
		public Func<string, string> ProcessTextCallback
		{
			get { return m_ProcessTextCallback; }
			set { m_ProcessTextCallback = value; }
		}

		private TMP_FontAsset m_OriginalFont;
	}
}
