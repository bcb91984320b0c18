/*
 * Shows a tutorial prompt whose Spine animation matches the active input scheme each time the
 * object is enabled. A gamepad gets controllerAnim, a mobile scheme gets touchAnim only when
 * touchHasOwnAnim is set, and everything else gets mouseTouchAnim. If the chosen name is blank,
 * the renderer is hidden instead.
 */
using UnityEngine;
using Spine.Unity;

[RequireComponent(typeof(SkeletonAnimation))]
public class TutorialUI : MonoBehaviour 
{
	SkeletonAnimation m_skeletonAnimation;
	
	[SerializeField] [SpineAnimation] string mouseTouchAnim;
	[SerializeField] [SpineAnimation] string controllerAnim;

	[SerializeField] bool touchHasOwnAnim;
	[SerializeField] [SpineAnimation] string touchAnim;	
	
	/// <summary>
	/// Fetches the SkeletonAnimation on first use and caches it; RequireComponent guarantees one is
	/// present.
	/// </summary>
	SkeletonAnimation skeletonAnimation => m_skeletonAnimation != null ? m_skeletonAnimation : m_skeletonAnimation = GetComponent<SkeletonAnimation>();

	void OnEnable()
	{	
		var controller = InputManager.Instance.ActiveScheme == InputManager.Scheme.Gamepad;
		var mobile = InputManager.Instance.ActiveScheme == InputManager.Scheme.Mobile;
		// Uses the same branch order as the name assignment below, so the blank check always tests
		// the animation that would be played.
		var noAnim = controller ? string.IsNullOrWhiteSpace(controllerAnim) : (mobile && touchHasOwnAnim) ? string.IsNullOrWhiteSpace(touchAnim) : string.IsNullOrWhiteSpace(mouseTouchAnim);
		skeletonAnimation.GetComponent<MeshRenderer>().enabled = !noAnim;
		
		if(noAnim)
			return;

		// Resetting the track to time 0 and applying an Update of 0 shows the first frame right
		// away on every enable, instead of resuming where a previous showing stopped.
		skeletonAnimation.Initialize(false);
		skeletonAnimation.AnimationName = controller ? controllerAnim : (mobile && touchHasOwnAnim) ? touchAnim : mouseTouchAnim;
		skeletonAnimation.state.GetCurrent(0).TrackTime = 0f;
		skeletonAnimation.Update(0f);
	}
}
