using System.Linq;
using UnityEngine;

/// <summary>
/// Finds objects by the ID on their Id component, whether they are active or not.
/// </summary>
public static class IdManager
{
    public static string GetNewId() => System.Guid.NewGuid().ToString("N");

    public static string[] AllIDs => Object.FindObjectsOfType<Id>(true).Select(id => id.ID).ToArray();

    /// <summary>
    /// Null when no object carries the ID.
    /// </summary>
    public static GameObject Lookup(string id)
    {
        var found = Object.FindObjectsOfType<Id>(true).FirstOrDefault(i => i.ID == id);
        return found != null ? found.gameObject : null;
    }
}
