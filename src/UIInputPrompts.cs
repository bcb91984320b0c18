/*
 * Keeps a list of button prompts sorted by priority and mirrors it onto clones of a template
 * UIInputPrompt. Register, Unregister, SetText and SetVisible edit the list, then Sync walks it
 * index by index, creating a clone only when the list outgrows the clones and hiding extra clones
 * instead of destroying them. InputManager events also trigger Sync from Start until destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIInputPrompts : MonoBehaviour, IGameEventListener
{
    [SerializeField] private UIInputPrompt m_Template;
    [SerializeField] private List<Prompt> m_Prompts = new();

    private readonly List<UIInputPrompt> m_Items = new();

    [Serializable] private struct Prompt
    {
        public InputUIManager.Buttons m_Button;
        public string m_Text;
        public int m_Priority;
        public bool m_IsVisible;
    }

    protected void Start()
    {
        InputManager.Instance.RegisterListener(this);
    }
    protected void OnEnable()
    {
        Sync();
    }
    protected void OnDestroy()
    {
        InputManager.Instance.UnregisterListener(this);
    }

    public void Register(InputUIManager.Buttons button, string text, int priority = 0)
    {
        var prompt = new Prompt
        {
            m_Button = button,
            m_Text = text,
            m_Priority = priority,
            m_IsVisible = true,
        };

        m_Prompts.Add(prompt);
        ReorderPrompts();
        Sync();
    }

    public void Unregister(InputUIManager.Buttons button, string text)
    {
        // Removes every entry with both this button and this text; with no match the list is still
        // resorted and synced.
        m_Prompts.RemoveAll(p => p.m_Button == button && p.m_Text == text);
        ReorderPrompts();
        Sync();
    }

    public void SetText(InputUIManager.Buttons button, string text)
    {
        // Matches only the first entry for the button, so a second prompt with the same button is
        // never edited here.
        int index = m_Prompts.FindIndex(p => p.m_Button == button);
        if (index >= 0)
        {
            // Prompt is a struct, so the edited copy must be written back into the list.
            var entry = m_Prompts[index];
            if (entry.m_Text != text)
            {
                entry.m_Text = text;
                m_Prompts[index] = entry;

                Sync();
            }
        }
    }

    public void SetVisible(InputUIManager.Buttons button, bool isVisible)
    {
        int index = m_Prompts.FindIndex(p => p.m_Button == button);
        if (index >= 0)
        {
            var entry = m_Prompts[index];
            if (entry.m_IsVisible != isVisible)
            {
                entry.m_IsVisible = isVisible;
                m_Prompts[index] = entry;

                Sync();
            }
        }
    }

    // IGameEventListener Methods
    public void OnEventRaised(GameEvent raisedEvent)
    {
        Sync();
    }

    private void Sync()
    {
        // Covers the longer of the two lists; e.g. 2 prompts and 4 clones visits indices 0 to 3
        // and hides clones 2 and 3.
        int count = Mathf.Max(m_Prompts.Count, m_Items.Count);

        for (int i = 0; i < count; i++)
        {
            if (i < m_Prompts.Count)
            {
                if (i >= m_Items.Count)
                    CreateItem();

                UIInputPrompt item = m_Items[i];
                if (item != null)
                {
                    Prompt prompt = m_Prompts[i];
                    item.Set(prompt.m_Button, prompt.m_Text);
                    item.gameObject.SetActive(prompt.m_IsVisible);
                }
            }
            else
            {
                m_Items[i].Ref()?.gameObject.SetActive(false);
            }
        }
    }

    private void CreateItem()
    {
        var item = Instantiate(m_Template, m_Template.transform.parent, false);
        item.name = $"Item #{m_Items.Count}";
        m_Items.Add(item);
    }

    private void ReorderPrompts()
    {
        // List.Sort is not stable, so prompts with equal priority may swap order on any sort.
        m_Prompts.Sort((a, b) => a.m_Priority.CompareTo(b.m_Priority));
    }
}
