using Lanlavik.PV.Common.Sync;
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Implementation de base du convertisseur du format de sauvegarde
    /// </summary>
    [PCFormatVersionAttribute("3.10.0")]
    public class PCFormatConverter310 : PCFormatConverterBase
    {
        /// <summary>
        /// Renvoie la version précédent
        /// </summary>
        public override PCFormatConverterBase PreviousConverter
        {
            // The first format in the chain; a null previous converter ends the recursion in
            // CanConvert and gives PreviousPCFormatVersion a default Version.
            get
            {
                // Première version
                return null;
            }
        }

        /// <summary>
        /// Converti les données du format précédent vers le format actuel
        /// </summary>
        /// <param name="data">données à converti</param>
        /// <param name="parameters">paramètres spécifiques</param>
        /// <returns>les données converties</returns>
        protected override BusinessResult<string> ConvertFromPreviousVersion(string data, object parameters)
        {
            // Returns the data unchanged; no format change is applied.
            return new BusinessResult<string>() { Value = data };
        }
    }
}
