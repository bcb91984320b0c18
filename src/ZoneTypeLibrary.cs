/*
 * Gives static access to a fixed set of ZoneType assets held by a library asset loaded from
 * Resources on first use. Each static property reads through that loaded asset. When a library
 * asset is enabled, it logs an error for every slot left empty.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Enum Assets/Zone Type Library")]
public class ZoneTypeLibrary : ScriptableObject {

  private const string AssetPath = "ZoneTypes/ZoneTypeLibrary";
  private static ZoneTypeLibrary _instance;
  private static ZoneTypeLibrary instance {
    get {
      // Unity's == treats a destroyed asset as null, so the library is loaded again on the next
      // access.
      if (_instance == null) {
        _instance = Resources.Load<ZoneTypeLibrary>(AssetPath);
      }
      return _instance;
    }
  }

  [SerializeField] private ZoneType chairLeft;
  [SerializeField] private ZoneType chairRight;
  [SerializeField] private ZoneType actor;
  [SerializeField] private ZoneType custom;
  [SerializeField] private ZoneType tableLong;
  [SerializeField] private ZoneType tableShort;

  /// <summary>
  /// The checks go through the static properties, so they inspect the asset loaded from AssetPath.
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

  public static ZoneType ChairLeft => instance.chairLeft;
  public static ZoneType ChairRight => instance.chairRight;
  public static ZoneType Actor => instance.actor;
  public static ZoneType Custom => instance.custom;
  public static ZoneType TableLong => instance.tableLong;
  public static ZoneType TableShort => instance.tableShort;

}
