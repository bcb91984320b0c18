/*
 * Runs the save slot screen. It fills each SaveSlotButton from save metadata and keeps the chosen
 * slot in SaveSystem.SlotID. Load, delete and reset requests go through that ID, and delete and
 * reset pass through confirmation dialogs first. Whenever SaveSlots.Changed fires, the buttons,
 * the selection and the west-button prompt are all resynced. While the screen is focused it
 * listens for the west input and for input manager events. Once a load starts, m_IsExiting blocks
 * further slot actions until the screen is shown again.
 */
using UnityEngine;
using Fentafen.Audio;
using Fentafen.Localisation;
using TMPro;
using UI;
using Save;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using System;
using System.Linq;


public class SaveSlotVM : MonoBehaviour,
						  IGameEventListener
{
	[Header("Components")]
	[SerializeField]
	private UIScreen m_Screen = null;

	[SerializeField]
	private SaveSlotButton[] m_SlotButtons = null;

	[SerializeField]
	private ConfirmDialogVM m_ConfirmDeleteDialog = null;

	[SerializeField]
	private ConfirmDialogVM m_ConfirmResetDialog = null;

	[SerializeField]
	private UIInputPrompts m_InputPrompts = null;

	[Header("Sfx")]
	[SerializeField]
	private SoundEffect m_DeleteSfx = null;

	[SerializeField]
	private SoundEffect m_SlotChangedSfx = null;

	/// <summary>
	/// Set when a slot is clicked to load, and cleared only when the screen is shown again.
	/// </summary>
	private bool m_IsExiting = false;


	protected void Awake()
	{
		if (m_Screen != null)
		{
			m_Screen.IsShownChanged += Screen_ShownChanged;
			m_Screen.IsFocusedChanged += Screen_FocusChanged;
		}

		for (int i = 0; i < m_SlotButtons.Length; i++)
		{
			var button = m_SlotButtons[i];

			if (button != null)
			{
				// The loop-local button variable gives each lambda its own captured button, so
				// every handler knows which slot raised it.
				button.OnToggled.AddListener(() => SlotButton_Toggled(button));
				button.OnClick.AddListener(() => SlotButton_Click(button));
				button.OnDeleteClick.AddListener(() => SlotDeleteButton_Click(button));
				button.OnResetClick.AddListener(() => SlotResetButton_Click(button));
			}
		}
	}

	protected void Start()
	{
		m_ConfirmDeleteDialog.Ref()?.Confirmed.AddListener(ConfirmDeleteDialog_Confirmed);
		m_ConfirmResetDialog.Ref()?.Confirmed.AddListener(ConfirmResetDialog_Confirmed);

		// The west prompt's text and visibility are changed later by SyncPrompts to match the
		// current slot.
		m_InputPrompts.Register(InputUIManager.Buttons.West, "SAVESLOTS_DELETE", 0);
		m_InputPrompts.Register(InputUIManager.Buttons.Submit, "BUTTON_SELECT", 1);
		m_InputPrompts.Register(InputUIManager.Buttons.Cancel, "BUTTON_BACK", 2);

		SaveSlots.Changed += SaveSystem_Changed;
	}

	protected void OnDestroy()
	{
		SaveSlots.Changed -= SaveSystem_Changed;
	}

	/// <summary>
	/// Only events raised by the input manager itself are handled, and they lead to a selection
	/// resync.
	/// </summary>
	public void OnEventRaised(GameEvent raisedEvent)
	{
		if (raisedEvent == InputManager.Instance)
		{
			InputManager_ActiveSchemeChanged();
		}
	}


	/// <summary>
	/// Both properties check the slot stored in SaveSystem.SlotID rather than a button. CanDelete
	/// asks whether that slot has any saves, and CanReset asks whether it has any files.
	/// </summary>
	private static bool CanDelete
	{
		get
		{
			int selectedID = SaveSystem.SlotID;

			return Save.SaveManager.Instance.HasAnySaves(selectedID);
		}
	}

	private static bool CanReset
	{
		get
		{
			int selectedID = SaveSystem.SlotID;

			return Save.SaveManager.Instance.HasAnyFiles(selectedID);
		}
	}


	private void SyncButtons()
	{
		for (int i = 0; i < m_SlotButtons.Length; i++)
		{
			var button = m_SlotButtons[i];

			if (button != null)
			{
				// The button index i is used as the slot ID. If metadata is found, the slot gets
				// the occupied layout, with its location looked up by save ID. Otherwise it shows
				// empty, offers reset when files remain, and gets whatever isCompleted value
				// GetMetadata wrote.
				string saveID = Save.SaveManager.Instance.GetAutoSaveID(i);
				string locationID = null;
				int visitID = 0;
				int coins = 0;
				DateTime timestamp = DateTime.MinValue;
				bool isCompleted = false;

				if (Save.SaveManager.Instance.GetMetadata(i, saveID, out locationID, out visitID, out coins, out timestamp, out isCompleted))
				{
					var location = MapManager.Instance.Data.GetLocationBySaveID(locationID);
					button.SetSlotData(i, saveID, location, visitID, coins, timestamp, isCompleted);
				}
				else
				{
					bool canReset = Save.SaveManager.Instance.HasAnyFiles(i);

					button.SetEmpty(i, canReset, isCompleted);
				}
			}
		}
	}

	private void SyncSelection()
	{
		int selectedID = SaveSystem.SlotID;
		// ElementAtOrDefault returns null for an out-of-range ID, including a negative one. In
		// that case, or for a null entry, the first button is used. For example, slot 5 with three
		// buttons selects button 0.
		var selected = m_SlotButtons.ElementAtOrDefault(selectedID).Ref() ?? m_SlotButtons.FirstOrDefault();

		Debug.Log($"[SaveSlotVM] SyncSelection: slotID={selectedID}, button={selected.Ref()?.name}", selected);

		selected.Ref()?.Select();
	}

	private void SyncPrompts()
	{
		bool canReset = CanReset;
		bool canDelete = CanDelete;

		// The west prompt reads delete when the slot has saves and reset otherwise. It is hidden
		// when neither applies.
		m_InputPrompts.SetText(InputUIManager.Buttons.West, canDelete ? "SAVESLOTS_DELETE" : "BUTTON_RESET");
		m_InputPrompts.SetVisible(InputUIManager.Buttons.West, canDelete || canReset);
	}


	private void Screen_ShownChanged(UIBasePanel dialog, bool isShown)
	{
		if (isShown)
		{
			// Showing the screen clears the exiting flag and refreshes the button contents.
			// Selection waits until the screen gets focus.
			m_IsExiting = false;

			SyncButtons();
		}
	}

	/// <summary>
	/// The west handler and the listener registration are added on focus and removed when focus is
	/// lost, so they act only while the screen is focused.
	/// </summary>
	private void Screen_FocusChanged(UIBasePanel dialog, bool isFocused)
	{
		if (isFocused)
		{
			SyncSelection();

			InputManager.Instance.MiscInputActions.UI.West.performed += WestButton_Performed;
			InputManager.Instance.RegisterListener(this);
		}
		else
		{
			SelectionHelper.SetSelected(null);

			InputManager.Instance.MiscInputActions.UI.West.performed -= WestButton_Performed;
			InputManager.Instance.UnregisterListener(this);
		}
	}

	private void InputManager_ActiveSchemeChanged()
	{
		SyncSelection();
	}


	private void WestButton_Performed(InputAction.CallbackContext context)
	{
		// Delete takes precedence over reset, in the same way as the prompt text in SyncPrompts.
		if (context.performed && !m_IsExiting)
		{
			if (CanDelete)
			{
				m_ConfirmDeleteDialog.Ref()?.Show();
			}
			else if (CanReset)
			{
				m_ConfirmResetDialog.Ref()?.Show();
			}
		}
	}

	private void SlotButton_Toggled(SaveSlotButton button)
	{
		// The sound plays even while exiting. Only the slot change and the prompt update are
		// skipped.
		m_SlotChangedSfx.Ref()?.Play();

		if (!m_IsExiting)
		{
			SaveSystem.SetSlotID(button.SlotID);
			SyncPrompts();
		}
	}

	private void SlotButton_Click(SaveSlotButton button)
	{
		if (!m_IsExiting)
		{
			// The flag is set before loading, so any further click, toggle or west press is
			// ignored.
			m_IsExiting = true;

			SaveSystem.SetSlotID(button.SlotID);
			SaveManager.Instance.Load();
		}
	}

	private void SlotDeleteButton_Click(SaveSlotButton button)
	{
		if (!m_IsExiting)
		{
			// SlotID is set first because the confirm handlers read SaveSystem.SlotID to choose
			// the slot.
			SaveSystem.SetSlotID(button.SlotID);
			m_ConfirmDeleteDialog.Ref()?.Show();
		}
	}

	private void SlotResetButton_Click(SaveSlotButton button)
	{
		if (!m_IsExiting)
		{
			SaveSystem.SetSlotID(button.SlotID);
			m_ConfirmResetDialog.Ref()?.Show();
		}
	}

	private void ConfirmDeleteDialog_Confirmed(ConfirmDialogVM dialog)
	{
		int selectedID = SaveSystem.SlotID;
		var button = m_SlotButtons[selectedID];

		m_DeleteSfx.Ref()?.Play();

		// Plays the delete sound, then deletes the snapshot, scene and campaign saves through
		// SaveSystem.
		SaveSystem.DeleteFiles(
			SaveManager.SnapshotSaveID,
			SaveManager.SceneSaveID,
			SaveManager.CampaignSaveID);
	}

	private void ConfirmResetDialog_Confirmed(ConfirmDialogVM dialog)
	{
		int selectedID = SaveSystem.SlotID;
		var button = m_SlotButtons[selectedID];

		// Files are checked again at confirmation time, so nothing plays or resets if the slot has
		// no files by then.
		if (SaveManager.Instance.HasAnyFiles(selectedID))
		{
			m_DeleteSfx.Ref()?.Play();

			SaveManager.Instance.ResetSlot(selectedID);
		}
	}

	/// <summary>
	/// Button contents are rebuilt before reselecting, then the prompts are recomputed for the
	/// current slot.
	/// </summary>
	private void SaveSystem_Changed()
	{
		SyncButtons();
		SyncSelection();
		SyncPrompts();
	}
}
