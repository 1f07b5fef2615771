/*
 * Re-saves existing operations without changing them. It loads all operations, removes those in
 * ExcludedIds, keeps the first Count in load order, and passes them to the update call. Ids are
 * added to UpdatedIds only when BR is still successful afterwards. The updated/requested count is
 * logged whenever Count was valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Robot.Log;
using System.Globalization;

namespace Lanlavik.PV.Core.Robot.Operation
{
    public sealed class OperationTestUpdater
    {
        #region Variables

        private readonly List<Guid> _updatedIds = new List<Guid>();

        #endregion

        #region Properties

        public Lanlavik.Data.BusinessResult BR { get; set; }

        public List<Guid> ExcludedIds { get; } = new List<Guid>();

        public ILogger Logger { get; set; }

        public Int32 Count { get; set; } = -1;

        public List<Guid> UpdatedIds => _updatedIds;
        #endregion

        public void Execute()
        {
            // Count defaults to -1, so it must be set to 1 or more before Execute, or an
            // InvalidOperationException is thrown.
            if (Count <= 0) throw new InvalidOperationException("Count should be stricly positive.");

            OperationDalService dalService = new OperationDalService();

            OperationFilter filter = new OperationFilter();

            OperationCollection operations = OperationDalService.LoadOperations(filter, BR, null);

            if (BR.IsSuccess && operations.Count > 0)
            {
                operations.RemoveAll(item => ExcludedIds.Contains(item.Id));
                // Count 5 against 3 remaining entries updates all three, and the log then reads
                // 3/5.
                if (operations.Count > 0 && operations.Count > Count) operations = new OperationCollection(operations.GetRange(0, Count));

                dalService.UpdateOperations(filter, operations, BR);

                if (BR.IsSuccess) UpdatedIds.AddRange(operations.Select(item => item.Id));
            }

            Logger.Log(String.Format(CultureInfo.CurrentCulture, "DataManipulator - Operation - Update : {0}/{1}", UpdatedIds.Count, Count));
        }
    }
}
