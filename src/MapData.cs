/*
 * Asset holding map locations. Lookup by save ID returns the first match or the default value.
 * Lookup by section returns every matching location, evaluated lazily.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "New Map Data", menuName = "Map/Map Data")]
public class MapData : ScriptableObject
{
    [FormerlySerializedAs("locations")]
    [SerializeField]
    MapLocation[] m_Locations;
    public IEnumerable<MapLocation> Locations => m_Locations;

    public MapLocation GetLocationBySaveID(string saveID) => m_Locations.FirstOrDefault(l => l.SaveID == saveID);
    public IEnumerable<MapLocation> GetLocationsBySection(int sectionID) => m_Locations.Where(l => l.Section == sectionID);
}
