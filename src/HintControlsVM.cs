/*
 * Builds one row per control hint for the active input scheme by cloning a template row. Rows are
 * rebuilt on enable, when SetState is called and whenever the input manager raises its event. Each
 * rebuild destroys the old rows first. An empty result hides the panel, while showing it is left
 * to callers.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;

public class HintControlsVM : MonoBehaviour, IGameEventListener
{
    [Header("Components")]
    [SerializeField] private HintInputRowVM m_InputItemTemplate;
    [SerializeField] private UIShowable m_Showable;

    private HintUIState m_State;
    private readonly List<HintInputRowVM> m_Items = new List<HintInputRowVM>();

    protected void OnEnable()
    {
        InputManager.Instance.RegisterListener(this);
        Sync();
    }

    protected void OnDisable()
    {
        InputManager.Instance.UnregisterListener(this, false);
    }

    public void SetState(HintUIState state)
    {
        m_State = state;
        Sync();
    }

    public void SetVisible(bool isVisible, bool immediately = false)
    {
        if (isVisible)
            Show(immediately);
        else
            Hide(immediately);
    }

    public void Show(bool immediately = false)
    {
        m_Showable.Ref()?.Show(immediately);
    }

    public void Hide(bool immediately = false)
    {
        m_Showable.Ref()?.Hide(immediately);
    }

    public void OnEventRaised(GameEvent raisedEvent)
    {
        // This is a reference check, so only the input manager's own event triggers a rebuild; a
        // scheme switch therefore swaps rows for that scheme.
        if(raisedEvent == InputManager.Instance)
        {
            Sync();
        }
    }

    private void CreateItem(HintUIState.InputRow row)
    {
        // Clones go under the template's own parent, and false keeps the template's local
        // transform values rather than its world position.
        var newItem = Instantiate(m_InputItemTemplate, m_InputItemTemplate.transform.parent, false);
        newItem.Show(row);
        newItem.gameObject.SetActive(true);
        m_Items.Add(newItem);
    }

    private void DestroyItems()
    {
        foreach(var item in m_Items)
        {
            // Rows already destroyed elsewhere compare equal to null in Unity and are skipped.
            if (item != null)
                Destroy(item.gameObject);
        }
        m_Items.Clear();
    }

    private void Sync()
    {
        DestroyItems();

        if (m_State != null)
        {
            var schemeType = InputManager.Instance.ActiveScheme;
            var rows = m_State.GetControls(schemeType);

            foreach(var source in rows)
            {
                CreateItem(source);
            }
        }

        if(m_Items.Count == 0)
        {
            Hide();
        }
    }
}
