using System;
using System.Collections.Generic;
using System.Linq;

namespace DirectorSystem
{
	using UnityEngine;

	/// <summary>
	/// Owns the list of running sequences and advances each one once per frame. The most recently
	/// enabled controller becomes the static Instance.
	/// </summary>
	public class DirectorController : MonoBehaviour
	{
		/// <summary>
		/// Returns the active DirectorController
		/// </summary>
		public static DirectorController Instance => ms_instance;
		/// <summary>
		/// Returns the list of all sequences that will run when this DirectorController accesses them
		/// </summary>
		public IEnumerable<Sequence> SequencesToStart => m_StartSequences;
		/// <summary>
		/// Returns the list of all sequences that could run on access (only includes m_ResumableSequences, ignores m_StartSequences)
		/// </summary>
		public IEnumerable<Sequence> SequencesToResume => m_ResumableSequences;
		/// <summary>
		/// Returns the complete list of all known sequences (m_StartSequences + m_ResumableSequences)
		/// </summary>
		public IEnumerable<Sequence> AllSequences => SequencesToStart.Concat( SequencesToResume );
		/// <summary>
		/// Returns all the currently running sequences
		/// </summary>
		public IEnumerable<Sequence> RunningSequences => m_RunningSequences;
		/// <summary>
		/// True when the object is still starting up
		/// </summary>
		public static bool IsStartingUp { get; private set; }

		/// <summary>
		/// Updates the internal list of sequences that can be resumed
		/// </summary>
		/// <param name="sequences">The sequences that can be resumed</param>
		public void SetSequencesToResume( IEnumerable<Sequence> sequences )
		{
			// The list is cleared before anything is added, so a null argument leaves no resumable
			// sequences at all.
			m_ResumableSequences.Clear();
			if ( sequences != null )
				m_ResumableSequences.AddRange( sequences );
		}

		/// <summary>
		/// Returns true if this sequence is currently running
		/// </summary>
		public bool IsSequenceRunning( Sequence sequence ) => m_RunningSequences.Contains( sequence );

		/// <summary>
		/// Queries all known sequences to find a direction with a given ID
		/// </summary>
		/// <param name="directionID">The ID to find</param>
		/// <returns>The direction that was found, or NULL if there was no direction found with the ID</returns>
		public Direction FindDirectionInRunnableSequencesById( string directionID )
		{
			// Start sequences are searched before resumable ones, so when both hold the same ID
			// the start sequence's direction wins.
			foreach ( var sequence in AllSequences )
			{
				Direction direction = sequence.GetDirectionByID( directionID );
				if ( direction != null ) return direction;
			}
			return null;
		}

		/// <summary>
		/// Starts running a sequence (if not already running)
		/// </summary>
		/// <param name="sequence">The sequence to run</param>
		/// <param name="direction">Optional direction to override the start of the sequence</param>
		public void StartSequence( Sequence sequence, Direction direction = null )
		{
			// A sequence that is already running is left as it is, so it is never added a second
			// time.
			if ( m_RunningSequences.Contains( sequence ) ) return;
			m_RunningSequences.Add( sequence );
			// Running the sequence is only noted during Update. This adds it to the pending queue
			// so it is advanced later in the same frame.
			if ( m_IsRunningUpdate )
				m_SequencesToUpdate.Add( sequence );
			foreach ( var set in sequence.IncludeInSets )
				set.Add( sequence );
			sequence.StartSequence( direction );
		}

		/// <summary>
		/// Stops a sequence (if it is running)
		/// </summary>
		/// <param name="sequence">The sequence to stop</param>
		public void StopSequence( Sequence sequence )
		{
			// Sets are left alone unless the sequence is known to be running, so stopping twice is
			// harmless.
			if ( !m_RunningSequences.Contains( sequence ) ) return;
			foreach ( var set in sequence.IncludeInSets )
				set.Remove( sequence );
			m_RunningSequences.Remove( sequence );
			// Taking the sequence out of the pending queue keeps Update from running it after it
			// has been stopped within the same frame.
			if ( m_IsRunningUpdate )
				m_SequencesToUpdate.Remove( sequence );
			// Interrupt comes last, after all bookkeeping. Anything it raises then already sees
			// the sequence as stopped.
			sequence.Interrupt();
		}

		/// <summary>
		/// Starts each given direction
		/// </summary>
		/// <param name="directions">List of directions to (re)start</param>
		public void ResumeDirections( IReadOnlyList<Direction> directions )
		{
			if ( directions == null ) return;
			// A null entry is logged as "null" here and skipped by the check below.
			Debug.Log( $"[DirectorController] ResumeDirections: {String.Join( ", ", directions.Select( d => d == null ? "null" : $"{d.Sequence.name}:{d.name}" ) )}" );
			foreach ( var direction in directions )
			{
				if ( direction != null )
					StartSequence( direction.Sequence, direction );
			}
		}

		/// <summary>
		/// Stops everything
		/// </summary>
		public void Reset()
		{
			StopAllRunningSequences();
		}

		protected void Start()
		{
			IsStartingUp = true;

			// This treats a missing SaveManager, or one that does not know its state, as loading a
			// snapshot. In that case no start sequences are begun, and they are expected to arrive
			// through ResumeDirections instead.
			var isLoadingSnapshot = Save.SaveManager.Instance.Ref()?.IsLoadingSnapshot != false;
			if ( !isLoadingSnapshot )
			{
				// Load start sequences
				foreach ( var sequence in m_StartSequences )
				{
					StartSequence( sequence );
				}
			}

			IsStartingUp = false;
		}

		protected void OnDestroy()
		{
			StopAllRunningSequences();
		}

		protected void Update()
		{
			m_IsRunningUpdate = true;
			// The queue is rebuilt from a snapshot every frame. Sequences stopped or started while
			// it drains are handled through the m_IsRunningUpdate branches.
			m_SequencesToUpdate.Clear();

			// Update sequence
			m_SequencesToUpdate.AddRange( m_RunningSequences );
			while ( m_SequencesToUpdate.Count > 0 )
			{
				// Items are taken from the front so sequences run in start order, and new
				// sequences appended during the frame run after them.
				var sequence = m_SequencesToUpdate[0];
				m_SequencesToUpdate.RemoveAt( 0 );
				sequence.Run();
			}
			m_IsRunningUpdate = false;
		}

		void OnEnable()
		{
			ms_instance = this;
		}
		void OnDisable()
		{
			// The reference is only cleared if it still points here, so disabling a stale
			// controller does not unset a newer one.
			if ( ms_instance == this )
				ms_instance = null;
		}

		void StopAllRunningSequences()
		{
			// The loop runs over a copy because StopSequence removes entries from
			// m_RunningSequences.
			var sequencesToStop = new List<Sequence>();
			sequencesToStop.AddRange( m_RunningSequences );
			foreach ( var sequence in sequencesToStop )
			{
				if ( sequence == null ) continue;
				Debug.Log( "Cleaning up sequence: " + sequence.name, sequence );
				StopSequence( sequence );
			}
		}

		readonly List<Sequence> m_RunningSequences = new List<Sequence>();
		readonly List<Sequence> m_SequencesToUpdate = new List<Sequence>();

		[Tooltip( "List of all sequences to run when the scene is loaded." )]
		[SerializeField]
		List<Sequence> m_StartSequences;
		[Tooltip( "List of all sequences that might run during the scene and that would need to be resumed (not including Start sequences)." )]
		[SerializeField]
		List<Sequence> m_ResumableSequences;
		private static DirectorController ms_instance;
		private bool m_IsRunningUpdate;

		[Serializable]
		public class State
		{
			public List<string> RunningDirections = new List<string>();
		}
	}
}
