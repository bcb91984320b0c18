using System.Collections;
using UnityEngine;

namespace Save
{
    /// <summary>
    /// Sits on a persistent object so coroutines started through Run keep going across scene loads;
    /// a coroutine on a normal scene object stops when that object is destroyed.
    /// </summary>
    public class SaveManagerGO : MonoBehaviour
    {
        protected void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        // this is a convenience method for starting a coroutine
        public Coroutine Run(IEnumerator coroutine)
        {
            return StartCoroutine(coroutine);
        }
    }
}
