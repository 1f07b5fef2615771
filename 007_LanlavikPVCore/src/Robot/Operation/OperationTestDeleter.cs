/*
 * Deletes existing operations. It loads all operations, drops those whose ids are in ExcludedIds,
 * keeps at most the first Count in load order, and deletes them by id. Ids go into DeletedIds only
 * when BR stays successful. BR.Clear is then called with the EntityRef.UsingError kind, and the
 * deleted/requested count is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;

using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.Robot.Log;
using System.Globalization;

namespace Lanlavik.PV.Core.Robot.Operation
{
	public sealed class OperationTestDeleter
	{
		#region Variables

		private readonly List<Guid> _deletedIds = new List<Guid>();

		#endregion

		#region Properties

		public Lanlavik.Data.BusinessResult BR { get; set; }

		public List<Guid> ExcludedIds { get; } = new List<Guid>();

		public Int32 Count { get; set; } = -1;

		public List<Guid> DeletedIds => _deletedIds;

		public ILogger Logger { get; set; }

		#endregion

		public void Execute()
		{
			if (Count <= 0) throw new InvalidOperationException("Count should be stricly positive.");

			OperationDalService dalService = new OperationDalService();

			OperationFilter filter = new OperationFilter();

			OperationCollection operations = OperationDalService.LoadOperations(filter, BR, null);

			if (BR.IsSuccess && operations.Count > 0)
			{
				operations.RemoveAll(item => ExcludedIds.Contains(item.Id));
                // With 10 remaining and Count 3, the first three are deleted; with 2 remaining,
                // both are deleted.
                if (operations.Count > 0 && operations.Count > Count) operations = new OperationCollection(operations.GetRange(0, Count));
                List<Guid> ids = operations.Select(item => item.Id).ToList();

                dalService.DeleteOperations(filter, ids, BR);

				if (BR.IsSuccess) this._deletedIds.AddRange(ids);
			}

			BR.Clear(BusinessErrorKindsPV.EntityRef.UsingError);

			Logger.Log(String.Format(CultureInfo.CurrentCulture, "DataManipulator - Operation - Delete : {0}/{1}", _deletedIds.Count, Count));
		}
	}
}
