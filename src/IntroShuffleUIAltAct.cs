using DG.Tweening;
using Fentafen.Audio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Goal-panel teaching scene: slides the stack UI in, flies the tracked cards up to it and back, or
/// rotates the bottom cards by an offset. Each run sets enabled and clears it when its coroutine
/// ends.
/// </summary>
public class IntroShuffleUIAltAct : Technique
{
    [SerializeField]
    private TechniquePhaseController techPhaseController;
    [InspectorButton(nameof(DebugRun)),InspectorButton(nameof(DebugRunWithOffset))]
    [SerializeField]
    private IntroShuffleUISettings m_settings;

    [Header("Settings")]
    [SerializeField]
    private UICardDeckDisplay m_bottomUiDisplay;
    [SerializeField]
    private HandStackUIController m_handStackUI;
    [SerializeField]
    private bool m_keepHandStackUIShown;

    [Header("Sfx")]
    [SerializeField]
    private SoundEffect m_BottomToTopSfx;
    [SerializeField]
    private SoundEffect m_TopToBottomSfx;
    [SerializeField]
    private SoundEffect m_ReorderSfx;

    private CardsVar m_cards;
    private StackConstraints m_stack;

    public override string TechniqueName => "Shuffle UI Intro";
    public bool KeepHandStackUIShown { get => m_keepHandStackUIShown; set => m_keepHandStackUIShown = value; }

    /// <summary>
    /// Debug entry that builds a fresh deck, applies a hand-of-kind constraint for aces and tracks
    /// the stack depth before running.
    /// </summary>
    public void DebugRun()
    {
        m_settings.m_debugDeck.value.FreshDeck(true);
        StackConstraints stack = new HandOfKindConstraint(5, 2, 2, new CardConstraint(CardValue.Ace, Suit.All));
        stack.TrySatisfaction(m_settings.m_debugDeck, true);
        m_settings.m_debugDeck.value.Track(stack.StackDepth, true);

        Run(m_settings.m_debugDeck, stack);
    }

    /// <summary>
    /// Debug entry for the offset path; a depth-5 diamond-ace stack rotated by 3 positions.
    /// </summary>
    public void DebugRunWithOffset()
    {
        m_settings.m_debugDeck.value.FreshDeck(true);
        StackConstraints stack = new IndexedStackWithCustomDepthConstraint(0, new CardConstraint(CardValue.Ace, Suit.Diamonds), 5);
        stack.TrySatisfaction(m_settings.m_debugDeck, true);
        m_settings.m_debugDeck.value.Track(1, true);
        RunWithOffset(m_settings.m_debugDeck, stack, 3);
    }

    public void Run(CardsVar deck, StackConstraints stack)
    {
        enabled = true;
        m_cards = deck;
        m_stack = stack;
        
        //Run the stack constraints logic:
        m_handStackUI.Initialise(stack, false, ConstraintDisplayMode.Normal, false, FocussedPlayer.None, HandStackUIController.FocusType.Tint, true);

        //Setup the UI cards:
        m_bottomUiDisplay.SetupDisplay(m_cards);

        StartCoroutine(ToTopUIAndBack());
    }

    public void RunWithOffset(CardsVar deck, StackConstraints stack, int offset)
    {
        enabled = true;
        m_cards = deck;
        m_stack = stack;

        //Run the stack constraints logic:
        m_handStackUI.Initialise(stack, false, ConstraintDisplayMode.Normal, false, FocussedPlayer.None, HandStackUIController.FocusType.Tint, true);

        //Setup the UI cards:
        m_bottomUiDisplay.SetupDisplay(m_cards);

        StartCoroutine(WithOffset(offset));
    }

    /// <summary>
    /// Puts the goal panel at its resting place, shown when kept shown and off screen otherwise, if
    /// the scene is disabled mid-run.
    /// </summary>
    protected override void _OnDisable()
    {
        m_settings.m_handStackUIInset.value = m_keepHandStackUIShown ? 0 : -200;
    }

    private IEnumerator ToTopUIAndBack()
    {
        //Slide the stack constraints UI in into the screen:
        m_settings.m_handStackUIInset.value = -200;
        yield return techPhaseController.CompletedPhase("start");

        // Tweens the shared FloatVar from its current value to 0 over m_topMovementSpeed seconds;
        // the panel layout reads this inset.
        Tween vTween = DOTween.To(value => m_settings.m_handStackUIInset.value = value, m_settings.m_handStackUIInset, 0, m_settings.m_topMovementSpeed);
        yield return new DOTweenCYInstruction.WaitForCompletion(vTween);

        //Indicate to the GoalUI the player can push their cards to the top
        yield return techPhaseController.CompletedPhase("show-top");

        // Both position lists are captured before any move, so the return trip goes back to where
        // the cards began.
        List<Vector3> topUIPlacements = m_handStackUI.GetCardPlacements();
        List<Vector3> originalPositions = m_bottomUiDisplay.GetCardsPositions(m_stack.StackDepth);

        ObjectExtensions.Ref(m_BottomToTopSfx)?.Play();
        //Then at the same time, the bottom card from the bottom deck flies to the first card from the stack 
        yield return StartCoroutine(m_bottomUiDisplay.MoveCards(topUIPlacements, m_settings.m_cardMoveSpeed, m_settings.topScale, false));
        yield return techPhaseController.CompletedPhase("cards-up");

        ObjectExtensions.Ref(m_TopToBottomSfx)?.Play();
        // The trailing true flag is passed only on the return move.
        yield return StartCoroutine(m_bottomUiDisplay.MoveCards(originalPositions, m_settings.m_cardMoveSpeed, m_settings.bottomScale, true));

        // When the panel is kept shown, the inset stays at 0 and the scene ends with the goal UI
        // on screen.
        if (!m_keepHandStackUIShown)
        {
            // Then the stack constraint UI flies back out of the screen
            vTween = DOTween.To(value => m_settings.m_handStackUIInset.value = value, m_settings.m_handStackUIInset, -200, m_settings.m_topMovementSpeed);
            yield return new DOTweenCYInstruction.WaitForCompletion(vTween);
        }
        
        //Indicate to the GoalUI the player has fully cycled all the different positions
        yield return techPhaseController.CompletedPhase("end");
        enabled = false;
    }

    private IEnumerator WithOffset(int offset)
    {
        var bottomUITransforms = m_bottomUiDisplay.GetTransforms();
        var swapPositions = new List<Vector3>();

        // Gathers the destination of each tracked slot shifted by offset, wrapping past the last
        // card. With 8 cards, offset 3 and depth 5, slots 3..7 are read.
        for (int i = offset; i < offset + m_stack.StackDepth; i++)//Go through each position
        {
            int dest = i;
            if (dest >= bottomUITransforms.Count)//Wrap around
                dest -= bottomUITransforms.Count;

            var pos = bottomUITransforms[dest].localPosition;
            // Z is dropped so every card moves in the display plane.
            swapPositions.Add(new Vector3(pos.x, pos.y, 0));            
        }

        var coroutines = new List<IEnumerator>();
        for (int i = offset; i < offset + m_stack.StackDepth; i++)//Go through each position
        {
            int dest = i;
            // Wrapping here uses swapPositions.Count, which equals the stack depth, not the card
            // count. Card i goes to swapPositions[i - depth] once i reaches the depth; with depth
            // 5, offset 3, cards 3,4 go to entries 3,4 and cards 5,6,7 to entries 0,1,2.
            if(dest >= swapPositions.Count)//Wrap around
                dest -= swapPositions.Count;

            coroutines.Add(m_bottomUiDisplay.MoveCard(i, swapPositions[dest], m_settings.m_cardMoveSpeed, m_settings.bottomScale, true));
        }

        // The move coroutines run one after another, each finishing before the next starts.
        foreach (var carousel in coroutines)
        {
            yield return carousel;
        }

        enabled = false;
    }
}
