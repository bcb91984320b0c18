/*
 * Maps Talker objects to display names. GetOpponentName reads the current Talker from m_opponent
 * and returns the name from the first entry whose talker matches it, or an empty string when none
 * does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[Serializable]
[GenerateVarType(typeof(OpponentNameMatchData), null, false)]
public class OpponentNameMatchData
{
    [Serializable]
    public struct TalkerData
    {
        public Talker talker;
        public string name;
    }

    public List<TalkerData> markData = new List<TalkerData>();
    public TalkerVar m_opponent;
    public string GetOpponentName()
    {
        string ret = "";
        Talker talker = m_opponent.value;
        for (int i = 0; i < markData.Count; ++i)
        {
            // The first match wins. If the current talker is null, it matches entries that have no
            // talker assigned.
            if (markData[i].talker == talker)
            {
                ret = markData[i].name;
                break;
            }
        }
        return ret;
    }
}
