/*
 * A variable asset for Strategy that saves the strategy's integer id and restores it by looking
 * that id up in StrategyManager. This file also declares the function and reference types, an
 * exposed equality test, and a component that sets a StrategyVar when it is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
[CreateAssetMenu(menuName = "Vars / Strategy")]
public class StrategyVar : GenericVar<Strategy, StrategyVar, StrategyFunc, StrategyRef>
{
    public override void Save()
    {
        // When Ref() gives null, a null string is written; it later fails to parse and loads as
        // null.
        SaveSystem.WriteString(ValueKey, value.Ref()?.id.ToString());
    }

    public override void OnLoadComplete(string saveData)
    {
        var strategyManager = StrategyManager.Instance;

        // Data such as "12" loads strategyManager[12]. A missing manager or text that is not a
        // number loads null instead.
        if (strategyManager != null && int.TryParse(saveData, out int strategyId))
        {
            value = strategyManager[strategyId];
        }
        else
        {
            value = null;
        }
    }
}

[Serializable]
public class StrategyFunc : GenericFunc<Strategy> {}

[Serializable]
public class StrategyRef : GenericRef<Strategy, StrategyVar, StrategyFunc, StrategyRef>
{
	[ExposedFunction("Equality/Strategy")]
	private static bool IsEqualTo(StrategyRef a, StrategyRef b) { return a?.value == b?.value; }
}

public class StrategyVarInit : GenericVarInit<Strategy, StrategyVar, StrategyFunc, StrategyRef> {}
