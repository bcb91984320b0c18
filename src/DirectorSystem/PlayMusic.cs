/*
 * Plays the configured music track through the audio manager, or stops the music when the field is
 * null. It finishes at once without waiting for the track.
 */
using UnityEngine;
using Fentafen.Audio;

namespace DirectorSystem
{
    [CreateDirectionMenu("Audio/Play Music")]
    class PlayMusic : Direction
    {
        [SerializeField] private BaseMusicTrack m_MusicTrack;

        public override void Start()
        {
            Debug.Log("<color=magenta>[PlayMusic] Start: track=" + (m_MusicTrack.Ref()?.name ?? "[None]") + "</color>");
            // The null test is on the field itself, while the log line above uses Ref().
            if (m_MusicTrack != null)
            {
                AudioManager.Music.Play(m_MusicTrack);
            }
            else
            {
                AudioManager.Music.Stop();
            }
            Stop();
        }
    }
}
