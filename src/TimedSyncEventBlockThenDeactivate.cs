/*
 * Holds a sync event open under a key for a fixed time whenever the object is enabled, then
 * resolves the key and deactivates the object. The isBlocking flag lets only the first of the
 * timer or OnDisable resolve the key.
 */
using UnityEngine;
using System.Collections;

#pragma warning disable 0649
public class TimedSyncEventBlockThenDeactivate : MonoBehaviour {

    [SerializeField] private SyncEvent eventToBlock;

    [SerializeField] private string blockingKey;

    [SerializeField] private float duration;


    private bool isBlocking = false;

    private void OnEnable() {

        isBlocking = true;

        eventToBlock.WaitFor(blockingKey, true);

        StartCoroutine(DeactivateAfter(duration));
    }

    IEnumerator DeactivateAfter(float timer) {
        yield return new WaitForSeconds(timer);

        if (isBlocking) {
            isBlocking = false;
            eventToBlock.Resolve(blockingKey);
        }

        // Because isBlocking is already false here, the OnDisable this triggers returns without
        // resolving again.
        gameObject.SetActive(false);
    }

    private void OnDisable() {
        if (!isBlocking) {
            return;
        }

        isBlocking = false;
        eventToBlock.Resolve(blockingKey);
        gameObject.SetActive(false);
    }
}
