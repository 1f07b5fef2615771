using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot.AnimalCategory
{
	public sealed class AnimalCategoryTestDeleter
	{

		/// <summary>
		/// The caller fills this before Execute; categories with these ids are never deleted.
		/// </summary>
		private readonly List<Guid> _excludedIds = new List<Guid>();

		public List<Guid> ExcludedIds
		{
			get { return this._excludedIds; }
		}

		public Int32 Count { get; set; } = -1;

		private readonly List<Guid> _deletedIds = new List<Guid>();

		public List<Guid> DeletedIds
		{
			get { return this._deletedIds; }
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
				// For example, 10 loaded, 2 excluded and Count 5: the first 5 of the remaining 8
				// are deleted. With fewer than Count left, all of them are deleted.
				if (animalCategories.Count > this.Count)
					animalCategories = new AnimalCategoryCollection(animalCategories.GetRange(0, this.Count));

				// The ids are captured before the delete, so the recorded ids are exactly the ones
				// that were sent.
				List<Guid> toDeleteIds = animalCategories.Select(item => item.Id).ToList();

				dalService.DeleteAnimalCategories(new AnimalCategoryFilter(), toDeleteIds, this.BR);
				if (this.BR.IsSuccess)
					this.DeletedIds.AddRange(toDeleteIds);
			}

			// Suppression des erreurs car c'est ce qu'on recherche
			this.BR.Clear(BusinessErrorKindsPV.EntityRef.UsingError);

			// After a refused delete, DeletedIds stays empty even if the clear above leaves BR
			// successful.
			this.Logger.Log("DataManipulator - AnimalCategory - Delete : " + this.DeletedIds.Count + "/" + this.Count);
		}
	}
}
