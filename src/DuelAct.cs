/*
 * Runs a duel between Spine-animated player and opponent skeletons. The opponent plays a random
 * sequence of high, medium and low attacks, and the player must repeat it with the UI buttons
 * within a per-move time limit. Run resets the shared DuelSettings variables and starts one of
 * three coroutines: endless, scripted free-attack, or round-based. Each goes through DoIntro and
 * then loops until m_IsGameOver is set. Player input arrives through HighSelected, MediumSelected
 * and LowSelected, and the outcome lands in m_settings.m_ResultVar. Every animation helper sets
 * track 0 of all three skeletons together and maintains a three-position background index used to
 * look up the background animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using AnimationState = Spine.AnimationState;

public class DuelAct : Technique
{
    /// <summary>
    /// None means "no input yet" in m_PlayerInput and is filtered out when sequences are drawn; the
    /// animation switches send it to their Medium/default branch.
    /// </summary>
    public enum Areas
    {
        None,
        High,
        Medium,
        Low,
    }

    #region Exposed
    
    /// <summary>
    /// DebugRun is named by the InspectorButton attribute here and simply calls Run.
    /// </summary>
    [InspectorButton("DebugRun")]
    [SerializeField]
    private DuelSettings m_settings;
    
    [Header( "Skeletons" )]
    [SerializeField]
    private SkeletonAnimation m_bgSkeleton;
    [SerializeField]
    private SkeletonAnimation m_playerSkeleton;
    [SerializeField]
    private SkeletonAnimation m_opponentSkeleton;
    
    [Header( "Settings" )]
    [SerializeField]
    private bool m_EndlessDuel;
    [SerializeField]
    private bool m_Tutorial;
    [SerializeField]
    private bool m_AutoPlay;
    [SerializeField]
    private bool m_ClumsyCutscene;
    [SerializeField]
    private bool m_CourDuel;

    [Header( "References" )]
    [SerializeField]
    private DuelUI m_UIComponent;
    [SerializeField]
    private TextMeshProUGUI m_DebugText;
    [SerializeField]
    private GameObject m_RestartButton;
    #endregion
    
    protected void Awake()
    {
        // The restart button starts hidden and the debug text starts empty; the text object is
        // only visible when running in the editor.
        m_RestartButton.SetActive(false);
        m_DebugText.text = string.Empty;
        m_DebugText.gameObject.SetActive( Application.isEditor );
    }

    protected override void _OnEnable() 
    {
    }

    protected override void _OnDisable() 
    {
    }

    #region Properties

    public override string TechniqueName
    {
        get { return "Duel"; }
    }
    
    public bool Tutorial
    {
        get { return m_Tutorial; }
        set { m_Tutorial = value; }
    }
    
    public bool EndlessDuel
    {
        get { return m_EndlessDuel; }
        set { m_EndlessDuel = value; }
    }

    public bool AutoPlay
    {
        get { return m_AutoPlay; }
        set { m_AutoPlay = value; }
    }
    
    public bool CourDuel
    {
        get { return m_CourDuel; }
        set { m_CourDuel = value; }
    }

    public bool ClumsyCutscene
    {
        get { return m_ClumsyCutscene; }
        set { m_ClumsyCutscene = value; }
    }
    
    #endregion

    /// <summary>
    /// Resets all per-duel state before picking a mode, so it can be called again mid-duel, with
    /// StopAllCoroutines ending any running duel first. m_ResultVar starts true and is only flipped
    /// to false by a loss, which is what later lets rounds count as won.
    /// </summary>
    public void Run()
    {
        enabled = true;
        StopAllCoroutines();

        m_PlayerInput = Areas.None;

        // Both background positions start at 2, the index DoIntro uses for the opening background
        // animation.
        m_LastBGCounter = m_NextBGCounter = 2;

        m_settings.m_ResultVar.value = true;
        m_IsGameOver = false;

        m_settings.m_CurrentRoundIndex.value = 0;
        m_settings.m_CurrentMoveIndex.value = 0;
        m_settings.m_PlayerTurn.value = false;

        // In autoplay no buttons are needed, so the whole UI stays hidden.
        m_UIComponent.gameObject.SetActive( !m_AutoPlay );
        m_UIComponent.SetupUI( this );

        m_UIComponent.ShowWinLoseIndicators( m_settings.m_Rounds.Length );

        // Rich is tested as a flag bit in the global skin state; SetSlotsToSetupPose afterwards
        // makes the slots show the newly set skin's attachments.
        if( m_settings.m_dynamicPlayerSkin )
        {
            if( (SpineSkinSelector.Instance.GlobalSkinState & CostumeType.Rich) != 0 )
            {
                m_playerSkeleton.Skeleton.SetSkin( m_settings.m_playerRichSkin );
            }
            else
            {
                m_playerSkeleton.Skeleton.SetSkin( m_settings.m_playerDefaultSkin );
            }
        
            m_playerSkeleton.Skeleton.SetSlotsToSetupPose();
        }

        if( EndlessDuel )
        {
            m_settings.m_EndlessRoundCount.value = 0;
            m_UIComponent.ShowEndlessScore();
            m_UIComponent.SetEndlessScore( m_settings.m_EndlessRoundCount.value );
            m_UIComponent.SetEndlessBestScore( m_settings.m_EndlessHighScore );
        }
        else
        {
            m_UIComponent.HideEndlessScore( true );
        }

        // With both m_EndlessDuel and m_CourDuel set, only the endless coroutine runs.
        if( m_EndlessDuel )
        {
            StartCoroutine( EndlessDuel_Coroutine() );
        }
        else
        {
            if( m_CourDuel )
            {
                StartCoroutine( CourDuel_Coroutine() );
            }
            else
            {
                StartCoroutine( Duel_Coroutine() );
            }
        }
    }

    /// <summary>
    /// Button callbacks; the player-turn loops consume the stored value on a later frame and reset
    /// it to None.
    /// </summary>
    public void HighSelected()
    {
        m_PlayerInput = Areas.High;
    }

    public void MediumSelected()
    {
        m_PlayerInput = Areas.Medium;
    }

    public void LowSelected()
    {
        m_PlayerInput = Areas.Low;
    }

    private AnimationState BGAnimState
    {
        get { return m_bgSkeleton.AnimationState; }
    }

    private AnimationState PlayerAnimState
    {
        get { return m_playerSkeleton.AnimationState; }
    }

    private AnimationState OpponentAnimState
    {
        get { return m_opponentSkeleton.AnimationState; }
    }

    /// <summary>
    /// Seconds allowed per player move. Example: a base of 3 s with a curve value of 0.5 at the
    /// current endless round gives 1.5 s; outside endless mode the multiplier is 1.
    /// </summary>
    private float PerMoveTime
    {
        get { return m_settings.m_PerMoveTime * PerMoveTimeMultiplier; }
    }

    private float PerMoveTimeMultiplier
    {
        get
        {
            if( EndlessDuel )
            {
                return m_settings.m_PerMoveTimeMultiplierAtRoundCurve.Evaluate( m_settings.m_EndlessRoundCount.value );
            }
            return 1f;
        }
    }

    private void DebugRun()
    {
        Run();
    }

    private Areas[] m_Sequence;

    private Areas m_PlayerInput;

    /// <summary>
    /// Fills m_Sequence with round.m_Length random moves drawn from High, Medium and Low, and sets
    /// m_CounterMoveIndex. A length of 0 gives an empty sequence, so both turns play no moves.
    /// </summary>
    private void InitSequence( DuelSettings.RoundData round )
    {
        m_Sequence = new Areas[round.m_Length];

        if( m_settings.m_AllowDuplicates )
        {
            Areas[] areaValues = Enum.GetValues( typeof(Areas) ).OfType<Areas>().Where( ( m ) => m != Areas.None ).ToArray();
            
            // The int overload of Random.Range excludes its upper bound, so each of the three
            // areas is equally likely.
            for( int i = 0; i < m_Sequence.Length; i++ )
            {   
                Areas random = areaValues[Random.Range( 0, areaValues.Length )];
                m_Sequence[i] = random;
            }
        }
        else
        {
            Areas lastMove = Areas.None; // Ensures no consecutive repeats

            Areas[] areaValues = Enum.GetValues( typeof(Areas) ).OfType<Areas>().Where( ( m ) => m != Areas.None ).ToArray();
            
            // Without duplicates, the first move picks among three and every later move among the
            // two that differ from the previous one. High, Low, High is possible but High, High is
            // not.
            for( int i = 0; i < m_Sequence.Length; i++ )
            {
                Areas[] filteredOptions = areaValues.Where( ( m ) => m != lastMove ).ToArray();
                
                Areas random = filteredOptions[Random.Range( 0, filteredOptions.Length )];
                m_Sequence[i] = random;
                lastMove = random;
            }
        }

        // When enabled both globally and for the round, the counter move is always the last one; a
        // length-4 round gets index 3.
        if( m_settings.m_HasCounterMoves && round.m_HasCounter )
        {
            m_CounterMoveIndex = round.m_Length - 1;
        }
        else
        {
            m_CounterMoveIndex = -1;
        }
    }

    /// <summary>
    /// Background positions, each in 0..2. m_NextBGCounter indexes the background animation arrays,
    /// and m_LastBGCounter holds the position that RevertBackground returns to.
    /// </summary>
    private int m_LastBGCounter;
    private int m_NextBGCounter;

    /// <summary>
    /// Entries returned by the latest SetAnimation on each skeleton; the completion waits below
    /// watch these.
    /// </summary>
    private TrackEntry m_BGTrack;
    private TrackEntry m_PlayerTrack;
    private TrackEntry m_OpponentTrack;

    private bool m_IsGameOver;

    /// <summary>
    /// Drawn at the top of each endless round and read by SetupSequence.
    /// </summary>
    private int m_CurrentEndlessSequenceLength; // Endless specific variable

    /// <summary>
    /// Rounds repeat until m_IsGameOver is set. The round counter, which is the score, is bumped
    /// before every round except the first, so the first round scores 0.
    /// </summary>
    private IEnumerator EndlessDuel_Coroutine()
    {
        yield return DoIntro();

        bool firstRound = true;

        while( !m_IsGameOver )
        {
            if( !firstRound )
            {
                ++m_settings.m_EndlessRoundCount.value;
            }

            firstRound = false;

            m_UIComponent.SetEndlessScore( m_settings.m_EndlessRoundCount.value );
            m_UIComponent.SetEndlessBestScore( m_settings.m_EndlessHighScore.value );

            // Both bounds grow by one every N rounds through integer division. Example: initial
            // min 3, N = 4 and round 9 gives 3 + 9/4 = 5. Both N settings must be nonzero or this
            // division throws.
            int minInitialRange = m_settings.m_InitialMinSequenceLength + (m_settings.m_EndlessRoundCount.value / m_settings.m_RoundsBeforeIncreasingMinSequenceLength);
            int maxInitialRange = m_settings.m_InitialMaxSequenceLength + (m_settings.m_EndlessRoundCount.value / m_settings.m_RoundsBeforeIncreasingMaxSequenceLength);
            
            m_CurrentEndlessSequenceLength = Util.RandInt( minInitialRange, maxInitialRange + 1 );

            yield return DuelRound_Coroutine();
        }

        yield return DoGameOver();

        yield return m_settings.techPhaseController.CompletedPhase( "end" );

        enabled = false;
    }

    /// <summary>
    /// Scripted run without rounds or scoring: intro, opponent wind-up, up to m_CourAttackLimit
    /// free player attacks, another opponent wind-up, then the opponent's low disarm. It ends
    /// without DoGameOver or the "end" phase.
    /// </summary>
    private IEnumerator CourDuel_Coroutine()
    {
        yield return DoIntro();
        
        PlayOpponentStartAnimation();
        
        yield return new WaitForSpineAnimationComplete( m_OpponentTrack );
        
        yield return PlayerFreeTurn();
        
        PlayOpponentStartAnimation();
        
        yield return new WaitForSpineAnimationComplete( m_OpponentTrack );
        
        PlayWinAnimation( Areas.Low );
        yield return new WaitForSpineAnimationComplete( m_OpponentTrack );

        enabled = false;
    }
    
    /// <summary>
    /// The loop only exits when DoPlayerTurn sets m_IsGameOver, and the round index keeps rising.
    /// SetupSequence clamps it, so rounds past the end replay the last RoundData.
    /// </summary>
    private IEnumerator Duel_Coroutine()
    {
        yield return DoIntro();

        m_settings.m_CurrentRoundIndex.value = 0;

        while( !m_IsGameOver )
        {
            yield return DuelRound_Coroutine();

            m_settings.m_CurrentRoundIndex.value++;
        }

        yield return DoGameOver();

        yield return m_settings.techPhaseController.CompletedPhase( "end" );
        
        enabled = false;
    }

    /// <summary>
    /// One round in a fixed order. The sequence must be built before the opponent turn, because
    /// both turns read m_Sequence and m_CounterMoveIndex. Each named phase is reported to the phase
    /// controller and its returned value is yielded.
    /// </summary>
    private IEnumerator DuelRound_Coroutine()
    {
        yield return m_settings.techPhaseController.CompletedPhase( "round-begin" );
        
        yield return SetupSequence(); 

        yield return DoOpponentTurn();

        yield return m_settings.techPhaseController.CompletedPhase( "opponent-turn" );

        yield return DoPlayerTurn();
        
        yield return m_settings.techPhaseController.CompletedPhase( "round-end" );
    }
    
    /// <summary>
    /// Puts all three skeletons at the start of the opponent-turn pose, frozen with TimeScale 0;
    /// the next SetAnimation calls replace these entries.
    /// </summary>
    private IEnumerator DoIntro()
    {
        m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_opponentBgStartAnim[m_NextBGCounter], false );
        m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_TurnEnd, false );
        m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_TurnStart, false );

        m_BGTrack.TimeScale = 0;
        m_PlayerTrack.TimeScale = 0;
        m_OpponentTrack.TimeScale = 0;
        
        m_UIComponent.DisablePlayerButtons();

        m_settings.m_CurrentMoveIndex.value = 0;

        m_settings.m_PlayerTurn.value = false;
        
        if (m_ClumsyCutscene)
            yield break;

        yield return m_settings.techPhaseController.CompletedPhase( "start" );
    }

    /// <summary>
    /// Plays the opponent's wind-up and then every move of m_Sequence. It waits for the opponent
    /// track to finish each move before starting the next, so the shared move index follows the
    /// move on screen.
    /// </summary>
    private IEnumerator DoOpponentTurn()
    {
        PlayOpponentStartAnimation();
        
        yield return new WaitForSpineAnimationComplete( m_OpponentTrack );
        
        m_settings.m_CurrentMoveIndex.value = 0;

        while( m_settings.m_CurrentMoveIndex.value < m_Sequence.Length )
        {
            // m_CounterMoveIndex is -1 when the round has no counter, so this only matches the
            // last move of a counter round.
            bool isCounterMove = m_settings.m_CurrentMoveIndex == m_CounterMoveIndex;
            
            m_UIComponent.ShowOpponentAttack( m_Sequence[m_settings.m_CurrentMoveIndex], isCounterMove );

            if( !isCounterMove )
            {
                PlayOpponentAttackAnimation( m_Sequence[m_settings.m_CurrentMoveIndex] );
            }
            else
            {
                PlayOpponentCounterAnimation( m_Sequence[m_settings.m_CurrentMoveIndex] );
            }
            
            yield return new WaitForSpineAnimationComplete( m_OpponentTrack );

            m_settings.m_CurrentMoveIndex.value++;
        }

        m_UIComponent.HideOpponentAttacks();
        m_UIComponent.HideOpponentMoves( false );
    }

    private int m_CounterMoveIndex = -1;

    /// <summary>
    /// Each move of m_Sequence must be matched before PerMoveTime runs out. A correct move
    /// continues; a wrong answer on the counter move ends the duel as a win; any other wrong
    /// answer, or a timeout, ends it as a loss. The outer coroutines learn the outcome through
    /// m_IsGameOver and m_ResultVar.
    /// </summary>
    private IEnumerator DoPlayerTurn()
    {
        if( m_ClumsyCutscene )
        {
            // Forced loss with the low disarm; m_IsGameOver stops the outer loop after this round.
            m_settings.m_ResultVar.value = false;
            PlayLoseAnimation(Areas.Low);
            yield return new WaitForSpineAnimationComplete( m_OpponentTrack );
            m_IsGameOver = true;
            yield break;
        }

        if( !m_AutoPlay )
        {
            m_UIComponent.ShowStage( DuelUI.DuelStage.Attack );
        }
        
        m_settings.m_PlayerTurn.value = true;
        m_settings.m_CounteredImproperly.value = false;

        m_UIComponent.InitPlayerMoves( m_Sequence.Length );

        // Input reopens this many seconds before the current attack animation would end; for
        // example, a 1.5 s attack waits 0.75 s.
        float timeInputDelay = 0.75f;

        // Non-null while the last accepted attack may still be playing; used to wait for that
        // attack before resolving the next input.
        TrackEntry previousAnimation = null;

        m_settings.m_CurrentMoveIndex.value = 0;

        while( m_settings.m_CurrentMoveIndex.value < m_Sequence.Length )
        {
            // Autoplay always plays the correct move and never sets game over, so the round always
            // counts as won.
            if( m_AutoPlay )
            {
                PlayPlayerStartAnimation();
                PlayPlayerAttackAnimation( m_Sequence[m_settings.m_CurrentMoveIndex] );
                yield return new WaitForSpineAnimationComplete( m_PlayerTrack );
            }
            else
            {
                m_UIComponent.ShowPlayerButtons( PerMoveTime );
                m_UIComponent.ShowCountdownTimer();

                // If the previous attack has already finished, the start pose plays at once.
                // Otherwise resetPlayed stays false, and the loop below plays the start pose once
                // the attack completes.
                bool resetPlayed = m_PlayerTrack.IsComplete;
                
                if( m_PlayerTrack.IsComplete )
                {
                    resetPlayed = true;
                    PlayPlayerStartAnimation();
                }

                float t = 0;
                bool isMoveOver = false;

                while( !isMoveOver )
                {
                    if( !resetPlayed && m_PlayerTrack.IsComplete )
                    {
                        previousAnimation = null;
                        resetPlayed = true;
                        PlayPlayerStartAnimation();
                    }
                    
                    // t counts frame time while the buttons are open and restarts at 0 for each
                    // move.
                    t += Time.deltaTime;

                    m_UIComponent.SetCountdownTimer( PerMoveTime - t, PerMoveTime );

                    if( m_PlayerInput != Areas.None )
                    {
                        m_UIComponent.DisablePlayerButtons();

                        bool correct = m_PlayerInput == m_Sequence[m_settings.m_CurrentMoveIndex];

                        bool isCounterMove = m_settings.m_CurrentMoveIndex == m_CounterMoveIndex;

                        // A wrong answer on the counter move is the player's winning case:
                        // m_ResultVar stays true and the win disarm plays in the chosen area.
                        if( isCounterMove && !correct )
                        {
                            if( !m_PlayerTrack.IsComplete && previousAnimation != null)
                            {
                                yield return new WaitForSpineAnimationComplete( m_PlayerTrack );
                            }

                            m_settings.m_ResultVar.value = true;
                            m_IsGameOver = true;
                            PlayWinAnimation(m_PlayerInput);
                            yield return new WaitForSpineAnimationComplete( m_OpponentTrack );
                        }
                        else if( correct )
                        {
                            if( !m_PlayerTrack.IsComplete && previousAnimation != null )
                            {
                                yield return new WaitForSpineAnimationComplete( m_PlayerTrack );
                            }

                            // Matching the counter move sets m_CounteredImproperly, but the duel
                            // continues and the round still counts as won.
                            if( isCounterMove )
                            {
                                m_settings.m_CounteredImproperly.value = true;
                            }
                            
                            PlayPlayerAttackAnimation( m_Sequence[m_settings.m_CurrentMoveIndex] );
                            yield return new WaitForSeconds( m_PlayerTrack.AnimationEnd - timeInputDelay );
                            // Recorded so the next input waits for this attack if it is still
                            // running.
                            previousAnimation = m_PlayerTrack;
                        }
                        else
                        {
                            if( !m_PlayerTrack.IsComplete && previousAnimation != null )
                            {
                                yield return new WaitForSpineAnimationComplete( m_PlayerTrack );
                            }

                            // failedTechniqueVar may be null, and it is only ever set from false
                            // to true.
                            if( failedTechniqueVar != null && !failedTechniqueVar.value )
                            {
                                failedTechniqueVar.value = true;  
                            }
                            
                            m_UIComponent.SetRoundLost( m_settings.m_CurrentRoundIndex );
                            m_settings.m_ResultVar.value = false;
                            m_IsGameOver = true;
                            PlayLoseAnimation( m_PlayerInput );
                            yield return new WaitForSpineAnimationComplete( m_OpponentTrack );
                        }

                        m_PlayerInput = Areas.None;
                        isMoveOver = true;
                    }
                    else if( t > PerMoveTime )
                    {
                        // A timeout is handled like a wrong answer.
                        if( failedTechniqueVar != null && !failedTechniqueVar.value )
                        {
                            failedTechniqueVar.value = true;  
                        }
                        
                        m_UIComponent.SetRoundLost( m_settings.m_CurrentRoundIndex );
                        m_settings.m_ResultVar.value = false;
                        m_IsGameOver = true;

                        isMoveOver = true;

                        if( m_settings.m_CurrentMoveIndex == m_CounterMoveIndex )
                        {
                            m_settings.m_CounteredImproperly.value = true;
                        }

                        // m_PlayerInput is None here, so the lose animation takes its
                        // Medium/default branch.
                        PlayLoseAnimation( m_PlayerInput );
                        yield return new WaitForSpineAnimationComplete( m_OpponentTrack );
                    }

                    // One frame per pass; input and the timer are checked again on the next frame.
                    yield return null;
                }
            
                m_UIComponent.DisablePlayerButtons();
                m_UIComponent.HideCountdownTimer( false );
            
                // On game over the loop breaks before the increment, so m_CurrentMoveIndex stays
                // on the failed move.
                if( m_IsGameOver )
                {
                    break;
                }
            }

            m_settings.m_CurrentMoveIndex.value++;
        }

        // Lets the last attack finish before the round is marked.
        if( !m_PlayerTrack.IsComplete )
        {
            yield return new WaitForSpineAnimationComplete( m_PlayerTrack );
        }

        // True after a correctly matched sequence and also after the counter-move win, since that
        // path leaves m_ResultVar true.
        if( m_settings.m_ResultVar.value )
        {
            m_UIComponent.SetRoundWin( m_settings.m_CurrentRoundIndex );
        }

        m_settings.m_PlayerTurn.value = false;

        m_UIComponent.HideCountdownTimer( false );
        m_UIComponent.DisablePlayerButtons();
        m_UIComponent.HidePlayerMoves();
    }

    /// <summary>
    /// Up to m_CourAttackLimit attacks in any area, with no right or wrong answer. A timeout on any
    /// move ends the turn early.
    /// </summary>
    private IEnumerator PlayerFreeTurn()
    {
        WaitForSpineAnimationComplete previousAnimation = null;

        float timeInputDelay = 0.75f;

        for( int i = 0; i < m_settings.m_CourAttackLimit; i++ )
        {
            m_UIComponent.ShowPlayerButtons( PerMoveTime );
            m_UIComponent.ShowCountdownTimer();

            bool resetPlayed = m_PlayerTrack.IsComplete;

            if( m_PlayerTrack.IsComplete )
            {
                resetPlayed = true;
                PlayPlayerStartAnimation();
            }

            float t = 0;
            bool isMoveOver = false;

            while( !isMoveOver )
            {
                if( !resetPlayed && m_PlayerTrack.IsComplete )
                {
                    resetPlayed = true;
                    PlayPlayerStartAnimation();
                }

                t += Time.deltaTime;

                m_UIComponent.SetCountdownTimer( PerMoveTime - t, PerMoveTime );

                if( m_PlayerInput != Areas.None )
                {
                    m_UIComponent.DisablePlayerButtons();

                    // Waits for the opponent's defence animation from the previous attack, so
                    // attacks do not cut each other off.
                    if( previousAnimation != null )
                    {
                        yield return previousAnimation;
                    }

                    PlayPlayerAttackAnimation( m_PlayerInput );

                    previousAnimation = new WaitForSpineAnimationComplete( m_OpponentTrack );
                    yield return new WaitForSeconds( m_PlayerTrack.AnimationEnd - timeInputDelay );
                    m_PlayerInput = Areas.None;
                    isMoveOver = true;
                }
                else if( t > PerMoveTime )
                {
                    // On the first move previousAnimation is null, which yields a single frame.
                    // This path returns before the final opponent wait.
                    yield return previousAnimation;

                    m_UIComponent.DisablePlayerButtons();
                    m_UIComponent.HideCountdownTimer( false );

                    yield break;
                }

                yield return null;
            }

            m_UIComponent.DisablePlayerButtons();
            m_UIComponent.HideCountdownTimer( false );
        }

        yield return new WaitForSpineAnimationComplete( m_OpponentTrack );
    }

    /// <summary>
    /// Round mode clamps the index into m_Rounds, so index 5 with 3 rounds becomes 2; m_Rounds must
    /// not be empty. It also shows the sequence and the Counter stage. Endless mode uses a
    /// RoundData with only m_Length set and changes no UI.
    /// </summary>
    private IEnumerator SetupSequence()
    {
        if( !EndlessDuel ) 
        {
            m_settings.m_CurrentRoundIndex.value = Mathf.Clamp( m_settings.m_CurrentRoundIndex.value, 0, m_settings.m_Rounds.Length - 1 );
            
            InitSequence( m_settings.m_Rounds[m_settings.m_CurrentRoundIndex.value] );

            m_settings.m_CurrentMoveIndex.value = 0;

            m_UIComponent.HideUI( false );
            m_UIComponent.SetSequence( m_Sequence );
            m_UIComponent.ShowStage( DuelUI.DuelStage.Counter );
        }
        else
        {
            DuelSettings.RoundData endlessRound = new DuelSettings.RoundData()
            {
                m_Length = m_CurrentEndlessSequenceLength
            };

            InitSequence( endlessRound );
        }

        yield break;
    }

    private IEnumerator DoGameOver()
    {
        // Shows Victory or Defeat according to m_ResultVar for 2 s, then hides the UI.
        m_UIComponent.ShowStage( m_settings.m_ResultVar.value ? DuelUI.DuelStage.Victory : DuelUI.DuelStage.Defeat );

        yield return new WaitForSeconds( 2f );

        m_UIComponent.HideUI( false );
    }

    #region Spine Animation Control
    
    private enum TurnPhases
    {
        Starting,
        Attacking,
    }

    private enum Turns
    {
        Opponent,
        Player
    }

    /// <summary>
    /// The last played turn and phase, read by the start helpers to decide how to move the
    /// background. Both begin at their first members, Opponent and Starting.
    /// </summary>
    private Turns m_Turn;
    private TurnPhases m_TurnPhase;

    /// <summary>
    /// Coming off an opponent attack, RevertBackground undoes that attack's left step; coming off
    /// an opponent start pose, the background steps right instead. Trace: after opponent attacks at
    /// positions 2 then 1, next is 0 and last is 1. Reverting gives 1, and the start pose plays at
    /// index 1.
    /// </summary>
    private void PlayPlayerStartAnimation()
    {
        // If moving from opponent attack anim, back to neutral state
        if( m_Turn == Turns.Opponent && m_TurnPhase == TurnPhases.Attacking )
        {
            RevertBackground();
        }
        // If moving from NPC turn to attack phase, go right in bg
        else if( m_Turn == Turns.Opponent )
        {
            AdvanceBackground( true );
        }

        m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_playerBgStartAnim[m_NextBGCounter], false );
        m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_TurnStart, false );
        m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_TurnEnd, false );

        StayBackground();

        m_Turn = Turns.Player;
        m_TurnPhase = TurnPhases.Starting;
    }

    /// <summary>
    /// Mirror of PlayPlayerStartAnimation for the opponent: a player attack is reverted, and a
    /// player start pose steps the background left.
    /// </summary>
    private void PlayOpponentStartAnimation()
    {
        if( m_Turn == Turns.Player && m_TurnPhase == TurnPhases.Attacking )
        {
            RevertBackground();
        }
        else if( m_Turn == Turns.Player )
        {
            AdvanceBackground( false );
        }

        m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_opponentBgStartAnim[m_NextBGCounter], false );
        m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_TurnEnd, false );
        m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_TurnStart, false );

        StayBackground();

        m_Turn = Turns.Opponent;
        m_TurnPhase = TurnPhases.Starting;
    }

    /// <summary>
    /// Pairs the player's attack in the given area with the opponent's matching defence, then steps
    /// the background right, so the next lookup uses the following position.
    /// </summary>
    private void PlayPlayerAttackAnimation( Areas move )
    {
        switch( move )
        {
            case Areas.High:
                m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_playerBgAnim[m_NextBGCounter], false );
                m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_AttackHigh, false );
                m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_DefendHigh, false );
                break;
            case Areas.Medium:
            default:
                m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_playerBgAnim[m_NextBGCounter], false );
                m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_AttackMedium, false );
                m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_DefendMedium, false );
                break;
            case Areas.Low:
                m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_playerBgAnim[m_NextBGCounter], false );
                m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_AttackLow, false );
                m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_DefendLow, false );
                break;
        }

        AdvanceBackground( true );

        m_Turn = Turns.Player;
        m_TurnPhase = TurnPhases.Attacking;
    }

    /// <summary>
    /// Pairs the opponent's attack with the player's matching defence; the background then steps
    /// left.
    /// </summary>
    private void PlayOpponentAttackAnimation( Areas move )
    {
        switch( move )
        {
            case Areas.High:
                m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_opponentBgAnim[m_NextBGCounter], false );
                m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_DefendHigh, false );
                m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_AttackHigh, false );
                break;
            case Areas.Medium:
            default:
                m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_opponentBgAnim[m_NextBGCounter], false );
                m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_DefendMedium, false );
                m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_AttackMedium, false );
                break;
            case Areas.Low:
                m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_opponentBgAnim[m_NextBGCounter], false );
                m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_DefendLow, false );
                m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_AttackLow, false );
                break;
        }

        AdvanceBackground( false );

        m_Turn = Turns.Opponent;
        m_TurnPhase = TurnPhases.Attacking;
    }

    /// <summary>
    /// Same pairing as an attack but with the counter animations. StayBackground commits the
    /// current position instead of moving it, and m_Turn and m_TurnPhase are left unchanged.
    /// </summary>
    private void PlayOpponentCounterAnimation( Areas move )
    {
        switch( move )
        {
            case Areas.High:
                m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_opponentBgCounterAnim[m_NextBGCounter], false );
                m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_DefendHigh, false );
                m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_CounterHigh, false );
                break;
            case Areas.Medium:
            default:
                m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_opponentBgCounterAnim[m_NextBGCounter], false );
                m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_DefendMedium, false );
                m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_CounterMedium, false );
                break;
            case Areas.Low:
                m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_opponentBgCounterAnim[m_NextBGCounter], false );
                m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_DefendLow, false );
                m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_CounterLow, false );
                break;
        }

        StayBackground();
    }

    /// <summary>
    /// Player disarmed: the background returns to the last committed position, and the disarm plays
    /// there and is committed.
    /// </summary>
    private void PlayLoseAnimation( Areas move )
    {
        // If moving from player attack anim, back to neutral state
        RevertBackground();

        switch( move )
        {
            case Areas.High:
                m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_playerBgDisarmAnim[m_NextBGCounter], false );
                m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_DisarmHigh, false );
                m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_DefendDisarmHigh, false );
                break;
            case Areas.Medium:
            default:
                m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_playerBgDisarmAnim[m_NextBGCounter], false );
                m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_DisarmMedium, false );
                m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_DefendDisarmMedium, false );
                break;
            case Areas.Low:
                m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_playerBgDisarmAnim[m_NextBGCounter], false );
                m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_DisarmLow, false );
                m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_DefendDisarmLow, false );
                break;
        }
        
        StayBackground();
    }

    /// <summary>
    /// Opponent disarmed; like PlayLoseAnimation, but the position is not committed afterwards.
    /// </summary>
    private void PlayWinAnimation( Areas move )
    {
        // If moving from player attack anim, back to neutral state
        RevertBackground();

        switch( move )
        {
            case Areas.High:
                m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_opponentBgDisarmAnim[m_NextBGCounter], false );
                m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_DefendDisarmHigh, false );
                m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_DisarmHigh, false );
                break;
            case Areas.Medium:
            default:
                m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_opponentBgDisarmAnim[m_NextBGCounter], false );
                m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_DefendDisarmMedium, false );
                m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_DisarmMedium, false );
                break;
            case Areas.Low:
                m_BGTrack = BGAnimState.SetAnimation( 0, m_settings.m_opponentBgDisarmAnim[m_NextBGCounter], false );
                m_PlayerTrack = PlayerAnimState.SetAnimation( 0, m_settings.m_PlayerAnimations.m_DefendDisarmLow, false );
                m_OpponentTrack = OpponentAnimState.SetAnimation( 0, m_settings.m_OpponentAnimations.m_DisarmLow, false );
                break;
        }
    }

    /// <summary>
    /// Only one step can be undone, since each advance or stay overwrites m_LastBGCounter.
    /// </summary>
    private void RevertBackground()
    {
        m_NextBGCounter = m_LastBGCounter;
    }

    private void StayBackground()
    {
        m_LastBGCounter = m_NextBGCounter;
    }

    /// <summary>
    /// Steps the position by one with wraparound over 0..2 and keeps the old position for
    /// RevertBackground; right from 2 gives 0, and left from 0 gives 2. Every background array
    /// indexed by m_NextBGCounter needs at least three entries.
    /// </summary>
    private void AdvanceBackground( bool right )
    {
        m_LastBGCounter = m_NextBGCounter;
        m_NextBGCounter += right ? 1 : -1;
        
        if( m_NextBGCounter < 0 )
        {
            m_NextBGCounter = 2;
        }
        else if( m_NextBGCounter > 2 )
        {
            m_NextBGCounter = 0;
        }
    }

    /// <summary>
    /// Calls to these methods are removed at compile time unless LOGGING is defined.
    /// </summary>
    [System.Diagnostics.Conditional( "LOGGING" )]
    private void Log( string text)
    {
        Debug.Log( "[DuelAct] " + text, this );
    }

    [System.Diagnostics.Conditional( "LOGGING" )]
    private void LogAnim( string text )
    {
        // Reads all three track entries, so it only works after DoIntro has set them.
        Debug.Log( text + " | BGTrack: <color=green>" + m_BGTrack.Animation.Name + "</color> | PlayerTrack: " + m_PlayerTrack.Animation.Name + " | OpponentTrack: " + m_OpponentTrack.Animation.Name  + " | " + string.Format( "turn: {0} | phase: {1}", m_Turn, m_TurnPhase ) );
    }
    
    #endregion
}
