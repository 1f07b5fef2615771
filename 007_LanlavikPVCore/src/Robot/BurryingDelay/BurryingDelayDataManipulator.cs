using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.BurryingDelay
{

	public sealed class BurryingDelayDataManipulator : IDataManipulator
	{

		private readonly List<Guid> _addedIds = new List<Guid>();

		/// <summary>
		/// Only Delete reads this list, so one update never excludes rows touched by an earlier
		/// update.
		/// </summary>
		private readonly List<Guid> _updatedIds = new List<Guid>();

		private readonly List<Guid> _deletedIds = new List<Guid>();

		public BusinessResult BR { get; set; }

		public ILogger Logger { get; set; }

		public void Add(Int32 count)
		{
			BurryingDelayTestCopier copier = new BurryingDelayTestCopier();
			copier.BR = this.BR;
			copier.Count = count;
			copier.Logger = this.Logger;
			copier.Execute();
			// The copier's new rows count as added ids for the exclusions.
			if (this.BR.IsSuccess)
				this._addedIds.AddRange(copier.CopiedIds);
		}

		public void Delete(Int32 count)
		{
			BurryingDelayTestDeleter deleter = new BurryingDelayTestDeleter();
			deleter.BR = this.BR;
			deleter.ExcludedIds.AddRange(this._addedIds); // On ne veut pas supprimer ce qu'on vient d'ajouter
			deleter.ExcludedIds.AddRange(this._updatedIds); // On ne veut pas supprimer ce qu'on vient de modifier
			deleter.Count = count;
			deleter.Logger = this.Logger;
			deleter.Execute();
			if (this.BR.IsSuccess)
				this._deletedIds.AddRange(deleter.DeletedIds);
		}

		public void Update(Int32 count)
		{
			BurryingDelayTestUpdater updater = new BurryingDelayTestUpdater();
			updater.BR = this.BR;
			updater.ExcludedIds.AddRange(this._addedIds); // On ne veut pas moifier ce que l'on vient d'ajouter
			updater.Count = count;
			updater.Logger = this.Logger;
			updater.Execute();
			if (this.BR.IsSuccess)
				this._updatedIds.AddRange(updater.UpdatedIds);
		}
	}
}
