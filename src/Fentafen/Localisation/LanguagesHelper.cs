/*
 * Maps the Languages enum to string IDs and cultures through the Description attribute on each
 * enum member. All enumerates the members by reflection, and GetID reads a member's description.
 * FromID searches All for a matching description, and GetCultureInfo builds a specific culture
 * from the ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Fentafen.Localisation
{
    // ##################################################
    // ##################################################
    /// <summary>
    /// Helper utilities for the <see cref="Languages"/> enum.
    /// </summary>
    public static class LanguagesHelper
    {
        /// <summary>
        /// The order follows Enum.GetValues, which sorts members by their underlying value.
        /// </summary>
        public static IEnumerable<Languages> All => ((Languages[])Enum.GetValues(typeof(Languages))).OfType<Languages>();
        public static IEnumerable<Languages> AllExceptNone => All.Where(l => l != Languages.None);
        public static IEnumerable<Languages> AllForeign => All.Where(l => l != Languages.None && l != Languages.English);


        public static string GetID(Languages language)
        {
            // Reflects on the enum member's field; a member without a Description gives null.
            if (((DescriptionAttribute[])language.GetType().GetField(language.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false)) is DescriptionAttribute[] attributes && attributes.Any())
            {
                return attributes.First().Description;
            }

            return null;
        }

        public static Languages FromID(string languageID)
        {
            foreach (var language in All)
            {
                // A linear search. An unknown ID gives None, and a null ID matches the first
                // member without a Description.
                if (GetID(language) == languageID)
                {
                    return language;
                }
            }

            return Languages.None;
        }

        public static CultureInfo GetCultureInfo(Languages language)
        {
            var id = GetID(language);
            if (id != null)
            {
                // CreateSpecificCulture turns a neutral name into a specific culture and throws
                // CultureNotFoundException for a name it does not recognise.
                return CultureInfo.CreateSpecificCulture(id);
            }

            return null;
        }
    }
}
