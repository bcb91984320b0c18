/*
 * A variable asset for Talker that saves the talker's name and restores it through
 * Talker.GetTalkerByName. This file also declares the function and reference types, an exposed
 * equality test, and a component that sets a TalkerVar when it is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
[CreateAssetMenu(menuName = "Vars / Talker")]
public class TalkerVar : GenericVar<Talker, TalkerVar, TalkerFunc, TalkerRef>
{
    public override void Save()
    {
        // When Ref() gives null, a null string is written.
        SaveSystem.WriteString(ValueKey, value.Ref()?.name);
    }

    public override void OnLoadComplete(string saveData)
    {
        Talker talker = Talker.GetTalkerByName(saveData);
        // Assigning through value means a read-only var refuses the load and an accepted one marks
        // the var dirty.
        value = talker;
    }
}

[Serializable]
public class TalkerFunc : GenericFunc<Talker> {}

[Serializable]
public class TalkerRef : GenericRef<Talker, TalkerVar, TalkerFunc, TalkerRef>
{
	[ExposedFunction("Equality/Talker")]
	private static bool IsEqualTo(TalkerRef a, TalkerRef b) => a?.value == b?.value;
}

public class TalkerVarInit : GenericVarInit<Talker, TalkerVar, TalkerFunc, TalkerRef> {}
