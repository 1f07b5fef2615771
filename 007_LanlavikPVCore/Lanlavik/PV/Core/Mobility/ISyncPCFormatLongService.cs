/*
 * Declares the PC format conversions in both directions between JSON and PC format, each for one
 * sync device history id and task queue id.
 */
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.Progiciel.Task;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Supply;
using Lanlavik.ServiceModel.Streaming;
using Lanlavik.PV.Core.List.Unit;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using System.Linq;

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Contrat du service SyncPCFormatLongService
    /// </summary>
    public interface ISyncPCFormatLongService
    {
        BusinessResult ConvertJsonToPCFormat(Guid syncDeviceHistoryId, Guid taskQueueId, SyncMobilityDirection jsonFileDirection, SyncMobilityDirection xmlFileDirection);

        /// <summary>
        /// Takes the two direction arguments in the opposite order from ConvertJsonToPCFormat, xml
        /// before json, plus an isDiffHarvestYearCompleteData flag.
        /// </summary>
        BusinessResult ConvertPCFormatToJson(Guid syncDeviceHistoryId, Guid taskQueueId, SyncMobilityDirection xmlFileDirection, SyncMobilityDirection jsonFileDirection, bool isDiffHarvestYearCompleteData);
    }
}
