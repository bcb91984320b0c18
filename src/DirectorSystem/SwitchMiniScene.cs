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
            // The swap happens only when a mini scene is already active; with none active this
            // direction just stops without enabling anything.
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
