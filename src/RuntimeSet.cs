/*
 * Runtime set asset holding a list of items with no duplicates, behind a non-generic base so that
 * sets of any type can be cleared alike.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class RuntimeSet : ScriptableObject
{
    public abstract void Clear();
}

public abstract class RuntimeSet<T> : RuntimeSet, IEnumerable<T>
{
    readonly List<T> items = new List<T>();

    public T this[int i]
    {
        get
        {
            return items[i];
        }
    }

    public int Count => items.Count;

    public void Add(T item)
    {
        if (!items.Contains(item))
            items.Add(item);
    }

    public void Remove(T item)
    {
        if (items.Contains(item))
            items.Remove(item);
    }

    /// <summary>
    /// Yields from last to first by index, so removing the current or a later item during a foreach
    /// does not skip items still to come.
    /// </summary>
    public IEnumerator<T> GetEnumerator()
    {
        for (int a = items.Count - 1; a >= 0; a--)
            yield return items[a];
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public override void Clear()
    {
        items.Clear();
    }
}
