using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.Serialization;
using Yarn.Unity;

/// <summary>
/// Represents the internal data of the state of the table.
/// The data is stored within the scene, and can be used by the save / load system.
/// </summary>
[Serializable, GenerateVarType]
public class TableData : IEquatable<TableData>
{
	/// <summary>
	/// Representation of an individual seat, contining both the card data and the NPC data.
	/// </summary>
	[Serializable]
	public class Seat
	{
		public CardsVar hand;
		public Talker talker;
	}

	/// <summary>
	/// The seat data for this table.
	/// </summary>
	public Seat[] seats;

	// Identifier used for serialization.
	private const string SERIALIZATION_VERSION_HEADER = "v1: ";

	/// <summary>
	/// Construct a TableData structure using a series of other TableData seats.
	/// </summary>
	public TableData( Seat[] seats )
	{
		// The array is copied, but the Seat objects are shared with the caller.
		this.seats = new Seat[ seats.Length ];
		for( int i = 0; i < seats.Length; i++ )
		{
			this.seats[ i ] = seats[ i ];
		}
	}

	/// <summary>
	/// Fetch a talker's position at the table, if they're seated.
	/// </summary>
	/// <param name="talker">The talker to fetch.</param>
	/// <returns>Position if seated, -1 otherwise.</returns>
	public int GetTalkerPosition( Talker talker )
	{
		// Returns the first match; -1 when the talker is absent.
		for( int i = 0; i < seats.Length; ++i )
		{
			if( seats[ i ].talker == talker )
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Fetch the seat a given talker is sitting in.
	/// </summary>
	/// <param name="talker">The talker whose seat to fetch.</param>
	/// <returns>The appropriate seat.</returns>
	public Seat GetSeatWithTalker( Talker talker )
	{
		// An unseated talker gives index -1, which throws when used to index the array.
		return seats[ GetTalkerPosition( talker ) ];
	}

	/// <summary>
	/// Move a talker to a new position at the table.
	/// </summary>
	/// <param name="talker">The talker to move.</param>
	/// <param name="newPosition">The new position for the talker to be sitting in.</param>
	public void MoveTalkerToPosition( Talker talker, int newPosition )
	{
		int currPos = GetTalkerPosition( talker );
		// The two seats swap places, so whoever was at newPosition moves to the talker's old seat.
		Seat swap = seats[ newPosition ];
		seats[ newPosition ] = seats[ currPos ];
		seats[ currPos ] = swap;
	}

	/// <summary>
	/// Exposed function.
	/// Fetch a talker's position at a given table.
	/// </summary>
	/// <param name="table">The table to query.</param>
	/// <param name="talker">The talker to fetch the position of.</param>
	[ ExposedFunction( "Table/Position Of Talker" ) ]
	private static int PositionOfTalker( TableDataRef table, TalkerRef talker )
	{
		return table.value.GetTalkerPosition( talker );
	}

	/// <summary>
	/// Exposed function.
	/// Fetch the number of players seated at the given table.
	/// </summary>
	/// <param name="table">The table to query.</param>
	[ ExposedFunction( "Table/Player Count" ) ]
	private static int PlayerCount( TableDataRef table )
	{
		return table.value.seats.Length;
	}

	/// <summary>
	/// Exposed function.
	/// Fetch the last seat index for the given table.
	/// This may not be equal to the player count.
	/// </summary>
	/// <param name="table">The table to query.</param>
	[ ExposedFunction( "Table/Last Seat Index" ) ]
	private static int LastSeatIndex( TableDataRef table )
	{
		return table.value.seats.Length - 1;
	}

	/// <summary>
	/// Exposed function.
	/// Fetch the hand of a given talker, given the table that talker may be sitting at.
	/// </summary>
	/// <param name="table">The table to query.</param>
	/// <param name="talker">The talker to query.</param>
	[ ExposedFunction( "Table/Hand of Talker" ) ]
	private static CardsVar HandOfTalker( TableDataRef table, TalkerRef talker )
	{
		foreach (var seat in table.value.seats )
		{
			if (seat.talker == talker.value)
			{
				return seat.hand;
			}
		}
		return null;
	}

	public IEnumerable<Cards> CardsEnumerable
	{
		get
		{
			foreach (var seat in seats)
			{
				yield return seat.hand;
			}
		}
	}

	public IEnumerable<Talker> TalkerEnumerable
	{
		get
		{
			foreach (var seat in seats)
			{
				yield return seat.talker;
			}
		}
	}

	/// <summary>
	/// Fetch the serialized representaton of this table.
	/// </summary>
	/// <returns>The data seration.</returns>
	public string GetSerialization()
	{
		// The format is the header, then "handID,talkerName" pairs joined by ';'. For example:
		// "v1: 3,Bob;5,Ann".
		return SERIALIZATION_VERSION_HEADER +
			String.Join( ";", seats.Select( seat =>
				CardsManager.Instance.GetID( seat.hand ).ToString()
				+ "," + seat.talker.name ) );
	}

	/// <summary>
	/// Given a previous serialized representation of a TableData structure, regenerate and populate this data.
	/// </summary>
	/// <param name="saveData"> A serialized TableData. Should be generated by <code>GetSerialization()</code>.</param>
	public void FromSerialization( string saveData )
	{
		// Data without the exact header is rejected, so a changed format needs a new header.
		if( !saveData.StartsWith( SERIALIZATION_VERSION_HEADER ) )
		{
			throw new SerializationException( "Attempt to load a Table Data value failed due to invalid save version... expected version header is '" +
				SERIALIZATION_VERSION_HEADER + "'" );
		}

		saveData = saveData.Substring( SERIALIZATION_VERSION_HEADER.Length );

		var dataStrings = saveData.Split( ';' );
		seats = new Seat[ dataStrings.Length ];
		for( int i = 0; i < seats.Length; i++ )
		{
			// A seat with no comma makes seatData[1] throw. Talker names that contain ',' or ';'
			// break the parse.
			var seatData = dataStrings[ i ].Split( ',' );
			string handID = seatData[ 0 ];
			string talkerID = seatData[ 1 ];

			// A hand ID that can't be parsed falls back to 0.
			int x = int.TryParse( handID, out x ) ? x : 0;

			seats[ i ] = new Seat()
			{
				hand = CardsManager.Instance.GetCardsVar( x ),
				talker = Talker.GetTalkerByName( talkerID )
			};
		}
	}

	/// <summary>
	/// Seat order matters; hands and talkers are compared by reference per position.
	/// </summary>
	public bool Equals( TableData other )
	{
		if( seats.Length != other.seats.Length )
		{
			return false;
		}

		for( int i = 0; i < seats.Length; i++ )
		{
			if( seats[ i ].hand != other.seats[ i ].hand )
			{
				return false;
			}
			if( seats[ i ].talker != other.seats[ i ].talker )
			{
				return false;
			}
		}

		return true;
	}
}
