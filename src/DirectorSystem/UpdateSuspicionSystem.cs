/*
 * A retired direction that only logs a deprecation error and stops at once. It has no
 * CreateDirectionMenu attribute.
 */
using UnityEngine;

namespace DirectorSystem
{
    class UpdateSuspicionSystem : Direction
    {
        public override void Start()
        {
            Debug.LogError("Direction node UpdateSuspicionSystem is deprecated!");

            Stop();
        }
    }
}
