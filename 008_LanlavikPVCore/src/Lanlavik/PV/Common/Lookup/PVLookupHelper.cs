using System;

namespace Lanlavik.PV.Common.Lookup
{
    /// <summary>
    /// Display values shared by the lookups of the lists: the colour, font style and weight
    /// with which a row shows whether it is a referential entry, visible, or used, and whether
    /// a lookup on the national entries keeps its filter.
    /// </summary>
    public static class PVLookupHelper
    {
        private const string LocalForeground = "Black";
        private const string ReferentialForeground = "Blue";
        private const string HiddenForeground = "Gray";

        /// <summary>
        /// Colour of a row: gray when the entry is hidden, blue when it comes from the
        /// referential, black for a local entry. A null flag counts as 0.
        /// </summary>
        public static string GetForeground(short? isReferential, short? isVisible)
        {
            return GetForeground(isReferential.GetValueOrDefault() != 0, isVisible == null || isVisible.Value != 0);
        }

        /// <summary>
        /// Colour of a row, from the flags in their boolean form (see the short form).
        /// </summary>
        public static string GetForeground(bool? isReferential, bool? isVisible)
        {
            if (isVisible == false)
                return HiddenForeground;
            return isReferential == true ? ReferentialForeground : LocalForeground;
        }

        /// <summary>
        /// Font style of a row: italic for a referential entry, normal otherwise.
        /// </summary>
        public static string GetReferentialFontStyle(short? isReferential)
        {
            return GetReferentialFontStyle(isReferential.GetValueOrDefault() != 0);
        }

        /// <summary>
        /// Font style of a row, from the flag in its boolean form.
        /// </summary>
        public static string GetReferentialFontStyle(bool? isReferential)
        {
            return isReferential == true ? "Italic" : "Normal";
        }

        /// <summary>
        /// Font weight of a row: bold for an entry in use, normal otherwise.
        /// </summary>
        public static string GetUsedFontWeight(bool? isUsed)
        {
            return isUsed == true ? "Bold" : "Normal";
        }

        /// <summary>
        /// Font weight of a row, from the flag in its short form.
        /// </summary>
        public static string GetUsedFontWeight(short? isUsed)
        {
            return GetUsedFontWeight(isUsed.GetValueOrDefault() != 0);
        }

        /// <summary>
        /// Whether the lookup on the national entries opened for an item keeps its filter: only
        /// while the item is linked to no national entry yet; once one is chosen, the filter is
        /// off so that the chosen entry stays in the list.
        /// </summary>
        public static bool GetIsFilterEnable(object item, Guid? nationalId)
        {
            return item != null && (nationalId == null || nationalId.Value == Guid.Empty);
        }

        /// <summary>
        /// The same, for an item linked to its national entry by a code (a city): the filter is kept only while no
        /// code is chosen.
        /// </summary>
        public static bool GetIsFilterEnable(object item, string nationalId)
        {
            return item != null && string.IsNullOrEmpty(nationalId);
        }
    }
}
