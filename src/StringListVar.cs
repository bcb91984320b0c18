/*
 * A variable asset holding a StringList. Its reset builds a new StringList filled item by item
 * from the default, so later edits to the value leave the default list unchanged. This file also
 * declares the function and reference types, with two attribute classes nested in the reference.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
[CreateAssetMenu(menuName = "Vars / StringList")]
public class StringListVar : GenericVar<StringList, StringListVar, StringListFunc, StringListRef>
{
    public override void ResetValue()
    {
        if(IsReadOnly) { return; }
        if (IsResetToDefault)
        {
            StringList defaultValue = DefaultValue;
            // A null default resets the value to an empty list.
            StringList newValue = new StringList();
            if (defaultValue != null)
            {
                foreach (string item in defaultValue)
                {
                    newValue.Add(item);
                }
            }
            // This write goes through _directValueAccess, so no event fires. IsDirty ends up true,
            // whereas the base reset clears it.
            _directValueAccess = newValue;
        }
    }

}

[Serializable]
public class StringListFunc : GenericFunc<StringList> {}

[Serializable]
public class StringListRef : GenericRef<StringList, StringListVar, StringListFunc, StringListRef>
{
    [ExposedFunction("Equality/StringList")]
    private static bool IsEqualTo(StringListRef a, StringListRef b) => a?.value == b?.value;


	public class AnimationFieldAttribute : PropertyAttribute
	{
		public readonly string dataField;
		/// <summary>
		/// dataField is null when no name is given.
		/// </summary>
		public AnimationFieldAttribute(string dataRefName = null) { this.dataField = dataRefName; }
	}

	public class StandardField : PropertyAttribute {}
}
