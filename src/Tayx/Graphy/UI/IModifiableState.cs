/*
 * Lets a Graphy UI element take a new module state, with a silentUpdate flag.
 */
using Tayx.Graphy;

namespace Tayx.Graphy.UI
{
    public interface IModifiableState
    {
        void SetState(GraphyManager.ModuleState newState, bool silentUpdate);
    }
}
