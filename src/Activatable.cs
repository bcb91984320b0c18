using UnityEngine;

/// <summary>
/// An object the director switches on and off (ActivateGameObject / DeactivateGameObject). Saves
/// keep whether it is active under the ID of its Id component.
/// </summary>
[RequireComponent(typeof(Id))]
public class Activatable : MonoBehaviour
{
    string Key => "activatable." + GetComponent<Id>().ID;

    public void Serialise() => SaveSystem.WriteBool(Key, gameObject.activeSelf);

    /// <summary>
    /// An object with no saved record keeps its state.
    /// </summary>
    public void Deserialise()
    {
        if (SaveSystem.ReadString(Key) != null)
            gameObject.SetActive(SaveSystem.ReadBool(Key));
    }
}
