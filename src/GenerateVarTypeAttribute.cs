/*
 * Marks a type for var-type generation and builds C# source text for it. A constructor fixes the
 * held type, the name prefix and the menu label. GetScriptContents then emits the Var, Func and
 * Ref declarations, and GetInitScriptContents emits a VarInit class. The two file-name methods
 * name the files to match.
 */
using System;
using System.Text;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, AllowMultiple = false)]
public class GenerateVarTypeAttribute : Attribute
{
    public Type type;
    /// <summary>
    /// Prefix for the emitted type and file names, e.g. "Int" gives IntVar, IntFunc, IntRef and
    /// IntVar.cs.
    /// </summary>
    public string classNamePrefix;
    /// <summary>
    /// Label placed after "Vars / " in CreateAssetMenu and after "Equality/" in the equality
    /// function tag.
    /// </summary>
    public string menuName;
    public bool needsInitialiser;
    public string usingNamespace;
    /// <summary>
    /// Defaults to true; only the first type-taking constructor sets it, and the others keep this
    /// default.
    /// </summary>
    public bool addToCustomThings = true;

    /// <summary>
    /// Bare marker: the type is the one the attribute is applied to.
    /// </summary>
    public GenerateVarTypeAttribute() { }

    /// <summary>
    /// Takes both names from type.Name, so typeof(float) gives "Single", and a nested type keeps
    /// only its own short name.
    /// </summary>
    public GenerateVarTypeAttribute(Type type, string usingNamespace = null, bool needsInitialiser = false, bool addToCustomThings = true)
    {
        this.addToCustomThings = addToCustomThings;
        this.type = type;
        this.classNamePrefix = type.Name;
        this.menuName = this.classNamePrefix;
        this.needsInitialiser = needsInitialiser;
        this.usingNamespace = usingNamespace;
    }

    /// <summary>
    /// One string serves as both prefix and menu label, e.g. (typeof(int), "Int") yields IntVar
    /// under "Vars / Int".
    /// </summary>
    public GenerateVarTypeAttribute(Type type, string classNamePrefixAndMenuName, string usingNamespace = null, bool needsInitialiser = false)
    {
        this.type = type;
        this.classNamePrefix = classNamePrefixAndMenuName;
        this.menuName = classNamePrefixAndMenuName;
        this.needsInitialiser = needsInitialiser;
        this.usingNamespace = usingNamespace;
    }

    public GenerateVarTypeAttribute(Type type, string classNamePrefix, string menuName, string usingNamespace = null, bool needsInitialiser = false)
    {
        this.type = type;
        this.classNamePrefix = classNamePrefix;
        this.menuName = menuName;
        this.needsInitialiser = needsInitialiser;
        this.usingNamespace = usingNamespace;
    }

    public string GetScriptContents()
    {
        var contents = new StringBuilder();
        contents.Append("using UnityEngine;");
        contents.AppendLine();
        contents.Append("using System;");
        contents.AppendLine();
        if (usingNamespace != null)
        {
            contents.Append($"using {usingNamespace};");
            contents.AppendLine();
        }

        // Shared by the Var and Ref declarations, e.g. <CardMarkingData.Points, PointsVar,
        // PointsFunc, PointsRef> for prefix Points.
        var genericTypesStr = $"<{GetNestedTypeName(type)}, {classNamePrefix}Var, {classNamePrefix}Func, {classNamePrefix}Ref>";
        contents.AppendLine();
        contents.Append($"[CreateAssetMenu(menuName = \"Vars / {menuName}\")]");
        contents.AppendLine();
        contents.Append($"[Serializable] public partial class {classNamePrefix}Var : GenericVar{genericTypesStr} " + "{ }");
        contents.AppendLine();
        contents.Append($"[Serializable] public partial class {classNamePrefix}Func : GenericFunc<{GetNestedTypeName(type)}>" + " { }");
        contents.AppendLine();
        contents.Append($"[Serializable] public partial class {classNamePrefix}Ref : GenericRef{genericTypesStr}");
        contents.AppendLine();
        contents.Append("{");
        contents.AppendLine();
        // Only primitive, class and enum types get IsEqualTo; structs get an empty Ref body.
        if (type.IsPrimitive || type.IsClass || type.IsEnum)
        {
            // The null-conditional reads turn a null ref into a null value, so two null refs
            // compare equal.
            contents.Append($"\t[ExposedFunction(\"Equality/{menuName}\")] static bool IsEqualTo({classNamePrefix}Ref a, {classNamePrefix}Ref b) => a?.value == b?.value;");
            contents.AppendLine();
        }
        contents.Append("}");
        return contents.ToString();
    }

    public string GetScriptFileName()
    {
        return classNamePrefix + "Var.cs";
    }

    public string GetInitScriptContents()
    {
        var contents = new StringBuilder();
        var genericTypesStr = $"<{GetNestedTypeName(type)}, {classNamePrefix}Var, {classNamePrefix}Func, {classNamePrefix}Ref>";
        contents.Append("using UnityEngine;");
        contents.AppendLine();
        contents.Append("using System;");
        contents.AppendLine();
        if (usingNamespace != null)
        {
            contents.Append($"using {usingNamespace};");
            contents.AppendLine();
        }
        contents.AppendLine();
        // Emits one declaration, e.g. prefix DialogueStyle gives DialogueStyleVarInit :
        // GenericVarInit<DialogueStyle, DialogueStyleVar, DialogueStyleFunc, DialogueStyleRef>.
        contents.Append($"public class {classNamePrefix}VarInit : GenericVarInit{genericTypesStr}" + " { }");
        contents.AppendLine();
        return contents.ToString();
    }

    public string GetInitScriptFileName()
    {
        return classNamePrefix + "VarInit.cs";
    }


    /// <summary>
    /// Recurses outward through enclosing types, joining them with dots; namespaces are left to
    /// usingNamespace.
    /// </summary>
    static string GetNestedTypeName(Type type)
    {
        if (type.DeclaringType == null) return type.Name;
        return $"{GetNestedTypeName(type.DeclaringType)}.{type.Name}";
    }
}
