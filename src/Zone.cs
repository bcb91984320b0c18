using UnityEngine;

/// <summary>
/// A place in the scene the player can interact with and actors walk to. Its type gives the
/// interaction and arrival bounds as offsets from its x position; while enabled it is in the
/// zone set and shows a prompt.
/// </summary>
[RequireComponent(typeof(Id))]
public class Zone : MonoBehaviour
{
    [SerializeField] private ZoneType zoneType;
    [SerializeField] private OrderedZoneSet zones;
    [Tooltip("Raised when the player interacts with this zone.")]
    public GameEvent binding;
    [Tooltip("Where the player walks on interacting; this zone when unset.")]
    [SerializeField] private Zone m_ArrivalZone;
    [Tooltip("Interacting raises the binding without walking to the zone.")]
    public bool doNotArriveAt;
    public bool snapToTarget;
    [SerializeField] private ZonePromptIcons promptIcon;
    [SerializeField] private Vector3 promptOffset;

    /// <summary>
    /// Counts the directions waiting on an interaction with this zone.
    /// </summary>
    [HideInInspector] public int ongoingInteractions;

    private ZonePrompt m_Prompt;

    public string Id => GetComponent<Id>()?.ID;
    public float priority => zoneType.priority;
    public Zone arrivalZone => m_ArrivalZone != null ? m_ArrivalZone : this;
    public Vector3 promptPosition => transform.position + promptOffset;

    protected void OnEnable()
    {
        if (m_Prompt == null)
        {
            m_Prompt = ZonePromptManager.instance.CreatePrompt(transform);
            m_Prompt.transform.position = promptPosition;
            m_Prompt.SetIcon(promptIcon);
        }
        m_Prompt.gameObject.SetActive(true);
        zones.Ref()?.Add(this);
    }

    protected void OnDisable()
    {
        zones.Ref()?.Remove(this);
        if (m_Prompt != null) m_Prompt.gameObject.SetActive(false);
    }

    /// <summary>
    /// True when x lies within the type's interaction bounds around this zone.
    /// </summary>
    public bool Covers(float x)
    {
        var centre = transform.position.x;
        return x >= centre + zoneType.left && x <= centre + zoneType.right;
    }

    /// <summary>
    /// The point of the type's arrival bounds nearest to x: an actor coming from the left stops at
    /// the left arrival edge, one already inside stays where it is.
    /// </summary>
    public float ArrivalPosition(float x)
    {
        var centre = transform.position.x;
        return Mathf.Clamp(x, centre + zoneType.leftArrival, centre + zoneType.rightArrival);
    }

    public void SetVisible(bool isVisible) => m_Prompt.Ref()?.SetVisible(isVisible);
    public void SetIdle() => m_Prompt.Ref()?.SetIdle();
    public void SetFocused() => m_Prompt.Ref()?.SetFocused();
    public void SetUnfocused() => m_Prompt.Ref()?.SetUnfocused();
}
