/*
 * Moves a map cursor from the Navigate input action. The velocity eases toward the stick direction
 * times m_MaxSpeed, the position is clamped inside the container rect less a margin, and edge
 * flags record which bounds it touches. A separate locking cursor morphs between the normal cursor
 * and a locked marker's cursor rect, using a ratio that runs from 0 to 1. SetActive gates all
 * motion, and while inactive both velocities are held at zero. Input handlers are added in
 * OnEnable and removed in OnDisable.
 */
using Fentafen.Localisation;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace MapUI
{
	[RequireComponent( typeof( RectTransform ) )]
	public class MapCursor : MonoBehaviour
	{
		//--- Unity Fields ---
		[SerializeField] private float m_MaxSpeed = 1000.0f;
		/// <summary>
		/// Acceleration limit in units per second squared; with 1000 max speed and 5000 inertia,
		/// the cursor reaches full speed from rest in 0.2 s.
		/// </summary>
		[SerializeField] private float m_Inertia = 5000.0f;

		[SerializeField] private RectTransform		m_Container;
		[SerializeField] private RectTransform		m_MapContainer;
		[SerializeField] private RectTransform		m_CursorLocation;
		[SerializeField] private RectTransform		m_NormalCursor;
		[SerializeField] private RectTransform		m_LockingCursor;

		[SerializeField] private Vector2			m_Margin;

		[SerializeField] private UIShowable			m_Showable;

		//--- Fields ---
		private Vector2								m_Velocity;
		private Vector2								m_TargetVelocity;
		private bool								m_IsActive;

		private bool								m_IsLockedToMarker;
		private MapLocationMarker					m_LockedMarker;
		private float								m_LockingRatio;

		//--- States ---
		private bool								m_IsAtLeftEdge;
		private bool								m_IsAtRightEdge;
		private bool								m_IsAtTopEdge;
		private bool								m_IsAtBottomEdge;

		//--- Properties ---
		public bool IsActive	{ get { return m_IsActive; } }
		
		public bool IsLockedToMarker	{ get { return m_IsLockedToMarker; } }

		/// <summary>
		/// These read the target velocity, so they follow the input at once, even while the actual
		/// velocity is still easing.
		/// </summary>
		public bool IsUserMoving	{ get { return m_TargetVelocity != Vector2.zero; } }
		public bool IsMovingLeft	{ get { return m_TargetVelocity.x < 0.0f; } }
		public bool IsMovingRight	{ get { return m_TargetVelocity.x > 0.0f; } }
		public bool IsMovingUp		{ get { return m_TargetVelocity.y > 0.0f; } }
		public bool IsMovingDown	{ get { return m_TargetVelocity.y < 0.0f; } }

		public Vector2 ViewportPosition
		{
			get { return m_CursorLocation.anchoredPosition; }
			set { m_CursorLocation.anchoredPosition = value; }
		}

		public Vector3 WorldPosition
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Vector2 MapPosition
		{
			// Converts between world space and the map container's local space; the z component is
			// dropped when read.
			get { return m_MapContainer.InverseTransformPoint( WorldPosition ); }
			set { WorldPosition = m_MapContainer.TransformPoint( value ); }
		}

		public bool IsAtEdge		{ get { return ( m_IsAtLeftEdge || m_IsAtRightEdge || m_IsAtTopEdge || m_IsAtBottomEdge ); } }
		public bool IsAtLeftEdge	{ get { return m_IsAtLeftEdge; } }
		public bool IsAtRightEdge	{ get { return m_IsAtRightEdge; } }
		public bool IsAtTopEdge		{ get { return m_IsAtTopEdge; } }
		public bool IsAtBottomEdge	{ get { return m_IsAtBottomEdge; } }

		//--- Methods ---
		protected void OnEnable()
		{
			// Get Input Actions
			var actions = InputManager.Instance.MiscInputActions.Map;

			// Monitor Input Changes
			InputManager.Instance.RegisterActionMap( actions );

			actions.Navigate.performed += Input_Navigate;
			actions.Navigate.canceled += Input_Navigate;
		}

		protected void OnDisable()
		{
			// Get Input Actions
			var actions = InputManager.Instance.MiscInputActions.Map;

			// Unhook
			InputManager.Instance.UnregisterActionMap( actions );

			actions.Navigate.performed -= Input_Navigate;
			actions.Navigate.canceled -= Input_Navigate;
		}

		protected void Update()
		{
			if( m_IsActive )
			{
				// Simulate our velocity with an inertial dampener,
				m_Velocity = Vector2.MoveTowards( m_Velocity, m_TargetVelocity, m_Inertia * Time.deltaTime );
				
				// Determine the bounds of the cursor
				Rect bounds = m_Container.rect;

				// Apply the velocity to our position
				float minX = bounds.xMin + m_Margin.x;
				float maxX = bounds.xMax - m_Margin.x;
				float minY = bounds.yMin + m_Margin.y;
				float maxY = bounds.yMax - m_Margin.y;
				
				Vector2 position = m_CursorLocation.anchoredPosition;
				position += m_Velocity * Time.deltaTime;
				position.x = Mathf.Clamp( position.x, minX, maxX );
				position.y = Mathf.Clamp( position.y, minY, maxY );

				// Compared after clamping, so touching a bound counts as being at the edge; with a
				// centred container 800 wide and a margin of 20, x stays within -380 to 380.
				m_IsAtLeftEdge = position.x <= minX;
				m_IsAtRightEdge = position.x >= maxX;
				m_IsAtTopEdge = position.y >= maxY;
				m_IsAtBottomEdge = position.y <= minY;

				m_CursorLocation.anchoredPosition = position;

				// Update the locking ratio
				float cursorLockTime = 0.1f;
				// The ratio moves by deltaTime / 0.1 each frame, so it runs from 0 to 1 in 0.1 s
				// while locked and back to 0 in 0.1 s after unlocking.
				float lockingDelta = ( 1.0f / ( m_IsLockedToMarker ? cursorLockTime : -cursorLockTime ) ) * Time.deltaTime;

				m_LockingRatio += lockingDelta;
				m_LockingRatio = Mathf.Clamp01( m_LockingRatio );

				// Sync Cursor
				if( m_LockedMarker != null )
				{
					// The marker reference is kept after UnlockFromMarker, so the locking cursor
					// can slide back from it; once the ratio is 0 the normal cursor shows again.
					m_LockingCursor.position = Vector3.Lerp( m_NormalCursor.position, m_LockedMarker.transform.position, m_LockingRatio );
					m_LockingCursor.sizeDelta = Vector2.Lerp( m_NormalCursor.sizeDelta, m_LockedMarker.GetCursorRect().size, m_LockingRatio );

					m_LockingCursor.gameObject.SetActive( m_LockingRatio > 0.0f );
					m_NormalCursor.gameObject.SetActive( m_LockingRatio <= 0.0f );
				}
			}
			else
			{
				// Reset velocity
				m_Velocity = Vector2.zero;
				// Clearing the target too means the cursor stays still after reactivation until a
				// new Navigate value arrives.
				m_TargetVelocity = Vector2.zero;
			}
		}

		public void SetActive( bool isActive, bool immediate )
		{
			m_IsActive = isActive;
			m_Showable.Ref()?.SetShown( m_IsActive, immediate );
		}

		public void LockToMarker( MapLocationMarker marker )
		{
			m_IsLockedToMarker = true;

			m_LockedMarker = marker;
			m_LockingRatio = 0.0f;

			// Starting the locking cursor on the normal cursor makes the morph begin from where
			// the cursor currently is.
			m_LockingCursor.position = m_NormalCursor.position;

			m_NormalCursor.gameObject.SetActive( false );
			m_LockingCursor.gameObject.SetActive( true );
		}

		public void UnlockFromMarker()
		{
			// Only the flag changes; Update then winds the ratio back down toward the normal
			// cursor.
			m_IsLockedToMarker = false;
		}

		//--- Event Handlers ---
		private void Input_Navigate( InputAction.CallbackContext context )
		{
			// Collect Direction
			Vector2 direction = context.ReadValue<Vector2>();
			// Canceled is routed here as well, so the target velocity follows the control when it
			// is released.
			m_TargetVelocity = direction * m_MaxSpeed;
		}

	}
}
