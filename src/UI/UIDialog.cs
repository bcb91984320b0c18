/*
 * A panel type that adds nothing to UIBasePanel's show, hide and focus behaviour.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class UIDialog : UIBasePanel
    {
    }
}
