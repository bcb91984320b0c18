/*
 * Starts a UI fade through TransitionUI when an instance exists. It finishes at once, or, with
 * waitToComplete set, Update polls until fadeTime seconds of game time have passed since Start.
 * That wait runs its full length even when no TransitionUI instance exists.
 */
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Util/FadeUI")]
    class Fade : Direction
    {
        [SerializeField] private bool fadeIn;
        [SerializeField] private bool waitToComplete;
        [SerializeField] private float fadeTime;
        [SerializeField] private Color color;

        private float startTime;

        public override void Start()
        {
            startTime = Time.time;

            TransitionUI.Instance?.Fade(fadeIn, fadeTime, color);

            if (!waitToComplete) Stop();
        }

        public override void Update()
        {
            if (!waitToComplete) return;

            if (Time.time > startTime + fadeTime)
            {
                Stop();
            }
        }
    }
}
