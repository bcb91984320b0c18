/*
 * Shows each scroll arrow of a map scroll view only while there is more content to scroll to in
 * that direction.
 */
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MapUI
{

	public class MapArrows : MonoBehaviour
	{
		//--- Unity Fields ---
		[SerializeField] private ScrollRect m_ScrollRect;

		[SerializeField] private UIShowable m_UpArrow;
		[SerializeField] private UIShowable m_DownArrow;
		[SerializeField] private UIShowable m_LeftArrow;
		[SerializeField] private UIShowable m_RightArrow;

		//--- Methods ---	
		protected void LateUpdate()
		{
			if( m_ScrollRect != null )
			{
				// A vertical position of 1 is the top and a horizontal position of 0 is the left
				// edge, so each arrow hides exactly at its limit; an unassigned arrow is skipped.
				m_UpArrow?.Ref()?.SetShown( m_ScrollRect.verticalNormalizedPosition < 1.0f );
				m_DownArrow?.Ref()?.SetShown( m_ScrollRect.verticalNormalizedPosition > 0.0f );
				m_LeftArrow?.Ref()?.SetShown( m_ScrollRect.horizontalNormalizedPosition > 0.0f );
				m_RightArrow?.Ref()?.SetShown( m_ScrollRect.horizontalNormalizedPosition < 1.0f );
			}
		}
	}
}
