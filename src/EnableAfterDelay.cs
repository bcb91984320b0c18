/*
 * Deactivates the listed objects on Awake and reactivates them all after a delay in seconds,
 * measured in Unity's scaled time through WaitForSeconds.
 */
using System.Collections;
using UnityEngine;

public class EnableAfterDelay : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_toEnable;

    [SerializeField]
    private float m_delay;

    void Awake()
    {
        for (int i = 0; i < m_toEnable.Length; ++i)
        {
            m_toEnable[i].SetActive(false);
        }

        // If this GameObject is deactivated before the delay ends, Unity stops the coroutine and
        // the objects stay inactive.
        StartCoroutine(EnableDelayed());
    }

    IEnumerator EnableDelayed()
    {
        yield return new WaitForSeconds(m_delay);

        for (int i = 0; i < m_toEnable.Length; ++i)
        {
            m_toEnable[i].SetActive(true);
        }
    }
}
