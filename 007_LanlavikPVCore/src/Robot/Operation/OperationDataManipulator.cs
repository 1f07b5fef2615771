/*
 * Runs add, update and delete passes over operations, each through a new copier, updater or
 * deleter that shares this instance's business result and logger. Ids that a pass reports are kept
 * only when BR is still successful afterwards. Kept ids protect entities from later passes:
 * updates skip ids added here, and deletes skip ids added or updated here.
 */
using System;
using System.Collections.Generic;

using Lanlavik.PV.Core.Robot.Log;


namespace Lanlavik.PV.Core.Robot.Operation
{
	public sealed class OperationDataManipulator : IDataManipulator
	{
		#region Variables

		private readonly List<Guid> _addedIds = new List<Guid>();
		private readonly List<Guid> _updatedIds = new List<Guid>();
		private readonly List<Guid> _deletedIds = new List<Guid>();

		#endregion

		#region Properties

		public Lanlavik.Data.BusinessResult BR { get; set; }

		public ILogger Logger { get; set; }

		#endregion

		#region IDataManipulator Members

		public void Add(Int32 count)
		{
			OperationTestCopier operationCopier = new OperationTestCopier();
			operationCopier.BR = this.BR;
			operationCopier.Count = count;
			operationCopier.Logger = Logger;
			operationCopier.Execute();

			if (this.BR.IsSuccess)
			{
				this._addedIds.AddRange(operationCopier.CopiedIds);
			}
		}

		public void Delete(Int32 count)
		{
			OperationTestDeleter operationDeleter = new OperationTestDeleter();
			operationDeleter.BR = this.BR;
            // Both lists are read when Delete is called, so a delete only protects entities added
            // or updated by earlier calls on this instance.
            operationDeleter.ExcludedIds.AddRange(this._addedIds);
			operationDeleter.ExcludedIds.AddRange(this._updatedIds);
			operationDeleter.Count = count;
			operationDeleter.Logger = Logger;
			operationDeleter.Execute();

			if (this.BR.IsSuccess)
			{
				this._deletedIds.AddRange(operationDeleter.DeletedIds);
			}
		}

		public void Update(Int32 count)
		{
			OperationTestUpdater operationUpdater = new OperationTestUpdater();
			operationUpdater.BR = this.BR;
			operationUpdater.ExcludedIds.AddRange(this._addedIds);
			operationUpdater.Count = count;
			operationUpdater.Logger = Logger;
			operationUpdater.Execute();

			if (this.BR.IsSuccess)
			{
				this._updatedIds.AddRange(operationUpdater.UpdatedIds);
			}
		}

		#endregion
	}
}
