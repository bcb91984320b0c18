/*
 * Cycles the prompt text through one, two and three dots, one step every half second, for as long
 * as the component is enabled. The coroutine is stopped on disable and started again on enable, so
 * each showing starts from a single dot.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

/*	DialogueUIController.cs
 * 
 * 	Controls animation of the Continue prompt while Dialogue UI is visible
 */
public class ContinueAct : MonoBehaviour
{
    [SerializeField, FormerlySerializedAs("dots")]
    private TMP_Text m_Text;

    private Coroutine m_Coroutine;

    void OnEnable()
    {
        m_Coroutine = StartCoroutine(AnimDots());
    }

    void OnDisable()
    {
        StopCoroutine(m_Coroutine);
    }

    System.Collections.IEnumerator AnimDots()
    {
        while (true)
        {
            m_Text.text = ".";
            // WaitForSeconds runs on scaled time, so the dots freeze while Time.timeScale is 0.
            yield return new WaitForSeconds(0.5f);

            m_Text.text = ". .";
            yield return new WaitForSeconds(0.5f);

            m_Text.text = ". . .";
            yield return new WaitForSeconds(0.5f);
        }
    }
}
