using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One set of var assets (every var whose varAssetType is this asset), saved, loaded and reset
/// together.
/// </summary>
[CreateAssetMenu(menuName = "Vars / Var Asset Type")]
public class VarAssetType : ScriptableObject, IEnumerable<GenericVar>
{
	/// <summary>
	/// Raised after any set has reset its vars.
	/// </summary>
	public static event Action<VarAssetType> afterReset;

	public List<GenericVar> vars = new List<GenericVar>();

	/// <summary>
	/// Each var resets as its own settings allow (read-only vars and vars not set to reset to
	/// default keep their values).
	/// </summary>
	public void ResetVars()
	{
		foreach (GenericVar var in vars)
			var.ResetValue();
		afterReset?.Invoke(this);
	}

	public IEnumerator<GenericVar> GetEnumerator() => vars.GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
