/*
 * Applies a skin to the nearest Actor on this object or its parents, chosen from a skin library by
 * the costume state value and the exterior flag.
 */
using UnityEngine;

public class DynamicActorSkin : MonoBehaviour
{
    [SerializeField]
    private bool m_exterior;

    [SerializeField]
    private CostumeTypeRef m_costumeState;

    [SerializeField]
    private ActorSkinLibrary m_skinLibrary;

    private Actor m_target;

    private Actor Target =>
        m_target != null ?
            m_target : m_target = GetComponentInParent<Actor>();

    void Start()
    {
        ObjectExtensions.Ref(Target)?.SetSkin(m_skinLibrary.GetSkin(m_costumeState.value, m_exterior));
    }
}
