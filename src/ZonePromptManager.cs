/*
 * Provides a shared settings asset, loaded from Resources on first use, that creates zone prompts
 * and sizes them and the interaction radius for the current screen size. CharacterScale must be
 * set first: until then m_scaleFactor is 0, so created prompts and the radius come out at zero.
 */
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "Zone Prompt Manager", menuName = "Zone Prompt Manager", order = 0)]
public class ZonePromptManager : ScriptableObject
{
  private static ZonePromptManager inst;
  private const string PATH = "Zone Prompt Manager";

  [SerializeField, Range(0.0f, 2.0f)]
  private float interactionRadius;
  [SerializeField]
  private GameObject promptPrefab;

  [Space]
  [SerializeField]
  private ScalingSettings[] scalingSettings;

  private int m_scalingSettingsIndex;
  private float m_scaleFactor;

  [System.Serializable]
  private struct ScalingSettings
  {
    public ScreenSize screenSize;
    [Range(0.1f, 5.0f)]
    public float visualScaling;
    [Range(0.1f, 5.0f)]
    public float interactionScaling;
  }

  public static ZonePromptManager instance
  {
    get
    {
      if (!inst)
      {
        inst = Resources.Load<ZonePromptManager>(PATH);
      }
      return inst;
    }
  }

  private ScalingSettings ActiveScalingSettings
  {
    get
    {
      ScreenSize screenSize = ObjectExtensions.Ref(ScreenSizeManager.Instance)?.Current;

      // If no entry matches the current screen size, FirstOrDefault returns a default struct whose
      // scalings are 0.
      return scalingSettings.FirstOrDefault(s => s.screenSize == screenSize);
    }
  }

  public float InteractionRadius =>
    m_scaleFactor * ActiveScalingSettings.interactionScaling * interactionRadius;

  public float CharacterScale
  {
    // Stored times 4: a character scale of 0.25 gives a factor of 1, so with interactionScaling
    // 1.5 and interactionRadius 1 the radius is 1.5.
    set => m_scaleFactor = value * 4.0f;
  }


  private void OnEnable()
  {
    m_scalingSettingsIndex = -1;
  }

  public ZonePrompt CreatePrompt(Transform parent)
  {
    ZonePrompt prompt = Instantiate(promptPrefab, parent).GetComponent<ZonePrompt>();

    prompt.transform.localScale =
      m_scaleFactor
      * ActiveScalingSettings.visualScaling
      * Vector3.one;

    return prompt;
  }

  /// <summary>
  /// Unity callback that triggers when the script is loaded or a value is changed 
  /// in the inspector.
  /// </summary>
  private void OnValidate()
  {
    bool hasSettings = scalingSettings.Length > 0;
    bool hasNullScreenSizes = scalingSettings.Any(s => s.screenSize == null);
  }
}
