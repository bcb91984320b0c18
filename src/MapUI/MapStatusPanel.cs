using System;
using System.Collections;
using System.Linq;

using UnityEngine;
using UnityEngine.InputSystem;

using TMPro;

using Journal;
using UI;
using Fentafen.Audio;
using Fentafen.Localisation;

namespace MapUI
{
	/// <summary>
	/// Shows the current location on the map.
	/// </summary>
	public class MapStatusPanel : MonoBehaviour
	{
		#region MapStatusPanel_JournalClickedEvent class
		[Serializable]
		public class JournalClickedEvent : UnityEngine.Events.UnityEvent<JournalState.JournalInfo>
		{
			// Nothing to do.
		}
		#endregion

		#region MapStatusPanel_TravelClickedEvent class
		[Serializable]
		public class TravelClickedEvent : UnityEngine.Events.UnityEvent<MapLocation>
		{
			// Nothing to do.
		}
		#endregion

		/// <summary>
		/// Rich text prefix: the money sprite from the UI atlas at 65% size, placed before the bet
		/// amount.
		/// </summary>
		private const string MONEY_ICON = "<size=65%><sprite=\"UIAtlas\" name=\"UIMoney\"></size>";

		[Header("Settings")]
		[SerializeField]
		private IntVar m_PlayerMoney;

		[Header("Components")]
		[SerializeField]
		private UIShowable m_Panel;

		[SerializeField] private LocalisedText m_LocationTitle;
		[SerializeField] private LocalisedText m_CityTitle;

		[SerializeField] private GameObject m_NewDecorator;

		[SerializeField] private GameObject m_TravelPanel;
		[SerializeField] private GameObject m_CompletedPanel;
		[SerializeField] private GameObject m_BettingPanel;
		[SerializeField] private GameObject m_UnavailablePanel;

		[SerializeField] private UIInteractable m_AffordIndicator;
		[SerializeField] private TMP_Text m_StartingBet;
		[SerializeField] private GameObject m_InfiniteIcon;

		[SerializeField] private MapPortrait[] m_Portraits = new MapPortrait[2];

		[Header("Buttons")]
		[SerializeField] private UIButton m_JournalButton;
		[SerializeField] private UIButton m_TravelButton;

		[Header("Indicators")]
		[SerializeField] private GameObject m_JournalNewIndicator;
		[SerializeField] private GameObject m_CompletedIndicator;

		[Header("Events")]
		[SerializeField] private JournalClickedEvent m_JournalClicked = new JournalClickedEvent();
		[SerializeField] private TravelClickedEvent m_TravelClicked = new TravelClickedEvent();

		/// <summary>
		/// The currently active location on the map.
		/// </summary>
		public MapLocation Location
		{
			get => m_Location;
		}

		/// <summary>
		/// Invoked when the journal button is clicked.
		/// </summary>
		public JournalClickedEvent JournalClicked => m_JournalClicked;

		/// <summary>
		/// Invoked when the travel button is clicked.
		/// </summary>
		public TravelClickedEvent TravelClicked => m_TravelClicked;

		private MapLocation m_Location;
		private MapLocation m_NextLocation;
		private JournalState.JournalInfo m_JournalInfo;
		private bool m_DoTransition;

		#region Unity Methods
		protected void Start()
		{
			MapManager map = MapManager.Instance;
			// Unsubscribed in OnDestroy; the delegate is built from the same method, so the
			// removal matches.
			map.StateChanged += new Action(Map_Changed);

			m_JournalButton?.Clicked.AddListener(JournalButton_Clicked);
			m_TravelButton?.Clicked.AddListener(TravelButton_Clicked);
		}

		protected void OnEnable()
		{
			InputManager input = InputManager.Instance;
			MiscInputActions.MapActions actions = input.MiscInputActions.Map;
			input.RegisterActionMap(actions);
			actions.Journal.performed += Input_Journal;
			actions.Travel.performed += Input_Travel;

			// What is the current location?
			m_NextLocation = m_Location;

			// If there is one, then something is showing. We need to hide it before resuming.
			if (m_Location != null)
			{
				// Clearing m_Location while keeping it in m_NextLocation makes the coroutine hide
				// and then re-show the same location when resumed.
				m_Location = null;
				m_DoTransition = true;
			}

			// Otherwise nothing is showing.
			else
			{
				m_DoTransition = false;
			}


			// The coroutine stops when the object is disabled, so it is restarted on every enable
			// rather than once in Start.
			StartCoroutine(Transition_Coroutine());
		}

		protected void OnDisable()
		{
			InputManager input = InputManager.Instance;
			MiscInputActions.MapActions actions = input.MiscInputActions.Map;
			actions.Journal.performed -= Input_Journal;
			actions.Travel.performed -= Input_Travel;
			input.UnregisterActionMap(actions);
		}

		protected void OnDestroy()
		{
			m_JournalButton?.Clicked.RemoveListener(JournalButton_Clicked);
			m_TravelButton?.Clicked.RemoveListener(TravelButton_Clicked);
			MapManager.Instance.StateChanged -= new Action(Map_Changed);
		}
		#endregion

		/// <summary>
		/// Sets the location on the status panel.
		/// </summary>
		/// <param name="location">The new location to show.</param>
		public void SetLocation(MapLocation location)
		{
			m_NextLocation = location;
			m_DoTransition = true;
		}

		#region Event Handlers
		private void Map_Changed()
		{
			// Re-shows the current location so the panel picks up the changed map state through a
			// full hide, sync and show cycle.
			m_NextLocation = m_Location;
			m_DoTransition = true;
		}

		private void JournalButton_Clicked()
		{
			m_JournalClicked.Invoke(m_JournalInfo);
		}

		private void TravelButton_Clicked()
		{
			m_TravelClicked.Invoke(m_Location);
		}
		#endregion

		#region Input Handler
		private void Input_Journal(InputAction.CallbackContext context)
		{
			m_JournalButton?.Clickable?.Click();
		}

		private void Input_Travel(InputAction.CallbackContext context)
		{
			// Unlike the journal input, this assumes the travel button is assigned.
			m_TravelButton.Click();
		}
		#endregion

		#region Private Methods
		// Trying to cycle through locations by waiting for the main panel to slide off-screen.
		// Then it syncs the story panel and slides it back on.
		private IEnumerator Transition_Coroutine()
		{
			// Store references to manager objects.
			MapManager map = MapManager.Instance;

			// Store references to state objects.
			MapState mapState = map.State;

			// Runs for the life of the enable: each pass waits for a request, hides the shown
			// panel, syncs, then shows. Requests made mid-animation set m_DoTransition again and
			// are picked up on the next pass, so only the latest m_NextLocation is shown.
			while (true)
			{
				while (!m_DoTransition)
				{
					yield return null;
				}

				m_DoTransition = false;

				// Update the panel state.
				m_Location = m_NextLocation;

				// Hide the existing panel first (if there is one open).
				if (m_Panel.IsShown)
				{
					// Remove any portrait highlights.
					foreach (MapPortrait portrait in m_Portraits)
					{
						portrait?.SetHighlighted(false);
					}

					// Hide the panel.
					m_Panel.Hide();
					// The hide must finish before SyncPanel runs, otherwise the new data would
					// appear on the panel while it slides out.
					yield return new WaitForSeconds(m_Panel.HideDuration);

					// Wait a tiny bit to make way for the next panel.
					yield return new WaitForSeconds(0.3f);
				}

				// Sync the panel data with the new state.
				if (m_Location != null)
				{
					SyncPanel(m_Location);
				}

				// Show the newly synced panel.
				if (m_Location != null)
				{
					// Highlight the next visit portrait.
					if (!mapState.IsCompleted(m_Location))
					{
						int visitID = m_Location.NextVisitIndex;
						// ElementAtOrDefault yields null when the visit index is past the portrait
						// array, so an out-of-range index highlights nothing instead of throwing.
						m_Portraits.ElementAtOrDefault(visitID)?.SetHighlighted(true);
					}

					m_Panel?.Show();
					yield return new WaitForSeconds(m_Panel.ShowDuration);
				}
			}
		}

		private void SyncPanel(MapLocation location)
		{
			MapState mapState = MapManager.Instance.State;
			JournalState journal = JournalManager.Instance.State;

			// Default stats.
			int visitID = location.NextVisitIndex;
			int minimumBet = location.GetMinimumBet(visitID);

			// Should be considered new.
			bool isNew = mapState.IsNew(location);
			bool isCompleted = mapState.IsCompleted(location);
			bool canTravel = !isCompleted && !mapState.IsUnavailable(location);
			bool canBet = minimumBet > 0;
			// With a minimum bet of zero or less the player can always afford it, since money is
			// compared with >=.
			bool canAfford = m_PlayerMoney.value >= minimumBet;

			// Don't make the player revisit the same location multiple times in a row.
			if (mapState.LastLocation == location
				&& mapState.LastVisit == visitID
				&& !location.CanRevisitImmediately(visitID))
			{
				canTravel = false;
			}

			// Title information.
			m_LocationTitle?.SetText(location.MainName);
			m_CityTitle?.SetText(location.LocationName);

			// General indicators.
			m_NewDecorator?.SetActive(isNew);

			// Visit information.
			m_CompletedPanel?.SetActive(isCompleted);
			// Travel shows only when both travel is allowed and the stake is affordable; the
			// travel button below still follows canTravel alone.
			m_TravelPanel?.SetActive(canTravel & canAfford);
			m_BettingPanel?.gameObject.SetActive(canTravel & canBet);
			// Completed locations show the completed panel instead, so the unavailable panel is
			// kept off for them.
			m_UnavailablePanel?.gameObject.SetActive(!canTravel && !isCompleted);

			// Affordability.
			m_AffordIndicator?.SetInteractable(canAfford);

			// Completed indicator.
			m_CompletedIndicator?.SetActive(isCompleted);

			// Journal button.
			JournalState.JournalInfo info = journal.GetLastInfoByLocation(location);
			JournalState.JournalInfo newInfo = journal.GetFirstNewInfoByLocation(location);
			m_JournalButton?.gameObject.SetActive(info != null);
			m_JournalNewIndicator?.SetActive(newInfo != null);
			// A first new entry takes precedence over the last entry, so the journal button opens
			// unread content first; null when the location has no entries.
			m_JournalInfo = newInfo ?? info;

			// Portraits.
			for (int charID = 0; charID < m_Portraits.Length; charID++)
			{
				MapPortrait portrait = m_Portraits[charID];

				if (portrait != null)
				{
					Sprite sprite = location.GetCharacter(charID)?.GetPortrait("neutral", false);
					// Any state not listed falls through to Hidden.
					switch (m_Location.GetPortraitState(charID))
                    {
						case MapLocation.PortraitStates.Hidden:
						default:
							portrait.gameObject.SetActive(false);
							break;

						case MapLocation.PortraitStates.Locked:
							portrait.SetLocked();
							portrait.gameObject.SetActive(true);
							break;

						case MapLocation.PortraitStates.Mystery:
							portrait.SetMystery();
							portrait.gameObject.SetActive(true);
							break;

						case MapLocation.PortraitStates.Visible:
							portrait.SetPortrait(sprite);
							portrait.gameObject.SetActive(true);
							break;
					}
				}
			}

			// Finally refresh the travel button.
			m_TravelButton.SetInteractable(canTravel);

			// Refresh the betting amount.
			if (minimumBet > 0)
			{
				m_StartingBet?.SetText($"{MONEY_ICON}{minimumBet}", true);
				m_InfiniteIcon?.SetActive(false);
			}

			else
			{
				// With no minimum bet the icon stands alone and the infinite icon takes the place
				// of the number.
				m_StartingBet?.SetText(MONEY_ICON, true);
				m_InfiniteIcon?.SetActive(true);
			}
		}
		#endregion
	}
}
