// Stand-in for the Unity Input System: the UI input module, which takes the action asset the UI reads.
namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour
    {
        public InputActionAsset actionsAsset { get; set; }
    }
}
