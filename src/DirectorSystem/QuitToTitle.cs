/*
 * Resets the game through the save manager and then loads the title scene. Stop is not called.
 */
using Fentafen;
using Scenes;

namespace DirectorSystem
{
    [CreateDirectionMenu("Quit To Title Screen")]
    class QuitToTitle : Direction
    {
        public override void Start()
        {
            Save.SaveManager.Instance.ResetGame();
            SceneLoadManager.Instance.LoadTitle();
        }
    }
}
