/*
 * Offsets a RectTransform's anchored position along one axis by a float reference's value. The
 * offset can optionally be added to the position the rect had in Awake. It is applied on enable
 * and again whenever any trigger event is raised; listeners are registered on enable and removed
 * on disable.
 */
using UnityEngine;

/// <summary>
/// Sets the inset of a RectTransform to a value obtained from an external FloatRef.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class RectTransformDynamicInset : MonoBehaviour, IGameEventListener
{
    [SerializeField] FloatRef inset;
    [SerializeField] GameEvent[] triggers;
    [SerializeField] RectTransform.Edge from;
    [SerializeField] bool maintainInitialInset = false;
    RectTransform m_rect;
    float m_initialInset = 0f;
    
    void Awake()
    {
        m_rect = transform as RectTransform;
        // Without the float reference or a RectTransform, the component destroys itself and sets
        // nothing up.
        if (inset == null || m_rect == null)
        {
            // Destroy this component
            Destroy(this);
            return;
        }

        // Otherwise m_initialInset stays 0, so the inset alone sets the coordinate.
        if (!maintainInitialInset)
        {
            return;
        }

      // Left and Right read x, and Top and Bottom read y, matching the axis that ApplyInset
      // writes.
      switch (from)
        {
          case RectTransform.Edge.Left:
          case RectTransform.Edge.Right:
              m_initialInset = m_rect.anchoredPosition.x;
              break;
          case RectTransform.Edge.Top:
          case RectTransform.Edge.Bottom:
              m_initialInset = m_rect.anchoredPosition.y;
              break;
          default:
              break;
        }
    }

    void OnEnable()
    {
        foreach (var trigger in triggers) trigger.RegisterListener(this);
        
        // The inset is also applied on enable, so the position is right before any trigger fires.
        ApplyInset();
    }
    
    void OnDisable()
    {
        foreach (var trigger in triggers) trigger.UnregisterListener(this);
    }

    public void OnEventRaised(GameEvent raisedEvent)
    {
        ApplyInset();
    }

    /// <summary>
    /// Left and Bottom add the inset and Right and Top subtract it, moving the rect away from the
    /// chosen edge. For example, with an initial y of 10 and an inset of 30, Top gives y = −20 and
    /// Bottom gives 40. The other coordinate is left unchanged.
    /// </summary>
    void ApplyInset()
    {
        switch (from)
        {
            case RectTransform.Edge.Left:
                m_rect.anchoredPosition = m_rect.anchoredPosition.NewX(m_initialInset + (float)inset);
                break;
            case RectTransform.Edge.Right:
                m_rect.anchoredPosition = m_rect.anchoredPosition.NewX(m_initialInset - (float)inset);
                break;
            case RectTransform.Edge.Top:
                m_rect.anchoredPosition = m_rect.anchoredPosition.NewY(m_initialInset - (float)inset);
                break;
            case RectTransform.Edge.Bottom:
                m_rect.anchoredPosition = m_rect.anchoredPosition.NewY(m_initialInset + (float)inset);
                break;
        }
    }
}
