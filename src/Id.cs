using UnityEngine;

/// <summary>
/// Gives a GameObject a lasting ID, so saves can find the object again through IdManager.
/// </summary>
[DisallowMultipleComponent]
public class Id : MonoBehaviour
{
    [SerializeField] private string m_ID = IdManager.GetNewId();
    public string ID => m_ID;
}
