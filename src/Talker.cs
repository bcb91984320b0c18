using System.Collections.Generic;
using Fentafen.Audio;
using UnityEngine;

/// <summary>
/// Loaded by asset name from Resources, so assets must sit under a Resources/Talkers folder.
/// </summary>
[GenerateVarType(typeof(Talker))] // auto generate a TalkerVar for us to use
[CreateAssetMenu(menuName = "Talker")]
public class Talker : ScriptableObject
{
    [SerializeField] public ActorVar actor; // a reference that lets us get hold of the actor in the scene
    public bool isTalking
    {
        // Reads as false and writes are ignored while no actor is bound.
        get => actor != null && actor.value != null && actor.value.IsTalking;
        set
        {
            if (actor == null || actor.value == null) return;
            actor.value.IsTalking = value;
        }
    }
    // actor may not have animator so need to be able to set speaking separately
    public bool isSpeaking
    {
        get => actor != null && actor.value != null && actor.value.IsSpeaking;
        set
        {
            if (actor == null || actor.value == null) return;
            actor.value.IsSpeaking = value;
        }
    }
    public string characterName; // name of the character
    public Sprite characterSignature; // signature of the character
    [SerializeField] public List<Portrait> portraits; // different expressions the character can have
    [SerializeField] public SoundEffect speakSfx;

    // these values may only be temporarily used as is - they will be changed by Localisation in the future.
    public const string Positive = "positive";
    public const string Neutral = "neutral";
    public const string Negative = "negative";

    private const string TalkerBasePath = "Talkers/";

    public Color nameColour = new Color32(255, 90, 176, 255);

    /// <summary>
    /// Logs an error on a miss but still returns null.
    /// </summary>
    public static Talker GetTalkerByName(string assetName)
    {
        if (!TryGetTalkerByName(assetName, out var result))
        {
            Debug.LogError("Unable to find Talker with name " + assetName);
        }

        return result;
    }
	
    public static bool TryGetTalkerByName(string assetName, out Talker talker)
    {
        talker = Resources.Load<Talker>(TalkerBasePath + assetName);
		
        return talker != null;
    }

    public Sprite GetPortrait(string variation, bool stable = false)
    {
        if (TryGetPortraitForVariation(variation, out var portrait, stable))
        {
            return portrait;
        }

        // Only the first portrait's presence is checked before falling back to it.
        if (portraits.Count == 0 || portraits[0] == null)
        {
            Debug.LogError($"Unable to find talker variation {variation} of {name} as no variations defined. Returning null.");
            return null;
        }
        
        Debug.LogError($"Unable to find talker variation: {variation} of {name}. Defaulting to first variation.");

        if (!stable)
        {
            return portraits[0].sprite;   
        }
        else
        {
            return portraits[0].stableSprite;
        }
    }

    public bool TryGetPortraitForVariation(string variation, out Sprite portrait, bool stable = false)
    {
        portrait = null;
        // Matches the first portrait whose name equals the variation exactly.
        var portraitVariation = portraits.Find(it => it.name == variation);

        if (portraitVariation != null)
        {
            portrait = stable ? portraitVariation.stableSprite : portraitVariation.sprite;
        }

        return portrait != null;
    }

    /// <summary>
    /// The variation's sound overrides the talker-wide one only when it has its own set.
    /// </summary>
    public SoundEffect GetSpeakSfx(string variation)
    {
        var sfx = speakSfx;
        var portraitVariation = portraits.Find(it => it.name == variation);

        if (portraitVariation != null && portraitVariation.speakSfx != null)
        {
            sfx = portraitVariation.speakSfx;
        }

        return sfx;
    }

    public void TurnToward(Talker talker)
    {
        if (talker == null)
        {
            Debug.LogWarning("Attempting to have talker '" + name + " turn-toward null talker.");
            return;
        }
        
        // This checks actor and actor.value the same way the properties do.
        if(actor == null || actor.value == null) return;

        if (talker.actor == null || talker.actor.value == null) return;

        actor.value.TurnToward(talker.actor.value.transform);
    }
}
