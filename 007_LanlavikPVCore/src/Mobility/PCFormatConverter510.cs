using Lanlavik.PV.Common.Sync;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Implementation de base du convertisseur du format de sauvegarde
    /// </summary>
    [PCFormatVersionAttribute("5.10.0")]
    public class PCFormatConverter510 : PCFormatConverterBase
    {
        /// <summary>
        /// Renvoie la version précédente
        /// </summary>
        public override PCFormatConverterBase PreviousConverter
        {
            get
            {
                // Top of the chain shown: 5.10 links to 4.00, then to 3.20, then to 3.10.
                return new PCFormatConverter400();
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
            // A pass-through step from 4.00 data.
            return new BusinessResult<string>() { Value = data };
        }

        /// <summary>
        /// Liste des concepts synchronisés
        /// </summary>
        public override List<SyncConcept> SyncConcepts
        {
            get
            {
                // This format reports no synchronized concepts.
                return new List<SyncConcept>();
            }
        }
    }
}
