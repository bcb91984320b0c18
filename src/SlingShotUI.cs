/*
 * Draws an aim indicator for a pointer drag or a stick. An arrow turns toward the input and
 * stretches by a pull distance capped at m_maxMovement, with a trail of dot prefabs sized to that
 * distance. ShowIndicator stores the input mode, clears old dots and anchors the arrow at a spawn
 * point. Each UpdateArrowPosition call then recomputes the rotation, length and dot count, and
 * HideIndicator returns the pointer to its original position. Pointer input measures pull from the
 * point where the indicator was shown, while controller input uses the stick's magnitude.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Layouts;

public class SlingShotUI : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameObject m_inputIndicator;
    [SerializeField] private RectTransform m_arrowPointer, m_arrowHead, m_arrowLine, m_trailParent, m_originalPosition;
    [SerializeField] private GameObject m_dotsPrefab;

    [Header("Settings")]
    [SerializeField] private float m_arrowMinX;
    [SerializeField] private float m_lineMinWidth;
    [Space]
    [SerializeField] private float m_maxMovement;
    [SerializeField] private float m_dotSize;

    private readonly List<GameObject> m_dotLine = new List<GameObject>();

    private Vector3 m_spawnedPosition = Vector3.zero;
    private bool m_controllerInput;
    private float m_minAngle;
    private float m_maxAngle;

    public void ShowIndicator(bool controller, float minAngle, float maxAngle, Vector2 pos = default)
    {
        m_controllerInput = controller;
        m_minAngle = minAngle;
        m_maxAngle = maxAngle;
        m_inputIndicator.SetActive(true);
        if (controller)
        {
            m_arrowPointer.position = m_originalPosition.position;
        }

        if(m_dotLine.Count > 0)
        {
            for (int i = m_dotLine.Count - 1; i >= 0; i--)
            {
                Destroy(m_dotLine[i]);
            }
        } 
        m_dotLine.Clear();
        

        // Controller aiming starts from the fixed original position. Pointer aiming starts at the
        // given position, which also becomes the reference point for pull distance.
        m_arrowPointer.position = controller ? m_originalPosition.position : (Vector3)pos;
        m_spawnedPosition = controller ? m_originalPosition.position : (Vector3)pos;

        m_arrowHead.localPosition = new Vector3(m_arrowMinX, 0, 0);
        float newArrowLineWidth = m_lineMinWidth;
        // With no pull, the line is m_lineMinWidth wide and its x is half that width minus 50, the
        // same formula UpdateArrowPosition uses.
        float newLinePosX = (newArrowLineWidth / 2) - 50;
        m_arrowLine.anchoredPosition = new Vector2(newLinePosX, 0);
        m_arrowLine.sizeDelta = new Vector2(newArrowLineWidth, 10);
    }

    public void HideIndicator()
    {
        // Dots are destroyed here only for pointer input; controller dots stay until the next
        // ShowIndicator clears them.
        if (!m_controllerInput)
        {
            if (m_dotLine.Count > 0)
            {
                for (int i = m_dotLine.Count - 1; i >= 0; i--)
                {
                    Destroy(m_dotLine[i]);
                }
            }
            m_dotLine.Clear();
        }
        m_inputIndicator.SetActive(false);
        m_arrowPointer.position = m_originalPosition.position;
    }

    public void UpdateArrowPosition(Vector2 pos)
    {
        float m = 0.0f;
        if (m_controllerInput)
        {
            Vector3 arrowPoint = m_originalPosition.position + (Vector3)pos;
            arrowPoint.z = 0f;
            // For controller input, pos is a stick direction offset from the original position,
            // and pull is m_maxMovement scaled by the stick's magnitude, so half tilt gives half
            // the maximum.
            m_arrowPointer.LookAt(arrowPoint, Vector3.forward);
            m = m_maxMovement * pos.magnitude;
        }
        else
        {
            Vector3 arrowPoint = pos;
            arrowPoint.z = 0f;
            m_arrowPointer.LookAt(arrowPoint, Vector3.forward);
            // Pointer pull is the distance from the spawn position to the current position,
            // measured before capping.
            m = ((Vector3)pos - m_spawnedPosition).magnitude;
        }
        
        if (m > m_maxMovement)
        {
            m = m_maxMovement;
        }
        float newLinePosX = 50;
        if (m > 0)
        {
            // The trail is centred at half the pull plus 50, so a pull of 100 gives x 150 and
            // width 100. With zero pull, it stays at x 50.
            newLinePosX = (m / 2) + 50;
        }
        
        //outline position
        m_trailParent.localPosition = new Vector3(newLinePosX, 0, 0);
        m_trailParent.sizeDelta = new Vector2(m, 25);

        //dot trail spawn
        int noOfDots = Mathf.FloorToInt(Mathf.Abs(m) / m_dotSize);
        // The dot count is the pull divided by the dot size, floored and then halved. For example,
        // a pull of 100 with dot size 10 gives 10, then 5.
        noOfDots /= 2;  //2 rows so split in half        
        if(noOfDots > m_dotLine.Count)
        {
            int noDotsToSpawn = noOfDots - m_dotLine.Count;
            for(int i = 0; i < noDotsToSpawn; i++)
            {
                m_dotLine.Add(Instantiate(m_dotsPrefab, m_trailParent));
            }
        }
        else if (noOfDots < m_dotLine.Count)
        {
            int noDotsDestroy = m_dotLine.Count - noOfDots;
            for (int i = 0; i < noDotsDestroy; i++)
            {
                // Surplus dots are removed from the front of the list, while new dots are added at
                // the back.
                var dot = m_dotLine[0];
                m_dotLine.RemoveAt(0);
                Destroy(dot);
            }
        }

        // The head moves left from m_arrowMinX by the pull while the line widens by the same
        // amount, and the line's x stays at half its width minus 50.
        m_arrowHead.localPosition = new Vector3(m_arrowMinX - m, 0, 0);
        float newArrowLineWidth = m_lineMinWidth + m;
        float newLinePos= (newArrowLineWidth / 2) - 50;
        m_arrowLine.anchoredPosition = new Vector2(newLinePos, 0);
        m_arrowLine.sizeDelta = new Vector2(newArrowLineWidth, 10);
    }
}
