using Lanlavik.PV.Common.Sync;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Implementation de base du convertisseur du format de sauvegarde
    /// </summary>
    [PCFormatVersionAttribute("4.00.0")]
    public class PCFormatConverter400 : PCFormatConverterBase
    {
        /// <summary>
        /// Renvoie la version précédent
        /// </summary>
        public override PCFormatConverterBase PreviousConverter
        {
            get
            {
                // A new instance is created on each read; the base class reads this property
                // several times per call.
                return new PCFormatConverter320();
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
            // A pass-through step: 3.20 data is returned as is.
            return new BusinessResult<string>() { Value = data };
        }

        /// <summary>
        /// Liste des concepts synchronisés
        /// </summary>
        public override List<SyncConcept> SyncConcepts
        {
            get
            {
                // The concepts reported for 4.00; the list differs from the 3.20 list.
                return new List<SyncConcept>() { SyncConcept.ModuleIrrigation, SyncConcept.ParcelleTag, SyncConcept.ParcelleGuideline, SyncConcept.ParcelleDocument };
            }
        }
    }
}
