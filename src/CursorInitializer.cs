/*
 * Sets the hardware cursor texture and its hotspot once, when the object awakes.
 */
using UnityEngine;

public class CursorInitializer : MonoBehaviour
{
    [SerializeField] Texture2D cursor;
    [SerializeField] Vector2 hotSpot;

    private void Awake()
    {
        Cursor.SetCursor(cursor, hotSpot, CursorMode.Auto);
    }
}
