/*
 * Shows the duel screen for a DuelAct: stage labels, opponent attack and counter markers, per-move
 * indicators for both sides, round win and lose markers, a countdown timer, endless-mode scores
 * and sound effects. The duel drives it by calling the Show, Hide and Set methods. In the other
 * direction, Update polls the three move buttons each frame and forwards presses to the duel
 * passed to SetupUI. Start and SetupUI both call HideUI, so every indicator starts hidden until
 * the duel shows it.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Interactions;
using Fentafen.Audio;

public class DuelUI : MonoBehaviour
{
    /// <summary>
    /// ShowStage uses this to pick a label. Prepare, Attack and Counter also play the fight start
    /// sound.
    /// </summary>
    public enum DuelStage { Prepare, Attack, Counter, Victory, Defeat }

    [Header("Interactions")]
    [SerializeField] private InteractionController m_ReadyInteraction;
    [SerializeField] private InteractionController m_HighInteraction;
    [SerializeField] private InteractionController m_MiddleInteraction;
    [SerializeField] private InteractionController m_LowInteraction;

    [Header("Move Indicators")]
    [SerializeField] private DuelMoveIndicator[] m_OpponentMoveIndicators;
    [SerializeField] private DuelMoveIndicator[] m_PlayerMoveIndicators;

    [Header("Opponent Attack Indicators")]
    [SerializeField] private GameObject m_OpponentAttackHigh;
    [SerializeField] private GameObject m_OpponentAttackMiddle;
    [SerializeField] private GameObject m_OpponentAttackLow;

    [Header("Opponent Counter Indicators")]
    [SerializeField] private GameObject m_OpponentCounterHigh;
    [SerializeField] private GameObject m_OpponentCounterMiddle;
    [SerializeField] private GameObject m_OpponentCounterLow;

    [Header("Countdown Timer")]
    [SerializeField] private DuelCountdownTimer m_CountdownTimer = null;

    [Header("Labels")]
    [SerializeField, Range(0, 5)]
    private float m_LabelDisplayTime;
    [SerializeField] private ShowableUI m_PrepareLabel;
    [SerializeField] private ShowableUI m_AttackLabel;
    [SerializeField] private GameObject m_CounterLabel;
    [SerializeField] private GameObject m_VictoryLabel;
    [SerializeField] private GameObject m_DefeatLabel;

    [Header("Win Lose Indicators")]
    [SerializeField] private DuelWinLoseIndicator[] m_WinLoseIndicators = null;

    [Header("Endless Mode")]
    [SerializeField] private DuelEndlessScoreUI m_EndlessScoreUI;

    [Header("Sound Effects")]
    [SerializeField] private SoundEffect m_FightStartSfx;
    [SerializeField] private SoundEffect m_HighMoveSfx;
    [SerializeField] private SoundEffect m_MiddleMoveSfx;
    [SerializeField] private SoundEffect m_LowMoveSfx;
    [SerializeField] private SoundEffect m_RoundCompletedSfx;

    /// <summary>
    /// The duel that receives button presses. It stays null until SetupUI, and until then Update
    /// ignores all input.
    /// </summary>
    private DuelAct m_Duel = null;

    protected void Start()
    {
        HideUI();
        DisableLabels();
        DisablePlayerButtons();
    }

    protected void Update()
    {
        if (m_Duel != null)
        {
            // NOTE: deliberately avoiding else-statements so the player could activate multiple interactables by repetitively touching different buttons
            var high = m_HighInteraction;
            var middle = m_MiddleInteraction;
            var low = m_LowInteraction;
            // Each button is checked separately, so more than one selection can reach the duel in
            // the same frame.
            if (high != null && high.IsActive && high.HasPressed) { m_Duel.HighSelected(); }
            if (middle != null && middle.IsActive && middle.HasPressed) { m_Duel.MediumSelected(); }
            if (low != null && low.IsActive && low.HasPressed) { m_Duel.LowSelected(); }
        }
    }

    public void SetupUI(DuelAct duel)
    {
        m_Duel = duel;

        HideUI();
    }

    /// <summary>
    /// Calls DisableLabels first so that only the label for this stage is visible. The Prepare
    /// label stays until the next ShowStage or DisableLabels call. The hide coroutines are not
    /// cancelled, and each one hides every label when its wait ends.
    /// </summary>
    public void ShowStage(DuelStage stage)
    {
        DisableLabels();

        switch (stage)
        {
            case DuelStage.Prepare:
                m_PrepareLabel.Show();
                m_FightStartSfx.Ref()?.Play();
                break;
            case DuelStage.Attack:
                m_AttackLabel.Show();
                m_FightStartSfx.Ref()?.Play();
                break;
            case DuelStage.Counter:
                m_CounterLabel.SetActive(true);
                m_FightStartSfx.Ref()?.Play();
                break;
            case DuelStage.Victory:
                m_VictoryLabel.SetActive(true);
                break;
            case DuelStage.Defeat:
                m_DefeatLabel.SetActive(true);
                break;
        }

        if (stage != DuelStage.Prepare)
        {
            StartCoroutine(WaitToDisableLabels());
        }
    }

    public void DisableLabels()
    {
        m_PrepareLabel.Hide();
        m_AttackLabel.Hide();
        m_CounterLabel.SetActive(false);
        m_VictoryLabel.SetActive(false);
        m_DefeatLabel.SetActive(false);
    }

    /// <summary>
    /// The immediate flag is passed to the timer and to the opponent moves. Player move indicators
    /// are always hidden at once and their objects deactivated.
    /// </summary>
    public void HideUI(bool immediate = false)
    {
        HideCountdownTimer(immediate);
        HideOpponentAttacks();
        HideOpponentMoves(immediate);

        DisablePlayerButtons();
        HidePlayerMoves();
    }

    public void ShowReady()
    {
        m_ReadyInteraction.Activate(InteractionFlags.None);
    }

    public void HideReady()
    {
        m_ReadyInteraction.Deactivate();
    }

    public bool IsReadyClicked()
    {
        return m_ReadyInteraction.HasPressedAndReleased;
    }

    /// <summary>
    /// Indicators with an index below numIndicators are activated and the rest deactivated, and all
    /// are reset to undecided. For example, with 5 indicators and numIndicators 3, indexes 0 to 2
    /// show.
    /// </summary>
    public void ShowWinLoseIndicators(int numIndicators)
    {
        for (int i = 0; i < m_WinLoseIndicators.Length; ++i)
        {
            m_WinLoseIndicators[i]?.gameObject.SetActive(i < numIndicators);
            m_WinLoseIndicators[i]?.SetUndecided();
        }
    }

    /// <summary>
    /// roundID is a zero-based index into m_WinLoseIndicators.
    /// </summary>
    public void SetRoundWin(int roundID)
    {
        m_WinLoseIndicators.ElementAt(roundID)?.SetWon();
        m_RoundCompletedSfx.Ref()?.Play();
    }

    public void SetRoundLost(int roundID)
    {
        m_WinLoseIndicators.ElementAt(roundID)?.SetLost();
        m_RoundCompletedSfx.Ref()?.Play();
    }

    /// <summary>
    /// isHighlight picks the counter marker set instead of the attack set, so for High, Medium or
    /// Low exactly one of the six markers is active. The sound depends only on the area.
    /// </summary>
    public void ShowOpponentAttack(DuelAct.Areas area, bool isHighlight)
    {
        HideOpponentAttacks();

        bool isHigh = area == DuelAct.Areas.High;
        bool isMedium = area == DuelAct.Areas.Medium;
        bool isLow = area == DuelAct.Areas.Low;

        m_OpponentCounterHigh.SetActive(isHigh && isHighlight);
        m_OpponentCounterMiddle.SetActive(isMedium && isHighlight);
        m_OpponentCounterLow.SetActive(isLow && isHighlight);

        m_OpponentAttackHigh.SetActive(isHigh && !isHighlight);
        m_OpponentAttackMiddle.SetActive(isMedium && !isHighlight);
        m_OpponentAttackLow.SetActive(isLow && !isHighlight);

        switch (area)
        {
            case DuelAct.Areas.High:
                m_HighMoveSfx.Ref()?.Play();
                break;
            case DuelAct.Areas.Medium:
                m_MiddleMoveSfx.Ref()?.Play();
                break;
            case DuelAct.Areas.Low:
                m_LowMoveSfx.Ref()?.Play();
                break;
        }
    }

    public void HideOpponentAttacks()
    {
        m_OpponentCounterHigh.SetActive(false);
        m_OpponentCounterMiddle.SetActive(false);
        m_OpponentCounterLow.SetActive(false);

        m_OpponentAttackHigh.SetActive(false);
        m_OpponentAttackMiddle.SetActive(false);
        m_OpponentAttackLow.SetActive(false);
    }

    /// <summary>
    /// Only inactive buttons are activated and given the duration, so calling this again does not
    /// reset the duration of a button that is already active.
    /// </summary>
    public void ShowPlayerButtons(float duration)
    {
        if (!m_HighInteraction.IsActive)
        {
            m_HighInteraction.Activate(InteractionFlags.None);
            m_HighInteraction.Duration = duration;
        }

        if (!m_MiddleInteraction.IsActive)
        {
            m_MiddleInteraction.Activate(InteractionFlags.None);
            m_MiddleInteraction.Duration = duration;
        }

        if (!m_LowInteraction.IsActive)
        {
            m_LowInteraction.Activate(InteractionFlags.None);
            m_LowInteraction.Duration = duration;
        }
    }

    public void DisablePlayerButtons()
    {
        m_HighInteraction.Deactivate();
        m_MiddleInteraction.Deactivate();
        m_LowInteraction.Deactivate();
    }

    public void SetSequence(DuelAct.Areas[] sequence)
    {
        for (int i = 0; i < m_OpponentMoveIndicators.Length; ++i)
        {
            var indicator = m_OpponentMoveIndicators[i];

            indicator.Hide(true);
            // When sequence is null, comparing with its null Length is false, so every indicator
            // is deactivated. For example, with 6 indicators and a sequence of 4, indexes 0 to 3
            // stay active.
            indicator.gameObject.SetActive(i < sequence?.Length);
        }
    }

    /// <summary>
    /// moveIndex must be a valid index into m_OpponentMoveIndicators.
    /// </summary>
    public void ShowOpponentMove(int moveIndex, DuelAct.Areas move, bool isCounter)
    {
        var indicator = m_OpponentMoveIndicators[moveIndex];

        indicator.SetArea(move, isCounter);
        indicator.Show();
    }

    public void HideOpponentMoves(bool immediate = false)
    {
        for (int i = 0; i < m_OpponentMoveIndicators.Length ; ++i)
        {
            m_OpponentMoveIndicators[i].Hide();
        }
    }

    /// <summary>
    /// Does the same as SetSequence for the player side, but takes a count instead of an array.
    /// </summary>
    public void InitPlayerMoves(int sequenceLength)
    {
        for (int i = 0; i < m_PlayerMoveIndicators.Length; ++i)
        {
            var indicator = m_PlayerMoveIndicators[i];

            indicator.Hide(true);
            indicator.gameObject.SetActive(i < sequenceLength);
        }
    }

    public void ShowPlayerMove(int moveIndex, DuelAct.Areas move, bool isCounter)
    {
        var indicator = m_PlayerMoveIndicators[moveIndex];

        indicator.SetArea(move, isCounter);
        indicator.Show();
    }

    /// <summary>
    /// Unlike HideOpponentMoves, this also deactivates the indicator objects, so InitPlayerMoves
    /// must run before player moves are shown again.
    /// </summary>
    public void HidePlayerMoves()
    {
        for (int i = 0; i < m_PlayerMoveIndicators.Length; ++i)
        {
            var indicator = m_PlayerMoveIndicators[i];

            indicator.Hide(true);
            indicator.gameObject.SetActive(false);
        }
    }

    public void ShowCountdownTimer()
    {
        m_CountdownTimer.Ref()?.Show();
        // The timer starts full at 1; SetCountdownTimer then lowers it.
        m_CountdownTimer.Value = 1;
    }

    public void SetCountdownTimer(float timeRemaining, float totalTime)
    {
        if (m_CountdownTimer != null)
        {
            // Gives the fraction of time left, so 3 seconds left of 4 gives 0.75. A totalTime of
            // zero or less gives 0, which avoids dividing by zero.
            var percentDone = totalTime > 0 ? (timeRemaining / totalTime) : 0;
            m_CountdownTimer.Value = percentDone;
        }
    }

    public void HideCountdownTimer(bool immediate = false)
    {
        m_CountdownTimer.Ref()?.Hide(immediate);
    }

    public void ShowEndlessScore()
    {
        m_EndlessScoreUI.Ref()?.Show();
    }

    /// <summary>
    /// Nothing happens when no endless score UI is assigned; SetEndlessBestScore works the same
    /// way.
    /// </summary>
    public void SetEndlessScore(int score)
    {
        if (m_EndlessScoreUI != null)
        {
            m_EndlessScoreUI.Score = score;
        }
    }

    public void SetEndlessBestScore(int bestScore)
    {
        if (m_EndlessScoreUI != null)
        {
            m_EndlessScoreUI.BestScore = bestScore;
        }
    }

    public void HideEndlessScore(bool immediate = false)
    {
        m_EndlessScoreUI.Ref()?.Hide(immediate);
    }

    /// <summary>
    /// Calls to this method are compiled out unless the LOGGING symbol is defined.
    /// </summary>
    [Conditional("LOGGING")]
    private void Log(string text)
    {
        Debug.Log(text, this);
    }

    /// <summary>
    /// Hides every label after m_LabelDisplayTime. ShowStage starts it for every stage except
    /// Prepare.
    /// </summary>
    private IEnumerator WaitToDisableLabels()
    {
        yield return new WaitForSeconds(m_LabelDisplayTime);
        DisableLabels();
    }
}
