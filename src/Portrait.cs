/*
 * A named portrait set with a speak sound: sprite returns a random entry on each read, and
 * stableSprite always returns the first.
 */
using System.Collections.Generic;
using Fentafen.Audio;
using UnityEngine;

[System.Serializable]
public class Portrait
{
    public string name;
    // supports a randomised choice
    [SerializeField] private List<Sprite> portraits;
    public SoundEffect speakSfx;
    public Sprite sprite => portraits[Random.Range(0, portraits.Count)];
    public Sprite stableSprite => portraits[0];
}
