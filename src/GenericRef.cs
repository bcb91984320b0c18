/*
 * Gives a value of T from one of three sources chosen by mode: an inline constant, a GenericVar
 * asset, or a GenericFunc call. Concrete subclasses close all four type parameters so that Unity
 * can serialize them. The non-generic base exposes mode, constant, var and function as untyped
 * properties. Through Unity's serialization callbacks it stores them as SerializableGenericRef
 * entries in sgrList and applies them back after loading. The static helpers turn constants into
 * strings and back, and GenericVar saving uses them as well.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

[Serializable]
public class GenericRef<T, TV, TF, TR> : GenericRef
    where TV : GenericVar<T, TV, TF, TR>
    where TF : GenericFunc<T>
    where TR : GenericRef<T, TV, TF, TR>
{
    private T constant;
    private TV var;
    private TF function;
    private RefMode mode;

    /// <summary>
    /// Variable and Function modes read var and function directly, so those fields must be assigned
    /// for their mode.
    /// </summary>
    public virtual T value
    {
        get
        {
            switch (mode)
            {
                case RefMode.Constant: return constant;
                case RefMode.Variable: return var.value;
                case RefMode.Function: return function.Call();
                default:
                    Debug.LogError($"Invalid reference mode, defaulting to constant!");
                    return constant;
            }
        }
    }

    public static implicit operator T(GenericRef<T, TV, TF, TR> genericRef)
    {
        // A null reference converts to default(T) instead of throwing.
        return genericRef != null ? genericRef.value : default;
    }

    public override string ToString()
    {
        return value.ToString();
    }

    public override RefMode _mode
    {
        get => mode;
        set => mode = value;
    }

    public override object _constant
    {
        get => constant;
        // A value of another type is stored as default(T); for example, a boxed int assigned to a
        // string ref stores null.
        set => constant = value is T valueAsT ? valueAsT : default;
    }

    public override GenericVar _var
    {
        get => var;
        // Null is accepted, but an object that is not a TV throws InvalidCastException.
        set => var = (TV) value;
    }

    public override GenericFunc _func
    {
        get => function;
        set => function = (TF) value;
    }
}

[Serializable]
public abstract class GenericRef : ISerializationCallbackReceiver
{
    public abstract RefMode _mode { get; set; }
    public abstract object _constant { get; set; }
    public abstract GenericVar _var { get; set; }
    public abstract GenericFunc _func { get; set; }

   
    /// <summary>
    /// The const below gives the field's name to code that looks this field up by name.
    /// </summary>
    [SerializeField] protected List<SerializableGenericRef> sgrList;
    public const string SGR_LIST_FIELD_NAME = nameof(sgrList);

    public void OnBeforeSerialize()
    {
        // When the first entry already records this concrete type, the existing list is kept.
        // Otherwise it is replaced by a single entry built from the current state.
        if (sgrList != null && sgrList.Count > 0 && sgrList[0].type == GetType().AssemblyQualifiedName)
        {
            return;
        }

        sgrList = new List<SerializableGenericRef>();
        var t = new SerializableGenericRef();
        t.InitialiseSGR(this);
        sgrList.Add(t);
    }

    public void OnAfterDeserialize()
    {
        if (sgrList.Count > 0)
        {
            // The first entry receives the whole list along with this object and applies the
            // stored state to it.
            sgrList[0].ApplyToGenericRef(sgrList, this);
        }
    }

    public void SerializeCurrentState()
    {
        if (sgrList == null)
        {
            sgrList = new List<SerializableGenericRef>();
        }
        else
        {
            sgrList.Clear();
        }

        // Unlike OnBeforeSerialize, this always rebuilds from scratch, passing the emptied list
        // and -1 to the SerializableGenericRef constructor.
        new SerializableGenericRef(sgrList, -1, this);
    }

    public static string SerializeConstantValue(object value)
    {
        // Enum is tested before IConvertible because enums also implement IConvertible, so enums
        // are written by name. Numbers use the invariant culture, so 1.5f becomes "1.5" on every
        // locale. Anything else is written as JSON.
        switch (value)
        {
            case Enum @enum: return @enum.ToString();
            case IConvertible convertible: return convertible.ToString(CultureInfo.InvariantCulture);
            default: return JsonUtility.ToJson(value);
        }
    }

    public static object DeserializeConstantValue(string valueString, Type type)
    {
        if (type.IsSubclassOf(typeof(Enum)))
        {
            // Enum.Parse reads back the name that SerializeConstantValue wrote for an enum.
            return Enum.Parse(type, valueString);
        }

        if (typeof(IConvertible).IsAssignableFrom(type))
        {
            // string implements IConvertible, so ToType parses text such as "1.5" into the target
            // type with the invariant culture; malformed text throws.
            return ((IConvertible) valueString).ToType(type, CultureInfo.InvariantCulture);
        }

        return JsonUtility.FromJson(valueString, type);
    }
}
