/*
 * Plays a card celebration for each strategy that StrategyManager reports as unlocked. Unlocks go
 * into a queue that a single coroutine works through in order. For each one it pauses the game,
 * turns on the dialogue input map, holds the "Card" step of a sync event, and shows the card with
 * its old and new counts. It then waits for the show animation and for the player's Next input,
 * plays the hide animation, and undoes the pause and input before resolving "Card".
 */
using System.Collections;
using System.Collections.Generic;

using Fentafen.Audio;
using Fentafen.Localisation;

using TMPro;

using UI;

using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class StrategyUnlockCelebration : MonoBehaviour
{
    [SerializeField]
    private SyncEvent m_StrategyUnlockCelebration;

    [SerializeField]
    private StrategyManager m_StrategyManager;

    [SerializeField]
    private UIAnimations m_Animations;

    [SerializeField]
    private string m_ShowAnimID = "Show";

    [SerializeField]
    private string m_HideAnimID = "Hide";

    [SerializeField]
    private Image m_CardFront;

    [SerializeField]
    private Image m_CardBack;

    [SerializeField]
    private TMP_Text m_OldCountLabel;

    [SerializeField]
    private TMP_Text m_NewCountLabel;

    [SerializeField]
    private LocalisedText m_NameLabel;

    [Header("Sound Effects")]
    [SerializeField]
    private SoundEffect m_UnlockSfx;

    /// <summary>
    /// Set by the Next input handler and polled each frame while a card waits.
    /// </summary>
    private bool m_Continue;

    private readonly Queue<Strategy> m_PendingStrategies = new Queue<Strategy>();

    /// <summary>
    /// True while the queue coroutine runs; it prevents a second coroutine from starting for the
    /// same queue.
    /// </summary>
    private bool m_Playing;


    protected void OnEnable()
    {
        this.m_StrategyManager.StrategyUnlocked += this.StrategyManager_StrategyUnlocked;
    }

    protected void OnDisable()
    {
        this.m_StrategyManager.StrategyUnlocked -= this.StrategyManager_StrategyUnlocked;
        // Disabling stops the queue's coroutine, so the next unlock starts it again.
        this.m_Playing = false;
    }

    private void StrategyManager_StrategyUnlocked(Strategy strategy)
    {
        if (strategy != null)
        {
            // Unlocks are queued, so unlocks in quick succession play their celebrations one
            // after another.
            this.m_PendingStrategies.Enqueue(strategy);
            if (!this.m_Playing)
            {
                this.StartCoroutine(this.PlayQueue_Coroutine());
            }
        }
    }

    private IEnumerator PlayQueue_Coroutine()
    {
        this.m_Playing = true;
        // Strategies queued while a card is playing are picked up because the count is checked
        // again after each card.
        while (this.m_PendingStrategies.Count > 0)
        {
            yield return this.PlayAnim_Coroutine(this.m_PendingStrategies.Dequeue());
        }

        this.m_Playing = false;
    }

    private void DialogueNext_Performed(InputAction.CallbackContext context)
    {
        this.m_Continue = true;
    }

    private IEnumerator PlayAnim_Coroutine(Strategy strategy)
    {
        PauseManager pauseManager = PauseManager.Instance;
        InputManager inputManager = InputManager.Instance;
        if (pauseManager != null)
        {
            // The pause id here is the same one passed to Unpause after the hide animation.
            pauseManager.Pause("strategy_celebration", 40);
        }

        if (inputManager != null)
        {
            var dialogueActions = inputManager.MiscInputActions.Dialogue;
            dialogueActions.Next.performed += this.DialogueNext_Performed;

            inputManager.RegisterActionMap(dialogueActions.Get());
        }

        this.m_StrategyUnlockCelebration.WaitFor("Card");

        // play sfx
        this.m_UnlockSfx.Ref()?.Play();

        // update to new strategy
        this.m_CardFront.sprite = strategy.sprite;
        this.m_CardBack.sprite = strategy.backSprite;
        // Counts are read when this card plays, not when it was queued. With 4 of 12 unlocked, the
        // labels show "3/12" and then "4/12".
        int totalUnlockedAfter = this.m_StrategyManager.TotalUnlocked;
        int totalDisplayNumber = this.m_StrategyManager.TotalStrategiesDisplayNumber;
        this.m_OldCountLabel.text = $"{totalUnlockedAfter - 1}/{totalDisplayNumber}";
        this.m_NewCountLabel.text = $"{totalUnlockedAfter}/{totalDisplayNumber}";
        this.m_NameLabel.SetText(strategy.strategyName);

        // play show anim
        this.m_Animations.PlayAction(this.m_ShowAnimID);
        float showDuration = this.m_Animations.GetActionDuration(this.m_ShowAnimID);
        // Real-time waits let the animation timing run independently of Time.timeScale while the
        // game is paused.
        yield return new WaitForSecondsRealtime(showDuration);

        // wait for player to click to continue
        this.m_Continue = false;
        while (!this.m_Continue)
        {
            yield return null;
        }

        // play hide anim
        this.m_Animations.PlayAction(this.m_HideAnimID);
        float hideDuration = this.m_Animations.GetActionDuration(this.m_HideAnimID);
        yield return new WaitForSecondsRealtime(hideDuration);

        if (pauseManager != null)
        {
            pauseManager.Unpause("strategy_celebration");
        }

        if (inputManager != null)
        {
            var dialogueActions = inputManager.MiscInputActions.Dialogue;
            dialogueActions.Next.performed -= this.DialogueNext_Performed;

            inputManager.UnregisterActionMap(dialogueActions.Get());
        }
       
        // Resolved only after pause and input are undone, so whatever waits on "Card" resumes with
        // them restored.
        this.m_StrategyUnlockCelebration.Resolve("Card");
    }
}
