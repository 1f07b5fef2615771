/*
 * Handles async printing settings: loads them by task queue id, adds new ones, records the last
 * successful execution time, and lists the farm ids to report since a given execution time.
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
    /// <summary>
    /// Contrat du service AsyncPrintingSettingsService
    /// </summary>
    public interface IAsyncPrintingSettingsService
    {
        BusinessResult<AsyncPrintingSettings> LoadParameters(Guid taskQueueId);

        BusinessResult<DateTime> UpdateLastSucceededExecution(Guid asyncPrintingSettingsId);

        BusinessResult<List<Guid>> GetFarmIdsToReport(DateTime lastSucceededExecution);

        BusinessResult Add(AsyncPrintingSettings asyncPrintingSettings);
    }
}
