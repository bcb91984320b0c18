/*
 * Serializable record grouping a name, cut type, gesture order, progress points and icon.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Gesture
{
    public string name;

    public FalseCutType cutType;
    public List<int> gestureOrder;
    public List<int> animationProgressPoint;

    public Sprite icon;
}
