using System;
using UnityEngine;

// Inspector decorations for authoring in the editor. They carry their settings only; nothing reads
// them at run time.

/// <summary>
/// Shows a button above the field that calls methodName on the object (visibility names the type
/// whose inspector shows it). condition names a bool member that must be true (or false with
/// invertCondition) for the button to show; label replaces the method's name.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class InspectorButton : PropertyAttribute
{
	public readonly string methodName;
	public readonly Type visibility;
	public readonly bool editModeOnly;
	public readonly string label;
	public readonly bool invertCondition;
	public readonly string condition;

	public InspectorButton(string methodName, Type visibility = null, bool editModeOnly = false, string label = null, bool invertCondition = false, string condition = null)
	{
		this.methodName = methodName;
		this.visibility = visibility;
		this.editModeOnly = editModeOnly;
		this.label = label;
		this.invertCondition = invertCondition;
		this.condition = condition;
	}
}

/// <summary>
/// Shows a message box above the field.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class InspectorText : PropertyAttribute
{
	public enum MessageType { None, Info, Warning, Error }

	public readonly string text;
	public readonly MessageType messageType;

	public InspectorText(string text, MessageType messageType = MessageType.Info)
	{
		this.text = text;
		this.messageType = messageType;
	}
}

/// <summary>
/// Draws an AnimationCurve field heightMultiplier times its usual height.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class BigCurveBox : PropertyAttribute
{
	public readonly float heightMultiplier;

	public BigCurveBox(float heightMultiplier)
	{
		this.heightMultiplier = heightMultiplier;
	}
}

/// <summary>
/// Shows the field read-only.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class DisallowEditing : PropertyAttribute
{
}
