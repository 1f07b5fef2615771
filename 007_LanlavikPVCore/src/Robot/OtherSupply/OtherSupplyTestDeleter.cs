/*
 * Deletes existing other supplies within the farm groups in FarmGroupIds. It loads them with
 * specific and description data and threshold checks off, drops any whose id is in ExcludedIds,
 * keeps the first Count, and deletes them by id. Ids move to DeletedIds only when BR stays
 * successful after the delete. BR.Clear is then called with the EntityRef.UsingError kind, even if
 * the load failed, and the deleted/requested count is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;

using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Core.Supply.OtherSupply;
using Lanlavik.PV.Core.Robot.Log;
using System.Globalization;

namespace Lanlavik.PV.Core.Robot.OtherSupply
{
	public sealed class OtherSupplyTestDeleter
	{
		#region Variables

		private readonly List<Guid> _deletedIds = new List<Guid>();

		#endregion

		#region Properties

		public Lanlavik.Data.BusinessResult BR { get; set; }

		public List<Guid> FarmGroupIds { get; } = new List<Guid>();

		public Int32 Count { get; set; } = -1;

		public List<Guid> DeletedIds => _deletedIds;

		public List<Guid> ExcludedIds { get; } = new List<Guid>();
		public ILogger Logger { get; set; }

		#endregion
		public void Execute()
		{
			if (Count <= 0) throw new InvalidOperationException("Count should be stricly positive.");

			var otherSupplyManager = new OtherSupplyDalService();
			var otherSupplyFilter = new OtherSupplyFilter();
			otherSupplyFilter.RespectThreshold = false;
			otherSupplyFilter.DefaultFilterSettings = new Common.Settings.DefaultFilterSettings();
			otherSupplyFilter.DefaultFilterSettings.FarmGroupIds = FarmGroupIds;
			otherSupplyFilter.InfoLevels = OtherSupplyInfoLevels.Specific | OtherSupplyInfoLevels.SupplyDescription;

			BusinessResult<OtherSupplyCollection> result = OtherSupplyDalService.LoadOtherSupplies(otherSupplyFilter);
			BR.Merge(result);
			if (BR.IsSuccess)
			{
				var otherSupplies = result.Value;

				otherSupplies.RemoveAll(item => ExcludedIds.Contains(item.Id));

				// Take keeps load order. With 8 remaining and Count 3, the first three are
				// deleted; with 2 remaining, both are deleted and the log reads 2/3.
				if (otherSupplies.Count > Count) otherSupplies = new OtherSupplyCollection(otherSupplies.Take(Count));

				BR.Merge(otherSupplyManager.DeleteOtherSupplies(otherSupplies.Select(item => item.Id).ToList(), otherSupplyFilter));

				if (BR.IsSuccess)
				{
					this._deletedIds.AddRange(otherSupplies.Select(item => item.Id));
				}
			}

			BR.Clear(BusinessErrorKindsPV.EntityRef.UsingError);

			Logger.Log(String.Format(CultureInfo.CurrentCulture, "DataManipulator - OtherSupply - Deleted : {0}/{1}", _deletedIds.Count, Count));
		}
	}
}
