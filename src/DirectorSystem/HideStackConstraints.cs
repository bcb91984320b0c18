/*
 * Clears the display of the HandStackUIController singleton and finishes in the same call.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("UI/Hide Stack Constraints")]
    class HideStackConstraints : Direction
    {
        public override void Start()
        {
            HandStackUIController.Instance.ClearDisplay();
            
            Stop();
        }
    }
}
