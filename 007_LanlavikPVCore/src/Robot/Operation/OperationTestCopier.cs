/*
 * Duplicates existing operations as new records. It loads all operations with an empty filter,
 * keeps a selection sized by Count, gives each a new Guid and a name with a random suffix, and
 * inserts them. The new ids appear in CopiedIds only when the insert leaves BR successful. The
 * copied/requested count is then logged.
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
    public sealed class OperationTestCopier
    {
        #region Variables

        private readonly List<Guid> _copiedIds = new List<Guid>();

        #endregion

        #region Properties

        public Lanlavik.Data.BusinessResult BR { get; set; }

        public Int32 Count { get; set; } = -1;

        public List<Guid> CopiedIds => _copiedIds;

        public ILogger Logger { get; set; }

        #endregion

        public void Execute()
        {
            // Count starts at -1, so Execute throws unless a caller has set it to 1 or more.
            if (Count <= 0) throw new InvalidOperationException("Count should be stricly positive.");

            OperationDalService dalService = new OperationDalService();

            OperationFilter filter = new OperationFilter();

            OperationCollection operations = OperationDalService.LoadOperations(filter, BR, null);

            if (BR.IsSuccess && operations.Count > 0)
            {
                operations = new OperationCollection(DataManipulatorHelper.GetEntities(operations, Count));

                Random rd = new Random();
                foreach (var item in operations)
                {
                    item.Id = Guid.NewGuid();
                    // The suffix runs from 0 to 999, so "Pump" becomes, for example, "Pump_417".
                    item.Name = item.Name + "_" + rd.Next(0, 1000).ToString();
                }

                dalService.AddOperations(filter, operations, BR);

                if (BR.IsSuccess)
                {
                    this._copiedIds.AddRange(operations.Select(item => item.Id));
                }
            }

            Logger.Log(String.Format(CultureInfo.CurrentCulture, "DataManipulator - Operation - Add : {0}/{1}", _copiedIds.Count, Count));
        }
    }
}
