// Stand-in for spine-unity: the inspector attributes that name Spine data (animations, skins, events, slots, attachments) in the editor; they only keep their arguments.
using UnityEngine;

namespace Spine.Unity
{
    public abstract class SpineAttributeBase : PropertyAttribute
    {
        public string dataField = "";
        public string startsWith = "";
        public bool includeNone = true;
    }

    public class SpineAnimation : SpineAttributeBase
    {
        public SpineAnimation(string startsWith = "", string dataField = "") { this.startsWith = startsWith; this.dataField = dataField; }
    }

    public class SpineSkin : SpineAttributeBase
    {
        public bool defaultAsEmptyString;
        public SpineSkin(string startsWith = "", string dataField = "", bool includeNone = true, bool defaultAsEmptyString = false)
        { this.startsWith = startsWith; this.dataField = dataField; this.includeNone = includeNone; this.defaultAsEmptyString = defaultAsEmptyString; }
    }

    public class SpineEvent : SpineAttributeBase
    {
        public SpineEvent(string startsWith = "", string dataField = "") { this.startsWith = startsWith; this.dataField = dataField; }
    }

    public class SpineSlot : SpineAttributeBase
    {
        public SpineSlot(string startsWith = "", string dataField = "") { this.startsWith = startsWith; this.dataField = dataField; }
    }

    public class SpineAttachment : SpineAttributeBase
    {
        public bool placeholdersOnly;
        public string slotField = "";
        public SpineAttachment(bool placeholdersOnly = true, string slotField = "", string dataField = "")
        { this.placeholdersOnly = placeholdersOnly; this.slotField = slotField; this.dataField = dataField; }
    }
}
