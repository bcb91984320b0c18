/*
 * Contract for music playback with one Current track and a settable Intensity. Null fade durations
 * leave the fade length to the implementation.
 */
using UnityEngine;

namespace Fentafen.Audio
{
	public interface IMusicManager
	{
		bool IsPlaying { get; }

		BaseMusicTrack Current { get; }

		float Intensity { get; set; }

		int NumVoices { get; }

		void Play(BaseMusicTrack track, float? fadeOutDuration = null);

		void Stop(float? fadeOutDuration = null);

		bool TryGetVoiceDetails(int voiceID, out BaseMusicTrack track, out AudioSource source);
	}
}
