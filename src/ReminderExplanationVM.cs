/*
 * Opens the reminder explanation screen when a pause under the "reminder_explanation" ID begins,
 * and closes it on any other pause change. Clicking continue lifts that pause. The ID string has
 * to match the one used by the trigger and by the unpause call.
 */
using UnityEngine;
using UI;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class ReminderExplanationVM : MonoBehaviour
{
	[SerializeField]
	private UIScreen m_Screen = null;

	[SerializeField]
	private UIClickable m_ContinueButton = null;


	protected void Start()
	{
		var pauseManager = PauseManager.Instance;

		if (pauseManager != null)
		{
			pauseManager.IsPausedChanged += PauseManager_IsPausedChanged;
		}

		m_Screen.IsShownChanged += Screen_IsShownChanged;

		m_ContinueButton.Ref()?.Clicked.AddListener(ContinueButton_Clicked);
	}

	protected void OnDestroy()
	{
		var pauseManager = PauseManager.Instance;

		if (pauseManager != null)
		{
			pauseManager.IsPausedChanged -= PauseManager_IsPausedChanged;
		}
	}


	/// <summary>
	/// Only a pause under this exact ID opens the screen. Every other change closes it, including
	/// an unpause and a pause requested under a different ID.
	/// </summary>
	private void PauseManager_IsPausedChanged(bool isPaused, string pauseID)
	{
		if (isPaused && pauseID == "reminder_explanation")
		{
			UIScreenManager.Instance.ShowScreen(m_Screen, false);
		}
		else
		{
			UIScreenManager.Instance.CloseScreen(m_Screen);
		}
	}

	private void Screen_IsShownChanged(UIBasePanel screen, bool isShown)
	{
	}

	private void ContinueButton_Clicked()
	{
		PauseManager.Instance.Unpause("reminder_explanation");
	}
}
