/*
 * Countdown display whose Value reads and writes a slider, with visibility shown by fading a
 * canvas group. Start forces a hidden state, and Show and Hide act only on an actual change.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DuelCountdownTimer : ShowableUI
{
  [SerializeField, Min(0)]
  private float m_FadeDuration = 0.2f;

  [SerializeField]
  private CanvasGroup m_CanvasGroup = null;

  [SerializeField]
  private Slider m_Slider = null;

  private bool m_IsVisible = false;

  public override bool IsVisible => m_IsVisible;

  //------------------

  protected void Start() {
    m_IsVisible = true;
    Hide(true);
  }

  public float Value {
    get => m_Slider.Ref()?.value ?? 0;
    set {
      if (m_Slider != null) {
        m_Slider.value = value;
      }
    }
  }

  //--------------------

  public override void Show(bool immediate = false) {
    if (!m_IsVisible) {
      m_IsVisible = true;

      float t = immediate ? 0 : m_FadeDuration;

      Fade(m_CanvasGroup, 0, 1, t);
    }
  }

  public override void Hide(bool immediate = false) {
    if (m_IsVisible) {
      m_IsVisible = false;

      float t = immediate ? 0 : m_FadeDuration;

      Fade(m_CanvasGroup, 1, 0, t);
    }
  }

  //--------------------

  private static void Fade(CanvasGroup cg, float from, float to, float duration) {
    if (cg != null) {
      // Kills any tween running on the group, so overlapping fades do not fight.
      cg.DOKill();
      if (duration > 0) {
        // Jumps to the start alpha first, so a Hide that interrupts a half-finished Show starts
        // from 1.
        cg.alpha = from;
        cg.DOFade(to, duration);
      }
      else {
        // Zero duration applies the final alpha at once.
        cg.alpha = to;
      }
    }
  }

}
