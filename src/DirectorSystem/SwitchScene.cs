/*
 * Asks the scene load manager to load the scene named by the string reference. Start never calls
 * Stop itself.
 */
using Scenes;
using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Scenes/Switch Scene")]
    class SwitchScene : Direction
    {
        [SerializeField]
        private StringRef m_SceneID;

        public override void Start()
        {
            SceneLoadManager.Instance.LoadScene(m_SceneID.value);
        }
    }
}
