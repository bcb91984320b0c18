/*
 * Holds a list of Direction objects that is serialized but hidden in the Inspector, keeps data
 * saved under the old field name overrideStart, and exposes the list as a read-only sequence whose
 * setter fills it with new items.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace DirectorSystem
{
    public class Director : ScriptableObject
    {
        [FormerlySerializedAs("overrideStart"), HideInInspector, SerializeField]
        List<Direction> m_OverrideStart = new List<Direction>();

        public IEnumerable<Direction> OverrideStart
        {
            get => m_OverrideStart;
            set
            {
                // The setter keeps the same list instance and only creates a new one when the
                // field is null, then replaces its contents with the given items in order.
                if (m_OverrideStart == null)
                    m_OverrideStart = new List<Direction>();

                m_OverrideStart.Clear();
                m_OverrideStart.AddRange(value);
            }
        }
    }
}
