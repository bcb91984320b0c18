/*
 * Drives an on-screen prompt that grows in when shown, shrinks out and hides its container when
 * hidden, and blends between idle, unfocused and focused looks. The public setters start DOTween
 * sequences that tween the container scale and two blend amounts. Every frame UpdateAnim mixes the
 * three AnimData presets by those amounts. It then samples each resulting range with a sine pulse
 * to set the outer sprite's scale and each sprite's alpha. While enabled the prompt listens to
 * InputManager, and each event it receives resizes m_ScaleAdjust for touch or non-touch input.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class ZonePrompt : MonoBehaviour, IGameEventListener
{

  [Header("Settings")]
  [SerializeField] private float m_NormalScale = 0.65f;
  [SerializeField] private float m_TouchScale = 1.0f;


  [Header("Components")]
  [SerializeField] private Transform m_Container;
  [SerializeField] private SpriteRenderer m_Outer;
  [SerializeField] private SpriteRenderer m_Fill;
  [SerializeField] private SpriteRenderer m_Border;
  [SerializeField] private SpriteRenderer m_Centre;
  [SerializeField] private SpriteRenderer m_Icon;
  [SerializeField] private Transform m_ScaleAdjust;


  [Header("Animation")]
  [SerializeField, Range(0.0f, 3.0f)] private float m_PulseRate;
  /// <summary>
  /// Each Vector2 is a (from, to) range that the pulse samples between x and y, so equal x and y
  /// give a steady value.
  /// </summary>
  [Serializable]
  private struct AnimData
  {
    public Vector2 m_OuterScale;
    public Vector2 m_BorderAlpha;
    public Vector2 m_FillAlpha;
    public Vector2 m_CentreAlpha;
    public Vector2 m_IconAlpha;
  }
  [SerializeField] private AnimData m_IdleSettings;
  [SerializeField] private AnimData m_UnfocusedSettings;
  [SerializeField] private AnimData m_FocusedSettings;
  private enum States { Idle, Unfocused, Focused }
  private States m_State;
  private bool m_IsActivated = false;
  /// <summary>
  /// Blend weights from 0 to 1, changed only by the state tween; when both are 0 the idle preset is
  /// shown unchanged.
  /// </summary>
  private float m_UnfocusedAmount = 0.0f;
  private float m_FocusedAmount = 0.0f;


  [Header("Icons")]
  [SerializeField] private Sprite m_LookIcon;
  [SerializeField] private Sprite m_TalkIcon;
  [SerializeField] private Sprite m_EnterIcon;
  [SerializeField] private Sprite m_ExitIcon;
  [SerializeField] private Sprite m_PlayIcon;
  [SerializeField] private Sprite m_SitIcon;
  [SerializeField] private Sprite m_InteractIcon;
  [SerializeField] private Sprite m_DogPawIcon;
  [SerializeField] private Sprite m_LightbulbIcon;



  private Sequence m_ActivateTween = null;
  private Sequence m_StateTween = null;

  /// <summary>
  /// Shared by all prompts; Deactivate clears it when it points at the prompt being hidden.
  /// </summary>
  private static ZonePrompt ms_Focused;


  //! PROPERTIES

  public bool IsDark { get => false; set { } }


  //! MONOBEHAVIOUR METHODS

  protected void Awake()
  {
    // Snaps to zero scale and hides first, so Activate's tween grows the container from 0 to 1
    // over 0.2 s.
    Deactivate(true);
    Activate();
  }
  protected void OnEnable()
  {
    InputManager l_Inputs = InputManager.Instance;
    if (l_Inputs != null)
      l_Inputs.RegisterListener(this);

    SyncScale();
  }
  protected void OnDisable()
  {
    InputManager l_Inputs = InputManager.Instance;
    if (l_Inputs != null)
      l_Inputs.UnregisterListener(this, false);
  }
  protected void Update()
  {
    UpdateAnim();
  }


  //! PUBLIC METHODS

  public void SetVisible(bool isVisible) => SetState(null, isVisible);
  public void SetIdle() => SetState(States.Idle, true);
  public void SetFocused() => SetState(States.Focused, true);
  public void SetUnfocused() => SetState(States.Unfocused, true);

  public void SetIcon(ZonePromptIcons icon)
  {
    switch (icon)
    {
      // Any icon value without its own case falls back to the look icon.
      default: m_Icon.sprite = m_LookIcon; break;
      case ZonePromptIcons.Talk: m_Icon.sprite = m_TalkIcon; break;
      case ZonePromptIcons.Enter: m_Icon.sprite = m_EnterIcon; break;
      case ZonePromptIcons.Exit: m_Icon.sprite = m_ExitIcon; break;
      case ZonePromptIcons.Play: m_Icon.sprite = m_PlayIcon; break;
      case ZonePromptIcons.Sit: m_Icon.sprite = m_SitIcon; break;
      case ZonePromptIcons.Interact: m_Icon.sprite = m_InteractIcon; break;
      case ZonePromptIcons.DogPaw: m_Icon.sprite = m_DogPawIcon; break;
      case ZonePromptIcons.Lightbulb: m_Icon.sprite = m_LightbulbIcon; break;
    }
  }

  public void OnEventRaised(GameEvent raisedEvent)
  {
    SyncScale();
  }


  //! INTERNAL METHODS

  private void Activate()
  {
    m_IsActivated = true;

    // Killing a pending hide sequence stops its delayed SetActive(false) callback from hiding the
    // container after this re-show.
    m_ActivateTween?.Kill();
    m_Container.gameObject.SetActive(true);

    float duration = 0.2f;
    m_ActivateTween = DOTween.Sequence()
      .Insert(0, m_Container.DOScale(1.0f, duration));
  }
  private void Deactivate(bool immediate = false)
  {
    m_IsActivated = false;

    if (ms_Focused == this)
    {
      ms_Focused = null;
    }

    m_ActivateTween?.Kill();
    m_ActivateTween = null;

    // The immediate path skips the tween entirely, leaving m_ActivateTween null.
    if (immediate)
    {
      m_Container.transform.localScale = Vector3.zero;
      m_Container.gameObject.SetActive(false);
      return;
    }


    // The scale reaches 0 at 0.3 s, the same moment the callback disables the container.
    float delay = 0.1f;
    float duration = 0.2f;
    m_ActivateTween = DOTween.Sequence()
      .Insert(delay, m_Container.DOScale(0.0f, duration))
      .InsertCallback(delay + duration, () => m_Container.gameObject.SetActive(false));
  }

  private void SetState(States? state, bool isActivated)
  {
    // Visibility is toggled only on a real change, so repeated calls don't restart the grow or
    // shrink tween.
    if (isActivated != m_IsActivated)
    {
      if (isActivated) Activate();
      else Deactivate();
    }

    // Asking for the current state does nothing; a new state kills the running tween and starts
    // from the current amounts, so a switch mid-transition carries on smoothly instead of jumping.
    if (state.HasValue && m_State != state.Value)
    {
      m_State = state.Value;

      float duration = 0.2f;

      m_StateTween?.Kill();
      // The requested state's amount goes to 1 and the other to 0; going to Idle sends both to 0.
      m_StateTween = DOTween.Sequence()
        .Insert(0, DOTween.To(() => m_UnfocusedAmount, v => m_UnfocusedAmount = v, state == States.Unfocused ? 1.0f : 0.0f, duration))
        .Insert(0, DOTween.To(() => m_FocusedAmount, v => m_FocusedAmount = v, state == States.Focused ? 1.0f : 0.0f, duration));
    }
  }
  private void UpdateAnim()
  {
    // Maps the sine from -1..1 onto 0..1, completing m_PulseRate cycles per second; with a rate of
    // 0.5, Time.time 0.5 gives sin(π/2) = 1 and a pulse of 1.
    float pulse = Mathf.InverseLerp(-1.0f, 1.0f, Mathf.Sin(m_PulseRate * Time.time * (Mathf.PI * 2.0f)));

    // Blends in order idle, unfocused, focused, so a full focused amount overrides the rest; with
    // both amounts at 0.5 the result is a quarter idle, a quarter unfocused and half focused.
    AnimData data = m_IdleSettings;
    data = Lerp(data, m_UnfocusedSettings, m_UnfocusedAmount);
    data = Lerp(data, m_FocusedSettings, m_FocusedAmount);

    LerpScale(m_Outer.transform, data.m_OuterScale, pulse);
    LerpAlpha(m_Border, data.m_BorderAlpha, pulse);
    LerpAlpha(m_Fill, data.m_FillAlpha, pulse);
    LerpAlpha(m_Centre, data.m_CentreAlpha, pulse);
    LerpAlpha(m_Icon, data.m_IconAlpha, pulse);
  }

  private static float Lerp(Vector2 range, float t) => Mathf.Lerp(range.x, range.y, t);

  private static Color LerpAlpha(Color colour, Vector2 range, float t) => Util.NewAlpha(colour, Lerp(range, t));

  /// <summary>
  /// Null renderers are skipped, so any sprite part may be left unassigned.
  /// </summary>
  private static void LerpAlpha(SpriteRenderer renderer, Vector2 range, float t)
  {
    if (renderer != null)
    {
      renderer.color = LerpAlpha(renderer.color, range, t);
    }
  }

  private static void LerpScale(Transform transform, Vector2 range, float t)
  {
    if (transform != null)
    {
      transform.localScale = Lerp(range, t) * Vector3.one;
    }
  }

  private static AnimData Lerp(AnimData a, AnimData b, float t)
  {
    // Weights at or past either end return that preset as is, without building a new struct.
    if (t <= 0.0f)
    {
      return a;
    }

    if (t >= 1.0f)
    {
      return b;
    }

    return new AnimData
    {
      m_OuterScale = Vector2.Lerp(a.m_OuterScale, b.m_OuterScale, t),
      m_BorderAlpha = Vector2.Lerp(a.m_BorderAlpha, b.m_BorderAlpha, t),
      m_FillAlpha = Vector2.Lerp(a.m_FillAlpha, b.m_FillAlpha, t),
      m_CentreAlpha = Vector2.Lerp(a.m_CentreAlpha, b.m_CentreAlpha, t),
      m_IconAlpha = Vector2.Lerp(a.m_IconAlpha, b.m_IconAlpha, t),
    };
  }
  private void SyncScale()
  {
    var inputs = InputManager.Instance;
    // Without an InputManager or m_ScaleAdjust the current scale is kept.
    if (inputs != null && m_ScaleAdjust != null)
    {
      // Scale adjustments are applied to touch screens.
      float scale =
        inputs.ActiveScheme == InputManager.Scheme.Mobile
        ? m_TouchScale
        : m_NormalScale;

      // Z stays 1, so only the 2D footprint changes.
      m_ScaleAdjust.localScale = new Vector3(scale, scale, 1.0f);
    }
  }
}
