/*
 * Base class that shows a dealer's deck as a fanned stack of card objects; subclasses build the
 * stack in Setup and BottomCardDeal. m_offset and m_yOffset accumulate how far the next landing
 * spot sits from the start position. Each deal lowers both offsets, and the top remaining card
 * then slides to that spot. The last entry of the list is treated as the top card.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;

/// <summary>
/// Reusable UI component for displaying the dealer's deck during <c>DealerWhichHandTechnique</c>.
/// </summary>
public class DealerDeckDisplayUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] protected GameObject m_cardPrefab;
    [SerializeField] protected Transform m_startPosition;
    [SerializeField] protected GameObject m_parentObject;
    [SerializeField] protected PaintDataVar m_activePaintData;
    [SerializeField] protected SpriteMerge m_spriteMerge;
    [SerializeField] protected SOSpriteDeck m_spriteDeck;

    [Header("Settings")]
    [SerializeField] protected float m_cardSeperationDistance;
    [SerializeField] protected float m_toDealCardSeperation;
    [SerializeField] protected float m_verticalCardDistance;

    protected List<GameObject> m_cardList;
    protected float m_offset;
    protected float m_yOffset;

    /// <summary>
    /// The base version only destroys existing cards and resets the list and offsets; deck, count
    /// and bottomDeal are not used here.
    /// </summary>
    public virtual void Setup(Cards deck, int count, bool bottomDeal = false)
    {
        ClearExistingList();
        m_cardList = new List<GameObject>();
        m_offset = 0;
        m_yOffset = 0;
    }

    /// <summary>
    /// Swaps the top two cards' positions and sorting orders over 0.15 s. After that time it
    /// destroys the card that was second from the top, which now sits at the top position, and
    /// moves the other one to the new landing spot. At least two cards are needed.
    /// </summary>
    public void SecondCardDeal() {
        m_offset -= m_cardSeperationDistance;
        m_yOffset -= m_verticalCardDistance;
        var position_new = m_cardList[m_cardList.Count - 2].transform.position;
        var position_old = m_cardList[m_cardList.Count - 1].transform.position;
        m_cardList[m_cardList.Count - 1].transform.DOMove(position_new, 0.15f);
        m_cardList[m_cardList.Count - 1].GetComponent<SpriteRenderer>().sortingOrder = m_cardList.Count - 2;
        m_cardList[m_cardList.Count - 2].transform.DOMove(position_old, 0.15f);
        m_cardList[m_cardList.Count - 2].GetComponent<SpriteRenderer>().sortingOrder = m_cardList.Count - 1;
        StartCoroutine(removeCard());

        IEnumerator removeCard() {
            yield return new WaitForSeconds(0.15f);
            var to_delete = m_cardList[m_cardList.Count - 2];
            m_cardList.RemoveAt(m_cardList.Count - 2);
            Destroy(to_delete);
            var newPosition = m_startPosition.position; newPosition.x += m_offset;
            newPosition.y += 2 * m_yOffset;
            m_cardList[m_cardList.Count - 1].transform.DOMove(newPosition, .15f);
        }
    }

    public virtual void BottomCardDeal(Cards deck) {
    }

    public void DealCard()
    {
        m_offset -= m_cardSeperationDistance;
        m_yOffset -= m_verticalCardDistance;
        GameObject to_delete = m_cardList[m_cardList.Count - 1];
        m_cardList.RemoveAt(m_cardList.Count - 1);
        Destroy(to_delete);

        Vector3 newPosition = m_startPosition.position;
        // With m_cardSeperationDistance 1 after two deals, m_offset is -2, so the card lands 2.25
        // left of the start; y moves by twice the accumulated vertical step.
        newPosition.x += m_offset * 1.125f;
        newPosition.y += 2 * m_yOffset;
        m_cardList[m_cardList.Count - 1].transform.DOMove(newPosition, 0.15f);
    }

	/// <summary>
	/// Destroys the listed card objects but leaves the list holding their references; Setup
	/// replaces the list right after.
	/// </summary>
	public void ClearExistingList()
	{
		if ( m_cardList != null )
		{
			if ( m_cardList.Count > 0 )
			{
				foreach ( GameObject card in m_cardList )
				{
					Destroy( card );
				}
			}
		}

	}

}
