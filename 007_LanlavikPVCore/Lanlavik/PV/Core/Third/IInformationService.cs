/*
 * Declares two reads. The first gets title information for a harvest year, and the farm id is
 * nullable, so one farm is optional. The second gets the last sync date. Both return a typed
 * BusinessResult rather than using an out parameter.
 */
namespace Lanlavik.PV.Core.Third
{
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.List.HarvestYear;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Third;
    using Lanlavik.PV.Core.List.HarvestYear;
    using Lanlavik.PV.Core.Third.Farm;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Progiciel.Data.Authentication;
    using Lanlavik.Progiciel.ServiceModel;
    using Lanlavik.Rights;
    using System;

    /// <summary>Contract of the service InformationService.</summary>
    public interface IInformationService
    {
        BusinessResult<TitleInformations> GetInformation(Guid harvestYearId, Guid? farmId);

        BusinessResult<DateTime> GetLastSyncDate();
    }
}
