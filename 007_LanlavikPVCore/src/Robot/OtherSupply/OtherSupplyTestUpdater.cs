/*
 * Re-saves existing other supplies within the farm groups in FarmGroupIds. It loads them with
 * specific and description data and threshold checks off, removes those in ExcludedIds, keeps the
 * first Count, and sends them unchanged to the update call with the same filter. The load and
 * update results are merged into BR, and UpdatedIds grows only when BR stays successful. Nothing
 * is logged if the load leaves BR unsuccessful.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Core.Supply.OtherSupply;
using Lanlavik.PV.Core.Robot.Log;
using System.Globalization;

namespace Lanlavik.PV.Core.Robot.OtherSupply
{
    public sealed class OtherSupplyTestUpdater
    {
        #region Variables

        private readonly List<Guid> _updatedIds = new List<Guid>();

        #endregion

        #region Properties

        public Lanlavik.Data.BusinessResult BR { get; set; }

        public ILogger Logger { get; set; }

        public List<Guid> FarmGroupIds { get; } = new List<Guid>();

        public List<Guid> ExcludedIds { get; } = new List<Guid>();

        public Int32 Count { get; set; } = -1;

        public List<Guid> UpdatedIds => _updatedIds;

        #endregion
        public void Execute()
        {
            // Count starts at -1, so a caller must set it to 1 or more before calling Execute.
            if (Count <= 0) throw new InvalidOperationException("Count should be stricly positive.");

            var otherSupplyManager = new OtherSupplyDalService();

            var otherSupplyFilter = new OtherSupplyFilter();
            otherSupplyFilter.RespectThreshold = false;
            otherSupplyFilter.DefaultFilterSettings = new Common.Settings.DefaultFilterSettings();
            otherSupplyFilter.DefaultFilterSettings.FarmGroupIds = FarmGroupIds;
            otherSupplyFilter.InfoLevels = OtherSupplyInfoLevels.Specific | OtherSupplyInfoLevels.SupplyDescription;

            var result = OtherSupplyDalService.LoadOtherSupplies(otherSupplyFilter);
            BR.Merge(result);

            if (BR.IsSuccess)
            {
                var otherSupplies = result.Value;

                otherSupplies.RemoveAll(item => ExcludedIds.Contains(item.Id));

                // With 6 loaded, 2 excluded and Count 3, the first three of the remaining four are
                // kept.
                if (otherSupplies.Count > Count) otherSupplies = new OtherSupplyCollection(otherSupplies.Take(Count));

                // InfoLevels is set again, to the same value used for loading, before the update.
                otherSupplyFilter.InfoLevels = OtherSupplyInfoLevels.Specific | OtherSupplyInfoLevels.SupplyDescription;

                BR.Merge(otherSupplyManager.UpdateOtherSupplies(otherSupplies, otherSupplyFilter));

                if (BR.IsSuccess) UpdatedIds.AddRange(otherSupplies.Select(item => item.Id));

                Logger.Log(String.Format(CultureInfo.CurrentCulture, "DataManipulator - OtherSupply - Update : {0}/{1}", UpdatedIds.Count, Count));
            }
        }
    }
}
