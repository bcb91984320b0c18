/*
 * A journal entry asset holding localisation IDs, a map location, a visit number, an opponent and
 * a sketch. Title and subtitle fall back to the opponent's character name and the location's
 * dialogue name whenever their own IDs are null, empty or whitespace.
 */
using UnityEngine;

namespace Journal
{
    [CreateAssetMenu(menuName = "Journal/Journal Entry")]
    public class JournalEntry : ScriptableObject
    {
        [SerializeField] private string m_SaveID = null;

        [SerializeField] private string m_TitleID = null;

        [SerializeField] private string m_SubTitleID = null;

        [SerializeField] private string m_DescriptionID = null;

        [SerializeField] private MapLocation m_Location = null;

        /// <summary>
        /// Together with Location, matched against the visit ID given to JournalState.UnlockByVisit
        /// to decide which entries unlock.
        /// </summary>
        [SerializeField] private int m_Visit = 0;

        [SerializeField] private Talker m_Opponent = null;

        [SerializeField] private Sprite m_Sketch = null;


        public string SaveID => m_SaveID;

        public string TitleID => string.IsNullOrWhiteSpace(m_TitleID) ? CharacterName : m_TitleID;

        public string SubTitleID => string.IsNullOrWhiteSpace(m_SubTitleID) ? LocationName : m_SubTitleID;

        public string DescriptionID => m_DescriptionID;

        public MapLocation Location => m_Location;

        public int Visit => m_Visit;

        public string LocationName => m_Location.Ref()?.DialogueName;

        public Talker Opponent => m_Opponent;

        public string CharacterName => m_Opponent.Ref()?.characterName;

        public Sprite Sketch => m_Sketch;
    }
}
