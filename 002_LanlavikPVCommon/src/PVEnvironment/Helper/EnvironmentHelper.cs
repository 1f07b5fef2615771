using Lanlavik.Progiciel.Configuration;

namespace Lanlavik.PV.Common.PVEnvironment.Helper
{
    /// <summary>
    /// Renvoi des informations sur l'environnement d'exécution
    /// </summary>
    public static class EnvironmentHelper
    {
        /// <summary>
        /// vérifie s'il faut utiliser les webservices des démos
        /// </summary>
        public static bool UseDemoServices
        {
            get
            {
                // A missing command-line value counts as false.
                if (CommandLineParameters.Default.Test.UseDemoServices.HasValue)
                {
                    return CommandLineParameters.Default.Test.UseDemoServices.Value;
                }
                return false;
            }
        }

        /// <summary>
        /// Récupère le nom de l'environnement d'exécution
        /// avec comme valeur possible
        /// - PROD
        /// - PREPROD
        /// - TEST
        /// </summary>
        public static string RuntimeEnvironment
        {
            get
            {
                // Never returns null. A missing or empty value gives an empty string, so the
                // checks below can call Equals without a null check.
                string currentEnvironment = CommandLineParameters.Default.Test.RuntimeEnvironment;
                if (!string.IsNullOrEmpty(currentEnvironment))
                {
                    return currentEnvironment;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Informe si on est sur l'environnement de prod
        /// </summary>
        public static bool IsProdEnvironment
        {
            get
            {
                // The comparison ignores case. An empty or unknown value makes all three
                // environment checks false.
                return RuntimeEnvironment.Equals("PROD", System.StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Informe si on est sur l'environnement de pré-prod
        /// </summary>
        public static bool IsPreProdEnvironment
        {
            get
            {
                return RuntimeEnvironment.Equals("PREPROD", System.StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Informe si on est sur l'environnement de test
        /// </summary>
        public static bool IsTestEnvironment
        {
            get
            {
                return RuntimeEnvironment.Equals("TEST", System.StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
