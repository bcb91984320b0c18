/*
 * Lets a serialized name pick a static method marked with ExposedFunctionAttribute and call it
 * with stored arguments. On first use, exposedFunctions scans every type in the executing assembly
 * for such methods and caches the list. A method is kept only if each of its parameters is a
 * GenericRef subclass or a UnityEngine.Object. FindFunction matches a name against that list,
 * GenericFunc caches the resulting MethodInfo, and GenericFunc<T>.Call casts the invocation result
 * to T. FindFunctions searches a single type and filters by exact return type, without the
 * parameter check.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Scripting;

[Serializable]
public class GenericFunc<T> : GenericFunc
{
	/// <summary>
	/// The target is null because Flags limits the search to static methods. parameters is not
	/// serialized, so it holds only what was assigned at runtime. A return value that is not a T
	/// makes the cast throw.
	/// </summary>
	public T Call() { return (T) Function.Invoke(null, parameters); }
}

[MeansImplicitUse]
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
public class ExposedFunctionAttribute : PreserveAttribute
{
	public string name;
	public string label;
	/// <summary>
	/// This field is not set by the constructor; it is filled in by the assembly scan or by
	/// FindFunctions when they find the method.
	/// </summary>
	public MethodInfo methodInfo;
	public const BindingFlags Flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
	
	/// <param name="name">This is the name of the variable as known by Var Function persisted data</param>
	/// <param name="label">what shows up visually in the Var Function UI</param>
	public ExposedFunctionAttribute(string name, string label = null)
	{
		this.name = name;
		// When no label is given, the persisted name doubles as the display label.
		this.label = label ?? name;
	}
}

[Serializable]
public class GenericFunc
{
	public string name;

	[NonSerialized] public object[] parameters;
	
	private MethodInfo _function;
	/// <summary>
	/// A null lookup result is not stored, so a name with no match is searched again on every
	/// access. Once a method is found, a later change to name does not replace it.
	/// </summary>
	public MethodInfo Function => _function ?? (_function = FindFunction(name));

	private static List<ExposedFunctionAttribute> _exposedFunctions;

	/// <summary>
	/// Built once, on first access, and shared by every GenericFunc.
	/// </summary>
	public static List<ExposedFunctionAttribute> exposedFunctions => _exposedFunctions ?? (_exposedFunctions = GetExposedFunctions());
	private static List<ExposedFunctionAttribute> GetExposedFunctions()
	{
		Type[] types = Assembly.GetExecutingAssembly().GetTypes();
		var result = new List<ExposedFunctionAttribute>();
		foreach (Type type in types)
		{
			foreach (MethodInfo method in type.GetMethods(ExposedFunctionAttribute.Flags))
			{
				ExposedFunctionAttribute func = method.GetCustomAttribute<ExposedFunctionAttribute>();
				if (func != null)
				{
					func.methodInfo = method;
					
					bool isValid = true;
					foreach (ParameterInfo parameter in method.GetParameters())
					{
						// Methods with no parameters pass. Each parameter of any other type logs
						// one error, and the method is left out of the list.
						if (parameter.ParameterType.IsSubclassOf(typeof(GenericRef)) ||
						    parameter.ParameterType == typeof(UnityEngine.Object) ||
						    parameter.ParameterType.IsSubclassOf(typeof(UnityEngine.Object)))
						{
							continue;
						}
						
						isValid = false;
						Debug.LogError($"Attempted to make an ExposedFunction of '{method}' ({method.DeclaringType}) but it has a parameter of an invalid type: {parameter}");
					}

					if (isValid)
					{
						result.Add(func);
					}
				}
			}
		}

		return result;
	}


	/// <summary>
	/// A linear, case-sensitive search in which the first matching name wins. It returns null when
	/// nothing matches, including for a null name.
	/// </summary>
	public static MethodInfo FindFunction(string name)
	{
		foreach (ExposedFunctionAttribute exposedFunction in exposedFunctions)
		{
			if (exposedFunction.name.Equals(name))
			{
				return exposedFunction.methodInfo;
			}
		}

		return null;
	}

	/// <summary>
	/// The return type must match exactly, so asking for typeof(bool) selects the IsEqualTo helpers
	/// but not a method returning a derived type. The parameter-type rule used by the assembly scan
	/// is not applied here.
	/// </summary>
	public static List<ExposedFunctionAttribute> FindFunctions(Type subjectType, Type returnType)
	{
		MethodInfo[] methods = subjectType.GetMethods(ExposedFunctionAttribute.Flags);

		var result = new List<ExposedFunctionAttribute>();
		foreach (MethodInfo method in methods)
		{
			ExposedFunctionAttribute func = method.GetCustomAttribute<ExposedFunctionAttribute>();
			if (func == null || method.ReturnType != returnType)
			{
				continue;
			}

			func.methodInfo = method;
			result.Add(func);
		}

		return result;
	}

	public const string NoFunctionSelected = "No Function Selected";
}
