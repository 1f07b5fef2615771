using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Import options rules
    /// </summary>
    public static class ImportOptionRules
    {
        /// <summary>
        /// Check that if couple (Ferti, Multiplier) are selected.
        /// </summary>
        /// <param name="fertilizerId">id of fertilizer</param>
        /// <returns>true if (Ferti, Multiplier) are selected</returns>
        public static bool CheckSupplySelection(Guid fertilizerId)
        {
            // GuidHelper decides what counts as unset; any id it rejects makes the supply
            // selection invalid.
            if (GuidHelper.IsNullOrEmpty(fertilizerId))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check fertiliser element content
        /// </summary>
        /// <param name="nContent">n content</param>
        /// <param name="pContent">p content</param>
        /// <param name="kContent">k content</param>
        /// <returns>true if content is correct</returns>
        public static bool CheckFertiElementContent(string nContent, string pContent, string kContent)
        {
            // One non-empty element other than the literal "0" is enough; all three empty or "0"
            // gives false. The test is textual, so "0.0" or " 0" count as content.
            bool result = false;
            if (!String.IsNullOrEmpty(nContent) && !nContent.Equals("0"))
            {
                result = true;
            }
            if (!String.IsNullOrEmpty(pContent) && !pContent.Equals("0"))
            {
                result = true;
            }
            if (!String.IsNullOrEmpty(kContent) && !kContent.Equals("0"))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Check precoDose columns named 
        /// </summary>
        /// <param name="columnsName">list of columns name</param>
        /// <returns>true if at least one column named</returns>
        public static bool CheckPrecoDoseFileColumn(List<String> columnsName)
        {
            // A null list throws here; an empty list, or one holding only null or empty names,
            // returns false.
            foreach (string column in columnsName)
            {
                if (!String.IsNullOrEmpty(column))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if only one valid column can be selected
        /// </summary>
        /// <param name="dbfColumn">list of avalidable columns</param>
        /// <returns>true if valide column is found, false if no or many column is present</returns>
        public static string SelectOnlyOneDBFColumn(List<string> dbfColumn)
        {
            // Returns the column name rather than a flag: empty string means none or more than
            // one, so callers must test for empty, not for false. A single empty entry also yields
            // empty.
            string dbfColumnFound = string.Empty;
            if (dbfColumn != null && dbfColumn.Count == 1)
            {
                dbfColumnFound = dbfColumn[0];
            }
            return dbfColumnFound;
        }
    }
}
