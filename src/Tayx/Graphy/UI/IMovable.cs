/*
 * Lets a Graphy UI element be moved to a new module position.
 */
using Tayx.Graphy;

namespace Tayx.Graphy.UI
{
    public interface IMovable
    {
        void SetPosition(GraphyManager.ModulePosition newModulePosition);
    }
}
