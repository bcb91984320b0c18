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
        // Loads into the existing value, which must already be set.
        value.Deserialise(saveData);
    }
}
#nullable restore
#endregion
