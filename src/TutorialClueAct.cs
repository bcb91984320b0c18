/*
 * Points a tutorial clue at a zone: a null target hides it, a target with a Spine SkeletonRenderer
 * makes the bone follower track its root bone, and any other target gets the clue parented to it
 * with local X set to 0.
 */
using Spine.Unity;
using UnityEngine;

public class TutorialClueAct : MonoBehaviour
{
    [SerializeField] private BoneFollower boneFollower;
    [SerializeField] private Transform clueUI;

    public void SetTarget(Zone target)
    {
        gameObject.SetActive(target != null);

        if (target != null)
        {
            var renderer = target.GetComponent<SkeletonRenderer>();

            if (renderer != null)
            {
                boneFollower.enabled = true;
                boneFollower.skeletonRenderer = renderer;
                boneFollower.SetBone("root");

                boneFollower.Initialize();

                return;
            }
            else
            {
                boneFollower.enabled = false;
                transform.SetParent(target.transform);
                transform.localPosition = transform.localPosition.NewX(0f);
            }
        }
    }
}
