/*
 * Adds helpers to a serializable bool reference: forcing it to a constant true, deep-copying it
 * through its serialized entries, and an exposed equality test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;


[Serializable]
public class BoolRef : GenericRef<bool, BoolVar, BoolFunc, BoolRef>
{
#region HACK
    public void HACK_InitialiseAsTrue()
    {
        // sgrList is filled by OnBeforeSerialize, so it is built first if it is still null; only
        // its first entry is changed.
        if (sgrList == null) OnBeforeSerialize();
        var sgr = sgrList[0];
        sgr.constant = true.ToString(CultureInfo.InvariantCulture);
        sgr.mode = RefMode.Constant;
    }

    public BoolRef HACK_CreateCopy()
    {
        if (sgrList == null) OnBeforeSerialize();
        var copy = new BoolRef();
        copy.sgrList = new List<SerializableGenericRef>();
        foreach (var item in sgrList)
        {
            // Each entry is cloned so the copy shares no entry object with the original.
            // OnAfterDeserialize runs only after the whole list is in place.
            copy.sgrList.Add((SerializableGenericRef)item.Clone());
        }
        copy.OnAfterDeserialize();
        return copy;
    }
    #endregion

#region Function Library
    [ExposedFunction("Equality/Bool")]
    static bool IsEqualTo(BoolRef a, BoolRef b)
    {
        // Both sides are nullable bools, so two null refs compare equal and a null ref never
        // equals a non-null one.
        return a?.value == b?.value;
    }
    #endregion
}
