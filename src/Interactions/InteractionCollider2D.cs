/*
 * Hit area backed by a 2D physics collider: screen points go through Camera.main into world space
 * and are tested with Collider2D.OverlapPoint, while IsMouseOver always reports false.
 */
using UnityEngine;

namespace Interactions
{
    public class InteractionCollider2D : InteractionCollider
    {
        [SerializeField] private Collider2D m_Collider;

        public override bool IsMouseOver => false;

        public override bool ScreenPointOverlaps(Vector2 point)
        {
            Vector3 worldPosition = Camera.main.ScreenToWorldPoint(point);
            return WorldPointOverlaps(worldPosition);
        }

        public override bool WorldPointOverlaps(Vector3 point)
        {
            return m_Collider.Ref()?.OverlapPoint(point) ?? false;
        }
    }
}
