using System;
using UnityEngine;

#region Var class.

#nullable enable
[Serializable]
[CreateAssetMenu(menuName = "Vars / Card")]
public class CardVar : GenericVar<Card, CardVar, CardFunc, CardRef>
{
    public override void Save()
    {
        // A null card is saved as an empty string.
        var serialisedCard = value is not null ? value.Serialise() : string.Empty;
        SaveSystem.WriteString(ValueKey, serialisedCard);
    }

    public override void OnLoadComplete(string saveData)
    {
        // An empty string restores a null card; otherwise loads into the existing value, which must already be set.
        if (string.IsNullOrEmpty(saveData))
        {
            value = null;
            return;
        }
        value.Deserialise(saveData);
    }
}
#nullable restore
#endregion
