/*
 * Waits until more than waitDuration seconds of game time have passed since Start, checking on
 * each Update, then stops.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Wait/Wait for Seconds")]
    class WaitForSeconds : Direction
    {
        [SerializeField] FloatRef waitDuration;
        float startTime;

        public override void Start()
        {
            startTime = Time.time;
        }

        public override void Update()
        {
            // Time.time is scaled game time. With a 2 second duration starting at 10, Stop happens
            // on the first Update after 12.
            if (Time.time > startTime + (float)waitDuration)
                Stop();
        }
    }
}
