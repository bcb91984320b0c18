/*
 * Keeps a row of small card images spawned from a prefab under this RectTransform and identifies
 * each shown card only by its mini sprite from the sprite deck. Adding a card first removes an
 * existing image with the same sprite, so repeated adds of one card do not stack copies. One
 * DisplayCard overload then re-labels every spawned image from the end of a deck. The other can
 * write the card to a shared card variable and switch on a child marker. Clearing is either
 * immediate or follows a half-second fade.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// Reusable UI component for displaying a number of salient cards.
/// </summary>
public class ChosenCardDisplay : MonoBehaviour
{
    [SerializeField] private GameObject m_cardPrefab;
    [SerializeField] private SOSpriteDeck m_cardSprites;
    [SerializeField] private CardVar correctnessParameter;

    /// <summary>
    /// Spawned images in the order they were added; every lookup and removal walks this list.
    /// </summary>
    private List<GameObject> m_spawnedObjects = new List<GameObject>();
    private RectTransform m_parent;

    private void Awake() {
        m_parent = GetComponent<RectTransform>();
    }

    /// <summary>
    /// After adding, image i takes the sprite of deck[Count-1-i]: with three images they show the
    /// last, second-to-last and third-to-last deck cards. The deck needs at least as many cards as
    /// there are images.
    /// </summary>
    public void DisplayCard(Card singleCard, Cards deck) {
        Sprite cardSprite = m_cardSprites.GetMiniCardSprite(singleCard);
        RemoveCardFromDisplay(singleCard);

        var newObject = Instantiate(m_cardPrefab, Vector3.zero, Quaternion.identity, m_parent);
        newObject.GetComponent<Image>().sprite = cardSprite;

        m_spawnedObjects.Add(newObject);

        for (int i = 0; i < m_spawnedObjects.Count; i++) {
            Sprite cardSprite2 = m_cardSprites.GetMiniCardSprite(deck[deck.Count - 1 - i]);
            m_spawnedObjects[i].GetComponent<Image>().sprite = cardSprite2;
        }
    }

    public void DisplayCard(Card singleCard, BoolRef correctnessCondition = null) {
        Sprite cardSprite = m_cardSprites.GetMiniCardSprite(singleCard);
        RemoveCardFromDisplay(singleCard);

        var newObject = Instantiate(m_cardPrefab, Vector3.zero, Quaternion.identity, m_parent);
        newObject.GetComponent<Image>().sprite = cardSprite;

        if (correctnessCondition != null) {
            // Correctness of this display is relevant to game progress
            if (correctnessParameter != null) {
                correctnessParameter.value = singleCard;
                // Child 0 is switched on when the condition holds and child 1 otherwise.
                newObject.transform.GetChild(correctnessCondition ? 0 : 1).gameObject.SetActive(true);
            }
            else {
                Debug.LogWarning($"Attempting to display correctness of card in ChosenCardDisplay but no {nameof(correctnessParameter)} referenced to set");
            }
        }

        m_spawnedObjects.Add(newObject);
    }

    public bool ExistsInSelection(Card singleCard) {
        Sprite targetSprite = m_cardSprites.GetMiniCardSprite(singleCard);

        bool exists = false;
        foreach (GameObject obj in m_spawnedObjects) {
            if (obj.GetComponent<Image>().sprite == targetSprite) {
                exists = true;
                break;
            }
        }

        return exists;
    }

    /// <summary>
    /// Removes only the first image whose sprite matches; if none matches, nothing changes.
    /// </summary>
    public void RemoveCardFromDisplay(Card card) {
        Sprite targetSprite = m_cardSprites.GetMiniCardSprite(card);

        GameObject toDestroy = null;
        foreach (GameObject obj in m_spawnedObjects) {
            if (obj.GetComponent<Image>().sprite == targetSprite) {
                toDestroy = obj;
                break;
            }
        }

        if (toDestroy != null) {
            m_spawnedObjects.Remove(toDestroy);
            Destroy(toDestroy);
        }
    }

    // Gets rid of all cards on the screen
    public void ClearCards(bool immediately = false) {
        if (immediately) {
            DestroyCards();
        }
        else {
            StartCoroutine(ClearCardsSmoothly());
        }
    }

    private IEnumerator ClearCardsSmoothly() {
        if (m_spawnedObjects.Count > 0) {
            // The list is copied and cleared at once, so cards added during the fade are not
            // destroyed along with the fading ones.
            List<GameObject> fading = new List<GameObject>(m_spawnedObjects);
            m_spawnedObjects.Clear();
            foreach (GameObject card in fading) {
                card.GetComponent<Image>().DOFade(0f, 0.5f);
            }

            // Matches the 0.5 s fade length, so the objects are destroyed as they reach zero
            // alpha.
            yield return new WaitForSeconds(0.5f);

            foreach (GameObject card in fading) {
                Destroy(card);
            }
        }
    }

    private void DestroyCards() {
        List<GameObject> temp_list = new List<GameObject>(m_spawnedObjects);

        for (int i = 0; i < temp_list.Count; i++) {
            Destroy(m_spawnedObjects[i]);
        }

        m_spawnedObjects.Clear();
    }

}
