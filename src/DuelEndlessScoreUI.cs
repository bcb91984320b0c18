/*
 * Shows a score and a best score through localised texts. Setting either property stores the
 * number and re-sets its text by ID. The callbacks registered in Awake then replace the localised
 * string with that number. Visibility turns a container on or off, whatever the immediate flag
 * says.
 */
using Fentafen.Localisation;
using System;
using UnityEngine;

public class DuelEndlessScoreUI : ShowableUI
{
  [SerializeField]
  private LocalisedText m_ScoreLocalisedText = null;
  [SerializeField]
  private LocalisedText m_BestScoreLocalisedText = null;

  [Space]
  [SerializeField]
  private GameObject container = null;

  private bool m_IsVisible = false;
  private int m_Score = 0;
  private int m_BestScore = 0;

  //----------------------

  private void Awake() {
    m_ScoreLocalisedText.ProcessTextCallback += AppendScoreToText;
    m_BestScoreLocalisedText.ProcessTextCallback += AppendBestScoreToText;
  }

  protected void Start() {
    // If Show already ran before Start, the view stays shown; otherwise the flag is set so that
    // Hide actually deactivates the container.
    if (m_IsVisible) {
      return;
    }

    m_IsVisible = true;
    Hide(true);
  }

  // Properties =============================================
  public override bool IsVisible => m_IsVisible;

  public int Score {
    get => m_Score;
    set {
      m_Score = value;
      m_ScoreLocalisedText.SetText(m_ScoreLocalisedText.ID);
    }
  }

  public int BestScore {
    get => m_BestScore;
    set {
      m_BestScore = value;
      m_BestScoreLocalisedText.SetText(m_BestScoreLocalisedText.ID);
    }
  }

  // Show ====================================================
  public override void Show(bool immediate = false) {
    if (!m_IsVisible) {
      m_IsVisible = true;
      container.SetActive(true);
    }
  }

  // Hide ====================================================
  public override void Hide(bool immediate = false) {
    if (m_IsVisible) {
      m_IsVisible = false;
      container.SetActive(false);
    }
  }

  private string AppendScoreToText(string text) {
    // Ignores the incoming text, so a score of 42 displays as just "42".
    return String.Format("{0}", Score);
  }

  private string AppendBestScoreToText(string text) {
    return String.Format("{0}", BestScore);
  }
}
