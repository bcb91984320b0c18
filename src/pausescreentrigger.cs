/*
 * Hooks PauseManager's IsPausedChanged event in Start when an instance exists, and unhooks it in
 * OnDestroy; the handler receives the pause flag and the top pause ID but takes no action.
 */
using UI;
using UnityEngine;
using UnityEngine.EventSystems;

public class PauseScreenTrigger : MonoBehaviour
{
    [SerializeField]
    private UIScreen m_Screen;

    private GameObject m_PreviousSelection;

    protected void Start()
    {
        var manager = PauseManager.Instance;
        if (manager != null)
        {
            manager.IsPausedChanged += PauseManager_IsPausedChanged;
        }
    }

    protected void OnDestroy()
    {
        var manager = PauseManager.Instance;
        if (manager != null)
        {
            manager.IsPausedChanged -= PauseManager_IsPausedChanged;
        }
    }

    private void PauseManager_IsPausedChanged(bool isPaused, string pauseID)
    {
        
    }
}
