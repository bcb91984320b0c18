/*
 * Turns drag callbacks on the map background into one IsDraggingChanged event per change, and
 * relays clicks from its clickable as Clicked.
 */
using System;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace MapUI
{
	public class MapBackground : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		//--- Events ---
		public event Action<bool>				IsDraggingChanged = ( _ ) => { };
		/// <summary>
		/// Like IsDraggingChanged, this starts with an empty handler, so both events can be raised
		/// when nothing has subscribed.
		/// </summary>
		public event Action						Clicked	= () => { };
		
		//--- Fields ---
		[SerializeField] private UIClickable	m_Clickable;

		private bool							m_IsDragging;

		//--- Unity Methods ---	
		protected void Start()
		{
			m_Clickable?.Ref()?.PointerClicked.AddListener( Clickable_PointerClicked );
		}
		
		protected void OnDestroy()
		{
			m_Clickable?.Ref()?.PointerClicked.RemoveListener( Clickable_PointerClicked );
		}

		//--- DragHandler Methods ---
		public void OnBeginDrag( PointerEventData eventData )
		{
			if( !m_IsDragging )
			{
				m_IsDragging = true;
				IsDraggingChanged( m_IsDragging );
			}
		}

		public void OnDrag( PointerEventData eventData )
		{
			if( !m_IsDragging )
			{
				// Checked here too, so a drag that arrives without OnBeginDrag still reports
				// dragging, once.
				m_IsDragging = true;
				IsDraggingChanged( m_IsDragging );
			}
		}

		public void OnEndDrag( PointerEventData eventData )
		{
			// Raises false only if dragging had been reported, so start and end events stay
			// paired.
			if( m_IsDragging )
			{
				m_IsDragging = false;
				IsDraggingChanged( m_IsDragging );
			}
		}

		//--- Properties ---
		public bool IsDragging
		{
			get { return m_IsDragging; }
		}
		
		//--- Event Handlers ---
		private void Clickable_PointerClicked()
		{
			Clicked();
		}
	}
}
