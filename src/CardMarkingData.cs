/*
 * Stores a set of up to sixteen marked points as bit flags, with helpers that map a point index to
 * its flag.
 */
using System;
using UnityEngine;

#region Data class.

#nullable enable
[GenerateVarType]
[Serializable]
public class CardMarkingData
{
    [Flags]
    [GenerateVarType]
    public enum Points
    {
        None = 0,
        Point00 = 1 << 00,
        Point01 = 1 << 01,
        Point02 = 1 << 02,
        Point03 = 1 << 03,
        Point04 = 1 << 04,
        Point05 = 1 << 05,
        Point06 = 1 << 06,
        Point07 = 1 << 07,
        Point08 = 1 << 08,
        Point09 = 1 << 09,
        Point10 = 1 << 10,
        Point11 = 1 << 11,
        Point12 = 1 << 12,
        Point13 = 1 << 13,
        Point14 = 1 << 14,
        Point15 = 1 << 15,
    }

    public Points points;

    public static int NumIndices => 16;
    /// <summary>
    /// Index n gives the flag with bit n set. For example, 3 gives 1 &lt;&lt; 3 = 8, which is
    /// Point03. Indices outside 0 to NumIndices − 1 give values that no named point has.
    /// </summary>
    public static Points PointFromIndex(int index) => (Points) (1 << index);
}
#nullable restore
#endregion
