using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common.Helpers;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.AnimalCategory
{
	public sealed class AnimalCategoryTestAdder
	{

		/// <summary>
		/// Starts at -1 so that Execute throws unless the caller sets a positive value first.
		/// </summary>
		public Int32 Count { get; set; } = -1;

		private readonly List<Guid> _addedIds = new List<Guid>();

		public List<Guid> AddedIds
		{
			get { return this._addedIds; }
		}

		public BusinessResult BR { get; set; }

		public ILogger Logger { get; set; }

		public void Execute()
		{
			if (this.Count <= 0)
				throw new InvalidOperationException("Count should be stricly positive.");

			// Filled by the load call and merged into BR, so a load error stops the add and shows
			// in the shared result.
			BusinessResult tmpBR = null;

			LoadListService loadListService = new LoadListService();
			LookupAnimalCategoryFilter tmpFilter = new LookupAnimalCategoryFilter();
			tmpFilter.DataKinds = Common.DataKinds.National;
			tmpFilter.LoadingLevel = Common.LoadingLevel.Deep;
			LookupAnimalCategoryCollection targetAnimalCategories = loadListService.LoadAnimalCategories(tmpFilter, out tmpBR);
			this.BR.Merge(tmpBR);

			// Position in the national list; it wraps to zero. For example, with 3 national
			// entries and Count 5, the sources are entries 0, 1, 2, 0, 1.
			Int32 index = 0;

			// With no national entries nothing is built or saved, and the log reads 0/Count.
			if (this.BR.IsSuccess && targetAnimalCategories.Count > 0)
			{
				AnimalCategoryCollection animalCategoriesToAdd = new AnimalCategoryCollection();

				for (Int32 c = 0; c < this.Count; c++)
				{
					Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory animalCategoryToAdd = new Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory();
					animalCategoryToAdd.Id = Guid.NewGuid();

					// Si on arrive a la fin, on repart du debut !
					if (index >= targetAnimalCategories.Count)
						index = 0;
					LookupAnimalCategory sourceAnimalCategory = targetAnimalCategories[index];

					animalCategoryToAdd.IsLocked = LogicHelper.FALSE;
					animalCategoryToAdd.IsNManageableUsed = sourceAnimalCategory.IsNManageableUsed;
					animalCategoryToAdd.IsVisible = LogicHelper.TRUE;
					animalCategoryToAdd.LivestockKindId = sourceAnimalCategory.LivestockKindId;
					animalCategoryToAdd.LivestockUnit = sourceAnimalCategory.LivestockUnit;
					// Links the new local category to the national entry it was copied from.
					animalCategoryToAdd.NationalId = sourceAnimalCategory.Id;
					animalCategoryToAdd.AnimalCategoryKindId = sourceAnimalCategory.AnimalCategoryKindId;
					animalCategoryToAdd.NManageable = sourceAnimalCategory.NManageable;
					animalCategoryToAdd.N = sourceAnimalCategory.N;
					animalCategoryToAdd.P = sourceAnimalCategory.P;
					animalCategoryToAdd.K = sourceAnimalCategory.K;
					// Appending a second new Guid keeps names distinct even when the index wraps
					// and the same source is copied twice.
					animalCategoryToAdd.Name = sourceAnimalCategory.Name + "_" + Guid.NewGuid().ToString();

					animalCategoriesToAdd.Add(animalCategoryToAdd);
					index++;
				}

				// The batch is saved in one call, and AddedIds gets the ids only if BR is still
				// successful afterwards.
				AnimalCategoryDalService.AddAnimalCategories(animalCategoriesToAdd, this.BR);
				if (this.BR.IsSuccess)
					this.AddedIds.AddRange(animalCategoriesToAdd.Select(item => item.Id));
			}

			// Logs recorded against requested, for example 5/5, or 0/5 after a failed load.
			this.Logger.Log("DataManipulator - AnimalCategory - Add : " + this.AddedIds.Count + "/" + this.Count);
		}
	}

}
