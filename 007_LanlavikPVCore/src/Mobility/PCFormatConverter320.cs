using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Implementation de base du convertisseur du format de sauvegarde
    /// </summary>
    [PCFormatVersionAttribute("3.20.0")]
    public class PCFormatConverter320 : PCFormatConverterBase
    {
        /// <summary>
        /// Liste des concepts synchronisés
        /// </summary>
        public override List<SyncConcept> SyncConcepts
        {
            // A new list is built on every read, so callers can change it without affecting other
            // callers.
            get
            {
                return new List<SyncConcept>() {
                    SyncConcept.EtatCultureRecolte,
                    SyncConcept.Produit,
                    SyncConcept.JournalProduitSave,
                    SyncConcept.ParcelleGuideline,
                    SyncConcept.ParcelleDocument,
                    SyncConcept.ParcelleTag,
                    SyncConcept.AchatProduit
                };
            }
        }

        /// <summary>
        /// Renvoie la version précédent
        /// </summary>
        public override PCFormatConverterBase PreviousConverter
        {
            // Links 3.20 to 3.10, so data written in 3.10 is converted one step up to 3.20.
            get
            {
                // version 3.10
                return new PCFormatConverter310();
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
            // A pass-through step: 3.10 data needs no rewrite to become 3.20 data.
            return new BusinessResult<string>() { Value = data };
        }
    }
}
