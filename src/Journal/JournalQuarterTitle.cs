using Fentafen.Localisation;

using UnityEngine;

namespace Journal
{
	/// <summary>
	/// The title section indicating which quarter of the journal
	/// is being shown.
	/// </summary>
	public class JournalQuarterTitle : MonoBehaviour
	{
		[SerializeField]
		private LocalisedText m_LocalisedText;

		/// <summary>
		/// Changes the chapter indicator.
		/// </summary>
		/// <param name="quarterID">The quarter to indicate.</param>
		public void SetQuarter(int quarterID)
		{
			// quarterID is zero-based while the key is numbered from 1: quarter 0 gives
			// LOCATION_CHAPTER1.
			m_LocalisedText?.SetText($"LOCATION_CHAPTER{quarterID + 1}");
		}
	}
}
