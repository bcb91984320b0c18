/*
 * Binds one map node to a location asset and sets its names and icon from the save state. Init
 * removes the node when it has no location or the location is not unlocked at index 0. Otherwise a
 * completed location shows the star, an unavailable one shows the unavailable sprite, and the rest
 * show the available sprite and pulse. MapController calls Selected and Unselected to show the
 * ring and to stop or restart the pulse.
 */
using Fentafen.Localisation;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class MapLocationUI : MonoBehaviour
{
    //Instance of each node corresponding to a location
    [SerializeField] private MapLocation locationData;

    public MapLocation location
    {
        get => locationData;
        private set => locationData = value;
    }

    [SerializeField] public Interaction interaction;
    [SerializeField] private GameObject newBanner;
    [SerializeField] private LocalisedText localisedMainName;
    [SerializeField] private LocalisedText localisedLocationName;
    [SerializeField] private TMP_Text mainName;
    [SerializeField] private TMP_Text locationName;
    [SerializeField, Space, FormerlySerializedAs("dot")] private SpriteRenderer icon;
    [SerializeField] private SpriteRenderer selectionRing;

    [SerializeField] private Sprite available;
    [SerializeField] private Sprite unavailable;
    [SerializeField] private Sprite star;

    [SerializeField, Space] private float selectionPulseRate;
    [SerializeField] private float selectionPulseSize;

    private bool shouldPulse;

    public bool Init()
    {
        interaction.Init();

        // Delete UI Node if location is null
        if (location == null || !location.IsUnlocked(0))
        {
            Destroy(gameObject);
            return false;
        }

        localisedMainName.SetText(location.MainName);
        localisedLocationName.SetText(location.LocationName);

        // Check if player has previously completed all tasks at location
        bool isCompleted = MapManager.Instance.State.IsCompleted(location);
        bool isUnavailable = MapManager.Instance.State.IsUnavailable(location);

        // Set map icon visual
        shouldPulse = !(isCompleted || isUnavailable);
        // Completed takes priority over unavailable when both hold.
        if (isCompleted)
        {
            icon.sprite = star;
        }
        else if (isUnavailable)
        {
            icon.sprite = unavailable;
        }
        else
        {
            icon.sprite = available;
        }

        Unselected();
        return true;
    }

    public void Selected()
    {
        selectionRing.enabled = true;
        // Resets the scale left by the pulse before stopping it, so a selected icon sits at its
        // rest size.
        icon.transform.localScale = Vector3.one;

        StopAllCoroutines();
    }

    public void Unselected()
    {
        // Clears the Pressed state on the node's Interaction.
        interaction.Activate(InteractionType.Pressed, false);
        selectionRing.enabled = false;
        if (shouldPulse)
        {
            StartCoroutine(PulseDot());
        }
    }

    /// <summary>
    /// Coroutine that pulsates location marker
    /// </summary>
    private IEnumerator PulseDot()
    {
        Transform t = icon.transform;
        while (true)
        {
            // The scale swings between 1 − size and 1 + size, with one cycle every 2π / rate
            // seconds; for example, a size of 0.1 gives a range of 0.9 to 1.1. The loop runs until
            // the coroutine is stopped.
            t.localScale = (1f + selectionPulseSize * Mathf.Sin(selectionPulseRate * Time.time)) * Vector3.one;
            yield return null;
        }
    }

    private void OnDrawGizmos()
    {
        Vector3 origin = transform.position;
        Vector3 textScale = locationName.transform.lossyScale;
        // Boxes each label by its rendered size times its world scale, padded 0.5 wide, and adds a
        // unit box at the icon.
        float width = locationName.renderedWidth * textScale.x;
        float height = locationName.renderedHeight * textScale.y;
        Vector2 size = new(width + 0.5f, height);
        Gizmos.DrawWireCube(origin + locationName.transform.localPosition, size.AsVector3(1));

        textScale = mainName.transform.lossyScale;
        width = mainName.renderedWidth * textScale.x;
        height = mainName.renderedHeight * textScale.y;
        size = new(width + 0.5f, height);
        Gizmos.DrawWireCube(origin + mainName.transform.localPosition, size.AsVector3(1));

        size = Vector2.one;
        Gizmos.DrawWireCube(origin + icon.transform.localPosition, size.AsVector3(1));
    }

    private void OnValidate()
    {
        if (location == null)
        {
            return;
        }

        // In the editor, shows the raw names straight from the assigned asset.
        mainName.text = location.MainName;
        locationName.text = location.LocationName;
    }
}
