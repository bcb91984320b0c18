/*
 * Plays a frame-by-frame sprite animation on an Image by setting its overrideSprite at a fixed
 * frame rate. Play, Pause and Stop can be called from code or triggered at Start, OnEnable and
 * OnDisable. Pause keeps the current frame and clock so Play resumes from there, while Stop
 * rewinds and can clear the override.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI {

	public class UISpriteAnimation : MonoBehaviour {
		#region Properties

		private enum Actions {
			None,
			Play,
			Pause,
			Stop,
		}

		#endregion

		#region Variables

		[SerializeField] private Sprite[] m_Frames;
		[SerializeField] private Image m_Image;

		[SerializeField] private Actions m_StartAction;
		[SerializeField] private Actions m_OnEnableAction;
		[SerializeField] private Actions m_OnDisableAction;

		[SerializeField, Range (1, 60)] private int m_Fps = 10;
		[SerializeField] private bool m_Loop;
		[SerializeField] private bool m_RemoveOnStop = true;
		[SerializeField] private bool m_RealTime;

		private bool m_IsPlaying;
		private float m_Time;
		private int m_FrameID;
		/// <summary>
		/// Clock time at which the next frame is due. It advances by 1/m_Fps for each frame shown,
		/// so timing is measured from the start of playback, not from the last Update.
		/// </summary>
		private float m_NextFrameTime;

		#endregion

		#region MonoBehaviour

		protected void Awake () {
			if (m_Image == null) {
				m_Image = GetComponent<Image> ();
			}
		}

		protected void Start () {
			PerformAction (m_StartAction);
		}

		protected void OnEnable () {
			PerformAction (m_OnEnableAction);
		}

		protected void OnDisable () {
			PerformAction (m_OnDisableAction);
		}

		protected void Update () {
			if (!m_IsPlaying) {
				return;
			}
			m_Time += m_RealTime ? Time.unscaledDeltaTime : Time.deltaTime;
			// At most one frame advances per Update, however much time has passed.
			if (m_Time >= m_NextFrameTime) {
				m_FrameID += 1;
				if (m_FrameID >= m_Frames.Length) {
					if (m_Loop) {
						m_FrameID %= m_Frames.Length;
					} else {
						// Stop clears m_IsPlaying, so the check below skips showing a frame past
						// the last one.
						Stop ();
					}
				}
				if (m_IsPlaying) {
					Sprite sprite = m_Frames[m_FrameID];
					m_NextFrameTime += 1f / m_Fps;
					if (m_Image.overrideSprite != sprite) {
						m_Image.overrideSprite = sprite;
					}
				}
			}
		}
		#endregion

		#region Methods

		public bool IsPlaying {
			get => m_IsPlaying;
		}

		public void Play () {
			if (m_IsPlaying) {
				return;
			}
			m_IsPlaying = true;
			// This is 0 after Stop or on the first play, so the first frame is held for 1/m_Fps:
			// 0.1 s at 10 fps.
			if (m_NextFrameTime <= 0f) {
				m_NextFrameTime = 1f / m_Fps;
			}
			m_Image.overrideSprite = m_Frames.ElementAtOrDefault (m_FrameID);
		}

		public void Pause () {
			m_IsPlaying = false;
		}

		public void Stop () {
			m_IsPlaying = false;
			m_Time = 0f;
			m_FrameID = 0;
			m_NextFrameTime = 0f;
			if (m_RemoveOnStop) {
				m_Image.overrideSprite = null;
			}
		}

		private void PerformAction (Actions action) {
			switch (action) {
				case Actions.Play:
					Play ();
					break;
				case Actions.Pause:
					Pause ();
					break;
				case Actions.Stop:
					Stop ();
					break;
			}
		}

		#endregion
	}
}
