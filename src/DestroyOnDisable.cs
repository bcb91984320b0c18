/*
 * Destroys its whole GameObject when the component is disabled, including when the object is
 * deactivated.
 */
using UnityEngine;

public class DestroyOnDisable : MonoBehaviour
{
    void OnDisable()
    {
        Destroy(gameObject);
    }
}
