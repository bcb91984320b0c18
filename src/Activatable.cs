using UnityEngine;

/// <summary>
/// Marks a GameObject the director may activate or deactivate. Its active state is saved under
/// the object's Id, so a load shows or hides it as it was.
/// </summary>
[RequireComponent(typeof(Id))]
public class Activatable : MonoBehaviour
{
    private string Key => "activatable." + GetComponent<Id>().ID;

    public void Serialise()
    {
        SaveSystem.WriteBool(Key, gameObject.activeSelf);
    }

    /// <summary>
    /// An object with nothing saved keeps its current state.
    /// </summary>
    public void Deserialise()
    {
        if (SaveSystem.ReadString(Key) != null)
        {
            gameObject.SetActive(SaveSystem.ReadBool(Key));
        }
    }
}
