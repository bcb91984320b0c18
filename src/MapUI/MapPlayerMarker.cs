/*
 * Moves the player marker onto a location and retargets the off-screen indicator to that location.
 */
using UnityEngine;
using UI;

namespace MapUI
{
	//================================================================
	public class MapPlayerMarker : MonoBehaviour
	//================================================================
	{
		#region Public API

		public void SetLocation(RectTransform location)
		{
			if (m_Marker != null)
			{
				m_Marker.transform.position = location.position;
				// Puts the marker into its hidden state first, so every call shows it again from
				// hidden.
				m_Marker.Hide(true);
				m_Marker.Show(false);
			}
			// Passes the RectTransform itself, so the indicator keeps tracking it each frame.
			m_OffScreen.Ref()?.SetTarget(location);
		}

		#endregion // Public API

		#region Inspector

		[SerializeField] private UIShowable m_Marker = default;
		[SerializeField] private MapOffScreenMarker m_OffScreen = default;

		#endregion // Inspector
	}
}
