/*
 * Displays one dialogue line with the speaker's portrait and name, revealing the text through a
 * soft alpha fade that moves along it. SetText passes the text to the localised component and
 * restarts the reveal coroutine. RevealAllText and Hide stop that coroutine. Each frame the
 * coroutine advances maxVisibleCharacters and rewrites TextMeshPro vertex alphas through SetFade.
 * Separately, Update maps the dolly's vertical position onto the controller's dialogueInset value.
 */
using Fentafen.Localisation;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro; 
using UI;
using UnityEngine;
using UnityEngine.UI;

public class DialogueView : MonoBehaviour
{
  [SerializeField, Header("Components")]
  private UIShowable m_Showable = null;

  [SerializeField]
  private RectTransform m_Dolly = null;

  [SerializeField]
  private GameObject m_ContinuePrompt = null;

  [SerializeField, Header("Dialogue")]
  private TMP_Text m_DialogueText = null;
  [SerializeField]
  private LocalisedText m_LocalisedDialogueText = null;

  [SerializeField, Header("Portrait")]
  private Image m_Portrait = null;

  [SerializeField, Header("Name")]
  private TMP_Text m_NameText = null;
  [SerializeField]
  private LocalisedText m_LocalisedNameText = null;
  [SerializeField]
  private Image m_NameImage = null;

  [SerializeField, Header("Settings")]
  private InsetSettings m_InsetSettings = new InsetSettings();

  /// <summary>
  /// Seconds per character: 0.02 reveals 50 characters each second.
  /// </summary>
  [SerializeField]
  private float m_RevealSpeed = 0.02f;
  /// <summary>
  /// The width, in characters, of the band that fades from opaque behind the leading edge to
  /// transparent at it.
  /// </summary>
  [SerializeField]
  private float m_RevealLength = 5.0f;

  [SerializeField]
  private bool m_WaitUntilFullyShown = false;

  [SerializeField]
  private float m_WaitAfterFullyShown = 0.0f;

  private Coroutine m_FadeCoroutine = null;
  private bool m_IsAllRevealed = false;

  //----------------------

  protected void Start() {
  }

  protected void Update() {
    if (m_InsetSettings.m_UpdateInset && m_Dolly != null
      && DialogueController.instance != null && DialogueController.instance.dialogueInset != null) {
      // Example: with a dolly range of (0,100), an inset range of (0,1) and y at 25, amount is
      // 0.25 and inset is 0.25. InverseLerp clamps, so positions outside the range map to its
      // ends.
      float amount = Mathf.InverseLerp(
        m_InsetSettings.m_DollyRange.x, m_InsetSettings.m_DollyRange.y,
        m_Dolly.anchoredPosition.y);
      float inset = Mathf.Lerp(
        m_InsetSettings.m_InsetRange.x, m_InsetSettings.m_InsetRange.y, amount);
      // Writes only when the value changes, so an unchanged inset is not reassigned every frame.
      if (!Mathf.Approximately(DialogueController.instance.dialogueInset.value, inset)) {
        DialogueController.instance.dialogueInset.value = inset;
      }
    }
  }

  public bool WaitUntilFullyShown => m_WaitUntilFullyShown;

  public bool IsShown => m_Showable.Ref()?.IsShown ?? false;

  public bool IsFullyShown => m_Showable.Ref()?.IsFullyShown ?? false;

  public bool IsFullyHidden => m_Showable.Ref()?.IsFullyHidden ?? false;

  public int TextLength => m_DialogueText.Ref()?.text?.Length ?? 0;

  public void Show(bool immediately, Action onComplete) {
    // Does nothing if the panel is already shown, and onComplete is then never invoked.
    if (m_Showable != null && !m_Showable.IsShown) {
      m_Showable.Show(immediately, onComplete);
    }
  }

  public void Hide(bool immediately, Action onComplete) {
    // Stops the reveal even when the view is already hidden.
    StopFade();

    if (m_Showable != null && m_Showable.IsShown) {
      m_Showable.Hide(immediately, onComplete);
    }
  }

  public void SetProcessTextCallback(Func<string, string> callback) {
    m_LocalisedDialogueText.ProcessTextCallback = callback;
  }

  public void SetText(string textID, string rawText) {
    m_LocalisedDialogueText.SetText(textID, rawText);
    StartFade();
  }

  public void SetTalker(Talker talker, string mood) {
    // Set portrait
    if (m_Portrait != null) {
      // The portrait becomes null when there is no talker.
      m_Portrait.sprite = talker.Ref()?.GetPortrait(mood);
    }

    // Set talker name
    if (talker.Ref()?.characterSignature != null && m_NameImage != null) {
      m_NameImage.sprite = talker.characterSignature;
      m_NameImage.color = talker.nameColour;
      m_NameImage.gameObject.SetActive(true);
      m_NameText.Ref()?.gameObject.SetActive(false);
    }
    else {
      m_LocalisedNameText.Ref()?.SetText(talker.Ref()?.characterName, null);
      if (m_NameText != null) {
        m_NameText.color = talker.Ref()?.nameColour ?? m_NameText.color;
        m_NameText.gameObject.SetActive(true);
      }
      m_NameImage.Ref()?.gameObject.SetActive(false);
    }
  }

  public bool IsAllRevealed() {
    return m_IsAllRevealed;
  }

  public void RevealAllText() {
    StopFade();
    m_IsAllRevealed = true;
    m_DialogueText.maxVisibleCharacters = int.MaxValue;
  }

  public void SetPromptVisible(bool isVisible) {
    // Disabling/enabling so that the backplate behind it is also disabled.
    if (m_ContinuePrompt != null && m_ContinuePrompt.activeSelf != isVisible) {
      m_ContinuePrompt.SetActive(isVisible);
    }
  }

  private void StartFade() {
    StopFade();
    m_IsAllRevealed = false;
    // Hides all characters before the coroutine starts, so the new text never flashes fully
    // visible.
    m_DialogueText.maxVisibleCharacters = 0;
    m_FadeCoroutine = StartCoroutine(Fade_Coroutine());
  }

  private void StopFade() {
    if (m_FadeCoroutine != null) {
      StopCoroutine(m_FadeCoroutine);
      m_FadeCoroutine = null;
    }
  }

  private void SetFade(float startFade, float endFade) {
    // Regenerates the mesh so that textInfo matches the current text and visible count before
    // colours are edited.
    m_DialogueText.ForceMeshUpdate();
    TMP_TextInfo textInfo = m_DialogueText.textInfo;
    if (textInfo == null) {
      return;
    }

    for (int i = 0; i < textInfo.characterCount; ++i) {
      // Characters without a visible quad, such as spaces, have no vertices to tint.
      if (textInfo.characterInfo[i].isVisible) {
        int meshIndex = textInfo.characterInfo[i].materialReferenceIndex;
        Color32[] vertexColours = textInfo.meshInfo[meshIndex].colors32;

        int vertexIndex = textInfo.characterInfo[i].vertexIndex;

        // Example: at time 10 with a length of 5, the band runs from 5 to 10. Character 7 gives
        // frac (7-10)/(5-10)=0.6, SmoothStep gives 0.648, and alpha is about 165. Characters
        // before 5 are opaque, and those past 10 are transparent.
        float frac = Mathf.InverseLerp(endFade, startFade, i);
        byte a = (byte)(Mathf.SmoothStep(0.0f, 1.0f, frac) * 255);

        // Each character is a four-vertex quad starting at vertexIndex.
        vertexColours[vertexIndex].a = a;
        vertexColours[vertexIndex + 1].a = a;
        vertexColours[vertexIndex + 2].a = a;
        vertexColours[vertexIndex + 3].a = a;
      }
    }

    // Uploads only colours, leaving the geometry as generated.
    m_DialogueText.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
  }

  private IEnumerator Fade_Coroutine() {
    // Don't reveal it until we start fading
    m_DialogueText.maxVisibleCharacters = 0;

    if (WaitUntilFullyShown) {
      // Wait until fully shown - but also, make sure we see it
      while (m_Showable != null && !IsFullyShown) {
        // Yields each frame until fully shown.
        yield return null;
      }

      // Wait an additional amount after fully shown
      yield return new WaitForSeconds(m_WaitAfterFullyShown);
    }
    
    float startTime = Time.time;

    while (true) {
      // Measures elapsed time in characters: after 1 second at a speed of 0.02, this is 50.
      float time = (Time.time - startTime) / m_RevealSpeed;
      float startFade = time - m_RevealLength;
      float endFade = time;

      m_DialogueText.maxVisibleCharacters = Mathf.CeilToInt(endFade);
      SetFade(startFade, endFade);

      // The reveal counts as complete once the trailing edge passes the text length.
      if (startFade > m_DialogueText.text.Length) {
        m_IsAllRevealed = true;
      }

      // Runs every frame until StopFade ends it, which StartFade, RevealAllText and Hide all do.
      yield return null;
    }
  }

  //----------------------

  [Serializable]
  private struct InsetSettings
  {
    public bool m_UpdateInset;
    public Vector2 m_DollyRange;
    public Vector2 m_InsetRange;
  }
}
