/*
 * Either initialises the shared wake-up fade or starts it with the given duration, then finishes
 * without waiting for the fade to end.
 */
using System;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Effects/Reborn Wake Up Fade Controller")]
    class RebornWakeUpFadeController : Direction
    {
        [SerializeField] private Mode mode;
        [SerializeField] private FloatRef duration;

        public override void Start()
        {
            // Any value outside the two modes does nothing but still finishes.
            switch (mode)
            {
                case Mode.Initialise:
                    RebornWakeUpFade.Instance.Initialise();
                    break;
                case Mode.Fade:
                    RebornWakeUpFade.Instance.Fade(duration);
                    break;
            }
            Stop();
        }

        [Serializable]
        private enum Mode
        {
            Initialise,
            Fade
        }
    }
}
