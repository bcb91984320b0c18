/*
 * Shows or hides an attack indicator by fading a scrolling mask in or out, using zero duration for
 * an immediate change. Show and Hide do nothing when the indicator is already in the requested
 * state.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class DuelAttackIndicator : ShowableUI
{
  [SerializeField, Min(0)]
  private float m_FadeInDuration = 0.2f;

  [SerializeField, Min(0)]
  private float m_FadeOutDuration = 0.2f;

  [InspectorButton("Show", typeof(DuelAttackIndicator), false)]
  [InspectorButton("Hide", typeof(DuelAttackIndicator), false)]
  [SerializeField]
  private ScrollingMask m_ScrollingMask = null;

  private bool m_IsVisible = false;

  public override bool IsVisible => m_IsVisible;

  //----------------------

  protected void Start() {
    // Set to true first because Hide returns early unless visible, so the indicator starts hidden.
    m_IsVisible = true;
    Hide(true);
  }

  public override void Show(bool immediate = false) {
    if (!m_IsVisible) {
      m_IsVisible = true;

      m_ScrollingMask.Ref()?.FadeIn(immediate ? 0 : m_FadeInDuration);
    }
  }

  public override void Hide(bool immediate = false) {
    if (m_IsVisible) {
      m_IsVisible = false;

      m_ScrollingMask.Ref()?.FadeOut(immediate ? 0 : m_FadeOutDuration);
    }
  }
}
