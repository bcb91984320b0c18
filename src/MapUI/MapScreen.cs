/*
 * Runs the map screen. It builds a lookup from each MapLocation to its marker under the location
 * toggle group and places the player marker at the saved location, or at the dictionary's first
 * entry. It then scrolls to and selects that marker, and after a delay plays marker animations and
 * may show a journal reminder. Every selection change goes through SelectMarker, which updates the
 * toggle, scroll, status panel and gamepad cursor together. Background clicks, drags and cursor
 * movement clear the selection. Travel requested from the status panel runs only if the
 * destination has a next visit and the player can cover its minimum bet.
 */
using DG.Tweening;
using Journal;
using Fentafen.Audio;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;

namespace MapUI
{
	//----------------------------------------------------------------
	public class MapScreen : MonoBehaviour, IGameEventListener
	//----------------------------------------------------------------
	{
		#region Inspector

		[Header("Components")]
		[SerializeField] private MapBackground m_Background = default;
		[SerializeField] private RectTransform m_ScrollFocus = default;
		[SerializeField] private UnityEngine.UI.ScrollRect m_ScrollRect = default;
		[SerializeField] private GameObject m_Content = default;
		[SerializeField] private MapPlayerMarker m_PlayerMarker = default;
		[SerializeField] private MapStatusPanel m_StatusPanel = default;
		[SerializeField] private MapCursor m_Cursor = default;
		[SerializeField] private UIToggleGroup m_LocationGroup = default;
		[SerializeField] private ConfirmDialogVM m_JournalReminderVM = default;

		[Header("Settings")]
		[SerializeField] private string m_JournalScreenID = "journal";
		[SerializeField, Range(0.5f, 1.5f)] private float m_Zoom = 1.0f;

		[SerializeField] private MapLocationVar m_LastLocation = default;
		[SerializeField] private IntVar m_PlayerMoney = default;

		[Header("Sound Effects")]
		[SerializeField] private SoundEffect m_StartSfx = default;
		[SerializeField] private SoundEffect m_LeaveSfx = default;
		[SerializeField] private SoundEffect m_LocationSelectSfx = default;

		#endregion // Inspector

		#region Internal

		/// <summary>
		/// Current selection; null means nothing is selected. Update and SelectMarker both read and
		/// change it.
		/// </summary>
		private MapLocationMarker m_SelectedMarker;

		/// <summary>
		/// Keyed by location. If two markers share a location, the one found later replaces the
		/// earlier.
		/// </summary>
		private readonly Dictionary<MapLocation, MapLocationMarker> m_Markers = new Dictionary<MapLocation, MapLocationMarker>();

		#endregion // Internal

		#region Overridables

		/// <summary>
		/// The marker dictionary must be built before GetPlayerLocation is used, because that
		/// method falls back to the dictionary's first entry.
		/// </summary>
		protected IEnumerator Start()
		{
			// Reset time scale.
			Time.timeScale = 1;

			if (m_Background != null)
			{
				m_Background.IsDraggingChanged += Background_IsDraggingChanged;
				m_Background.Clicked += Background_Clicked;
			}

			m_StatusPanel.Ref()?.JournalClicked.AddListener(StatusPanel_JournalClicked);
			m_StatusPanel.Ref()?.TravelClicked.AddListener(StatusPanel_TravelClicked);

			BuildMarkersList();
			InitMarkers();

			// The start marker comes from the saved location, or from the first dictionary entry
			// when none is stored.
			MapLocationMarker startMarker = GetMarker(GetPlayerLocation());
			m_PlayerMarker.Ref()?.SetLocation(startMarker.GetRT());
			// Resuming a frame later means ScrollTo runs after the first Update has applied the
			// zoom scale to the content.
			yield return null;
			
			// A duration of 0 jumps straight to the position. SelectMarker then starts a 1-second
			// tween toward the same target.
			ScrollTo(startMarker, 0);
			SelectMarker(startMarker);

			m_StartSfx.Ref()?.Play();

			// Marker state animations and the journal reminder wait two seconds after the start
			// sound.
			yield return new WaitForSeconds(2);

			PlayMarkerAnimations();

			ShowJournalReminder();
		}

		//----------------------------------------------------------------
		protected void OnEnable()
		//----------------------------------------------------------------
		{
			// Registers the map action map and this listener; OnDisable removes both. The sync is
			// immediate so the cursor state is correct on the first frame.
			var inputMgr = InputManager.Instance;
			var map = inputMgr.MiscInputActions.Map;
			inputMgr.RegisterActionMap(map);
			inputMgr.RegisterListener(this);
			SyncInputScheme(true);
		}

		//----------------------------------------------------------------
		protected void OnDisable()
		//----------------------------------------------------------------
		{
			InputManager inputMgr = InputManager.Instance;
			var map = inputMgr.MiscInputActions.Map;
			inputMgr.UnregisterActionMap(map);
			inputMgr.UnregisterListener(this);
		}

		//----------------------------------------------------------------
		protected void Update()
		//----------------------------------------------------------------
		{
			if (m_Content != null)
			{
				// Reapplied every frame, so changes to m_Zoom within its 0.5 to 1.5 range take
				// effect at once.
				m_Content.GetRT().localScale = new Vector3(m_Zoom, m_Zoom, 1);

				if (m_Cursor.IsActive && m_Cursor.IsAtEdge)
				{
					// Speed in normalized scroll units per second. At 60 fps each frame moves
					// 0.005, so crossing the full range takes about 3.3 seconds.
					const float SPEED = 0.3f;

					float delta = SPEED * Time.deltaTime;
					bool scrollLeft = m_Cursor.IsAtLeftEdge && m_Cursor.IsMovingLeft;
					bool scrollRight = m_Cursor.IsAtRightEdge && m_Cursor.IsMovingRight;
					bool scrollUp = m_Cursor.IsAtTopEdge && m_Cursor.IsMovingUp;
					bool scrollDown = m_Cursor.IsAtBottomEdge && m_Cursor.IsMovingDown;
					// If both opposite directions hold, the two terms cancel to 0.
					float deltaX = (scrollLeft ? -delta : 0) + (scrollRight ? delta : 0);
					float deltaY = (scrollDown ? -delta : 0) + (scrollUp ? delta : 0);

					Vector2 scrollPos = m_ScrollRect.normalizedPosition;
					scrollPos.x = Mathf.Clamp01(scrollPos.x + deltaX);
					scrollPos.y = Mathf.Clamp01(scrollPos.y + deltaY);
					m_ScrollRect.normalizedPosition = scrollPos;
				}

				if (m_Cursor.IsActive)
				{
					// Moving the cursor drops the selection. Once movement stops, the auto-select
					// below can pick a nearby marker again.
					if (m_Cursor.IsUserMoving && m_SelectedMarker != null)
					{
						SelectMarker(null);
					}

					if (!m_Cursor.IsLockedToMarker && !m_Cursor.IsUserMoving && m_SelectedMarker == null)
					{
						// Auto-select nearby marker when not moving.
						const float SearchRange = 100;

						// The range is compared with anchoredPosition distances, squared to 10000
						// inside the search.
						MapLocationMarker newMarker = GetNearestMarkerInRange(m_Cursor.MapPosition, SearchRange);
						if (newMarker != m_SelectedMarker)
						{
							SelectMarker(newMarker);
						}
					}

					// Lock cursor position.
					if (m_SelectedMarker != null && m_Cursor.IsLockedToMarker && !m_Cursor.IsUserMoving)
					{
						// Snaps the cursor onto the locked marker every frame until the user moves
						// it.
						m_Cursor.WorldPosition = m_SelectedMarker.WorldPosition;
					}
				}
			}
		}

		#endregion // Overridables

		public void OnEventRaised(GameEvent raisedEvent)
		{
			InputManager inputMgr = InputManager.Instance;
			// The InputManager itself is the raised event here, so this re-syncs the cursor to the
			// active scheme without the immediate flag.
			if (raisedEvent == inputMgr)
			{
				SyncInputScheme(false);
			}
		}

		#region Journal Reminder

		private void ShowJournalReminder()
		{
			// The reminder appears only when every journal entry is still unread.
			if (JournalManager.Instance.State.AreAllEntriesUnread)
			{
				m_JournalReminderVM.Ref()?.Show();
			}
		}

		private void OpenJournal(JournalState.JournalInfo info)
		{
			JournalManager.Instance.State.SetCurrent(info);
			UIScreenManager.Instance.Ref()?.ShowScreen(m_JournalScreenID, true);
		}

		#endregion // Journal Reminder

		#region Travel

		//----------------------------------------------------------------
		private void StartTravel(MapLocation destination)
		//----------------------------------------------------------------
		{
			if (destination != null)
			{
				int nextVisitIdx = destination.NextVisitIndex;
				// A negative index means there is no further visit, and the request is ignored.
				if (nextVisitIdx < 0)
				{
					return;
				}

				int minimumBet = destination.GetMinimumBet(nextVisitIdx);
				// For example, with 50 money and a minimum bet of 100, travel does not start.
				if (m_PlayerMoney.value < minimumBet)
				{
					return;
				}
			
				StartCoroutine(Travel_Coroutine(destination));
			}
		}

		//----------------------------------------------------------------
		private IEnumerator Travel_Coroutine(MapLocation destination)
		//----------------------------------------------------------------
		{
			m_LeaveSfx.Ref()?.Play();
			// Lets the leave sound start before the next visit begins.
			yield return new WaitForSeconds(0.3f);
			destination.DoNextVisit();
		}

		#endregion // Travel

		#region Listening

		//----------------------------------------------------------------
		private void Background_Clicked()
		//----------------------------------------------------------------
		{
			SelectMarker(null);
		}

		//----------------------------------------------------------------
		private void Background_IsDraggingChanged(bool isDragging)
		//----------------------------------------------------------------
		{
			if (isDragging)
			{
				SelectMarker(null);
			}
		}

		//----------------------------------------------------------------
		private void Marker_Clicked(MapLocationMarker marker)
		//----------------------------------------------------------------
		{
			SelectMarker(marker);
		}

		//----------------------------------------------------------------
		private void StatusPanel_JournalClicked(JournalState.JournalInfo info)
		//----------------------------------------------------------------
		{
			OpenJournal(info);
		}

		//----------------------------------------------------------------
		private void StatusPanel_TravelClicked(MapLocation location)
		//----------------------------------------------------------------
		{
			StartTravel(location);
		}

		#endregion // Listening

		#region Locations

		//----------------------------------------------------------------
		private MapLocation GetPlayerLocation()
		//----------------------------------------------------------------
		{
			var lastLocation = m_LastLocation.value;
			// First() throws InvalidOperationException if the dictionary is empty.
			return lastLocation != null ? lastLocation : m_Markers.First().Key;
		}

		//----------------------------------------------------------------
		private void BuildMarkersList()
		//----------------------------------------------------------------
		{
			var markers = m_LocationGroup.Ref()?.GetComponentsInChildren<MapLocationMarker>();
			if (markers != null)
			{
				foreach (var marker in markers)
				{
					if (marker != null && marker.Location != null)
					{
						// The foreach variable is fresh in each iteration, so each listener passes
						// its own marker.
						marker.Clicked.AddListener(() => Marker_Clicked(marker));
						m_Markers[marker.Location] = marker;
					}
				}
			}
		}

		//----------------------------------------------------------------
		private void InitMarkers()
		//----------------------------------------------------------------
		{
			MapLocation playerLoc = GetPlayerLocation();
			foreach (var pair in m_Markers)
			{
				// Every marker sets its initial state relative to the player's location; the
				// matching animations play later in PlayMarkerAnimations.
				pair.Value.SetInitialState(playerLoc);
			}
		}

		//----------------------------------------------------------------
		private void PlayMarkerAnimations()
		//----------------------------------------------------------------
		{
			foreach (var pair in m_Markers)
			{
				pair.Value.PlayNewStateAnimations();
			}
		}

		//----------------------------------------------------------------
		private void SyncInputScheme(bool immediate)
		//----------------------------------------------------------------
		{
			var scheme = InputManager.Instance.ActiveScheme;
			// Schemes not listed leave the cursor unchanged.
			switch(scheme)
			{
				case InputManager.Scheme.Gamepad:
					{
						m_Cursor.SetActive(true, immediate);
						break;
					}

				case InputManager.Scheme.MouseAndKeyboard:
				case InputManager.Scheme.Mobile:
					{
						m_Cursor.SetActive(false, immediate);
						break;
					}
			}
		}

		//----------------------------------------------------------------
		private MapLocationMarker GetMarker(MapLocation location)
		//----------------------------------------------------------------
		{
			if (location != null)
			{
				// TryGetValue leaves marker null when the location has no entry.
				m_Markers.TryGetValue(location, out var marker);
				return marker;
			}
			return null;
		}

		//----------------------------------------------------------------
		private MapLocationMarker GetNearestMarkerInRange(Vector2 pos, float range)
		//----------------------------------------------------------------
		{
			float sqrRange = range * range;
			MapLocationMarker nearestMarker = null;

			foreach (var pair in m_Markers)
			{
				if (pair.Value == null || !pair.Value.IsVisible)
				{
					continue;
				}

				// Compares squared distances and shrinks sqrRange to the best so far, so the
				// nearest visible marker strictly inside the range wins. With range 100, markers
				// at distances 60 and 80 give 3600, then 6400, which is not below 3600, so the
				// first one is returned.
				float dist = Vector2.SqrMagnitude(pair.Value.GetRT().anchoredPosition - pos);
				if (dist < sqrRange)
				{
					sqrRange = dist;
					nearestMarker = pair.Value;
				}
			}

			return nearestMarker;
		}

		//----------------------------------------------------------------
		private void ScrollTo(MapLocationMarker marker, float duration)
		//----------------------------------------------------------------
		{
			if (m_ScrollRect == null)
			{
				return;
			}

			if (marker == null)
			{
				return;
			}

			// Normalized scroll position that brings the marker to the m_ScrollFocus rect.
			Vector2 desiredPos = m_ScrollRect.GetScrollPositionToFocus(marker.transform as RectTransform, m_ScrollFocus);

			if (duration > 0)
			{
				// DOTween animates normalizedPosition over the given duration.
				m_ScrollRect.DONormalizedPos(desiredPos, duration);
			}
			else
			{
				m_ScrollRect.normalizedPosition = desiredPos;
			}
		}

		//----------------------------------------------------------------
		private void SelectMarker(MapLocationMarker marker)
		//----------------------------------------------------------------
		{
			// Plays the sound only when changing to a different non-null marker; reselecting the
			// same marker is silent.
			if (m_SelectedMarker != marker && marker != null)
			{
				m_LocationSelectSfx.Ref()?.Play();
			}

			m_SelectedMarker = marker;
			if (m_SelectedMarker != null)
			{
				marker.IsToggled = true;
				ScrollTo(m_SelectedMarker, 1.0f);

				// Skips SetLocation when the panel already shows this location.
				if (m_StatusPanel.Location != m_SelectedMarker.Location)
				{
					m_StatusPanel.Ref()?.SetLocation(m_SelectedMarker.Location);
				}
				m_Cursor.LockToMarker(marker);
			}
			else
			{
				if (m_LocationGroup != null)
				{
					// Clearing the group's value untoggles whichever marker was selected.
					m_LocationGroup.Value = null;
				}
				m_Cursor.UnlockFromMarker();
				m_StatusPanel.Ref()?.SetLocation(null);
			}
		}

		#endregion // Locations
	}
}
