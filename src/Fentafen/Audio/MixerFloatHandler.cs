/*
 * Wraps exposed float parameters on a Unity AudioMixer. Each subclass supplies the parameter names
 * for one mixer group. BaseMixer reads and writes values by name and falls back to a default when
 * no mixer is assigned or the read fails. The linear properties are views over the dB ones and
 * convert through AudioHelpers on every access, so only the dB value is stored in the mixer. The
 * Set... methods change a value over time with a DOTween tween. Each parameter keeps its own tween
 * field, so a new call replaces a running fade.
 */
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.Audio;

namespace Fentafen.Audio {
    /// <summary>
    /// A class to control float parameters on an AudioMixer.
    /// </summary>
    [System.Serializable]
    public abstract class BaseMixer {
        /// <summary>
        /// Gets an AudioMixerGroup that can be used to control the output of an AudioSource.
        /// </summary>
        public AudioMixerGroup Output => m_Output;

        /// <summary>
        /// The opened AudioMixer.
        /// </summary>
        [SerializeField] private AudioMixer m_Mixer;
        /// <summary>
        /// An AudioMixerGroup created within the open AudioMixer.
        /// </summary>
        [SerializeField] private AudioMixerGroup m_Output;

        /// <summary>
        /// These are names of exposed mixer parameters. Mixers without a fade parameter return null
        /// for FadeName.
        /// </summary>
        protected abstract string VolumeName { get; }
        protected abstract string FadeName { get; }

        /// <summary>
        /// Gets or sets the volume of the mixer (in a linear scale).
        /// </summary>
        public float Volume {
            get => AudioHelpers.DbToLinear(VolumeDb);
            set => VolumeDb = AudioHelpers.LinearToDb(value);
        }

        /// <summary>
        /// Gets or sets the volume of the mixer (in decibels).
        /// </summary>
        public float VolumeDb {
            // Without a mixer, the read gives -80 dB. MusicManager counts that level as fully
            // faded, so its stop and switch steps finish at once in that case.
            get => GetFloat(VolumeName, -80f);
            set => SetFloat(VolumeName, value);
        }

        public float Fade {
            get => AudioHelpers.DbToLinear(FadeDb);
            set => FadeDb = AudioHelpers.LinearToDb(value);
        }

        public float FadeDb {
            get => GetFloat(FadeName, -80f);
            set => SetFloat(FadeName, value);
        }

        /// <summary>
        /// Kills the running tween held in the caller's field before storing the new one, so at
        /// most one tween drives each parameter. InOutSine eases both ends. SetUpdate(true) lets
        /// the tween run when Time.timeScale is 0.
        /// </summary>
        protected void StartTween(float value, float duration, ref Tween tween, DOGetter<float> getter, DOSetter<float> setter) {
            tween?.Kill();
            tween = DOTween.To(getter, setter, value, duration)
                .SetEase(Ease.InOutSine)
                .SetUpdate(true);
        }

        /// <summary>
        /// A missing mixer turns writes into no-ops instead of throwing.
        /// </summary>
        protected void SetFloat(string varName, float value) {
            if (m_Mixer != null) {
                m_Mixer.SetFloat(varName, value);
            }
        }

        protected float GetFloat(string varName, float defaultValue) {
            // The default is also used when the mixer has no exposed parameter by that name,
            // because GetFloat then returns false.
            return m_Mixer != null && m_Mixer.GetFloat(varName, out float value) ? value : defaultValue;
        }
    }

    /// <summary>
    /// A class to control float parameters on an AudioMixer.
    /// </summary>
    [System.Serializable]
    public class MasterMixer : BaseMixer {
        /// <summary>
        /// Master has only a volume parameter, so it provides no fade setters.
        /// </summary>
        [SerializeField] private string m_VolumeName = "Master.Volume";

        protected override string VolumeName => m_VolumeName;
        protected override string FadeName => null;
    }

    /// <summary>
    /// A class to control float parameters on an AudioMixer.
    /// </summary>
    [System.Serializable]
    public class MusicMixer : BaseMixer {
        [SerializeField] private string m_VolumeName = "Music.Volume";
        [SerializeField] private string m_FadeName = "Music.Fade";
        [SerializeField] private string m_DryMixName = "Music.DryMix";
        [SerializeField] private string m_WetMixName = "Music.WetMix";
        [SerializeField] private string m_PitchName = "Music.Pitch";

        /// <summary>
        /// Each tween is kept per parameter, so a fade and a dry/wet change can run at the same
        /// time without cancelling each other.
        /// </summary>
        private Tween m_FadeTween;
        private Tween m_DryMixTween;
        private Tween m_WetMixTween;

        public float DryMix {
            get => AudioHelpers.DbToLinear(DryMixDb);
            set => DryMixDb = AudioHelpers.LinearToDb(value);
        }

        public float DryMixDb {
            get => GetFloat(m_DryMixName, -80f);
            set => SetFloat(m_DryMixName, value);
        }

        public float WetMix {
            get => AudioHelpers.DbToLinear(WetMixDb);
            set => WetMixDb = AudioHelpers.LinearToDb(value);
        }

        public float WetMixDb {
            get => GetFloat(m_WetMixName, -80f);
            set => SetFloat(m_WetMixName, value);
        }

        public float Pitch {
            // Pitch is read raw with a default of 0 and has no linear conversion.
            get => GetFloat(m_PitchName, 0f);
            set => SetFloat(m_PitchName, value);
        }

        public void SetFade(float value, float duration) {
            SetFadeDb(AudioHelpers.LinearToDb(value), duration);
        }

        public void SetFadeDb(float value, float duration) {
            // The fade tween runs in dB, so the sine ease is applied to decibel values.
            StartTween(value, duration, ref m_FadeTween, () => FadeDb, v => FadeDb = v);
        }

        public void SetDryMix(float value, float duration) {
            SetDryMixDb(AudioHelpers.LinearToDb(value), duration);
        }

        public void SetDryMixDb(float value, float duration) {
            // Unlike the fade, the target dB is converted back to linear, and the tween drives the
            // linear DryMix property. The easing is therefore applied in linear gain.
            StartTween(AudioHelpers.DbToLinear(value), duration, ref m_DryMixTween, () => DryMix, v => DryMix = v);
        }

        public void SetWetMix(float value, float duration) {
            SetWetMixDb(AudioHelpers.LinearToDb(value), duration);
        }

        public void SetWetMixDb(float value, float duration) {
            StartTween(AudioHelpers.DbToLinear(value), duration, ref m_WetMixTween, () => WetMix, v => WetMix = v);
        }

        protected override string VolumeName => m_VolumeName;
        protected override string FadeName => m_FadeName;
    }

    /// <summary>
    /// A class to control float parameters on an AudioMixer.
    /// </summary>
    [System.Serializable]
    public class SfxMixer : BaseMixer {
        [SerializeField] private string m_VolumeName = "Sfx.Volume";
        [SerializeField] private string m_FadeName = "Sfx.Fade";

        private Tween m_FadeTween;

        /// <summary>
        /// Converts the linear target to dB and delegates to SetFadeDb, so the tween still runs in
        /// dB.
        /// </summary>
        public void SetFade(float value, float fadeDuration) {
            SetFadeDb(AudioHelpers.LinearToDb(value), fadeDuration);
        }

        public void SetFadeDb(float value, float duration) {
            StartTween(value, duration, ref m_FadeTween, () => FadeDb, v => FadeDb = v);
        }

        protected override string VolumeName => m_VolumeName;
        protected override string FadeName => m_FadeName;
    }

    /// <summary>
    /// A class to control float parameters on an AudioMixer.
    /// </summary>
    [System.Serializable]
    public class UIMixer : BaseMixer {
        /// <summary>
        /// UI has only a volume parameter and no fade.
        /// </summary>
        [SerializeField] private string m_VolumeName = "UI.Volume";

        protected override string VolumeName => m_VolumeName;
        protected override string FadeName => null;
    }
}
