/*
 * Holds the single set of ActorState assets and loads it lazily from Resources the first time any
 * static property is read. The static properties give code-wide access to each state, and
 * StateFromName turns an asset name back into its state. OnValidate reports any unassigned slot in
 * the editor.
 */
using System;
using UnityEngine;

// Provides static access to the asset and states.
[CreateAssetMenu(menuName = "Enum Assets/Actor State Library")]
public class ActorStateLibrary : ScriptableObject
{
	#pragma warning disable
	#region Fields
	
	/// <summary>
	/// A Resources-relative path with no file extension. If no asset exists there, `instance` stays
	/// null and every static state property throws on access.
	/// </summary>
	private const string AssetPath = "ActorStates/ActorStateLibrary";
	private static ActorStateLibrary _instance;
	private static ActorStateLibrary instance
	{
		get
		{
			// The result is cached once the load succeeds. A failed load returns null and is
			// retried on the next access.
			if (_instance == null)
			{
				_instance = Resources.Load<ActorStateLibrary>(AssetPath);
			}

			return _instance;
		}
	}

	[SerializeField] private ActorState idle;
	[SerializeField] private ActorState walking;
	[SerializeField] private ActorState playerDirectedWalking;
	[SerializeField] private ActorState running;
	[SerializeField] private ActorState playerDirectedRunning;
	
	[SerializeField] private ActorState sittingDown;
	[SerializeField] private ActorState sittingIdle;
	[SerializeField] private ActorState standingUp;

	[SerializeField] private ActorState enterHidden;
	[SerializeField] private ActorState hidden;
	[SerializeField] private ActorState exitHidden;
	
	[SerializeField] private ActorState custom;
	[SerializeField] private ActorState customLoop;
	
	#endregion

	#region Functions
	
	/// <summary>
	/// Unity calls this in the editor when the asset is loaded or edited. Each empty slot logs its
	/// own error, with the asset as context so the message selects it, but nothing is blocked or
	/// filled in.
	/// </summary>
	private void OnValidate()
	{
		if (idle == null)
		{
			Debug.LogError("No actor state assigned to Idle in the actor state library.", this);
		}
		
		if (walking == null)
		{
			Debug.LogError("No actor state assigned to Walking in the actor state library.", this);
		}
		
		if (playerDirectedWalking == null)
		{
			Debug.LogError("No actor state assigned to PlayerDirectedWalking in the actor state library.", this);
		}
		
		if (running == null)
		{
			Debug.LogError("No actor state assigned to Running in the actor state library.", this);
		}
		
		if (playerDirectedRunning == null)
		{
			Debug.LogError("No actor state assigned to PlayerDirectedRunning in the actor state library.", this);
		}
		
		if (sittingDown == null)
		{
			Debug.LogError("No actor state assigned to SittingDown in the actor state library.", this);
		}
		
		if (sittingIdle == null)
		{
			Debug.LogError("No actor state assigned to SittingIdle in the actor state library.", this);
		}
		
		if (standingUp == null)
		{
			Debug.LogError("No actor state assigned to StandingUp in the actor state library.", this);
		}
		
		if (custom == null)
		{
			Debug.LogError("No actor state assigned to Custom in the actor state library.", this);
		}
		
		if (customLoop == null)
		{
			Debug.LogError("No actor state assigned to CustomLoop in the actor state library.", this);
		}
		
		if (enterHidden == null)
		{
			Debug.LogError("No actor state assigned to EnterHidden in the actor state library.", this);
		}
		
		if (hidden == null)
		{
			Debug.LogError("No actor state assigned to Hidden in the actor state library.", this);
		}
		
		if (exitHidden == null)
		{
			Debug.LogError("No actor state assigned to ExitHidden in the actor state library.", this);
		}
	}

	#endregion

	#region Exposed Functionality
	
	#region States
	/// <summary>
	/// Every property goes through `instance`, so whichever property is read first triggers the
	/// Resources load.
	/// </summary>
	public static ActorState Idle => instance.idle;
	public static ActorState Walking => instance.walking;
	public static ActorState PlayerDirectedWalking => instance.playerDirectedWalking;
	public static ActorState Running => instance.running;
	public static ActorState PlayerDirectedRunning => instance.playerDirectedRunning;
	
	public static ActorState SittingDown => instance.sittingDown;
	public static ActorState SittingIdle => instance.sittingIdle;
	public static ActorState StandingUp => instance.standingUp;

	public static ActorState EnterHidden => instance.enterHidden;
	public static ActorState Hidden => instance.hidden;
	public static ActorState ExitHidden => instance.exitHidden;
	
	public static ActorState Custom => instance.custom;
	public static ActorState CustomLoop => instance.customLoop;

	/// <summary>
	/// Matches against each asset's object name using ordinal, case-sensitive string equality, in
	/// the fixed order below. If two assets share a name, the earlier check wins. Every slot tested
	/// before the match must be assigned, or reading `.name` throws.
	/// </summary>
	public static ActorState StateFromName(string state)
	{
		if (Idle.name == state)
		{
			return Idle;
		}
		if (Walking.name == state)
		{
			return Walking;
		}
		if (PlayerDirectedWalking.name == state)
		{
			return PlayerDirectedWalking;
		}
		if (Running.name == state)
		{
			return Running;
		}
		if (PlayerDirectedRunning.name == state)
		{
			return PlayerDirectedRunning;
		}
		if (SittingDown.name == state)
		{
			return SittingDown;
		}
		if (SittingIdle.name == state)
		{
			return SittingIdle;
		}
		if (StandingUp.name == state)
		{
			return StandingUp;
		}
		if (Custom.name == state)
		{
			return Custom;
		}
		if (CustomLoop.name == state)
		{
			return CustomLoop;
		}
		if (EnterHidden.name == state)
		{
			return EnterHidden;
		}
		if (Hidden.name == state)
		{
			return Hidden;
		}
		if (ExitHidden.name == state)
		{
			return ExitHidden;
		}

		// An unknown name logs an error and returns null, so callers must handle a null state.
		Debug.LogError("Cannot find state named " + state);
		return null;
	}

	#endregion
	
	#endregion
}
