/*
 * Service entry point for the asynchronous printing settings. Except for LoadParameters, each
 * method forwards to AsyncPrintingSettingsDalService with a null connect.
 */
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Progiciel.Task;
using Lanlavik.PV.Common.Settings;
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.Printing.Document;
using Lanlavik.Data.Task;
using Lanlavik.Data.Internal;

namespace Lanlavik.PV.Core.Printing.DocumentCategory
{
    public class AsyncPrintingSettingsService : IAsyncPrintingSettingsService, IServiceBase
    {
        /// <summary>
        /// Goes from a queue entry to its scheduled task, then to the settings row through Load,
        /// then to the documents of the settings' document category. The documents are attached
        /// only when every step succeeded.
        /// </summary>
        public BusinessResult<AsyncPrintingSettings> LoadParameters(Guid taskQueueId)
        {
            var result = new BusinessResult<AsyncPrintingSettings>();
            var scheduledTaskSettingsLoadResult = new TaskManagerService().GetAssociatedScheduledTask(ServiceContext.Current.DomainId, taskQueueId);
            result.Merge(scheduledTaskSettingsLoadResult);
            // Stops whenever the lookup gave no task, so a result with violations but
            // a value still goes on.
            if (scheduledTaskSettingsLoadResult.Value is null)
            {
                return result;
            }
            // Reassigning result keeps only the Load outcome, so violations merged from the task
            // lookup are not carried forward.
            result = AsyncPrintingSettingsDalService.Load(null, null, scheduledTaskSettingsLoadResult.Value.Id, null);
            if (result.Value is null)
            {
                return result;
            }
            var documentCollectionResult = DocumentCategoryDalService.LoadDocumentsFromDocumentCategory(result.Value.DocumentCategoryId, null, FilterInfoLevels.All);
            result.Merge(documentCollectionResult);
            if (!result.IsSuccess)
            {
                return result;
            }

            result.Value.Documents = documentCollectionResult.Value;
            return result;
        }

        /// <summary>
        /// Met à jour la dernière exécution à la date du jour.
        /// </summary>
        /// <param name="asyncPrintingSettingsId">Identifiant du paramétrage des éditions asynchrones.</param>
        public BusinessResult<DateTime> UpdateLastSucceededExecution(Guid asyncPrintingSettingsId)
        {
            return AsyncPrintingSettingsDalService.UpdateLastSucceededExecution(asyncPrintingSettingsId, null);
        }

        /// <summary>
        /// Expects a UTC time such as the one returned by UpdateLastSucceededExecution.
        /// </summary>
        public BusinessResult<List<Guid>> GetFarmIdsToReport(DateTime lastSucceededExecution)
        {
            return AsyncPrintingSettingsDalService.GetFarmIdsToReport(lastSucceededExecution, null);
        }

        public BusinessResult Add(AsyncPrintingSettings asyncPrintingSettings)
        {
            return AsyncPrintingSettingsDalService.Add(asyncPrintingSettings, null);
        }
    }
}
