/*
 * Extends the Yarn DialogueRunner to track who is speaking and in which variation, to control when
 * lines advance, and to block gameplay input during dialogue. StartDialogue sets the mode flags,
 * begins waiting on a completion sync event and, in normal mode, registers dialogue input.
 * OnStopDialogue undoes these steps, clears the talkers and resolves that event. Advancing is
 * signalled through doAdvance, which is set by the Next input in normal mode or by AdvanceDialogue
 * in gameplay mode. EndImmediately stops the runner early. Awake stores the latest instance in a
 * static field.
 */
using System;
using System.Collections.Generic;
using Fentafen.Localisation;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using Yarn;
using Yarn.Unity;

public class DialogueController : DialogueRunner
{
    /// <summary>
    /// The same key is used to wait on and to resolve dialogueComplete, so both calls must pass
    /// this string.
    /// </summary>
    private const string DialogueCompleteMessage = "Dialogue Controller";
    
    public static DialogueController instance;
    public Action OnDialogueProgress;
    public bool gameplayAdvance;
    public bool doAdvance;
    public bool endImmediately;

    public bool passiveDialogue;

    [NonSerialized]
    public bool autoIncludePlayer;

    private Talker defaultTalker;
    public const string DEFAULT_VARIATION = "neutral";

    private Talker m_playerTalker;
    public Talker playerTalker
    {
        get
        {
            // Looked up by the name "player" on first use and then cached; if the lookup finds
            // nothing, it is tried again on the next access.
            return m_playerTalker != null ? m_playerTalker : m_playerTalker = Talker.GetTalkerByName("player");
        }
    }

    public readonly List<Talker> talkers = new();
    public string currentVariation;
    private Talker m_currentTalker;

    public Talker currentTalker
    {
        get
        {
            // Falls back to the default talker and caches it; because StartDialogue clears the
            // current talker, each conversation begins with its own default.
            return m_currentTalker != null ? m_currentTalker : m_currentTalker = defaultTalker;
        }
        set
        {
            m_currentTalker = value;
        }
    }

    [Space,
        SerializeField] private DialogueResponseData responseData;

    [Space]
    public StringVar dialogueEvent;

    public StringVar dialogueEventAlt;

    [SerializeField] SyncEvent dialogueComplete;

    public GameEvent showDialogueUI;
    public GameEvent showDialogueChoiceUI;
    public GameEvent dialogueMoodChange;

    public StringVar dialogueLineID;
    public BoolVar isDialogueShowing;

    public BoolVar onlyWaitIfPassive;

    public FloatVar dialogueInset;

    public TechniquePhaseController techniquePhaseController;

    public StringVar tutorialPromptController;

    public StringVar objectiveText;

    public ScreenShakeDataVar shakeData;

    [FormerlySerializedAs("blockGameplayInput"), FormerlySerializedAs("inDialogue"),
    SerializeField]
    private BoolVar m_blockGameplayInput;

    public IntVar tutorialSkipCount;

    public BoolVar hidePlayerMoney;

    public BoolVar hideOpponentMoney;

    public BoolVar hideCampMoney;

    public SyncEvent moneyChangeComplete;

    List<Talker> excludedTalkers;

	public bool blockGameplayInput
    {
        set
        {
			// Input is blocked only in normal dialogue; in passive or gameplay-driven dialogue,
			// assigning true still stores false.
			m_blockGameplayInput.value = value && !passiveDialogue && !gameplayAdvance;
        }
    }

    protected void Awake()
    {
        instance = this;
        InputManager.Instance.MiscInputActions.Dialogue.Next.performed +=
            OnDialogueNext;

        // The files loaded here for sourceText are unloaded again in OnDestroy.
        LocalisationManager.Instance.LoadFiles(sourceText);
    }

    protected void OnDestroy()
    {
        LocalisationManager.Instance.UnloadFiles(sourceText);

        InputManager.Instance.MiscInputActions.Dialogue.Next.performed -=
            OnDialogueNext;

		blockGameplayInput = false;
    }

    private void OnDialogueNext(InputAction.CallbackContext ctx)
    {
        // Only normal dialogue advances on Next; in gameplay or passive mode a press sets
        // doAdvance to false.
        doAdvance = !gameplayAdvance && !passiveDialogue;
    }

    public void AdvanceDialogue()
    {
        // The error is only logged; doAdvance is still set, so the line advances anyway.
        if (!gameplayAdvance)
            Debug.LogError("Tried to advance the dialogue when not in gameplay mode (i.e. it could have been left to user input to advance but some game logic decided to advance it).");
        doAdvance = true;
    }

    public void EndImmediately()
    {
        // The current node is counted as visited before stopping: an existing count goes up by
        // one, and a new node starts at 1.
        if (dialogue.visitedNodeCount.TryGetValue(currentNodeName, out int visits))
        {
            dialogue.visitedNodeCount[currentNodeName] = visits + 1;
        }
        else
        {
            dialogue.visitedNodeCount[currentNodeName] = 1;
        }
        Stop();
        techniquePhaseController.Raise();
        endImmediately = true;
        // Setting doAdvance together with endImmediately lets a line that is waiting to advance
        // move on and see that the dialogue has ended.
        doAdvance = true;
    }

    private void Dialogue_OnFullyHidden()
    {
        DialogueAct.Instance.OnFullyHidden -= Dialogue_OnFullyHidden;
        blockGameplayInput = false;
    }

    public void StartDialogue(string node, Talker _defaultTalker, bool isGameplay = false, bool isPassive = false, bool _autoIncludePlayer = true, List<Talker> talkersToExclude = null)
    {
        endImmediately = false;

        gameplayAdvance = isGameplay;
        passiveDialogue = isPassive;

        autoIncludePlayer = _autoIncludePlayer;
        
        excludedTalkers = talkersToExclude;

        dialogueComplete.WaitFor(DialogueCompleteMessage, quietly: false);

        // This must come after gameplayAdvance and passiveDialogue are set, because the setter
        // reads both.
        blockGameplayInput = true;

        defaultTalker = _defaultTalker;

        currentTalker = null;
        currentVariation = null;

        dialogueEvent.value = null;
        dialogueEventAlt.value = null;

        if (playerTalker.actor != null && playerTalker.actor.value != null)
        {
            // The player is marked as talking only when autoIncludePlayer is true; otherwise the
            // flag is cleared.
            playerTalker.actor.value.IsTalking = autoIncludePlayer;
        }

        // Registered only in normal mode; OnStopDialogue unregisters under the same test before it
        // clears the flags.
        if (!gameplayAdvance && !passiveDialogue)
        {
            InputManager.Instance.RegisterActionMap(InputManager.Instance.MiscInputActions.Dialogue.Get());
        }

        StartDialogue(node);
    }

    public void OnStopDialogue()
    {
        bool isFullyHidden = DialogueAct.Instance.IsFullyHidden;

        // If the dialogue UI is still visible, input stays blocked until the fully-hidden event;
        // otherwise it is unblocked further down in this method.
        if (!isFullyHidden)
        {
            DialogueAct.Instance.OnFullyHidden += Dialogue_OnFullyHidden;
        }

        if (!gameplayAdvance && !passiveDialogue)
        {
            InputManager.Instance.UnregisterActionMap(InputManager.Instance.MiscInputActions.Dialogue.Get());
        }

        foreach (var talker in talkers)
        {
            talker.isTalking = false;
        }

        if (playerTalker.actor != null && playerTalker.actor.value != null)
        {
            playerTalker.actor.value.IsTalking = false;
        }

        talkers.Clear();

        // Cleared only after the input map check above, which still needs the old values.
        gameplayAdvance = passiveDialogue = false;

        if (isFullyHidden)
        {
            // With both flags now false, this assignment stores false.
            blockGameplayInput = false;
        }

        // Resolved last, so anything waiting on dialogueComplete sees talkers and flags already
        // cleared.
        dialogueComplete.Resolve(DialogueCompleteMessage);
    }

    public void DialogueProgressed()
    {
        OnDialogueProgress?.Invoke();
    }

    public (Talker talker, string variation) UpdateCurrentTalkerAndVariation(string talkerName, string variation)
    {
        // Example: ("guard", null) picks guard with "neutral"; a later (null, "angry") keeps guard
        // and sets "angry"; then (null, null) keeps "angry".
        if (talkerName != null)
        {
            currentTalker = Talker.GetTalkerByName(talkerName);
            currentVariation = variation ?? DEFAULT_VARIATION;
            return (currentTalker, currentVariation);
        }
        else
        {
            currentVariation = variation ?? currentVariation ?? DEFAULT_VARIATION;
            if (currentTalker == null)
                Debug.LogError("Attempt to fallback to default talker failed as default talker is null.");
            
            return (currentTalker, currentVariation);
        }
    }

    public void AddTalker(Talker talker)
    {
        // A talker already in the list is ignored, so adding it twice neither duplicates it nor
        // sets the flag again.
        if(talkers.Contains(talker)){ return;}
        talker.isTalking = true;
        talkers.Add(talker);
    }

    public void OptionSelected(string variation)
    {
        if (playerTalker.actor == null || playerTalker.actor.value == null)
        {
            return;
        }

        // if player cannot respond, do not display their response
        if (!playerTalker.isTalking)
        {
            return;
        }

        // The player's actor must carry a ResponseController component.
        playerTalker.actor.value.GetComponent<ResponseController>().Respond(variation);
    }

    public bool IsTalkerExcluded(Talker talker)
    {
        // A null exclusion list means no talker is excluded.
        return excludedTalkers != null && excludedTalkers.Contains(talker);
    }

    public string GetVariableValueAsString(string variableName)
    {
        return variableStorage.GetValue(variableName).AsString;
    }

    public DialogueVariableInterface GetDialogueVariableInterface() => variableStorage as DialogueVariableInterface;

    static private HashSet<string> autoItalicisedResponses;
    /// <summary>
    /// The match ignores case. Both lists are lowered into a static set on the first call, and that
    /// set is cached, so later calls keep using the data read then, even from another instance.
    /// </summary>
    public bool AutoItaliciseResponse(string response)
    {
        if (autoItalicisedResponses == null)
        {
            autoItalicisedResponses = new HashSet<string>();

            foreach (var ai in responseData.autoItalicisedResponses)
            {
                autoItalicisedResponses.Add(ai.ToLower());
            }

            foreach (var dr in responseData.moodDescriptiveResponses)
            {
                autoItalicisedResponses.Add(dr.ToLower());
            }
        }

        var responseLower = response.ToLower();
        return autoItalicisedResponses.Contains(responseLower);
    }
}
