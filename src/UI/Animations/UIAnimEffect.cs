/*
 * Describes one serializable UI animation step: a kind of change, a target, timing and parameters.
 * Play either inserts a tween or delayed callback into a DOTween Sequence at m_Delay, or, when the
 * sequence is null, applies the end state at once. Each Play method first passes m_Target through
 * a matching Get*Target helper, which turns a GameObject into the component that kind acts on; the
 * Play method then type-checks the result and does nothing if no case matches. HasDelay,
 * HasDuration and Duration report timing so a caller can place the step in a longer sequence, and
 * ToString builds a one-line summary.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Coffee.UISoftMask;

namespace UI.Animations
{
	[Serializable]
	public class UIAnimEffect
	{
		/// <summary>
		/// HasDelay tests this enum by numeric range from Activate to AnchorRect, so reordering
		/// entries or adding one after AnchorRect changes which kinds count as delayed.
		/// </summary>
		public enum AnimTypes
		{
			None,
			Activate,
			Move,
			Rotate,
			Scale,
			Size,
			Fade,
			Colour,
			Interactable,
			BlocksRaycasts,
			Showable,
			Animation,
			Select,
			AnchorRect
		}
			
		[SerializeField] private AnimTypes m_Type;
		/// <summary>
		/// May be a GameObject or a component; the Get*Target helpers resolve a GameObject to the
		/// component each kind needs.
		/// </summary>
		[SerializeField] private UnityEngine.Object m_Target;

		[SerializeField] private float m_Delay;
		[SerializeField] private float m_Duration;
		[SerializeField] private Ease m_Ease;

		/// <summary>
		/// Read by Activate, Interactable, BlocksRaycasts and Showable as the value to set, and by
		/// AnchorRect as whether to keep the rect's on-screen size and position.
		/// </summary>
		[SerializeField] private bool		m_BoolParameter;
		/// <summary>
		/// Target alpha for Fade.
		/// </summary>
		[SerializeField] private float 		m_FloatParameter;
		[SerializeField] private Color 		m_ColourParameter;
		/// <summary>
		/// End value for Move, Rotate (Euler degrees), Scale and Size; Move on a RectTransform and
		/// Size use only x and y.
		/// </summary>
		[SerializeField] private Vector3 	m_Vector3Parameter;
		[SerializeField] private string 	m_StringParameter;

		/// <summary>
		/// For AnchorRect, min is the new anchorMin and max the new anchorMax.
		/// </summary>
		[SerializeField, MinMaxRect]
		private Rect m_RectParameter;

		/// <summary>
		/// A null sequence means apply the final state immediately with no delay or easing; an enum
		/// value outside the listed cases throws.
		/// </summary>
		public void Play(Sequence sequence, UnityEngine.Object context)
		{
			switch (m_Type)
			{
				case AnimTypes.None:
					break;
				case AnimTypes.Activate:
					PlayActivate(sequence, context);
					break;
				case AnimTypes.Move:
					PlayMove(sequence, context);
					break;
				case AnimTypes.Rotate:
					PlayRotate(sequence, context);
					break;
				case AnimTypes.Scale:
					PlayScale(sequence, context);
					break;
				case AnimTypes.Size:
					PlaySize(sequence, context);
					break;
				case AnimTypes.Fade:
					PlayFade(sequence, context);
					break;
				case AnimTypes.Colour:
					PlayColour(sequence, context);
					break;
				case AnimTypes.Interactable:
					PlayInteractable(sequence, context);
					break;
				case AnimTypes.BlocksRaycasts:
					PlayBlocksRaycasts(sequence, context);
					break;
				case AnimTypes.Showable:
					PlayShowable(sequence, context);
					break;
				case AnimTypes.Animation:
					PlayAnimation(sequence, context);
					break;
				case AnimTypes.Select:
					PlaySelect(sequence, context);
					break;
				case AnimTypes.AnchorRect:
					PlayAnchorRect(sequence, context);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Only these kinds build tweens; the other kinds are callbacks that fire at an instant, so
		/// m_Duration does not apply to them.
		/// </summary>
		public bool HasDuration => 
			m_Type == AnimTypes.Move || 
			m_Type == AnimTypes.Rotate || 
			m_Type == AnimTypes.Scale || 
			m_Type == AnimTypes.Size ||
			m_Type == AnimTypes.Fade || 
			m_Type == AnimTypes.Colour ||
			m_Type == AnimTypes.AnchorRect;

		/// <summary>
		/// True for every kind except None.
		/// </summary>
		public bool HasDelay => 
			m_Type >= AnimTypes.Activate && 
			m_Type <= AnimTypes.AnchorRect;

		/// <summary>
		/// Example: a Fade with delay 0.5 and duration 1 gives 1.5; an Activate with delay 0.5 and
		/// duration 2 gives 0.5, since its duration is ignored.
		/// </summary>
		public float Duration => !HasDuration ? m_Delay : (m_Delay + m_Duration);

		private void PlayActivate(Sequence sequence, UnityEngine.Object context)
		{
			UnityEngine.Object target = GetActivateTarget(m_Target);
			// A GameObject is switched with SetActive, a Behaviour through enabled; any other
			// target type is ignored.
			if (target != null)
			{
				if (target is GameObject gObj)
				{
					if (sequence != null)
						sequence.InsertCallback(m_Delay, () => gObj.Ref()
							?.SetActive(m_BoolParameter));
					else
						gObj.SetActive(m_BoolParameter);
				}
				else if (target is Behaviour behaviour)
				{
					if (sequence != null)
						sequence.InsertCallback(m_Delay, () =>
						{
							// Re-checked inside the callback because Unity's overloaded == treats
							// an object destroyed before the callback runs as null.
							if (behaviour != null)
								behaviour.enabled = m_BoolParameter;
						});
					else
						behaviour.enabled = m_BoolParameter;
				}
			}
		}

		private void PlayMove(Sequence sequence, UnityEngine.Object context)
		{
			UnityEngine.Object target = GetMoveTarget(m_Target);
			if (target != null)
			{
				// RectTransform must be tested before Transform because it derives from it; it
				// moves anchoredPosition rather than localPosition.
				if (target is RectTransform rectTransform)
				{
					if (sequence != null)
						sequence.Insert(m_Delay,
							rectTransform.DOAnchorPos(
									m_Vector3Parameter, m_Duration)
								.SetEase(m_Ease));
					else
						rectTransform.anchoredPosition = m_Vector3Parameter;
				}
				else if (target is Transform transform)
				{
					if (sequence != null)
						sequence.Insert(m_Delay,
							transform.DOLocalMove(
									m_Vector3Parameter, m_Duration)
								.SetEase(m_Ease));
					else
						transform.localPosition = m_Vector3Parameter;
				}
			}
		}

		private void PlayRotate(Sequence sequence, UnityEngine.Object context)
		{
			UnityEngine.Object target = GetRotateTarget(m_Target);
			if (target != null)
			{
				if (target is Transform transform)
				{
					// Tweens Euler angles; the immediate path converts the same angles with
					// Quaternion.Euler.
					if (sequence != null)
						sequence.Insert(m_Delay,
							transform.DOLocalRotate(
									m_Vector3Parameter, m_Duration)
								.SetEase(m_Ease));
					else
						transform.localRotation = Quaternion.Euler(m_Vector3Parameter);
				}
			}
		}

		private void PlayScale(Sequence sequence, UnityEngine.Object context)
		{
			UnityEngine.Object target = GetScaleTarget(m_Target);
			if (target != null)
			{
				if (target is Transform transform)
				{
					// DOScale drives localScale, matching the immediate assignment.
					if (sequence != null)
						sequence.Insert(m_Delay, 
							transform.DOScale(
									m_Vector3Parameter, m_Duration)
								.SetEase(m_Ease));
					else
						transform.localScale = m_Vector3Parameter;
				}
			}
		}

		private void PlaySize(Sequence sequence, UnityEngine.Object context)
		{
			UnityEngine.Object target = GetSizeTarget(m_Target);
			if (target != null)
			{
				if (target is RectTransform rectTransform)
				{
					// Drives sizeDelta; the Vector3's z is dropped when converted to Vector2.
					if (sequence != null)
						sequence.Insert(m_Delay,
							rectTransform.DOSizeDelta(
									m_Vector3Parameter, m_Duration)
								.SetEase(m_Ease));
					else
						rectTransform.sizeDelta = m_Vector3Parameter;
				}
			}
		}

		private void PlayFade(Sequence sequence, UnityEngine.Object context)
		{
			UnityEngine.Object target = GetFadeTarget(m_Target);
			if (target != null)
			{
				// Checked in the same priority order GetFadeTarget uses: CanvasGroup, then
				// SoftMask, then Graphic.
				if (target is CanvasGroup cGroup)
				{
					if (sequence != null)
						sequence.Insert(m_Delay, 
							cGroup.DOFade(m_FloatParameter, m_Duration)
								.SetEase(m_Ease));
					else
						cGroup.alpha = m_FloatParameter;
				}
				else if (target is SoftMask sMask)
				{
					// SoftMask alpha is tweened through a generic getter/setter pair with
					// DOTween.To.
					if (sequence != null)
						sequence.Insert(m_Delay,
							DOTween.To(() => sMask.alpha, value => sMask.alpha = value,
									m_FloatParameter, m_Duration)
								.SetEase(m_Ease));
					else
						sMask.alpha = m_FloatParameter;
				}
				else if (target is Graphic graphic)
				{
					if (sequence != null)
						sequence.Insert(m_Delay,
							graphic.DOFade(m_FloatParameter, m_Duration)
								.SetEase(m_Ease));
					else
						graphic.color = graphic.color.NewAlpha(m_FloatParameter);
				}
			}
		}

		private void PlayColour(Sequence sequence, UnityEngine.Object context)
		{
			UnityEngine.Object target = GetColourTarget(m_Target);
			if (target != null)
			{
				if (target is Graphic graphic)
				{
					// DOColor tweens all four channels, so the colour's alpha also replaces the
					// graphic's alpha.
					if (sequence != null)
						sequence.Insert(m_Delay,
							graphic.DOColor(m_ColourParameter, m_Duration)
								.SetEase(m_Ease));
					else
						graphic.color = m_ColourParameter;
				}
			}
		}

		private void PlayInteractable(Sequence sequence, UnityEngine.Object context)
		{
			UnityEngine.Object target = GetInteractableTarget(m_Target);
			if (target != null)
			{
				// A CanvasGroup found on the GameObject takes priority over a Selectable.
				if (target is CanvasGroup cGroup)
				{
					if (sequence != null)
						sequence.InsertCallback(m_Delay, () =>
						{
							if (cGroup != null)
								cGroup.interactable = m_BoolParameter;
						});
					else
					{
						if (cGroup != null)
							cGroup.interactable = m_BoolParameter;
					}
				}
				else if (target is Selectable selectable)
				{
					if (sequence != null)
						sequence.InsertCallback(m_Delay, () =>
						{
							if (selectable != null)
								selectable.interactable = m_BoolParameter;
						});
					else
					{
						if (selectable != null)
							selectable.interactable = m_BoolParameter;
					}
				}
			}
		}

		private void PlayBlocksRaycasts(Sequence sequence, UnityEngine.Object context)
		{
			UnityEngine.Object target = GetBlocksRaycastsTarget(m_Target);
			if (target != null)
			{
				if (target is CanvasGroup cGroup)
				{
					if (sequence != null)
						sequence.InsertCallback(m_Delay, () =>
						{
							if (cGroup != null)
								cGroup.blocksRaycasts = m_BoolParameter;
						});
					else
					{
						if (cGroup != null)
							cGroup.blocksRaycasts = m_BoolParameter;
					}
				}
			}
		}

		private void PlayShowable(Sequence sequence, UnityEngine.Object context)
		{
			UnityEngine.Object target = GetShowableTarget(m_Target);
			if (target != null)
			{
				if (target is UIShowable showable)
				{
					if (sequence != null)
						sequence.InsertCallback(m_Delay, () =>
						{
							if (showable != null)
								showable.IsShown = m_BoolParameter;
						});
					else
					{
						if (showable != null)
							showable.IsShown = m_BoolParameter;
					}
				}
			}
		}

		private void PlayAnimation(Sequence sequence, UnityEngine.Object context)
		{
			UnityEngine.Object target = GetAnimationTarget(m_Target);
			if (target != null)
			{
				// PlayAction receives m_StringParameter as the action name.
				if (target is UIAnimations animations)
				{
					if (sequence != null)
						sequence.InsertCallback(m_Delay, () =>
						{
							if (animations != null)
								animations.PlayAction(m_StringParameter);
						});
					else
					{
						if (animations != null)
							animations.PlayAction(m_StringParameter);
					}
				}
			}
		}

		private void PlaySelect(Sequence sequence, UnityEngine.Object context)
		{
			// Uses the Activate resolver, which returns the target unchanged; a Behaviour target
			// selects its own GameObject.
			UnityEngine.Object target = GetActivateTarget(m_Target);
			if (target != null)
			{
				if (target is GameObject gObj)
				{
					if (sequence != null)
						sequence.InsertCallback(m_Delay, () =>
							SelectionHelper.SetSelected(gObj));
					else
						SelectionHelper.SetSelected(gObj);
				}
				else if (target is Behaviour behaviour)
				{
					if (sequence != null)
						sequence.InsertCallback(m_Delay, () =>
						{
							if (behaviour != null)
								SelectionHelper.SetSelected(behaviour.gameObject);
						});
					else
					{
                                        if (behaviour != null)
                                            SelectionHelper.SetSelected(behaviour.gameObject);
					}
				}
			}
		}

		private void PlayAnchorRect(Sequence sequence, UnityEngine.Object context)
		{
			bool movePosition = m_BoolParameter;
			UnityEngine.Object target = GetAnchorRectTarget(m_Target);
			if (target != null)
			{
				if (target is RectTransform rectTransform)
				{
					if (sequence != null)
					{
						// With movePosition, sizeDelta and anchoredPosition are compensated so the
						// rect keeps its on-screen size and place while its anchors change.
						if (movePosition)
						{
							// Requires the parent to be a RectTransform. Example: parent 1000x500,
							// anchors going from (0,0)-(1,1) to (0.5,0.5)-(0.5,0.5), pivot 0.5:
							// startMin=(-0.5,-0.5), startMax=(0.5,0.5), so
							// newSize=sizeDelta+(1000,500) and newPosition=anchoredPosition+(0,0);
							// width stays 1000*1+0 = 1000*0+1000.
							Vector2 size = ((RectTransform)rectTransform.parent).rect.size;
							// These targets are computed when Play runs, from the current anchors,
							// not when the tween starts; earlier steps that change this rect
							// before m_Delay are not taken into account.
							Vector2 startMin = rectTransform.anchorMin - m_RectParameter.min;
							Vector2 startMax = rectTransform.anchorMax - m_RectParameter.max;
							Vector2 newSize = rectTransform.sizeDelta + size * (startMax - startMin);
							Vector2 newPosition = rectTransform.anchoredPosition + size * (startMin + rectTransform.pivot * (startMax - startMin));
							sequence.Insert(m_Delay, 
								rectTransform.DOAnchorMin(m_RectParameter.min, m_Duration)
								.SetEase(m_Ease));
							// Join places each tween at the same start time as the one inserted at
							// m_Delay, so all four run together.
							sequence.Join(rectTransform.DOAnchorMax(m_RectParameter.max, m_Duration)
								.SetEase(m_Ease));
							sequence.Join(rectTransform.DOSizeDelta(newSize, m_Duration)
								.SetEase(m_Ease));
							sequence.Join(rectTransform.DOAnchorPos(newPosition, m_Duration)
								.SetEase(m_Ease));
						}
						else
						{
							sequence.Insert(m_Delay,
								rectTransform.DOAnchorMin(m_RectParameter.min, m_Duration)
									.SetEase(m_Ease));
							sequence.Join(rectTransform.DOAnchorMax(m_RectParameter.max, m_Duration)
								.SetEase(m_Ease));
						}
					}
					else
					{
						if (movePosition)
						{
							// Same compensation as the sequence path, applied before the anchors
							// change because the deltas are measured from the old anchorMin and
							// anchorMax.
							Vector2 size = ((RectTransform)rectTransform.parent).rect.size;
							Vector2 startMin = rectTransform.anchorMin - m_RectParameter.min;
							Vector2 startMax = rectTransform.anchorMax - m_RectParameter.max;
							rectTransform.sizeDelta += size * (startMax - startMin);
							rectTransform.anchoredPosition += size * (startMin + rectTransform.pivot * (startMax - startMin));
						}
						rectTransform.anchorMin = m_RectParameter.min;
						rectTransform.anchorMax = m_RectParameter.max;
					}
				}
			}
		}

		/// <summary>
		/// Returns the target unchanged in both branches.
		/// </summary>
		private UnityEngine.Object GetActivateTarget(UnityEngine.Object target)
		{
			if (target is GameObject gameObject)
				return gameObject;
			return target;
		}

		private UnityEngine.Object GetMoveTarget(UnityEngine.Object target)
		{
			if (target is GameObject gameObject)
				return gameObject.transform;
			return target;
		}

		private UnityEngine.Object GetRotateTarget(UnityEngine.Object target)
		{
			if (target is GameObject gameObject)
				return gameObject.transform;

			return target;
		}

		private UnityEngine.Object GetScaleTarget(UnityEngine.Object target)
		{
			if (target is GameObject gameObject)
				return gameObject.transform;
			return target;
		}

		private UnityEngine.Object GetSizeTarget(UnityEngine.Object target)
		{
			// Yields null for a GameObject with a plain Transform, which makes PlaySize do
			// nothing.
			if (target is GameObject gameObject)
				return gameObject.transform as RectTransform;
			return target;
		}
		
		private UnityEngine.Object GetFadeTarget(UnityEngine.Object target)
		{
			if (target is GameObject gameObject)
			{
				// Priority is CanvasGroup, then SoftMask, then Graphic; if none is present the
				// GameObject itself is returned, and PlayFade matches no case.
				CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
				if (canvasGroup != null)
					return canvasGroup;
				SoftMask softMask = gameObject.GetComponent<SoftMask>();
				if (softMask != null)
					return softMask;
				Graphic graphic = gameObject.GetComponent<Graphic>();
				if (graphic != null)
					return graphic;
			}

			return target;
		}

		private UnityEngine.Object GetColourTarget(UnityEngine.Object target)
		{
			// GetComponent returns null when no Graphic exists, so PlayColour does nothing.
			if (target is GameObject gameObject)
				return gameObject.GetComponent<Graphic>();
			return target;
		}

		private UnityEngine.Object GetInteractableTarget(UnityEngine.Object target)
		{
			if (target is GameObject gameObject)
			{
				// CanvasGroup wins over Selectable when both are present.
				CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
				if (canvasGroup != null)
					return canvasGroup;
				Selectable selectable = gameObject.GetComponent<Selectable>();
				if (selectable != null)
					return selectable;
			}

			return target;
		}

		private UnityEngine.Object GetBlocksRaycastsTarget(UnityEngine.Object target)
		{
			if (target is GameObject gameObject)
			{
				CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
				if (canvasGroup != null)
					return canvasGroup;
			}

			return target;
		}

		private UnityEngine.Object GetShowableTarget(UnityEngine.Object target)
		{
			if (target is GameObject gameObject)
			{
				UIShowable showable = gameObject.GetComponent<UIShowable>();
				if (showable != null)
					return showable;
			}

			return target;
		}

		private UnityEngine.Object GetAnimationTarget(UnityEngine.Object target)
		{
			if (target is GameObject gameObject)
			{
				UIAnimations animations = gameObject.GetComponent<UIAnimations>();
				if (animations != null)
					return animations;
			}

			return target;
		}

		private UnityEngine.Object GetAnchorRectTarget(UnityEngine.Object target)
		{
			// Same as GetSizeTarget: null for a GameObject without a RectTransform.
			return target is GameObject gameObject 
				? gameObject.transform as RectTransform
				: target;
		}

		public override string ToString()
		{
			// A missing target is shown as [None].
			string targetName = $"[{m_Target.Ref()?.name ?? "None"}]";
			// Times are formatted with one significant digit. Example: a Fade with delay 0.5 and
			// duration 1 reads " at 0.5s over 1s", and with both at 0 reads " immediately".
			string delayText = HasDelay && m_Delay > 0f ? $" at {m_Delay:g1}s" : null;
			string durateText = HasDuration && m_Duration > 0f ? $" over {m_Duration:g1}s" : null;
			// A kind without delay or duration settings, such as None, reads " immediately".
			string timingText = (delayText == null && durateText == null) ? " immediately" : delayText + durateText;

			switch (m_Type)
			{
				case AnimTypes.None:
					return "None";
				case AnimTypes.Activate:
					return $"{targetName}: " +
						   (m_BoolParameter ? "Activate" : "Deactivate") +
						   $"{timingText}";
				case AnimTypes.Move:
					return $"{targetName}: Move to {m_Vector3Parameter}{timingText}";
				case AnimTypes.Rotate:
					return $"{targetName}: Rotate to {m_Vector3Parameter}{timingText}";
				case AnimTypes.Scale:
					return $"{targetName}: Scale to {m_Vector3Parameter}{timingText}";
				case AnimTypes.Size:
					return $"{targetName}: Size to {m_Vector3Parameter}{timingText}";
				case AnimTypes.Fade:
					return $"{targetName}: Fade to {m_FloatParameter}{timingText}";
				case AnimTypes.Colour:
					return $"{targetName}: Colour to {m_ColourParameter}{timingText}";
				case AnimTypes.Interactable:
					return $"{targetName}: Interactable to {m_BoolParameter}{timingText}";
				case AnimTypes.BlocksRaycasts:
					return $"{targetName}: Blocks raycasts to {m_BoolParameter}{timingText}";
				case AnimTypes.Showable:
					return $"{targetName}: " +
						   (m_BoolParameter ? "Show" : "Hide") +
						   $"{timingText}";
				case AnimTypes.Animation:
					return targetName + ": Play anim '" + m_StringParameter + "'" + timingText;
				case AnimTypes.Select:
					return targetName + ": Select " + timingText;
				case AnimTypes.AnchorRect:
					return $"{targetName}: Set minAnchor to {m_RectParameter.min} and maxAnchor to {m_RectParameter.max}{timingText}";
				default:
					return "None";
			}
		}

		/// <summary>
		/// Conditional on LOGGING: calls to this method are removed at compile time unless that
		/// symbol is defined.
		/// </summary>
		[System.Diagnostics.Conditional("LOGGING")]
		private static void Log(string text, UnityEngine.Object context)
		{
			Debug.Log("[UIAnimEffect] " + text, context);
		}

		/// <summary>
		/// Also conditional on LOGGING, so warnings are removed in the same builds as Log.
		/// </summary>
		[System.Diagnostics.Conditional("LOGGING")]
		private static void LogWarning(string text, UnityEngine.Object context)
		{
			Debug.LogWarning("[UIAnimEffect] " + text, context);
		}
	}
}
