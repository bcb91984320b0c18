/*
 * Requests a "reminder_explanation" pause from the pause manager when this object starts.
 */
using UnityEngine;

public class ReminderExplanationTrigger : MonoBehaviour
{
	protected void Start()
	{
		PauseManager.Instance.Pause("reminder_explanation", 20);
	}
}
