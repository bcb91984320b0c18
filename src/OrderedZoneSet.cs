/*
 * Zone set sorted by descending priority; the negated comparison puts higher priorities first.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Ordered Runtime Sets/Zones")]
public class OrderedZoneSet : OrderedRuntimeSet<Zone>
{
    protected override int OrderFunction(Zone a, Zone b)
    {
        return -a.priority.CompareTo(b.priority);
    }
}
