/*
 * Runtime set asset whose list is kept sorted by a subclass's OrderFunction. Add ignores
 * duplicates and re-sorts after each insertion, and Remove leaves the remaining order intact.
 * Unlike RuntimeSet<T>, it enumerates from first to last in sorted order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class OrderedRuntimeSet<T> : RuntimeSet, IEnumerable<T>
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
        {
            items.Add(item);
            items.Sort(OrderFunction);
        }
    }

    public void Remove(T item)
    {
        if (items.Contains(item))
            items.Remove(item);
    }

    protected abstract int OrderFunction(T a, T b);

    public IEnumerator<T> GetEnumerator()
    {
        return items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return items.GetEnumerator();
    }

    public override void Clear()
    {
        items.Clear();
    }
}
