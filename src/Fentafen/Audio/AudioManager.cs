/*
 * Single settings asset, loaded lazily from Resources, that holds the audio mixers and the prefabs
 * of the music, sound-effect and ambient managers. Before the first scene loads, Initialise
 * instantiates each prefab and keeps the copy across scene loads. The static accessors then reach
 * those copies and the mixers through Instance, and yield null at any missing link. ApplyEffect
 * and DebugPanning push settings onto the mixers and managers.
 */
using System.Diagnostics;

using UnityEngine;

using SerializeField = UnityEngine.SerializeField;
using Debug = UnityEngine.Debug;


namespace Fentafen.Audio
{
	[CreateAssetMenu(fileName = "Audio Manager", menuName = "Audio/Audio Manager", order = 0)]
	public class AudioManager : ScriptableObject
	{
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void InitializeInputManager()
		{
			ObjectExtensions.Ref(Instance)?.Initialise();
		}

		protected void Awake()
		{
			// Assigns the field rather than the property, so loading the asset resets the setting
			// without touching the managers' panning.
			m_DebugPanning = false;
		}

		public static AudioManager Instance
		{
			get
			{
				if (ms_Instance == null)
				{
					// Resources.Load looks for an asset named by PATH inside a Resources folder,
					// and the result is cached for later calls.
					ms_Instance = Resources.Load<AudioManager>(PATH);
				}

				return ms_Instance;
			}
		}

		public static IMusicManager Music
		{
			get { return ObjectExtensions.Ref(ObjectExtensions.Ref(Instance)?.m_MusicManager); }
		}

		public static ISfxManager Sfx
		{
			get { return ObjectExtensions.Ref(ObjectExtensions.Ref(Instance)?.m_SfxManager); }
		}

		public static IAmbientSfxManager AmbientSfx
		{
			get { return ObjectExtensions.Ref(ObjectExtensions.Ref(Instance)?.m_AmbientSfxManager); }
		}

		public static MasterMixer MasterMixer
		{
			get { return ObjectExtensions.Ref(Instance)?.m_MasterMixer; }
		}

		public static MusicMixer MusicMixer
		{
			get { return ObjectExtensions.Ref(Instance)?.m_MusicMixer; }
		}

		public static SfxMixer SfxMixer
		{
			get { return ObjectExtensions.Ref(Instance)?.m_SfxMixer; }
		}

		public static AmbientSfxMixer AmbientSfxMixer
		{
			get { return ObjectExtensions.Ref(Instance)?.m_AmbientSfxMixer; }
		}

		public static UIMixer UIMixer
		{
			get { return ObjectExtensions.Ref(Instance)?.m_UIMixer; }
		}

		public bool DebugPanning
		{
			get { return m_DebugPanning; }
			set
			{
				m_DebugPanning = value;

				// Configure panning to debug state for visual validation.
				float? music = m_DebugPanning ? 1.0f : default(float?);
				// Music pans fully right and both effect managers pan fully left; turning the
				// setting off passes null, which the ambient manager treats as centre.
				float? sfx = m_DebugPanning ? -1.0f : default(float?);

				// Assumes Initialise has already created all three managers.
				m_MusicManager.DebugPan = music;
				m_SfxManager.DebugPan = sfx;
				m_AmbientSfxManager.DebugPan = sfx;
			}
		}

		public void ApplyEffect(AudioEffect effect, float duration)
		{
			if (effect != null)
			{
				float? dryMix = effect.MusicReverbDryMix;
				float? wetMix = effect.MusicReverbWetMix;
				float? ambientLevel = effect.AmbientLevel;

				// Only values the effect marks as present are tweened, and the rest keep whatever
				// an earlier effect set.
				if (dryMix.HasValue)
				{
					m_MusicMixer?.SetDryMixDb(dryMix.Value, duration);
				}

				if (wetMix.HasValue)
				{
					m_MusicMixer?.SetWetMixDb(wetMix.Value, duration);
				}

				if (ambientLevel.HasValue)
				{
					m_AmbientSfxMixer?.SetLevel(ambientLevel.Value, duration);
				}
			}
		}

		private void Initialise()
		{
			m_MusicManager = CreateAndPreserve(m_MusicManagerPrefab);
			m_SfxManager = CreateAndPreserve(m_SfxManagerPrefab);
			m_AmbientSfxManager = CreateAndPreserve(m_AmbientSfxManagerPrefab);
		}

		private static T CreateAndPreserve<T>(T prefab) where T : UnityEngine.Object
		{
			// A missing prefab leaves that manager null, and the matching static accessor then
			// returns null as well.
			if (prefab == null) return null;
			T t = Instantiate(prefab);
			if (t != null)
			{
				// Copies the prefab's name so the instance does not carry the "(Clone)" suffix
				// that Unity appends.
				t.name = prefab.name;
				DontDestroyOnLoad(t);
			}
			return t;
		}

		[Header("Mixers")]
		[SerializeField]
		private MasterMixer m_MasterMixer;
		[SerializeField]
		private MusicMixer m_MusicMixer;
		[SerializeField]
		private SfxMixer m_SfxMixer;
		[SerializeField]
		private AmbientSfxMixer m_AmbientSfxMixer;
		[SerializeField]
		private UIMixer m_UIMixer;
		[Header("Prefabs")]
		[SerializeField]
		private MusicManager m_MusicManagerPrefab;
		[SerializeField]
		private SfxManager m_SfxManagerPrefab;
		[SerializeField]
		private AmbientSfxManager m_AmbientSfxManagerPrefab;
		[Header("Settings")]
		[SerializeField]
		private bool m_DebugPanning;

		private const string PATH = "Audio Manager";
		private static AudioManager ms_Instance;

		private MusicManager m_MusicManager;
		private SfxManager m_SfxManager;
		private AmbientSfxManager m_AmbientSfxManager;

		[Conditional("LOGGING")]
		private static void Log(string text)
		{
			Debug.Log("<color=magenta>[AudioManager] " + text + "</color>");
		}

		[Conditional("VERBOSE")]
		private static void LogVerbose(string text)
		{
		}
	}
}
