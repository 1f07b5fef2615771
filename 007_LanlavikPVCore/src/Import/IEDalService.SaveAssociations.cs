/*
 * Stores the links made during an import between recognized items and business records in
 * PV.IEAssociatedItem and its PV.IEAssociatedItem_Variable rows, removes links still marked as
 * "create", and reads import thresholds. SaveAssociations goes through each recognition category,
 * partly through SaveRecoList and SaveRecoEnum. Each recognition that qualifies passes through
 * SaveAssociationItem, which wraps its label in a one-entry dictionary and calls SaveAssociation.
 * SaveAssociation runs in its own RequiresNew transaction: it deletes a create-marked row, then
 * updates or inserts the association, then rewrites its variables, and commits only when the
 * BusinessResult has no violations. SQL errors are recorded in a BusinessResult and are not
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Core.Import
{
    public partial class IEDalService
    {
        #region "Save associations"
        /// <summary>
        /// Upserts one association keyed by associationId and stores one variable row per
        /// dictionary entry. The steps run in this order: delete the row if it still holds the
        /// CREATE marker, update BusinessId, insert when the update touched no row, clear old
        /// variables when it did, then insert the new variables. If the caller passes a
        /// businessResult that already holds violations, every step runs but the transaction is
        /// rolled back.
        /// </summary>
        public static void SaveAssociation(Dictionary<string, string> values, Guid associationId, string businessValue, Concept concept, Guid importId, BusinessResult businessResult, FilterBase ieFilter)
        {
            ParameterHelper.CheckNullParameter(values, "values");
            ParameterHelper.CheckNullParameter(associationId, "associationId");
            ParameterHelper.CheckNullParameter(businessValue, "businessValue");
            ParameterHelper.CheckNullParameter(concept, "concept");
            ParameterHelper.CheckNullParameter(importId, "importId");

            // With a null argument a local result is used, so the caller cannot see any violation
            // or SQL error from this call.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // An empty dictionary means no database work at all, so the BusinessId is not updated
            // either.
            if (values.Count > 0)
            {
                string updateAssociatedItemQuery = string.Empty;
                SqlCommand updateAssociatedItemCommand;
                int rowAffected = 0;
                string removeAssociatedItemVariableQuery = string.Empty;
                SqlCommand removeAssociatedItemVariableCommand;
                string addAssociatedItemQuery = string.Empty;
                SqlCommand addAssociatedItemCommand;
                string addAssociatedItemVariableQuery = string.Empty;
                SqlCommand addAssociatedItemVariableCommand;
                string removeAssociatedItemQuery = string.Empty;
                SqlCommand removeAssociatedItemCommand;

                // Every statement is limited to the current DomainId, so an association id from
                // another domain matches nothing here.
                updateAssociatedItemQuery = @"  UPDATE PV.IEAssociatedItem SET BusinessId = @BusinessValue 
                                                WHERE Id = @AssociationId AND DomainId = @DomainId;";
                removeAssociatedItemVariableQuery = @" DELETE FROM PV.IEAssociatedItem_Variable WHERE IEAssociatedItemId = @AssociationId AND DomainId = @DomainId;";
                addAssociatedItemQuery = @" INSERT INTO PV.IEAssociatedItem (Id, DomainId, FarmGroupId, ConceptId, IEId, BusinessId) 
                                            VALUES (@AssociationId, @DomainId, @FarmGroupId, @ConceptId, @IEId, @BusinessValue);";
                // The variable Id is resolved by code in a scalar subquery. A code found in
                // neither domain gives NULL. A code present in both the current and the Lanlavik
                // domain returns two rows, and SQL Server raises an error that arrives as the
                // SqlException caught below.
                addAssociatedItemVariableQuery = @" INSERT INTO PV.IEAssociatedItem_Variable (IEAssociatedItemId, VariableId, DomainId, Value)
                                                    VALUES (@AssociationId, (SELECT Id FROM PV.Variable WHERE Code = @VariableCode AND (DomainId = @DomainId OR DomainId = @LanlavikDomainId)), @DomainId, @Value )";
                // Deletes the variable rows before their item, so that no variable is left
                // pointing at a removed association. Both deletes match only when the item's
                // BusinessId equals the CREATE marker.
                removeAssociatedItemQuery = @"  DELETE PV.IEAssociatedItem_Variable 
                                                        FROM PV.IEAssociatedItem_Variable, PV.IEAssociatedItem 
                                                    WHERE PV.IEAssociatedItem.Id = PV.IEAssociatedItem_Variable.IEAssociatedItemId
                                                        AND PV.IEAssociatedItem.BusinessId= @CreateValue
                                                        AND PV.IEAssociatedItem.Id= @AssociationId 
                                                        AND PV.IEAssociatedItem.DomainId= @DomainId;
                                                    DELETE PV.IEAssociatedItem
                                                        FROM PV.IEAssociatedItem
                                                    WHERE PV.IEAssociatedItem.BusinessId = @CreateValue
                                                        AND PV.IEAssociatedItem.Id= @AssociationId  
                                                        AND PV.IEAssociatedItem.DomainId= @DomainId;";

                // RequiresNew gives each call its own transaction that is independent of any
                // ambient one. Unless Complete is reached, disposing the scope rolls back every
                // statement run on this connection.
                using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (Connect connect = new Connect())
                    {
                        try
                        {
                            // All commands below share this connection and so enlist in the same
                            // scope.
                            connect.Open();
                            //remove the old association
                            using (removeAssociatedItemCommand = connect.CreateSqlCommand(removeAssociatedItemQuery))
                            {
                                removeAssociatedItemCommand.Parameters.Clear();
                                removeAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                // Example: if association A was saved earlier with the CREATE
                                // marker as BusinessId, this delete removes A. The update then
                                // affects 0 rows, and A is inserted again with the real
                                // businessValue, this import and the current farm group.
                                removeAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CreateValue", EnumHelperPV.StringValueOf(RecoImported.CREATE), false));
                                removeAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AssociationId", associationId));
                                removeAssociatedItemCommand.ExecuteNonQuery();
                            }

                            using (updateAssociatedItemCommand = connect.CreateSqlCommand(updateAssociatedItemQuery))
                            {
                                updateAssociatedItemCommand.Parameters.Clear();
                                updateAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                updateAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@BusinessValue", businessValue, false));
                                updateAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AssociationId", associationId));
                                // The row count decides between the insert path and the
                                // variable-cleanup path below.
                                rowAffected = updateAssociatedItemCommand.ExecuteNonQuery();
                            }

                            //if there is no row affected then the associated IE must be added in the DB
                            if (rowAffected == 0)
                            {
                                // Reached for a new association or for one just deleted as
                                // create-marked.
                                using (addAssociatedItemCommand = connect.CreateSqlCommand(addAssociatedItemQuery))
                                {
                                    addAssociatedItemCommand.Parameters.Clear();
                                    addAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AssociationId", associationId));
                                    addAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // The farm group is read through the same open connection and
                                    // may be null.
                                    addAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", new RecognitionDalService().UserFarmGroupId(connect)));
                                    // The concept's string value must be numeric. A
                                    // FormatException from this conversion is not a SqlException
                                    // and is not caught here.
                                    addAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", Convert.ToInt32(EnumHelperPV.StringValueOf(concept), CultureInfo.InvariantCulture)));
                                    addAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@IEId", importId));
                                    addAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@BusinessValue", businessValue, false));
                                    addAssociatedItemCommand.ExecuteNonQuery();
                                }
                            }

                            //If the association has been updated, its old variables are deleted
                            if (rowAffected != 0)
                            {
                                // On the update path the old variables are removed, so the inserts
                                // below replace them instead of adding to them. A newly inserted
                                // item has no variables to remove.
                                using (removeAssociatedItemVariableCommand = connect.CreateSqlCommand(removeAssociatedItemVariableQuery))
                                {
                                    removeAssociatedItemVariableCommand.Parameters.Clear();
                                    removeAssociatedItemVariableCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    removeAssociatedItemVariableCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AssociationId", associationId));
                                    removeAssociatedItemVariableCommand.ExecuteNonQuery();
                                }
                            }

                            // Each key is a variable code and each value is the label stored for
                            // it, one insert per entry. The variable Id is looked up by code in
                            // either the current domain or the Lanlavik domain.
                            for (int i = 0; i < values.Count; i++)
                            {
                                // A new command is built for each entry. ElementAt walks the
                                // dictionary in its enumeration order.
                                using (addAssociatedItemVariableCommand = connect.CreateSqlCommand(addAssociatedItemVariableQuery))
                                {
                                    addAssociatedItemVariableCommand.Parameters.Clear();
                                    addAssociatedItemVariableCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    addAssociatedItemVariableCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                                    addAssociatedItemVariableCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AssociationId", associationId));
                                    addAssociatedItemVariableCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@VariableCode", values.ElementAt(i).Key, false));
                                    addAssociatedItemVariableCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@Value", values.ElementAt(i).Value, false));
                                    addAssociatedItemVariableCommand.ExecuteNonQuery();
                                }
                            }

                            //Deadlock management (Rule executed in transaction management if there are no violation)
                            if (!businessResult.HasViolations())
                            {
                                //No lock for the import because the validation rules is on the user and we can not have failed modification because of shared lock
                                if (ieFilter.FilterInfoLevels != FilterInfoLevels.ImportData)
                                {
                                    // Locks the PV.IE row of this import inside the transaction,
                                    // before it commits. The lock is skipped when the filter level
                                    // is ImportData.
                                    SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept.IE, "PV.IE", new List<TableKeyColumn>() { new TableKeyColumn() { Name = "Id", Value = importId.ToString() } }, connect, businessResult);
                                }
                                // Skipped when violations exist, so the scope is disposed
                                // uncompleted and all changes above are undone.
                                scope.Complete();
                            }
                        }
                        catch (SqlException sqlException)
                        {
                            // The exception is turned into violations on businessResult. The scope
                            // was not completed, so the work is rolled back.
                            new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs SaveRecoList and SaveRecoEnum first, then the remaining categories. A null or empty
        /// category is skipped, and an item is skipped when its business key is unset. Each item is
        /// saved in its own transaction through SaveAssociationItem, so a failure on one item does
        /// not undo the items saved before it.
        /// </summary>
        public static void SaveAssociations(IEAssociations associations, Guid importId, IEFilter ieFilter)
        {
            SaveRecoList(associations, importId, ieFilter);
            SaveRecoEnum(associations, importId, ieFilter);
            if (!EnumerableHelper.IsNullOrEmpty(associations.RecoLaboratories))
            {
                foreach (LaboratoryRecognition laboratory in associations.RecoLaboratories)
                {
                    if (!GuidHelper.IsNullOrEmpty(laboratory.BusinessId))
                    {
                        // The Guid business id is stored as its default string form in BusinessId.
                        SaveAssociationItem(importId, laboratory, "VAR_LABORATORY_NAME", laboratory.BusinessId.ToString(), Concept.LABORATORY, ieFilter);
                    }
                }
            }

            if (!EnumerableHelper.IsNullOrEmpty(associations.RecoSupplies))
            {
                foreach (SupplyRecognition supply in associations.RecoSupplies)
                {
                    if (!GuidHelper.IsNullOrEmpty(supply.BusinessId))
                    {
                        SaveAssociationItem(importId, supply, "VAR_SUPPLY_NAME", supply.BusinessId.ToString(), Concept.SUPPLY, ieFilter);
                    }
                }
            }

            if (!EnumerableHelper.IsNullOrEmpty(associations.RecoExternalThirds))
            {
                foreach (ExternalThirdRecognition created in associations.RecoExternalThirds)
                {
                    if (!GuidHelper.IsNullOrEmpty(created.BusinessId))
                    {
                        // Each category passes its own variable code and concept, which decide the
                        // variable row and the ConceptId.
                        SaveAssociationItem(importId, created, "VAR_EXTERNALTHIRD_NAME", created.BusinessId.ToString(), Concept.EXTERNALTHIRD, ieFilter);
                    }
                }
            }

            if (!EnumerableHelper.IsNullOrEmpty(associations.RecoSuppliers))
            {
                foreach (ExternalThirdRecognition supplier in associations.RecoSuppliers)
                {
                    if (!GuidHelper.IsNullOrEmpty(supplier.BusinessId))
                    {
                        // Suppliers use the same recognition type as external thirds but are saved
                        // under their own variable code and concept.
                        SaveAssociationItem(importId, supplier, "VAR_SUPPLIER_NAME", supplier.BusinessId.ToString(), Concept.SUPPLIER, ieFilter);
                    }
                }
            }

            if (!EnumerableHelper.IsNullOrEmpty(associations.RecoFarmingKinds))
            {
                foreach (FarmingKindRecognition farmingKind in associations.RecoFarmingKinds)
                {
                    if (farmingKind.BusinessId.HasValue)
                    {
                        // The nullable BusinessId is cast to int and written with the invariant
                        // culture. For example, an underlying value of 3 becomes "3".
                        SaveAssociationItem(importId, farmingKind, "VAR_FARMINGKIND_NAME", ((int)farmingKind.BusinessId.Value).ToString(CultureInfo.InvariantCulture), Concept.FARMINGKIND, ieFilter);
                    }
                }
            }

            if (!EnumerableHelper.IsNullOrEmpty(associations.RecoPlots))
            {
                foreach (PlotRecognition plot in associations.RecoPlots)
                {
                    // The check is on PlotId, but the stored business value is built from other
                    // fields.
                    if (!GuidHelper.IsNullOrEmpty(plot.PlotId))
                    {
                        // Code, FarmId and HarvestYearId are concatenated with no separator to
                        // form the plot's business value.
                        SaveAssociationItem(importId, plot, "VAR_PLOT_NAME", plot.Code + plot.FarmId.ToString() + plot.HarvestYearId.ToString(), Concept.PLOT, ieFilter);
                    }
                }
            }

            if (!EnumerableHelper.IsNullOrEmpty(associations.RecoAnimalCategories))
            {
                foreach (AnimalCategoryRecognition animalCategory in associations.RecoAnimalCategories)
                {
                    if (!GuidHelper.IsNullOrEmpty(animalCategory.BusinessId))
                    {
                        SaveAssociationItem(importId, animalCategory, "VAR_ANIMALCATEGORY_NAME", animalCategory.BusinessId.ToString(), Concept.ANIMALCATEGORY, ieFilter);
                    }
                }
            }
        }

        /// <summary>
        /// Handles categories whose business ids are ints. A zero id, a null id, or a juridical
        /// status that maps to Unknown is not saved. Ints are formatted with the current culture.
        /// </summary>
        public static void SaveRecoEnum(IEAssociations associations, Guid importId, IEFilter ieFilter)
        {
            int businessId;

            if (!EnumerableHelper.IsNullOrEmpty(associations.RecoJuridicalStatus))
            {
                foreach (JuridicalStatusRecognition juridicalStatus in associations.RecoJuridicalStatus)
                {
                    businessId = juridicalStatus.BusinessId;
                    // A juridical status is saved only when its int converts to a
                    // JuridicalStatusKinds other than Unknown.
                    if (EnumHelperPV.EnumValueOf<JuridicalStatusKinds>(businessId.ToString(CultureInfo.CurrentCulture)) != JuridicalStatusKinds.Unknown)
                    {
                        businessId = juridicalStatus.BusinessId;
                        SaveAssociationItem(importId, juridicalStatus, "VAR_JURIDICALSTATUS_NAME", businessId.ToString(CultureInfo.CurrentCulture), Concept.JURIDICALSTATUS, ieFilter);
                    }
                }
            }

            if (!EnumerableHelper.IsNullOrEmpty(associations.RecoFarmLaborKind))
            {
                foreach (FarmLaborKindRecognition farmLaborKind in associations.RecoFarmLaborKind)
                {
                    // For this category a BusinessId of 0 means "not associated".
                    if (farmLaborKind.BusinessId != 0)
                    {
                        businessId = farmLaborKind.BusinessId;
                        SaveAssociationItem(importId, farmLaborKind, "VAR_FARMLABORKIND_KIND", businessId.ToString(CultureInfo.CurrentCulture), Concept.FARMLABORKIND, ieFilter);
                    }
                }
            }

            if (!EnumerableHelper.IsNullOrEmpty(associations.RecoDestructionModes))
            {
                foreach (DestructionModeRecognition destructionMode in associations.RecoDestructionModes)
                {
                    // Null collapses to 0 here, so null and 0 are both skipped. For example, null
                    // becomes 0 and is skipped, while 5 is saved as "5".
                    businessId = destructionMode.BusinessId ?? default;
                    if (businessId != default)
                    {
                        // The cast to Value cannot throw here, because a null was turned into 0
                        // and stopped by the check above.
                        businessId = destructionMode.BusinessId.Value;
                        SaveAssociationItem(importId, destructionMode, "VAR_DESTRUCTIONMODE_NAMEIP", businessId.ToString(CultureInfo.CurrentCulture), Concept.DESTRUCTIONMODE, ieFilter);
                    }
                }
            }

            if (!EnumerableHelper.IsNullOrEmpty(associations.RecoResidues))
            {
                foreach (ResidueRecognition residue in associations.RecoResidues)
                {
                    businessId = residue.BusinessId ?? default;
                    if (businessId != default)
                    {
                        businessId = residue.BusinessId.Value;
                        SaveAssociationItem(importId, residue, "VAR_RESIDUE_NAME", businessId.ToString(CultureInfo.CurrentCulture), Concept.RESIDUE, ieFilter);
                    }
                }
            }
        }

        /// <summary>
        /// Handles crops, operations, targets and units. Crops and units are filtered with
        /// GuidHelper.IsNullOrEmpty, while operations and targets are filtered only on HasValue.
        /// </summary>
        private static void SaveRecoList(IEAssociations associations, Guid importId, IEFilter ieFilter)
        {
            if (!EnumerableHelper.IsNullOrEmpty(associations.RecoCrops))
            {
                foreach (CropRecognition crop in associations.RecoCrops)
                {
                    if (!GuidHelper.IsNullOrEmpty(crop.BusinessId))
                    {
                        // The nullable id is unwrapped after the check, and its default string
                        // form becomes BusinessId.
                        SaveAssociationItem(importId, crop, "VAR_CROP_NAMEP", crop.BusinessId.Value.ToString(), Concept.CROP, ieFilter);
                    }
                }
            }

            if (!EnumerableHelper.IsNullOrEmpty(associations.RecoOperations))
            {
                foreach (OperationRecognition operation in associations.RecoOperations)
                {
                    if (operation.BusinessId.HasValue)
                    {
                        SaveAssociationItem(importId, operation, "VAR_OPERATION_NAME", operation.BusinessId.Value.ToString(), Concept.OPERATION, ieFilter);
                    }
                }
            }

            if (!EnumerableHelper.IsNullOrEmpty(associations.RecoTargets))
            {
                foreach (TargetRecognition target in associations.RecoTargets)
                {
                    if (target.BusinessId.HasValue)
                    {
                        // Only a target that carries a value reaches this call.
                        SaveAssociationItem(importId, target, "VAR_TARGET_NAME", target.BusinessId.Value.ToString(), Concept.TARGET, ieFilter);
                    }
                }
            }

            if (!EnumerableHelper.IsNullOrEmpty(associations.RecoUnits))
            {
                foreach (UnitRecognition unit in associations.RecoUnits)
                {
                    if (!GuidHelper.IsNullOrEmpty(unit.BusinessId))
                    {
                        SaveAssociationItem(importId, unit, "VAR_UNIT_YIELDSYMBOLP", unit.BusinessId.Value.ToString(), Concept.UNIT, ieFilter);
                    }
                }
            }
        }

        /// <summary>
        /// Skips a recognition with a null or empty AssociationLabel. Otherwise the label is stored
        /// as the only variable, under varName. Violations go into a result that belongs to this
        /// call and are not passed back to the caller.
        /// </summary>
        private static void SaveAssociationItem(Guid importId, RecognitionBase reco, string varName, string businessId, Concept recoConcept, IEFilter ieFilter)
        {
            if (!string.IsNullOrEmpty(reco.AssociationLabel))
            {
                BusinessResult businessResult = new BusinessResult();

                var values = new Dictionary<string, string>();
                values.Add(varName, reco.AssociationLabel);

                if (reco.AssociationId == Guid.Empty)
                {
                    // The new id is written back onto the recognition. A later save of the same
                    // object then reuses it and takes the update path.
                    reco.AssociationId = Guid.NewGuid();
                }
                SaveAssociation(values, reco.AssociationId, businessId, recoConcept, importId, businessResult, ieFilter);
            }
        }
        #endregion

        #region "Delete create association"
        /// <summary>
        /// Removes every association of this import and concept whose BusinessId is still the
        /// CREATE marker, variables first. It matches on IEId and ConceptId rather than on one
        /// association id. Unlike the methods above, it is an instance method.
        /// </summary>
        public void DeleteCreateAssociation(Concept concept, Guid importId, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(concept, "concept");
            ParameterHelper.CheckNullParameter(importId, "importId");

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // The variable/item delete order matches SaveAssociation, but here the rows are
            // matched by import and concept.
            string removeAssociatedItemQuery = string.Empty;
            SqlCommand removeAssociatedItemCommand;

            removeAssociatedItemQuery = @"  DELETE PV.IEAssociatedItem_Variable 
                                                    FROM PV.IEAssociatedItem_Variable, PV.IEAssociatedItem 
                                                WHERE PV.IEAssociatedItem.Id = PV.IEAssociatedItem_Variable.IEAssociatedItemId
                                                    AND PV.IEAssociatedItem.BusinessId= @CreateValue
                                                    AND PV.IEAssociatedItem.IEId= @IEId 
                                                    AND PV.IEAssociatedItem.ConceptId= @ConceptId 
                                                    AND PV.IEAssociatedItem.DomainId= @DomainId;
                                                DELETE PV.IEAssociatedItem
                                                    FROM PV.IEAssociatedItem
                                                WHERE PV.IEAssociatedItem.BusinessId = @CreateValue
                                                    AND PV.IEAssociatedItem.IEId= @IEId 
                                                    AND PV.IEAssociatedItem.ConceptId= @ConceptId
                                                    AND PV.IEAssociatedItem.DomainId= @DomainId;";

            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        connect.Open();
                        //remove the old association
                        using (removeAssociatedItemCommand = connect.CreateSqlCommand(removeAssociatedItemQuery))
                        {
                            removeAssociatedItemCommand.Parameters.Clear();
                            removeAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            removeAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@CreateValue", EnumHelperPV.StringValueOf(RecoImported.CREATE), false));
                            // The concept's string value must be numeric, as in SaveAssociation.
                            removeAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", Convert.ToInt32(EnumHelperPV.StringValueOf(concept), CultureInfo.InvariantCulture)));
                            removeAssociatedItemCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@IEId", importId));
                            removeAssociatedItemCommand.ExecuteNonQuery();
                        }

                        // A caller's result that already holds violations also prevents the
                        // commit, so the delete is rolled back.
                        if (!businessResult.HasViolations())
                        {
                            scope.Complete();
                        }
                    }
                    catch (SqlException sqlException)
                    {
                        // SQL errors are recorded as violations. The scope stays uncompleted, so
                        // nothing is deleted.
                        new SqlDataExceptionHandler<object>().Analyze(sqlException, businessResult);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a threshold for an import, concept and configuration type on the caller's open
        /// connection. Returns 0 when no row matches. The domain searched depends on isUserData.
        /// </summary>
        internal static BusinessResult<int> GetIEThresholds(Guid importId, Concept conceptId, ConfigurationType configurationType, bool isUserData, Connect connect)
        {
            int value = 0;
            string query = @" SELECT PV.IEThreshold.Value AS Value                                           
                                                FROM PV.IEThreshold
                                            WHERE PV.IEThreshold.DomainId = @DomainId 
                                                AND PV.IEThreshold.IETaskPVId = @IEId
                                                AND PV.IEThreshold.ConceptId = @ThresholdConceptId
                                                AND PV.IEThreshold.ConfigurationTypeId = @ConfigurationTypeId";
            BusinessResult<int> businessResult = new BusinessResult<int>();
            // The session reports data errors into businessResult through the handler type given
            // here.
            using (DataAccessSession<SqlDataExceptionHandler<Threshold>> session = new DataAccessSession<SqlDataExceptionHandler<Threshold>>(connect, businessResult))
            {
                using (DataAccessCommand cmdGetList = session.CreateSqlCommand(query))
                {
                    cmdGetList.Parameters.Clear();
                    // User data is read in the current domain. Otherwise the threshold is read
                    // from the Lanlavik domain.
                    if (isUserData)
                    {
                        // User data is looked up in the current domain.
                        cmdGetList.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    }
                    else
                    {
                        BusinessResult contextLanlavikDomainResult;
                        // The Lanlavik domain id is taken from the context. Its out result is not
                        // read here.
                        cmdGetList.SetParam("@DomainId", PVContextService.GetLanlavikDomain(out contextLanlavikDomainResult));
                    }
                    // The concept's data value must parse as an int with the invariant culture.
                    // Otherwise Int32.Parse throws.
                    cmdGetList.SetParam("@ThresholdConceptId", Int32.Parse(EnumHelper.GetDataValue(conceptId), CultureInfo.InvariantCulture));
                    // The configuration type is stored by its enum number.
                    cmdGetList.SetParam("@ConfigurationTypeId", ((int)configurationType));
                    cmdGetList.SetParam("@IEId", importId);
                    using (DataAccessReaderResult reader = cmdGetList.ExecuteReader())
                    {
                        // Only the first row is read. If there are several matches, the others are
                        // ignored.
                        if (reader.Read())
                        {
                            value = reader.GetValue<int>("Value");
                        }
                    }

                    // The session is completed only when no error was recorded.
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            // Set even on failure, in which case it stays 0, so callers should check IsSuccess
            // before trusting the value.
            businessResult.Value = value;
            return businessResult;
        }
        #endregion
    }
}
