using UnityEngine;

// this is really an ID and a prefab... prefabs let us link to them
[CreateAssetMenu(
    fileName = "Technique Id",
    menuName =  "Technique Id",
    order = 0
)] // this might need to move to the prefab assets
public class TechniqueId : ScriptableObject
{
    public GameObject prefab;
    public GameObjectVar miniScene;

    /// <summary>
    /// Loaded state lives in the shared GameObjectVar, so the prefab is instantiated once per value
    /// lifetime.
    /// </summary>
    private bool IsLoaded => miniScene.value != null;

    public void Load(TechniqueSuspicionSettings suspicionSettings = null)
    {
        // instantiate the prefab and hold onto our object
        if (!IsLoaded)
        {
            miniScene.value = Instantiate(prefab);
            // Created inactive; it only turns on when shown.
            miniScene.value.SetActive(false); // it'll get turned on by the ui... not before tho
        }
        
        // A null settings asset still loads the scene, it just keeps the prefab's suspicion
        // values.
        if (suspicionSettings == null)
            return;
        
        // Apply the suspicion settings to the technique
        miniScene.value.GetComponent<Technique>().SetSuspicionSettings(suspicionSettings);
    }
}
