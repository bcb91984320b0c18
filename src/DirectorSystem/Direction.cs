/*
 * Base class for steps run by a Sequence: derived steps override Start, and optionally Update, and
 * call Stop when they are done. Stop reports completion to the handler, which is an explicitly set
 * handler for one run or else the owning Sequence. Each step keeps a braced GUID ID, an editor
 * node position and an ordered list of transitions. Assigning Sequence moves the step from one
 * sequence's directions to another's.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace DirectorSystem {
    /// <summary>
    /// Stores an ID and node position for the editor, and can flag up issues.
    /// </summary>
    public abstract class Direction : ScriptableObject, IValidatable {

        [DisallowEditing]
        [SerializeField, HideInInspector]
        string m_ID = CreateGuid();
        public string ID => m_ID;

        /// <summary>
        /// Guid.Empty in the same braced format as the IDs, so Validate can reject an unset ID.
        /// </summary>
        static readonly string ms_EmptyID = Guid.Empty.ToString("B");

        [FormerlySerializedAs("nodePosition")]
        [SerializeField, HideInInspector]
        Vector2 m_NodePosition;
        public Vector2 NodePosition {
            get => m_NodePosition;
            set => m_NodePosition = value;
        }

        [FormerlySerializedAs("sequence")]
        [InspectorButton("JumpTo", typeof(Direction))]
        [SerializeField]
        Sequence m_Sequence;
        public Sequence Sequence {
            get => m_Sequence;
            // Detaches from the old sequence before attaching to the new one. Reassigning the same
            // sequence does nothing, so the direction is not added twice.
            set {
                if(m_Sequence != value) {
                    if(m_Sequence != null) m_Sequence.RemoveDirection(this);
                    m_Sequence = value;
                    if(m_Sequence != null) m_Sequence.AddDirection(this);
                }
            }
        }

        [FormerlySerializedAs("transitions")]
        [SerializeField]
        List<Transition> m_Transitions = new List<Transition>();
        public IEnumerable<Transition> Transitions => m_Transitions;
        public int NumTransitions => m_Transitions.Count;

        IDirectionCompleteHandler m_CompleteHandler;
        public IDirectionCompleteHandler CompleteHandler {
            // Falls back to the owning sequence when no handler has been set.
            get => m_CompleteHandler ?? m_Sequence;
            set => m_CompleteHandler = value;
        }
        
        public static string NameOfTransitions_Editor => nameof(m_Transitions);
        public static string NameOfSequence_Editor => nameof(m_Sequence);

        public virtual void Start() {

        }
        // Can be overriden to run code at each update, if necessary.
        public virtual void Update(){

        }
        /// <summary>
        /// The handler is read and reset before the callback, so a one-off handler is used once. A
        /// handler that restarts this step inside DirectionComplete can set a new handler without
        /// it being overwritten.
        /// </summary>
        public virtual void Stop() {
            var ch = CompleteHandler;
            CompleteHandler = m_Sequence;
            ch?.DirectionComplete(this);
        }

        public void CreateNewID() => m_ID = CreateGuid();

        /// <summary>
        /// Unity calls OnValidate when values change in the inspector; the result is discarded and
        /// only the logged messages matter.
        /// </summary>
        protected void OnValidate() => Validate();

        public virtual bool Validate() {
            if(string.IsNullOrWhiteSpace(m_ID) || m_ID == ms_EmptyID) {
                Debug.LogWarning($"Direction {name} has an invalid ID", this);
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// ElementAtOrDefault returns the default value for an out-of-range index instead of
        /// throwing.
        /// </summary>
        public Transition GetTransition(int index) => m_Transitions.ElementAtOrDefault(index);
        public void ClearTransitions() => m_Transitions.Clear();
        public void AddTransition(Transition transition) => m_Transitions.Add(transition);
        public void RemoveTransition(Transition transition) => m_Transitions.Remove(transition);
        public void PromoteTransition(Transition transition) {
            int index = m_Transitions.IndexOf(transition);
            // Moves the transition one place earlier; the first transition (index 0) or a missing
            // one (index -1) stays put.
            if(index > 0) m_Transitions.Swap(index, index - 1);
        }
        
        void JumpTo() => m_Sequence.JumpToDirection(this);
        
        static string CreateGuid() => Guid.NewGuid().ToString("B");
    }
}
