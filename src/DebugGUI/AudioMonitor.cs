/*
 * Draws the audio debug panel from the audio manager. It shows sound effect voices, music voices
 * and ambient voices, then stereo mode buttons and a volume slider per mixer. Each voice row gives
 * the track or effect name, the clip name and the playback time against clip length. Music and
 * ambient rows also say whether the track loops. Any missing part is shown as error text, and the
 * sliders write straight back to the mixer's Volume.
 */
using System.Collections.Generic;
using Fentafen.Audio;

namespace DebugGUI
{
	using UnityEngine;

	public class AudioMonitor : BaseMonitor
	{
		[SerializeField]
		List<AudioEffect> m_Effects;

		public override string Title => "Audio";

		public override void Draw( DebugGUI.States guiState )
		{
			TitleRow( Title );

			if ( AudioManager.Instance != null )
			{
				DrawSfx();
				EmptyRow();
				DrawMusic();
				EmptyRow();
				DrawAmbient();
				EmptyRow();
				DrawMixers();
			}
			else
				LabelRow( Error( "No Audio Manager" ) );

		}

		void DrawMixers()
		{
			var manager = AudioManager.Instance;

			BeginRow();
			// The two buttons work as a pair: each one shows as on when DebugPanning matches its
			// mode, and its callback sets that mode.
			ToggleButton( "Normal Stereo", !manager.DebugPanning, null, () => manager.DebugPanning = false );
			ToggleButton( "Hard Pan", manager.DebugPanning, null, () => manager.DebugPanning = true );
			EndRow();

			VolumeSlider( "Master", AudioManager.MasterMixer );
			VolumeSlider( "Music", AudioManager.MusicMixer );
			VolumeSlider( "Ambient", AudioManager.AmbientSfxMixer );
			VolumeSlider( "Sfx", AudioManager.SfxMixer );
			VolumeSlider( "UI", AudioManager.UIMixer );
		}

		void DrawMusic()
		{
			var musicManager = AudioManager.Music;
			var mixer = AudioManager.MusicMixer;

			// Mixer values are printed to two decimals; only Fade is bolded and coloured.
			var volume = $"{mixer.Volume:0.00}";
			var dryMix = $"{mixer.DryMix:0.00}";
			var wetMix = $"{mixer.WetMix:0.00}";
			var fade = Colour( Bold( $"{mixer.Fade:0.00}" ), Color.cyan );
			LabelRow( $"Music: {musicManager.NumVoices} voices  |  Volume: {volume}  |  DryMix: {dryMix}  |  WetMix: {wetMix}  |  Fade: {fade}" );


			// Music lists every voice slot the manager reports, playing or not; a slot is skipped
			// only when TryGetVoiceDetails fails.
			for ( int i = 0; i < musicManager.NumVoices; i++ )
			{
				if ( musicManager.TryGetVoiceDetails( i, out var track, out var source ) )
				{
					var clip = source.Ref()?.clip;

					var trackName = track != null ? Colour( Bold( track.name ), Color.cyan ) : Error( "[None]" );
					var timeInClip = source != null ? Colour( Bold( $"{source.time:0.00}" ), Color.cyan ) : Error( "[None]" );
					var clipLength = clip != null ? $"{clip.length:0.00}" : Error( "[None]" );
					var clipName = clip != null ? clip.name : Error( "[None]" );
					var looped = track != null && track.Loop ? Success( "Looped" ) : Error( "Not looped" );
					LabelRow( $"Music voice: #{i}  |  {trackName}  |  {clipName}  |  {looped}  |  {timeInClip} / {clipLength}" );
				}
			}
		}

		void DrawAmbient()
		{
			var ambientManager = AudioManager.AmbientSfx;
			var mixer = AudioManager.AmbientSfxMixer;

			var volume = $"{mixer.Volume:0.00}";
			var fade = Colour( Bold( $"{mixer.Fade:0.00}" ), Color.cyan );
			LabelRow( $"Ambient: {ambientManager.NumVoices} voices  |  Volume: {volume}  |  Fade: {fade}" );


			for ( int i = 0; i < ambientManager.NumVoices; i++ )
			{
				if ( ambientManager.TryGetVoiceDetails( i, out var track, out var source, out var clip ) )
				{
					// Unlike music, ambient voices whose source is missing or not playing are left
					// out, so only playing ambient voices are listed.
					if ( source.Ref()?.isPlaying != true ) continue;

					var trackName = track != null ? Colour( Bold( track.name ), Color.cyan ) : Error( "[None]" );
					var timeInClip = source != null ? Colour( Bold( $"{source.time:0.00}" ), Color.cyan ) : Error( "[None]" );
					var clipLength = clip != null ? $"{clip.length:0.00}" : Error( "[None]" );
					var clipName = clip != null ? clip.name : Error( "[None]" );
					var looped = track != null && track.Loop ? Success( "Looped" ) : Error( "Not looped" );
					LabelRow( $"Ambient voice: #{i}  |  {trackName}  |  {clipName}  |  {looped}  |  {timeInClip} / {clipLength}" );
				}
			}
		}

		void DrawSfx()
		{
			var sfxManager = AudioManager.Sfx;

			LabelRow( $"Sfx: {sfxManager.NumVoices} voices" );
			// Effects are walked by voice ID rather than by index, so the number shown in each row
			// is that ID.
			foreach ( int id in sfxManager.AllVoiceIDs )
			{
				if ( sfxManager.TryGetVoiceDetails( id, out var sfx, out var source, out var clip ) )
				{
					var sfxName = sfx != null ? Colour( Bold( sfx.name ), Color.cyan ) : Error( "None" );
					var clipName = clip != null ? clip.name : Error( "None" );
					var timeInClip = source != null ? Colour( Bold( $"{source.time:0.00}" ), Color.cyan ) : Error( "None" );
					var clipLength = clip != null ? $"{clip.length:0.00}" : Error( "None" );
					var sourceVolume = source != null ? Bold( $"{source.volume:0.00}" ) : Error( "None" );
					var sourcePitch = source != null ? Bold( $"{source.pitch:0.00}" ) : Error( "None" );
					LabelRow( $"Sfx voice: #{id}  |  {sfxName}  |  {clipName}  |  vol:{sourceVolume}  |  pitch:{sourcePitch}  |  {timeInClip} / {clipLength}" );
				}
			}
		}

		void VolumeSlider( string label, BaseMixer mixer )
		{
			// A mixer that is not set produces no row, so fewer than five sliders can appear.
			if ( mixer == null ) return;
			BeginRow();
			LabelText( label );
			// The displayed value is clamped to 0..1 so that an out-of-range mixer volume still
			// sits on the slider; for example, 1.3 is drawn at the right end.
			Slider( Mathf.Clamp01( mixer.Volume ), 0, 1, v => mixer.Volume = v );
			EndRow();
		}
	}
}
