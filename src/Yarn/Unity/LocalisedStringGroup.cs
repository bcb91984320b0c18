/*
 * Pairs a language with the text assets holding its strings, serializable for editing in the
 * inspector.
 */
using UnityEngine;

namespace Yarn.Unity
{
    [System.Serializable]
    public class LocalisedStringGroup
    {
        public SystemLanguage language;
        public TextAsset[] stringFiles;
    }
}
