using System;
using System.Collections.Generic;
using System.Linq;

namespace DirectorSystem
{
	using UnityEngine;
	using UnityEngine.Serialization;
	
	/// <summary>
	/// A ScriptableObject asset holding a graph of directions. Only one direction is current at a
	/// time, and each completion moves to the first transition whose condition holds.
	/// </summary>
	[CreateAssetMenu]
	[GenerateVarType(typeof(Sequence), usingNamespace = "DirectorSystem")]
	public class Sequence : GameEvent, IDirectionCompleteHandler, IValidatable
	{
		/// <summary>
		/// Returns all the directions in this sequence (not including self-transitions added in the editor)
		/// </summary>
		public IEnumerable<Direction> AllDirections => m_Directions;

		/// <summary>
		/// Gets/sets the start direction
		/// </summary>
		public Direction StartDirection
		{
			get { return m_StartDirection; }
			set { m_StartDirection = value; }
		}
		/// <summary>
		/// Returns the currently running direction
		/// </summary>
		public Direction CurrentDirection => m_CurrentDirection;
		/// <summary>
		/// Returns all the sets this sequence should be included in
		/// </summary>
		public IEnumerable<SequenceSet> IncludeInSets => m_IncludeInSets;

		/// <summary>
		/// Finds a known direction by ID
		/// </summary>
		/// <param name="directionID">The ID of the direction to find</param>
		/// <returns>The direction that was found, or NULL</returns>
		public Direction GetDirectionByID( string directionID )
		{
			// Matching is exact and uses ordinal string equality. It returns the first match, or
			// null.
			return m_Directions.Find( d => d.ID == directionID );
		}

		/// <summary>
		/// Adds a direction to the list of known directions (will not overwrite the start direction)
		/// </summary>
		/// <param name="direction">The direction to add</param>
		public void AddDirection( Direction direction )
		{
			if ( direction == null || m_Directions.Contains( direction ) ) return;
			// Null slots left behind by deleted assets are removed before adding. This keeps the
			// sort below from dereferencing null IDs.
			m_Directions.Remove( null );
			m_Directions.Add( direction );
			// Sorting by ordinal ID keeps the list order stable no matter which order directions
			// are added in.
			m_Directions.Sort( (x, y) => String.Compare(x.ID, y.ID, StringComparison.Ordinal) );
		}
		/// <summary>
		/// Removes a direction from the list of known directions
		/// </summary>
		/// <param name="direction"></param>
		public void RemoveDirection( Direction direction )
		{
			m_Directions.Remove( direction );
		}

		/// <summary>
		/// Starts running the sequence
		/// </summary>
		/// <param name="overrideStartDirection">Optional direction</param>
		public void StartSequence( Direction overrideStartDirection = null )
		{
			if ( overrideStartDirection != null )
			{
				m_CurrentDirection = overrideStartDirection;
				m_ShouldInterrupt = false;
				StartCurrentDirection();
				return;
			}

			if ( m_StartDirection == null )
			{
				Debug.LogError( "No start direction specified when trying to start sequence " + this.name );
				return;
			}

			m_CurrentDirection = m_StartDirection;
			m_ShouldInterrupt = false;
			StartCurrentDirection();
		}

		/// <summary>
		/// Updates the current direction
		/// </summary>
		public void Run()
		{
			// The per-frame transition budget is reset here, so chains of instant completions are
			// limited per Run call.
			m_TransitionCount = 0;
			m_CurrentDirection.Update();
		}

		public void JumpToDirection( Direction direction )
		{
			// While the old direction is being stopped, its completion callback is ignored. This
			// stops the graph from advancing on its own before the jump target is set.
			m_IsJumping = true;
			if ( m_CurrentDirection != null ) m_CurrentDirection.Stop();
			m_IsJumping = false;
			m_CurrentDirection = direction;
			StartCurrentDirection();
		}

		/// <summary>
		/// Stops running the sequence
		/// </summary>
		public void Interrupt()
		{
			// The flag is set before Stop, so the DirectionComplete that Stop may trigger is
			// swallowed instead of following a transition. Raise is only called when there was a
			// current direction.
			m_ShouldInterrupt = true;
			var previousDirection = m_CurrentDirection;
			if ( previousDirection == null ) return;
			m_CurrentDirection = null;
			previousDirection.Stop();
			Raise();
		}

		/// <summary>
		/// Switches to the next direction, if there is one
		/// </summary>
		public void DirectionComplete( Direction completedDirection )
		{
			// The flag is consumed once, so only a single completion is ignored after an
			// interrupt.
			if ( m_ShouldInterrupt )
			{
				m_ShouldInterrupt = false;
				return;
			}

			if ( m_IsJumping ) return;

			m_TransitionCount++;
			// For example, with a limit of 100, the 101st completion in one frame is dropped, and
			// the sequence stays without a current direction.
			if ( m_TransitionCount > MaxTransitionsPerFrame )
			{
				Debug.LogError( $"Sequence {this.name}: The max transition count per frame {MaxTransitionsPerFrame} has been exceeded, ignoring transition to avoid infinite loops. Editor will be paused automatically." );
				Debug.Break();
				return;
			}

			var previousDirection = m_CurrentDirection;
			m_CurrentDirection = null;

			// Transitions are evaluated in list order and the first true condition wins. If none
			// holds, an error is logged and the sequence is left with no current direction.
			foreach ( var t in completedDirection.Transitions )
			{
				if ( t.condition )
				{
					m_CurrentDirection = t.to;
					Debug.Log( $"[Director]: {name} | {(previousDirection.Ref())?.name} -> {m_CurrentDirection} | {t.name}", m_CurrentDirection );
					break;
				}
			}

			if ( m_CurrentDirection == null )
			{
				Debug.LogError( $"[{this.name}: {(previousDirection.Ref())?.name} -> " + "NULL]", previousDirection );
				return;
			}
			StartCurrentDirection();
		}

		public bool Validate() => true;

		/* Exposed functions */

		[ExposedFunction( "Sequence/Is Running" )]
		static bool SequenceIsRunning( SequenceRef sequence )
			=> DirectorController.Instance != null && DirectorController.Instance.RunningSequences.Contains( sequence.value );

		[ExposedFunction( "Sequence/Is Start Sequence" )]
		static bool IsStartSequence( SequenceRef sequence )
			=> DirectorController.Instance != null && DirectorController.Instance.SequencesToStart.Contains( sequence.value );


		void StartCurrentDirection() => m_CurrentDirection.Ref()?.Start();

		[SerializeField]
		List<Direction> m_Directions = new List<Direction>();

		[FormerlySerializedAs( "startDirection" )]
		[SerializeField]
		Direction m_StartDirection;

		[FormerlySerializedAs( "includeInSets" )]
		[SerializeField]
		List<SequenceSet> m_IncludeInSets;

		[FormerlySerializedAs( "shouldInterrupt" )]
		[SerializeField]
		bool m_ShouldInterrupt;

		Direction m_CurrentDirection;

		const int MaxTransitionsPerFrame = 100;
		int m_TransitionCount;
		bool m_IsJumping;
	}
}
