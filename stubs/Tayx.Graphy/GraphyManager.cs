// Stand-in for the Graphy stats monitor: only the manager's nested types that src/Tayx/Graphy/UI names.
using UnityEngine;

namespace Tayx.Graphy
{
    public class GraphyManager : MonoBehaviour
    {
        public enum ModuleState { }
        public enum ModulePosition { }
    }
}
