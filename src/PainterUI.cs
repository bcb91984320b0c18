/*
 * Shows a row of card marks and a row of mistake marks. Activate resets them to gray,
 * half-transparent images and shows only the needed count. CardMarked and MistakeMarked then color
 * the next mark in order, and Deactivate restores gray and hides all of them.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

public class PainterUI : MonoBehaviour {
	[Header("GameObject References")] 
	[SerializeField] private Image[] m_cards;
	[SerializeField] private Image[] m_mistakes;

	[Header("Sprites")] 
	[SerializeField] private Sprite m_backGraySprite;
	[SerializeField] private Sprite m_backColorSprite;
	[SerializeField] private Sprite m_mistakeGraySprite;
	[SerializeField] private Sprite m_mistakeColorSprite;

	private int m_markIndexCounter;
	private int m_mistakeCount;

	public void Activate(int cardMarkCount, int allowedMistakeCount) {
		m_markIndexCounter = 0;
		m_mistakeCount = 0;
		if (allowedMistakeCount >= m_mistakes.Length) {
			Debug.Log("[Painter UI] Too many mistakes entered in Painter UI!");
		}
		
		for (int i = 0; i < m_cards.Length; i++) {
			m_cards[i].sprite = m_backGraySprite;
			Color cardColor = m_cards[i].color;
			cardColor.a = 0.5f;
				
			m_cards[i].color = cardColor;
			m_cards[i].gameObject.SetActive(i < cardMarkCount);
		}
		
		for (int i = 0; i < m_mistakes.Length; i++) {
			m_mistakes[i].sprite = m_mistakeGraySprite;
			Color mistakeColor = m_mistakes[i].color;
			mistakeColor.a = 0.5f;
				
			m_mistakes[i].color = mistakeColor;
			// Uses <=, so an allowedMistakeCount of 2 shows mistake marks 0, 1 and 2. A count at
			// or above the array length shows all of them, which the log above reports.
			m_mistakes[i].gameObject.SetActive(i <= allowedMistakeCount);
		}
	}

	public void Deactivate() {
		for (int i = 0; i < m_cards.Length; i++) {
			m_cards[i].sprite = m_backGraySprite;
			Color cardColor = m_cards[i].color;
			cardColor.a = 0.5f;
				
			m_cards[i].color = cardColor;
			m_cards[i].gameObject.SetActive(false);
		}
		
		for (int i = 0; i < m_mistakes.Length; i++) {
			m_mistakes[i].sprite = m_mistakeGraySprite;
			Color mistakeColor = m_mistakes[i].color;
			mistakeColor.a = 0.5f;
				
			m_mistakes[i].color = mistakeColor;
			m_mistakes[i].gameObject.SetActive(false);
		}
	}

	public void CardMarked() {
		// Each call colors the next card and uses the index as is, so callers keep the number of
		// calls since Activate below m_cards.Length.
		m_cards[m_markIndexCounter].sprite = m_backColorSprite;
		
		// A 0.01 second fade brings the half-transparent mark to full alpha almost at once.
		m_cards[m_markIndexCounter].DOFade(1f, 0.01f);
		m_markIndexCounter++;
	}

	public void MistakeMarked() {
		// Mistakes beyond the array's length are ignored.
		if (m_mistakeCount >= m_mistakes.Length) {
			return;
		}
		
		m_mistakes[m_mistakeCount].sprite = m_mistakeColorSprite;
		
		m_mistakes[m_mistakeCount].DOFade(1f, 0.01f);
		m_mistakeCount++;
	}
}
