/*
 * Shows one save slot as a toggle with either an empty layout or an occupied layout. Its clicks
 * are forwarded to public UnityEvents that an owner subscribes to. The owner fills it through
 * SetEmpty or SetSlotData, which record the slot and save IDs and switch the containers. Sync
 * recomputes whether the row of delete and reset buttons is visible. It runs when the object is
 * enabled, when the toggle changes, and when the input manager raises an event to this listener.
 * Serialized references are reached through Ref() with ?., so a null result skips the call.
 */
using UnityEngine;
using Fentafen.Localisation;
using TMPro;
using UI;
using Save;
using UnityEngine.Events;
using System;
using System.Linq;
using UnityEngine.UI;


public class SaveSlotButton : MonoBehaviour,
							  IGameEventListener
{
	[SerializeField]
	private UIToggle m_SlotButton = null;

	[SerializeField]
	private UIButton m_DeleteButton = null;

	[SerializeField]
	private UIButton m_ResetButton = null;

	[SerializeField]
	private GameObject m_EmptyContainer = null;

	[SerializeField]
	private GameObject m_OccupiedContainer = null;

	[SerializeField]
	private GameObject m_DeleteContainer = null;

	[SerializeField]
	private GameObject m_ResetContainer = null;

	[SerializeField]
	private GameObject m_ButtonsContainer = null;

	[SerializeField]
	private LocalisedText m_Title = null;

	[SerializeField]
	private TMP_Text m_CoinsLabel = null;

	[SerializeField]
	private TMP_Text m_DateLabel = null;

	[SerializeField]
	private TMP_Text m_TimeLabel = null;

	[SerializeField]
	private Image m_Portrait = null;

	[SerializeField]
	private GameObject m_CompletedIndicator = null;

	[SerializeField]
	private UnityEvent m_OnToggled = new UnityEvent();

	[SerializeField]
	private UnityEvent m_OnClick = new UnityEvent();

	[SerializeField]
	private UnityEvent m_OnDeleteClick = new UnityEvent();

	[SerializeField]
	private UnityEvent m_OnResetClick = new UnityEvent();

	/// <summary>
	/// These stay at -1 and null until SetEmpty or SetSlotData assign them. SetEmpty sets SaveID
	/// back to null.
	/// </summary>
	private int m_SlotID = -1;
	private string m_SaveID = null;

	public int SlotID => m_SlotID;
	public string SaveID => m_SaveID;

	public UISelectable Selectable => m_SlotButton.Ref()?.Selectable;

	public UIToggleable Toggle => m_SlotButton.Ref()?.Toggleable;

	public UnityEvent OnToggled => m_OnToggled;
	public UnityEvent OnClick => m_OnClick;
	public UnityEvent OnDeleteClick => m_OnDeleteClick;
	public UnityEvent OnResetClick => m_OnResetClick;


	protected void Start()
	{
		m_SlotButton.Ref()?.ToggledChanged.AddListener(SlotButton_IsSelectedChanged);
		m_SlotButton.Ref()?.Clicked.AddListener(SlotButton_Clicked);

		m_DeleteButton.Ref()?.Clicked.AddListener(DeleteButton_Click);
		m_ResetButton.Ref()?.Clicked.AddListener(ResetButton_Click);
	}

	/// <summary>
	/// Registering here and unregistering in OnDisable means input events only arrive while the
	/// slot is enabled. Sync runs straight away so the button row matches the current scheme.
	/// </summary>
	protected void OnEnable()
	{
		InputManager.Instance.Ref()?.RegisterListener(this);

		Sync();
	}

	protected void OnDisable()
	{
		InputManager.Instance.Ref()?.UnregisterListener(this);
	}

	protected void OnDestroy()
	{
		m_SlotButton.Ref()?.ToggledChanged.RemoveListener(SlotButton_IsSelectedChanged);
		m_SlotButton.Ref()?.Clicked.RemoveListener(SlotButton_Clicked);

		m_DeleteButton.Ref()?.Clicked.RemoveListener(DeleteButton_Click);
		m_ResetButton.Ref()?.Clicked.RemoveListener(ResetButton_Click);
	}


	/// <summary>
	/// Gives the button navigation focus, then toggles it on. It goes through its toggle group when
	/// it has one, and otherwise sets IsToggled directly.
	/// </summary>
	public void Select()
	{
		m_SlotButton.Ref()?.Selectable.Ref()?.Select();
		var toggleable = m_SlotButton.Ref()?.Toggleable;
		UIToggleGroup group = toggleable.Ref()?.Group;

		if (group != null)
		{
			group.SetValue(toggleable);
		}
		else if (toggleable != null)
		{
			toggleable.IsToggled = true;
		}
	}

	public void SetEmpty(int slotID, bool canReset, bool isCompleted)
	{
		m_SlotID = slotID;
		m_SaveID = null;
		m_EmptyContainer.Ref()?.SetActive(true);
		m_OccupiedContainer.Ref()?.SetActive(false);
		m_DeleteContainer.Ref()?.SetActive(false);
		// Reset is offered only on an empty slot, and only when the caller passes canReset. Delete
		// is never shown there.
		m_ResetContainer.Ref()?.SetActive(canReset);
		m_CompletedIndicator.Ref()?.SetActive(isCompleted);
	}

	public void SetSlotData(int slotID, string saveID, MapLocation location, int visitID,
							int coins, DateTime timestamp, bool isCompleted)
	{
		m_SlotID = slotID;
		m_SaveID = saveID;
		m_EmptyContainer.Ref()?.SetActive(false);
		m_OccupiedContainer.Ref()?.SetActive(true);
		m_DeleteContainer.Ref()?.SetActive(true);
		m_ResetContainer.Ref()?.SetActive(false);

		m_Title.Ref()?.SetText(location.Ref()?.MainName);
		// This TextMeshPro rich-text tag draws the money sprite from the atlas at 65% size before
		// the amount. For example, 120 coins gives the tag followed by " 120".
		const string IconTag = "<size=65%><sprite=\"UIAtlas\" name=\"UIMoney\"></size>";
		SetText(m_CoinsLabel, $"{IconTag} {coins}");
		// The short date and time strings use the formatting of the current culture.
		SetText(m_DateLabel, timestamp.ToShortDateString());
		SetText(m_TimeLabel, timestamp.ToShortTimeString());

		// The portrait is the "neutral" one of the character that the location returns for
		// visitID. A null location or character leaves overrideSprite null.
		if (m_Portrait != null)
		{
			var talker = location.Ref()?.GetCharacter(visitID);
			var portrait = talker.Ref()?.GetPortrait("neutral", false);

			m_Portrait.overrideSprite = portrait;
		}

		m_CompletedIndicator.Ref()?.SetActive(isCompleted);
	}

	/// <summary>
	/// Any raised event causes a resync, and the event itself is not inspected.
	/// </summary>
	public void OnEventRaised(GameEvent raisedEvent)
	{
		Sync();
	}


	/// <summary>
	/// OnToggled fires only when the toggle turns on. Sync still runs on both transitions, because
	/// the button row depends on selection.
	/// </summary>
	private void SlotButton_IsSelectedChanged(UIToggleable toggleable, bool isToggled)
	{
		if (isToggled)
		{
			m_OnToggled.Invoke();
		}

		Sync();
	}

	private void SlotButton_Clicked()
	{
		m_OnClick.Invoke();
	}

	private void DeleteButton_Click()
	{
		m_OnDeleteClick.Invoke();
	}

	private void ResetButton_Click()
	{
		m_OnResetClick.Invoke();
	}


	/// <summary>
	/// The buttons always show on Mobile, and with MouseAndKeyboard only on the selected slot. They
	/// stay hidden for any other scheme and when no input manager exists (None). For example, a
	/// keyboard scheme with an unselected slot gives false.
	/// </summary>
	private void Sync()
	{
		bool isSelected = m_SlotButton.Ref()?.Toggleable.Ref()?.IsToggled ?? false;
		var scheme = InputManager.Instance.Ref()?.ActiveScheme ?? InputManager.Scheme.None;
		bool isMobile = scheme == InputManager.Scheme.Mobile;
		bool isKeyboard = scheme == InputManager.Scheme.MouseAndKeyboard;
		bool showButtons = isMobile || (isKeyboard && isSelected);

		m_ButtonsContainer.Ref()?.SetActive(showButtons);
	}

	/// <summary>
	/// Skips an unassigned label instead of throwing.
	/// </summary>
	private static void SetText(TMP_Text label, string text)
	{
		if (label != null)
		{
			label.text = text;
		}
	}
}
