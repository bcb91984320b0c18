using UnityEngine;

/// <summary>
/// Names the var sets the game keeps: the global state, kept for the whole game, and the scene
/// state, kept per scene. The loaded asset is reachable through instance.
/// </summary>
[CreateAssetMenu(menuName = "Vars / Var Asset Type Manager")]
public class VarAssetTypeManager : ScriptableObject
{
	public static VarAssetTypeManager instance { get; private set; }

	public VarAssetType GlobalState;
	public VarAssetType SceneState;

	private void OnEnable()
	{
		instance = this;
	}

	/// <summary>
	/// A new game starts from every global and scene var's default.
	/// </summary>
	public void NewGameReset()
	{
		GlobalState.ResetVars();
		SceneState.ResetVars();
	}
}
