/*
 * A variable asset for StackConstraints, saved as a tree of keys. Each node writes its type's
 * FullName under key.type. A MultiStackConstraint then recurses into a and b under key.a and
 * key.b, and any other constraint is written whole under the key. For example, a var.stack holding
 * Multi(X, Y) writes var.stack.type, var.stack.a.type, var.stack.a, var.stack.b.type and
 * var.stack.b. Loading reads the same tree back synchronously and assigns the result through
 * value.
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu(menuName = "Vars / StackConstraints")]
public class StackConstraintsVar : GenericVar<StackConstraints, StackConstraintsVar, StackConstraintsFunc, StackConstraintsRef>
{
    public override void Save()
    {
        WriteStackConstraintsToSave(ValueKey, value);
    }

    public override void Load(Action<string, bool> onLoadComplete)
    {
        // This assignment goes through value, so a read-only var refuses it and an accepted load
        // marks the var dirty.
        value = ReadStackConstraintsFromSave(ValueKey);
    }

    private void WriteStackConstraintsToSave(string valueKey, StackConstraints stackConstraints)
    {
        if (stackConstraints == null)
        {
            // Nothing is written for null, so reading the same key later finds no type and gives
            // null.
            return;
        }

        // FullName leaves out the assembly, and Type.GetType resolves such a name only in the
        // calling assembly or the core library.
        string typeStr = stackConstraints.GetType().FullName;
        SaveSystem.WriteString($"{valueKey}.type", typeStr);

        if (stackConstraints is MultiStackConstraint multiStackConstraint)
        {
            WriteStackConstraintsToSave($"{valueKey}.a", multiStackConstraint.a);
            WriteStackConstraintsToSave($"{valueKey}.b", multiStackConstraint.b);
        }
        else
        {
            SaveSystem.Write(valueKey, stackConstraints);
        }
    }

    private StackConstraints ReadStackConstraintsFromSave(string valueKey)
    {
        StackConstraints result = null;

        string type = SaveSystem.ReadString($"{valueKey}.type");
        // A missing type key means nothing was saved, so the result stays null.
        if (type != null)
        {
            Type t = Type.GetType(type);
            if (t == typeof(MultiStackConstraint))
            {
                var a = ReadStackConstraintsFromSave($"{valueKey}.a");
                var b = ReadStackConstraintsFromSave($"{valueKey}.b");
                result = new MultiStackConstraint(a, b);
            }
            else
            {
                // SaveSystem.Read is given the recorded concrete type so that the object comes
                // back as that subclass.
                result = (StackConstraints) SaveSystem.Read(valueKey, t);
            }
        }

        return result;
    }
}

[Serializable]
public class StackConstraintsFunc : GenericFunc<StackConstraints> {}

[Serializable]
public class StackConstraintsRef : GenericRef<StackConstraints, StackConstraintsVar, StackConstraintsFunc, StackConstraintsRef>
{
	[ExposedFunction("Equality/StackConstraints")]
	private static bool IsEqualTo(StackConstraintsRef a, StackConstraintsRef b) => a?.value == b?.value;
}
