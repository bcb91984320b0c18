/*
 * Marks a field with a name and a flag for local space, which defaults to false.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class PositionFieldAttribute : PropertyAttribute
{
    public string name;
    public bool localSpace;

    public PositionFieldAttribute(string name, bool localSpace = false)
    {
        this.name = name;
        this.localSpace = localSpace;
    }
}
