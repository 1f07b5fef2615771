/*
 * Decides, from the feature switch, the plot kind, the OAD kinds listed in PlotSettings and the
 * caller's right flags, whether each OAD phyto screen element is Hidden, ReadOnly or Enabled, and
 * builds the links these tools open. Most methods share one order: a disabled feature hides the
 * element first. Then, when no OAD kind is configured, the element is enabled only through
 * IsAMPWithOADMileosRight. The Valid methods take an already computed consult right, so callers
 * must compute that first. The class holds no state apart from the character constant used by
 * Encode.
 */
using System;
using System.Globalization;
using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public static class OADPhytoRule
    {
        /// <summary>
        /// Characters removed from farmer and organism names before they are escaped into the
        /// consent link.
        /// </summary>
        const string _forbiddenCharacters = @"'/\%#";

        /// <summary>
        /// Only the Atlas link is parameterised, so countryCode and languageCode are read, and must
        /// be non-null, only for that kind. Example: "FR" and "FR" give the path "/fr/fr_fr/login",
        /// because {0} is used twice.
        /// </summary>
        public static string GetUrl(OADPhytoKind kind, string countryCode, string languageCode)
        {
            switch (kind)
            {
                case OADPhytoKind.Avisio:
                    return "https://www.avizio.syngenta.fr/fongirisk/#/?securityKey=$&actifKey=1";
                case OADPhytoKind.Atlas:
                    return string.Format(CultureInfo.InvariantCulture, "https://fm.xarvio.com/{0}/{1}_{0}/login",
                        countryCode.ToLowerInvariant(), languageCode.ToLowerInvariant());
                case OADPhytoKind.Previlis:
                    return "https://gestion.meteus.fr/Arvalis/Show";
                case OADPhytoKind.Mileos:
                    return "";
                case OADPhytoKind.Unknown:
                default:
                    // Unknown and any kind without a case above throw rather than return a link.
                    throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
            }
        }

        /// <summary>
        /// A null pvPlotKind is unequal to both Customer and External, so it returns Hidden.
        /// </summary>
        public static RightType GetOADPhytoRightType(PVPlotKinds? pvPlotKind, bool isOADPhytoEnable, PlotSettings plotSettings, bool isExternalOrganism, bool hasOADMileosRightType)
        {
            if (!isOADPhytoEnable)
            {
                return RightType.Hidden;
            }

            if (pvPlotKind != PVPlotKinds.Customer && pvPlotKind != PVPlotKinds.External)
            {
                return RightType.Hidden;
            }

            // feature : aucun oad phyto n'est définit
            if (!plotSettings.OADPhytoKinds.Any())
            {
                if (IsAMPWithOADMileosRight(isExternalOrganism, hasOADMileosRightType))
                {
                    return RightType.Enabled;
                }

                return RightType.Hidden;
            }

            return RightType.Enabled;
        }

        /// <summary>
        /// Follows GetOADPhytoRightType without the plot-kind check.
        /// </summary>
        public static RightType GetOADPhytoButtonListRightType(bool isOADPhytoEnable, PlotSettings plotSettings, bool isExternalOrganism, bool hasOADMileosRightType)
        {
            if (!isOADPhytoEnable)
            {
                return RightType.Hidden;
            }
         
            // feature : aucun oad phyto n'est définit
            if (!plotSettings.OADPhytoKinds.Any())
            {
                if (IsAMPWithOADMileosRight(isExternalOrganism, hasOADMileosRightType))
                {
                    return RightType.Enabled;
                }

                return RightType.Hidden;
            }

            return RightType.Enabled;
        }

        /// <summary>
        /// Once at least one kind is configured, internal organisms are always Enabled. External
        /// organisms get ReadOnly only when every tool is unusable, and Enabled if any single one
        /// is usable. Example: external, Previlis right held and Previlis listed makes
        /// isPrevilisReadOnly false, so the result is Enabled.
        /// </summary>
        public static RightType GetOADPhytoLookupRightType(bool isOADPhytoEnable, PlotSettings plotSettings, bool isExternalOrganism, bool hasOADPhytoRightType, bool hasOADPrevilisRightType, bool hasOADRimproRightType, bool hasOADMileosRightType)
        {
            if (!isOADPhytoEnable)
            {
                return RightType.Hidden;
            }

            // feature : aucun oad phyto n'est définit
            if (!plotSettings.OADPhytoKinds.Any())
            {
                if (IsAMPWithOADMileosRight(isExternalOrganism, hasOADMileosRightType))
                {
                    return RightType.Enabled;
                }

                return RightType.Hidden;
            }

            if (!isExternalOrganism)
            {
                return RightType.Enabled;
            }

            bool isPrevilisReadOnly = IsOADReadOnly(hasOADPrevilisRightType, plotSettings, OADPhytoKind.Previlis);
            bool isRimproReadOnly = IsOADReadOnly(hasOADRimproRightType, plotSettings, OADPhytoKind.Rimpro);
            // Mileos depends only on the right, not on whether Mileos is in the configured kinds.
            bool isMileosReadOnly = !hasOADMileosRightType;
            
            if (isPrevilisReadOnly && isRimproReadOnly && isMileosReadOnly && IsPhytoReadOnly(hasOADPhytoRightType, plotSettings)) 
            {
                return RightType.ReadOnly;
            }

            return RightType.Enabled;
        }

        /// <summary>
        /// An OAD kind is read-only when the right is missing or the kind is not in the settings
        /// list.
        /// </summary>
        internal static bool IsOADReadOnly(bool hasRightType, PlotSettings plotSettings, OADPhytoKind oadPhytoKind)
        {
            return !hasRightType || !plotSettings.OADPhytoKinds.Contains(oadPhytoKind);
        }

        internal static bool IsPhytoReadOnly(bool hasOADPhytoRightType, PlotSettings plotSettings)
        {
            // One phyto right covers both Atlas and Avisio; the check is read-only if that right
            // is missing or neither kind is configured.
            return !hasOADPhytoRightType || (!plotSettings.OADPhytoKinds.Contains(OADPhytoKind.Atlas) && !plotSettings.OADPhytoKinds.Contains(OADPhytoKind.Avisio));
        }

        /// <summary>
        /// Unlike the Previlis and Atlas checks, Avisio consultation is hidden for external
        /// organisms before rights are looked at.
        /// </summary>
        public static RightType GetOADAvisioConsultRightType(PlotSettings plotSettings, bool isExternalOrganism, bool hasOADPhytoRightType)
        {
            if (isExternalOrganism)
            {
                return RightType.Hidden;
            }

            if (!hasOADPhytoRightType)
            {
                return RightType.Hidden;
            }

            if (!plotSettings.OADPhytoKinds.Contains(OADPhytoKind.Avisio))
            {
                return RightType.Hidden;
            }
            return RightType.Enabled;

        }
        public static RightType GetOADPrevilisConsultRightType(PlotSettings plotSettings, bool hasOADPhytoRightType)
        {
            if (!hasOADPhytoRightType)
            {
                return RightType.Hidden;
            }

            if (!plotSettings.OADPhytoKinds.Contains(OADPhytoKind.Previlis))
            {
                return RightType.Hidden;
            }

            return RightType.Enabled;
        }

        public static RightType GetOADAtlasConsultRightType(PlotSettings plotSettings, bool hasOADPhytoRightType)
        {
            if (!hasOADPhytoRightType)
            {
                return RightType.Hidden;
            }

            if (!plotSettings.OADPhytoKinds.Contains(OADPhytoKind.Atlas))
            {
                return RightType.Hidden;
            }
            return RightType.Enabled;
        }

        public static RightType GetOADRimproConsultRightType(PlotSettings plotSettings, bool hasOADRimproRightType)
        {
            if (!hasOADRimproRightType)
            {
                return RightType.Hidden;
            }

            if (!plotSettings.OADPhytoKinds.Contains(OADPhytoKind.Rimpro))
            {
                return RightType.Hidden;
            }

            return RightType.Enabled;
        }

        /// <summary>
        /// Customer mobility mode hides the element before any right is checked. Because the Mileos
        /// right is known to be held by the time the fallback runs, that fallback reduces to
        /// whether the organism is external.
        /// </summary>
        public static RightType GetOADMileosConsultRightType(PlotSettings plotSettings, bool hasOADMileosRightType, OrganismMobilityMode organismMobilityMode, bool isExternalOrganism)
        {
            if (organismMobilityMode == OrganismMobilityMode.Customer)
            {
                return RightType.Hidden;
            }

            if (!hasOADMileosRightType)
            {
                return RightType.Hidden;
            }

            // feature : rechercher OAD
            if (!plotSettings.OADPhytoKinds.Contains(OADPhytoKind.Mileos))
            {
                if (IsAMPWithOADMileosRight(isExternalOrganism, hasOADMileosRightType))
                {
                    return RightType.Enabled;
                }

                return RightType.Hidden;
            }

            return RightType.Enabled;
        }

        /// <summary>
        /// External organisms never validate; for internal ones the result simply follows the
        /// consult right passed in.
        /// </summary>
        public static RightType GetOADAtlasValidRightType(bool isExternalOrganism, RightType oadAtlasConsultRightType)
        {
            if (isExternalOrganism)
            {
                return RightType.Hidden;
            }

            return oadAtlasConsultRightType;
        }

        public static RightType GetOADAvisioValidRightType(bool isExternalOrganism, RightType oadAvisioConsultRightType)
        {
            if (isExternalOrganism)
            {
                return RightType.Hidden;
            }

            return oadAvisioConsultRightType;
        }

        /// <summary>
        /// Enabled only when the feature is on, no OAD kind is configured and the solution's
        /// customer kind is Mater. This is the opposite kind-list condition from the other methods.
        /// </summary>
        public static RightType GetOADPortailRightType(bool isOADPhytoEnable, PlotSettings plotSettings, CustomerKind solutionCustomerKind)
        {
            if (!isOADPhytoEnable)
            {
                return RightType.Hidden;
            }

            // feature : AMP
            if (plotSettings.OADPhytoKinds.Any())
            {
                return RightType.Hidden;
            }

            // entité : AMT
            if (solutionCustomerKind != CustomerKind.Mater)
            {
                return RightType.Hidden;
            }

            return RightType.Enabled;
        }

        // fonctionnalité AMP avec droit OAD Mileos
        public static bool IsAMPWithOADMileosRight(bool isExternalOrganism, bool hasOADMileosRightType)
        {
            return isExternalOrganism && hasOADMileosRightType;
        }

        /// <summary>
        /// Both names go through Encode; a null or empty name leaves its query parameter empty.
        /// </summary>
        public static string GetSpecializedTechnicianUrl(string farmer, string organism)
        {
            var agri = Encode(farmer);
            var client = Encode(organism);

            return $"https://www.visiofarm.fr/#/consentement/compte?service=MILDIOU&agri={agri}&operateur=40&client={client}";
        }

        /// <summary>
        /// Each forbidden character is removed before escaping. Doing it after escaping would strip
        /// the '%' of the escape sequences. Example: "A &amp; B/C" becomes "A &amp; BC" and then
        /// "A%20%26%20BC".
        /// </summary>
        private static string Encode(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var forbiddenCharacters = _forbiddenCharacters;

            for (var i = 0; i < forbiddenCharacters.Length; i++)
            {
                var character = forbiddenCharacters[i];

                value = value.Replace(character.ToString(), string.Empty);
            }

            return Uri.EscapeDataString(value);
        }
    }
}
