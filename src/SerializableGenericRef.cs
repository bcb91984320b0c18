/*
 * Flattens a tree of GenericRef objects into a list of plain serializable records and rebuilds it
 * later. Each record stores its GenericRef's assembly-qualified type, mode, constant (as text or
 * as a Unity object), variable and function name. It points to its parameter records by their
 * index in the shared list. The recursive constructor appends records parent-first, and
 * ApplyToGenericRef follows those indices to recreate the function and its parameters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

[Serializable]
public class SerializableGenericRef : ICloneable
{
    public string type;
    public RefMode mode;
    public string constant;
    public UnityEngine.Object constantUnityObject;
    public GenericVar variable;
    public string function;
    public List<int> parameterIndices;

    /// <summary>
    /// Shallow copy: the clone shares the same variable reference and the same parameterIndices
    /// list.
    /// </summary>
    public object Clone()
    {
        return new SerializableGenericRef()
        {
            type = type,
            mode = mode,
            constant = constant,
            constantUnityObject = constantUnityObject,
            variable = variable,
            function = function,
            parameterIndices = parameterIndices
        };
    }

    public SerializableGenericRef() {}

    public SerializableGenericRef(List<SerializableGenericRef> list, int parentIndex, GenericRef gr)
    {
        // The record takes the next free index before any children are added, so a parent always
        // sits before its parameters. For example, a root with two leaf parameters ends up at 0
        // with parameterIndices [1, 2].
        int thisIndex = list.Count;
        list.Add(this);
        // A negative parentIndex means this node is the root, which has no parent to link to.
        if (parentIndex >= 0)
            list[parentIndex].parameterIndices.Add(thisIndex);

        var objectType = gr.GetType();
        // The first generic argument of the GenericRef's base type is its value type. Unity
        // objects go to constantUnityObject, and anything else is stored as text via
        // SerializeConstantValue.
        var argumentType = objectType.BaseType.GenericTypeArguments[0];
        type = objectType.AssemblyQualifiedName;
        mode = gr._mode;
        if (argumentType.IsSubclassOf(typeof(UnityEngine.Object)))
        {
            constant = null;
            constantUnityObject = (UnityEngine.Object)gr._constant;
        }
        else
        {
            constantUnityObject = null;
            constant = GenericRef.SerializeConstantValue(gr._constant);
        }
        variable = gr._var;
        if (gr._func != null)
            function = gr._func.name;
        else
            function = "No Function Selected";

        if (gr._func?.parameters != null)
        {
            // The list is created before the loop because each child's constructor adds its own
            // index to it.
            parameterIndices = new List<int>();
            foreach (var parameter in gr._func.parameters)
            {
                if (parameter.GetType().IsSubclassOf(typeof(GenericRef)))
                {
                    GenericRef param = (GenericRef)parameter;
                    new SerializableGenericRef(list, thisIndex, param);
                }
                else
                {
                    // A plain parameter is stored as a constant Unity object and is linked
                    // through parameterIndices.
                    var sgr = new SerializableGenericRef();
                    parameterIndices.Add(list.Count);
                    list.Add(sgr);
                    sgr.constantUnityObject = (UnityEngine.Object)parameter;
                    sgr.type = parameter.GetType().AssemblyQualifiedName;
                    sgr.mode = RefMode.Constant;
                }
            }
        }
    }

    /// <summary>
    /// Resets this record to a constant-mode default for gr's type, with no variable, function or
    /// parameters; a Unity-object constant is left empty rather than copied.
    /// </summary>
    public void InitialiseSGR(GenericRef gr)
    {
        var objectType = gr.GetType();
        var argumentType = objectType.BaseType.GenericTypeArguments[0];
        type = objectType.AssemblyQualifiedName;
        mode = RefMode.Constant;
        constant = argumentType.IsSubclassOf(typeof(UnityEngine.Object)) ? null : GenericRef.SerializeConstantValue(gr._constant);
        constantUnityObject = null;
        variable = null;
        function = "No Function Selected";
        parameterIndices = new List<int>();
    }

    public void ApplyToGenericRef(List<SerializableGenericRef> list, GenericRef gr)
    {
        var objectType = Type.GetType(type);
        if (objectType == null)
        {
            Debug.LogError("Failed to find type " + type + " when deserializing a GenericRef");
            return;
        }

        var argumentTypes = objectType.BaseType.GenericTypeArguments;
        var ctorType = argumentTypes[0];
        // The base type's generic arguments give the value type at position 0 and the function
        // type at position 2.
        var funcType = argumentTypes[2];
        gr._mode = mode;
        // The constant is restored only in Constant mode; in other modes gr keeps whatever
        // constant it already had.
        if (mode == RefMode.Constant)
            gr._constant = ctorType.IsSubclassOf(typeof(UnityEngine.Object)) ? constantUnityObject
                                                                             : GenericRef.DeserializeConstantValue(constant, ctorType);
        gr._var = variable;
        // A fresh function instance is created even when the stored name is the no-function
        // placeholder.
        gr._func = (GenericFunc)Activator.CreateInstance(funcType);
        gr._func.name = function;

        var parameters = new object[parameterIndices.Count];
        for (int a = 0; a < parameters.Length; a++)
        {
            parameters[a] = DeserializeParameter(list, list[parameterIndices[a]]);
        }
        gr._func.parameters = parameters;
    }

    /// <summary>
    /// Records whose type derives from GenericRef become new GenericRef instances filled
    /// recursively; any other record returns its stored Unity object.
    /// </summary>
    private static object DeserializeParameter(List<SerializableGenericRef> list, SerializableGenericRef sgr)
    {
        var paramType = Type.GetType(sgr.type);
        if (paramType == null)
        {
            Debug.LogError("Failed to find type " + sgr.type + " when deserializing a GenericRef");
            return null;
        }

        if (paramType.IsSubclassOf(typeof(GenericRef)))
        {
            var param = (GenericRef)Activator.CreateInstance(paramType);
            sgr.ApplyToGenericRef(list, param);
            return param;
        }
        return sgr.constantUnityObject;
    }
}
