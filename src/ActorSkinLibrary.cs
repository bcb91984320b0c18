/*
 * Maps costume types to Spine skin names picked from the `context` skeleton data. GetSkin scans
 * `entries` in array order and the first matching entry wins, so entry order sets priority. When
 * no entry matches, it returns `fallbackSkin`.
 */
using System;
using Spine.Unity;
using UnityEngine;

[CreateAssetMenu]
public class ActorSkinLibrary : ScriptableObject
{
	public enum MatchType
	{
		Partial,
		Exact
	}
	
	[Serializable]
	public struct Entry
	{
		public MatchType matchType;
		[SpineSkin(dataField = "context")]
		public string skin;
		[SpineSkin(dataField = "context")]
		public string exteriorSkin;
		public CostumeType costumeType;
	}

	public SkeletonDataAsset context;
	[SpineSkin(dataField = "context")]
	public string fallbackSkin;
	public Entry[] entries;
	
	public string GetSkin(CostumeType costume, bool exterior)
	{
		foreach (Entry entry in entries)
		{
			if (entry.matchType == MatchType.Exact && entry.costumeType != costume)
			{
				continue;
			}

			// Partial entries match when they share any flag bit with the costume. For example, an
			// entry with bits 1|2 matches a costume with bit 2. Exact entries, checked above, need
			// the whole value to be equal.
			if (entry.matchType == MatchType.Partial && (entry.costumeType & costume) == 0)
			{
				continue;
			}
			
			// `exterior` only chooses which of the matched entry's two skins is returned. It does
			// not affect matching.
			return exterior ? entry.exteriorSkin : entry.skin;
		}

		return fallbackSkin;
	}
}
