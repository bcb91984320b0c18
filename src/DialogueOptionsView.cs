/*
 * Presents dialogue choices as a pool of buttons. When more options are needed, it grows the pool
 * by cloning the first button, and it deactivates any spare buttons. Each button is wired once to
 * report its fixed index, response and text ID through OptionClicked, and to record itself as the
 * last selected button. SetOption reads an optional "speaker: text" form to choose an icon and a
 * response override, then trims comments and untokenises the text. SetNumOptions must come before
 * SetOption, because SetOption ignores indices that have no button yet.
 */
using Fentafen.Localisation;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UI;
using Yarn.Unity;
using UnityEngine;
using UnityEngine.UI;

public class DialogueOptionsView : MonoBehaviour {

  [SerializeField]
  private UIScreen m_Screen;

  [SerializeField]
  private List<DialogueOptionUI> m_Buttons = new List<DialogueOptionUI>();

  /// <summary>
  /// Starts as an empty handler so that invoking it with no subscribers never throws.
  /// </summary>
  public event Action<int, string, string> OptionClicked = (a, b, c) => {};

  private bool m_IsShown = false;

  private static readonly string[] ms_CommentSeparator = { "//" };

  //----------------------

  protected void Start() {
    // Only the buttons that exist at start are hooked here; clones made later in SetNumOptions
    // hook themselves.
    for (int i = 0; i < m_Buttons.Count; ++i) {
      HookButton(m_Buttons[i], i);
    }

    var pm = PauseManager.Instance;
    if (pm != null) {
      pm.IsPausedChanged += PauseManager_IsPausedChanged;
    }
  }

  protected void OnDestroy() {
    var pm = PauseManager.Instance;
    if (pm != null) {
      // Removes the handler added in Start so the pause manager stops calling into this component
      // after it is destroyed.
      pm.IsPausedChanged -= PauseManager_IsPausedChanged;
    }
  }

  public void Show() {
    m_IsShown = true;
    UIScreenManager.Instance.ShowScreen(m_Screen);

    // Needs at least one button in the list, otherwise indexing throws.
    GameObject firstButton = m_Buttons[0].gameObject;
    SelectionHelper.SetSelected(firstButton);
    m_SelectedButton = firstButton;
  }

  public void Hide() {
    m_IsShown = false;

    GameObject selected = SelectionHelper.GetSelected();
    // Clears the selection only when one of these buttons holds it, so focus held by other UI is
    // left alone.
    if (selected != null && m_Buttons.FindIndex(b => b.gameObject == selected) >= 0) {
      SelectionHelper.SetSelected(null);
    }

    UIScreenManager.Instance.CloseScreen(m_Screen);
  }

  public void SetNumOptions(int count) {
    while (m_Buttons.Count < count) {
      // Example: with 3 buttons and a count of 5, two clones get IDs 3 and 4 and all five are
      // activated; a later count of 2 deactivates buttons 2 to 4 but keeps them for reuse.
      DialogueOptionUI copy = Instantiate(m_Buttons[0], m_Buttons[0].transform.parent, false);
      // Hooked before Add, so the current Count is exactly the clone's index.
      HookButton(copy, m_Buttons.Count);
      m_Buttons.Add(copy);
    }

    for (int i = 0; i < m_Buttons.Count; ++i) {
      m_Buttons[i].gameObject.SetActive(i < count);
    }
  }

  /// <summary>
  /// The index is passed by value, so each click handler keeps its own button's index.
  /// </summary>
  private void HookButton(DialogueOptionUI button, int buttonID) {
    button.Selected += b => Button_Selected(b.gameObject);
    button.Clicked += (response, textID) => Button_Clicked(buttonID, response, textID);
  }

  public void SetOption(int index, string textID, string text) {
    // ElementAtOrDefault yields null for an out-of-range index, so such calls do nothing.
    DialogueOptionUI button = m_Buttons.ElementAtOrDefault(index);
    if (button == null) {
      return;
    }

    string responseOverride = "";
    Sprite icon = null;
    // Example: "Hero: Sure // note" gives the response "Hero" and the text "Sure". Split breaks at
    // every colon, and only the part after the first colon is kept.
    if (text.Contains(":")) {
      string[] parts = text.Split(':');
      responseOverride = parts[0].Trim();
      text = parts[1].Trim();

      // Look up icon based on character variation first, then default to character icon if found
      if (!DialogueController.instance.playerTalker.TryGetPortraitForVariation(responseOverride, out icon))
      {
        if (Talker.TryGetTalkerByName(responseOverride, out Talker talker))
        {
          // Falls back to the talker's neutral portrait; if neither lookup succeeds, the icon
          // stays null.
          icon = talker.GetPortrait("neutral");
        }
      }
    }
    else {
      // Without a colon, the option still shows its text, but with no icon and an empty response.
      Debug.LogError("No icon specified for dialogue option: '" + text + "'");
    }

    // Keeps only the text before the first "//", or the whole text when there is none.
    text = text.Split(ms_CommentSeparator, StringSplitOptions.None)[0];

    text = TextTokens.Untokenise(text);

    button.SetIcon(icon);
    button.SetText(textID, text);
    button.SetResponse(responseOverride);
  }

  //----------------------

  private void Button_Selected(GameObject button) {
    m_SelectedButton = button;
  }

  private void Button_Clicked(int buttonID, string response, string textID) {
    OptionClicked(buttonID, response, textID);
  }

  private void PauseManager_IsPausedChanged(bool isPaused, string pauseID) {
    if (!isPaused && m_IsShown) {
      // Restores focus to the last reported button on unpause, but only while the options are
      // shown.
      SelectionHelper.SetSelected(m_SelectedButton);
    }
  }

  /// <summary>
  /// Set by Show and by each button's Selected event; it stays null until one of them runs.
  /// </summary>
  private GameObject m_SelectedButton = null;
}
