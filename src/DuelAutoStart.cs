/*
 * At Start, activates the assigned duel's GameObject and runs it, if one is assigned.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;

public class DuelAutoStart : MonoBehaviour
{
  [SerializeField]
  private DuelAct m_Duel = null;

  //------------------

  protected void Start() {
    if (m_Duel != null) {
      m_Duel.gameObject.SetActive(true);
      m_Duel.Run();
    }
  }

}
