/*
 * Runs the animal-category steps of the robot. Each call builds a new adder, deleter or updater,
 * hands it the shared BR, the Logger and the count, runs it, and keeps the ids it reports while BR
 * shows success. Update skips ids added earlier, and Delete skips both added and updated ids.
 * Calling Add and Update before Delete on the same instance is what makes these exclusions take
 * effect.
 */
using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.AnimalCategory
{

	public sealed class AnimalCategoryDataManipulator : IDataManipulator
	{

		/// <summary>
		/// Ids are recorded only when BR reports success after a step. Once BR fails, later steps
		/// still run but no longer record ids.
		/// </summary>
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
			AnimalCategoryTestAdder adder = new AnimalCategoryTestAdder();
			adder.BR = this.BR;
			adder.Count = count;
			adder.Logger = this.Logger;
			adder.Execute();
			if (this.BR.IsSuccess)
				this._addedIds.AddRange(adder.AddedIds);
		}

		public void Delete(Int32 count)
		{
			AnimalCategoryTestDeleter deleter = new AnimalCategoryTestDeleter();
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
			AnimalCategoryTestUpdater updater = new AnimalCategoryTestUpdater();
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
