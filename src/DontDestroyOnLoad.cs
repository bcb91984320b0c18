/*
 * Keeps its GameObject alive across scene loads from Start onward.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour {

  protected void Start() {
    DontDestroyOnLoad(gameObject);
  }

}
