/*
 * Presents Yarn dialogue: the dialogue runner hands it lines, option groups and commands as
 * coroutines. It shows each line in one selected dialogue view, collects the player's option
 * choice, and carries out text commands that change game state held on DialogueController. The
 * views call DialogueView_ProcessText to parse each line, and that call sets the talker name and
 * variation fields that RunLine_Coroutine reads. Advancing depends on the DoAdvance flag shared
 * through the controller. RunLine resets it, uses it to reveal all text while typing, and waits
 * for it again before finishing. Hiding goes through ResetDialogueUI, and each view reports back
 * until all are hidden, which clears the showing flag.
 */
using DG.Tweening;
using Fentafen.Audio;
using Fentafen.Localisation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using Yarn.Unity;

/// <summary>
/// Awake stores the newest instance in ms_Instance, and OnDestroy clears it only if it still points
/// at this object.
/// </summary>
public class DialogueAct : DialogueUIBehaviour
{
    private static DialogueAct ms_Instance;

    [Header("Components")]
    [Space]
    [Header("Dialogue Views")]
    [SerializeField] DialogueView[] m_DialogueViews;

    [Header("Options")]
    [SerializeField] DialogueOptionsView m_OptionsView;

    [Header("Strategy Unlocking")]
    [SerializeField] StrategyManager m_StrategyManager;
    /// <summary>
    /// Held under the key "Dialogue" while a strategy unlocks, so the unlock-strategy command can
    /// wait on it after releasing that key.
    /// </summary>
    [SerializeField] SyncEvent m_StrategyUnlockCelebration;

    [Header("Vars")]
    [SerializeField] DialogueStyleVar m_DialogueViewID;

    [Header("Settings")]
    [SerializeField] BoolRef m_HideBetweenTechPhases;

    /// <summary>
    /// Non-null only while RunOptions_Coroutine is waiting. OptionsView_OptionClicked invokes it
    /// and then clears it, which ends that wait.
    /// </summary>
    private Yarn.OptionChooser m_SetSelectedOption;
    // the talker's name for the current dialogue line.
    string m_TalkerName;
    /// <summary>
    /// Mood variation taken from the '&gt;' part of the talker prefix. RunLine then replaces it
    /// with the variation DialogueController returns.
    /// </summary>
    string m_Variation;
    /// <summary>
    /// Update pushes this to the views every frame. It is set once a line is fully revealed and
    /// needs input, and cleared when the line finishes.
    /// </summary>
    bool m_ShowContinuePrompt;
    /// <summary>
    /// True while the active view has not finished showing. Commands pass it to ResetDialogueUI so
    /// that a half-shown view is hidden without animation.
    /// </summary>
    bool m_HideDialogueImmediately;

    /// <summary>
    /// Everything after "//" in a line is treated as a comment and dropped from the displayed text.
    /// </summary>
    readonly static string[] ms_CommentSeparator = new string[] { "//" };

    /// <summary>
    /// Starts with an empty handler, so it can be invoked without a null check.
    /// </summary>
    public event Action OnFullyHidden = () => { };

    public static DialogueAct Instance => ms_Instance;
    /// <summary>
    /// True only when every view reports hidden. An empty array counts as hidden.
    /// </summary>
    public bool IsFullyHidden => m_DialogueViews.All(v => v.IsFullyHidden);

    // The Awake message is a special message that Unity will run when a game object is created.
    protected void Awake()
    {
        // A later instance overwrites an earlier one.
        ms_Instance = this;
    }

    protected void Start()
    {
        // Every view sends its text through DialogueView_ProcessText, where talker names,
        // variations and {variables} are resolved.
        foreach (var d in m_DialogueViews)
            d.Ref()?.SetProcessTextCallback(DialogueView_ProcessText);

        m_OptionsView.OptionClicked += OptionsView_OptionClicked;
    }

    protected void OnEnable()
    {
        // IsDialogueShowing can be null when no controller instance is available, hence the check.
        if (IsDialogueShowing != null)
            IsDialogueShowing.value = false;

        // Hides all views without animation, so the object never becomes enabled showing old text.
        ResetDialogueUI(true);
    }

    protected void OnDestroy()
    {
        if (ms_Instance == this)
            ms_Instance = null;
    }

    protected void Update()
    {
        // The prompt state is sent to every view each frame, not only when it changes.
        bool promptVisible = m_ShowContinuePrompt;

        for (int i = 0; i < m_DialogueViews.Length; i++)
            m_DialogueViews[i].Ref()?.SetPromptVisible(promptVisible);
    }

    public override IEnumerator RunCommand(Yarn.Command command)
    {
        return RunCommand_Coroutine(command);
    }

    // Called when the dialogue system has a group of options to show. This is where we handle showing the
    // options to the player and letting them make a selection.
    public override IEnumerator RunOptions(Yarn.Options optionsCollection, Yarn.OptionChooser optionChooser)
    {
        return RunOptions_Coroutine(optionsCollection, optionChooser);
    }

    // Called when the dialogue system has started running.
    public override IEnumerator DialogueStarted()
    {
        yield break;
    }

    // Called when the dialogue system has finished running.
    public override IEnumerator DialogueComplete()
    {
        // Hides the views with animation and tells the controller that the dialogue has ended.
        StopDialog();

        yield break;
    }

    public override IEnumerator RunLine(Yarn.Line line)
    {
        return RunLine_Coroutine(line);
    }

    private void StopDialog()
    {
        ResetDialogueUI(false);

        DialogueController.instance.OnStopDialogue();
    }

    private Tween ResetDialogueUI(bool immediately)
    {
        // Dialogue_OnFullyHidden removes itself when it fires, so the showing flag is cleared on
        // the next full hide.
        OnFullyHidden += Dialogue_OnFullyHidden;

        // dismiss the text and name gameobject
        m_TalkerName = null;
        m_Variation = null;

        ButtonPromptUIManager.Hide();

        // Hides requested by commands stay immediate until RunLine shows a view again.
        m_HideDialogueImmediately = true;

        foreach (var v in m_DialogueViews)
        {
            // Each view calls DialogueView_FullyHidden when it finishes. Only the call that finds
            // every view hidden raises OnFullyHidden.
            v.Ref()?.Hide(immediately, DialogueView_FullyHidden);
        }

        // No tween is returned, so callers that would wait on one continue at once.
        return null;
    }

    /// <summary>
    /// Shortcuts into the shared controller. Each one reads DialogueController.instance at the
    /// moment it is used.
    /// </summary>
    private static StringVar DialogueEvent => DialogueController.instance.dialogueEvent;
    private static StringVar DialogueEventAlt => DialogueController.instance.dialogueEventAlt;
    private static StringVar TutorialPromptController => DialogueController.instance.tutorialPromptController;
    private static StringVar ObjectiveText => DialogueController.instance.objectiveText;
    private static TechniquePhaseController TechniquePhaseController => DialogueController.instance.techniquePhaseController;
    private static BoolVar IsDialogueShowing => DialogueController.instance.Ref()?.isDialogueShowing;
    private static bool GameplayAdvance => DialogueController.instance.gameplayAdvance;
    private static bool PassiveDialogue => DialogueController.instance.passiveDialogue;
    private static bool EndImmediately => DialogueController.instance.endImmediately;
    private static bool OnlyWaitIfPassive => DialogueController.instance.onlyWaitIfPassive;
    private static ScreenShakeDataVar ShakeData => DialogueController.instance.shakeData;
    private static BoolVar HidePlayerMoney => DialogueController.instance.hidePlayerMoney;
    private static BoolVar HideOpponentMoney => DialogueController.instance.hideOpponentMoney;
    private static BoolVar HideCampMoney => DialogueController.instance.hideCampMoney;
    private static SyncEvent MoneyChangeComplete => DialogueController.instance.moneyChangeComplete;

    /// <summary>
    /// Held on the controller. The coroutines here reset it, consume it, and in one case set it.
    /// </summary>
    private static bool DoAdvance
    {
        get => DialogueController.instance.doAdvance;
        set => DialogueController.instance.doAdvance = value;
    }

    IEnumerator RunCommand_Coroutine(Yarn.Command command)
    {
        Debug.Log("Command: " + command.text);

        // Commands are of the form (command) (params), for example:
        // wait 0.5
        // event broken-printer
        //
        // command[0] is the command itself, command[1] is the parameter
        //
        var text = command.text.Trim();
        // The text is split on single spaces, so args[1] is the first word after the command.
        // Commands that take free text use Substring on the trimmed text instead.
        var args = text.Split(' ');
        var commandName = args[0];

        switch (commandName)
        {
            case "wait":

                // With OnlyWaitIfPassive set, waits happen only during passive dialogue.
                if (OnlyWaitIfPassive && !PassiveDialogue)
                    break;

                // A non-numeric argument is read as a dialogue variable name. For example, "wait
                // delay" waits for the number stored in delay.
                if (float.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float value) == false)
                {
                    string variableName = args[1];
                    value = DialogueController.instance.GetDialogueVariableInterface().GetValue(variableName).AsNumber;
                }

                yield return new WaitForSeconds(value);

                break;

            case "event":
                DialogueEvent.value = args[1];
                break;

            case "event-alt":
                DialogueEventAlt.value = args[1];
                break;

            case "tutorial-prompt":
                TutorialPromptController.value = args[1];
                break;

            case "clear-tutorial-prompt":
                TutorialPromptController.value = "";
                break;

            case "objective":
                // Takes everything after "objective " and trims the quotes, so objective "Find the
                // key" sets the text to Find the key.
                ObjectiveText.value = text.Substring("objective".Length + 1).Trim('\"');
                break;

            case "clear-objective":
                ObjectiveText.value = "";
                break;

            case "tech-phase":
                WaitForEvent techPhaseFinished = new(TechniquePhaseController);

                if (m_HideBetweenTechPhases)
                {
                    Tween hideTween = ResetDialogueUI(m_HideDialogueImmediately);

                    if (hideTween != null)
                        yield return hideTween.WaitForCompletion();
                }

                // The whole remainder is passed on, so "tech-phase a b" sets the barrier "a b",
                // unlike tech-phase-no-wait, which passes only args[1].
                TechniquePhaseController.SetBarrier(text.Substring("tech-phase".Length + 1));

                // Gameplay input is unblocked only while the technique phase runs, and it is
                // blocked again once the phase reports that it has finished.
                DialogueController.instance.blockGameplayInput = false;

                yield return techPhaseFinished;

                DialogueController.instance.blockGameplayInput = true;

                break;

            case "tech-phase-no-wait":
                TechniquePhaseController.SetBarrier(args[1]);
                break;

            case "tech-phase-sync":
                // Waits for the controller's event only when MoveNext returns false.
                if (!TechniquePhaseController.MoveNext())
                    yield return new WaitForEvent(TechniquePhaseController);

                break;

            case "tech-continue":
                TechniquePhaseController.ClearBarrier();
                break;

            case "tech-skip-barrier":
                TechniquePhaseController.SkipBarrier();
                break;

            case "face":
                // With two names, the first named talker and the second face each other. With one
                // name, the current talker and the named one face each other.
                bool twoArgs = args.Length - 1 > 1;
                Talker talker1 = twoArgs ? Talker.GetTalkerByName(args[1]) : DialogueController.instance.currentTalker;
                Talker talker2 = twoArgs ? Talker.GetTalkerByName(args[2]) : Talker.GetTalkerByName(args[1]);

                var actor1 = talker1.actor.value;
                var actor2 = talker2.actor.value;

                // Nothing happens unless both actors exist.
                if (actor1 == null || actor2 == null)
                    break;

                bool actor1Excluded = DialogueController.instance.IsTalkerExcluded(talker1);
                bool actor2Excluded = DialogueController.instance.IsTalkerExcluded(talker2);

                // An excluded talker is neither turned nor added, although the other talker still
                // turns toward it.
                if (!actor1Excluded)
                {
                    actor1.TurnToward(actor2.transform);
                    DialogueController.instance.AddTalker(talker1);
                }

                if (!actor2Excluded)
                {
                    actor2.TurnToward(actor1.transform);
                    DialogueController.instance.AddTalker(talker2);
                }

                break;

            case "custom-anim":
                Talker talker = DialogueController.instance.currentTalker;
                // isTalking is cleared during the custom animation and restored once the actor's
                // event fires.
                talker.isTalking = false;
                string animation = text.Substring("custom-anim".Length + 1).Trim('\"');
                talker.actor.value.DoCustomAnimation(animation, false);
                yield return new WaitForEvent(talker.actor);
                talker.isTalking = true;
                break;

            case "unlock-strategy":
                if (int.TryParse(args[1], out int index))
                {
                    // The celebration event is held under the key "Dialogue" while the dialogue
                    // hides and the strategy unlocks. The key is released only after the waiter
                    // has been created.
                    m_StrategyUnlockCelebration.WaitFor("Dialogue");
                    ResetDialogueUI(m_HideDialogueImmediately);
                    m_StrategyManager.Unlock(index);
                    WaitForEvent celebrationFinished = new(m_StrategyUnlockCelebration);
                    m_StrategyUnlockCelebration.Resolve("Dialogue");
                    yield return celebrationFinished;
                    DoAdvance = true;
                }
                else
                {
                    Debug.LogError("Tried to unlock strategy but failed to parse index");
                }
                break;

            case "lerp":
                float target;
                float time;
                // Expects exactly "lerp name target seconds". For example, "lerp volume 0 2"
                // tweens volume from its current value to 0 over 2 seconds. Any other shape, or a
                // number that fails to parse, is ignored.
                if (args.Length != 4 || float.TryParse(args[2], NumberStyles.Any, CultureInfo.InvariantCulture, out target) == false || float.TryParse(args[3], NumberStyles.Any, CultureInfo.InvariantCulture, out time) == false)
                {
                    break;
                }

                string name = args[1];
                var dialogueVariableInterface = DialogueController.instance.GetDialogueVariableInterface();
                FloatVar variable = dialogueVariableInterface.GetSettableVariable<FloatVar>(name);

                // Unknown or non-float variables are skipped.
                if (variable == null)
                {
                    break;
                }

                var tween = DOTween.To(value => variable.value = value, variable.value, target, time);
                yield return tween.WaitForCompletion();
                break;

            case "fade-in":
                // With no argument the Fade value is 0.5, and with one numeric argument that
                // number is used. More arguments, or a value that is not a number, do nothing.
                bool hasFadeValue = args.Length == 2;

                if (args.Length > 2)
                {
                    break;
                }

                if (hasFadeValue)
                {
                    if (!float.TryParse(args[1], NumberStyles.Any, CultureInfo.InvariantCulture, out float fadeValue))
                    {
                        break;
                    }

                    TransitionUI.Instance.Ref()?.Fade(true, fadeValue, Color.black, false);
                    break;
                }

                TransitionUI.Instance.Ref()?.Fade(true, 0.5f, Color.black, false);
                break;

            case "fade-out":
                // Same argument handling as fade-in, with the first and last Fade arguments
                // reversed.
                bool hasFadeOutValue = args.Length == 2;

                if (args.Length > 2)
                {
                    break;
                }

                if (hasFadeOutValue)
                {
                    if (!float.TryParse(args[1], NumberStyles.Any, CultureInfo.InvariantCulture, out float fadeOutValue))
                    {
                        break;
                    }

                    TransitionUI.Instance.Ref()?.Fade(false, fadeOutValue, Color.black, true);
                    break;
                }

                TransitionUI.Instance.Ref()?.Fade(false, 0.5f, Color.black, true);
                break;

            case "shake":

                // The integer picks the entry from each ShakeData array. For example, "shake 1"
                // uses element 1 of the duration, strength and vibration arrays.
                if (args.Length != 2 || !int.TryParse(args[1], NumberStyles.Any, CultureInfo.InvariantCulture, out int shakeType))
                {
                    break;
                }

                // Tweens still running on the camera are completed first, so the new shake starts
                // from a settled rotation.
                Camera.main.Ref()?.GetComponent<Transform>().DOComplete();

                Camera.main.Ref()?.GetComponent<Transform>().DOShakeRotation(ShakeData.value.shakeDuration[shakeType], ShakeData.value.shakeStrength[shakeType], ShakeData.value.shakeVibration[shakeType], 0f);

                // A missing sound entry is skipped through ElementAtOrDefault and the
                // null-conditional calls.
                ShakeData.value.shakeSfx?.ElementAtOrDefault(shakeType).Ref()?.Play();
                break;

            case "increment-skip-count":
                DialogueController.instance.tutorialSkipCount.value++;
                break;

            case "wait-for-money-change":
                // Waits only while the event is blocked.
                if (!MoneyChangeComplete.isBlocked)
                {
                    break;
                }

                yield return new WaitForEvent(MoneyChangeComplete);
                break;

            case "hide-player-money":
                HidePlayerMoney.value = true;
                break;

            case "hide-opponent-money":
                HideOpponentMoney.value = true;
                break;

            case "hide-camp-money":
                HideCampMoney.value = true;
                break;

            case "show-player-money":
                HidePlayerMoney.value = false;
                break;

            case "show-opponent-money":
                HideOpponentMoney.value = false;
                break;

            case "show-camp-money":
                HideCampMoney.value = false;
                break;

            case "hide":
                // ResetDialogueUI returns no tween, so this continues as soon as the hide has
                // started.
                Tween hideDialogueTween = ResetDialogueUI(m_HideDialogueImmediately);

                if (hideDialogueTween != null)
                    yield return hideDialogueTween.WaitForCompletion();

                break;
        }
    }

    IEnumerator RunLine_Coroutine(Yarn.Line line)
    {
        // An out-of-range style ID gives null, and the line ends without being shown.
        DialogueView dialogueView = m_DialogueViews.ElementAtOrDefault((int)m_DialogueViewID.value);

        if (dialogueView == null)
            yield break;

        foreach (var v in m_DialogueViews)
        {
            if (v != dialogueView)
                v.Ref()?.Hide(true, DialogueView_FullyHidden);
        }

        // The show event is raised only when the dialogue goes from hidden to shown.
        if (IsDialogueShowing == false)
        {
            IsDialogueShowing.value = true;
            DialogueController.instance.showDialogueUI.Raise();
        }

        if (!GameplayAdvance && !PassiveDialogue)
            ButtonPromptUIManager.Hide();

        // Reset the advance flag
        DoAdvance = false;

        // strip the comment
        string displayText = line.text.Split(ms_CommentSeparator, StringSplitOptions.None)[0];

        // The ID after the last '@' is removed for display but kept apart. For example, "Ann: Hi
        // @L12" displays "Ann: Hi" with ID "L12".
        displayText = StripLocalisationID(displayText);

        string localisationID = GetLocalisedID(line.text);

        DialogueController.instance.dialogueLineID.value = localisationID;

        // The previous talker and variation are saved before SetText, so changes can be detected
        // after it.
        string prevTalkerName = m_TalkerName;
        string prevVariation = DialogueController.instance.currentVariation;
        dialogueView.SetText(localisationID, displayText);

        (Talker, string) tuple = DialogueController.instance.UpdateCurrentTalkerAndVariation(m_TalkerName, m_Variation);
        Talker talker = tuple.Item1;
        m_Variation = tuple.Item2;

        // The mood-change event fires only when there was a previous variation and the new one
        // differs.
        if (prevVariation != null && prevVariation != m_Variation)
            DialogueController.instance.dialogueMoodChange.Raise();

        // A speak sound plays at the talker's position only when the talker or the mood changes.
        if (m_TalkerName != prevTalkerName || m_Variation != prevVariation)
        {
            SoundEffect sfx = talker.Ref()?.GetSpeakSfx(m_Variation);
            Vector3? pos = talker.Ref()?.actor.Ref()?.value.Ref()?.transform.position;
            sfx.Ref()?.Play(pos);
        }

        dialogueView.SetTalker(talker, m_Variation);
        // If the view was not yet fully shown, later hides skip the animation until Show finishes
        // and its callback clears the flag.
        m_HideDialogueImmediately = !dialogueView.IsFullyShown;

        dialogueView.Show(false, () => m_HideDialogueImmediately = false);

        Talker playerTalker = DialogueController.instance.playerTalker;
        if (playerTalker.isTalking)
            playerTalker.TurnToward(talker);

        // An excluded talker is still shown in the view but gets no talking or speaking state.
        if (DialogueController.instance.IsTalkerExcluded(talker))
            talker = null;

        if (talker != null && !talker.isTalking)
        {
            talker.isTalking = true;
            DialogueController.instance.talkers.Add(talker);
        }

        // start response animation

        if (talker != null)
            talker.isSpeaking = true;

        // Typing loop: an advance during the reveal jumps to the full text and is consumed, so a
        // second advance is needed to move on.
        while (!dialogueView.IsAllRevealed())
        {
            if (DoAdvance)
            {
                dialogueView.RevealAllText();
                DoAdvance = false;
            }

            yield return null;
        }

        // Makes sure the full text shows even when the loop ends without an advance.
        dialogueView.RevealAllText();

        if (talker != null)
            talker.isSpeaking = false;

        if (!GameplayAdvance && !PassiveDialogue)
            m_ShowContinuePrompt = true;

        // wait for player input.

        while (!DoAdvance && !EndImmediately && !PassiveDialogue)
            yield return null;

        // Passive dialogue and EndImmediately skip the wait for player input.
        DialogueController.instance.DialogueProgressed();

        // One more frame passes before the prompt is hidden and the runner continues.
        yield return null;

        m_ShowContinuePrompt = false;
    }

    private IEnumerator RunOptions_Coroutine(Yarn.Options optionsCollection, Yarn.OptionChooser optionChooser)
    {
        // The player is marked as talking if already talking or if autoIncludePlayer is set.
        DialogueController.instance.playerTalker.isTalking |= DialogueController.instance.autoIncludePlayer;
        DialogueController.instance.showDialogueChoiceUI.Raise();

        ButtonPromptUIManager.Hide();

        // display the choices
        m_OptionsView.Ref()?.SetNumOptions(optionsCollection.options.Count);

        // Each option shows its text without the '@' ID, and the ID is passed separately.
        for (int i = 0; i < optionsCollection.options.Count; i++)
        {
            string option = optionsCollection.options[i];

            string localisationID = GetLocalisedID(option);

            m_OptionsView.Ref()?.SetOption(i, localisationID, StripLocalisationID(option));
        }

        m_OptionsView.Ref()?.Show();

        // Storing the chooser starts the wait below, and OptionsView_OptionClicked ends it.
        m_SetSelectedOption = optionChooser;

        while (m_SetSelectedOption != null)
            yield return null;

        m_OptionsView.Ref()?.Hide();
    }

    private void Dialogue_OnFullyHidden()
    {
        OnFullyHidden -= Dialogue_OnFullyHidden;

        IsDialogueShowing.value = false;
    }

    private void DialogueView_FullyHidden()
    {
        // Called once per view. Only the call that comes after the last view has finished raises
        // the event.
        if (IsFullyHidden)
            OnFullyHidden();
    }

    /// <summary>
    /// Turns a raw line into display text. It drops any "//" comment, splits off the talker prefix
    /// before the first ':', decodes escapes and tokens, and then fills in {variable} values. As a
    /// side effect it resets and then sets m_TalkerName and m_Variation.
    /// </summary>
    private string DialogueView_ProcessText(string text)
    {
        m_TalkerName = null;
        m_Variation = null;

        int commentStartIndex = text.IndexOf("//", StringComparison.Ordinal);

        if (commentStartIndex >= 0)
            text = text.Substring(0, commentStartIndex);

        // First, extract the talker's name from the beginning of the line
        int separatorIndex = text.IndexOf(':');

        if (separatorIndex >= 0)
        {
            string talker = text.Substring(0, separatorIndex).Trim();
            text = text.Substring(separatorIndex + 1).Trim();

            // Prefix forms: ">mood" sets only the variation, "Ann>happy" sets both, and "Ann" sets
            // only the name. So "Ann>happy: Hi" gives talker Ann, variation happy and text Hi.
            if (talker.StartsWith(">"))
            {
                m_Variation = talker.Substring(1);
            }
            else if (talker.Contains(">"))
            {
                // Only the first two '>' parts are used.
                var splits = talker.Split('>');

                m_TalkerName = splits[0].Trim();
                m_Variation = splits[1].Trim();
            }
            else
            {
                m_TalkerName = talker;
            }
        }

        // The escapes let a literal colon or hash appear in the text. They are decoded after the
        // talker split, so an escaped colon never acts as the separator.
        text = text.Replace("&colon;", ":");
        text = text.Replace("&hash;", "#");

        text = TextTokens.Untokenise(text);

        var replaced = new StringBuilder();
        int numChars = text.Length;

        for (int i = 0; i < numChars; i++)
        {
            // Each '{' must be closed by a later '}'. The name between the braces is replaced by
            // the controller's string for that variable, so "You have {gold} coins" shows gold's
            // value in place of {gold}.
            if (text[i].Equals('{'))
            {
                int end = i + 1;

                while (!text[end].Equals('}'))
                    end++;

                replaced.Append(DialogueController.instance.GetVariableValueAsString(text.Substring(i + 1, end - i - 1)));
                // Moves past the '}' so the brace itself is not copied.
                i = end;
            }
            else
            {
                replaced.Append(text[i]);
            }
        }

        return replaced.ToString();
    }

    private void OptionsView_OptionClicked(int index, string response, string lineID)
    {
        DialogueController.instance.OptionSelected(response);
        DialogueController.instance.dialogueLineID.value = lineID;

        var playerTalker = DialogueController.instance.playerTalker;
        playerTalker.Ref()?.GetSpeakSfx(response).Ref()?.Play();

        // Invoking the chooser picks the Yarn option, and clearing it ends RunOptions_Coroutine's
        // wait. With no pending chooser, only the controller updates and the sound above take
        // effect.
        m_SetSelectedOption?.Invoke(index);
        m_SetSelectedOption = null;
    }

    private static string GetLocalisedID(string text)
    {
        int atIndex = text.LastIndexOf('@');

        if (atIndex >= 0)
        {
            return text.Substring(atIndex + 1);
        }
        else
        {
            return null;
        }
    }

    // Remove the localisation ID, if present.
    private static string StripLocalisationID(string text)
    {
        string result = text;

        int atIndex = text.LastIndexOf('@');

        if (atIndex >= 0)
        {
            // The whitespace before the '@' is trimmed, so "Yes @opt1" becomes "Yes".
            result = text.Substring(0, atIndex).TrimEnd();
        }

        return result;
    }
}
