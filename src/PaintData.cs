/*
 * A serializable list of key and sprite pairs used as a small dictionary. SetValue updates the
 * first entry with the same key, or appends a new entry when there is none. ClearData empties the
 * list and then replaces it with a new list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[Serializable]
[GenerateVarType(typeof(PaintData), null, false)]
public class PaintData
{
    [Serializable]
    public class Data
    {
        public string key;
        public Sprite value;
        public Data(string k, Sprite v)
        {
            key = k;
            value = v;
        }
    }

    public List<Data> paintData = new List<Data>();

    public void SetValue(string key, Sprite value)
    {
        bool found = false;
        for (int i = 0; i < paintData.Count; ++i)
        {
            // Ordinal string equality, so keys differing only in case count as different entries.
            if (paintData[i].key == key)
            {
                found = true;
                paintData[i].value = value;
                break;
            }
        }
        if (!found)
        {
            paintData.Add(new Data(key, value));
        }
    }

    public void ClearData()
    {
        paintData?.Clear();
        // The old list is emptied before being replaced, so any other holder of it also sees it
        // empty.
        paintData = new List<Data>();
    }
}
