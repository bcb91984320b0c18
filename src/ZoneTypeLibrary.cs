using UnityEngine;

/// <summary>
/// Must sit in Resources at ZoneTypes/ZoneTypeLibrary. If it is missing, every static accessor
/// throws because the loaded library is null.
/// </summary>
[CreateAssetMenu(menuName = "Enum Assets/Zone Type Library")]
public class ZoneTypeLibrary : ScriptableObject {

  private const string AssetPath = "ZoneTypes/ZoneTypeLibrary";
  private static ZoneTypeLibrary _diff;
  private static ZoneTypeLibrary diff {
    get {
      if (_diff == null) {
        _diff = Resources.Load<ZoneTypeLibrary>(AssetPath);
      }
      return _diff;
    }
  }

  [SerializeField] private ZoneType chairLeft;
  [SerializeField] private ZoneType chairRight;
  [SerializeField] private ZoneType actor;
  [SerializeField] private ZoneType custom;
  [SerializeField] private ZoneType tableLong;
  [SerializeField] private ZoneType tableShort;

  /// <summary>
  /// These checks go through the static accessors. They therefore inspect the asset loaded from
  /// AssetPath, which need not be this instance.
  /// </summary>
  private void OnEnable() {

    if (ChairLeft == null) {
      Debug.LogErrorFormat(this, "No zone type assigned to {0} in the zone type library.", "ChairLeft");
    }
    if (ChairRight == null) {
      Debug.LogErrorFormat(this, "No zone type assigned to {0} in the zone type library.", "ChairRight");
    }
    if (Actor == null) {
      Debug.LogErrorFormat(this, "No zone type assigned to {0} in the zone type library.", "Actor");
    }
    if (Custom == null) {
      Debug.LogErrorFormat(this, "No zone type assigned to {0} in the zone type library.", "Custom");
    }
    if (TableLong == null) {
      Debug.LogErrorFormat(this, "No zone type assigned to {0} in the zone type library.", "TableLong");
    }
    if (TableShort == null) {
      Debug.LogErrorFormat(this, "No zone type assigned to {0} in the zone type library.", "TableShort");
    }
  }

  public static ZoneType ChairLeft => diff.chairLeft;
  public static ZoneType ChairRight => diff.chairRight;
  public static ZoneType Actor => diff.actor;
  public static ZoneType Custom => diff.custom;
  public static ZoneType TableLong => diff.tableLong;
  public static ZoneType TableShort => diff.tableShort;

}
