/*
 * Runs database-backed business checks for average livestock records and records each problem it
 * finds as a violation in a BusinessResult instead of throwing. CheckAverageLivestockUnicity opens
 * its own connection and may read the farm name, depending on an access right. It then looks for
 * another record with the same domain, farm, harvest year and animal category.
 * CheckAverageLivestockFertilizerExistence answers a yes/no query on the caller's connection or a
 * local one, and returns null when SQL fails. CheckLinkedData runs three reference checks through
 * SyncAverageLivestockRuleService in a fixed order and stops after the first one that leaves the
 * result unsuccessful.
 */
using System;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing.AverageLivestock;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock
{
    /// <summary>
    /// Has no fields: each method builds its own connection, commands and helper services.
    /// </summary>
    public class AverageLivestockRuleService
    {
        /// <summary>
        /// Service métier de contrôle HELLIUSE du cheptel moyen.<br />
        /// Contrôle l'unicité du cheptel moyen avec la ferme, l'année de récolte et la catégorie d'animal.<br />
        /// </summary>
        /// <param name="averageLivestock">AverageLivestock</param>
        /// <param name="businessResult">BusinessResult</param>
        public void CheckAverageLivestockUnicity(Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock averageLivestock, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(averageLivestock, "averageLivestock");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Created before the try so that the finally block can dispose it on every path,
            // including SQL failures.
            var connect = new Connect();

            var farmQuery = string.Empty;
            var existingAverageLivestockQuery = string.Empty;

            // farmName stays empty when the farm query is skipped or finds nothing, and that
            // selects the violation message without a farm name.
            var farmName = string.Empty;
            var existingAverageLivestock = string.Empty;

            // Reads the farm's name from the PV.Third row that shares its Id, limited to the
            // current domain. When no row matches, ExecuteScalar gives null.
            farmQuery = @"   SELECT PV.Third.Name AS ThirdName  
                                        FROM PV.Third
                                            INNER JOIN PV.Farm 
                                            ON PV.Farm.FarmId = PV.Third.Id
                                        WHERE PV.Farm.FarmId = @FarmId 
                                        AND PV.Farm.DomainId = @DomainId;";

            // Looks for a different record (Id <> @Id) with the same domain, animal category, farm
            // and harvest year, and returns that category's name, or an empty string when there is
            // none. Excluding @Id lets an update pass against its own row; for a new record whose
            // Id matches no row, any match counts as a duplicate.
            existingAverageLivestockQuery = @" IF EXISTS ( SELECT PV.AverageLivestock.Id
                                                            FROM PV.AverageLivestock
                                                            WHERE PV.AverageLivestock.DomainId = @DomainId
                                                            AND PV.AverageLivestock.AnimalCategoryId = @AnimalCategoryId
                                                            AND PV.AverageLivestock.FarmId = @FarmId
                                                            AND PV.AverageLivestock.HarvestYearId = @HarvestYearId
                                                            AND PV.AverageLivestock.Id <> @Id)
                                                    SELECT (SELECT PV.AnimalCategory.Name
                                                            FROM PV.AverageLivestock
                                                                INNER JOIN PV.AnimalCategory
                                                                ON PV.AverageLivestock.AnimalCategoryId = PV.AnimalCategory.Id
                                                            WHERE PV.AverageLivestock.DomainId = @DomainId
                                                            AND PV.AverageLivestock.AnimalCategoryId = @AnimalCategoryId
                                                            AND PV.AverageLivestock.FarmId = @FarmId
                                                            AND PV.AverageLivestock.HarvestYearId = @HarvestYearId
                                                            AND PV.AverageLivestock.Id <> @Id)
                                                ELSE
                                                    SELECT '';";

            try
            {
                connect.Open();

                // Loads the current user's function rights on the open connection; the check below
                // uses them to decide whether the farm name may be read.
                FunctionManager functionManager = ComputeRightDalService.GetFunctions(connect, businessResult, false);

                // Si on n'a pas le droit d'accès à la ferme, on ne la charge pas.
                if (!functionManager.IsRightTypeNone("10229") && !averageLivestock.FarmId.IsNullOrEmpty())
                {
                    using (SqlCommand command = connect.CreateSqlCommand(farmQuery))
                    {
                        command.Parameters.Clear();

                        command.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", averageLivestock.FarmId));
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        // The cast gives null when the farm is not found in this domain, which
                        // leaves farmName null.
                        farmName = (string)command.ExecuteScalar();
                    }
                }

                // Runs whether or not the farm name was read; farmName only changes the wording of
                // the violation.
                using (SqlCommand command = connect.CreateSqlCommand(existingAverageLivestockQuery))
                {
                    command.Parameters.Clear();

                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@AnimalCategoryId", averageLivestock.AnimalCategoryId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", averageLivestock.FarmId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", averageLivestock.HarvestYearId));
                    // Binds the record's own Id so that the query can exclude it from the
                    // duplicate search.
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", averageLivestock.Id));

                    // Each branch of the query selects one value: the duplicate's category name or
                    // ''.
                    existingAverageLivestock = (string)command.ExecuteScalar();

                    // A non-empty name means a duplicate exists. Both branches attach the error to
                    // the entity's AnimalCategoryId property.
                    if (!StringHelper.IsNullOrEmpty(existingAverageLivestock))
                    {
                        // With a farm name, the message gets two arguments, the category name and
                        // then the farm name. Without one, the single-argument message is used.
                        // Example: a duplicate in category 'X' on farm 'Y' gives the farm variant
                        // filled with 'X' and 'Y'.
                        if (!StringHelper.IsNullOrEmpty(farmName))
                        {
                            businessResult.EntitiesRef[averageLivestock].PropertiesRef[nameof(Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock.AnimalCategoryId)].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, $"Core.Fertilizing.AverageLivestock.Message.AverageLivestockFarmUnicityError", existingAverageLivestock, farmName);
                        }
                        else
                        {
                            businessResult.EntitiesRef[averageLivestock].PropertiesRef[nameof(Lanlavik.PV.Common.Fertilizing.AverageLivestock.AverageLivestock.AnimalCategoryId)].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, $"Core.Fertilizing.AverageLivestock.Message.AverageLivestockUnicityError", existingAverageLivestock);
                        }
                    }
                }
            }
            catch (SqlException sqlError)
            {
                // The SQL error is not rethrown: the AverageLivestock handler turns it into
                // violations on this entity, and the method returns normally.
                SqlDataExceptionHandlerAverageLivestock sqlDataExceptionHandler = new SqlDataExceptionHandlerAverageLivestock();
                sqlDataExceptionHandler.Analyze(sqlError, averageLivestock, businessResult);
            }
            finally
            {
                // Disposes the connection whether the check passed, found a duplicate or hit a SQL
                // error.
                connect?.Dispose();
            }
        }

        /// <summary>
        /// Service métier de contrôle IMPRUDENCE de l'existence d'un AverageLivestockFertilizer pour une exploitation et un exercice donné.<br />
        /// </summary>
        /// <param name="averageLivestockFertilizerId">averageLivestockFertilizerId</param>
        /// <param name="farmId">farmId</param>
        /// <param name="harvestYearId">harvestYearId</param>
        /// <param name="connect">connect</param>
        /// <param name="businessResult">BusinessResult</param>
        /// <returns>Vrai si AverageLivestockFertilizer existe</returns>
        public bool? CheckAverageLivestockFertilizerExistence(Guid averageLivestockFertilizerId, Guid farmId, Guid harvestYearId, Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(averageLivestockFertilizerId, "averageLivestockFertilizerId");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Set below to either the caller's connection or a newly created one.
            Connect tmpProcessConnect = null;

            string existingAverageLivestockQuery = string.Empty;

            // Requête pour vérifier l'existence (dans l'exploitation et l'exercice en cours) d'AverageLivestockFertilizer
            existingAverageLivestockQuery = @"  IF EXISTS ( SELECT PV.AverageLivestock_Fertilizer.FertilizerId
                                    FROM PV.AverageLivestock_Fertilizer
                                        INNER JOIN PV.AverageLivestock
                                        ON PV.AverageLivestock_Fertilizer.AverageLivestockId = PV.AverageLivestock.Id
                                    WHERE PV.AverageLivestock_Fertilizer.DomainId = @DomainId
                                    AND PV.AverageLivestock.FarmId = @FarmId
                                    AND PV.AverageLivestock.HarvestYearId = @HarvestYearId
                                    AND PV.AverageLivestock_Fertilizer.FertilizerId = @FertilizerId)
                            SELECT 1
                        ELSE
                            SELECT 0;";

            // The command below is created on tmpProcessConnect, which is the caller's connection
            // or a local one; the local one is disposed in finally.
            tmpProcessConnect = DalHelper.GetConnectLocal(connect);

            try
            {
                // The query selects 1 when the fertilizer is already linked to any average
                // livestock record of that farm and harvest year in the domain, and 0 otherwise.
                // Because SQL Server types these literals as int, the unboxing cast to int below
                // holds.
                using (SqlCommand command = tmpProcessConnect.CreateSqlCommand(existingAverageLivestockQuery))
                {
                    command.Parameters.Clear();

                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FertilizerId", averageLivestockFertilizerId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", farmId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));

                    // Only 1 or 0 can come back, so 1 maps to true and 0 maps to false.
                    int result = (int)command.ExecuteScalar();

                    if (result > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (SqlException sqlError)
            {
                // A new AverageLivestockFertilizer carrying only the FertilizerId gives the
                // handler an entity to attach foreign-key violations to. Returning null then tells
                // the caller that the answer is unknown, which is different from false.
                SqlDataExceptionHandlerAverageLivestockFertilizer sqlDataExceptionHandler = new SqlDataExceptionHandlerAverageLivestockFertilizer();
                sqlDataExceptionHandler.Analyze(sqlError, new AverageLivestockFertilizer() { FertilizerId = averageLivestockFertilizerId }, businessResult);

                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(tmpProcessConnect, connect);
            }
        }

        /// <summary>
        /// Contrôle métier suite à des suppressions hors connexion.
        /// </summary>
        /// <param name="averageLivestocks">averageLivestocks</param>
        /// <param name="businessResult">businessResult</param>
        public void CheckLinkedData(AverageLivestockCollection averageLivestocks, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(averageLivestocks, "averageLivestocks");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // *** Contrôle métier ***
            // Valeurs liées : les id des éléments liés doivent exister en base

            if (averageLivestocks != null && averageLivestocks.Any())
            {
                // CheckExistingData d'Animalcategory
                new SyncAverageLivestockRuleService().CheckExistingData(averageLivestocks, averageLivestock => averageLivestock.AnimalCategoryId, new SyncAverageLivestockMessageParameters { MessageId = "Core.Fertilizing.AverageLivestock.Message.DeletedAnimalCategory", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified }, "PV.AnimalCategory", "Id", businessResult);

                // Each later check runs only while the result is still successful, so the first
                // reference failure stops the rest. Example: if an animal category was deleted,
                // the farm and harvest-year checks are skipped and only that message is reported.
                // Farms are matched on PV.Farm.FarmId, while the other two tables are matched on
                // Id, which is why each call names its key column.
                if (businessResult.IsSuccess)
                {
                    // CheckExistingData de Farm
                    new SyncAverageLivestockRuleService().CheckExistingData(averageLivestocks, averageLivestock => averageLivestock.FarmId, new SyncAverageLivestockMessageParameters { MessageId = "Core.Fertilizing.AverageLivestock.Message.DeletedFarm", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified }, "PV.Farm", "FarmId", businessResult);
                }

                // Reached only when the category and farm checks both left the result successful.
                if (businessResult.IsSuccess)
                {
                    // CheckExistingData de HarvestYear
                    new SyncAverageLivestockRuleService().CheckExistingData(averageLivestocks, averageLivestock => averageLivestock.HarvestYearId, new SyncAverageLivestockMessageParameters { MessageId = "Core.Fertilizing.AverageLivestock.Message.DeletedHarvestYear", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DeletedModified }, "PV.HarvestYear", "Id", businessResult);
                }
            }
        }
    }
}
