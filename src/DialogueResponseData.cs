using System.Collections.Generic;
using UnityEngine;

/*	DialogueResponseData.cs
 * 	Configuration for specific dialogue response presentation. This is contextual to dialogue as a view controller. There are several UI-like contexts for dialogue, like normal dialogue, diary dialogue, and finale dialogue.
 */

[CreateAssetMenu(fileName = "Dialogue Response Data", menuName = "Dialogue Response Data", order = 0)]
public class DialogueResponseData : ScriptableObject
{
	/// <summary>
	/// Both lists are matched without regard to case when deciding whether to italicise a response.
	/// </summary>
	public List<string> autoItalicisedResponses;
	public List<string> moodDescriptiveResponses;
}
