/*
 * A variable asset for TableData. It saves through the value's own GetSerialization and loads with
 * FromSerialization into the existing object. Reset builds a fresh TableData from the default's
 * seats rather than sharing the default object.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
[CreateAssetMenu(menuName = "Vars / TableData")]
public class TableDataVar : GenericVar<TableData, TableDataVar, TableDataFunc, TableDataRef>
{
    public override void Save()
    {
        SaveSystem.WriteString(ValueKey, value.GetSerialization());
    }

    public override void OnLoadComplete(string saveData)
    {
        // The current object is changed in place, skipping the setter, so the read-only check,
        // IsDirty and the event are all bypassed. With an override active, the loaded data goes
        // into the object that the override returns.
        value.FromSerialization(saveData);
    }
    
    public override void ResetValue()
    {
        if (readOnly)
        {
            return;
        }
        if (!resetToDeafault)
        {
            return;
        }
        // Unlike the base reset, IsDirty is not cleared here.
        _value = new TableData(DefaultValue.seats);
    }

}

[Serializable]
public class TableDataFunc : GenericFunc<TableData> {}

[Serializable]
public class TableDataRef : GenericRef<TableData, TableDataVar, TableDataFunc, TableDataRef>
{
	[ExposedFunction("Equality/TableData")]
	private static bool IsEqualTo(TableDataRef a, TableDataRef b) => a?.value == b?.value;
}
