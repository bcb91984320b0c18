/*
 * Daub names eight marks, red or black at each corner, with None as zero. DaubMarks pairs one mark
 * with its sprite.
 */
using System;
using UnityEngine;

[GenerateVarType(typeof(Daub), null, false)]
public enum Daub
{
    None,
    RedBottomRight,
    RedBottomLeft,
    RedTopRight,
    RedTopLeft,
    BlackBottomRight,
    BlackBottomLeft,
    BlackTopRight,
    BlackTopLeft
}

[Serializable]
public struct DaubMarks
{
    public Daub mark;

    public Sprite daubSprite;
}
