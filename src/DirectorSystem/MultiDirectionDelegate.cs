using System.Collections.Generic;
using UnityEngine;

namespace DirectorSystem {
	/// <summary>
	/// A delegate class that manages handling a sequence of directions to run as one.
	/// The delegate should only exist while its MultiDirection is active.
	/// </summary>
    internal class MultiDirectionDelegate : IDirectionCompleteHandler {
        private readonly Direction m_multiDirection;
        private bool m_isComplete;
        /// <summary>
        /// Stored direction to transition between in case we need to do multple
        /// starts and updates before stopping.
        /// </summary>
        private Direction m_directionToTransition;
        /// <summary>
        /// Stored to remember where to start here from in Start, otherwise we're just
        /// ghosting on all the old directions that have been started.
        /// </summary>
        private readonly List<Direction> m_subDirections = new List<Direction>();
        /// <summary>
        /// How many starts we have to undo if we need to stop early.
        /// </summary>
        private int m_startedUpTo;
        /// <summary>
        /// Used to signal the direction to not run stop on itself if any others signal complete in this function.
        /// </summary>
        private bool m_doNotStopImmediately;

        public MultiDirectionDelegate(Direction multiDirection) {
            m_multiDirection = multiDirection;
        }

        /// <summary>
        /// Completions after the first are ignored, so only one sub-direction drives the
        /// transition.
        /// </summary>
        public void DirectionComplete(Direction direction) {
            if (m_isComplete) {
                return;
            }

            m_directionToTransition = direction;
            Stop();
        }

        /// <summary>
        /// Each sub-direction gets this delegate as its complete handler before it starts. Stop
        /// calls made during the loop are deferred through m_doNotStopImmediately. The loop breaks
        /// as soon as one sub-direction completes, leaving later ones unstarted.
        /// </summary>
        public void Start(List<Direction> subDirections) {
            m_directionToTransition = null;
            m_isComplete = false;
            m_subDirections.Clear();
            m_subDirections.AddRange(subDirections);
            bool stopping = false;
            m_doNotStopImmediately = true;
            m_startedUpTo = 0;
            while (m_startedUpTo < m_subDirections.Count) {
                Direction direction = m_subDirections[m_startedUpTo];
                if (direction) {
                    direction.CompleteHandler = this;
                    direction.Start();

                    if (m_isComplete) {
                        stopping = true;
                        break;
                    }
                }

                // On a break, m_startedUpTo still points at the direction that completed, so Stop
                // includes it in its range.
                m_startedUpTo += 1;
            }

            m_doNotStopImmediately = false;
            
            if(stopping)
                Stop();
        }

        /// <summary>
        /// Stops raised while updating are deferred the same way as in Start, and the loop ends at
        /// the first completion.
        /// </summary>
        public void Update() {
            bool stopping = false;
            m_doNotStopImmediately = true;
            foreach (Direction direction in m_subDirections) {
                if (direction) {
                    direction.Update();

                    if (m_isComplete) {
                        stopping = true;
                        break;
                    }
                }
            }
            
            m_doNotStopImmediately = false;
            
            if(stopping)
                Stop();
        }
        
        /// <summary>
        /// This always marks the delegate complete. When it is called inside Start or Update it
        /// returns early, and that caller runs the stop afterwards.
        /// </summary>
        public void Stop() {
            m_isComplete = true;

            if (m_doNotStopImmediately) {
                return;
            }

            // Every started direction up to and including m_startedUpTo is stopped, except the one
            // that completed. After a full loop m_startedUpTo equals the count, and the second
            // bound keeps i inside the list.
            for (int i = 0; i <= m_startedUpTo && i < m_subDirections.Count; i++) {
                Direction direction = m_subDirections[i]; 
                if(direction != m_directionToTransition)
                    direction.Stop();
            }

            // The handler is read before CompleteHandler is reset to the sequence, so the outer
            // owner still receives the completion. When the stop came from outside and no
            // direction completed, no handler is told.
            IDirectionCompleteHandler handler = m_multiDirection.CompleteHandler;
            m_multiDirection.CompleteHandler = m_multiDirection.Sequence;
            if(m_directionToTransition != null)
                handler.DirectionComplete(m_directionToTransition);
        }
    }
}
