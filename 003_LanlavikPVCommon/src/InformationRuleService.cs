using System;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// service d'acquisition des règles
    /// règles généralistes
    /// </summary>
    public static class InformationRuleService
    {
        /// <summary>
        /// retourne l'activité en cours
        /// </summary>
        public static string GetActivity()
        {
            // Without an installed licence there is no activity, so the same "<Vide>" marker as
            // the ambiguous case is returned.
            if (ServiceContext.Current.InstalledLicence == null)
            {
                return ("<Vide>");
            }

            ActivityCollection activities = ServiceContext.Current.InstalledLicence.Activities;
            // Only exactly one activity counts as the current one; zero or several activities both
            // give "<Vide>".
            if (activities.Count != 1)
            {
                return ("<Vide>");
            }

            return activities[0].Code;
        }

        /// <summary>
        /// indique si l'activité est Viti
        /// </summary>
        public static bool IsViti()
        {
            // Ordinal comparison, so the code must match the Viti string exactly, case included;
            // "<Vide>" never matches.
            return (string.Equals(GetActivity(), EnumHelperPV.StringValueOf(ActivityKinds.Viti), StringComparison.Ordinal));
        }
    }
}
