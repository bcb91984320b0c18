using Spine.Unity;
using UnityEngine;

[CreateAssetMenu(menuName = "Technique Settings/Fingers", fileName = "Fingers Settings")]
public class FingersSettings : SettingsHolder
{
    public TechniquePhaseController _techPhaseController;
    public SuitVar _suit;
    public CardValueVar _card;
    public StringVar _objectiveText;
    public Spine.Unity.SkeletonAnimation _cardsSkeletonAnim;
    public Sprite[] _suitsIcons;

    [Space]
    [Header("Animations")]
    [SpineAnimation(dataField = nameof(_cardsSkeletonAnim))] public string _cardCountAnims; // When cards are first dealt to set how many cards there are
    [SpineAnimation(dataField = nameof(_cardsSkeletonAnim))] public string _selectAnims; // When you select a card
    [SpineAnimation(dataField = nameof(_cardsSkeletonAnim))] public string _playAnims; // If you deselect all, or play a card
    [Space]
    [SpineAnimation(dataField = nameof(_cardsSkeletonAnim))] public string _neutralAnim; // Neutral signal

    [Header("Skins")]
    [SpineSkin(dataField = nameof(_cardsSkeletonAnim))] public string[] _signalSkins; // When signaling you get this skin

    /// <summary>
    /// The second card skeleton and its shadow are paired: each animation below has a matching
    /// shadow animation that should be set together with it.
    /// </summary>
    public Spine.Unity.SkeletonAnimation _secondCardsSkeletonAnim;
    public Spine.Unity.SkeletonAnimation _secondCardsShadowSkeletonAnim;

    [Space]
    [Header("Animations")]
    [SpineAnimation(dataField = nameof(_secondCardsSkeletonAnim))] public string _cardStartAnim; // When second card skeleton enables to play.
    [SpineAnimation(dataField = nameof(_secondCardsSkeletonAnim))] public string _cardDropStartAnim; // When card drop starts.
    [SpineAnimation(dataField = nameof(_secondCardsSkeletonAnim))] public string _cardDropEndAnim; // When card drop ends.
    [SpineAnimation(dataField = nameof(_secondCardsSkeletonAnim))] public string _cardPutDownStartAnim; // When card put down starts.
    [SpineAnimation(dataField = nameof(_secondCardsSkeletonAnim))] public string _cardPutDownEndAnim; // When card put down ends.
    [SpineAnimation(dataField = nameof(_secondCardsSkeletonAnim))] public string _cardSlideForwardStartAnim; // When card slide forward starts.
    [SpineAnimation(dataField = nameof(_secondCardsSkeletonAnim))] public string _cardSlideForwardEndAnim; // When card slide forward ends.
    [SpineAnimation(dataField = nameof(_secondCardsSkeletonAnim))] public string _cardTossStartAnim; // When card toss starts.
    [SpineAnimation(dataField = nameof(_secondCardsSkeletonAnim))] public string _cardTossEndAnim; // When card toss ends.

    [Space]
    [SpineAnimation(dataField = nameof(_secondCardsShadowSkeletonAnim))] public string _cardStartShadowAnim; // When second card shadow skeleton enables to play.
    [SpineAnimation(dataField = nameof(_secondCardsShadowSkeletonAnim))] public string _cardDropStartShadowAnim; // When card drop starts.
    [SpineAnimation(dataField = nameof(_secondCardsShadowSkeletonAnim))] public string _cardDropEndShadowAnim; // When card drop ends.
    [SpineAnimation(dataField = nameof(_secondCardsShadowSkeletonAnim))] public string _cardPutDownStartShadowAnim; // When card put down starts.
    [SpineAnimation(dataField = nameof(_secondCardsShadowSkeletonAnim))] public string _cardPutDownEndShadowAnim; // When card put down ends.
    [SpineAnimation(dataField = nameof(_secondCardsShadowSkeletonAnim))] public string _cardSlideForwardStartShadowAnim; // When card slide forward starts.
    [SpineAnimation(dataField = nameof(_secondCardsShadowSkeletonAnim))] public string _cardSlideForwardEndShadowAnim; // When card slide forward ends.
    [SpineAnimation(dataField = nameof(_secondCardsShadowSkeletonAnim))] public string _cardTossStartShadowAnim; // When card toss starts.
    [SpineAnimation(dataField = nameof(_secondCardsShadowSkeletonAnim))] public string _cardTossEndShadowAnim; // When card toss ends.

    [Space]
    [Header("Skins")]
    [SpineSkin(dataField = nameof(_secondCardsSkeletonAnim))] public string[] _signalDropSkins; // When sending your cards you get this skin
}
