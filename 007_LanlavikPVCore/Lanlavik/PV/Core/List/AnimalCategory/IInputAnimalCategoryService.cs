/*
 * Declares the editing contract for animal categories: add and update take a single category,
 * delete takes a list of ids, and load narrows by visibility, loading level and ids. Every method
 * reports its outcome through an out BusinessResult.
 */
namespace Lanlavik.PV.Core.List.AnimalCategory
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.BusinessFilter;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.List.AnimalCategory;
    using System;
    using System.Collections.Generic;

    /// <summary>Contract of the service InputAnimalCategoryService.</summary>
    public interface IInputAnimalCategoryService
    {
        void AddAnimalCategory(Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory animalCategory, out Lanlavik.Data.BusinessResult businessResult);

        /// <summary>
        /// The three narrowing arguments are passed one by one rather than as a filter object,
        /// unlike the burrying loaders.
        /// </summary>
        AnimalCategoryCollection LoadAnimalCategories(bool displayOnlyVisibleInList, LoadingLevel loadingLevel, List<Guid> ids, out Lanlavik.Data.BusinessResult businessResult);

        void UpdateAnimalCategory(Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory animalCategory, out Lanlavik.Data.BusinessResult businessResult);

        void DeleteAnimalCategories(List<Guid> animalCategoryIds, out Lanlavik.Data.BusinessResult businessResult);
    }
}
