/*
 * Declares an empty MonoBehaviour with no fields or behaviour.
 */
using UnityEngine;

using UnityEngine.InputSystem;

public class SwitchControllerApplet : MonoBehaviour
{
}
