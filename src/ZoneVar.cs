/*
 * A variable asset for Zone that saves the zone's Id and restores it by looking the Id up in
 * IdManager and taking the Zone component of the result. This file also declares the function and
 * reference types with an exposed equality test.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
[CreateAssetMenu(menuName = "Vars / Zone")]
public class ZoneVar : GenericVar<Zone, ZoneVar, ZoneFunc, ZoneRef>
{

    public override void Save()
    {
        SaveSystem.WriteString(ValueKey, value.Ref()?.Id);
    }

    public override void OnLoadComplete(string saveData)
    {
        // When Ref() on the lookup result gives null, the var is set to null instead of throwing.
        Zone zone = IdManager.Lookup(saveData).Ref()?.GetComponent<Zone>();
        value = zone;
    }
}

[Serializable]
public class ZoneFunc : GenericFunc<Zone> {}

[Serializable]
public class ZoneRef : GenericRef<Zone, ZoneVar, ZoneFunc, ZoneRef>
{
	[ExposedFunction("Equality/Zone")]
	private static bool IsEqualTo(ZoneRef a, ZoneRef b) => a?.value == b?.value;
}
