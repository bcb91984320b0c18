/*
 * Each frame, drives RectTransform properties from the clock. For each entry it scales game or
 * unscaled time, shapes it with a linear, sine or cosine function, and writes the result to the
 * flagged axes of position, rotation, scale or size. Entries with no target or with type None are
 * skipped. With m_RestoreOnDisable set, disabling the component evaluates every entry once more at
 * time 0.
 */
using System;
using UnityEngine;

namespace UI {

	public class UILoopedAnimations : MonoBehaviour {
		#region Properties

		/// <summary>
		/// Flags let one field select several axes; XY and All are combinations, so HasFlag(X) is
		/// also true for them.
		/// </summary>
		[FlagsAttribute]
		private enum Axes {

			None = 0,

			X = 1 << 0,
			Y = 1 << 1,
			XY = X | Y,

			Z = 1 << 2,

			All = X | Y | Z,
		}

		private enum Types {

			None,
			Move,
			Rotate,
			Scale,
			Size,
		}

		private enum Functions {

			Linear,
			Sin,
			Cos,
		}

		#endregion

		#region Variables

		[SerializeField] private bool m_RestoreOnDisable;
		[SerializeField] private AnimData[] m_Animations;

		#endregion

		#region MonoBehaviour

		protected void OnDisable () {
			if (m_RestoreOnDisable) {
				// At time 0, linear gives 0, sine gives the midpoint of m_Min and m_Max, and
				// cosine gives m_Max.
				Sync (0f, 0f);
			}
		}

		protected void Update () {
			Sync (Time.time, Time.unscaledTime);
		}

		#endregion

		#region Methods

		private void Sync (float time, float realTime) {
			if (m_Animations != null) {
				foreach (AnimData anim in m_Animations) {
					if (anim.m_Target == null) {
						continue;
					}
					float t = anim.m_RealTime ? realTime : time;
					t *= anim.m_TimeFactor;
					switch (anim.m_Function) {
						case Functions.Sin:
							// Maps the wave from -1..1 into 0..1 so the Lerp below spans m_Min to
							// m_Max: with m_Min 0, m_Max 10 and a scaled time of π/2, sin gives 1
							// and the value is 10.
							t = Mathf.InverseLerp (-1f, 1f, Mathf.Sin (t));
							break;
						case Functions.Cos:
							t = Mathf.InverseLerp (-1f, 1f, Mathf.Cos (t));
							break;
					}
					float value = t;
					switch (anim.m_Function) {
						case Functions.Linear:
							// Linear wraps the scaled time into a sawtooth below m_Max: at 7 s
							// with factor 1 and m_Max 5, the value is 2.
							value = t % anim.m_Max;
							break;
						case Functions.Sin:
						case Functions.Cos:
							value = Mathf.Lerp (anim.m_Min, anim.m_Max, t);
							break;
					}
					switch (anim.m_Type) {
						case Types.Move:
							MoveTarget (anim.m_Target, value, anim.m_Axes);
							break;
						case Types.Rotate:
							RotateTarget (anim.m_Target, value, anim.m_Axes);
							break;
						case Types.Scale:
							ScaleTarget (anim.m_Target, value, anim.m_Axes);
							break;
						case Types.Size:
							SizeTarget (anim.m_Target, value, anim.m_Axes);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Move and Size use only the X and Y flags; Z is ignored.
		/// </summary>
		private static void MoveTarget (RectTransform target, float value, Axes axes) {
			var pos = target.anchoredPosition;
			if (axes.HasFlag (Axes.X)) {
				pos.x = value;
			}
			if (axes.HasFlag (Axes.Y)) {
				pos.y = value;
			}
			target.anchoredPosition = pos;
		}

		private static void RotateTarget (RectTransform target, float value, Axes axes) {
			// Unflagged axes keep the angles read back from the current rotation.
			var rot = target.localRotation.eulerAngles;
			if (axes.HasFlag (Axes.X)) {
				rot.x = value;
			}
			if (axes.HasFlag (Axes.Y)) {
				rot.y = value;
			}
			if (axes.HasFlag (Axes.Z)) {
				rot.z = value;
			}
			target.localRotation = Quaternion.Euler (rot);
		}

		private static void ScaleTarget (RectTransform target, float value, Axes axes) {
			var scale = target.localScale;
			if (axes.HasFlag (Axes.X)) {
				scale.x = value;
			}
			if (axes.HasFlag (Axes.Y)) {
				scale.y = value;
			}
			if (axes.HasFlag (Axes.Z)) {
				scale.z = value;
			}
			target.localScale = scale;
		}

		private static void SizeTarget (RectTransform target, float value, Axes axes) {
			var size = target.sizeDelta;
			if (axes.HasFlag (Axes.X)) {
				size.x = value;
			}
			if (axes.HasFlag (Axes.Y)) {
				size.y = value;
			}
			target.sizeDelta = size;
		}

		#endregion

		#region Classes

		[Serializable]
		private struct AnimData {
			public RectTransform m_Target;
			public Types m_Type;
			public Functions m_Function;
			public float m_Min;
			public float m_Max;
			public float m_TimeFactor;
			public Axes m_Axes;
			public bool m_RealTime;
		}
		#endregion
	}
}
