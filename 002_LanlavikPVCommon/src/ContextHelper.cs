using System;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Helper sur la création d'un contexte de test
    /// </summary>
    public static class ContextHelper
    {
        /// <summary>
        /// Permet de savoir si la configuration courante est au bon format
        /// </summary>
        /// <param name="value">La valeur de la config</param>
        /// <returns>True si la config courante est égale, false sinon</returns>
        public static bool IsCurrentConfigMatch(string value)
        {
            bool result = false;
            // Any failure, for example a null value at ToUpperInvariant, is swallowed and gives
            // false.
            try
            {
                string configApp = Environment.GetEnvironmentVariable("IP.Test.RuntimeEnvironment");
                // The comparison ignores case, so "test" and "TEST" both match
                // AvailableConfig.Test.
                result = !string.IsNullOrEmpty(configApp) && string.Equals(configApp.ToUpperInvariant(), value.ToUpperInvariant());
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Permet de savoir si on est en mode Test
        /// </summary>
        /// <returns>True si Mode test est vrai</returns>
        public static bool IsCurrentConfigTest()
        {
            return IsCurrentConfigMatch(AvailableConfig.Test);
        }
    }
}
