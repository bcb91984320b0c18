/*
 * Asks the MapManager instance to reset the map after a death, then stops at once.
 */
using UnityEngine;

namespace DirectorSystem {
    [CreateDirectionMenu("Map/Reset After Death")]
    class ResetMapAfterDeath : Direction
    {
        public override void Start()
        {
            MapManager.Instance.ResetAfterDeath();
            Stop();
        }
    }
}
