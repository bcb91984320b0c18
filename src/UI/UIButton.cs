/*
 * A UIComponent whose RequireComponent attribute adds a UIClickable beside it.
 */
using UnityEngine;

namespace UI
{
    [RequireComponent(typeof(UIClickable))]
    public class UIButton : UIComponent
    {
    }
}
