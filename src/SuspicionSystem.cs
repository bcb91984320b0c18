/*
 * Keeps the suspicion level in a shared float variable and moves it toward a separate target
 * value. Mistakes, perfect rhythm and bets shift the target, and then DoSliding either snaps
 * suspicion to it or tweens it there over a curve-derived time, holding a set of sync events
 * blocked until the slide ends. A coroutine hosted on the controller component raises suspicion
 * over time while no slide runs. Reaching full suspicion stops the controller's coroutines and
 * raises the full event. Init must run before timing or full checks, since both use the
 * controller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Controls DL's suspicion level.
/// Will increase over time, unless interrupted,
///  and increases/decreases based on actions or mistakes.
/// </summary>
[CreateAssetMenu( fileName = "Suspicion System", menuName = "Suspicion System", order = 0 )]
public class SuspicionSystem : ScriptableObject
{
  private const string slidingSuspicionMessage = "Sliding Suspicion";
  private const float minSlidePct = 0.005f;

  [SerializeField] private FloatVar suspicion;
  [SerializeField] private FloatVar m_targetSuspicion;
  [SerializeField] private IntVar segmentCount;

  // The target suspicion when it's lowered and can visually slide up
  // It can't go above this amount or be decreased below this amount.
  private float targetSuspicion
  {
    get => m_targetSuspicion;
    // While suspicion is locked, the target is pinned to the current value; otherwise it is
    // clamped to 0..1, so adding 0.3 to a target of 0.9 stores 1.0.
    set => m_targetSuspicion.value = lockSuspicion
      ? suspicion
      : Mathf.Clamp01( value );
  }

  private SuspicionController controller;
  private bool m_isBlocking = false;
  private Tween slideController = null;
  private Coroutine timingController = null;

  [Space]
  [SerializeField] private GameEvent suspicionFull;
  [SerializeField] private SuspicionContextVar suspicionContext;

  [SerializeField] private GameEvent mistakeEvent;

  [Header( "Sliding" )]
  [SerializeField] private SyncEvent suspicionSliding;
  [SerializeField] private List<SyncEvent> slidingBlockedEvents = new List<SyncEvent>();
  [SerializeField] private AnimationCurve slideTimeCurve;

  [Header( "Balance" )]
  [SerializeField, Range( 0f, 1f )]
  private float maxBettingSuspicionFactor;

  [Header( "Comments" )]
  [SerializeField] private StringVar suspicionMessage;
  [SerializeField, StringListRef.StandardField]
  private StringListRef highBetComments;
  [SerializeField, Range( 0f, 1f )]
  private float bettingSuspiciousnessCommentThreshold;

  [Header( "Control Flags" )]
  [SerializeField] private BoolVar hideBar;
  [SerializeField] private BoolVar lockSuspicion;
  [SerializeField] private BoolVar useFreeplaySuspicion;

  private float m_suspicionEventMultiplier = 1f;
  private float m_suspicionDuration;
  /// <summary>
  /// This is a rate in units per second: a duration of 60 gives 1/60, so at multiplier 1 an empty
  /// bar fills in one minute.
  /// </summary>
  private float timingRate => 1f / m_suspicionDuration;
  public float m_timingRateMultiplier = 1f;

  public float Suspicion
  {
    get => suspicion;
    private set =>
      suspicion.value = lockSuspicion
        ? suspicion
        : value;
  }

  private float RemainingSuspicion => 1f - suspicion;

  private bool UseFreeplaySuspicion => useFreeplaySuspicion.value;

  public bool willSuspicionBeFull => targetSuspicion >= 1f;

  public void Init( SuspicionController suspicionController )
  {
    lockSuspicion.value = false;
    controller = suspicionController;
    SetSuspicion( 0f );
  }

  public void Cleanup( SuspicionController suspicionController )
  {
    StopBlocking();
    slideController = null;
    timingController = null;
  }

  public void SetSuspicion( float value, bool checkForFull = false )
  {
    suspicion.value = value;
    // Writes the variable directly, skipping the lock check in the Suspicion setter, and the
    // target then follows it, clamped to 0..1.
    targetSuspicion = suspicion.value;
    if( checkForFull && value >= 1f )
    {
      SuspicionFull();
    }
  }

  public void SetSuspicionSettings( TechniqueSuspicionSettings suspicionSettings )
  {
    bool noSettings = suspicionSettings == null;

    m_suspicionDuration = noSettings ? 0f : suspicionSettings.SuspicionTime;
    m_suspicionEventMultiplier = noSettings ? 1f : suspicionSettings.SuspicionEventMultiplier;
    suspicionContext.value = noSettings ? SuspicionContext.Unspecified : suspicionSettings.suspicionContext;
  }

  private void StartBlocking()
  {
    // The flag makes each WaitFor happen once per blocking period, pairing it with exactly one
    // Resolve in StopBlocking.
    if( m_isBlocking )
    {
      return;
    }

    m_isBlocking = true;

    suspicionSliding.WaitFor( slidingSuspicionMessage, false );

    foreach( var evt in slidingBlockedEvents )
    {
      evt.WaitFor( slidingSuspicionMessage, true );
    }
  }

  private void StopBlocking()
  {
    if( !m_isBlocking )
    {
      return;
    }

    m_isBlocking = false;

    suspicionSliding.Resolve( slidingSuspicionMessage );

    foreach( var evt in slidingBlockedEvents )
    {
      evt.Resolve( slidingSuspicionMessage );
    }
  }

  private void DoSliding( bool forceImmediate = false )
  {
    StartBlocking();

    // A new slide replaces any running one and starts from whatever value the old tween had
    // reached.
    if( slideController != null )
    {
      slideController.Kill();
      slideController = null;
    }

    // Special case
    if( forceImmediate || System.Math.Abs( suspicion - targetSuspicion ) < minSlidePct )
    {
      Suspicion = targetSuspicion;
      if( suspicion >= 1f )
      {
        SuspicionFull();
      }
      StopBlocking();
      return;
    }

    // The curve maps the distance to travel onto a duration; a slide from 0.2 to 0.5 uses the
    // curve's value at 0.3.
    float slideTime = slideTimeCurve.Evaluate( Mathf.Abs( targetSuspicion - suspicion ) );

    slideController = DOTween.To( () => suspicion, ( value ) => Suspicion = value, targetSuspicion, slideTime );
    slideController.onComplete += OnSlidingComplete;
  }

  private void SuspicionFull()
  {
    // Stopping all coroutines on the controller also ends the timing coroutine, so its handle is
    // cleared to let StartTiming run again.
    controller.StopAllCoroutines();
    timingController = null;
    suspicionFull.Raise();
  }

  private void OnSlidingComplete()
  {
    slideController = null;
    if( suspicion >= 1f )
    {
      SuspicionFull();
    }
    StopBlocking();
  }

  private IEnumerator TimingController()
  {
    if( m_suspicionDuration <= 0f )
    {
      StopTiming();
      yield break;
    }

    m_timingRateMultiplier = 1f;

    while( true )
    {
      // Timed growth pauses while a slide tween runs, and the target tracks suspicion so the next
      // event starts from the current value.
      if( slideController == null )
      {
        Suspicion += timingRate * m_timingRateMultiplier * Time.deltaTime;
        targetSuspicion = suspicion;
        if( suspicion > 1.0f )
        {
          SuspicionFull();
        }
      }

      yield return null;
    }
  }

  public void StartTiming()
  {
    // Does nothing if a timing coroutine is already running or if SetSuspicionSettings has not set
    // a positive duration.
    if( timingController != null || m_suspicionDuration <= 0f )
    {
      return;
    }
    timingController = controller.StartCoroutine( TimingController() );
  }

  public void StopTiming()
  {
    if( timingController == null )
    {
      return;
    }
    controller.StopCoroutine( timingController );
    timingController = null;
  }

  public void Mistake( float suspicionAmount )
  {
    mistakeEvent.Raise();
    targetSuspicion += m_suspicionEventMultiplier * suspicionAmount;
    DoSliding();
  }

  public void PerfectRhythm( float suspicionAmount )
  {
    targetSuspicion -= m_suspicionEventMultiplier * suspicionAmount;
    DoSliding();
  }

  public void CollapseIncompleteSegment()
  {
    // Rounds the target down to a segment boundary: with 5 segments, a target of 0.47 gives
    // floor(2.35) = 2, which becomes 0.4.
    targetSuspicion = ( (float)Mathf.FloorToInt( targetSuspicion * segmentCount ) ) / segmentCount;
    DoSliding();
  }

  public void Bet( float suspiciousness, float minBetRatio )
  {
    var suspicionAmount = SuspicionIncreaseForBet( suspiciousness, minBetRatio );

    // Display a warning message if in professional mode.
    if( !UseFreeplaySuspicion && suspiciousness >= bettingSuspiciousnessCommentThreshold )
    {
      suspicionMessage.value = highBetComments.value.GetRandomElement();
    }

    targetSuspicion += suspicionAmount;
    DoSliding( true );
  }

  public float SuspicionIncreaseForBet( float suspiciousness, float minBetRatio )
  {
    // In professional mode the increase scales with the bet's suspiciousness; in freeplay it
    // scales with minBetRatio over 20, so a ratio of 10 gives half the factor and 20 or more gives
    // all of it.
    if( !UseFreeplaySuspicion )
    {
      return suspiciousness * maxBettingSuspicionFactor;
    }
    else // In freeplay, scale the maxBetting factor based on how likely we are to get caught
        {
      return Mathf.Clamp01( minBetRatio / 20f ) * maxBettingSuspicionFactor;
    }
  }

  public void ResetTargetSuspicion()
  {
    targetSuspicion = suspicion;
  }

  public void AddSuspicion( float amount )
  {
    targetSuspicion += amount;
    DoSliding();
  }

  public void DecreaseAndSlide( float decreaseAmount )
  {
    targetSuspicion -= decreaseAmount;
    DoSliding();
  }

  public void DebugIncrease()
  {
    // The debug steps set suspicion and target directly, without sliding, and then check for full.
    SetSuspicion( Suspicion + 0.1f, true );
  }

  public void DebugDecrease()
  {
    SetSuspicion( Suspicion - 0.1f, true );
  }
}
