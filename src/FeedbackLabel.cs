/*
 * Keeps the label hidden while UIHiderManager.IsHidden is set.
 */
using DebugGUI;
using UnityEngine;
using UnityEngine.Serialization;

public class FeedbackLabel : MonoBehaviour
{
    protected void OnEnable() {
        if (UIHiderManager.IsHidden) {
            gameObject.SetActive(false);
        }
    }

    public void Show() {
        if (UIHiderManager.IsHidden) {
            return;
        }

        gameObject.SetActive(true);

        // If a parent is inactive, the label is turned back off so it does not appear later when
        // that parent activates.
        if (gameObject.activeInHierarchy) {
            return;
        }

        gameObject.SetActive(false);
    }
}
