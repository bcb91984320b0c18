/*
 * Contract for ambient playback with a single Current effect. Stop fades out over one second by
 * default, and voices are inspected by ID.
 */
using UnityEngine;

namespace Fentafen.Audio
{
	public interface IAmbientSfxManager
	{
		bool IsPlaying { get; }

		AmbientEffect Current { get; }

		int NumVoices { get; }

		void Play(AmbientEffect effect);

		void Stop(float fadeOutDuration = 1f);

		bool TryGetVoiceDetails(int voiceID, out AmbientEffect track, out AudioSource source, out AudioClip clip);
	}
}
