using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.List.AnimalCategory
{
    /// <summary>
    /// Service des rgles de gestion des catgories animal de la PV.
    /// </summary>
    public class AnimalCategoryRuleService : Lanlavik.ServiceModel.ServiceBase
    {
        #region CheckAnimalCategory

        /// <summary>
        /// Contrle de la catgorie animal avant sauvegarde.
        /// </summary>
        /// <param name="animalCategory">Catgorie animal.</param>
        /// <param name="businessResult">Rsultat mtier concernant l'appel de la mthode.</param>
        public static void CheckAnimalCategory(Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory animalCategory,
            Lanlavik.Data.BusinessResult businessResult)
        {
            // Contrle d'unicit.
            businessResult.Merge(CheckUnicity(new List<Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory>() { animalCategory }));
        }

        #endregion

        #region CheckUnicity

        /// <summary>
        /// Contrle de l'unicit des noms des catgories animale.
        /// </summary>
        /// <param name="animalCategories">Liste des catgories animale.</param>
        /// <param name="connect">Connexion base de donnes.</param>
        /// <returns>Rsultat mtier.</returns>
        public static Lanlavik.Data.BusinessResult CheckUnicity(
            IEnumerable<Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory> animalCategories, ConnectBase connect = null)
        {
            // Collects database access failures and one error per clashing name, so an empty or
            // null result from the lookup leaves only what the lookup itself reported.
            Lanlavik.Data.BusinessResult businessResult = new BusinessResult();

            Lanlavik.Data.BusinessResult<List<Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory>> sameNames =
                AnimalCategoryDalService.GetAnimalCategorySameNames(animalCategories, connect);
            businessResult.Merge(sameNames);

            // The lookup may fail and return no list; its errors are already merged above, so only
            // add name errors when a list came back.
            if (sameNames.Value != null)
            {
                foreach (Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory animalCategory in sameNames.Value)
                {
                    // Each entity sharing a name gets its own error on its Name property, so a
                    // caller can point at every clash, not just the first.
                    businessResult.AddError(() => animalCategory.Name,
                        BusinessErrorKindsPV.FieldRef.Unicity,
                        "Core.List.AnimalCategory.Message.AnimalCategoryUnicityError", animalCategory.Name);
                }
            }

            return businessResult;
        }

        #endregion

        #region SetUnicity

        /// <summary>
        /// Action sur le modle des noms des catgories animale afin de garantir l'unicit.
        /// </summary>
        /// <param name="animalCategory">Catgorie animale que l'on souhaite sauver.</param>
        /// <param name="proposedAnimalCategories">Catgories animale dj renseignes par l'utilisateur.</param>
        /// <param name="connect">Connexion base de donnes.</param>
        /// <returns>Rsultat busines.</returns>
        public static Lanlavik.Data.BusinessResult SetUnicity(
            Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory animalCategory,
            IEnumerable<Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory> proposedAnimalCategories,
            ConnectBase connect)
        {
            Lanlavik.Data.BusinessResult businessResult = new BusinessResult();

            // Names already typed by the user are counted as taken too, so two new entries in the
            // same batch cannot be given the same free name.
            HashSet<string> existingNames = new HashSet<string>();
            existingNames.UnionWith(proposedAnimalCategories.Select(item => item.Name));

            Lanlavik.Data.BusinessResult<HashSet<string>> names = AnimalCategoryDalService.GetNames(connect);
            businessResult.Merge(names);

            // If the stored names could not be read, the name is left untouched rather than
            // checked against a partial set.
            if (businessResult.IsSuccess)
            {
                existingNames.UnionWith(names.Value);

                // The entity is changed in place; callers read the new name from the object, not
                // from the result.
                animalCategory.Name = new Lanlavik.PV.Common.CommonRule().FindAvailableName(animalCategory.Name, existingNames);
            }

            return businessResult;
        }
        #endregion

        #region CheckAnimalCategoryUsed

        /// <summary>
        /// Vrifie si un type de catgorie animale est utilis dans le systme.
        /// </summary>
        /// <param name="animalCategory">Catgorie animale.</param>
        /// <param name="connect">Une connexion ou <c>null</c>.</param>
        /// <param name="businessResult">Rsultat de l'excution de la mthode.</param>
        public void CheckAnimalCategoryUsed(Lanlavik.PV.Common.List.AnimalCategory.AnimalCategory animalCategory,
            Lanlavik.Progiciel.Data.Connect connect, Lanlavik.Data.BusinessResult businessResult)
        {
            // A missing category throws at once, while a missing result is replaced below, so
            // violations added in that case reach no caller.
            Lanlavik.PV.Common.ParameterHelper.CheckNullParameter(animalCategory, "animalCategory");
            if (businessResult == null)
            {
                businessResult = new Lanlavik.Data.BusinessResult();
            }

            Lanlavik.Progiciel.Data.Connect connectLocal;
            string sqlRequest = string.Empty;

            // A connection opened here is closed here; a connection passed in stays open and
            // belongs to the caller.
            if (connect == null)
            {
                connectLocal = new Lanlavik.Progiciel.Data.Connect();
                connectLocal.Open();
            }
            else
            {
                connectLocal = connect;
            }

            // Catégorie animale utilisée sur la moyenne des effectifs animaux.
            sqlRequest = @"IF EXISTS ( SELECT PV.AverageLivestock.Id
                                                FROM PV.AverageLivestock
                                                WHERE PV.AverageLivestock.AnimalCategoryId = @Id
                                                AND PV.AverageLivestock.DomainId = @DomainId)
                                            SELECT 1
                                        ELSE
                                            SELECT 0;";

            try
            {
                // Only the average livestock table is checked, so a category used only elsewhere
                // is not reported as in use here.
                using (Microsoft.Data.SqlClient.SqlCommand command = connectLocal.CreateSqlCommand(sqlRequest))
                {
                    command.Parameters.Clear();
                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@Id", animalCategory.Id));

                    // The query always returns one row holding 1 or 0, so the cast to int does not
                    // meet a null.
                    int result = (int)command.ExecuteScalar();

                    if (result > 0)
                    {
                        // The usage error is attached to the Name property so it is shown next to
                        // the category name.
                        businessResult.EntitiesRef[animalCategory].PropertiesRef["Name"].Violations.Add
                          (BusinessErrorKindsPV.EntityRef.UsingError, Lanlavik.Data.BusinessViolationLevel.Error,
                          "Core.List.Crop.Message.AnimalCategoryUsingError", animalCategory.Name);
                    }
                }
            }
            catch (SqlException e)
            {
                // SQL errors are turned into business violations instead of being thrown, so the
                // caller must read the result to see them.
                SqlDataExceptionHandlerAnimalCategory exceptionHandler = new SqlDataExceptionHandlerAnimalCategory();
                exceptionHandler.Analyze(e, animalCategory, businessResult);
            }

            // The local connection is disposed only after the catch, so an exception other than
            // SqlException skips this step.
            if (connect == null)
            {
                connectLocal.Dispose();
            }
        }

        #endregion 
    }
}
