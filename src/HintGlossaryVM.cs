/*
 * Lists the glossary entries of the current hint state as cloned text items. Every Sync destroys
 * the old items, creates one item per entry and hides the panel if no item results.
 */
using System.Collections.Generic;
using Fentafen.Localisation;
using UI;
using UnityEngine;

public class HintGlossaryVM : MonoBehaviour
{
    [Header("Components")]
    [SerializeField] private UIShowable m_Showable;
    [SerializeField] private LocalisedText m_ItemTemplate;

    private HintUIState m_State;
    private readonly List<LocalisedText> m_Items = new List<LocalisedText>();

    protected void OnEnable()
    {
        Sync();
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

    private void CreateItem(string glossary)
    {
        // Each clone sits beside the template under the same parent and is activated after its
        // text is set.
        var newItem = Instantiate(m_ItemTemplate, m_ItemTemplate.transform.parent, false);
        newItem.SetText(glossary);
        newItem.gameObject.SetActive(true);
        m_Items.Add(newItem);
    }

    private void DestroyItems()
    {
        foreach (var item in m_Items)
        {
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
            foreach (var glossary in m_State.Glossaries)
            {
                CreateItem(glossary);
            }
        }

        // This Hide uses the non-immediate default, so an empty glossary hides through whatever
        // transition the showable uses.
        if (m_Items.Count == 0)
        {
            Hide();
        }
    }
}
