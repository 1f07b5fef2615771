using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Upgrade
{
    /// <summary>
    /// Regroupe les règles de gestion liées à la phase de mise à niveau de la base de données.
    /// </summary>
    public class UpgradeDatabaseRule
    {
        /// <summary>
        /// Renvoie le millésime d'une version de base de données (exemple : à partir de 2014 13, retourne 2014-2015).
        /// </summary>
        public static string GetCommercialVersionFromDatabaseVersion(string databaseVersion)
        {
            // Stays null when no known prefix matches, and callers receive that null.
            // databaseVersion must not be null, or StartsWith throws.
            string commercialVersionName = null;

            // The checks are independent ifs, not else-ifs. If several prefixes matched, the last
            // one would win. With the distinct prefixes used here at most one can match, for
            // example "25.03.1" gives the V2503 name.
            if (databaseVersion.StartsWith("25.02", System.StringComparison.OrdinalIgnoreCase))
            {
                commercialVersionName = ApplicationResources.Instance.GetString("Common.Upgrade.Versions.V2502");
            }
            if (databaseVersion.StartsWith("25.03", System.StringComparison.OrdinalIgnoreCase))
            {
                commercialVersionName = ApplicationResources.Instance.GetString("Common.Upgrade.Versions.V2503");
            }
            if (databaseVersion.StartsWith("25.04", System.StringComparison.OrdinalIgnoreCase))
            {
                commercialVersionName = ApplicationResources.Instance.GetString("Common.Upgrade.Versions.V2504");
            }
            if (databaseVersion.StartsWith("26.01", System.StringComparison.OrdinalIgnoreCase))
            {
                commercialVersionName = ApplicationResources.Instance.GetString("Common.Upgrade.Versions.V2601");
            }
            if (databaseVersion.StartsWith("26.02", System.StringComparison.OrdinalIgnoreCase))
            {
                commercialVersionName = ApplicationResources.Instance.GetString("Common.Upgrade.Versions.V2602");
            }

            return commercialVersionName;
        }

        /// <summary>
        /// Retourne le millesime complet à utiliser en base de données
        /// </summary>
        public static string NewMillesime()
        {
            // The year and version numbers are formatted with the invariant culture, so digits
            // stay stable. The result looks like "2025 v3" when GetYear returns 2025 and
            // GetYearVersion returns 3.
            return string.Format(CultureInfo.CurrentCulture, "{0} v{1}", 
                InformationHelper.GetYear().ToString(CultureInfo.InvariantCulture), 
                InformationHelper.GetYearVersion().ToString(CultureInfo.InvariantCulture));
        }
    }
}
