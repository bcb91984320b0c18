/*
 * Raises the assigned game event each time this component becomes enabled.
 */
using UnityEngine;

namespace Events
{
    public class FireEventOnEnable : MonoBehaviour
    {
        [SerializeField] 
        private GameEvent eventToFire;

        private void OnEnable()
        {
            eventToFire.Raise();
        }
    }
}
