/*
 * Shows or hides the money UI from a hide flag and a dialogue-showing flag. It listens only to the
 * hide flag and reads the dialogue flag when that fires. It initialises without animation on
 * enable, or after a pending snapshot load completes.
 */
using Save;
using UI;
using UnityEngine;

public class MoneyUIVisibility : MonoBehaviour, IGameEventListener
{
    [SerializeField] private BoolVar m_Hide;
    [SerializeField] private BoolVar m_DialogueShowing;
    [Space]
    [SerializeField] private UIShowable m_Showable;
    [SerializeField] private UIAnimations m_UIAnimations;

    private const string DIALOGUE_SHOWING_ANIM = "DialogueShowing";

    private void OnEnable()
    {
        // Subscribed before the loading check, so a load already in progress still ends in
        // Initialise.
        SaveManager.Instance.OnSnapshotLoadComplete += Initialise;
        m_Hide.RegisterListener(this);

        if (SaveManager.Instance.IsLoadingSnapshot)
        {
            return;
        }
        Initialise();
    }

    private void OnDisable()
    {
        SaveManager.Instance.OnSnapshotLoadComplete -= Initialise;
        m_Hide.UnregisterListener(this, false);
    }

    public void OnEventRaised(GameEvent raisedEvent)
    {
        UpdateVisibility(m_Hide, m_DialogueShowing);
    }

    private void Initialise()
    {
        UpdateVisibility(m_Hide, m_DialogueShowing, true);
    }

    private void UpdateVisibility(bool hide, bool dialogueShowing, bool immediately = false)
    {
        // The animator state follows the dialogue flag even when visibility does not change.
        m_UIAnimations.SetState(DIALOGUE_SHOWING_ANIM, dialogueShowing, immediately);

        bool show = dialogueShowing == false;            // Hide if dialogue is showing
        m_Showable.SetShown(hide == false, immediately || show); // Show animate immediately, Hide animate only when dialogue ends
    }
}
