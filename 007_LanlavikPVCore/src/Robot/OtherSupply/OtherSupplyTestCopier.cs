/*
 * Copies existing other supplies within the given farm groups. It loads them with threshold checks
 * off and with specific, description and history data, keeps a Count-sized selection, gives each a
 * new Guid and a numbered name, and inserts them. The load and insert results are merged into BR,
 * and CopiedIds is filled only when BR stays successful. The copied/requested count is logged only
 * when the load succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Lanlavik.PV.Core.Supply.OtherSupply;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Core.Robot.Log;
using System.Globalization;

namespace Lanlavik.PV.Core.Robot.OtherSupply
{
    public class OtherSupplyTestCopier
    {
        #region Variables

        private readonly List<Guid> _copiedIds = new List<Guid>();

        #endregion

        #region Properties

        public Lanlavik.Data.BusinessResult BR { get; set; }

        public List<Guid> FarmGroupIds { get; } = new List<Guid>();

        public Int32 Count { get; set; } = -1;

        public List<Guid> CopiedIds => _copiedIds;
        public ILogger Logger { get; set; }

        #endregion
        public void Execute()
        {
            if (Count <= 0) throw new InvalidOperationException("Count should be stricly positive.");

            var otherSupplyManager = new OtherSupplyDalService();
            var otherSupplyFilter = new OtherSupplyFilter();
            otherSupplyFilter.RespectThreshold = false;
            otherSupplyFilter.DefaultFilterSettings = new Common.Settings.DefaultFilterSettings();
            // The filter holds the FarmGroupIds list itself, so it uses whatever ids the caller
            // added before Execute.
            otherSupplyFilter.DefaultFilterSettings.FarmGroupIds = FarmGroupIds;
            otherSupplyFilter.InfoLevels = OtherSupplyInfoLevels.Specific | OtherSupplyInfoLevels.SupplyDescription | OtherSupplyInfoLevels.History | OtherSupplyInfoLevels.HistoryView;

            var result = OtherSupplyDalService.LoadOtherSupplies(otherSupplyFilter);

            BR.Merge(result);

            if (BR.IsSuccess)
            {
                var otherSupplies = result.Value;
                otherSupplies = new OtherSupplyCollection(DataManipulatorHelper.GetEntities(otherSupplies.ToList(), Count));

                int sequence = 0;
                foreach (var otherSupply in otherSupplies)
                {
                    otherSupply.Id = Guid.NewGuid();
                    // The suffix is the copy's position in this run, so sources named A, B and C
                    // become A0, B1 and C2.
                    otherSupply.SupplyDescription.Name = otherSupply.SupplyDescription.Name + sequence.ToString();
                    ++sequence;
                }

                // The insert receives the same filter that was used for loading.
                BR.Merge(otherSupplyManager.AddOtherSupplies(otherSupplies, otherSupplyFilter));

                if (BR.IsSuccess)
                {
                    this._copiedIds.AddRange(otherSupplies.Select(item => item.Id));
                }

                Logger.Log(String.Format(CultureInfo.CurrentCulture, "DataManipulator - OtherSupply - Add : {0}/{1}", _copiedIds.Count, Count));
            }
        }
    }
}
