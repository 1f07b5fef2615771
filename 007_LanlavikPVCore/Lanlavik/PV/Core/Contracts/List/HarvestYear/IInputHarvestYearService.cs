/*
 * Declares harvest year operations: loading under default filter settings, add, update, delete, a
 * separate deletion check, and conversions between a harvest year Guid and its int year. Void
 * members report through an out BusinessResult, while lookups return a typed BusinessResult.
 */
using System.Linq;

namespace Lanlavik.PV.Core.Contracts.List.HarvestYear
{
    /// <summary>
    /// Contrat du service InputHarvestYearService
    /// </summary>
    public interface IInputHarvestYearService
    {
        Lanlavik.PV.Common.List.HarvestYear.HarvestYearCollection LoadHarvestYears(Lanlavik.PV.Common.Settings.DefaultFilterSettings defaultFilterSettings, out Lanlavik.Data.BusinessResult businessResult);

        Lanlavik.Data.BusinessResult<System.Nullable<System.Guid>> AddHarvestYear(Lanlavik.PV.Common.List.HarvestYear.HarvestYear harvestYear);

        void UpdateHarvestYear(Lanlavik.PV.Common.List.HarvestYear.HarvestYear harvestYear, out Lanlavik.Data.BusinessResult businessResult);

        void DeleteHarvestYears(System.Collections.Generic.List<System.Guid> harvestYearIds, out Lanlavik.Data.BusinessResult businessResult);

        /// <summary>
        /// Takes the same id list type as DeleteHarvestYears and reports only through its out
        /// BusinessResult.
        /// </summary>
        void CheckDeletingHarvestYears(System.Collections.Generic.List<System.Guid> harvestYearIds, out Lanlavik.Data.BusinessResult businessResult);

        /// <summary>
        /// The value in the result is a nullable Guid, so callers must handle the case where no id
        /// comes back.
        /// </summary>
        Lanlavik.Data.BusinessResult<System.Nullable<System.Guid>> GetNextHarvestYearId(System.Guid harvestYearId);

        Lanlavik.Data.BusinessResult<System.Guid> GetHarvestYearIdFromYear(int year);

        Lanlavik.Data.BusinessResult<int> GetHarvestYear(System.Guid harvestYearId);
    }
}
