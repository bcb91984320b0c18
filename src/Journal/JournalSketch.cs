/*
 * Shows the entry's sketch sprite, and disables the image when the entry or its sketch is null.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Journal
{
	/// <summary>
	/// Displays the sketch of a location.
	/// </summary>
	public class JournalSketch : MonoBehaviour
	{
		[SerializeField]
		private Image m_Image;

		public void ShowEntry(JournalEntry entry)
        {
			if (m_Image != null)
            {
				Sprite sprite = entry?.Sketch;
				m_Image.sprite = sprite;
				m_Image.enabled = sprite != null;
            }
        }
	}
}
