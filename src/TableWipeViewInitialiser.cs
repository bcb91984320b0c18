/*
 * When enabled, poses three Spine skeletons on the first frame of their enter animations from
 * m_settings and hides the listed objects. Each skeleton gets its animation on track 0 without
 * looping, is frozen with a time scale of zero and is updated once with no elapsed time, so the
 * pose shows at once.
 */
using UnityEngine;
using Spine.Unity;

public class TableWipeViewInitialiser : MonoBehaviour
{
    [SerializeField]
    TableWipeSettings m_settings;

    [Space]
    [SerializeField]
    private SkeletonAnimation handSkeleton;
    
    [SerializeField]
    private SkeletonAnimation bodySkeleton;
    
    [SerializeField]
    private SkeletonAnimation frontHandSkeleton;

    [Space]
    [SerializeField]
    GameObject[] toDeactivate;

    private void OnEnable()
    {
        handSkeleton.Initialize(false);
        bodySkeleton.Initialize(false);
        frontHandSkeleton.Initialize(false);

        handSkeleton.AnimationState.SetAnimation(0, m_settings.enterAnim, false);
        bodySkeleton.AnimationState.SetAnimation(0, m_settings.bodyEnterAnim, false);
        frontHandSkeleton.AnimationState.SetAnimation(0, m_settings.frontHandEnterAnim, false);
        handSkeleton.timeScale = 0.0f;
        bodySkeleton.timeScale = 0.0f;
        frontHandSkeleton.timeScale = 0.0f;
        handSkeleton.Update(0);
        bodySkeleton.Update(0);
        frontHandSkeleton.Update(0);

        foreach(GameObject gO in toDeactivate)
        {
            gO.SetActive(false);
        }
    }
}
