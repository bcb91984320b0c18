/*
 * In Awake, records this object's location and visit as the current map visit through
 * SetMapVisitManager. Validate calls the location's scene lookups, ignores their results, and
 * reports success when Foundation.Assert.DidAssert is false.
 */
using System.Linq;
using UnityEngine;

public class SetMapVisit : MonoBehaviour
{
    [SerializeField]
    private MapLocationRef location;

    [SerializeField]
    private IntRef visit;

    public void Awake()
    {
        // Awake ignores the result, so the visit is set even when validation fails.
        Validate();
        SetMapVisitManager.Instance.SetMapVisit((MapLocation)location, (int)visit);
    }

    public bool Validate()
    {
        string activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        location.value?.GetMainScene(visit.value);
        location.value?.GetCarriageScene(visit.value);
        location.value?.GetExtraScenes(visit.value).Contains(activeScene);
        return !Foundation.Assert.DidAssert;
    }
}
