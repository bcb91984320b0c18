/*
 * Displays one map location as a marker whose state (Hidden, Available, Unavailable or Completed)
 * is derived from the map manager's data and state. SetInitialState sets the state and plays its
 * static animation. Later syncs, from PlayNewStateAnimations or a map StateChanged event,
 * recompute the state and play a transition animation when it differs. Each sync also updates the
 * new and visit indicators and an off-screen indicator, which is cloned from a prefab on the first
 * sync. Pointer clicks are forwarded to a serialized UnityEvent.
 */
using System.Linq;
using Fentafen.Localisation;
using UI;
using UnityEngine;
using UnityEngine.Events;

namespace MapUI
{

	public class MapLocationMarker : MonoBehaviour
	{
		//--- Enums/Structs ---
		private enum States
		{
			/// <summary>
			/// Default value, held until SetInitialState runs with a location.
			/// </summary>
			None,

			Hidden,
			Available,
			Unavailable,
			Completed
		}

		//--- Properties ---
		public MapLocation Location		{ get { return m_Location; } }

		public bool IsToggled
		{
			// False when there is no toggleable.
			get { return m_Toggleable?.Ref()?.IsToggled ?? false; }
			set { m_Toggleable?.Ref()?.SetIsToggled( value, true ); }
		}
		
		public bool IsVisible	{ get { return ( m_State != States.Hidden ); } }
		
		public Vector2 MapPosition	{ get { return transform.GetRT().anchoredPosition; } }
		public Vector3 WorldPosition	{ get { return transform.position; } }
		
		//--- Unity Fields ---
		[Header( "Settings" )]
		[SerializeField] private MapLocation			m_Location;

		[SerializeField] private bool					m_IsFreeplay;
		[SerializeField] private bool					m_IsCamp;

		[Header( "Components" )]
		[SerializeField] private LocalisedText			m_Title;
		[SerializeField] private UIClickable			m_Clickable;
		[SerializeField] private UIToggleable			m_Toggleable;

		[SerializeField] private UIShowable				m_NewIndicator;

		[SerializeField] private RectTransform			m_Cursor;

		[SerializeField] private UIShowable				m_Visit1Indicator;
		[SerializeField] private UIShowable				m_Visit2Indicator;

		[SerializeField] private UIShowable				m_FreeplayVisitIndicator;
		[SerializeField] private UIShowable				m_CampVisitIndicator;

		[Header( "Animations" )] 
		[SerializeField] private UIAnimations			m_Animations;
		
		[SerializeField] private string					m_HiddenAnimID		= "Hidden";
		[SerializeField] private string					m_AvailableAnimID		= "Available";
		[SerializeField] private string					m_UnavailableAnimID		= "Unavailable";
		[SerializeField] private string					m_CompletedAnimID		= "Completed";

		[SerializeField] private string					m_HiddenToAvailableAnimID = "HiddenToAvailable";
		[SerializeField] private string					m_UnavailableToAvailableAnimID	= "UnavailableToAvailable";
		[SerializeField] private string					m_AvailableToUnavailableAnimID	= "AvailableToUnavailable";
		[SerializeField] private string					m_AvailableToCompletedAnimID	= "AvailableToCompleted";

		[Header( "Off-Screen Indicator" )]
		[SerializeField] private MapOffScreenMarker		m_IndicatorPrefab;
		
		[Header( "Events" )]
		[SerializeField] private UnityEvent				m_Clicked;

		//--- Fields ---
		private States									m_State;
		private MapOffScreenMarker						m_Indicator;
		private bool m_IsPlayerLocation;

		//--- Methods ---
		protected void Start()
		{
			m_Title?.Ref()?.SetText( m_Location?.Ref()?.MainName );
			m_Clickable?.Ref()?.PointerClicked.AddListener( Clickable_PointerClicked );

			// Takes the first UIToggleGroup found on this object or its parents.
			if( m_Toggleable != null )
			{
				// Auto assign toggle group
				m_Toggleable.Group = GetComponentInParent<UIToggleGroup>();
			}
		}

		protected void OnEnable()
		{
			// Subscribed only while enabled, so a disabled marker does not resync on map changes.
			MapManager.Instance.StateChanged += Map_Changed;
		}
		
		protected void OnDisable()
		{
			MapManager.Instance.StateChanged -= Map_Changed;
		}

		public void SetInitialState( MapLocation playerLocation )
		{
			if( m_Location != null )
			{
				// Calculate our initial state
				m_IsPlayerLocation = ( playerLocation == m_Location );
				// The player's location is Available outright; m_IsPlayerLocation is set first
				// because CalculateInitialState also reads it.
				m_State = ( m_IsPlayerLocation ? States.Available : CalculateInitialState() );

				// The static animation snaps to the state; SyncState( true ) then recomputes it
				// the same way, so normally no transition plays.
				PlayStateAnimation( m_State );
				SyncState( true );
			}
		}

		public void PlayNewStateAnimations()
		{
			SyncState( false );
		}

		public UnityEvent Clicked { get { return m_Clicked; } }
		
		//--- States ---
		private void SyncState( bool isInitial )
		{
			if( m_Location != null )
			{
				// State
				MapState mapState = MapManager.Instance.State;

				// The initial calculation hides new locations, so a later non-initial sync finds
				// them Available and plays the hidden-to-available transition.
				States currentState = ( isInitial ? CalculateInitialState() : CalculateState() );
				States oldState = m_State;
				// The visit indicators and the off-screen indicator show only for Available
				// locations.
				bool isFuture = ( currentState == States.Available );

				if( currentState != oldState )
				{
					m_State = currentState;
					PlayTransitionAnimation( oldState, currentState );
				}

				bool isNew = mapState.IsNew( m_Location );

				// Indicators
				m_NewIndicator?.Ref()?.SetShown( isNew );

				if( m_IsFreeplay )
				{
					// Freeplay locations just have a vist indicator
					m_FreeplayVisitIndicator?.Ref()?.SetShown( isFuture );
					m_Indicator?.Ref()?.SetIconStyle( MapOffScreenMarker.IconStyles.Freeplay );
				}
				else if( m_IsCamp )
				{
					// Camps just have a single visit indicator
					m_CampVisitIndicator?.Ref()?.SetShown( isFuture );
					m_Indicator?.Ref()?.SetIconStyle( MapOffScreenMarker.IconStyles.Camp );
				}
				else
				{
					// Story locations need visit 1 and visit 2 indicators
					int numVisits = 0;

					// Only indices 0 and 1 are checked: NextVisitIndex 0 checks index 0, any value
					// of 1 or more checks both, and a negative value checks none.
					int maxVisitIndex = Mathf.Min( 1, Location.NextVisitIndex );
					for( int index = 0; index <= maxVisitIndex; index++ )
					{
						MapLocation.PortraitStates portraitState = m_Location.GetPortraitState( index );

						switch( portraitState )
						{
						case MapLocation.PortraitStates.Mystery:
						case MapLocation.PortraitStates.Visible:
							// Mystery and Visible portraits both count as a visit; other states do
							// not.
							numVisits++;
						break;
						}
					}

					m_Visit1Indicator?.Ref()?.SetShown( ( isFuture && numVisits == 1 ) );
					m_Visit2Indicator?.Ref()?.SetShown( ( isFuture && numVisits > 1 ) );

					// Zero or one counted visits use the first-visit icon.
					m_Indicator?.Ref()?.SetIconStyle( numVisits <= 1 ?
						MapOffScreenMarker.IconStyles.FirstVisit :
						MapOffScreenMarker.IconStyles.SecondVisit );
				}

				// Created once, beside the prefab under the same parent, named after this marker
				// and aimed at its rect transform.
				if( m_Indicator == null && m_IndicatorPrefab != null )
				{
					// Create and setup indicator
					m_Indicator = Object.Instantiate( m_IndicatorPrefab, m_IndicatorPrefab.transform.parent, false );
					m_Indicator.name = name;

					m_Indicator.SetTarget( this.GetRT() );
				}

				// Also kept hidden for the player's own location.
				m_Indicator?.Ref()?.gameObject.SetActive( isFuture && !m_IsPlayerLocation );
			}
		}

		private States CalculateInitialState()
		{
			// A location missing from the map data is always Hidden, even the player's.
			if( !MapManager.Instance.Data.Locations.Contains( m_Location ) )
			{
				return States.Hidden;
			}

			MapState mapState = MapManager.Instance.State;
			bool isNew = mapState.IsNew( m_Location );

			if( m_IsPlayerLocation )
			{
				// Forced Available before the unlock checks, unlike in CalculateState.
				return States.Available;
			}

			// A location is hidden once its successor is unlocked, before its own unlock,
			// completion or availability is checked.
			if( m_Location.Successor != null && mapState.IsUnlocked( m_Location.Successor ) )
			{
				return States.Hidden;
			}

			if( !mapState.IsUnlocked( m_Location ) )
			{
				return States.Hidden;
			}

			// Completion is checked before unavailability, so a completed location shows Completed
			// even if it is also unavailable.
			if( mapState.IsCompleted( m_Location ) )
			{
				return States.Completed;
			}

			if( mapState.IsUnavailable( m_Location ) )
			{
				return States.Unavailable;
			}

			// New locations start Hidden here, so their reveal can be animated by a later sync.
			return ( isNew ? States.Hidden : States.Available );
		}

		private States CalculateState()
		{
			if( !MapManager.Instance.Data.Locations.Contains( m_Location ) )
			{
				return States.Hidden;
			}

			MapState mapState = MapManager.Instance.State;
			bool isNew = mapState.IsNew( m_Location );

			if( m_Location.Successor != null && mapState.IsUnlocked( m_Location.Successor ) )
			{
				return States.Hidden;
			}

			if( !mapState.IsUnlocked( m_Location ) )
			{
				return States.Hidden;
			}

			if( mapState.IsCompleted( m_Location ) )
			{
				return States.Completed;
			}

			if( mapState.IsUnavailable( m_Location ) )
			{
				return States.Unavailable;
			}

			// Unlike the initial calculation, new locations are Available here and the player's
			// location gets no override.
			return States.Available;
		}

		//--- Animations ---
		private void PlayStateAnimation( States state )
		{
			// Determine animation
			string animID = null;
			switch( state )
			{
			case States.Hidden:
			// None and any unlisted state fall back to the hidden animation.
			default:
				animID = m_HiddenAnimID;
			break;

			case States.Available:
				animID = m_AvailableAnimID;
			break;

			case States.Unavailable:
				animID = m_UnavailableAnimID;
			break;

			case States.Completed:
				animID = m_CompletedAnimID;
			break;
			}

			// Play animation
			if( !string.IsNullOrWhiteSpace( animID ) )
			{
				m_Animations?.Ref()?.PlayAction( animID );
			}
		}

		private void PlayTransitionAnimation( States oldState, States newState )
		{
			// Determine animation
			string animID = null;
			// Only four transitions have animations; any other change, such as Available to Hidden
			// or leaving Completed, plays none.
			switch( oldState )
			{
			case States.Hidden:
				if( newState == States.Available )
				{
					animID = m_HiddenToAvailableAnimID;
				}
			break;

			case States.Unavailable:
				if( newState == States.Available )
				{
					animID = m_UnavailableToAvailableAnimID;
				}
			break;

			case States.Available:
				if( newState == States.Unavailable )
				{
					animID = m_AvailableToUnavailableAnimID;
				}
				else if( newState == States.Completed )
				{
					animID = m_AvailableToCompletedAnimID;
				}
			break;
			}

			// Play animation
			if( !string.IsNullOrWhiteSpace( animID ) )
			{
				// A blank ID set in the inspector skips playback.
				m_Animations?.Ref()?.PlayAction( animID );
			}
		}

		//--- Event Handlers ---
		private void Clickable_PointerClicked()
		{
			m_Clicked.Invoke();
		}
		
		private void Map_Changed()
		{
			// Sync the state
			SyncState( false );
		}

		public Rect GetCursorRect()
		{
			// Returns an empty rect of zero size when there is no cursor; MapCursor lerps its
			// locking cursor's size toward this.
			return m_Cursor?.Ref()?.rect ?? new Rect();
		}
	}
}
