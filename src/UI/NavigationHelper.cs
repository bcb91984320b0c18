/*
 * Chooses which UI element directional navigation moves to next. The MoveDirection overload turns
 * the direction into a unit vector and passes it to the Vector3 overload. That overload casts from
 * a point on the start element's rect edge and scores each candidate by how far along the
 * direction its centre lies, divided by its squared distance. IsNavigable filters candidates: each
 * must be non-null, selectable in its hierarchy and carry a UINavigable component.
 */
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    public static class NavigationHelper
    {
        public static bool IsNavigable(UISelectable selectable)
        {
            if (selectable == null)
            {
                return false;
            }
            if (selectable != null && !selectable.IsSelectableInHierarchy)
            {
                return false;
            }
            if (selectable.GetComponent<UINavigable>() == null)
            {
                return false;
            }
            return true;
        }

        public static UISelectable FindInDirection(UISelectable start, MoveDirection direction, IEnumerable<UISelectable> candidates)
        {
            var vector3 = Vector3.zero;
            // Any value not listed here, such as None, leaves a zero vector. Every candidate then
            // has a dot of 0 and is skipped, so the result is null.
            switch (direction)
            {
                case MoveDirection.Left:
                    vector3 = Vector3.left;
                    break;
                case MoveDirection.Up:
                    vector3 = Vector3.up;
                    break;
                case MoveDirection.Right:
                    vector3 = Vector3.right;
                    break;
                case MoveDirection.Down:
                    vector3 = Vector3.down;
                    break;
            }

            return FindInDirection(start, vector3, candidates);
        }

        public static UISelectable FindInDirection(UISelectable start, Vector3 direction, IEnumerable<UISelectable> candidates)
        {
            if (start == null)
            {
                return null;
            }

            // Normalise vector if needed.
            direction = direction.normalized;
            // Unrotate ray direction using his rotation.
            var unrotatedDir = Quaternion.Inverse(start.transform.rotation) * direction;

            // Compute edge where ray starts.
            var edgePoint = start.transform.TransformPoint(GetPointOnRectEdge(start.transform as RectTransform, unrotatedDir));

            // Starting at negative infinity means the first candidate that passes the dot test is
            // taken.
            var bestScore = float.NegativeInfinity;
            UISelectable bestPick = null;
            foreach (var selectable in candidates)
            {
                if (selectable == start || !IsNavigable(selectable))
                {
                    continue;
                }

                var selectableRect = selectable.transform as RectTransform;
                // Without a RectTransform, the candidate's pivot, its local origin, stands in for
                // its centre.
                var selectableCenter = selectableRect != null ? (Vector3)selectableRect.rect.center : Vector3.zero;
                var pickPoint = selectable.transform.TransformPoint(selectableCenter) - edgePoint;
                var dot = Vector3.Dot(direction, pickPoint);

                // Only take objects within our frustrum.
                if (dot <= 0)
                {
                    continue;
                }

                // Maximise dot producted and minimise distance.
                var score = dot / pickPoint.sqrMagnitude;
                // The score weighs alignment against distance. Facing right, a candidate 100 units
                // ahead scores 100/10000 = 0.01, one at (50,50) also scores 0.01, and one 200
                // ahead scores 0.005. Because the test is strict, a tie keeps the earlier
                // candidate.
                if (score > bestScore)
                {
                    bestScore = score;
                    bestPick = selectable;
                }
            }

            return bestPick;
        }

        /// <summary>
        /// Takes the direction in the rect's local space and returns the local point where it meets
        /// the rect's border. A zero direction gives the rect centre.
        /// </summary>
        private static Vector3 GetPointOnRectEdge(RectTransform rt, Vector2 direction)
        {
            if (rt == null)
            {
                return Vector3.zero;
            }

            if (direction != Vector2.zero)
            {
                // Scaling so the larger component is ±1 lands the point on the border. For (0.6,
                // 0.8) on a 200x100 rect centred at 0, this gives (0.75, 1), which maps to (75,
                // 50) on the top edge.
                direction /= Mathf.Max(Mathf.Abs(direction.x), Mathf.Abs(direction.y));
            }

            direction = rt.rect.center + Vector2.Scale(rt.rect.size, direction * 0.5f);
            return direction;
        }
    }
}
