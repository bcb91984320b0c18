/*
 * Lazily loads one MiniSceneManager asset from Resources and exposes the active mini scene
 * GameObject through its GameObjectVar, so static callers share the same value.
 */
using UI;
using UnityEngine;

[CreateAssetMenu(fileName = "Mini Scene Manager", menuName = "Mini Scene Manager", order = 0)]
public class MiniSceneManager : ScriptableObject
{

    private const string AssetPath = "Mini Scene Manager";
    private static MiniSceneManager instance;
    public static MiniSceneManager Instance
    {
        get
        {
            if (instance == null)
            {
                // Load returns null if no asset exists at that path, so the load is retried on the
                // next access.
                instance = Resources.Load<MiniSceneManager>(AssetPath);
            }
            return instance;
        }
    }

    public GameObjectVar m_activeMiniScene;

    public static GameObject ActiveMiniScene
    {
        get => Instance.m_activeMiniScene.value;
        set => Instance.m_activeMiniScene.value = value;
    }
}
