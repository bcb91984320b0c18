/*
 * Deactivates a target GameObject and completes immediately.
 */
using UnityEngine;

namespace DirectorSystem {
    [CreateDirectionMenu("Game Object/Deactivate")]
    public class DeactivateGameObject : Direction {

        [SerializeField]
        GameObjectVar target = default;
        public GameObjectVar Target => target;
        

        public override void Start() {
            target.value.SetActive(false);
            
            Stop();
        }

        /// <summary>
        /// Extends the base ID check: a target that is set must carry an Activatable component,
        /// otherwise an error is logged and validation fails. An unset target passes.
        /// </summary>
        public override bool Validate() {
            if(!base.Validate()) return false;
            if(target != null && target.value != null && target.value.GetComponent<Activatable>() == null) {
                Debug.LogError("DeactivateGameObject target " + target.value.name + " has no ID", target.value);
                return false;
            }
            return true;
        }
    }
}
