/*
 * Holds the text for each localisation ID, read from text assets in the current language, and
 * picks fonts for that language. Loaders call LoadFiles and UnloadFiles, and m_LoadedFiles
 * reference-counts each asset. An asset's first load finds its per-language copy in Resources and
 * parses it either as tab-separated yarn lines or as ID = value lines into m_Localisations.
 * SetLanguage clears that table, reparses every loaded asset in the new language, then raises
 * LanguageChanged so callers can refresh through GetText and GetFont.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

namespace Fentafen.Localisation
{
    // ##################################################
    /// <summary>
    /// Stores localised text for text.
    /// </summary>
    [CreateAssetMenu(fileName = "Localisation Manager", menuName = "Localisation Manager")]
    public class LocalisationManager : ScriptableObject
    {
        /// --------------------------------------------------
        /// <summary>
        /// Data for localised fonts.
        /// </summary>
        [Serializable]
        private struct LocalisedFonts
        {
            /// <summary>
            /// The language for this font group.
            /// </summary>
            public Languages m_Language;

            /// <summary>
            /// The default font.
            /// </summary>
            public TMP_FontAsset m_DefaultFont;

            /// <summary>
            /// Collection of replacement fonts.
            /// </summary>
            public ReplacementFont[] m_Fonts;
        }


        /// --------------------------------------------------
        /// <summary>
        /// Data for a replacement font.
        /// </summary>
        [Serializable]
        private struct ReplacementFont
        {
            /// <summary>
            /// The original font asset to be replaced.
            /// </summary>
            public TMP_FontAsset m_Source;

            /// <summary>
            /// The font asset to be used instead of the source.
            /// </summary>
            public TMP_FontAsset m_Target;
        }


        /// --------------------------------------------------
        /// <summary>
        /// A single iteme of localised text.
        /// </summary>
        [Serializable]
        private struct LocalisationItem
        {
            /// <summary>
            /// The text asset that this item is defined in.
            /// </summary>
            public TextAsset m_File;

            /// <summary>
            /// The prefix for the item, can be null, empty or a single character
            /// </summary>
            public string m_Prefix;

            /// <summary>
            /// The localised item of text.
            /// </summary>
            public string m_Text;
        }


        // ##################################################
        // ##################################################
        private static LocalisationManager ms_Instance;
        private const string PATH = "Localisation Manager";

        /// <summary>
        /// List of localised fonts.
        /// </summary>
        [SerializeField] private LocalisedFonts[] m_Fonts = default;


        // ##################################################
        // ##################################################
        private readonly Dictionary<TextAsset, int> m_LoadedFiles = new();
        /// <summary>
        /// The ID-to-text table. Each entry records its source asset, so unloading can remove
        /// exactly that asset's entries.
        /// </summary>
        private readonly Dictionary<string, LocalisationItem> m_Localisations = new();

        /// <summary>
        /// Parses an ID, an optional '=', a value, and an optional trailing // comment. For
        /// example, 'TITLE = Hello // note' gives id 'TITLE' and value 'Hello '. The lazy value
        /// stops at the first '//', so any later text on the line is dropped.
        /// </summary>
        private readonly Regex m_Expression = new(@"^(?<id>[^\s=]+)?(\s*)(=)?(\s*)(?<value>.+?)?(?<comment>//.*?)?$", RegexOptions.Compiled);

        /// <summary>
        /// Exposed only through SupportedLanguages; it is not consulted when detecting, setting or
        /// loading a language.
        /// </summary>
        [SerializeField] private Languages[] m_SupportedLanguages =
        {
            Languages.English,
            Languages.French,
            Languages.Italian,
            Languages.German,
            Languages.Spanish,
            Languages.PortugueseBrazilian,
            Languages.Russian,
            Languages.Japanese,
            Languages.Korean,
            Languages.ChineseTraditional,
            Languages.ChineseSimplified,
        };

        /// <summary>
        /// None until Awake detects the system language. While it is None, GetText returns IDs and
        /// non-yarn files are read from the asset itself.
        /// </summary>
        private Languages m_CurrentLanguage = Languages.None;


        // ##################################################
        // ##################################################
        public void Awake()
        {
            // Fills in a language only when none is set, so a language that was already chosen is
            // kept.
            if (m_CurrentLanguage == Languages.None)
            {
                m_CurrentLanguage = DetectLanguage();
            }
        }


        // ##################################################
        // ##################################################
        /// --------------------------------------------------
        /// <summary>
        /// Event triggered when the language setting is changed.
        /// </summary>
        public event Action LanguageChanged = () => { };

        /// --------------------------------------------------
        /// <summary>
        /// The singleton instance.
        /// </summary>
        public static LocalisationManager Instance
        {
            get
            {
                if (ms_Instance == null)
                {
                    // Returns null when no asset with the PATH name is in a Resources folder, and
                    // retries on each access until one loads.
                    ms_Instance = Resources.Load<LocalisationManager>(PATH);
                }

                return ms_Instance;
            }
        }


        // ##################################################
        // ##################################################
        public IEnumerable<Languages> SupportedLanguages => m_SupportedLanguages;
        public Languages Language => m_CurrentLanguage;
        public string LanguageID => LanguagesHelper.GetID(m_CurrentLanguage);
        /// <summary>
        /// Null when the current language has no Description, since GetCultureInfo returns null
        /// then.
        /// </summary>
        public CultureInfo CultureInfo => LanguagesHelper.GetCultureInfo(m_CurrentLanguage);


        // ##################################################
        // ##################################################
        public void SetLanguage(Languages language)
        {
            // Setting the current language again does nothing: no reload and no event.
            if (language != m_CurrentLanguage)
            {
                Debug.Log($"[LocalisationManager] SetLanguage: {language}");

                m_CurrentLanguage = language;
                // Clearing first drops the old language's text, including IDs that the new
                // language's files lack.
                m_Localisations.Clear();

                foreach (var file in m_LoadedFiles.Keys)
                {
                    // false keeps the reference counts unchanged; only the text is reparsed.
                    LoadFile(file, false);
                }

                LogState();

                // Raised once, after all files have been reloaded.
                LanguageChanged();
            }
        }


        /// <summary>
        /// Loads the given files.
        /// </summary>
        public void LoadFiles(IEnumerable<TextAsset> files)
        {
            foreach (var file in files)
            {
                LoadFile(file, true);
            }

            LogState();

            // Raised even when every file was already loaded and nothing changed.
            LanguageChanged();
        }


        /// <summary>
        /// Unloads the given files.
        /// </summary>
        public void UnloadFiles(IEnumerable<TextAsset> files)
        {
            foreach (var file in files)
            {
                UnloadFile(file);
            }

            LogState();

            LanguageChanged();
        }


        // ##################################################
        // ##################################################
        /// --------------------------------------------------
        /// <summary>
        /// Try to retrieve the localised text for the given ID.
        /// </summary>
        public bool GetText(string id, out string prefix, out string text)
        {
            // A blank ID and an unknown ID both return false with null outputs.
            if (!string.IsNullOrWhiteSpace(id) && m_Localisations.TryGetValue(id, out var item))
            {
                // With no language, the ID itself is returned as the text, while the prefix still
                // comes from the loaded entry.
                if (m_CurrentLanguage == Languages.None)
                {
                    prefix = item.m_Prefix;
                    text = id;
                }
                else
                {
                    prefix = item.m_Prefix;
                    text = item.m_Text;
                }

                return true;
            }

            prefix = null;
            text = null;
            return false;
        }


        // ##################################################
        // ##################################################
        /// --------------------------------------------------
        /// <summary>
        /// Gets all localisation IDs that are available.
        /// </summary>
        public IEnumerable<string> GetIDs()
        {
            return m_Localisations.Keys;
        }


        // ##################################################
        // ##################################################
        public TMP_FontAsset GetFont(TMP_FontAsset original)
        {
            // FirstOrDefault on a struct array yields an all-default struct when no entry matches
            // the language. Both fields are then null, so the original font is returned.
            var localisedFonts = m_Fonts.FirstOrDefault(f => f.m_Language == m_CurrentLanguage);
            if (localisedFonts.m_Fonts != null)
            {
                // The same default-struct rule applies: with no matching source, m_Target is null
                // and the language's default font is used instead.
                var replacement = localisedFonts.m_Fonts.FirstOrDefault(f => f.m_Source == original);
                if (replacement.m_Target != null)
                {
                    return replacement.m_Target;
                }
            }

            // The order of preference is a specific replacement, then the language's default font,
            // then the original font.
            if (localisedFonts.m_DefaultFont != null)
            {
                return localisedFonts.m_DefaultFont;
            }

            return original;
        }


        // ##################################################
        // ##################################################
        private void LoadFile(TextAsset file, bool incRefCount)
        {
            if (file == null)
            {
                return;
            }

            if (incRefCount)
            {
                // A repeat load only raises the count; an asset is parsed only on its first load.
                if (m_LoadedFiles.TryGetValue(file, out var count))
                {
                    m_LoadedFiles[file] = count + 1;
                    return;
                }

                m_LoadedFiles.Add(file, 1);
            }

            // Falls back to the English ID when the current language has none.
            var languageID = LanguageID ?? LanguagesHelper.GetID(Languages.English);
            // With no language, the asset is parsed as given. Otherwise its translation is loaded
            // from Resources, from the folder named by the language ID, under a name made of the
            // ID, a dot and the asset's name.
            var asset = Language == Languages.None
                ? file
                : Resources.Load<TextAsset>($"{languageID}/{languageID}.{file.name}");

            if (asset != null)
            {
                // Empty lines are dropped. With CRLF line endings, a carriage return stays at the
                // end of each line, and the later Trim calls remove it.
                var lines = asset.text.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                // The parser is chosen by the original asset's name, not by the loaded
                // translation's name.
                if (file.name.ToLowerInvariant().EndsWith(".yarn"))
                {
                    LoadYarnFile(file, lines);
                }
                else
                {
                    LoadNonYarnFile(file, lines);
                }
            }
            else
            {
                // The reference count stays raised even when the translation is missing, so a
                // later UnloadFile still balances it.
                Debug.LogError($"[LocalisationManager] Unable to load file: {file.name} | {Language}", this);
            }
        }


        private void LoadYarnFile(TextAsset file, string[] lines)
        {
            // Ignore yarn files when no language is selected.
            if (Language == Languages.None)
            {
                // With no language, the asset loaded is the yarn source itself rather than a
                // translation table, so nothing is added.
                return;
            }

            // Yarn lines.
            foreach (var line in lines)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    var splits = line.Split('\t');
                    // Two columns are ID and text; three are ID, prefix and text. For example,
                    // 'line:12', 'Guard', 'Halt!' stores prefix 'Guard' and text 'Halt!'. Lines
                    // with any other number of columns are skipped without a warning.
                    if (splits.Length == 2 || splits.Length == 3)
                    {
                        var isCharacterLine = splits.Length == 3;

                        var id = splits[0].Trim();
                        var prefix = isCharacterLine ? splits[1].Trim() : null;
                        var text = isCharacterLine ? splits[2].Trim() : splits[1].Trim();
                        AddValue(file, id, prefix, text);
                    }
                }
            }
        }


        private void LoadNonYarnFile(TextAsset file, string[] lines)
        {
            // Non-yarn lines.
            foreach (var line in lines)
            {
                // Lines that start with // are whole-line comments.
                if (!string.IsNullOrWhiteSpace(line) && !line.StartsWith("//"))
                {
                    var match = m_Expression.Match(line);
                    if (match.Success)
                    {
                        // Groups that did not match give empty strings, so a line with no '=',
                        // such as 'TITLE', stores the ID 'TITLE' with empty text.
                        var id = match.Groups["id"].Value.Trim();
                        var text = match.Groups["value"].Value.Trim();
                        AddValue(file, id, null, text);
                    }
                }
            }
        }


        private void AddValue(TextAsset file, string id, string prefix, string text)
        {
            // Turns the two-character sequences backslash-n and backslash-t into real newline and
            // tab characters, before untokenising.
            text = text.Replace("\\n", "\n");
            text = text.Replace("\\t", "\t");
            text = TextTokens.Untokenise(text);

            // A duplicate is reported, but the later value replaces the earlier one, and the
            // entry's file becomes the later asset.
            if (m_Localisations.ContainsKey(id))
            {
                Debug.LogWarning($"[LocalisationManager] Duplicate key '{id}' in file '{file.name}'.", this);
            }

            m_Localisations[id] = new LocalisationItem()
            {
                m_File = file,
                m_Prefix = prefix,
                m_Text = text
            };
        }


        private void UnloadFile(TextAsset file)
        {
            if (file == null)
            {
                return;
            }

            // Unloading an asset that was never loaded does nothing.
            if (m_LoadedFiles.TryGetValue(file, out var count))
            {
                // Other references remain, so the asset's text stays loaded.
                if (count > 1)
                {
                    m_LoadedFiles[file] = count - 1;
                }
                else
                {
                    m_LoadedFiles.Remove(file);

                    // The keys are collected into a list first, because removing from a dictionary
                    // while enumerating it throws. Only entries whose recorded file is this asset
                    // are removed, so a key that a later asset redefined survives.
                    var keys = m_Localisations.Where(kv => kv.Value.m_File == file).Select(kv => kv.Key).ToList();
                    foreach (var key in keys)
                    {
                        m_Localisations.Remove(key);
                    }
                }
            }
        }


        // ##################################################
        // ##################################################
        private static Languages DetectLanguage()
        {
            // We don't support explicit region codes (I.e. zh-CN), so we get the system language instead.
            return Application.systemLanguage switch
            {
                SystemLanguage.French => Languages.French,
                SystemLanguage.Italian => Languages.Italian,
                SystemLanguage.German => Languages.German,
                SystemLanguage.Spanish => Languages.Spanish,
                SystemLanguage.Portuguese => Languages.PortugueseBrazilian,
                SystemLanguage.Russian => Languages.Russian,
                SystemLanguage.Japanese => Languages.Japanese,
                SystemLanguage.Korean => Languages.Korean,
                SystemLanguage.ChineseTraditional => Languages.ChineseTraditional,
                SystemLanguage.ChineseSimplified => Languages.ChineseSimplified,
                _ => Languages.English,
            };
        }


        // ##################################################
        // ##################################################
        private void LogState()
        {
        }
    }
}
