/*
 * Holds a string ID from IdManager, set on creation and replaceable through the context menu.
 */
using UnityEngine;

public class MiniScene : MonoBehaviour
{
    [SerializeField, DisallowEditing] private string m_ID = IdManager.GetNewId();
    public string ID => m_ID;

    [ContextMenu("Create New ID")]
    public void CreateNewID()
    {
        m_ID = IdManager.GetNewId();
    }
}
