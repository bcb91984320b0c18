/*
 * Shows a preview of a five-card deal on a Spine card skeleton, started by the serialized game
 * event or the inspector button. Run builds a display skin from the player's character skin and
 * the neutral skin, and hides the main and first-stage UI. It then deals five cards from a fresh
 * deck and points four fanned attachments and the top-card attachment at each card's atlas region.
 * OnDisable shows the UI again.
 */
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;

public class FingersPreviewAct : MonoBehaviour, IGameEventListener
{
    private const string TOP_CARD_SLOT_NAME = "TopCard";
    private const string TOP_CARD_ATTACHMENT_NAME = "TopCard";

    [SerializeField, InspectorButton(nameof(Run))] GameEvent previewEvent;

    [SerializeField] Spine.Unity.SkeletonAnimation _cardsSkeletonAnim;
    [SerializeField, SpineSkin(dataField = nameof(_cardsSkeletonAnim))] string _neutralSkin;
    [SerializeField, SpineAnimation(dataField = nameof(_cardsSkeletonAnim))] string _neutralAnim;

    [SerializeField] GameObject _firstScreen;
    [SerializeField] GameObject _mainUI;
    [SerializeField] GameObject _firstStageUI;
    [SerializeField] GameObject _secondScreen;
    [SerializeField] UnityEngine.UI.Image _suitIndicator;

    /// <summary>
    /// Used in step with attachmentNames: index i in each names one fanned card position, so both
    /// arrays must stay the same length and order.
    /// </summary>
    readonly string[] slotNames = new string[] { "Common/cardblank0",
        "Common/cardblank1", "Common/cardblank2", "Common/cardblank3", "Common/cardblank4",
        "Common/cardblank5", "Common/cardblank6", "Common/cardblank7"};

    readonly string[] attachmentNames = new string[] { "Card 0", "Card 1", "Card 2", "Card 3", "Card 4", "Card 5",
        "Card 6", "Card 7"};

    Spine.AnimationState _cardsAnimState => _cardsSkeletonAnim.AnimationState;

    private void OnEnable()
    {
        previewEvent.RegisterListener(this);
    }

    private void OnDisable()
    {
        previewEvent.UnregisterListener(this);
        // Shows again the UI that Run hides.
        _mainUI.SetActive(true);
        _firstStageUI.SetActive(true);
    }

    public void OnEventRaised(GameEvent raisedEvent)
    {
        Run();
    }

    public void Run()
    {
        // Stops coroutines left from an earlier run so they cannot alter the skeleton afterwards.
        StopAllCoroutines();

        _firstScreen.SetActive(true);
        _secondScreen.SetActive(false);

        var CardSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", _cardsSkeletonAnim.Skeleton);

        _cardsSkeletonAnim.Skeleton.SetSkin(new Spine.Skin("displaySkin"));

        var skeleton = _cardsSkeletonAnim.Skeleton;

        skeleton.Skin.Clear();
        skeleton.Skin.AddAttachments(CardSkin);
        // The neutral skin is added after the character skin, so where both define the same slot
        // and name, the neutral attachment is kept.
        skeleton.Skin.AddAttachments(_cardsSkeletonAnim.Skeleton.Data.FindSkin(_neutralSkin));

        // Resetting slots and the cache makes the skeleton use the new skin's attachments.
        skeleton.SetSlotsToSetupPose();
        skeleton.UpdateCache();

        _cardsSkeletonAnim.AnimationState.Apply(skeleton);

        ButtonPromptUIManager.Hide();

        _mainUI.SetActive(false);
        _firstStageUI.SetActive(false);

        _suitIndicator.enabled = false;

        var deck = new Cards();
        deck.FreshDeck();

        var newCards = new Cards();
        deck.DealTo(newCards, 5);

        // First Cards
        _cardsAnimState.SetAnimation(0, _neutralAnim, loop: false);
        skeleton = _cardsSkeletonAnim.Skeleton;

        // Stops one short: with five cards, i runs 0 to 3 for the fan, and card 4 goes to the
        // top-card slot below.
        for (int i = 0; i < newCards.Count - 1; i++)
        {
            skeleton.Skin.GetAttachment(slotNames[i], attachmentNames[i], skeleton)
                .SetRegion(CardAtlasRegions.instance[newCards[i]], true);
        }

        // Extract last card
        skeleton.Skin.GetAttachment(TOP_CARD_SLOT_NAME, TOP_CARD_ATTACHMENT_NAME, skeleton)
            .SetRegion(CardAtlasRegions.instance[newCards[newCards.Count - 1]], true);

        // Applied again so the changed regions show right away.
        skeleton.SetSlotsToSetupPose();
        skeleton.UpdateCache();

        _cardsSkeletonAnim.AnimationState.Apply(skeleton);
    }
}
