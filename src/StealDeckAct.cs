/*
 * Plays a deck steal, return or swap: Run starts the wine pour and freezes the drop animation,
 * then Update polls the settings' lean value and slides the window in once it passes the
 * threshold. On arrival the window plays the chosen Spine animations, slides back out when they
 * complete, and resolves a sync wait that ShowWindow registered. One windowTween is shared by both
 * moves and is flipped when a move is already running.
 */
using Spine;
using Spine.Unity;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Serialization;

public class StealDeckAct : MonoBehaviour
{
    private const string SYNC_MESSAGE = "Steal Deck";
    
    /// <summary>
    /// FormerlySerializedAs lets assets saved under m_stealDeckSettings still load into this field,
    /// and the InspectorButton attributes name the private Run methods below.
    /// </summary>
    [FormerlySerializedAs("m_stealDeckSettings")]
    [SerializeField][InspectorButton("RunStealing")] [InspectorButton("RunReturning")] [InspectorButton("RunSwap")]
    private StealDeckSettings m_settings;
    
    [Header("Wine Pouring")]
    [SerializeField]
    private WinePourAct winePour;

    
    [Header("Spine")]
    [SerializeField]
    private SkeletonAnimation skeletonAnim;
    [SpineAnimation(dataField = "skeletonAnim"), SerializeField]
    private string retrieveAnim;

    [Header("Window")]
    [SerializeField]
    private Transform windowTransform;
    [SerializeField]
    private Transform windowShownTransform;
    [SerializeField]
    private Transform windowHiddenTransform;
    
    private bool m_isStealing;
    private StealDeckAction m_action;

    private enum StealDeckAction
    {
        Steal,
        Return,
        Swap,
        Nothing
    }
    
    private void RunStealing()
    {
        Run(true, false);
    }

    private void RunReturning()
    {
        Run(false, true);
    }

    private void RunSwap()
    {
        Run(true, true);
    }
    
    /// <summary>
    /// Both flags true gives Swap and both false gives Nothing. Nothing disables the component, so
    /// Update never polls and only the wine pour runs.
    /// </summary>
    public void Run(bool isStealing, bool isReturning)
    {
        if (isStealing && isReturning)
        {
            m_action = StealDeckAction.Swap;
        }
        else if (isStealing)
        {
            m_action = StealDeckAction.Steal;
        }
        else if (isReturning)
        {
            m_action = StealDeckAction.Return;
        }
        else
        {
            m_action = StealDeckAction.Nothing;
        }
        
        enabled = m_action != StealDeckAction.Nothing;
        
        if (!enabled)
        {
            winePour.Run();
            return;
        }
        
        m_isStealing = isStealing;
        // Cleared so Update can show the window once for this run.
        m_windowHasBeenShown = false;
        
        winePour.Run();
        
        // Setting the drop animation with timeScale 0 holds the skeleton on its first pose until
        // the window arrives.
        skeletonAnim.AnimationState.SetAnimation(0, m_settings.dropAnim, false);
        skeletonAnim.timeScale = 0;
    }

    private void Update()
    {        
        // With DescribesAnimation, leanAmount is cast to float directly; otherwise 0.2 is added to
        // its value, so a value of 0.5 against a threshold of 0.6 gives 0.7 and shows the window.
        var lean = m_settings.leanAmountSetting == WinePourLeanAmountSetting.DescribesAnimation ? (float)m_settings.leanAmount : m_settings.leanAmount.value + 0.2f;
        
        if (m_windowHasBeenShown == false && isShowingWindow == false && lean > m_settings.leanThreshold)
        {
            ShowWindow();
        }
    }

    private Tween windowTween;
    private bool isShowingWindow;
    private bool m_windowHasBeenShown;
    private void ShowWindow()
    {
        // Registers a wait under SYNC_MESSAGE that OnWindowArrival resolves once the window has
        // moved back out.
        m_settings.finishedTechnique.WaitFor(SYNC_MESSAGE, false);
        
        isShowingWindow = true;
        m_windowHasBeenShown = true;
        
        // Any tween still running is reversed instead of a new one starting, so the window returns
        // toward where it came from.
        if (windowTween != null)
        {
            windowTween.Flip();
            return;
        }
        
        windowTween = windowTransform.DOMove(windowShownTransform.position, m_settings.windowTransitionDuration);
        windowTween.onStepComplete += OnWindowArrival;
    }

    private void HideWindow()
    {
        isShowingWindow = false;
        
        skeletonAnim.AnimationState.SetAnimation(0, m_settings.dropAnim, false);
        skeletonAnim.timeScale = 0;
        
        if (windowTween != null)
        {
            windowTween.Flip();
            return;
        }
        
        windowTween = windowTransform.DOMove(windowHiddenTransform.position, m_settings.windowTransitionDuration);
        windowTween.onStepComplete += OnWindowArrival;
    }

    /// <summary>
    /// The tween is killed and cleared first, so the next Show or Hide creates a fresh move.
    /// </summary>
    private void OnWindowArrival()
    {
        windowTween.Kill();
        windowTween = null;

        
        if (isShowingWindow == false)
        {
            m_settings.finishedTechnique.Resolve(SYNC_MESSAGE);
            return;
        }
        
        skeletonAnim.timeScale = 1;
        
        TrackEntry trackEntry = null;
        switch (m_action)
        {
            case StealDeckAction.Steal:
                trackEntry = skeletonAnim.AnimationState.SetAnimation(0, m_settings.dropAnim, false);
                break;
            case StealDeckAction.Return:
                trackEntry = skeletonAnim.AnimationState.SetAnimation(0, retrieveAnim, false);
                break;
            case StealDeckAction.Swap:
                skeletonAnim.AnimationState.SetAnimation(0, retrieveAnim, false);
                // For a swap the drop is queued after retrieve, so trackEntry completes only when
                // both have played.
                trackEntry = skeletonAnim.AnimationState.AddAnimation(0, m_settings.dropAnim, false, 0);
                break;
        }

        // Reached only for Nothing, which hides the window straight away.
        if (trackEntry == null)
        {
            HideWindow();
            return;
        }

        trackEntry.Complete += OnComplete;
    }
    
    private void OnComplete(TrackEntry trackEntry)
    {
        HideWindow();
    }
}
