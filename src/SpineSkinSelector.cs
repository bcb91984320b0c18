using System;
using Spine;
using UnityEngine;

/// <summary>
/// Chooses the skins that dress the hands and bodies in the minigames. Each character has a skin
/// library keyed by costume, and the global costume state picks the skin from it; the skin is then
/// found in the data of the skeleton it is meant for.
/// </summary>
public class SpineSkinSelector : MonoBehaviour
{
    private const string MagicianCharacter = "Magician";

    [Serializable]
    private struct Character
    {
        public string name;
        public ActorSkinLibrary skins;
    }

    [SerializeField] private CostumeTypeVar m_GlobalSkinState;
    [SerializeField] private Character[] m_Characters = new Character[0];
    [Tooltip("The character GetOpponentSkin dresses when no opponent is named.")]
    [SerializeField] private string m_DefaultOpponent;
    [Tooltip("Added to the chosen skin's name for the left and the right hand in pile-unpile.")]
    [SerializeField] private string m_PileUnpileLeftSuffix;
    [SerializeField] private string m_PileUnpileRightSuffix;

    public static SpineSkinSelector Instance { get; private set; }

    public CostumeType GlobalSkinState => m_GlobalSkinState.value;

    protected void Awake()
    {
        Instance = this;
    }

    protected void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// Null when the skeleton's data has no skin of the chosen name.
    /// </summary>
    public Skin GetCharacterSkin(string character, Skeleton skeleton)
    {
        return skeleton.Data.FindSkin(SkinName(character));
    }

    public Skin GetOpponentSkin(Skeleton skeleton, string opponent)
    {
        return GetCharacterSkin(string.IsNullOrEmpty(opponent) ? m_DefaultOpponent : opponent, skeleton);
    }

    public Skin GetMagician(Skeleton skeleton)
    {
        return GetCharacterSkin(MagicianCharacter, skeleton);
    }

    public Skin GetCharacterSkinPileUnpile(string character, Skeleton skeleton, bool left)
    {
        return skeleton.Data.FindSkin(SkinName(character) + (left ? m_PileUnpileLeftSuffix : m_PileUnpileRightSuffix));
    }

    private string SkinName(string character)
    {
        var entry = Array.Find(m_Characters, c => c.name == character);
        if (entry.skins == null)
        {
            Debug.LogError($"No skins set up for character '{character}'.", this);
            return null;
        }
        return entry.skins.GetSkin(GlobalSkinState, false);
    }
}
