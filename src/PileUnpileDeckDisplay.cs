/*
 * Shows a deck as a horizontal row of mini-card images split into a left pile, a shuffled middle
 * pile and a right pile. SetupDisplay builds one image per card, splits them around the cut and
 * turns tracked cards face up. ShuffleLeft and ShuffleRight then move one image at a time into the
 * middle list. Each change ends in UpdateDisplay, which tweens every image to its slot in left,
 * middle, right order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Serialization;

public class PileUnpileDeckDisplay : MonoBehaviour {
	[Header("References")]
	[SerializeField] private GameObject m_deckPrefab;
	[SerializeField] private RectTransform m_displayParent;
	[SerializeField] private SOSpriteDeck m_miniDeck;
	[SerializeField] private CardVar m_limboCard;

	[Header("Settings")] 
	[SerializeField] private float m_shuffledCardsDistance;
	[SerializeField] private float m_deckSeperationDistance;
	[SerializeField] private float m_unshuffledDeckDistance;
	
	private List<GameObject> m_deckDisplay;
	private List<GameObject> m_leftDisplay;
	private List<GameObject> m_rightDisplay;

	private int m_leftCardCount;
	private int m_rightCardCount;

	private bool m_limboVersion;

	public void SetupDisplay(CardsVar cards, bool stackRight, int cutIndex, bool limboVersion = false) {
		m_limboVersion = limboVersion;

		ClearDisplay();

		m_deckDisplay = new List<GameObject>();
		m_leftDisplay = new List<GameObject>();
		m_rightDisplay = new List<GameObject>();
		
		// Example: with 10 cards, cutIndex 3 and stackRight true, the left count is 6 and the
		// right count is 3. With stackRight false the two values swap.
		m_leftCardCount = stackRight ? cards.value.Count - cutIndex - 1 : cutIndex;
		m_rightCardCount = stackRight ? cutIndex : cards.value.Count - cutIndex - 1;

		for (int i = 0; i < cards.value.Count; i++) {
			// Instantiate new deck display
			GameObject newDisplay = Instantiate(m_deckPrefab, m_displayParent);
			
			// Add card to respective display array
			if (stackRight) {
				// With <=, the side tested gets indices 0 through its count, so in the example the
				// left list holds 7 images and the right list holds 3.
				if (i <= m_leftCardCount) {
					m_leftDisplay.Add(newDisplay);
				} else {
					m_rightDisplay.Add(newDisplay);
				}
			} else {
				if (i <= m_rightCardCount) {
					m_rightDisplay.Add(newDisplay);
				} else {
					m_leftDisplay.Add(newDisplay);
				}
			}

			// Set to back sprite
			newDisplay.GetComponent<Image>().sprite = m_miniDeck.backCardColorSprite;
		}

		// Add sprites to respective cards
		if (stackRight) {
			// Right images are filled from the end of the deck: the last card goes to the last
			// right image, the card before it to the image before, and so on.
			for (int i = 0; i < m_rightDisplay.Count; i++) {
				if (cards.value[cards.value.Count - 1 - i, false].cardState == CardState.Tracked) {
					// Only Tracked cards get a face and the others keep the back sprite. In the
					// limbo version every tracked card except m_limboCard shows a skull instead.
					var cardSprite = (m_limboVersion && m_limboCard.value != cards.value[cards.value.Count - 1 - i, false])
						? m_miniDeck.skullBlackSprite
						: m_miniDeck.GetMiniCardSprite(cards.value[cards.value.Count - 1 - i, false], true);
					m_rightDisplay[m_rightDisplay.Count - 1 - i].GetComponent<Image>().sprite = cardSprite;
				}
			}

			for (int i = 0; i < m_leftDisplay.Count; i++) {
				if (cards.value[i, false].cardState == CardState.Tracked) {
					var cardSprite = (m_limboVersion && m_limboCard.value != cards.value[i, false])
						? m_miniDeck.skullBlackSprite
						: m_miniDeck.GetMiniCardSprite(cards.value[i, false], true);
					// Left images are filled in reverse, so card 0 goes to the last left image.
					m_leftDisplay[m_leftDisplay.Count - 1 - i].GetComponent<Image>().sprite = cardSprite;
				}
			}
		} else {
			for (int i = 0; i < m_leftDisplay.Count; i++) {
				if (cards.value[cards.value.Count - 1 - i, false].cardState == CardState.Tracked) {
					var cardSprite = (m_limboVersion && m_limboCard.value != cards.value[cards.value.Count - 1 - i, false])
						? m_miniDeck.skullBlackSprite
						: m_miniDeck.GetMiniCardSprite(cards.value[cards.value.Count - 1 - i, false], true);
					// Here the left images take cards from the end of the deck in forward order,
					// and the right images take cards from the start.
					m_leftDisplay[i].GetComponent<Image>().sprite = cardSprite;
				}
			}

			for (int i = 0; i < m_rightDisplay.Count; i++) {
				if (cards.value[i, false].cardState == CardState.Tracked) {
					var cardSprite = (m_limboVersion && m_limboCard.value != cards.value[i, false])
						? m_miniDeck.skullBlackSprite
						: m_miniDeck.GetMiniCardSprite(cards.value[i, false], true);
					m_rightDisplay[i].GetComponent<Image>().sprite = cardSprite;
				}
			}
		}
		
		UpdateDisplay();
	}

	public void UpdateDisplay() {
		Vector3 currentPos = m_displayParent.position;
		
		// Spacings are set for a 1920 by 1080 layout and scaled by screen size; at 3840 pixels
		// wide each horizontal gap doubles.
		Vector2 referenceResolution = new Vector2(1920, 1080);
		Vector2 canvasScale = new Vector2(Screen.width / referenceResolution.x, Screen.height / referenceResolution.y);
		
		float moveTime = 0.15f;
		
		for (int i = 0; i < m_leftDisplay.Count; i++) {
			RectTransform currentRectTransform = m_leftDisplay[i].GetComponent<RectTransform>();
            
			if (currentRectTransform) {
				currentRectTransform.SetSiblingIndex(i);
			}
			
			// Completing a running move first makes each new tween start from the previous slot
			// instead of from mid-flight.
			currentRectTransform.DOComplete();
			currentRectTransform.DOMove(currentPos, moveTime);

			// The larger separation is added after the last image of a group, so the three groups
			// read as separate piles.
			if (i == m_leftDisplay.Count - 1) {
				currentPos.x += m_deckSeperationDistance * canvasScale.x;
			} else {
				currentPos.x += m_unshuffledDeckDistance * canvasScale.x;
			}
		}

		for (int i = 0; i < m_deckDisplay.Count; i++) {
			RectTransform currentRectTransform = m_deckDisplay[i].GetComponent<RectTransform>();
			
			if (currentRectTransform) {
				currentRectTransform.SetSiblingIndex(i);
			}

			currentRectTransform.DOComplete();
			currentRectTransform.DOMove(currentPos, moveTime);
			
			if (i == m_deckDisplay.Count - 1) {
				currentPos.x += m_deckSeperationDistance * canvasScale.x;
			} else {
				currentPos.x += m_shuffledCardsDistance * canvasScale.x;
			}
		}

		for (int i = 0; i < m_rightDisplay.Count; i++) {
			RectTransform currentRectTransform = m_rightDisplay[i].GetComponent<RectTransform>();

			if (currentRectTransform) {
				currentRectTransform.SetSiblingIndex(i);
			}

			currentRectTransform.DOComplete();
			currentRectTransform.DOMove(currentPos, moveTime);
			
			if (i == m_rightDisplay.Count - 1) {
				currentPos.x += m_deckSeperationDistance * canvasScale.x;
			} else {
				currentPos.x += m_unshuffledDeckDistance * canvasScale.x;
			}
		}
	}

	public void ShuffleLeft(CardsVar cards) {
		m_leftCardCount--;
		
		if (m_leftDisplay.Count > 0) {
			// The left pile's last image, the one next to the middle, moves to the end of the
			// middle list.
			GameObject lastDisplay = m_leftDisplay[^1];
			
			m_leftDisplay.RemoveAt(m_leftDisplay.Count - 1);
			m_deckDisplay.Add(lastDisplay);
		}
		
		CorrectDisplay(cards);
		UpdateDisplay();
	}

	public void ShuffleRight(CardsVar cards) {
		m_rightCardCount--;
		
		if (m_rightDisplay.Count > 0) {
			// The right pile's first image, the one next to the middle, moves to the end of the
			// middle list.
			GameObject firstDisplay = m_rightDisplay[0];
			
			m_rightDisplay.RemoveAt(0);
			m_deckDisplay.Add(firstDisplay);
		}
		
		CorrectDisplay(cards);
		UpdateDisplay();
	}

	/// <summary>
	/// Destroys every image from a previous setup. Before the first setup the lists are null and
	/// nothing happens.
	/// </summary>
	public void ClearDisplay() {
		if (m_deckDisplay == null || m_leftDisplay == null || m_rightDisplay == null) {
			return;
		}
		
		List<GameObject> deckDisplayCopy = new List<GameObject>(m_deckDisplay);
		List<GameObject> leftDisplayCopy = new List<GameObject>(m_leftDisplay);
		List<GameObject> rightDisplayCopy = new List<GameObject>(m_rightDisplay);
		
		for (int i = 0; i < deckDisplayCopy.Count; i++) {
			Destroy(m_deckDisplay[i]);
		}
		
		for (int i = 0; i < leftDisplayCopy.Count; i++) {
			Destroy(m_leftDisplay[i]);
		}
		
		for (int i = 0; i < rightDisplayCopy.Count; i++) {
			Destroy(m_rightDisplay[i]);
		}
	}
	
	private void CorrectDisplay(CardsVar cards) {
		// Middle images are matched to cards by index, and any image whose card is Unknown goes
		// back to the back sprite.
		for (int i = 0; i < m_deckDisplay.Count; i++) {
			if (cards.value[i, false].cardState == CardState.Unknown) {
				m_deckDisplay[i].GetComponent<Image>().sprite = m_miniDeck.backCardColorSprite;
			}
		}
	}
}
