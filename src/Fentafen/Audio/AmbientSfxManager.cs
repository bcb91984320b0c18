/*
 * Plays at most one ambient clip on an AudioSource that it adds to its own GameObject, and changes
 * clips by fading the ambient mixer rather than the source. Play and Stop only record the request
 * in the state and next-effect fields, then start a fade-out. Update polls the mixer each frame,
 * and once the fade reaches -80 dB it stops the source and either goes silent or loads the pending
 * effect and fades back in.
 */
using System.Diagnostics;

using UnityEngine;
using UnityEngine.Audio;

using SerializeField = UnityEngine.SerializeField;
using Debug = UnityEngine.Debug;


namespace Fentafen.Audio
{
	public class AmbientSfxManager : MonoBehaviour, IAmbientSfxManager
	{
		protected void Awake()
		{
			m_Source = gameObject.AddComponent<AudioSource>();
			m_Source.outputAudioMixerGroup = AudioManager.AmbientSfxMixer?.Output;
			m_Source.playOnAwake = false;
		}

		protected void OnDisable()
		{
			ObjectExtensions.Ref(m_Source)?.Stop();
		}

		protected void Update()
		{
			// While the app is unfocused and not allowed to run in the background, pending stops
			// and switches wait until focus returns.
			if (!Application.isFocused && !Application.runInBackground)
			{
				return;
			}

			// SetFade(0) passes 0 through LinearToDb, which gives -80 dB, so -80 marks a finished
			// fade-out.
			bool isFaded = AudioManager.AmbientSfxMixer.FadeDb <= -80;

			void HandleStopping()
			{	// Wait until fully faded out before stopping source.
				if (isFaded)
				{
					m_Source.Stop();
					m_CurrentEffect = null;
					m_NextEffect = null;
					m_State = States.Stopped;
				}
			}

			void HandleSwitching()
			{
				if (isFaded)
				{
					m_Source.Stop();
					m_CurrentEffect = m_NextEffect;
					m_NextEffect = null;
					m_State = States.Stopped;

					if (m_CurrentEffect != null)
					{
						m_Source.clip = m_CurrentEffect.Clip;
						m_Source.volume = m_CurrentEffect.Volume;
						m_Source.loop = m_CurrentEffect.Loop;
						m_Source.panStereo = m_DebugPan ?? 0.0f;
						m_Source.Play();

						m_State = States.Playing;
						// Fades back in to linear 1, which LinearToDb turns into 0 dB.
						AudioManager.AmbientSfxMixer.SetFade(1.0f, m_FadeDuration);
					}
				}
			}

			if (m_State == States.Stopping)
			{
				HandleStopping();
			}
			else if (m_State == States.Switching)
			{
				HandleSwitching();
			}
		}

		public float? DebugPan
		{
			get { return m_DebugPan; }
			set
			{
				m_DebugPan = value;
				// The new pan reaches the live source at once, and HandleSwitching applies it
				// again to each newly loaded clip; null means centre.
				m_Source.panStereo = m_DebugPan ?? 0.0f;
			}
		}

		public int NumVoices
		{
			// Reports whether the source is actually sounding, as 0 or 1, whereas IsPlaying is
			// also true in the Stopping and Switching states.
			get { return m_Source.isPlaying ? 1 : 0; }
		}

		public bool IsPlaying
		{
			get { return m_State != States.Stopped; }
		}

		public AmbientEffect Current
		{
			get { return m_CurrentEffect; }
		}

		/// <summary>
		/// Re-requesting the current effect does nothing unless a different switch is pending or
		/// playback is stopping. A null effect stops playback.
		/// </summary>
		public void Play(AmbientEffect effect)
		{
			if (effect != null)
			{
				// Play if switching from a different current effect, if there is a next effect, or if stopping.
				if (m_NextEffect != null || m_CurrentEffect != effect || m_State == States.Stopping)
				{
					// Example: with A playing and nothing pending, Play(A) does nothing and
					// Play(B) fades out and then switches to B. Calling Play(A) during a Stop
					// cancels the stop and restarts A from the start once the fade ends.
					m_NextEffect = effect;
					m_State = States.Switching;
					AudioManager.AmbientSfxMixer.SetFade(0.0f, m_FadeDuration);
				}
			}
			else
			{
				Stop();
			}
		}

		public void Stop(float fadeOutDuration = 1.0f)
		{
			m_NextEffect = null;
			m_State = States.Stopping;
			AudioManager.AmbientSfxMixer.SetFade(0.0f, fadeOutDuration);
		}

		public bool TryGetVoiceDetails(int voiceID, out AmbientEffect effect, out AudioSource source, out AudioClip clip)
		{
			// Supports maximum of 1 voice.
			if (voiceID == 0)
			{
				effect = m_CurrentEffect;
				source = m_Source;
				clip = m_Source.clip;
				return true;
			}
			else
			{
				// Didn't find the voice.
				effect = null;
				source = null;
				clip = null;
				return false;
			}
		}

		/// <summary>
		/// Calls to this method are compiled out unless the LOGGING symbol is defined.
		/// </summary>
		[Conditional("LOGGING")]
		private static void Log(string text)
		{
			Debug.Log("<color=magenta>[AmbientSfxManager] " + text + "</color>");
		}

		[Conditional("VERBOSE")]
		private static void LogVerbose(string text)
		{
		}

		[SerializeField, Min(0.1f)]
		private float m_FadeDuration = 1.0f;

		private States m_State;
		private AmbientEffect m_CurrentEffect;
		private AmbientEffect m_NextEffect;
		private AudioSource m_Source;
		private float? m_DebugPan;

		private enum States
		{
			Stopped,
			Playing,
			Stopping,
			Switching
		}
	}
}
