/*
 * Starts a dialogue node through the DialogueController and, unless continueImmediately is set,
 * waits for the dialogue-complete event before completing. A snapshot save is taken first when the
 * SaveManager allows autosave. Start and Stop register and unregister the listener under the same
 * flag.
 */
using UnityEngine;
using System.Collections.Generic;
using Save;

namespace DirectorSystem
{
    [CreateDirectionMenu("Dialogue/Dialogue")]
    public class Dialogue : Direction, IGameEventListener
    {
        [SerializeField]
        GameEvent dialogueComplete      = default;
        
        [SerializeField]
        string node = default;
        [SerializeField]
        Talker defaultTalker = default;
        [SerializeField]
        List<Talker> talkersToExclude = default;
        [Tooltip("Move to the next direction immediately instead of waiting for the dialogue to complete.")]
        [SerializeField]
        bool continueImmediately = false;
        [SerializeField]
        bool autoIncludePlayer = true;
        
        public override void Start() {
            // Automatically snapshot before dialogue, to avoid dialogue soft-locks.
            AutoSave();
            // Get ourselves registered.
            if(!continueImmediately) dialogueComplete.RegisterListener(this);
            // Play the corresponding dialogue node.
            DialogueController.instance.StartDialogue(node, defaultTalker, false, false, autoIncludePlayer, talkersToExclude);
            if(continueImmediately) Stop();
        }

        public override void Stop() {
            if(!continueImmediately) dialogueComplete.UnregisterListener(this, false);
            base.Stop();
        }

        public void OnEventRaised(GameEvent raisedEvent) {
            Stop();
        }

        /// <summary>
        /// Only snapshots when a SaveManager instance exists and reports CanAutoSave; through Ref()
        /// and the ?? false fallback, a missing manager counts as not allowed to save.
        /// </summary>
        static void AutoSave()
        {
            SaveManager save = SaveManager.Instance;
            if (save.Ref()?.CanAutoSave ?? false)
                save.SaveSnapshot();
        }
    }
}
