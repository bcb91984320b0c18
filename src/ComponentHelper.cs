using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class ComponentHelper
{
    /// <summary>
    /// Searches only the active scene's root objects and their children; other loaded scenes are
    /// not included.
    /// </summary>
    public static IEnumerable<T> GetAllComponentsInScene<T>(bool includeInactive) where T : Component
    {
        var root = SceneManager.GetActiveScene().GetRootGameObjects();
        foreach (var go in root)
        {
            var sizeables = go.GetComponentsInChildren<T>(includeInactive);
            foreach (var sizeable in sizeables)
            {
                yield return sizeable;
            }
        }
    }

    /// <summary>
    /// Will look only in child for the first component that has this type that's not us
    /// </summary>
    public static T GetComponentInChildrenExcludingSelf<T>(this Component self) where T : Component
    {
        var components = self.GetComponentsInChildren<T>();
        foreach (var component in components)
        {
            if (component.gameObject == self.gameObject)
            {
                continue;
            }

            return component;
        }

        return null;
    }

    /// <summary>
    /// Will look only in child for the first component that has this type that's not us
    /// </summary>
    public static T GetComponentInChildrenExcludingSelf<T>(this GameObject self) where T : Component
    {
        var components = self.GetComponentsInChildren<T>();
        foreach (var component in components)
        {
            if (component.gameObject == self)
            {
                continue;
            }

            return component;
        }

        return null;
    }
}
