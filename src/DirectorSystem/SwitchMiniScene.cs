using UnityEngine;

namespace DirectorSystem
{
    [CreateDirectionMenu("Scenes/Switch Mini Scene")]
    class SwitchMiniScene : Direction
    {
        [SerializeField]
        GameObjectVar miniSceneToSwitchTo;

        public override void Start()
        {
            // Guards against a missing active mini scene var, not a missing value: with no mini
            // scene active yet, the target is still made the active one.
            if (MiniSceneManager.Instance.m_activeMiniScene != null)
            {
                MiniSceneManager.ActiveMiniScene.Ref()?.SetActive(false);
                MiniSceneManager.ActiveMiniScene = miniSceneToSwitchTo.Ref()?.value;
                MiniSceneManager.ActiveMiniScene.Ref()?.SetActive(true);
            }

            Stop();
        }
    }
}
