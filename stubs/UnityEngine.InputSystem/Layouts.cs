// Stand-in for the Unity Input System: layout attributes (marks a composite's part fields).
using System;

namespace UnityEngine.InputSystem.Layouts
{
    /// <summary>Marks a field of a composite as one of its parts, and the kind of control it takes.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InputControlAttribute : Attribute
    {
        public string layout { get; set; }
    }
}
