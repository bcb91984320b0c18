/*
 * Runs an interactive false shuffle in which the player moves cards from the right hand's deck to
 * the left hand's pile, one at a time or in random packs of 9 to 14, shown on two Spine hand
 * skeletons. Run copies the deck, resets the progress counter m_cardShuffleIndex and hooks
 * SkinLeftUpdate and SkinRightUpdate to every skeleton update, so both piles are rebuilt each
 * frame from that counter. ShuffleSequence polls input and starts SingleCardShuffle or
 * PackCardShuffle, which rearrange the deck at the transfer event and report a phase. EndTechnique
 * stops both coroutines, and FinishEndingCinematics completes any remaining transfer, raises
 * feedback and disables the component.
 */
using System;
using System.Collections;
using DG.Tweening;
using Spine;
using Spine.Unity;
using Spine.Unity.AttachmentTools;
using UnityEngine;
using UnityEngine.Serialization;
using Event = Spine.Event;

public class BabyFalseShuffleAct : Technique, IGameEventListener
{
	private const int SWIPE_COUNT = 4;
	
	/// <summary>
	/// The inspector button calls DebugRun, which builds a test deck from these settings.
	/// </summary>
	[InspectorButton(nameof(DebugRun), typeof(BabyFalseShuffleAct))]
	[SerializeField] private BabyFalseShuffleSettings m_settings;

	[Header("Skeletons")]
	[SerializeField] private SkeletonAnimation m_leftHandSkeleton;
	[SerializeField] private SkeletonAnimation m_rightHandSkeleton;

	[Header("Interactions")]
	[SerializeField] private ShuffleInputMap m_input;

	[Header("Settings")]
	[SerializeField] private bool m_tutorial;
	[SerializeField] private UICardDeckDisplay m_deckDisplay;

	/// <summary>
	/// Captured once in _OnEnable, so the input scheme stays fixed for the whole run even if the
	/// active device changes later.
	/// </summary>
	private bool m_controllerInputDevice;
	private CardsVar m_deck;
	/// <summary>
	/// Snapshot of the deck order taken in Run; card faces are read from it by index, so they
	/// follow the starting positions while ShuffleFrontDeck rearranges m_deck.
	/// </summary>
	private Cards m_displayDeck;
	/// <summary>
	/// Display-deck index of the card drawn on the left pile's top group; set to the first card of
	/// the latest transfer.
	/// </summary>
	private int m_lastCardIndex;
	/// <summary>
	/// Display-deck index one past the latest transfer (index + 1 or index + pack); SkinRightUpdate
	/// draws it on the right hand's top groups and drops one group once it passes the deck's end.
	/// </summary>
	private int m_nextRightCardIndex;
	private int m_lastRightCardIndex;
	/// <summary>
	/// Number of cards transferred so far, from 0 to the deck's Count; mirrored into the deck's
	/// cardIndex and read by both skin updates, the end check and feedback.
	/// </summary>
	private int m_cardShuffleIndex;
	private bool m_trackedCardDisplay;
	/// <summary>
	/// Set when a shuffle reaches the last card and plays the alternate drop animations;
	/// FinishEndingCinematics then skips its own drop and feedback.
	/// </summary>
	private bool m_endAnimationPlayed;
	private Skin m_playerSkin;
	private Coroutine m_shuffleSequence;
	private Coroutine m_shuffleMove;

	// Skins
	private readonly string[] m_leftSlotName =
	{
		"Cards 1-4",
		"Cards 5-8",
		"Cards 9-12",
		"Cards 13-16",
		"Cards 17-20",
		"Cards 21-24",
		"Cards 25-28",
		"Cards 29-32",
		"Cards 33-36",
		"Cards 37-40",
		"Cards 41-44",
		"Cards 45-48",
		"Cards 49-51",
	};

	private readonly string[] m_rightSlotName =
	{
		"Cards 1-4",
		"Cards 5-8",
		"Cards 9-12",
		"Cards 13-16",
		"Cards 17-20",
		"Cards 21-24",
		"Cards 25-28",
		"Cards 29-32",
		"Cards 33-36",
		"Cards 37-40",
		"Cards 41-44",
		"Cards 45-48",
		"Cards 49-52",
	};

	private readonly string m_attachmentName = "Back";

	public override string TechniqueName => "BabyFalseShuffle";
	public bool TutorialRun
	{
		get => m_tutorial;
		set => m_tutorial = value;
	}

	private Spine.AnimationState m_leftHandAnimState => m_leftHandSkeleton.AnimationState;
	private Spine.AnimationState m_rightHandAnimState => m_rightHandSkeleton.AnimationState;

	private void DebugRun()
	{
		// Builds a fresh test deck, swaps its first ace into the last position and marks that card
		// Tracked, so the tracked card sits at the bottom of the deck.
		m_settings.m_testDeckRef.value.FreshDeck(true);
		for (int i = 0; i < m_settings.m_testDeckRef.value.Count; i++)
		{
			if (m_settings.m_testDeckRef.value[i, false].value == CardValue.Ace)
			{
				var oldCard = m_settings.m_testDeckRef.value[m_settings.m_testDeckRef.value.Count - 1, false];
				m_settings.m_testDeckRef.value[m_settings.m_testDeckRef.value.Count - 1, false] = m_settings.m_testDeckRef.value[i, false];
				m_settings.m_testDeckRef.value[i, false] = oldCard;
				break;
			}
		}

		m_settings.m_testDeckRef.value[m_settings.m_testDeckRef.value.Count - 1, false].SetState(CardState.Tracked);
		Run(m_settings.m_testDeckRef);
	}

	protected override void _OnEnable()
	{
		base._OnEnable();

		m_controllerInputDevice = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
		// Registration lets the exit event call OnEventRaised, which ends the technique;
		// _OnDisable undoes it.
		m_settings.exitTechnique.RegisterListener(this);
		preventRightButtonDisplayVar.value = false;
	}

	protected override void _OnDisable()
	{
		base._OnDisable();
		m_settings.exitTechnique.UnregisterListener(this);
	}

	public void Run(CardsVar cards)
	{
		enabled = true;

		m_deck = cards;
		m_displayDeck = new Cards();
		// The display deck is filled position by position from the live deck, so it keeps the
		// starting order after m_deck is shuffled.
		m_displayDeck.FreshDeck(false);
		for (int i = 0; i < m_deck.value.Count; i++)
		{
			m_displayDeck[i, false] = cards.value[i, false];
		}

		m_cardShuffleIndex = 0;
		m_deck.value.cardIndex = m_cardShuffleIndex;
		m_deck.value.cardIndex = 0;
		m_lastCardIndex = 0;
		m_nextRightCardIndex = 0;
		m_lastRightCardIndex = 0;
		m_trackedCardDisplay = true;
		m_endAnimationPlayed = false;
		m_deckDisplay.ClearDisplay();
		m_deckDisplay.SetupDisplay(m_deck);

		m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_rightHandSkeleton.Skeleton);
		// Each hand gets its own empty skin, which the update handlers clear and refill every
		// frame.
		m_leftHandSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
		// Removing before adding keeps repeated Run calls from attaching the handler twice.
		m_leftHandSkeleton.UpdateComplete -= SkinLeftUpdate;
		m_leftHandSkeleton.UpdateComplete += SkinLeftUpdate;
		m_rightHandSkeleton.Skeleton.SetSkin(new Skin("displaySkin"));
		m_rightHandSkeleton.UpdateComplete -= SkinRightUpdate;
		m_rightHandSkeleton.UpdateComplete += SkinRightUpdate;

		preventRightButtonDisplayVar.value = false;
		// The handle is kept so EndTechnique can stop the sequence.
		m_shuffleSequence = StartCoroutine(ShuffleSequence());
		m_input.Activate();
	}

	/// <summary>
	/// Rebuilds the left pile after each skeleton update, adding stacked card skins from the end of
	/// m_cardsLeftSkin backwards as progress grows. With 52 cards, 13 skins and 20 moved: 20/52 ≈
	/// 0.385, times 13 is 5.0, ceil 5 minus 1 gives skinSwitches 4, so skins 12 down to 8 are added
	/// and card m_lastCardIndex's face goes on slot 8, "Cards 33-36".
	/// </summary>
	private void SkinLeftUpdate(ISkeletonAnimation animated)
	{
		Skeleton skeleton = m_leftHandSkeleton.Skeleton;

		int cardCount = m_deck.value.Count;
		skeleton.Skin.Clear();

		int maxSkinSwitches = m_settings.m_cardsLeftSkin.Length;
		int skinSwitches = Mathf.CeilToInt(maxSkinSwitches * Mathf.InverseLerp(0, cardCount, m_cardShuffleIndex)) - 1;
		// No cards moved shows the empty-hand skin; the last card or beyond shows every skin.
		if (m_cardShuffleIndex <= 0)
		{
			skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_leftEmptySkin));
		}
		else if (m_cardShuffleIndex >= m_deck.value.Count - 1)
		{
			for (int i = 0; i < m_settings.m_cardsLeftSkin.Length; i++)
			{
				skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftSkin[m_settings.m_cardsLeftSkin.Length - 1 - i]));
			}
		}
		else
		{
			for (int i = 0; i <= skinSwitches; i++)
			{
				skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsLeftSkin[maxSkinSwitches - 1 - i]));
			}
		}

		//NOTE: Visual Representation curated for Cardlength of 52 and MaxSkinSwitches of 13.
		if (m_cardShuffleIndex != 0)
		{
			// At zero progress skinSwitches is -1, so the guard above also keeps this slot index
			// inside the array.
			Attachment attachement = skeleton.Skin.GetAttachment(m_leftSlotName[maxSkinSwitches - 1 - skinSwitches], m_attachmentName, skeleton);
			attachement.SetRegion(CardAtlasRegions.instance[m_displayDeck[m_lastCardIndex, false]], true);
		}

		// Slots are reset so attachments resolve from the rebuilt skin, then the current animation
		// is reapplied over them.
		skeleton.SetSlotsToSetupPose();
		m_leftHandAnimState.Apply(skeleton);
	}

	/// <summary>
	/// Rebuilds the right hand: the player skin first, then card skins that shrink as progress
	/// grows. With 52 cards, 13 skins and 20 moved: 20/51 ≈ 0.392, times 13 is 5.1, ceil 6 minus 1
	/// gives skinSwitches 5 and amount 13 - 1 - 4 = 8, so skins 12 down to 4 are added, slots 12
	/// down to 5 show card m_nextRightCardIndex and slot 4, "Cards 17-20", shows
	/// m_lastRightCardIndex.
	/// </summary>
	private void SkinRightUpdate(ISkeletonAnimation animated)
	{
		Skeleton skeleton = m_rightHandSkeleton.Skeleton;

		// Dividing by Count - 1 lets the last card index reach the full ratio of 1.
		int cardCount = m_deck.value.Count - 1;
		skeleton.Skin.Clear();
		skeleton.Skin.AddAttachments(m_playerSkin);

		int maxSkinSwitches = m_settings.m_cardsRightSkin.Length;
		int skinSwitches = Mathf.CeilToInt(maxSkinSwitches * Mathf.InverseLerp(0, cardCount, m_cardShuffleIndex)) - 1;
		skinSwitches = Mathf.Clamp(skinSwitches, 0, maxSkinSwitches - 1);
		// Before any transfer the right hand holds every card skin; once the whole deck is moved
		// it shows only the empty skin and no faces.
		if (m_cardShuffleIndex <= 0)
		{
			for (int i = 0; i < m_settings.m_cardsRightSkin.Length; i++)
			{
				skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[m_settings.m_cardsRightSkin.Length - 1 - i]));
			}
		}
		else
		{
			if (m_cardShuffleIndex >= m_deck.value.Count)
			{
				skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_rightEmptySkin));
				skeleton.SetSlotsToSetupPose();
				m_rightHandAnimState.Apply(skeleton);
				return;
			}

			int amount = maxSkinSwitches - 1 - (skinSwitches - 1);
			amount = Mathf.Clamp(amount, 0, maxSkinSwitches - 1);

			int changeIndex = 0;
			// Once the next card index passes the deck's end, the top skin (the array's last
			// entry) is left out.
			if (m_nextRightCardIndex >= m_deck.value.Count)
			{
				changeIndex++;
			}
			for (int i = changeIndex; i <= amount; i++)
			{
				skeleton.Skin.AddAttachments(skeleton.Data.FindSkin(m_settings.m_cardsRightSkin[maxSkinSwitches - 1 - i]));
			}
		}

		// Faces are drawn only while cards remain, reusing the same amount as above.
		if (m_cardShuffleIndex <= m_deck.value.Count - 1)
		{
			int amount = maxSkinSwitches - 1 - (skinSwitches - 1);
			amount = Mathf.Clamp(amount, 0, maxSkinSwitches - 1);

			if (m_nextRightCardIndex <= m_deck.value.Count - 1)
			{
				for (int i = 0; i < amount; i++)
				{
					Attachment attachement = skeleton.Skin.GetAttachment(m_rightSlotName[maxSkinSwitches - 1 - i], m_attachmentName, skeleton);
					attachement.SetRegion(CardAtlasRegions.instance[m_displayDeck[m_nextRightCardIndex, false]], true);
				}
			}

			//NOTE: This portion represents the additional attachments for the last attachment being moved higher or more forward.
			Attachment attachement2 = skeleton.Skin.GetAttachment(m_rightSlotName[maxSkinSwitches - 1 - amount], m_attachmentName, skeleton);
			attachement2.SetRegion(CardAtlasRegions.instance[m_displayDeck[m_lastRightCardIndex, false]], true);
		}

		skeleton.SetSlotsToSetupPose();
		m_rightHandAnimState.Apply(skeleton);
	}

	/// <summary>
	/// Polls input once per frame after the "run" phase completes, turning one press into one
	/// shuffle; a latch stops a held gesture from repeating. A transfer runs to completion before
	/// the next poll, and the loop ends when the deck is used up or the final drop animation
	/// played.
	/// </summary>
	private IEnumerator ShuffleSequence()
	{
		suspicionSystem.StartTiming();

		bool press = false;
		// Empty animations and the setup bone pose start both hands from rest.
		m_leftHandAnimState.AddEmptyAnimation(0, 0f, 0f);
		m_rightHandAnimState.AddEmptyAnimation(0, 0f, 0f);

		m_leftHandSkeleton.Skeleton.SetBonesToSetupPose();
		m_rightHandSkeleton.Skeleton.SetBonesToSetupPose();

		yield return m_settings.techPhaseController.CompletedPhase("run");
		preventRightButtonDisplayVar.value = false;

		while (true)
		{
			bool packShuffle = false;
			bool singleShuffle = false;

			if (m_controllerInputDevice)
			{
				// Gamepad: south or swipe down is a pack, north or swipe up a single card; the
				// latch clears on a tap while neither D-pad direction is held.
				if ((!press && m_input.SwipeDown) || (!press && m_input.ControllerDpadPressSouth))
				{
					press = true;
					packShuffle = true;
				}
				else if ((!press && m_input.SwipeTop) || (!press && m_input.ControllerDpadPressNorth))
				{
					press = true;
					singleShuffle = true;
				}

				if (press && m_input.Tap && !m_input.ControllerDpadPressNorth && !m_input.ControllerDpadPressSouth)
				{
					press = false;
				}
			}
			else if (!m_controllerInputDevice)
			{
				// Pointer: tap is a single card and swipe down a pack, both read only while the
				// pointer is up; the latch clears the same frame and input is reset so the gesture
				// is not read twice.
				if (!press && !m_input.PointerTouch && m_input.Tap)
				{
					press = true;
					singleShuffle = true;
				}
				else if (!press && !m_input.PointerTouch && m_input.SwipeDown)
				{
					press = true;
					packShuffle = true;
				}

				if (press && !m_input.PointerTouch)
				{
					press = false;
					m_input.Reset();
				}
			}

			if (packShuffle)
			{
				m_shuffleMove = StartCoroutine(PackCardShuffle());
				yield return m_shuffleMove;
			}

			if (singleShuffle)
			{
				m_shuffleMove = StartCoroutine(SingleCardShuffle());
				yield return m_shuffleMove;
			}

			if (m_cardShuffleIndex >= m_deck.value.Count || m_endAnimationPlayed)
			{
				suspicionSystem.StopTiming();
				EndTechnique();
				yield break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// The exit event ends the technique at any point, even mid-transfer.
	/// </summary>
	public void OnEventRaised(GameEvent raisedEvent)
	{
		EndTechnique();
	}

	/// <summary>
	/// Stops the sequence and any running transfer, disables input and hands over to
	/// FinishEndingCinematics as its own coroutine.
	/// </summary>
	public void EndTechnique()
	{
		preventRightButtonDisplayVar.value = true;
		if (m_shuffleSequence != null)
		{
			StopCoroutine(m_shuffleSequence);
			m_shuffleSequence = null;
		}

		if (m_shuffleMove != null)
		{
			StopCoroutine(m_shuffleMove);
			m_shuffleMove = null;
		}

		m_input.Deactivate();
		StartCoroutine(FinishEndingCinematics());
	}

	/// <summary>
	/// Adds a suspicion mistake when fewer cards than the threshold were moved, waits out the right
	/// hand's current animation and, unless a shuffle already played the final drop, raises
	/// feedback and plays the drop. If cards remain, FinalFrontDeckArrangement fills in the
	/// unshuffled part at the transfer event and progress jumps to Count, which empties the right
	/// hand's skin.
	/// </summary>
	private IEnumerator FinishEndingCinematics()
	{
		if (m_cardShuffleIndex < m_settings.m_convincingShuffleThreshold)
		{
			suspicionSystem.Mistake(m_settings.m_suspicionPerMistake);
		}

		//NOTE: Wait until the current animation has played fully.
		TrackEntry currentEntry = m_rightHandAnimState.GetCurrent(0);
		if (currentEntry != null && !currentEntry.IsComplete)
		{
			yield return new WaitForSpineAnimationComplete(currentEntry);
		}

		if (m_cardShuffleIndex <= m_deck.value.Count && !m_endAnimationPlayed)
		{
			RaiseFeedbackEvent();
			// This picks the "last-transfer" phase over "all-cards" when fewer than Count cards
			// were moved.
			bool anyCardsLeft = m_cardShuffleIndex <= m_deck.value.Count - 1;

			string method = anyCardsLeft ? "last-transfer" : "all-cards";
			yield return m_settings.techPhaseController.CompletedPhase(method);

			m_leftHandAnimState.SetAnimation(0, m_settings.m_leftDropAnim, false);
			TrackEntry rightTrack = m_rightHandAnimState.SetAnimation(0, m_settings.m_rightDropAnim, false);

			yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent);
			if (anyCardsLeft)
			{
				//NOTE: We setup the complete bottom deck arrangement for what the player missed shuffling (to make it appear as if they shuffled it all).
				m_deck.value.FinalFrontDeckArrangement(m_cardShuffleIndex);

				m_lastCardIndex = m_cardShuffleIndex;
				m_cardShuffleIndex = m_deck.value.Count;
				m_deck.value.cardIndex = m_cardShuffleIndex;
				m_deck.Raise();
			}

			yield return new WaitForSpineAnimationComplete(rightTrack);
			// Set again after the animation so listeners see the final count even when no cards
			// were left.
			m_cardShuffleIndex = m_deck.value.Count;
			m_deck.value.cardIndex = m_cardShuffleIndex;
			m_deck.Raise();
		}

		yield return null;

		enabled = false;
	}

	/// <summary>
	/// Moves one card, picking a right-hand shuffle variant by progress, or the alternate drop
	/// animations for the last card. The deck is rearranged at the transfer-down event, so the
	/// shown cards change with the animation. With 52 cards, 13 variants and 20 moved, previewCards
	/// is ceil(13 × 20/51) - 1 = 5.
	/// </summary>
	private IEnumerator SingleCardShuffle()
	{
		int maxSkinSwitches = m_settings.m_rightShuffleAnim.Length;
		int previewCards = Mathf.CeilToInt(maxSkinSwitches * Mathf.InverseLerp(0, m_deck.value.Count - 1, m_cardShuffleIndex)) - 1;
		previewCards = Mathf.Clamp(previewCards, 0, (maxSkinSwitches - 1));
		if (m_cardShuffleIndex < m_deck.value.Count - 1)
		{
			m_leftHandAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
			m_rightHandAnimState.SetAnimation(0, m_settings.m_rightShuffleAnim[previewCards], false);
		}
		else
		{
			m_endAnimationPlayed = true;
			m_leftHandAnimState.SetAnimation(0, m_settings.m_leftAltDropAnim, false);
			m_rightHandAnimState.SetAnimation(0, m_settings.m_rightAltDropAnim, false);
		}

		m_nextRightCardIndex = m_cardShuffleIndex + 1;
		yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent, true);
		m_deck.value.ShuffleFrontDeck(m_cardShuffleIndex, m_cardShuffleIndex + 1);

		if (m_cardShuffleIndex <= m_deck.value.Count - 1)
		{
			m_lastCardIndex = m_cardShuffleIndex;
		}

		if (m_nextRightCardIndex <= m_deck.value.Count - 1)
		{
			m_lastRightCardIndex = m_nextRightCardIndex;
		}

		// Publishing cardIndex and raising the variable lets its listeners see the new progress.
		m_cardShuffleIndex++;
		m_deck.value.cardIndex = m_cardShuffleIndex;
		m_deck.Raise();

		if (m_endAnimationPlayed)
		{
			yield return new WaitForSpineEvent(m_leftHandAnimState, m_settings.m_transferUpEvent, true);

			RaiseFeedbackEvent();
			yield return m_settings.techPhaseController.CompletedPhase("all-cards");
		}
		else
		{
			// The phase name tells the controller whether the convincing threshold has been
			// reached.
			string method = m_cardShuffleIndex >= m_settings.m_convincingShuffleThreshold ? "single-enough" : "single";
			yield return m_settings.techPhaseController.CompletedPhase(method);
		}
	}

	/// <summary>
	/// Works like SingleCardShuffle but moves a random pack of 9 to 14 cards, since Range's int
	/// upper bound is exclusive.
	/// </summary>
	private IEnumerator PackCardShuffle()
	{
		int maxSkinSwitches = m_settings.m_rightShuffleAnim.Length;
		int randomPack = UnityEngine.Random.Range(9, 15);
		// The pack is trimmed to end exactly at the deck's end: with 52 cards, 45 moved and a pack
		// of 12 it is over by 5, leaving 7. The positive check keeps the pack from shrinking to
		// zero.
		if ((m_cardShuffleIndex + randomPack) > m_deck.value.Count)
		{
			int amount = m_cardShuffleIndex + randomPack - m_deck.value.Count;
			if ((randomPack - amount) > 0)
			{
				randomPack -= amount;
			}
		}

		int previewCards = Mathf.CeilToInt(maxSkinSwitches * Mathf.InverseLerp(0, m_deck.value.Count - 1, m_cardShuffleIndex + randomPack)) - 1;
		previewCards = Mathf.Clamp(previewCards, 0, (maxSkinSwitches - 1));
		// A pack reaching the last card or beyond plays the final drop; 40 moved plus 11 gives 51,
		// which is Count - 1.
		if (m_cardShuffleIndex + randomPack < m_deck.value.Count - 1)
		{
			m_leftHandAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
			m_rightHandAnimState.SetAnimation(0, m_settings.m_rightShuffleAnim[previewCards], false);
		}
		else
		{
			m_endAnimationPlayed = true;
			m_leftHandAnimState.SetAnimation(0, m_settings.m_leftAltDropAnim, false);
			m_rightHandAnimState.SetAnimation(0, m_settings.m_rightAltDropAnim, false);
		}

		m_nextRightCardIndex = m_cardShuffleIndex + randomPack;
		yield return new WaitForSpineEvent(m_rightHandAnimState, m_settings.m_transferDownEvent, true);
		m_deck.value.ShuffleFrontDeck(m_cardShuffleIndex, m_cardShuffleIndex + randomPack);

		if (m_cardShuffleIndex <= m_deck.value.Count - 1)
		{
			m_lastCardIndex = m_cardShuffleIndex;
		}

		if (m_nextRightCardIndex <= m_deck.value.Count - 1)
		{
			m_lastRightCardIndex = m_nextRightCardIndex;
		}

		m_cardShuffleIndex += randomPack;
		m_deck.value.cardIndex = m_cardShuffleIndex;
		m_deck.Raise();

		if (m_endAnimationPlayed)
		{
			yield return new WaitForSpineEvent(m_leftHandAnimState, m_settings.m_transferUpEvent, true);

			RaiseFeedbackEvent();
			yield return m_settings.techPhaseController.CompletedPhase("all-cards");
		}
		else
		{
			string method = m_cardShuffleIndex >= m_settings.m_convincingShuffleThreshold ? "pack-enough" : "pack";
			yield return m_settings.techPhaseController.CompletedPhase(method);
		}
	}

	/// <summary>
	/// Stopping at the deck's end or with a Tracked card next in m_deck counts as too much, fewer
	/// than the threshold as not enough, otherwise well done; both failing grades set
	/// failedTechniqueVar once if it is assigned.
	/// </summary>
	private void RaiseFeedbackEvent()
	{
		if (m_cardShuffleIndex >= m_deck.value.Count
			|| (m_deck.value[m_cardShuffleIndex, false].cardState & CardState.Tracked) != 0)
		{
			if (failedTechniqueVar != null && !failedTechniqueVar.value)
			{
				failedTechniqueVar.value = true;
			}

			m_settings.tooMuchFeedback.Raise();
			return;
		}

		if (m_cardShuffleIndex < m_settings.m_convincingShuffleThreshold)
		{
			if (failedTechniqueVar != null && !failedTechniqueVar.value)
			{
				failedTechniqueVar.value = true;
			}

			m_settings.notEnoughFeedback.Raise();
		}
		else
		{
			m_settings.wellDoneFeedback.Raise();
		}
	}
}
