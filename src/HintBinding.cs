/*
 * Exposes the hint state of the most recently enabled instance as the static Current, and raises
 * Changed on every enable and disable so listeners can read it again.
 */
using System;
using UnityEngine;

public class HintBinding : MonoBehaviour
{
    private static HintUIState ms_Current;

    public static event Action Changed = () => { };

    [SerializeField] private HintUIState m_State;

    public static HintUIState Current => ms_Current;

    protected void OnEnable()
    {
        ms_Current = m_State;
        Changed();
    }

    protected void OnDisable()
    {
        ms_Current = null;
        Changed();
    }
}
