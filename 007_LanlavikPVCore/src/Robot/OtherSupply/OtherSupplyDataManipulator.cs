/*
 * Runs add, update and delete passes over other supplies, each through a new copier, updater or
 * deleter that receives this instance's business result, logger and farm group ids. Ids reported
 * by a pass are kept only if BR is still successful afterwards. Kept ids are passed back as
 * exclusions: updates skip supplies added here, and deletes skip supplies added or updated here.
 */
using System;
using System.Collections.Generic;

using Lanlavik.PV.Core.Robot.Log;


namespace Lanlavik.PV.Core.Robot.OtherSupply
{
	public sealed class OtherSupplyDataManipulator : IDataManipulator
	{
		#region Variables

		private readonly List<Guid> _addedIds = new List<Guid>();
		private readonly List<Guid> _updatedIds = new List<Guid>();
		private readonly List<Guid> _deletedIds = new List<Guid>();

		#endregion

		#region Properties

		public Lanlavik.Data.BusinessResult BR { get; set; }

		/// <summary>
		/// Farm groups that scope every pass. Each worker copies these ids into its own list when
		/// called, so changes made after a call do not affect that call.
		/// </summary>
		public List<Guid> FarmGroupIds { get; } = new List<Guid>();

		public ILogger Logger { get; set; }

		#endregion

		#region IDataManipulator Members

		public void Add(Int32 count)
		{
			OtherSupplyTestCopier otherSupplyCopier = new OtherSupplyTestCopier();
			otherSupplyCopier.BR = this.BR;
			otherSupplyCopier.FarmGroupIds.AddRange(this.FarmGroupIds);
			otherSupplyCopier.Count = count;
			otherSupplyCopier.Logger = Logger;
			otherSupplyCopier.Execute();

			if (this.BR.IsSuccess)
			{
				this._addedIds.AddRange(otherSupplyCopier.CopiedIds);
			}
		}

		public void Delete(Int32 count)
		{
			OtherSupplyTestDeleter otherSupplyDeleter = new OtherSupplyTestDeleter();
			otherSupplyDeleter.BR = this.BR;
			otherSupplyDeleter.FarmGroupIds.AddRange(this.FarmGroupIds);
			otherSupplyDeleter.ExcludedIds.AddRange(this._addedIds);
			otherSupplyDeleter.ExcludedIds.AddRange(this._updatedIds);
			otherSupplyDeleter.Count = count;
			otherSupplyDeleter.Logger = Logger;
			otherSupplyDeleter.Execute();

			if (this.BR.IsSuccess)
			{
				this._deletedIds.AddRange(otherSupplyDeleter.DeletedIds);
			}
		}

		public void Update(Int32 count)
		{
			OtherSupplyTestUpdater otherSupplyUpdater = new OtherSupplyTestUpdater();
			otherSupplyUpdater.BR = this.BR;
			otherSupplyUpdater.FarmGroupIds.AddRange(this.FarmGroupIds);
			// Only added ids are excluded here, so supplies updated by earlier calls can be picked
			// again.
			otherSupplyUpdater.ExcludedIds.AddRange(this._addedIds);
			otherSupplyUpdater.Count = count;
			otherSupplyUpdater.Logger = Logger;
			otherSupplyUpdater.Execute();

			if (this.BR.IsSuccess)
			{
				this._updatedIds.AddRange(otherSupplyUpdater.UpdatedIds);
			}
		}

		#endregion
	}
}
