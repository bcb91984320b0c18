/*
 * Finds and drives the UIInteractable component on UI objects. Lookups accept either the component
 * itself or anything on the same GameObject, and the setters quietly do nothing when there is no
 * such component. IsInteractable falls back to a standard Selectable before treating an object as
 * interactable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public static class InteractableHelper
    {
        public static UIInteractable GetInteractable(Component component)
        {
            // A UIInteractable passed directly is returned as is; any other component is resolved
            // through its GameObject.
            if (component is UIInteractable interactable)
            {
                return interactable;
            }
            return GetInteractable(component.Ref()?.gameObject);
        }

        public static UIInteractable GetInteractable(GameObject go)
        {
            return go.Ref()?.GetComponent<UIInteractable>();
        }

        public static void SetInteractable(Component component, bool isInteractable)
        {
            if (component == null)
            {
                return;
            }
            var interactable = component as UIInteractable;
            if (interactable == null)
            {
                interactable = component.GetComponent<UIInteractable>();
            }
            if (interactable != null)
            {
                interactable.IsInteractable = isInteractable;
            }
        }

        public static void SetInteractable(GameObject go, bool isInteractable)
        {
            if (go == null)
            {
                return;
            }
            var interactable = go.GetComponent<UIInteractable>();
            if (interactable != null)
            {
                interactable.IsInteractable = isInteractable;
            }
        }

        public static bool IsInteractable(GameObject go)
        {
            if (go == null)
            {
                return false;
            }

            // A UIInteractable wins over a Selectable on the same object and reports its
            // hierarchy-wide state rather than its own flag.
            if (go.TryGetComponent(out UIInteractable interactable))
            {
                return interactable.IsInteractableInHierarchy;
            }

            // Otherwise, maybe standard UGUI selectable.
            if (go.TryGetComponent(out Selectable selectable))
            {
                return selectable.interactable;
            }

            // Objects with neither component, such as plain images, count as interactable.
            return true;
        }
    }
}
