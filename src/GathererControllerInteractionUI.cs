/*
 * Drives a slot-picking UI in which a selection indicator moves over one of two sets of slot
 * positions: the training set or the normal set, chosen on each ShowController call. The hover
 * position m_showIndex points into m_slotIndex, the list of slots still open. HoverRight and
 * HoverLeft wrap around that list. Select and Deselect swap the canvases and the indicator tint.
 * Gather removes the hovered slot and hides the indicator until GatherEnd shows it again.
 * ShowController must first run with show true, because that call creates m_slotIndex, which the
 * other methods read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GathererControllerInteractionUI : MonoBehaviour
{
    [SerializeField] private GameObject m_selectionIndicator;
    [SerializeField] private GameObject m_collectCardsUI;
    [SerializeField] private GameObject m_selectUICanvas;
    [SerializeField] private GameObject m_deselectUICanvas;
    [SerializeField] private RectTransform[] m_slotsPositions;
    [SerializeField] private RectTransform[] m_trainingSlotsPositions;
    [SerializeField] private Color m_selectedColor;
    [SerializeField] private Color m_deselectedColor;
    
    /// <summary>
    /// Indices into m_usedSlots that have not been gathered yet, kept in ascending order.
    /// </summary>
    private List<int> m_slotIndex;
    private int m_showIndex;
    private RectTransform[] m_usedSlots;

    public void ShowController(bool show, bool practise)
    {
        if (practise)
        {
            m_usedSlots = m_trainingSlotsPositions;
        }
        else
        {
            m_usedSlots = m_slotsPositions;
        }
        
        if (show == true)
        {
            m_slotIndex = new List<int>();
            
            m_showIndex = 0;
            m_selectionIndicator.SetActive(true);
            // Showing always starts the indicator on the first slot of the chosen set.
            m_selectionIndicator.GetComponent<RectTransform>().position = m_usedSlots[m_showIndex].position;
            m_selectUICanvas.SetActive(true);
            m_deselectUICanvas.SetActive(false);
            m_collectCardsUI.SetActive(false);
            m_selectionIndicator.GetComponent<Image>().color = m_deselectedColor;

            // Fills the list with every slot, so 4 slots give [0,1,2,3].
            for (int i = 0; i < m_usedSlots.Length; i++)
            {
                m_slotIndex.Add(i);
            }
        }
        else
        {
            m_selectionIndicator.SetActive(false);
            m_selectUICanvas.SetActive(false);
            m_deselectUICanvas.SetActive(false);
            m_collectCardsUI.SetActive(false);
        }
    }

    public void HoverRight()
    {
        // Wraps to the first open slot; with 3 open slots and m_showIndex at 2, the next index is
        // 0.
        if (m_showIndex + 1 >= m_slotIndex.Count)
        {
            m_showIndex = 0;
        }
        else
        {
            m_showIndex += 1;
        }
        
        ShowHoveredSlot();
    }

    public void HoverLeft()
    {
        if (m_showIndex - 1 < 0)
        {
            // With no open slots left this gives -1, which ShowHoveredSlot skips.
            m_showIndex = m_slotIndex.Count - 1;
        }
        else
        {
            m_showIndex -= 1;
        }

        ShowHoveredSlot();
    }

    /// <summary>
    /// Moves the indicator to the hovered slot, mapped through m_slotIndex because gathered slots
    /// are gone from the list. With no slot left, as after Gather takes the last one, the
    /// indicator stays where it was.
    /// </summary>
    private void ShowHoveredSlot()
    {
        if (m_slotIndex.Count > 0 && m_showIndex < m_slotIndex.Count)
        {
            m_selectionIndicator.GetComponent<RectTransform>().position =
                m_usedSlots[m_slotIndex[m_showIndex]].position;
        }
    }

    public void Select()
    {
        m_selectionIndicator.GetComponent<Image>().color = m_selectedColor;
        m_collectCardsUI.SetActive(true);
        
        m_selectUICanvas.SetActive(false);
        m_deselectUICanvas.SetActive(true);
    }

    public void Deselect()
    {
        m_selectionIndicator.GetComponent<Image>().color = m_deselectedColor;
        m_collectCardsUI.SetActive(false);
        
        m_selectUICanvas.SetActive(true);
        m_deselectUICanvas.SetActive(false);
    }

    public void Gather()
    {
        m_selectionIndicator.SetActive(false);
        m_collectCardsUI.SetActive(false);

        // Removes the hovered slot by value, which works because each slot index appears once;
        // with [0,1,2] and m_showIndex 2 the list becomes [0,1] and the clamp below sets
        // m_showIndex to 1.
        m_slotIndex.Remove(m_slotIndex[m_showIndex]);
        if (m_showIndex + 1 >= m_slotIndex.Count)
        {
            m_showIndex = m_slotIndex.Count - 1;
        }
        else
        {
            m_showIndex += 1;
        }

        m_selectUICanvas.SetActive(false);
        m_deselectUICanvas.SetActive(false);
    }

    public void GatherEnd()
    {
        // Shows the indicator again at the open slot that Gather left in m_showIndex.
        m_selectionIndicator.SetActive(true);
        m_collectCardsUI.SetActive(false);
        
        ShowHoveredSlot();

        m_selectUICanvas.SetActive(true);
        m_deselectUICanvas.SetActive(false);
    }
    
    /// <summary>
    /// Returns the position in m_usedSlots, not the hover position among the remaining slots.
    /// </summary>
    public int HoverSpot()
    {
        return m_slotIndex[m_showIndex];
    }

    public void SelectCanvasDisplay(bool show)
    {
        // The select and deselect canvases are kept opposite to each other.
        m_selectUICanvas.SetActive(show);
        m_deselectUICanvas.SetActive(!show);
    }

    public void HideUI()
    {
        m_selectUICanvas.SetActive(false);
        m_deselectUICanvas.SetActive(false);
    }
}
