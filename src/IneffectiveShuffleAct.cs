/*
 * Runs a two-section card technique: first a hand shuffle driven by swipe, tap or gamepad d-pad
 * input, then an animated cut and recombination of the deck. Run resets all per-run state and
 * starts the Shuffle coroutine, which hands each accepted gesture to PackCardShuffle,
 * SingleCardShuffle or InjogShuffle. Each of these plays a Spine animation, waits for the transfer
 * event, moves cards with ShuffleBackDeck and advances m_cardIndex. SkinLeftUpdate and
 * SkinRightUpdate read m_cardIndex and the recorded injog buckets after every skeleton update to
 * redraw both hands. EndTechnique drops the remaining cards and starts Cut, which uses
 * m_initialCutIndex to split the deck between two deck skeletons and then merge them.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using Spine.Unity;
using Spine;
using Spine.Collections;
using Spine.Unity.AttachmentTools;

/// <summary>
/// Derives from Technique and listens for the settings' exit event, so that event can end the
/// shuffle section early through OnEventRaised.
/// </summary>
public class IneffectiveShuffleAct : Technique, IGameEventListener {
	// Okay so. In summary
	// It's a shuffle out of dovetails.
	// However, at the end, an overhand shuffle followed by cut
	// recombines all the cards as before, back to the original.
	// There's an element of the cut where bits of the deck fan out
	// and rejoin early on, creating a moment of misdirection.
	[InspectorButton(nameof(DebugRun))]
	[SerializeField] IneffectiveShuffleSettings m_settings;

	/// <summary>
	/// Root objects of the two sections. Run shows section one and hides section two; EndShuffle
	/// hides section one and Cut shows section two.
	/// </summary>
	[Space]
	[SerializeField] GameObject m_sectionOne;
	[SerializeField] GameObject m_sectionTwo;
	/// <summary>
	/// Backs AllowOutjog, which decides which branch InputInjogOutjogSkins uses to draw jogged
	/// cards on the top cut deck.
	/// </summary>
	[SerializeField] bool m_outjogLearned;
	[SerializeField] bool m_tutorialDialogue;
	/// <summary>
	/// These flags gate which gestures Shuffle accepts. While m_allowPackShuffle is true, Shuffle
	/// first blocks until a pack gesture arrives and only then accepts other gestures.
	/// </summary>
	[SerializeField] BoolRef m_allowPackShuffle;
	[SerializeField] BoolRef m_allowSingleCardShuffle;
	[SerializeField] BoolRef m_allowInjog;
	/// <summary>
	/// When true, SingleCardShuffle adds the Stacked state to the card it reads at index 0 with the
	/// true flag before moving a card.
	/// </summary>
	[SerializeField] bool m_areSingleCardsStacked;

	[Header("Section 1 - Shuffle")]
	[SerializeField] SkeletonAnimation m_leftHandAnim;
	[SerializeField] SkeletonAnimation m_rightHandAnim;
	Spine.AnimationState m_leftAnimState { get { return m_leftHandAnim.AnimationState; } }
	Spine.AnimationState m_rightAnimState { get { return m_rightHandAnim.AnimationState; } }
	[Space]
	[SerializeField] UICardDeckDisplay m_shuffleDeckUI;
	[SerializeField] HandStackUIController m_handStackUI;


	[Space]
	[Header("Interactions")]
	[SerializeField] ShuffleInputMap m_input;

	[Space]
	[Header("Section 2 - Cut")]
	[SerializeField] SkeletonAnimation m_playerAnim;
	Spine.AnimationState m_playerAnimState { get { return m_playerAnim.AnimationState; } }
	[SerializeField] SkeletonAnimation m_opponentAnim;
	Spine.AnimationState m_opponentAnimState { get { return m_opponentAnim.AnimationState; } }
	[SerializeField] SkeletonAnimation m_deckAnim_01;
	Spine.AnimationState m_deck01AnimState { get { return m_deckAnim_01.AnimationState; } }
	[SerializeField] SkeletonAnimation m_deckAnim_02;
	Spine.AnimationState m_deck02AnimState { get { return m_deckAnim_02.AnimationState; } }

	[Header("Settings")]
	[SerializeField] bool m_useMagicianSkin = false;

	// Variables
	CardsVar m_cards;

	int m_previousCardIndex;
	/// <summary>
	/// Number of cards moved so far from the right hand onto the left pile: 0 means none and Count
	/// means all. The bucket math and both skin callbacks read it.
	/// </summary>
	int m_cardIndex;
	/// <summary>
	/// Skin bucket where the cut falls, or -1 until the first injog or until Cut picks a random
	/// one.
	/// </summary>
	int m_initialCutIndex = -1;
	/// <summary>
	/// Card index of the cut, or -1. While it is negative, the hand stack UI is refreshed with
	/// m_cardIndex instead.
	/// </summary>
	int m_cardCutIndex = -1;
	/// <summary>
	/// Set to Count - 1 by Run and replaced by the card index of the first injog once one happens.
	/// </summary>
	int m_injogPosition;
	/// <summary>
	/// True only while InjogShuffle runs, so SkinRightUpdate draws one extra card skin in the right
	/// hand.
	/// </summary>
	bool m_injogAddSkin;
	/// <summary>
	/// Count of Stacked or Tracked cards at Run. The first pack is sized from it so those cards
	/// leave together.
	/// </summary>
	int m_stackedCardNumber;
	/// <summary>
	/// Captured on enable, so it picks the input branch in Shuffle for the whole run even if the
	/// device changes.
	/// </summary>
	bool m_controllerDeviceInput;
	bool m_controllerQuitButtonPress;
	/// <summary>
	/// Renderer sorting orders captured in Awake. Cut swaps them during the combine, and Run and
	/// Cut put them back.
	/// </summary>
	int m_bottomDeckSortingOrder;
	int m_topDeckSortingOrder;

	bool m_firstPartEndShuffle;

	/// <summary>
	/// Constraints checked after the combine. When null, the hand stack UI is hidden and no failure
	/// is recorded.
	/// </summary>
	StackConstraints m_stack;

	Spine.Skin m_playerSkin;
	Spine.Skin m_playerSkinPart2;
	Spine.Skin m_opponentSkin;

	/// <summary>
	/// Records the skin name, skin bucket and card number of a jogged card. InputInjogOutjogSkins
	/// pairs an injog and an outjog that share a bucket.
	/// </summary>
	struct Injog {
		public string skinName;
		public int bucketIndex;
		public int cardNumber;
	}

	struct Outjog {
		public string skinName;
		public int bucketIndex;
		public int cardNumber;
	}

	List<Injog> m_injogPos = new List<Injog>();
	List<Outjog> m_outjogPos = new List<Outjog>();

	/// <summary>
	/// Bucket of each injog in the order made. It is a parallel list to m_injogCardPos, and both
	/// are filled together by InjogShuffle.
	/// </summary>
	List<int> m_injogBucketPos = new List<int>();

	/// <summary>
	/// Value of m_cardIndex at the moment of each injog.
	/// </summary>
	List<int> m_injogCardPos = new List<int>();

	public bool AllowOutjog {
		get { return m_outjogLearned; }
		set { m_outjogLearned = value; }
	}

	public bool TutorialDialogue {
		get { return m_tutorialDialogue; }
		set { m_tutorialDialogue = value; }
	}

	public override string TechniqueName {
		get { return "IneffectiveShuffle"; }
	}

	/// <summary>
	/// Reads the sorting orders from the deck renderers before anything can swap them.
	/// </summary>
	void Awake() {
		m_bottomDeckSortingOrder = m_deckAnim_01.gameObject.GetComponent<MeshRenderer>().sortingOrder;
		m_topDeckSortingOrder = m_deckAnim_02.gameObject.GetComponent<MeshRenderer>().sortingOrder;
	}

	/// <summary>
	/// Registers for the exit event here and unregisters in _OnDisable, so the listener only lives
	/// while the component is enabled.
	/// </summary>
	protected override void _OnEnable() {
		base._OnEnable();
		m_controllerDeviceInput = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
		m_settings.m_exit.RegisterListener(this);
		preventRightButtonDisplayVar.value = true;
	}

	protected override void _OnDisable() {
		base._OnDisable();
		m_settings.m_exit.UnregisterListener(this);
		m_input.Deactivate();
	}

	/// <summary>
	/// Builds a test deck of 3 hands of 5 where position 4 of each hand must hold an ace. The loop
	/// below walks the first 15 cards: i = 4, 9 and 14 become Stacked and the other 12 become
	/// Tracked. Run then counts all 15 as stacked.
	/// </summary>
	void DebugRun() {
		Cards testDeck = m_settings.m_testDeck.value;
		testDeck.FreshDeck(true);
		int handSize = 5;
		int handIndex = 4;
		int handCount = 3;
		StackConstraints hasKind = new HandOfKindConstraint(handSize, handIndex, handCount,
				new CardConstraint(CardValue.Ace, Suit.All))
		;
		hasKind.TrySatisfaction(testDeck);
		for (int i = 0; i < handSize * handCount; i++) {
			bool isHand = i % handSize == handIndex;
			testDeck[i, true].SetState(isHand ? CardState.Stacked : CardState.Tracked);
		}

		Run(m_settings.m_testDeck, hasKind);
	}

	/// <summary>
	/// Expects hand to hold a card list. It stops any earlier run's coroutines first, so an old
	/// shuffle cannot keep moving cards, then resets every piece of per-run state before starting
	/// Shuffle.
	/// </summary>
	public void Run(CardsVar hand, StackConstraints stack) {
		enabled = true;
		StopAllCoroutines();
		m_cards = hand;
		m_cardIndex = 0;
		m_cards.value.cardIndex = 0;
		m_stack = stack;

		m_stackedCardNumber = 0;
		for (int i = 0; i < m_cards.value.Count; i++) {
			CardState currentState = m_cards.value[i].cardState;
			if (currentState == CardState.Stacked || currentState == CardState.Tracked) {
				m_stackedCardNumber++;
			}
		}

		// Restores the Awake layering so a rerun starts correctly even if an earlier Cut stopped
		// before it swapped the orders back.
		m_deckAnim_01.gameObject.GetComponent<MeshRenderer>().sortingOrder = m_bottomDeckSortingOrder;
		m_deckAnim_02.gameObject.GetComponent<MeshRenderer>().sortingOrder = m_topDeckSortingOrder;

		m_firstPartEndShuffle = false;

		m_initialCutIndex = -1;
		m_cardCutIndex = -1;
		m_injogPosition = m_cards.value.Count - 1;
		m_injogPos.Clear();
		m_outjogPos.Clear();
		m_injogBucketPos.Clear();
		m_injogCardPos.Clear();

		m_sectionTwo.SetActive(false);
		m_sectionOne.SetActive(true);
		m_shuffleDeckUI.SetupDisplay(m_cards);
		m_shuffleDeckUI.trackedDeck = true;

		// Sets the first shuffle animations and freezes them with a time scale of 0. The hands
		// hold that pose until the first gesture replaces the animation.
		TrackEntry leftEntry = m_leftAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
		TrackEntry rightEntry = m_rightAnimState.SetAnimation(0, m_settings.m_rightShuffleAnim[0], false);

		leftEntry.TimeScale = 0;
		rightEntry.TimeScale = 0;

		m_playerSkin = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_rightHandAnim.Skeleton);
		m_playerSkinPart2 = SpineSkinSelector.Instance.GetCharacterSkin("Player", m_playerAnim.Skeleton);
		m_opponentSkin = m_useMagicianSkin
			? SpineSkinSelector.Instance.GetMagician(m_opponentAnim.Skeleton)
			: SpineSkinSelector.Instance.GetCharacterSkin("Accomplice", m_opponentAnim.Skeleton);

		// Gives each hand a fresh empty skin that its update callback clears and refills every
		// frame. Removing the handler before adding it keeps a rerun from subscribing twice.
		m_leftHandAnim.Skeleton.SetSkin(new Spine.Skin("displaySkin"));
		m_leftHandAnim.UpdateComplete -= SkinLeftUpdate;
		m_leftHandAnim.UpdateComplete += SkinLeftUpdate;

		m_rightHandAnim.Skeleton.SetSkin(new Spine.Skin("displaySkin"));
		m_rightHandAnim.UpdateComplete -= SkinRightUpdate;
		m_rightHandAnim.UpdateComplete += SkinRightUpdate;

		// Initialise and Refresh still run when stack is null; the object is only hidden in that
		// case.
		m_handStackUI.gameObject.SetActive(stack != null);
		m_handStackUI.Initialise(stack, false, ConstraintDisplayMode.Normal, false, FocussedPlayer.None, HandStackUIController.FocusType.Tint);
		m_handStackUI.Refresh(m_cards.value);

		m_input.Activate();
		// Resets the injog counter only while it is below 5, so once it reaches 5 it carries over
		// between runs.
		if (m_settings.injogCountVar != null && m_settings.injogCountVar.value < 5) {
			m_settings.injogCountVar.value = 0;
		}

		preventRightButtonDisplayVar.value = true;

		StartCoroutine(Shuffle());
	}

	/// <summary>
	/// Adds jog skins to the given skeleton's current skin. With AllowOutjog, an injog and an
	/// outjog in the same bucket share one combined skin. The combined skin is taken counting from
	/// the end of its array, chosen by which card number is larger: with 10 skins and bucket 3 it
	/// uses index 7. Unpaired jogs get their own skin. Without AllowOutjog, each recorded injog
	/// bucket draws m_injogSkinLeft clamped into range.
	/// </summary>
	void InputInjogOutjogSkins(Skeleton skeleton, bool deckSetup = false) {
		int injogOutjogRange = m_settings.m_injogOutjogLeft.Length;

		List<int> removeInjogBucket = new List<int>();
		List<int> removeOutjogBucket = new List<int>();

		if (AllowOutjog) {
			if (m_injogPos.Count > 0 && m_outjogPos.Count > 0) {
				foreach (Injog injogPosition in m_injogPos) {
					foreach (Outjog outjogPosition in m_outjogPos) {
						if (injogPosition.bucketIndex == outjogPosition.bucketIndex) {
							if (injogPosition.cardNumber > outjogPosition.cardNumber) {
								SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_injogOutjogLeft[injogOutjogRange - injogPosition.bucketIndex]));
							} else {
								SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_outjogInjogLeft[injogOutjogRange - outjogPosition.bucketIndex]));
							}
							removeInjogBucket.Add(injogPosition.bucketIndex);
							removeOutjogBucket.Add(outjogPosition.bucketIndex);
						}
					}
					// This injog matched no outjog bucket, so its own skin is drawn.
					if (!removeInjogBucket.Contains(injogPosition.bucketIndex)) {
						SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(injogPosition.skinName));
					}
				}
				foreach (Outjog outjogPosition in m_outjogPos) {
					if (!removeOutjogBucket.Contains(outjogPosition.bucketIndex)) {
						SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(outjogPosition.skinName));
					}
				}
			} else if (m_injogPos.Count > 0) {
				foreach (Injog injogPosition in m_injogPos) {
					SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(injogPosition.skinName));
				}
			} else if (m_outjogPos.Count > 0) {
				foreach (Outjog outjogPosition in m_outjogPos) {
					SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(outjogPosition.skinName));
				}
			}
		} else {
			// The clamp keeps the bucket inside the array: with 10 injog skins, a recorded bucket
			// of 12 draws index 9.
			for (int i = 0; i < m_injogBucketPos.Count; i++) {
				int clampi = Mathf.Clamp(m_injogBucketPos[i], 0, m_settings.m_injogSkinLeft.Length - 1);
				SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_injogSkinLeft[clampi]));
			}
		}
	}

	/// <summary>
	/// Runs after each left hand update and rebuilds the left pile from m_cardIndex. It shows an
	/// empty skin at 0 and every bucket from Count - 1 up, with injog skins in their buckets. It
	/// ends by resetting slots and reapplying the animation so the new attachments show in this
	/// frame.
	/// </summary>
	void SkinLeftUpdate(ISkeletonAnimation animated) {
		Skeleton skeleton = m_leftHandAnim.Skeleton;
		int cardCount = m_cards.value.Count;

		skeleton.Skin.Clear();

		if (m_cardIndex <= 0) {
			SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_emptySkinLeft));
		} else if (m_cardIndex >= m_cards.value.Count - 1) {
			for (int i = 0; i < m_settings.m_cardsSkinLeft.Length; i++) {
				if (m_injogBucketPos.Contains(i)) {
					SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_injogSkinLeft[i]));
				} else {
					SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsSkinLeft[m_settings.m_cardsSkinLeft.Length - 1 - i]));
				}
			}
		} else {
			int arrayLength = m_settings.m_cardsSkinLeft.Length;
			// Maps the moved share of the deck to the highest filled bucket. With 10 skins, 52
			// cards and index 13: InverseLerp gives 0.25, times 10 is 2.5, ceiling 3, minus 1
			// gives bucket 2, so buckets 0 to 2 are drawn.
			int bucketIndex = Mathf.CeilToInt(arrayLength * Mathf.InverseLerp(0f, cardCount, (float)m_cardIndex)) - 1;
			bucketIndex = Mathf.Clamp(bucketIndex, 0, arrayLength);

			for (int i = 0; i <= bucketIndex; i++) {
				if (m_injogBucketPos.Contains(i)) {
					SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_injogSkinLeft[i]));
					// When the latest injog card is more than one card below the current index and
					// its bucket is the top filled one, the mirrored plain skin at arrayLength - 2
					// - i is added too. This shows cards placed on top of the jogged card.
					if (m_injogCardPos[m_injogCardPos.Count - 1] < m_cardIndex - 1 && m_injogBucketPos[m_injogBucketPos.Count - 1] == bucketIndex) {
						int attachmentIndex = arrayLength - 1 - (i + 1);
						if (attachmentIndex >= 0 && attachmentIndex < arrayLength) {
							SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsSkinLeft[attachmentIndex]));
						}
					}
				} else {
					SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsSkinLeft[arrayLength - 1 - i]));
				}
				SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsSkinLeft52));
			}

			// Shows the latest injog even if its bucket is above the filled range. The branch
			// needs that bucket to be greater than bucketIndex, so it is at least 1 and the - 1
			// index stays valid.
			if (m_injogBucketPos.Count > 0 && m_injogBucketPos[m_injogBucketPos.Count - 1] > bucketIndex) {
				SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_injogSkinLeft[m_injogBucketPos[m_injogBucketPos.Count - 1] - 1]));
			}
		}

		skeleton.SetSlotsToSetupPose();

		m_leftAnimState.Apply(skeleton);
	}

	/// <summary>
	/// Runs after each right hand update: the player skin first, then the cards still held. It
	/// shows all card skins at 0 and the empty skin at Count or more. Here cardCount is Count - 1,
	/// so the proportion differs slightly from the left hand's.
	/// </summary>
	void SkinRightUpdate(ISkeletonAnimation animated) {
		Skeleton skeleton = m_rightHandAnim.Skeleton;
		int cardCount = m_cards.value.Count - 1;

		skeleton.Skin.Clear();

		SkinUtilities.AddAttachments(skeleton.Skin, m_playerSkin);

		if (m_cardIndex <= 0) {
			for (int i = 0; i < m_settings.m_cardsSkinRight.Length; i++) {
				SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsSkinRight[i]));
			}
		} else if (m_cardIndex >= m_cards.value.Count) {
			SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_emptySkinRight));
		} else {
			int arrayLength = m_settings.m_cardsSkinRight.Length;
			// Example with 10 skins, 52 cards and index 13: 13 / 51 is about 0.255, times 10 is
			// 2.55, ceiling 3, minus 1 gives bucket 2. The loop then runs i from 0 to 8 and draws
			// skins 9 down to 1.
			int bucketIndex = Mathf.CeilToInt(arrayLength * Mathf.InverseLerp(0f, cardCount, (float)m_cardIndex)) - 1;
			bucketIndex = Mathf.Clamp(bucketIndex, 1, arrayLength);

			for (int i = 0; i <= arrayLength - 1 - (bucketIndex - 1); i++) {
				SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsSkinRight[arrayLength - 1 - i]));
			}
			SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsSkinRight52));
		}

		// An injog in progress draws card skin 0 on top of whatever the index selected.
		if (m_injogAddSkin) {
			SkinUtilities.AddAttachments(skeleton.Skin, skeleton.Data.FindSkin(m_settings.m_cardsSkinRight[0]));
		}

		skeleton.SetSlotsToSetupPose();

		m_rightAnimState.Apply(skeleton);
	}

	/// <summary>
	/// Waits for the run phase, then starts suspicion timing. The local press flag acts as a latch:
	/// after one gesture is taken, no other is accepted until it is released.
	/// </summary>
	IEnumerator Shuffle() {
		yield return m_settings.techPhaseController.CompletedPhase("run");

		suspicionSystem.StartTiming();

		bool press = false;
		bool packShuffle = false;

		// While pack shuffles are allowed, the first move must be a pack. On touch input, press
		// stays set so the loop below waits for a release first.
		while (m_allowPackShuffle.value) {
			if (m_input.SwipeDown || m_input.ControllerDpadPressSouth) {
				if (!m_controllerDeviceInput) {
					press = true;
				}
				packShuffle = true;
				break;
			}
			yield return null;
		}

		if (packShuffle) {
			yield return StartCoroutine(PackCardShuffle());
		}

		m_input.Reset();

		while (true) {
			packShuffle = false;
			bool singleShuffle = false;

			if (m_controllerDeviceInput) {
				// An injog runs inline here. It leaves press set, so no pack or single move can
				// follow in the same frame.
				if (!press && (m_input.SwipeRight || m_input.ControllerDpadPressEast) && m_allowInjog.value) {
					press = true;
					yield return StartCoroutine(InjogShuffle());
				}

				if (!press && (m_input.SwipeDown || m_input.ControllerDpadPressSouth)) {
					if (m_allowPackShuffle.value) {
						press = true;
						packShuffle = true;
					}
				} else if (!press && (m_input.SwipeTop || m_input.ControllerDpadPressNorth) && m_allowSingleCardShuffle.value) {
					press = true;
					singleShuffle = true;
				}

				// On a gamepad, release means a tap with none of the three d-pad directions held.
				if (press && m_input.Tap && !m_input.ControllerDpadPressNorth && !m_input.ControllerDpadPressSouth && !m_input.ControllerDpadPressEast) {
					press = false;
				}
			} else if (!m_controllerDeviceInput) {
				if (!press && !m_input.PointerTouch && m_input.Tap) {
					if (m_allowSingleCardShuffle.value) {
						press = true;
						singleShuffle = true;
					}
				} else if (!press && !m_input.PointerTouch && m_input.SwipeRight) {
					if (m_allowInjog.value) {
						press = true;
						yield return StartCoroutine(InjogShuffle());
					}
				} else if (!press && !m_input.PointerTouch && m_input.SwipeDown && m_allowPackShuffle.value) {
					press = true;
					packShuffle = true;
				}

				// On touch, release means the pointer has left the screen; the input is also reset
				// so gestures seen while held are dropped.
				if (press && !m_input.PointerTouch) {
					press = false;
					m_input.Reset();
				}
			}

			if (packShuffle) {
				yield return StartCoroutine(PackCardShuffle());
			}

			if (singleShuffle) {
				yield return StartCoroutine(SingleCardShuffle());
			}

			// Checked after every move: the section ends once at most one card remains in the
			// right hand, or once a pack reported it would reach the end.
			if (m_cardIndex >= m_cards.value.Count - 1 || m_firstPartEndShuffle) {
				EndTechnique();
				break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Also reached from the exit event. It stops Shuffle together with any move coroutine in
	/// flight before EndShuffle takes over.
	/// </summary>
	public void EndTechnique() {
		preventRightButtonDisplayVar.value = true;
		StopAllCoroutines();
		StartCoroutine(EndShuffle());
	}

	/// <summary>
	/// Plays the drop animations, moves every remaining card at the transfer event, and sets
	/// m_cardIndex to Count so the right hand shows empty. The skin callbacks are removed before
	/// section one is hidden; Cut is then started without waiting.
	/// </summary>
	IEnumerator EndShuffle() {
		suspicionSystem.StopTiming();

		m_input.Deactivate();

		m_leftAnimState.SetAnimation(0, m_settings.m_leftDropAnim, false);
		TrackEntry rightTrack = m_rightAnimState.SetAnimation(0, m_settings.m_rightDropAnim, false);

		yield return new WaitForSpineEvent(m_rightAnimState, m_settings.m_transferDownEvent);

		m_cards.value.ShuffleBackDeck(m_cardIndex, m_cards.value.Count);
		m_cardIndex = m_cards.value.Count;
		m_cards.value.cardIndex = m_cardIndex;
		m_handStackUI.RefreshWithCardIndex(m_cards, m_cardCutIndex < 0 ? m_cardIndex : m_cardCutIndex);
		m_cards.Raise();

		yield return new WaitForSpineAnimationComplete(rightTrack);

		m_leftHandAnim.UpdateComplete -= SkinLeftUpdate;
		m_rightHandAnim.UpdateComplete -= SkinRightUpdate;

		m_sectionOne.SetActive(false);

		StartCoroutine(Cut());
	}

	IEnumerator Cut() {
		m_sectionTwo.SetActive(true);

		// Keeps the injog cut unless none was made or its bucket reaches the last injog skin
		// index. Otherwise it picks a random card in [m_initialCutCards + 5, Count - 10), since
		// the int Range excludes the maximum. It then maps that card to a bucket using the length
		// of m_outjobSkinLeft: 26 of 52 with 10 skins gives 5.
		if (m_initialCutIndex == -1 || m_initialCutIndex >= m_settings.m_injogSkinLeft.Length - 1) {
			m_cardCutIndex = UnityEngine.Random.Range(m_settings.m_initialCutCards + 5, m_cards.value.Count - 10);
			m_initialCutIndex = Mathf.CeilToInt(m_settings.m_outjobSkinLeft.Length * Mathf.InverseLerp(0f, m_cards.value.Count, (float)m_cardCutIndex));
		}

		CutSetup();

		// The skins are set and applied before the animations start, so the characters appear
		// dressed in the frozen first frame.
		m_playerAnim.Skeleton.SetSkin(m_playerSkinPart2);
		m_playerAnim.Skeleton.SetSlotsToSetupPose();
		m_playerAnimState.Apply(m_playerAnim.Skeleton);
		m_opponentAnim.Skeleton.SetSkin(m_opponentSkin);
		m_opponentAnim.Skeleton.SetSlotsToSetupPose();
		m_opponentAnimState.Apply(m_opponentAnim.Skeleton);

		TrackEntry characterEntry = m_playerAnimState.SetAnimation(0, m_settings.m_playerOfferCutAnim, false);
		TrackEntry opponentEntry = m_opponentAnimState.SetAnimation(0, m_settings.m_opponentIdle, true);
		m_deck01AnimState.SetAnimation(0, m_settings.m_deckOverhandOfferCutAnim_01, false);
		TrackEntry deck02Entry = m_deck02AnimState.SetAnimation(0, m_settings.m_deckOverhandOfferCutAnim_01, false);

		// Freezes all four skeletons on the offer pose until the shuffle phase completes.
		m_playerAnimState.TimeScale = 0;
		m_opponentAnimState.TimeScale = 0;
		m_deck01AnimState.TimeScale = 0;
		m_deck02AnimState.TimeScale = 0;
		yield return m_settings.techPhaseController.CompletedPhase("shuffle");
		m_playerAnimState.TimeScale = 1;
		m_opponentAnimState.TimeScale = 1;
		m_deck01AnimState.TimeScale = 1;
		m_deck02AnimState.TimeScale = 1;

		yield return new WaitForSpineAnimationComplete(characterEntry);
		yield return m_settings.techPhaseController.CompletedPhase("cut-entry");

		characterEntry = m_playerAnimState.SetAnimation(0, m_settings.m_playerCutAnim, false);
		opponentEntry = m_opponentAnimState.SetAnimation(0, m_settings.m_opponentCut, false);
		m_deck01AnimState.SetAnimation(0, m_settings.m_deckOverhandCutAnim_01, false);

		// At the straighten event, the top deck skin is emptied and rebuilt. Removal goes over a
		// ToList copy because the attachment dictionary changes during the loop.
		yield return new WaitForSpineEvent(m_deck01AnimState, m_settings.m_straightCardsEvent);

		if (m_deckAnim_01.Skeleton.Skin.Attachments.Count > 0) {
			Spine.Collections.OrderedDictionary<Spine.Skin.SkinEntry, Spine.Attachment> deck01Attach = m_deckAnim_01.Skeleton.Skin.Attachments;
			foreach (KeyValuePair<Spine.Skin.SkinEntry, Spine.Attachment> deck01Skin in deck01Attach.ToList()) {
				m_deckAnim_01.Skeleton.Skin.RemoveAttachment(deck01Skin.Key.SlotIndex, deck01Skin.Value.Name);
			}
			deck01Attach.Clear();
		}

		for (int i = 0; i < m_settings.m_cardSkin_01.Length; i++) {
			// Keeps skins up to Length - cut + 1: with 10 skins and cut 5, indexes 0 to 6.
			if (i <= m_settings.m_cardSkin_01.Length - m_initialCutIndex + 1) {
				SkinUtilities.AddAttachments(m_deckAnim_01.Skeleton.Skin, m_deckAnim_01.Skeleton.Data.FindSkin(m_settings.m_cardSkin_01[i]));
			}
		}

		// Emptying the jog lists here keeps jog skins from being drawn again during the rest of
		// the cut.
		m_injogPos.Clear();
		m_outjogPos.Clear();

		m_deckAnim_01.Skeleton.SetSlotsToSetupPose();
		m_deck01AnimState.Apply(m_deckAnim_01.Skeleton);
		yield return new WaitForSpineEvent(m_deck01AnimState, m_settings.m_cutCardsEvent);

		if (m_deckAnim_01.Skeleton.Skin.Attachments.Count > 0) {
			Spine.Collections.OrderedDictionary<Spine.Skin.SkinEntry, Spine.Attachment> deck01Attach = m_deckAnim_01.Skeleton.Skin.Attachments;
			foreach (KeyValuePair<Spine.Skin.SkinEntry, Spine.Attachment> deck01Skin in deck01Attach.ToList()) {
				m_deckAnim_01.Skeleton.Skin.RemoveAttachment(deck01Skin.Key.SlotIndex, deck01Skin.Value.Name);
			}
			deck01Attach.Clear();
		}

		// At the cut event, the top deck is redrawn from the last skin down to cut - 1: with 10
		// skins and cut 5, indexes 9 down to 4.
		for (int i = m_settings.m_cardSkin_01.Length - 1; i >= m_initialCutIndex - 1; i--) {
			SkinUtilities.AddAttachments(m_deckAnim_01.Skeleton.Skin, m_deckAnim_01.Skeleton.Data.FindSkin(m_settings.m_cardSkin_01[i]));
		}

		m_deckAnim_01.Skeleton.SetSlotsToSetupPose();
		m_deck01AnimState.Apply(m_deckAnim_01.Skeleton);
		yield return new WaitForSpineAnimationComplete(characterEntry);
		yield return m_settings.techPhaseController.CompletedPhase("cut");

		opponentEntry = m_opponentAnimState.SetAnimation(0, m_settings.m_opponentIdle, true);
		characterEntry = m_playerAnimState.SetAnimation(0, m_settings.m_playerCutCompleteAnim, false);
		deck02Entry = m_deck02AnimState.SetAnimation(0, m_settings.m_deckOverhandCompleteAnim_01, false);

		// At this event the three tracks pause while the layering swaps so deck 1 draws above deck
		// 2. Deck 2 is then rebuilt with skins 0 to the cut inclusive, so cut 5 gives 6 skins.
		yield return new WaitForSpineEvent(m_deck02AnimState, m_settings.m_moveCardsOnTopEvent);

		opponentEntry.TimeScale = 0;
		characterEntry.TimeScale = 0;
		deck02Entry.TimeScale = 0;

		int bottomDeckLayer = m_deckAnim_01.gameObject.GetComponent<MeshRenderer>().sortingOrder;
		int topDeckLayer = m_deckAnim_02.gameObject.GetComponent<MeshRenderer>().sortingOrder;
		m_deckAnim_01.gameObject.GetComponent<MeshRenderer>().sortingOrder = topDeckLayer;
		m_deckAnim_02.gameObject.GetComponent<MeshRenderer>().sortingOrder = bottomDeckLayer;

		Skeleton skeleton = m_deckAnim_02.Skeleton;

		if (skeleton.Skin.Attachments.Count > 0) {
			Spine.Collections.OrderedDictionary<Spine.Skin.SkinEntry, Spine.Attachment> deck01Attach = skeleton.Skin.Attachments;
			foreach (KeyValuePair<Spine.Skin.SkinEntry, Spine.Attachment> deck01Skin in deck01Attach.ToList()) {
				skeleton.Skin.RemoveAttachment(deck01Skin.Key.SlotIndex, deck01Skin.Value.Name);
			}
			deck01Attach.Clear();
		}

		List<Spine.Skin> cardSkinList = new List<Spine.Skin>();
		for (int i = 0; i <= m_initialCutIndex; i++) {
			Spine.Skin cardSkin = m_deckAnim_02.Skeleton.Data.FindSkin(m_settings.m_cardSkin_01[i]);
			cardSkinList.Add(cardSkin);
		}

		for (int i = 0; i < cardSkinList.Count; i++) {
			m_deckAnim_02.Skeleton.Skin.AddSkin(cardSkinList[i]);
		}

		skeleton.SetSlotsToSetupPose();

		opponentEntry.TimeScale = 1;
		characterEntry.TimeScale = 1;
		deck02Entry.TimeScale = 1;

		// At the combine event, the whole deck is drawn on deck 2 and the card data is rearranged
		// around m_cardCutIndex.
		yield return new WaitForSpineEvent(m_deck02AnimState, m_settings.m_combineCardsEvent);

		CutCombine();

		m_cards.value.FinalBackDeckArragenement(m_cardCutIndex);

		yield return new WaitForSpineAnimationComplete(deck02Entry);

		m_deckAnim_01.gameObject.GetComponent<MeshRenderer>().sortingOrder = bottomDeckLayer;
		m_deckAnim_02.gameObject.GetComponent<MeshRenderer>().sortingOrder = topDeckLayer;

		// Only cards whose state equals Injog or Outjog are reset; TrackedAndInjog does not match
		// either test.
		for (int i = 0; i < m_cards.value.Count; i++) {
			if (m_cards.value[i].cardState == CardState.Injog || m_cards.value[i].cardState == CardState.Outjog) {
				m_cards.value[i].SetState(CardState.None);
			}
		}

		yield return m_settings.techPhaseController.CompletedPhase("combine");

		// Records a failure only when a stack exists and is unsatisfied and the flag exists and is
		// not yet set. The flag is never cleared here.
		if (m_stack != null && !m_stack.IsSatisfiedBy(m_cards) && failedTechniqueVar != null && !failedTechniqueVar.value) {
			failedTechniqueVar.value = true;
		}
		
		enabled = false;
	}

	/// <summary>
	/// Gives both deck skeletons new empty skins and splits the card skins between them. Indexes
	/// below Length - cut go to deck 1, and the rest go to deck 2 along with the 52 skin: with 10
	/// skins and cut 4, 0 to 5 and 6 to 9. UpdateCache follows the skin change before the animation
	/// is applied.
	/// </summary>
	void CutSetup() {
		Skeleton deck01Skeleton = m_deckAnim_01.Skeleton;
		Skeleton deck02Skeleton = m_deckAnim_02.Skeleton;

		deck01Skeleton.SetSkin(new Spine.Skin("topDeckSkin"));
		deck02Skeleton.SetSkin(new Spine.Skin("bottomDeckSkin"));

		for (int i = 0; i < m_settings.m_cardSkin_01.Length; i++) {
			if (i < m_settings.m_cardSkin_01.Length - m_initialCutIndex) {
				SkinUtilities.AddAttachments(deck01Skeleton.Skin, deck01Skeleton.Data.FindSkin(m_settings.m_cardSkin_01[i]));
			} else {
				SkinUtilities.AddAttachments(deck02Skeleton.Skin, deck02Skeleton.Data.FindSkin(m_settings.m_cardSkin_01[i]));
			}
		}

		SkinUtilities.AddAttachments(deck02Skeleton.Skin, deck02Skeleton.Data.FindSkin(m_settings.m_cardSkin52));

		InputInjogOutjogSkins(deck01Skeleton, true);

		deck01Skeleton.SetSlotsToSetupPose();
		deck02Skeleton.SetSlotsToSetupPose();
		deck01Skeleton.UpdateCache();
		deck02Skeleton.UpdateCache();

		m_deck01AnimState.Apply(deck01Skeleton);
		m_deck02AnimState.Apply(deck02Skeleton);
	}

	/// <summary>
	/// Empties both deck skins, then puts every card skin on deck 2 and leaves deck 1 with no
	/// attachments.
	/// </summary>
	void CutCombine() {
		Skeleton deck01Skeleton = m_deckAnim_01.Skeleton;
		Skeleton deck02Skeleton = m_deckAnim_02.Skeleton;

		if (deck01Skeleton.Skin.Attachments.Count > 0) {
			Spine.Collections.OrderedDictionary<Spine.Skin.SkinEntry, Spine.Attachment> deck01Attach = deck01Skeleton.Skin.Attachments;
			foreach (KeyValuePair<Spine.Skin.SkinEntry, Spine.Attachment> deck01Skin in deck01Attach.ToList()) {
				deck01Skeleton.Skin.RemoveAttachment(deck01Skin.Key.SlotIndex, deck01Skin.Value.Name);
			}
			deck01Attach.Clear();
		}

		if (deck02Skeleton.Skin.Attachments.Count > 0) {
			Spine.Collections.OrderedDictionary<Spine.Skin.SkinEntry, Spine.Attachment> deck02Attach = deck02Skeleton.Skin.Attachments;
			foreach (KeyValuePair<Spine.Skin.SkinEntry, Spine.Attachment> deck02Skin in deck02Attach.ToList()) {
				deck02Skeleton.Skin.RemoveAttachment(deck02Skin.Key.SlotIndex, deck02Skin.Value.Name);
			}
			deck02Attach.Clear();
		}

		for (int i = 0; i < m_settings.m_cardSkin_01.Length; i++) {
			SkinUtilities.AddAttachments(deck02Skeleton.Skin, deck02Skeleton.Data.FindSkin(m_settings.m_cardSkin_01[i]));
		}

		deck01Skeleton.SetSlotsToSetupPose();
		deck02Skeleton.SetSlotsToSetupPose();

		m_deck01AnimState.Apply(deck01Skeleton);
		m_deck02AnimState.Apply(deck02Skeleton);
	}

	IEnumerator SingleCardShuffle() {
		// Perform one more shuffle motion:
		int arrayLength = m_settings.m_rightShuffleAnim.Length;
		// Picks the right hand animation from the held proportion, clamped to Length - 2. With 8
		// animations, 51 as the divisor and index 30: 30 / 51 times 8 is about 4.7, ceiling 5,
		// minus 1 gives 4.
		int bucketIndex = Mathf.CeilToInt(arrayLength * Mathf.InverseLerp(0f, (float)(m_cards.value.Count - 1), (float)m_cardIndex)) - 1;
		bucketIndex = Mathf.Clamp(bucketIndex, 0, arrayLength - 2);
		m_leftAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
		m_rightAnimState.SetAnimation(0, m_settings.m_rightShuffleAnim[bucketIndex], false);

		yield return new WaitForSpineEvent(m_rightAnimState, m_settings.m_transferDownEvent);

		if (m_areSingleCardsStacked) {
			m_cards.value[0, true].AddState(CardState.Stacked);
		}

		// Moves exactly one card and advances the index by one.
		m_cards.value.ShuffleBackDeck(m_cardIndex, m_cardIndex + 1);

		m_cardIndex++;
		m_cards.value.cardIndex = m_cardIndex;
		m_handStackUI.RefreshWithCardIndex(m_cards, m_cardCutIndex < 0 ? m_cardIndex : m_cardCutIndex);
		m_cards.Raise();

		yield return m_settings.techPhaseController.CompletedPhase("single");
	}

	/// <summary>
	/// Plays the injog animation with the extra right hand skin shown, then records the bucket and
	/// card index at the transfer event. It marks the card at Count - 1 as jogged: a Tracked card
	/// becomes TrackedAndInjog by way of None, and any other card becomes Injog.
	/// </summary>
	IEnumerator InjogShuffle() {
		int bucketSize = m_settings.m_rightShuffleAnim.Length;
		int bucketIndex = Mathf.CeilToInt(bucketSize *
				Mathf.InverseLerp(0f, (float)m_cards.value.Count, (float)m_cardIndex)) - 1;
		bucketIndex = Mathf.Clamp(bucketIndex, 0, bucketSize);

		m_injogAddSkin = true;

		m_leftAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
		m_rightAnimState.SetAnimation(0, m_settings.m_rightInjogAnim, false);

		yield return new WaitForSpineEvent(m_rightAnimState, m_settings.m_transferDownEvent);

		m_injogBucketPos.Add(bucketIndex);
		m_injogCardPos.Add(m_cardIndex);
		if (m_cards.value[m_cards.value.Count - 1].cardState == CardState.Tracked) {
			m_cards.value[m_cards.value.Count - 1].SetState(CardState.None);
			m_cards.value[m_cards.value.Count - 1].SetState(CardState.TrackedAndInjog);
		} else {
			m_cards.value[m_cards.value.Count - 1].SetState(CardState.Injog);
		}

		// The first injog fixes the cut. The bucket is clamped to [1, size - 1] and the card cut
		// is the index before this move, so Cut can reuse both.
		if (m_initialCutIndex == -1) {
			bucketIndex = Mathf.Clamp(bucketIndex, 1, bucketSize - 1);
			m_initialCutIndex = bucketIndex;
			m_cardCutIndex = m_cardIndex;
		}

		m_cards.value.ShuffleBackDeck(m_cardIndex, m_cardIndex + 1);
		m_cardIndex++;
		m_cards.value.cardIndex = m_cardIndex;
		m_handStackUI.RefreshWithCardIndex(m_cards, m_cardCutIndex < 0 ? m_cardIndex : m_cardCutIndex);
		m_cards.Raise();

		if (m_injogPosition == m_cards.value.Count - 1) {
			m_injogPosition = m_injogCardPos[0];
		}

		m_injogAddSkin = false;

		if (m_settings.injogCountVar != null) {
			m_settings.injogCountVar.value++;
		}

		yield return m_settings.techPhaseController.CompletedPhase("injog");
	}

	/// <summary>
	/// Pack size is a random 9 to 23, since the int Range excludes the maximum. On the first move
	/// it is m_stackedCardNumber plus 5 to 14, so 15 stacked cards give a pack of 20 to 29.
	/// </summary>
	IEnumerator PackCardShuffle() {
		int arrayLength = m_settings.m_rightShuffleAnim.Length;
		int randomPack = UnityEngine.Random.Range(9,24);
		int ranStackCards;

		if (m_cardIndex == 0) {
			ranStackCards = UnityEngine.Random.Range(5, 15);
			randomPack = m_stackedCardNumber + ranStackCards;
		}

		// Any pack that would pass Count - 1 ends the section without moving cards. With 52 cards,
		// index 40 and pack 15, the overflow is 4, the pack becomes 11, and 40 + 11 = 51 meets the
		// check below. EndShuffle then drops the rest.
		if (m_cardIndex + randomPack > m_cards.value.Count - 1) {
			int cardOverflow = m_cardIndex + randomPack - (m_cards.value.Count - 1);
			if (randomPack - cardOverflow > 0) {
				randomPack -= cardOverflow;
			}
		}

		if (m_cardIndex + randomPack >= m_cards.value.Count - 1) {
			m_firstPartEndShuffle = true;
			yield break;
		}

		// The bucket comes from where the pack will end, not where it starts, and is clamped to
		// [1, Length - 1].
		int bucketIndex = Mathf.CeilToInt(arrayLength *
				Mathf.InverseLerp(0f, (float)(m_cards.value.Count - 1), (float)(m_cardIndex + randomPack))) - 1;
		bucketIndex = Mathf.Clamp(bucketIndex, 1, arrayLength - 1);
		m_leftAnimState.SetAnimation(0, m_settings.m_leftShuffleAnim, false);
		// bucketIndex - 1 only works while bucketIndex is at least 1. The clamp above keeps it
		// there, so a pack ending in the first bucket uses index 0.
		m_rightAnimState.SetAnimation(0, m_settings.m_rightShuffleAnim[bucketIndex - 1], false);

		yield return new WaitForSpineEvent(m_rightAnimState, m_settings.m_transferDownEvent);

		// Moves the whole pack at once and advances the index by its size.
		m_cards.value.ShuffleBackDeck(m_cardIndex, m_cardIndex + randomPack);

		m_cardIndex += randomPack;
		m_cards.value.cardIndex = m_cardIndex;
		m_handStackUI.RefreshWithCardIndex(m_cards, m_cardCutIndex < 0 ? m_cardIndex : m_cardCutIndex);
		m_cards.Raise();

		yield return m_settings.techPhaseController.CompletedPhase("pack");
	}

	/// <summary>
	/// Any event delivered here ends the shuffle section, whatever its type.
	/// </summary>
	public void OnEventRaised(GameEvent raisedEvent) {
		EndTechnique();
	}
}
