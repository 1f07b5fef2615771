using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.AnimalCategory;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
    /// <summary>
    /// Implmentation du service <see cref="IInputAnimalCategoryService" />.
    /// </summary>
    public class InputAnimalCategoryService : Lanlavik.ServiceModel.ServiceBase, IInputAnimalCategoryService
    {
        #region AddAnimalCategory

        /// <summary>
        /// Mthode pour l'ajout d'une catgorie animale.
        /// </summary>
        /// <param name="animalCategory">Catgorie animale  ajouter.</param>
        /// <param name="businessResult">Rsultat mtier concernant l'appel de la mthode.</param>
        public void AddAnimalCategory(Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory animalCategory,
            out Lanlavik.Data.BusinessResult businessResult)
        {
            // A null category throws before any result exists, so the out parameter is never set
            // in that case.
            ParameterHelper.CheckNullParameter(animalCategory, "animalCategory");

            businessResult = new Lanlavik.Data.BusinessResult();

            // Contrles de la catgorie animale.
            AnimalCategoryRuleService.CheckAnimalCategory(animalCategory, businessResult);

            // Nothing is written when any check left a violation, including failures while reading
            // existing names.
            if (!businessResult.HasViolations())
            {
                AnimalCategoryCollection collectionInsert = new AnimalCategoryCollection();
                collectionInsert.Add(animalCategory);

                AnimalCategoryDalService.AddAnimalCategories(collectionInsert, businessResult);
            }
        }

        #endregion

        #region LoadAnimalCategories

        /// <summary>
        /// Mthode pour charger les donnes d'une collection de catgorie animale.
        /// </summary>
        /// <param name="displayOnlyVisibleInList">Permet de savoir si on charger que les catgories animale cacher.</param>
        /// <param name="loadingLevel">Niveau de chargement des objets mtiers.</param>
        /// <param name="ids">Liste d'identifiants unique des catgories animale  charger.</param>
        /// <param name="businessResult">Rsultat mtier concernant l'appel de la mthode.</param>
        /// <returns>La collection des diffrentes catgories animale charges.</returns>
        public AnimalCategoryCollection LoadAnimalCategories(bool displayOnlyVisibleInList,
             LoadingLevel loadingLevel, List<Guid> ids, out Lanlavik.Data.BusinessResult businessResult)
        {
            // Only a missing loading level throws here; an empty id list is passed on to the data
            // layer as it is.
            ParameterHelper.CheckNullParameter(loadingLevel, "loadingLevel");

            // Ids are required only when the loading level lacks the Id flag.
            if ((loadingLevel & LoadingLevel.Id) != LoadingLevel.Id)
            {
                ParameterHelper.CheckNullParameter(ids, "ids");
            }

            businessResult = new Lanlavik.Data.BusinessResult();

            // Filtre sur la requte.
            AnimalCategoryFilter filter = new AnimalCategoryFilter();
            // The threshold is switched off so the full list is loaded, not a limited page.
            filter.RespectThreshold = false;
            filter.DisplayOnlyVisibleInList = displayOnlyVisibleInList;
            filter.LoadingLevel = loadingLevel;

            // Accs aux donnes.
            AnimalCategoryDalService dalService = new AnimalCategoryDalService();
            return dalService.LoadAnimalCategories(filter, ids, businessResult);
        }

        #endregion

        #region UpdateAnimalCategory

        /// <summary>
        /// Mthode pour la mise  jour d'une catgorie animale.
        /// </summary>
        /// <param name="animalCategory">Catgorie animale mettre  jour.</param>
        /// <param name="businessResult">Rsultat mtier concernant l'appel de la mthode.</param>
        public void UpdateAnimalCategory(Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory animalCategory,
            out Lanlavik.Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(animalCategory, "animalCategory");

            businessResult = new Lanlavik.Data.BusinessResult();

            // Contrles de la catgorie animale.
            AnimalCategoryRuleService.CheckAnimalCategory(animalCategory, businessResult);

            // Same rule as for adding: the unicity check runs first and the update is skipped on
            // any violation.
            if (!businessResult.HasViolations())
            {
                AnimalCategoryCollection collectionUpdate = new AnimalCategoryCollection();
                collectionUpdate.Add(animalCategory);

                AnimalCategoryDalService.UpdateAnimalCategories(collectionUpdate, businessResult);
            }
        }

        #endregion

        #region DeleteAnimalCategories

        /// <summary>
        /// Mthode pour supprimer des catgories animale.
        /// </summary>
        /// <param name="animalCategoryIds">Liste des catgories animale  supprimer.</param>
        /// <param name="businessResult">Rsultat mtier concernant l'appel de la mthode.</param>
        public void DeleteAnimalCategories(List<Guid> animalCategoryIds,
            out Lanlavik.Data.BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(animalCategoryIds, "animalCategoryIds");

            businessResult = new Lanlavik.Data.BusinessResult();

            AnimalCategoryDalService dalService = new AnimalCategoryDalService();
            // An empty filter is used, so deletion is limited only by the given ids; usage checks
            // are left to the data layer or the database.
            dalService.DeleteAnimalCategories(new AnimalCategoryFilter(), animalCategoryIds, businessResult);
        }
        #endregion
    }
}
