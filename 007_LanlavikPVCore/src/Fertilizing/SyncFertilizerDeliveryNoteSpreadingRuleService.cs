using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Règles de synchronisation des bons de livraison d'épandage d'engrais.
    /// </summary>
    public class SyncFertilizerDeliveryNoteSpreadingRuleService : SyncRuleService<FertilizerDeliveryNoteSpreading, SyncFertilizerDeliveryNoteSpreadingMessageParameters>
    {
        /// <summary>
        /// Vérification des règles d'intégrités liées à la synchronisation des bons de livraison d'épandage d'engrais.
        /// </summary>
        /// <param name="fertilizerDeliveryNoteSpreadings">Bons de livraison d'épandage d'engrais à controller.</param>
        public static BusinessResult CheckLinkedData(FertilizerDeliveryNoteSpreadingCollection fertilizerDeliveryNoteSpreadings)
        {
            // Throws on a null collection, but an empty one passes through and simply yields no
            // violations.
            ParameterHelper.CheckNullParameter(fertilizerDeliveryNoteSpreadings, "fertilizerDeliveryNoteSpreadings");

            BusinessResult businessResult = new BusinessResult();

            SyncFertilizerDeliveryNoteSpreadingRuleService syncFertilizerDeliveryNoteSpreadingRuleService = new SyncFertilizerDeliveryNoteSpreadingRuleService();
            
            //Vérification que la culture du bon d'épandage de la fertilisation existe
            FertilizerDeliveryNoteSpreadingCollection updatedFertilizerDeliveryNoteSpreadings = new FertilizerDeliveryNoteSpreadingCollection(fertilizerDeliveryNoteSpreadings.Where(item => !GuidHelper.IsNullOrEmpty(item.CropId)));
            
            // Only spreadings with a crop set are checked, so a spreading without a crop is never
            // reported as pointing to a deleted crop.
            businessResult.Merge(syncFertilizerDeliveryNoteSpreadingRuleService.CheckExistingData(updatedFertilizerDeliveryNoteSpreadings, fertilizerDeliveryNoteSpreading => fertilizerDeliveryNoteSpreading.CropId, new SyncFertilizerDeliveryNoteSpreadingMessageParameters { MessageId = FertilizerDeliveryNoteMessages.DeletedCropFertilizerDeliveryNoteSpreadingSyncMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, CTDef.Crop, CropCTDef.CropId));

            //Vérification que la parcelle du bon d'épandage de la fertilisation existe
            updatedFertilizerDeliveryNoteSpreadings = new FertilizerDeliveryNoteSpreadingCollection(fertilizerDeliveryNoteSpreadings.Where(item => !GuidHelper.IsNullOrEmpty(item.PlotId)));

            // The collection is rebuilt from the full input for each check, so a spreading missing
            // one reference is still checked on the others.
            businessResult.Merge(syncFertilizerDeliveryNoteSpreadingRuleService.CheckExistingData(updatedFertilizerDeliveryNoteSpreadings, fertilizerDeliveryNoteSpreading => fertilizerDeliveryNoteSpreading.PlotId, new SyncFertilizerDeliveryNoteSpreadingMessageParameters { MessageId = FertilizerDeliveryNoteMessages.DeletedPlotFertilizerDeliveryNoteSpreadingSyncMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, CTDef.Plot, PlotCTDef.Id));

            //Vérification que l'engrais du bon d'épandage de la fertilisation existe
            updatedFertilizerDeliveryNoteSpreadings = new FertilizerDeliveryNoteSpreadingCollection(fertilizerDeliveryNoteSpreadings.Where(item => !GuidHelper.IsNullOrEmpty(item.ZNTKindId)));

            // Each merge adds its violations to the same result, so one spreading can collect up
            // to three messages, one per missing crop, plot or buffer-zone kind.
            businessResult.Merge(syncFertilizerDeliveryNoteSpreadingRuleService.CheckExistingData(updatedFertilizerDeliveryNoteSpreadings, fertilizerDeliveryNoteSpreading => fertilizerDeliveryNoteSpreading.ZNTKindId, new SyncFertilizerDeliveryNoteSpreadingMessageParameters { MessageId = FertilizerDeliveryNoteMessages.DeletedZNTKindFertilizerDeliveryNoteSpreadingSyncMessage, ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, CTDef.ZNTKind, ZNTKindCTDef.ZNTKindId));

            return businessResult;
        }

        /// <summary>
        /// Récupère le message de synchronisation pour les bons de livraison d'épandage d'engrais.
        /// </summary>
        /// <param name="entity">Bons de livraison d'épandage d'engrais.</param>
        /// <param name="syncMessageParameters">Paramètres pour les messages de synchronisations des bons de livraison d'épandage d'engrais.</param>
        /// <param name="connect">Informations de connexion à la BDD</param>
        /// <param name="businessResult">"BusinessResult pour des exceptions à retourner.</param>
        protected override string GetSyncMessage(FertilizerDeliveryNoteSpreading entity, SyncFertilizerDeliveryNoteSpreadingMessageParameters syncMessageParameters, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(entity, "entity");
            ParameterHelper.CheckNullParameter(syncMessageParameters, "syncMessageParameters");
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, "MessageId");

            string syncMessage = string.Empty;
            object msgParams = entity.Id;

            // For any other error kind the inner message stays empty and only the outer format
            // below is applied.
            if (syncMessageParameters.ErrorKind == BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted)
            {
                syncMessage = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}", msgParams);
            }

            // The resource text is formatted once: the spreading Id is inserted into the
            // template's {0}. With template "X {0}" and Id g, the
            // result is "X g".
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), syncMessage);
        }
    }
}
