/*
 * Pairs a CardConstraint with its Unity Sprite, serializable for inspector storage.
 */
using System;
using UnityEngine;

[Serializable]
public struct ConstraintSprite
{
    public CardConstraint constraint;

    public Sprite sprite;
}
