using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.Robot.Log;


namespace Lanlavik.PV.Core.Robot.AnimalCategory
{
	public sealed class AnimalCategoryTestUpdater
	{

		/// <summary>
		/// The manipulator puts freshly added ids here, so new rows are not updated in the same
		/// run.
		/// </summary>
		private readonly List<Guid> _excludedIds = new List<Guid>();

		public List<Guid> ExcludedIds
		{
			get { return this._excludedIds; }
		}

		public Int32 Count { get; set; } = -1;

		private readonly List<Guid> _updatedIds = new List<Guid>();

		public List<Guid> UpdatedIds
		{
			get { return this._updatedIds; }
		}

		public BusinessResult BR { get; set; }

		public ILogger Logger { get; set; }

		public void Execute()
		{
			if (this.Count <= 0)
				throw new InvalidOperationException("Count should be stricly positive.");

			AnimalCategoryDalService dalService = new AnimalCategoryDalService();
			AnimalCategoryCollection animalCategories = dalService.LoadAnimalCategories(new AnimalCategoryFilter() { LoadingLevel = Common.LoadingLevel.Deep, DataKinds = Common.DataKinds.Local }, null, this.BR);
			if (this.BR.IsSuccess)
			{
				animalCategories.RemoveAll(item => this.ExcludedIds.Contains(item.Id));
				// For example, 4 remaining with Count 6: nothing is trimmed and all 4 are updated.
				// With 0 remaining, an empty collection is still passed on.
				if (animalCategories.Count > 0 && animalCategories.Count > this.Count)
					animalCategories = new AnimalCategoryCollection(animalCategories.GetRange(0, this.Count));
				AnimalCategoryDalService.UpdateAnimalCategories(animalCategories, this.BR);
				if (this.BR.IsSuccess)
					this.UpdatedIds.AddRange(animalCategories.Select(item => item.Id));
			}

			// The logged count is the number of recorded ids, so a failed load shows 0 against the
			// requested Count.
			this.Logger.Log("DataManipulator - AnimalCategory - Update : " + this.UpdatedIds.Count + "/" + this.Count);
		}
	}
}
