/*
 * A UIComponent whose RequireComponent attribute adds a UIToggleable beside it.
 */
using UnityEngine;

namespace UI
{
    [RequireComponent(typeof(UIToggleable))]
    public class UIToggle : UIComponent
    {
    }
}
