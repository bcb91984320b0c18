/*
 * Loads scenes by name asynchronously and keeps a shared scene-loading flag set for the length of
 * each load. The single instance is a ScriptableObject asset fetched lazily from Resources. Each
 * named loader goes through LoadScene. LoadScene raises the flag, starts the load, and clears the
 * flag when the operation completes or cannot be started.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Scenes
{
    [CreateAssetMenu(fileName  = "Scene Load Manager", menuName = "Scene/Scene Load Manager", order = 0)]
    public class SceneLoadManager : ScriptableObject
    {
        #region Fields & Properties
        /// <summary>
        /// Resources path of the asset; if no asset sits in a Resources folder under this name,
        /// Instance returns null.
        /// </summary>
        private const string PATH = "Scene Load Manager";

        private static SceneLoadManager ms_Instance = null;

        [SerializeField] private BoolVar m_IsLoadingScene = null;

        public static SceneLoadManager Instance
        {
            get
            {
                // A null result is not cached, so each access retries the load until the asset is
                // found.
                if (ms_Instance == null)
                    ms_Instance = Resources.Load<SceneLoadManager>(PATH);
                return ms_Instance;
            }
        }
        #endregion // Fields

        #region Methods
        public void ShowLoadingScreen()
        {
            if (m_IsLoadingScene != null)
                m_IsLoadingScene.value = true;
        }

        public void HideLoadingScreen()
        {
            if (m_IsLoadingScene != null)
                m_IsLoadingScene.value = false;
        }

        public AsyncOperation LoadTitle()
        {
            // Commits pending save data before leaving for the title scene.
            Save.SaveManager.Instance.Ref()?.Commit();
            return LoadScene("title");
        }

        public AsyncOperation LoadMap()
        {
            return LoadScene("map");
        }

        public AsyncOperation LoadNewGame()
        {
            return LoadScene("warning_screen");
        }

        public AsyncOperation LoadReloadFromSnapshot()
        {
            return LoadScene("reload_fromsnapshot");
        }

        public AsyncOperation LoadReloadFromCampaign()
        {
            return LoadScene("reload_fromcampaign");
        }

        public AsyncOperation LoadReloadFromScene()
        {
            return LoadScene("reload_fromscene");
        }

        public AsyncOperation LoadDemoMontage()
        {
            return LoadScene("demo_montage");
        }

        public AsyncOperation LoadScene(string sceneID)
        {
            ShowLoadingScreen();

            var operation = SceneManager.LoadSceneAsync(sceneID);
            // A null operation never completes, so the flag is cleared right away rather than left
            // set.
            if (operation != null)
                operation.completed += Operation_Completed;
            else
                HideLoadingScreen();

            return operation;
        }

        private void Operation_Completed(AsyncOperation operation)
        {
            // Unsubscribes so the handler runs once per operation.
            operation.completed -= Operation_Completed;

            if (m_IsLoadingScene != null)
                m_IsLoadingScene.value = false;
        }
        #endregion // Methods
    }
}
