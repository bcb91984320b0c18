/*
 * Wraps the current EventSystem selection. SetSelected changes it behind guards that log and
 * return without acting. GetSelected reads it. CanSelect checks a GameObject against either the
 * custom UISelectable or Unity's Selectable. Log calls are compiled in only with the LOGGING
 * symbol, while LogWarning is unconditional and emits in every build.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Diagnostics;

namespace UI
{
    public static class SelectionHelper
    {
        private const string PreLog = "[SelectionHelper] ";

        public static void SetSelected(GameObject go, bool allowNull = false)
        {
            var eventSystem = EventSystem.current;

            if (eventSystem == null)
            {
                LogWarning("SetSelected: No event system is available", go);
                return;
            }

            // Refuses a new selection while the EventSystem is still changing one, such as from
            // inside a select or deselect handler, instead of passing it on.
            if (eventSystem.alreadySelecting)
            {
                LogWarning("SetSelected: Event system is already selecting", go);
                return;
            }

            // Clearing the selection has to be asked for through allowNull.
            if (go == null && !allowNull)
            {
                LogWarning("SetSelected: Unable to set selection to null");
                return;
            }
            
            eventSystem.SetSelectedGameObject(go);
        }

        public static GameObject GetSelected()
        {
            return EventSystem.current.Ref()?.currentSelectedGameObject;
        }

        public static bool CanSelect(GameObject go, bool checkHierarchy = true)
        {
            if (go == null)
            {
                return false;
            }

            // With checkHierarchy, parent state counts. UISelectable uses IsSelectableInHierarchy,
            // and a Unity Selectable also needs activeInHierarchy. Without it, only each
            // component's own flags count. If a UISelectable is present but fails, the Unity
            // Selectable is still tried.
            if (checkHierarchy)
            {
                if (go.TryGetComponent<UISelectable>(out var selectable) && selectable.IsSelectableInHierarchy)
                {
                    return true;
                }

                if (go.TryGetComponent<UnityEngine.UI.Selectable>(out var otherSelectable) && otherSelectable.gameObject.activeInHierarchy && otherSelectable.interactable)
                {
                    return true;
                }
            }
            else
            {
                if (go.TryGetComponent<UISelectable>(out var selectable) && selectable.IsSelectable)
                {
                    return true;
                }

                if (go.TryGetComponent<UnityEngine.UI.Selectable>(out var otherSelectable) && otherSelectable.interactable)
                {
                    return true;
                }
            }

            return false;
        }

        [Conditional("LOGGING")]
        private static void Log(string text, Object context = null)
        {
            UnityEngine.Debug.Log(PreLog + text, context);
        }

        private static void LogWarning(string text, Object context = null)
        {
            UnityEngine.Debug.Log(PreLog + text, context);
        }
    }
}
