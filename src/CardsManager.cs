/*
 * Keeps a serialized list of id and CardsVar pairs in a ScriptableObject that is loaded lazily
 * from Resources. It offers lookups in both directions. Each lookup scans the list in order and
 * returns the first match, or -1 or null when nothing matches. Validation also runs whenever the
 * asset is edited, through OnValidate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/*	CardsManager.cs
 * 	Encapsulates the CardsVar to Int mapping to avoid strong coupling.
 */

[CreateAssetMenu(fileName = "Cards Manager", menuName = "Cards Manager", order = 0)]
public class CardsManager : ScriptableObject, IValidatable
{
    private const string PATH = "Cards Manager";
    public static CardsManager Instance
    {
        get
        {
            // The asset is loaded on first access and cached; if nothing is found at PATH, the
            // field stays null and each later access tries the load again.
            if (!ms_Instance)
            {
                ms_Instance = Resources.Load<CardsManager>(PATH);
            }
            return ms_Instance;
        }
    }
    private static CardsManager ms_Instance;


    [Serializable]
    public struct CardsVarEntry
    {
        public int id;
        public CardsVar cardsVar;
    }

    public List<CardsVarEntry> entries;

    public int GetID(CardsVar cardsVar)
    {
        foreach (CardsVarEntry entry in entries)
        {
            if (entry.cardsVar != cardsVar)
            {
                continue;
            }

            return entry.id;
        }

        // -1 means this CardsVar has no entry, so callers must check for it before using the id.
        return -1;
    }

    public CardsVar GetCardsVar(int id)
    {
        foreach (CardsVarEntry entry in entries)
        {
            if (entry.id != id)
            {
                continue;
            }

            return entry.cardsVar;
        }

        return null;
    }

    void OnValidate()
    {
        Validate();
    }

    public bool Validate()
    {
        HashSet<int> set = new HashSet<int>();
        foreach (CardsVarEntry entry in entries)
        {
            set.Add(entry.id);
        }
        return !Foundation.Assert.DidAssert;
    }
}
