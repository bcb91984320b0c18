/*
 * Holds a list of Spine animation names, stored by default as a constant StringListRef, and plays
 * a randomly chosen one on track 0 of a Spine AnimationState. PlayOnce plays one variation.
 * PlayRandomLoop plays variations non-looping and re-picks on each completion, so every repetition
 * can differ. While a loop runs, `isLooping` and `loopingAnimState` record it, so UpdateVariations
 * can restart the loop with the new list at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
using AnimationState = Spine.AnimationState;
using Spine;
using static Util;

[Serializable]
public class AnimCollection
{
	public const string VARIATIONS_FIELD_NAME = "variations";
	
	public class SpineDataField : PropertyAttribute
	{
		public readonly string fieldName;

		/// <summary>
		/// With the parameterless constructor, `fieldName` is the empty string.
		/// </summary>
		public SpineDataField()
		{
			fieldName = "";
		}
		
		public SpineDataField(string path)
		{
			this.fieldName = path;
		}
	}

	[SerializeField, StringListRef.AnimationField]
	private StringListRef variations;

	/// <summary>
	/// Null when either `variations` or its value is null.
	/// </summary>
	public IEnumerable<string> Items => variations?.value?.m_elements;

	public bool IsChanged => m_IsChanged;
	private bool m_IsChanged;

	public AnimCollection()
	{
		variations = new StringListRef
		{
			_mode = RefMode.Constant,
			_constant = new StringList()
		};
	}
	
	public AnimCollection(params string[] anims)
	{
		StringList newStrings = new StringList();
		foreach(string anim in anims)
		{
			newStrings.Add(anim);
		}
		
		variations = new StringListRef
		{
			_mode = RefMode.Constant,
			_constant = newStrings
		};
	}

	/// <summary>
	/// True when the list is null or has no items, or holds exactly one null or empty name. For
	/// example, [""] is empty, but ["", "walk"] is not.
	/// </summary>
	public bool IsEmpty =>
		(variations.value is {Count: 1} && string.IsNullOrEmpty(variations.value[0]))
		|| variations.value is not {Count: > 0};

	public string GetRandomVariation()
	{
		// A null or empty list yields null rather than throwing.
		if (variations.value == null || variations.value.Count <= 0)
		{
			return null;
		}
		
		if (variations.value.Count == 1)
		{
			return variations.value[0];
		}

		// The int overload of Random.Range excludes its maximum, so a count of 3 gives an index of
		// 0, 1 or 2.
		int index = Random.Range(0, variations.value.Count);
		return variations.value[index];
	}

	private bool isLooping;
	private AnimationState loopingAnimState;
	public TrackEntry PlayRandomLoop(AnimationState animState, GameObject dbg_errorContext = null)
	{
		// With nothing to play, it logs, clears track 0 with zero mix time and returns that entry,
		// so callers still get a TrackEntry.
		if (IsEmpty)
		{
			Debug.LogError($"Attempted to PlayRandomLoop an AnimCollection with no anims specified." +
			               $"{(dbg_errorContext == null ? "" : $" Attempt came from '{dbg_errorContext.name}' object.")}",
				dbg_errorContext);
			return animState.SetEmptyAnimation(0, 0);
		}

		// Played with loop=false on purpose. Looping comes from OnComplete starting a fresh random
		// variation, not from Spine repeating a single animation.
		TrackEntry entry = animState.SetAnimation(0, GetRandomVariation(), false);
		
		isLooping = true;
		loopingAnimState = animState;
		// The flag is set again when the entry actually starts.
		entry.Start += _ => isLooping = true;
		entry.Complete += OnComplete;
		entry.Interrupt += OnInterrupt;
		
		return entry;

		void OnComplete(TrackEntry completedEntry)
		{
			// Unhooked before the next variation replaces this entry. Otherwise that replacement
			// would fire OnInterrupt and clear `isLooping` for the loop that is still running.
			completedEntry.Interrupt -= OnInterrupt;
			PlayRandomLoop(animState, dbg_errorContext);
		}

		void OnInterrupt(TrackEntry trackEntry)
		{
			// Another animation took the track, so the chain stops here instead of queuing a new
			// variation on completion.
			trackEntry.Complete -= OnComplete;
			isLooping = false;
		}
	}
	
	public TrackEntry PlayOnce(AnimationState animState, GameObject dbg_errorContext = null)
	{
		if (IsEmpty)
		{
			Debug.LogError("Attempted to PlayOnce an AnimCollection with no anims specified.", dbg_errorContext);
			return animState.SetEmptyAnimation(0, 0);
		}
		
		return animState.SetAnimation(0, GetRandomVariation(), false);
	}

	public string GetAnimation(int index)
	{
		return variations.value[index];
	}

	public void UpdateVariations(StringListRef newVariations)
	{
		// `m_IsChanged` is only ever set true in the code shown here, never reset.
		m_IsChanged = true;
		variations = newVariations;
		
		// Restarts on the stored AnimationState so the running loop switches to the new variations
		// immediately.
		if (isLooping)
		{
			PlayRandomLoop(loopingAnimState);
		}
	}
	
	public void UpdateVariations(AnimCollection collectionToCopyFrom)
	{
		m_IsChanged = true;
		// Takes the other collection's `variations` reference as it is.
		variations = collectionToCopyFrom.variations;
		
		if (isLooping)
		{
			PlayRandomLoop(loopingAnimState);
		}
	}
}
