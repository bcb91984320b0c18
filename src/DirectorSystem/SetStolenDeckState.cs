namespace DirectorSystem
{
    using UnityEngine;
    using DialogueSystem;
    using UI;
    using Fentafen;
    using CardSystem;
    using CharacterSystem;
    using UnityEngine.SceneManagement;
    using Scenes;
    using Fentafen.Events;
    using TMPro;
    [CreateDirectionMenu("Set Var/Stolen Deck State")]
    class SetStolenDeckState: Direction
    {
        /// <summary>
        /// Changes no value; it only completes at once, so the sequence moves straight on.
        /// </summary>
        public override void Start()
        {
            Stop();
        }
    }
}
