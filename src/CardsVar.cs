/*
 * Saves and loads a card collection variable as one serialized string, and resets it by copying
 * the default cards into a new collection.
 */
using System;
using UnityEngine;

#region Var class.

#nullable enable
[Serializable]
[CreateAssetMenu(menuName = "Vars / Cards")]
public class CardsVar : GenericVar<Cards, CardsVar, CardsFunc, CardsRef>
{
    public override void Save()
    {
        string serialisedCards = value.Serialise();
        SaveSystem.WriteString(ValueKey, serialisedCards);
    }

    public override void OnLoadComplete(string saveData)
    {
        // Loads into the existing collection instead of creating one, so value must already be set
        // before loading.
        value.Deserialise(saveData);
    }
    
    public override void ResetValue()
    {
        // Read-only vars keep their value, and so do vars not set to reset to their default.
        if (IsReadOnly)
        {
            return;
        }

        if (IsResetToDefault)
        {
            var defaultValue = DefaultValue;
            // A new collection is filled so that later changes to the value leave the default's
            // own collection unchanged. A null default resets to an empty collection.
            var cards = new Cards();

            if (defaultValue != null)
            {
                foreach (var card in defaultValue) cards.Add(card);
            }
            _directValueAccess = cards;
        }
    }
}
#nullable restore
#endregion
