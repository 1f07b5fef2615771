/*
 * Validates crops, their varieties and their growth stages against stored data, and records what
 * it finds in a BusinessResult. Each public method opens its own connection or session and runs
 * parameterized SQL filtered on DomainId. A hit becomes an error or warning attached to the entity
 * and property involved; the FertiCalc checks return a fresh result instead, and the
 * IsBotanicalSpeciesHas methods return a bool. The class holds no state, so the calls need no
 * particular order. SQL failures go to entity-specific exception handlers, and some variety checks
 * rethrow afterwards. The uniqueness overloads that take deleted, updated and added lists lay
 * those pending changes over the rows they read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.List.Crop
{
    using Crop = Lanlavik.PV.Common.List.Crop.Crop;

    /// <summary>
    /// Has no fields. Every method builds what it needs for one call, including its own Connect
    /// instance, and releases it through using blocks before returning.
    /// </summary>
    public class CropRuleService
    {

        /// <summary>
        /// Reports an error when another crop in the same domain already uses
        /// crop.CropDescription.Name. The name is looked up on the harvest row that shares the
        /// crop's id. The crop's own id is excluded, so re-saving an unchanged crop does not clash
        /// with itself.
        /// </summary>
        public void CheckCropUnicity(Crop crop, BusinessResult businessResult)
        {
            // The fallback result is a local object. Because the parameter is passed by value,
            // nothing recorded in it reaches the caller, so callers who want the violation must
            // pass their own result.
            if (businessResult == null)
                businessResult = new BusinessResult();

            // Check null parameter
            ParameterHelper.CheckNullParameter(crop, "crop");
            // CropDescription is dereferenced for the name and for the violation path, so it is
            // validated up front. crop.Id is not checked here and must hold a value for the Guid
            // cast below.
            ParameterHelper.CheckNullParameter(crop.CropDescription, "CropDescription");

            String query;
            using (Connect connection = new Connect())
            {
                connection.Open();
                // IF EXISTS … SELECT 1 ELSE SELECT 0 makes the batch return exactly one int, so
                // ExecuteScalar never yields null here and the cast to int is valid. Name equality
                // follows the column's collation, and that collation decides whether names
                // differing only in case count as a clash.
                query =
                @"IF EXISTS (SELECT CropId
                                                FROM PV.Crop
                                                INNER JOIN PV.Harvest ON (PV.Crop.CropId = PV.Harvest.Id)
                                                WHERE PV.Harvest.Name = @Name
                                                AND PV.Crop.DomainId = @DomainId
                                                AND PV.Crop.CropId <> @Id)
                                        SELECT 1
                                    ELSE
                                        SELECT 0;";

                try
                {
                    using (SqlCommand command = connection.CreateSqlCommand(query))
                    {
                        // Add parameters
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", crop.CropDescription.Name));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", (Guid)crop.Id));

                        // A result of 1 puts an Error of kind Unicity on the Name of the crop's
                        // CropDescription child, with the name as message argument. Example:
                        // saving crop X named Maize while crop Y in the same domain is already
                        // named Maize returns 1 and adds one error.
                        if ((int)command.ExecuteScalar() > 0)
                            businessResult.EntitiesRef[crop].PropertiesRef["CropDescription"].EntityChildRef[crop.CropDescription].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.CropUnicity", new[] { crop.CropDescription.Name });
                    }
                }
                catch (SqlException e)
                {
                    // SQL errors do not propagate. The exception goes to the crop exception
                    // handler together with the crop and the result, and the method then returns
                    // normally.
                    new SqlDataExceptionHandlerCrop().Analyze(e, crop, businessResult);
                }
            }
        }

        /// <summary>
        /// Warns when a crop is already in use. The first test looks for an action support row that
        /// shares a SupportId with a plot of this crop. Only when that test finds nothing does the
        /// yield-unit check run through HarvestRuleService. CropDescription and its
        /// BotanicalSpecies are read without a null check.
        /// </summary>
        public void CheckCropUsed(Crop crop, BusinessResult businessResult)
        {
            String query = String.Empty;

            if (businessResult == null)
                businessResult = new BusinessResult();

            // Check null parameter
            ParameterHelper.CheckNullParameter(crop, "crop");

            using (Connect connection = new Connect())
            {
                connection.Open();
                // Plot and ActionSupport are both filtered on DomainId, so a plot in another
                // domain with the same CropId does not count.
                query = @"IF EXISTS (   SELECT PV.ActionSupport.ActionId
                                            FROM PV.Plot
                                                    INNER JOIN PV.ActionSupport
                                                    ON PV.ActionSupport.SupportId = PV.Plot.SupportId
                                            WHERE PV.Plot.CropId = @CropId
                                            AND PV.ActionSupport.DomainId = @DomainId
                                            AND PV.Plot.DomainId = @DomainId)
                                        SELECT 1
                                    ELSE
                                        SELECT 0;";

                try
                {
                    using (SqlCommand command = connection.CreateSqlCommand(query))
                    {
                        // Add parameters
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", (Guid)crop.Id));

                        // The in-use warning is placed on the NationalId property of the
                        // description, with the crop name as message argument.
                        if ((int)command.ExecuteScalar() > 0)
                            businessResult.EntitiesRef[crop].PropertiesRef["CropDescription"].EntityChildRef[crop.CropDescription].PropertiesRef["NationalId"].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Warning, "Core.List.Crop.Message.CropUsingError", new[] { crop.CropDescription.Name });
                        else
                        {
                            // Check if unit used
                            BusinessResult unitBusinessResult = new BusinessResult();
                            // The crop is passed to HarvestRuleService as a Harvest with the same
                            // Id, the crop's YieldUnitId as its unit and the species id from
                            // CropDescription.BotanicalSpecies. The already open connection is
                            // reused for this check. Its findings go into a separate result that
                            // serves only as a yes/no signal.
                            new HarvestRuleService().CheckHarvestUnit(new Lanlavik.PV.Common.Harvest.Harvest() { Id = (Guid)crop.Id, HarvestDescription = new HarvestDescription() { UnitId = crop.CropDescription.YieldUnitId, BotanicalSpeciesId = crop.CropDescription.BotanicalSpecies.Id } }, connection, unitBusinessResult);
                            if (unitBusinessResult.HasViolations())
                            {
                                // If the unit is used, check if the unit is used with unanemous way
                                new HarvestRuleService().CheckHarvestUsed((Guid)crop.Id, connection, businessResult);
                                // HasViolations looks at the whole caller result. Violations
                                // recorded there before this method ran therefore also trigger
                                // this second warning, which carries no message key.
                                if (businessResult.HasViolations())
                                    businessResult.EntitiesRef[crop].PropertiesRef["CropDescription"].EntityChildRef[crop.CropDescription].PropertiesRef["NationalId"].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Warning);
                            }
                        }
                    }
                }
                catch (SqlException e)
                {
                    new SqlDataExceptionHandlerCrop().Analyze(e, crop, businessResult);
                }
            }
        }

        /// <summary>
        /// Warns when changing the crop's national crop would move it to another botanical species
        /// while some of its plots already carry a PAC crop. No fallback result is created here, so
        /// the caller must supply businessResult whenever a hit or an SQL error is possible.
        /// </summary>
        public void CheckPACCropUsed(Crop crop, BusinessResult businessResult)
        {
            // Check null parameter
            ParameterHelper.CheckNullParameter(crop, "crop");
            // crop.CropDescription itself is not null-checked before this access. NationalId must
            // hold a value because it is cast to Guid when the parameter is built.
            ParameterHelper.CheckNullParameter(crop.CropDescription.NationalId, "cropNationalId");

            String query;
            using (Connect connection = new Connect())
            {
                connection.Open();
                // The LEFT OUTER JOIN on PlotPAC is narrowed by the PACCropId IS NOT NULL filter,
                // so only plots with a PlotPAC row that holds a PAC crop count. The species of the
                // harvest currently linked through NationalCropId is compared with the species of
                // the new national harvest. Example: stored national harvest in species 4, new one
                // in species 7, one plot with a PAC crop: the batch returns 1.
                query = @"IF EXISTS (   SELECT PV.Plot.Name, oldHarvest.BotanicalSpeciesId 
                                            FROM PV.Plot 
                                            LEFT OUTER JOIN PV.PlotPAC ON (PV.PlotPAC.PlotPACId = PV.Plot.Id AND PV.PlotPAC.DomainId = PV.Plot.DomainId)
                                            INNER JOIN PV.Crop ON PV.Crop.CropId = PV.Plot.CropId
                                            INNER JOIN PV.Harvest as oldHarvest ON oldHarvest.Id = Crop.NationalCropId
                                            INNER JOIN PV.Harvest as newHarvest ON newHarvest.Id = @NewNationalCropId
                                            WHERE
                                            PV.Plot.DomainId = @DomainId
                                            AND PV.Crop.CropId = @CropId 
                                            AND PV.PlotPAC.PACCropId IS NOT NULL
                                            AND oldHarvest.BotanicalSpeciesId <> newHarvest.BotanicalSpeciesId)
                                        SELECT 1
                                    ELSE
                                        SELECT 0;";

                try
                {
                    using (SqlCommand command = connection.CreateSqlCommand(query))
                    {
                        // Add parameters
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", (Guid)crop.Id));
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewNationalCropId", (Guid) crop.CropDescription.NationalId));

                        // The warning is attached to a PACCropId property path under
                        // CropDescription, with the crop name as message argument.
                        if ((int)command.ExecuteScalar() > 0)
                            businessResult.EntitiesRef[crop].PropertiesRef["CropDescription"].EntityChildRef[crop.CropDescription].PropertiesRef["PACCropId"].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.Warning, "Core.List.Crop.Message.CropUsingError", new[] { crop.CropDescription.Name });
                    }
                }
                catch (SqlException e)
                {
                    new SqlDataExceptionHandlerCrop().Analyze(e, crop, businessResult);
                }
            }
        }

        /// <summary>
        /// Checks uniqueness of a growth stage or a collection of growth stages referring a crop.
        /// Uniqueness is from different ways :
        ///     - internal (growthstages which have already exist for a crop).   #53221
        ///     - database.
        /// Repeated growth stages will be declared as violation, of type error UnicityField. 
        /// A violation gets built for each property that has to be checked for uniqueness.
        /// </summary>
        /// <param name="crop">Entity [Crop]</param>
        /// <param name="growthStages">List [GrowthStage] to check uniqueness</param>
        /// <param name="businessResult">BusinessResult [BusinessResult] which contains business restrictions</param>
        public void CheckGrowthStageUnicity(Crop crop, List<GrowthStage> growthStages, BusinessResult businessResult)
        {
            if (businessResult == null)
                businessResult = new BusinessResult();

            // Check null parameter
            ParameterHelper.CheckNullParameter(growthStages, "growthStages");

            // Both queries search within the same botanical species and domain and exclude the
            // stage's own Id. They return every matching Id rather than a yes/no, because each
            // match is then checked against the in-memory stages.
            String queryName = @"SELECT Id
                                                FROM PV.GrowthStage
                                                WHERE PV.GrowthStage.Name = @Name
                                                AND PV.GrowthStage.BotanicalSpeciesId = @BotanicalSpeciesId
                                                AND PV.GrowthStage.DomainId = @DomainId
                                                AND PV.GrowthStage.Id <> @Id;";

            String queryCode = @"SELECT Id
                                                FROM PV.GrowthStage
                                                WHERE PV.GrowthStage.Code = @Code
                                                AND PV.GrowthStage.BotanicalSpeciesId = @BotanicalSpeciesId
                                                AND PV.GrowthStage.DomainId = @DomainId
                                                AND PV.GrowthStage.Id <> @Id;";
            using (Connect connection = new Connect())
            {
                connection.Open();
                // The name check and the code check sit in separate try blocks. An SQL error on
                // one query goes to the growth-stage handler, and the other query and the
                // following stages are still checked.
                foreach (GrowthStage growthStage in growthStages)
                {
                    try
                    {
                        using (SqlCommand command = connection.CreateSqlCommand(queryName))
                        {
                            // Add parameters
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", growthStage.Name));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", growthStage.BotanicalSpeciesId));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", growthStage.Id));

                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                // Every qualifying row adds its own violation, so two stored
                                // stages that share the name give two entries on the same
                                // property.
                                while (dataReader.Read())
                                {
                                    // A database match counts when the matched row is not one of
                                    // the stages passed in, or when it is and that stage's
                                    // in-memory name is still equal ignoring case: a row whose
                                    // pending name has changed no longer clashes.
                                    GrowthStage gs = growthStages.FirstOrDefault(item => item.Id == SqlQueryService.GetGuidFromDataReader(dataReader, "Id"));
                                    // SQL equality follows the column collation, while this
                                    // comparison uses CurrentCultureIgnoreCase. A submitted row
                                    // must satisfy both tests to be reported.
                                    if (gs == null || String.Compare(gs.Name, growthStage.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        // With a crop, the violation is attached under
                                        // crop.GrowthStages at the element that is the same object
                                        // as growthStage, found by reference. Each stage passed in
                                        // must therefore be an element of crop.GrowthStages, which
                                        // must be a List<GrowthStage>; otherwise FindIndex gives
                                        // -1 and the indexer throws. Without a crop, the violation
                                        // goes on the stage entity with kind EntityRef.Unicity
                                        // instead of FieldRef.Unicity.
                                        if (crop != null)
                                             businessResult.EntitiesRef[crop].PropertiesRef["GrowthStages"].EntityChildRef[((List<GrowthStage>)crop.GrowthStages)[((List<GrowthStage>)crop.GrowthStages).FindIndex(item => item == growthStage)]].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.Message.GrowthStageUnicityName", new[] { growthStage.Name });
                                        else
                                            businessResult.EntitiesRef[growthStage].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.Message.GrowthStageUnicityName", new[] { growthStage.Name });
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException e)
                    {
                        // The handler receives the stage being checked, not the crop.
                        new SqlDataExceptionHandlerGrowthStage().Analyze(e, growthStage, businessResult);
                    }

                    try
                    {
                        using (SqlCommand command = connection.CreateSqlCommand(queryCode))
                        {
                            // Add parameters
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", growthStage.Code));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", growthStage.BotanicalSpeciesId));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", growthStage.Id));

                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    // Same rule as for names: the matched Id must be a stored
                                    // stage not submitted, or a submitted stage whose pending code
                                    // still equals this one, ignoring case.
                                    GrowthStage gs = growthStages.FirstOrDefault(item => item.Id == SqlQueryService.GetGuidFromDataReader(dataReader, "Id"));
                                    if (gs == null || String.Compare(gs.Code, growthStage.Code, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        // Same attachment rule as for the name, applied to the
                                        // Code property.
                                        if (crop != null)
                                             businessResult.EntitiesRef[crop].PropertiesRef["GrowthStages"].EntityChildRef[((List<GrowthStage>)crop.GrowthStages)[((List<GrowthStage>)crop.GrowthStages).FindIndex(item => item == growthStage)]].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.Message.GrowthStageUnicityCode", new[] { growthStage.Code });
                                        else
                                            businessResult.EntitiesRef[growthStage].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.Message.GrowthStageUnicityCode", new[] { growthStage.Code });

                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException e)
                    {
                        new SqlDataExceptionHandlerGrowthStage().Analyze(e, growthStage, businessResult);
                    }
                }
            }
        }

        /// <summary>
        /// Checks uniqueness of growth stages within updates and insertions.  #53221
        /// </summary>
        /// <param name="crop">Entity [Crop] which contains the crop description</param>
        /// <param name="deletedGrowthStages">List [GrowthStage] which will be deleted</param>
        /// <param name="updatedGrowthStages">List [GrowthStage] which will be updated</param>
        /// <param name="addedGrowthStages">List [GrowthStage] which will be added</param>
        /// <param name="businessResult">BusinessResult [BusinessResult] which contains business restrictions</param>
        public void CheckGrowthStageUnicity(Crop crop, List<GrowthStage> deletedGrowthStages, List<GrowthStage> updatedGrowthStages, List<GrowthStage> addedGrowthStages, BusinessResult businessResult)
        {
            // Only updated and added stages are checked; deleted stages matter only as rows to
            // ignore. Each database match is replaced by its pending version when that stage is
            // being updated, and then compared ignoring case. The outcome therefore reflects the
            // state after the save, not the stored state.
            List<GrowthStage> gs2Check = new List<GrowthStage>();
            List<GrowthStage> dbGrowthStages = null;

            if (businessResult == null)
                businessResult = new BusinessResult();

            String queryName = @"SELECT
                                            Id, Name
                                     FROM
                                            PV.GrowthStage
                                     WHERE
                                            PV.GrowthStage.Name = @Name
                                            AND PV.GrowthStage.BotanicalSpeciesId = @BotanicalSpeciesId
                                            AND PV.GrowthStage.DomainId = @DomainId
                                            AND PV.GrowthStage.Id <> @Id;";

            String queryCode = @"SELECT
                                            Id, Code
                                     FROM
                                            PV.GrowthStage
                                     WHERE
                                            PV.GrowthStage.Code = @Code
                                            AND PV.GrowthStage.BotanicalSpeciesId = @BotanicalSpeciesId
                                            AND PV.GrowthStage.DomainId = @DomainId
                                            AND PV.GrowthStage.Id <> @Id;";

            // Any of the three lists may be null or empty. With nothing updated or added, the loop
            // body never runs.
            if (updatedGrowthStages.IsNotNullOrEmpty())
                gs2Check.AddRange(updatedGrowthStages);
            if (addedGrowthStages.IsNotNullOrEmpty())
                gs2Check.AddRange(addedGrowthStages);

            using (Connect connection = new Connect())
            {
                connection.Open();
                foreach (GrowthStage growthStage in gs2Check)
                {
                    try
                    {

                        using (SqlCommand command = connection.CreateSqlCommand(queryName))
                        {
                            // Add parameters
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", growthStage.Name));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", growthStage.BotanicalSpeciesId));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", growthStage.Id));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                // The list is recreated for each stage, so matches found for a
                                // previous stage never reach this stage's comparison.
                                dbGrowthStages = new List<GrowthStage>();

                                while (dataReader.Read())
                                {
                                    GrowthStage gs = new GrowthStage();
                                    gs.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                    gs.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");

                                    // Rows whose Id is among the pending deletions are dropped,
                                    // since those rows will not exist after the save.
                                    if (deletedGrowthStages.IsNullOrEmpty() || (deletedGrowthStages != null && deletedGrowthStages.Find(item => item.Id == gs.Id) == null))
                                    {
                                        if (updatedGrowthStages.IsNotNullOrEmpty())
                                        {
                                            // A row that is also being updated is replaced by its
                                            // pending object, so its new name is what gets
                                            // compared. Example: stored stage A is named Tillering
                                            // and is renamed Heading in this save, while added
                                            // stage B is named Tillering. The query for B returns
                                            // A, A is swapped for its pending copy, Heading
                                            // differs from Tillering, and no error is raised.
                                            Int32 index = updatedGrowthStages.FindIndex(item => item.Id == gs.Id);
                                            if (index >= 0)
                                            {
                                                dbGrowthStages.Add(updatedGrowthStages[index]);
                                            }
                                            else
                                                dbGrowthStages.Add(gs);
                                        }
                                        else
                                            dbGrowthStages.Add(gs);
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException e)
                    {
                        new SqlDataExceptionHandlerGrowthStage().Analyze(e, growthStage, businessResult);
                    }

                    // CurrentCultureIgnoreCase is applied on top of the SQL match. Rows the query
                    // returned whose pending name now differs are filtered out here.
                    if (dbGrowthStages.IsNotNullOrEmpty())
                    {
                        foreach (GrowthStage gs3 in dbGrowthStages)
                        {
                            if (String.Compare(gs3.Name, growthStage.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                // This overload also accepts a null crop.GrowthStages and then
                                // falls back to the stage entity. When the list is present,
                                // growthStage must be one of its elements by reference, or
                                // FindIndex gives -1.
                                if (crop != null && crop.GrowthStages != null)
                                    businessResult.EntitiesRef[crop].PropertiesRef["GrowthStages"].EntityChildRef[((List<GrowthStage>)crop.GrowthStages)[((List<GrowthStage>)crop.GrowthStages).FindIndex(item => item == growthStage)]].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.Message.GrowthStageUnicityName", new[] { growthStage.Name });
                                else
                                    businessResult.EntitiesRef[growthStage].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.Message.GrowthStageUnicityName", new[] { growthStage.Name });
                            }
                        }
                    }

                    // Cleared between the name and code passes so the code comparison sees only
                    // rows the code query produced. If that query fails before the reader opens,
                    // the list stays null and no code violation is raised.
                    dbGrowthStages = null;

                    try
                    {
                        using (SqlCommand command = connection.CreateSqlCommand(queryCode))
                        {
                            // Add parameters
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", growthStage.Code));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", growthStage.BotanicalSpeciesId));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", growthStage.Id));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                dbGrowthStages = new List<GrowthStage>();
                                while (dataReader.Read())
                                {
                                    GrowthStage gs = new GrowthStage();
                                    gs.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                    gs.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");

                                    // Same deletion filter and pending-update overlay as the name
                                    // pass, applied to the rows read by code.
                                    if (deletedGrowthStages.IsNullOrEmpty() || (deletedGrowthStages != null && deletedGrowthStages.Find(item => item.Id == gs.Id) == null))
                                    {
                                        if (updatedGrowthStages.IsNotNullOrEmpty())
                                        {
                                            int index = updatedGrowthStages.FindIndex(item => item.Id == gs.Id);
                                            if (index >= 0)
                                            {
                                                dbGrowthStages.Add(updatedGrowthStages[index]);
                                            }
                                            else
                                                dbGrowthStages.Add(gs);
                                        }
                                        else
                                            dbGrowthStages.Add(gs);
                                    }
                                }
                            }
                        }
                    }
                    catch (SqlException e)
                    {
                        new SqlDataExceptionHandlerGrowthStage().Analyze(e, growthStage, businessResult);
                    }

                    if (dbGrowthStages.IsNotNullOrEmpty())
                    {
                        foreach (GrowthStage gs3 in dbGrowthStages)
                        {
                            // Codes are compared the same way, so a pending code change on the
                            // matched stage removes the clash.
                            if (String.Compare(gs3.Code, growthStage.Code, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                if (crop != null && crop.GrowthStages != null)
                                    businessResult.EntitiesRef[crop].PropertiesRef["GrowthStages"].EntityChildRef[((List<GrowthStage>)crop.GrowthStages)[((List<GrowthStage>)crop.GrowthStages).FindIndex(item => item == growthStage)]].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.Message.GrowthStageUnicityCode", new[] { growthStage.Code });
                                else
                                    businessResult.EntitiesRef[growthStage].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.Message.GrowthStageUnicityCode", new[] { growthStage.Code });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks uniqueness of a variety or a collection of varieties referring a crop.
        /// Uniqueness is from different ways :
        ///     - internal (varieties which have already exist for a crop).
        ///     - database.
        /// Repeated varieties will be declared as violation, of type error UnicityField. 
        /// A violation gets built for each in varieties collection.
        /// </summary>
        /// <param name="crop">Entity [Crop]</param>
        /// <param name="varieties">List [Variety] to check uniqueness</param>
        /// <param name="businessResult">BusinessResult [BusinessResult] which contains business restrictions</param>
        public void CheckVarietyUnicity(Crop crop, List<Variety> varieties, BusinessResult businessResult)
        {
            // varietiesStrongName keeps the first variety for each name and species pair, and
            // varietiesWeakName keeps the first for each code. Later duplicates are reported in
            // the loop below and never queried against the database.
            VarietyCollection varietiesStrongName = new VarietyCollection();
            VarietyCollection varietiesWeakName = new VarietyCollection();

            if (businessResult == null)
                businessResult = new BusinessResult();

            // Check null parameter
            ParameterHelper.CheckNullParameter(varieties, "varieties");

            string queryName = @"IF EXISTS (SELECT
                                                VarietyId
                                             FROM
                                                PV.Variety
                                                INNER JOIN PV.Harvest ON PV.Variety.VarietyId = PV.Harvest.Id
                                             WHERE
                                                PV.Harvest.Name = @Name
                                                AND PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId
                                                AND PV.Variety.DomainId = @DomainId
                                                AND PV.Variety.VarietyId <> @VarietyId)
                                        SELECT 1
                                        ELSE SELECT 0;";

            string queryCode = @"IF EXISTS (SELECT  
                                                VarietyId
                                            FROM
                                                PV.Variety
                                            WHERE
                                                PV.Variety.Code = @Code
                                                AND PV.Variety.DomainId = @DomainId
                                                AND PV.Variety.VarietyId <> @VarietyId)
                                        SELECT 1
                                        ELSE SELECT 0;";

            // Check internal uniqueness
            foreach (Variety variety in varieties)
            {
                // The in-list name test uses ordinal == on Name and also matches
                // BotanicalSpeciesId. Names that differ only in case are therefore not in-list
                // duplicates, whereas the database query follows the column collation.
                if (varietiesStrongName.Find(var => var.Name == variety.Name && var.BotanicalSpeciesId == variety.BotanicalSpeciesId) == null)
                    varietiesStrongName.Add(variety);
                else
                    if (crop != null)
                        businessResult.EntitiesRef[crop].PropertiesRef["Varieties"].EntityChildRef[((List<Variety>)crop.Varieties)[((List<Variety>)crop.Varieties).FindIndex(item => item == variety)]].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.VarietyUnicityName", new[] { variety.Name });
                    else
                        businessResult.EntitiesRef[variety].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.VarietyUnicityName", new[] { variety.Name });

                // Code duplicates are reported only when the code is non-empty. Example: with
                // three varieties that have null codes, the first enters varietiesWeakName, and
                // the other two match it through null == null, are kept out and raise nothing. The
                // database code check also ignores empty codes, so none of the three produces a
                // code error.
                if (varietiesWeakName.Find(var => var.Code == variety.Code) == null)
                    varietiesWeakName.Add(variety);
                else if (variety.Code.IsNotNullOrEmpty())
                    if (crop != null)
                        businessResult.EntitiesRef[crop].PropertiesRef["Varieties"].EntityChildRef[((List<Variety>)crop.Varieties)[((List<Variety>)crop.Varieties).FindIndex(item => item == variety)]].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.VarietyUnicityCode", new[] { variety.Code });
                    else
                        businessResult.EntitiesRef[variety].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.VarietyUnicityCode", new[] { variety.Code });
            }

            // Check database uniqueness
            using (Connect connection = new Connect())
            {
                connection.Open();
                // Only the first occurrence of each name and species pair is checked against the
                // database. A group of in-list duplicates therefore gets at most one database name
                // error, on its first member.
                foreach (Variety variety in varietiesStrongName)
                {
                    using (SqlCommand command = connection.CreateSqlCommand(queryName))
                    {
                        try
                        {
                            // Add parameters
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", variety.Name));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", variety.BotanicalSpeciesId));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", variety.Id));

                            // A name clash is another stored variety whose harvest row has the
                            // same name and species in this domain. With a crop, the variety must
                            // be an element of crop.Varieties, a List<Variety>, by reference;
                            // otherwise FindIndex returns -1 and the indexer throws.
                            if ((int)command.ExecuteScalar() > 0)
                                if (crop != null)
                                    businessResult.EntitiesRef[crop].PropertiesRef["Varieties"].EntityChildRef[((List<Variety>)crop.Varieties)[((List<Variety>)crop.Varieties).FindIndex(item => item == variety)]].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.VarietyUnicityName", new[] { variety.Name });
                                else
                                    businessResult.EntitiesRef[variety].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.VarietyUnicityName", new[] { variety.Name });
                        }
                        catch (SqlException e)
                        {
                            new SqlDataExceptionHandlerVariety().Analyze(e, variety, businessResult);
                            // The exception is rethrown after the handler has seen it. The
                            // remaining varieties are then not checked and the caller receives the
                            // SqlException.
                            throw;
                        }
                    }
                }
                // The code query is domain-wide and ignores species, so two varieties of different
                // species still clash on the same code.
                foreach (Variety variety in varietiesWeakName)
                {
                    using (SqlCommand command = connection.CreateSqlCommand(queryCode))
                    {
                        try
                        {
                            // Add parameters
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", variety.Code));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", variety.Id));

                            // The query runs for every representative and ExecuteScalar is
                            // evaluated first. Its result is ignored when Code is null or empty.
                            if ((int)command.ExecuteScalar() > 0 && !variety.Code.IsNullOrEmpty())
                            {
                                if (crop != null)
                                    businessResult.EntitiesRef[crop].PropertiesRef["Varieties"].EntityChildRef[((List<Variety>)crop.Varieties)[((List<Variety>)crop.Varieties).FindIndex(item => item == variety)]].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.VarietyUnicityCode", new[] { variety.Code });
                                else
                                    businessResult.EntitiesRef[variety].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.VarietyUnicityCode", new[] { variety.Code });
                            }
                        }
                        catch (SqlException e)
                        {
                            new SqlDataExceptionHandlerVariety().Analyze(e, variety, businessResult);
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks uniqueness of varieties within updates and insertions.
        /// </summary>
        /// <param name="crop">Entity [Crop] which contains the crop description</param>
        /// <param name="deleteVarieties">List [Variety] which will be deleted</param>
        /// <param name="updatedVarieties">List [Variety] which will be updated</param>
        /// <param name="addedVarieties">List [Variety] which will be added</param>
        /// <param name="businessResult">BusinessResult [BusinessResult] which contains business restrictions</param>
        public void CheckVarietyUnicity(Crop crop, List<Variety> deleteVarieties, List<Variety> updatedVarieties, List<Variety> addedVarieties, BusinessResult businessResult)
        {
            // Works like the growth-stage overload that takes deleted, updated and added lists:
            // updated and added varieties are checked, pending deletions are skipped, and pending
            // updates replace their stored rows before a case-insensitive comparison. There are
            // three differences: the code query runs only for non-empty codes, SQL errors are not
            // rethrown, and violations are keyed by the variety object directly.
            List<Variety> varieties2Check = new List<Variety>();
            List<Variety> dbVarieties = null;

            if (businessResult == null)
                businessResult = new BusinessResult();

            String queryName = @"SELECT
                                        PV.Variety.VarietyId, PV.Harvest.Name
                                    FROM
                                        PV.Variety
                                        INNER JOIN PV.Harvest ON PV.Variety.VarietyId = PV.Harvest.Id
                                    WHERE
                                        PV.Harvest.Name = @Name
                                        AND PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId
                                        AND PV.Variety.DomainId = @DomainId
                                        AND PV.Variety.VarietyId <> @VarietyId;";

            String queryCode = @"SELECT
                                        VarietyId, Code
                                    FROM
                                        PV.Variety
                                    WHERE
                                        PV.Variety.Code = @Code
                                        AND PV.Variety.DomainId = @DomainId
                                        AND PV.Variety.VarietyId <> @VarietyId;";

            // The explicit null and count checks play the same role as IsNotNullOrEmpty elsewhere.
            // Updated varieties are queued before added ones.
            if (updatedVarieties != null && updatedVarieties.Count > 0)
                varieties2Check.AddRange(updatedVarieties);
            if (addedVarieties != null && addedVarieties.Count > 0)
                varieties2Check.AddRange(addedVarieties);

            using (Connect connection = new Connect())
            {
                connection.Open();

                foreach (Variety variety in varieties2Check)
                {
                    try
                    {
                        using (SqlCommand command = connection.CreateSqlCommand(queryName))
                        {
                            // Add parameters
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", variety.Name));
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", variety.BotanicalSpeciesId));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", variety.Id));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                dbVarieties = new List<Variety>();

                                while (dataReader.Read())
                                {
                                    Variety var = new Variety();
                                    var.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "VarietyId");
                                    var.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");

                                    // The first two conditions short-circuit when nothing is being
                                    // deleted. Otherwise a row survives only if no pending
                                    // deletion has its Id.
                                    if (deleteVarieties == null || deleteVarieties.Count == 0 || (deleteVarieties != null && deleteVarieties.Find(item => item.Id == var.Id) == null))
                                    {
                                        if (updatedVarieties != null && updatedVarieties.Count > 0)
                                        {
                                            // Swapping in the pending variety means a stored name
                                            // that is being changed away no longer counts as a
                                            // clash.
                                            Int32 index = updatedVarieties.FindIndex(item => item.Id == var.Id);
                                            if (index >= 0)
                                            {
                                                dbVarieties.Add(updatedVarieties[index]);
                                            }
                                            else
                                                dbVarieties.Add(var);
                                        }
                                        else
                                            dbVarieties.Add(var);
                                    }
                                }
                            }
                        }
                    }

                    catch (SqlException e)
                    {
                        new SqlDataExceptionHandlerVariety().Analyze(e, variety, businessResult);
                    }
                    // dbVarieties stays null when the name query fails before the reader opens, so
                    // a failed query adds no name violations.
                    if (dbVarieties != null && dbVarieties.Count > 0)
                    {
                        foreach (Variety var in dbVarieties)
                        {
                            if (String.Compare(var.Name, variety.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                            {
                                // Unlike the first overload, the child is keyed by the variety
                                // object itself, so no lookup in crop.Varieties is made.
                                if (crop != null)
                                    businessResult.EntitiesRef[crop].PropertiesRef["Varieties"].EntityChildRef[variety].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.VarietyUnicityName", new[] { variety.Name });
                                else
                                    businessResult.EntitiesRef[variety].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.VarietyUnicityName", new[] { variety.Name });
                            }
                        }
                    }

                    // Reset so the code pass never re-reads the name matches.
                    dbVarieties = null;

                    // Varieties without a code skip the code query entirely, so empty codes never
                    // clash.
                    if (!variety.Code.IsNullOrEmpty())
                    {
                        using (SqlCommand command = connection.CreateSqlCommand(queryCode))
                        {
                            try
                            {
                                // Add parameters
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", variety.Code));
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", variety.Id));
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                using (SqlDataReader dataReader = command.ExecuteReader())
                                {
                                    dbVarieties = new List<Variety>();

                                    while (dataReader.Read())
                                    {
                                        Variety var = new Variety();
                                        var.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "VarietyId");
                                        var.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");

                                        // Same deletion filter and update overlay as for names.
                                        if (deleteVarieties == null || deleteVarieties.Count == 0 || (deleteVarieties != null && deleteVarieties.Find(item => item.Id == var.Id) == null))
                                        {
                                            if (updatedVarieties != null && updatedVarieties.Count > 0)
                                            {
                                                Int32 index = updatedVarieties.FindIndex(item => item.Id == var.Id);
                                                if (index >= 0)
                                                {
                                                    dbVarieties.Add(updatedVarieties[index]);
                                                }
                                                else
                                                    dbVarieties.Add(var);
                                            }
                                            else
                                                dbVarieties.Add(var);
                                        }
                                    }
                                }
                            }

                            catch (SqlException e)
                            {
                                new SqlDataExceptionHandlerVariety().Analyze(e, variety, businessResult);
                            }
                            if (dbVarieties != null && dbVarieties.Count > 0)
                            {
                                foreach (Variety var in dbVarieties)
                                {
                                    // A pending code change on the matched variety counts, because
                                    // the pending copy's code is the one compared.
                                    if (String.Compare(var.Code, variety.Code, StringComparison.CurrentCultureIgnoreCase) == 0)
                                    {
                                        if (crop != null)
                                            businessResult.EntitiesRef[crop].PropertiesRef["Varieties"].EntityChildRef[variety].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.VarietyUnicityCode", new[] { variety.Code });
                                        else
                                            businessResult.EntitiesRef[variety].PropertiesRef["Code"].Violations.Add(BusinessErrorKindsPV.EntityRef.Unicity, BusinessViolationLevel.Error, "Core.List.Crop.%Activity%.Message.VarietyUnicityCode", new[] { variety.Code });
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Warns, for Sync callers only, when another variety in the domain has the same code but a
        /// different harvest name. The query still runs for every variety whatever the caller kind,
        /// but non-Sync callers get no entry. varieties must not be null, and each element's Code,
        /// Name and Id are read.
        /// </summary>
        public void CheckVarietyCodeUnicity(VarietyCollection varieties, BusinessResult businessResult)
        {
            if (businessResult == null)
                businessResult = new BusinessResult();

            // Check null parameter
            ParameterHelper.CheckNullParameter(varieties, "varieties");

            // Harvest.Name <> @Name keeps same-named varieties out, so a shared code counts only
            // when it belongs to a differently named variety. Example: code V12 on stored variety
            // Alpha and on new variety Beta returns 1; on stored Alpha and new Alpha it returns 0.
            String queryWeakName =
            @"IF EXISTS (SELECT  
                                    VarietyId
                                FROM
                                    PV.Variety
                                    INNER JOIN PV.Harvest ON PV.Harvest.Id = PV.Variety.VarietyId
                                WHERE
                                    PV.Variety.Code = @Code
                                    AND PV.Variety.DomainId = @DomainId
                                    AND PV.Harvest.Name <> @Name
                                    AND PV.Variety.VarietyId <> @VarietyId)
                            SELECT 1
                            ELSE SELECT 0;";

            // Check database uniqueness
            using (Connect connection = new Connect())
            {
                connection.Open();

                foreach (Variety variety in varieties)
                {
                    using (SqlCommand command = connection.CreateSqlCommand(queryWeakName))
                    {
                        try
                        {
                            // Add parameters
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Code", variety.Code));
                            command.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", variety.Name));
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VarietyId", variety.Id));

                            // An empty code suppresses the warning even when the query matched.
                            if ((int)command.ExecuteScalar() > 0 && !variety.Code.IsNullOrEmpty())
                            {
                                // The caller kind is read from ServiceContextPV.Current at call
                                // time, so the same input gives a warning under Sync and nothing
                                // otherwise. AddWarning receives the variety through a lambda.
                                if (PV.Common.ServiceContextPV.Current.CallerKind == ServiceCallerKind.Sync)
                                    businessResult.AddWarning(() => variety, BusinessErrorKindsPV.FieldRef.Unicity, "Core.List.Crop.%Activity%.Message.VarietyUnicityCode", variety.Code);
                            }
                        }
                        catch (SqlException e)
                        {
                            new SqlDataExceptionHandlerVariety().Analyze(e, variety, businessResult);
                            // Rethrown after analysis, as in the first CheckVarietyUnicity
                            // overload, which ends the loop for the remaining varieties.
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises an error when the stored crop's botanical species has a different attachment kind
        /// from the one now set on CropDescription.BotanicalSpecies. All three levels are
        /// null-checked before any query. The new species name comes from the entity, the old one
        /// from the database.
        /// </summary>
        public void CheckBotanicalSpeciesAttachmentChanged(Crop crop, BusinessResult businessResult)
        {
            // Check null parameters
            ParameterHelper.CheckNullParameter(crop, "crop");
            ParameterHelper.CheckNullParameter(crop.CropDescription, "crop.CropDescription");
            ParameterHelper.CheckNullParameter(crop.CropDescription.BotanicalSpecies, "crop.CropDescription.BotanicalSpecies");

            CropCollection cropCollection = new CropCollection();
            cropCollection.Add(crop);

            // cropName receives the stored species name, not a crop name. It stays empty when no
            // row matches, and then no error is added.
            String cropName = String.Empty;

            if (businessResult == null)
                businessResult = new BusinessResult();

            
            // Joins the crop to its harvest row and that row's species. The species name is
            // returned only when its AttachmentKindId differs from the new attachment kind cast to
            // int.
            String query =
                            @"   SELECT PV_System.BotanicalSpecies.Name 
                                FROM PV.Crop
                                    INNER JOIN PV.Harvest ON PV.Crop.CropId = PV.Harvest.Id
                                    INNER JOIN PV_System.BotanicalSpecies ON PV.Harvest.BotanicalSpeciesId = PV_System.BotanicalSpecies.Id
                                WHERE PV.Crop.DomainId = @DomainId
                                    AND PV.Crop.CropId = @CropId
                                    AND PV_System.BotanicalSpecies.AttachmentKindId <> @AttachmentKindId";

            // Unlike the other checks, this one runs through a DataAccessSession tied to
            // businessResult with a generic exception handler. The session is completed only when
            // businessResult.IsSuccess holds after the read, so errors already in the result also
            // keep it from completing.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<Object>>(businessResult))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.SetParam("@CropId", crop.Id);
                    command.SetParam("@AttachmentKindId", (int)crop.CropDescription.BotanicalSpecies.AttachmentKind);

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Only the first row is read, since the query filters on a single
                            // CropId.
                            cropName = DataReaderHelper.GetStringValue(reader, "Name");
                        }

                        // Commit if no error
                        if (businessResult.IsSuccess)
                            session.Complete();
                    }
                }
            }

            // The error is placed on CropDescription.NationalId, with the stored species name and
            // the new species name as message arguments.
            if (!cropName.IsNullOrEmpty())
            {
                businessResult.AddError(() =>  crop.CropDescription.NationalId, BusinessErrorKindsPV.FieldRef.Consistency, "Core.List.Crop.Message.BotanicalSpeciesAttachmentChangedError", new[] { cropName, crop.CropDescription.BotanicalSpecies.Name });
            }           
        }

        /// <summary>
        /// Builds one error that lists every crop whose stored harvest species differs from the
        /// species now set on it. All crops are validated before the transaction opens, so a
        /// missing description or species throws before any query runs.
        /// </summary>
        public void CheckBotanicalSpeciesChanged(CropCollection crops, BusinessResult businessResult)
        {
            // Check null parameters
            ParameterHelper.CheckNullParameter(crops, "crop");
            foreach (Crop crop in crops)
            {
                ParameterHelper.CheckNullParameter(crop.CropDescription, "crop.CropDescription");
                ParameterHelper.CheckNullParameter(crop.CropDescription.BotanicalSpecies, "crop.CropDescription.BotanicalSpecies");
            }

            if (businessResult == null)
                businessResult = new BusinessResult();

            // Compares species ids, not attachment kinds, so any change of species is reported.
            String query = @"IF EXISTS(SELECT PV.Crop.CropId
                                                     FROM PV.Crop
                                                     INNER JOIN PV.Harvest ON PV.Crop.CropId = PV.Harvest.Id
                                                     WHERE PV.Crop.CropId = @CropId
                                                     AND PV.Crop.DomainId = @DomainId 
                                                     AND PV.Harvest.BotanicalSpeciesId <> @BotanicalSpeciesId)
                                            SELECT 1
                                        ELSE
                                            SELECT 0;";

            String cropsName = String.Empty;

            // The queries run inside a RequiresNew TransactionScope, independent of any ambient
            // transaction. An SqlException is not caught here: it leaves the using block, and the
            // scope is disposed without Complete, which rolls it back.
            using (TransactionScope transaction = Lanlavik.Data.TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connection = new Connect())
                {
                    connection.Open();

                    foreach (Crop crop in crops)
                    {
                        using (SqlCommand command = connection.CreateSqlCommand(query))
                        {
                            // Add parameters
                            command.Parameters.Clear();
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", crop.CropDescription.BotanicalSpecies.Id));
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            command.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", (Guid)crop.Id));

                            // One query runs per crop on the same connection, and its scalar is
                            // compared with 1.
                            if ((int)command.ExecuteScalar() == 1)
                            {
                                // Names are appended after a CR LF and a dash. Two changed crops
                                // named Wheat and Barley give \r\n- Wheat\r\n- Barley as the
                                // single message argument.
                                cropsName += "\r\n- " + crop.CropDescription.Name;
                            }
                        }
                    }

                    if (!String.IsNullOrEmpty(cropsName))
                    {
                        // The error is added to the result itself, not to an entity path, so it is
                        // not tied to any one crop.
                        businessResult.Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.Error, "Core.List.Crop.Message.BotanicalSpeciesChangedSyncError", new[] { cropsName });
                    }

                    // HasViolations checks the whole result, so a violation present before the
                    // call also keeps the scope from completing.
                    if (!businessResult.HasViolations())
                    {
                        transaction.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new result holding a warning when the crop's stored FertiCropId differs from
        /// the one now set. The caller's existing results are not touched.
        /// </summary>
        public BusinessResult CheckFertiCalcNeedForCrop(Crop crop)
        {
            // Check null parameters
            ParameterHelper.CheckNullParameter(crop, "crop");

            // Under default ANSI null handling, <> does not match NULL, so no warning is raised
            // when either the stored FertiCropId or the new one is null. Example: stored A and new
            // B returns 1; stored null and new B returns 0; stored A and new null returns 0.
            String query = @"IF EXISTS(SELECT PV.Crop.CropId
                                FROM PV.Crop
                                WHERE PV.Crop.CropId = @CropId
                                AND PV.Crop.DomainId = @DomainId 
                                AND PV.Crop.FertiCropId <> @FertiCropId)

                            SELECT 1
                        ELSE
                            SELECT 0;";

            BusinessResult businessResult = new BusinessResult();

            using (Connect connection = new Connect())
            {
                connection.Open();

                try
                {
                    using (SqlCommand command = connection.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidParameter("@CropId", (Guid)crop.Id));
                        // The nullable parameter helper lets a null FertiCropId be passed, but
                        // CropDescription itself must not be null.
                        command.Parameters.Add(Common.DalTools.SqlQueryService.CreateNullableGuidParameter("@FertiCropId", crop.CropDescription.FertiCropId));
                        if ((int) command.ExecuteScalar() == 1)
                        {
                            // crop.Id.Value supplies the message argument, so crop.Id must hold a
                            // value, as the earlier cast already requires.
                            businessResult.AddWarning(BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForCrop, "Core.List.Crop.Message.FertiCalcNeededWarning", crop.Id.Value.ToString());
                        }
                    }                    
                }
                catch (SqlException e)
                {
                    // On SQL failure the exception handler receives only the result, and the
                    // method still returns that result.
                    new SqlDataExceptionHandlerCrop().Analyze(e, businessResult);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Same check for a variety: its stored NationalVarietyId is compared with
        /// variety.NationalId under the same NULL rule, and the variety's Id is the message
        /// argument.
        /// </summary>
        public BusinessResult CheckFertiCalcNeedForVariety(Variety variety)
        {
            // Check null parameters
            ParameterHelper.CheckNullParameter(variety, "variety");

            String query = @"IF EXISTS(SELECT PV.Variety.VarietyId
                                FROM PV.Variety
                                WHERE PV.Variety.VarietyId = @VarietyId
                                AND PV.Variety.DomainId = @DomainId 
                                AND PV.Variety.NationalVarietyId <> @NationalVarietyId)

                            SELECT 1
                        ELSE
                            SELECT 0;";

            BusinessResult businessResult = new BusinessResult();

            using (Connect connection = new Connect())
            {
                connection.Open();

                try
                {
                    using (SqlCommand command = connection.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidParameter("@VarietyId", variety.Id));
                        command.Parameters.Add(Common.DalTools.SqlQueryService.CreateNullableGuidParameter("@NationalVarietyId", variety.NationalId));
                        if ((int)command.ExecuteScalar() == 1)
                        {
                            businessResult.AddWarning(BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForVariety, "Core.List.Crop.Message.FertiCalcNeededWarning", variety.Id.ToString());
                        }
                    }
                }
                catch (SqlException e)
                {
                    new SqlDataExceptionHandlerVariety().Analyze(e, businessResult);
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Same check for a growth stage: its stored NationalId is compared with
        /// growthStage.NationalId under the same NULL rule.
        /// </summary>
        public BusinessResult CheckFertiCalcNeedForGrowthStage(GrowthStage growthStage)
        {
            // Check null parameters
            ParameterHelper.CheckNullParameter(growthStage, "growthStage");

            String query = @"IF EXISTS(SELECT PV.GrowthStage.Id
                                FROM PV.GrowthStage
                                WHERE PV.GrowthStage.Id = @GrowthStageId
                                AND PV.GrowthStage.DomainId = @DomainId 
                                AND PV.GrowthStage.NationalId <> @NationalGrowthStageId)

                            SELECT 1
                        ELSE
                            SELECT 0;";

            BusinessResult businessResult = new BusinessResult();

            using (Connect connection = new Connect())
            {
                connection.Open();

                try
                {
                    using (SqlCommand command = connection.CreateSqlCommand(query))
                    {
                        command.Parameters.Add(Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(Common.DalTools.SqlQueryService.CreateGuidParameter("@GrowthStageId", growthStage.Id));
                        command.Parameters.Add(Common.DalTools.SqlQueryService.CreateNullableGuidParameter("@NationalGrowthStageId", growthStage.NationalId));
                        // A hit adds a FertiCalcForGrowthStage warning, with the stage id string
                        // as message argument.
                        if ((int)command.ExecuteScalar() == 1)
                        {
                            businessResult.AddWarning(BusinessErrorKindsPV.Sync.FertiRef.FertiCalcForGrowthStage, "Core.List.Crop.Message.FertiCalcNeededWarning", growthStage.Id.ToString());
                        }
                    }
                }
                catch (SqlException e)
                {
                    new SqlDataExceptionHandlerVariety().Analyze(e, businessResult);
                }
            }

            return businessResult;
        }
        /// <summary>
        /// Returns true when the current domain holds at least one growth stage for the species.
        /// The flag starts false, and only a returned 1 sets it.
        /// </summary>
        public bool IsBotanicalSpeciesHasGrowthStages(int botanicalSpeciesId, BusinessResult businessResult)
        {
            string query = String.Empty;
            bool isBotanicalSpeciesHasGrowthStages = false;

            if (businessResult == null)
                businessResult = new BusinessResult();

            // Check null parameter
            ParameterHelper.CheckNullParameter(botanicalSpeciesId, "botanicalSpeciesId");

            using (Connect connection = new Connect())
            {
                connection.Open();
                query = @"IF EXISTS (   SELECT
                                                PV.GrowthStage.Id
                                        FROM
                                                PV.GrowthStage
                                        WHERE
                                                PV.GrowthStage.BotanicalSpeciesId = @BotanicalSpeciesId
                                                AND
                                                PV.GrowthStage.DomainId = @DomainId)
                                        SELECT 1
                                    ELSE
                                        SELECT 0;";
                
                try
                {
                    using (SqlCommand command = connection.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", botanicalSpeciesId));
                        if ((int)command.ExecuteScalar() > 0)
                        {
                            isBotanicalSpeciesHasGrowthStages = true;
                        }
                    }
                }
                catch (SqlException e)
                {
                    // If the query fails, the exception goes to the handler and false is returned.
                    // A false result alone therefore does not tell "no stages" from "query
                    // failed"; the caller has to inspect the result, which requires passing one
                    // rather than null.
                    new SqlDataExceptionHandlerCrop().Analyze(e, businessResult);
                }
            }

            return isBotanicalSpeciesHasGrowthStages;
        }
        /// <summary>
        /// Returns true when any variety in the current domain has a harvest row of this species.
        /// </summary>
        public bool IsBotanicalSpeciesHasVarieties(int botanicalSpeciesId, BusinessResult businessResult)
        {
            string query = String.Empty;
            bool isBotanicalSpeciesHasVarieties = false;

            if (businessResult == null)
                businessResult = new BusinessResult();

            // Check null parameter
            ParameterHelper.CheckNullParameter(botanicalSpeciesId, "botanicalSpeciesId");

            using (Connect connection = new Connect())
            {
                connection.Open();
                // The harvest join also matches on DomainId, so a harvest row from another domain
                // that shares the variety id is not used.
                query = @"IF EXISTS (   SELECT
                                                PV.Variety.VarietyId
                                        FROM
                                                PV.Variety
                                                INNER JOIN PV.Harvest ON (PV.Harvest.Id = PV.Variety.VarietyId AND PV.Harvest.DomainId = PV.Variety.DomainId)
                                        WHERE
                                                PV.Harvest.BotanicalSpeciesId = @BotanicalSpeciesId
                                                AND
                                                PV.Variety.DomainId = @DomainId)
                                        SELECT 1
                                    ELSE
                                        SELECT 0;";

                try
                {
                    using (SqlCommand command = connection.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@BotanicalSpeciesId", botanicalSpeciesId));
                        if ((int)command.ExecuteScalar() > 0)
                        {
                            isBotanicalSpeciesHasVarieties = true;
                        }
                    }
                }
                catch (SqlException e)
                {
                    // Failure behaves as in IsBotanicalSpeciesHasGrowthStages: the handler gets
                    // the exception with businessResult, and false is returned.
                    new SqlDataExceptionHandlerCrop().Analyze(e, businessResult);
                }
            }

            return isBotanicalSpeciesHasVarieties;
        }
    }
}
