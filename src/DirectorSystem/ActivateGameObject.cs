/*
 * A direction that switches its target game object on and ends itself straight away. Validate adds
 * one check: a target object that exists but lacks an Activatable component fails.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Game Object/Activate")]
    public class ActivateGameObject : Direction
    {
        [SerializeField] private GameObjectVar target = null;
        public GameObjectVar Target => target;

        public override void Start()
        {
            target.value.SetActive(true);
            Stop();
        }

        public override bool Validate()
        {
            if(!base.Validate())
            {
                return false;
            }

            // A null variable or a null value passes this check; it fails only for an existing
            // object without Activatable.
            if(target != null && target.value != null && target.value.GetComponent<Activatable>() == null)
            {
                Debug.LogError($"ActivateGameObject target {target.value.name} has no ID", target.value);
                return false;
            }

            return true;
        }
    }
}
