/*
 * MapLocation var that saves its location as a save ID and turns the ID back into a location on
 * load.
 */
using UnityEngine;
using System;
[CreateAssetMenu(menuName = "Vars / MapLocation")][Serializable]
public partial class MapLocationVar : GenericVar<MapLocation, MapLocationVar, MapLocationFunc, MapLocationRef>
{
    public override void Save()
    {
        // A null location is written as an empty string.
        SaveSystem.WriteString(ValueKey, value != null ? value.SaveID : "");
    }

    public override void OnLoadComplete(string saveData)
    {
        // Blank data restores null; any other ID needs MapManager.Instance ready for the lookup.
        value = string.IsNullOrWhiteSpace(saveData) ? null : MapManager.Instance.Data.GetLocationBySaveID(saveData);
    }
}
[Serializable] public partial class MapLocationFunc : GenericFunc<MapLocation> { }
[Serializable] public partial class MapLocationRef : GenericRef<MapLocation, MapLocationVar, MapLocationFunc, MapLocationRef>
{
	[ExposedFunction("Equality/MapLocation")] static bool IsEqualTo(MapLocationRef a, MapLocationRef b) => a?.value == b?.value;
}
