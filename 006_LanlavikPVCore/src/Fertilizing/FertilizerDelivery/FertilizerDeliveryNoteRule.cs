using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Common.Settings;
using System;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing.FertilizerDelivery
{
    public static class FertilizerDeliveryNoteRule
    {
        /// <summary>
        /// Vérifie que les champs obligatoires de l'entité fertilizer delivery note sont bien remplis
        /// </summary>
        /// <param name="fertilizerDeliveryNote">Bon de livraison d'engrais</param>
        /// <returns>Le résultat de la vérification (OK ou liste des erreurs)</returns>
        public static BusinessResult CheckFertilizerDeliveryNoteRequiredFields(FertilizerDeliveryNote fertilizerDeliveryNote)
        {
            // Every missing field adds its own error, so one call can report all three at once
            // rather than stopping at the first.
            BusinessResult result = new BusinessResult();

            // groupe d'exploitations
            if (GuidHelper.IsNullOrEmpty(fertilizerDeliveryNote.FarmGroupId))
            {
                result.AddError(() => fertilizerDeliveryNote.FarmGroupId, BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.FertilizerDelivery.Message.DataFarmGroupIdRequired");
            }

            // bénificiaire
            if (GuidHelper.IsNullOrEmpty(fertilizerDeliveryNote.ReceiverId))
            {
                result.AddError(() => fertilizerDeliveryNote.ReceiverId, BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.FertilizerDelivery.Message.DataReceiverIdRequired");
            }

            // producteur
            if (GuidHelper.IsNullOrEmpty(fertilizerDeliveryNote.ProducerId))
            {
                result.AddError(() => fertilizerDeliveryNote.ProducerId, BusinessErrorKindsPV.FieldRef.Required, "Core.Fertilizing.FertilizerDelivery.Message.DataProducerIdRequired");
            }

            return result;
        }

        /// <summary>
        /// Initialiser le bon de livraison d'engrais
        /// </summary>
        /// <param name="fertilizerDeliveryNote">Bon de livraison d'engrais</param>
        /// <param name="filter">Filtre par défaut</param>
        public static void InitializeFertilizerDeliveryNote(FertilizerDeliveryNote fertilizerDeliveryNote, DefaultFilterSettings filter)
        {
            // An empty code makes the note take today's date as its code.
            InitializeFertilizerDeliveryNote(fertilizerDeliveryNote, filter, string.Empty);
        }

        /// <summary>
        /// Initialiser le bon de livraison d'engrais
        /// </summary>
        /// <param name="fertilizerDeliveryNote">Bon de livraison d'engrais</param>
        /// <param name="filter">Filtre par défaut</param>
        /// <param name="code">Code du bon (date du jour si vide)</param>
        public static void InitializeFertilizerDeliveryNote(FertilizerDeliveryNote fertilizerDeliveryNote, DefaultFilterSettings filter, string code)
        {
            fertilizerDeliveryNote.Comment = string.Empty;
            fertilizerDeliveryNote.FertilizerId = null;

            fertilizerDeliveryNote.ProducerId = null;
            fertilizerDeliveryNote.ReceiverId = null;

            fertilizerDeliveryNote.DeliveryDate = DateTime.Now;

            // An existing identifier is kept, so reinitializing a note never changes its identity;
            // only a null or empty one gets a new Guid.
            if (GuidHelper.IsNullOrEmpty(fertilizerDeliveryNote.Id))
            {
                fertilizerDeliveryNote.Id = Guid.NewGuid();
            }

            // An empty harvest year in the filter leaves the note's existing harvest year
            // untouched instead of blanking it.
            if (!GuidHelper.IsNullOrEmpty(filter.HarvestYearId))
            {
                fertilizerDeliveryNote.HarvestYearId = filter.HarvestYearId;
            }

            if (EnumerableHelper.IsNullOrEmpty(code))
            {
                // The code comes from the local clock formatted with the invariant culture, so
                // today's note gets eight digits with no separators, e.g. 20240315 style yyyyMMdd,
                // whatever the user's culture is.
                fertilizerDeliveryNote.Code = DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            }
            else
            {
                fertilizerDeliveryNote.Code = code;
            }

            // The farm group is preset only when the filter holds exactly one; with none or
            // several it keeps its current value, and the required-field check reports it if that
            // value is empty.
            if (filter.FarmGroupIds.Count == 1)
            {
                fertilizerDeliveryNote.FarmGroupId = filter.FarmGroupIds.First();
            }

            // Afterwards the spreading list is never null and always empty, whether it was missing
            // or held entries.
            if (fertilizerDeliveryNote.SpreadingCollection == null)
            {
                fertilizerDeliveryNote.SpreadingCollection = new FertilizerDeliveryNoteSpreadingCollection();
            }
            else if (fertilizerDeliveryNote.SpreadingCollection.Any())
            {
                fertilizerDeliveryNote.SpreadingCollection.Clear();
            }
        }
    }
}
