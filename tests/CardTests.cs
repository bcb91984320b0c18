/*
 * Tests of the card deck model: a fresh 52-card deck whose ids, suits and values agree, stack
 * constraints rigged into a deck and judged against it, card marks kept through a save and load,
 * and a technique view posing Spine skeletons from its settings asset. Each test starts from its
 * own new deck via FreshDeck. Multi builds a combined constraint the way an authored ref would,
 * through a Function-mode StackConstraintsRef. Saving uses the SaveSystem begin/end bracket around
 * a CardsVar, and the view test sets private fields while the object is inactive.
 */
using System.Collections.Generic;
using System.Reflection;
using Spine;
using Spine.Unity;
using UnityEngine;
using Xunit;
using Animation = Spine.Animation;

[Collection("Engine")]
public class CardTests
{
    static Cards FreshDeck()
    {
        var deck = new Cards();
        deck.FreshDeck(false);
        return deck;
    }

    /// <summary>
    /// Each read builds a new constraint, so no test shares a constraint object with another.
    /// </summary>
    static CardConstraint Aces => new CardConstraint(CardValue.Ace);

    // A multi constraint as a director authors it: a ref whose function combines two refs.
    static StackConstraints Multi(StackConstraints a, StackConstraints b)
    {
        // Each part is wrapped as a Constant ref, so the function receives refs as its parameters,
        // as authored data supplies them.
        StackConstraintsRef Const(StackConstraints s) => new StackConstraintsRef { _mode = RefMode.Constant, _constant = s };
        var func = new StackConstraintsFunc { name = "Create/Multi Stack Constraint", parameters = new object[] { Const(a), Const(b) } };
        // Reading value on the Function-mode ref gives the combined constraint.
        return new StackConstraintsRef { _mode = RefMode.Function, _func = func }.value;
    }

    [Fact]
    public void FreshDeckHolds52CardsWhoseIdSuitAndValueAgree()
    {
        var deck = FreshDeck();

        Assert.Equal(Cards.c_cardsInDeck, deck.Count);
        var ids = new HashSet<int>();
        foreach (var card in deck)
        {
            // HashSet.Add returns false for an id already seen, so every id in the deck must be
            // unique.
            Assert.True(ids.Add(card.id));
            Assert.True(card.HasValidID);
            // The suit and value read from the id build the same card again.
            Assert.Equal(card.id, new Card(card.value, card.suit).id);
            Assert.Equal(card.valueIndex, Cards.CardValueToCardValueIndex(card.value));
            Assert.Equal(card.suit, Cards.SuitIndexToSuit(Cards.SuitToSuitIndex(card.suit)));
        }
        // Four suits of 13 and thirteen values of 4 account for all 52 cards.
        Assert.All(deck.suitCounts, n => Assert.Equal(13, n));
        Assert.All(deck.valueCounts, n => Assert.Equal(4, n));
        Assert.Equal(0, deck.duplicateCount);
    }

    [Fact]
    public void AStackConstraintIsRiggedIntoAFreshDeckAndCountsOnlyTrackedCardsWhenAsked()
    {
        var deck = FreshDeck();
        // Four players, the second player's two cards must be aces: places 1 and 5 from the top.
        StackConstraints stack = new HandOfKindConstraint(4, 1, 2, Aces);

        // The unshuffled fresh deck does not already meet the constraint, so the true result after
        // rigging is earned.
        Assert.False(stack.IsSatisfiedBy(deck));
        Assert.True(stack.TrySatisfaction(deck));
        Assert.True(stack.IsSatisfiedBy(deck));
        Assert.Equal(CardValue.Ace, deck[1, true].value);
        Assert.Equal(CardValue.Ace, deck[5, true].value);
        // Rigging reorders the deck and neither adds nor drops any cards.
        Assert.Equal(Cards.c_cardsInDeck, deck.Count);

        // With a state, only cards carrying it count.
        Assert.False(stack.IsSatisfiedBy(deck, CardState.Tracked));
        // Marking the stack's depth as tracked makes the same cards count when only tracked cards
        // are considered.
        deck.Track(stack.StackDepth);
        Assert.True(stack.IsSatisfiedBy(deck, CardState.Tracked));
    }

    [Fact]
    public void AMultiConstraintNeedsBothOfItsConstraintsAtEveryPlace()
    {
        var deck = FreshDeck();
        var redOrSpade = new CardConstraint(CardValue.All, Suit.Hearts | Suit.Spades);
        // With 2 players and seat 0, the seat's cards are every second card: places 0 and 2. With
        // 4 players and seat 1, as above, they are places 1 and 5.
        var multi = Multi(new HandOfKindConstraint(2, 0, 2, Aces), new HandOfKindConstraint(2, 0, 2, redOrSpade));

        Assert.False(multi.IsSatisfiedBy(deck));
        Assert.True(multi.TrySatisfaction(deck));
        Assert.True(multi.IsSatisfiedBy(deck));
        foreach (var place in new[] { 0, 2 })
        {
            Assert.Equal(CardValue.Ace, deck[place, true].value);
            // The suit is a bit flag, so a non-zero AND with Hearts|Spades means the card is one
            // of those suits.
            Assert.NotEqual(0, (int)(deck[place, true].suit & (Suit.Hearts | Suit.Spades)));
        }

        // No card is both an ace and a king, so the rig fails and the deck never satisfies it.
        var impossible = Multi(new HandOfKindConstraint(2, 0, 2, Aces), new HandOfKindConstraint(2, 0, 2, new CardConstraint(CardValue.King)));
        var other = FreshDeck();
        Assert.False(impossible.TrySatisfaction(other));
        Assert.False(impossible.IsSatisfiedBy(other));
    }

    [Fact]
    public void BentDaubedAndPaintedCardsKeepTheirMarksThroughSaveAndLoad()
    {
        EngineLoop.Reset();
        var deck = FreshDeck();
        deck[0].BendForwards();
        deck[1].MarkDaubCard(Daub.BlackTopLeft);
        // Marked points are flags, so two points are stored together in one value.
        deck[2].markedPoints = CardMarkingData.Points.Point02 | CardMarkingData.Points.Point05;
        var saved = ScriptableObject.CreateInstance<CardsVar>();
        saved.name = "Card Tests Deck";
        saved.value = deck;

        SaveSystem.BeginSave("card-tests");
        saved.Save();
        SaveSystem.EndSave("card-tests");

        var loaded = ScriptableObject.CreateInstance<CardsVar>();
        // The loaded var uses the saved var's name, and its empty Cards is filled from what was
        // saved.
        loaded.name = saved.name;
        loaded.value = new Cards();
        SaveSystem.BeginLoad("card-tests");
        // The load callback applies the text only when the read succeeds.
        loaded.Load((text, ok) => { if (ok) loaded.OnLoadComplete(text); });
        SaveSystem.EndLoad("card-tests");

        var cards = loaded.value;
        Assert.Equal(Cards.c_cardsInDeck, cards.Count);
        Assert.True(cards[0].isBentForwards);
        Assert.Equal(Daub.BlackTopLeft, cards[1].DaubMark);
        Assert.True(cards[1].isDaubedCorrectly);
        Assert.Equal(CardMarkingData.Points.Point02 | CardMarkingData.Points.Point05, cards[2].markedPoints);
        // Each kind of mark is counted on its own: one forward-bent card and one painted card.
        Assert.Equal(1, cards.bentForwardCount);
        Assert.Equal(1, cards.paintedCount);

        // The loaded bend is judged by the rule asking for aces of hearts bent forwards.
        var rule = new BentCardsData();
        rule.bendData.Add(new BentCardsData.ToBendInformation { toBend = BentCardsData.ToBend.Both, values = CardValue.Ace, suits = Suit.Hearts, bend = Bend.BentForwards });
        Assert.True(rule.IsCardBentCorrectly(cards[0]));
        // The same rule rejects cards[13], so it does not pass every card.
        Assert.False(rule.IsCardBentCorrectly(cards[13]));
    }

    [Fact]
    public void ATechniquesViewPosesItsSkeletonsFromItsSettings()
    {
        EngineLoop.Reset();
        // The skeleton data has a root bone and four one-second animations; hand/wipe is not named
        // in the settings.
        var data = new SkeletonData { Name = "table wipe" };
        data.AddBone("root");
        foreach (var name in new[] { "hand/enter", "body/enter", "front/enter", "hand/wipe" })
            data.Animations.Add(new Animation(name, 1f));
        var asset = SkeletonDataAsset.CreateRuntimeInstance(data);

        var settings = ScriptableObject.CreateInstance<TableWipeSettings>();
        settings.enterAnim = "hand/enter";
        settings.bodyEnterAnim = "body/enter";
        settings.frontHandEnterAnim = "front/enter";

        var go = new GameObject("Table Wipe View");
        go.SetActive(false);
        var view = go.AddComponent<TableWipeViewInitialiser>();
        var toHide = new GameObject("Prompt");
        SkeletonAnimation Skeleton(string name)
        {
            var s = new GameObject(name).AddComponent<SkeletonAnimation>();
            s.skeletonDataAsset = asset;
            return s;
        }
        var hand = Skeleton("hand");
        var body = Skeleton("body");
        var front = Skeleton("front");
        void Set(string field, object value) => typeof(TableWipeViewInitialiser).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(view, value);
        Set("m_settings", settings);
        Set("handSkeleton", hand);
        Set("bodySkeleton", body);
        Set("frontHandSkeleton", front);
        Set("toDeactivate", new[] { toHide });

        go.SetActive(true);
        EngineLoop.RunFrame(0.1f);

        Assert.Equal("hand/enter", hand.AnimationState.GetCurrent(0).Animation.Name);
        Assert.Equal("body/enter", body.AnimationState.GetCurrent(0).Animation.Name);
        Assert.Equal("front/enter", front.AnimationState.GetCurrent(0).Animation.Name);
        // A timeScale of 0 holds the hand on its enter pose.
        Assert.Equal(0f, hand.timeScale);
        Assert.False(toHide.activeSelf);
    }
}
