/*
 * Only calls Stop when started: it reads and writes no variable, so it finishes at once with no
 * effect.
 */
namespace DirectorSystem
{
    using UnityEngine;
    using UI;
    using Fentafen;
    using UnityEngine.SceneManagement;
    using Scenes;
    using TMPro;
    [CreateDirectionMenu("Set Var/Stolen Deck State")]
    class SetStolenDeckState: Direction
    {
        public override void Start()
        {
            Stop();
        }
    }
}
