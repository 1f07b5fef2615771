/*
 * Runs read-only SQL lookups for the import/export tool: plot ids for a set of farms, farm ids
 * found from sirets, and variable codes paired with their values. It also holds two rules that
 * decide whether an import variable is shown or kept. Each query opens its own DataAccessSession
 * bound to a BusinessResult, fills result.Value from a reader, and completes the session only
 * while the result still reports success. GetFarmIds passes Organization customers to
 * GetOrganismFarmIds, which runs up to three queries in sequence. The instance rule rewrites the
 * ImportVariable it receives and reads and sets the _isFarmRightManaged field, so the order in
 * which variables reach it matters.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Task;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Classe des méthode d'acces à la base de données du serveur pour l'outil import/export
    /// </summary>
    public partial class IEDalService
    {
        #region Queries de récupération de données

        /// <summary>
        /// Méthode de récupération de la liste des parcelles
        /// </summary>
        /// <param name="farmIds">liste des exploitations</param>
        /// <param name="subscriptionCode">souscription recherchée.</param>
        /// <param name="harvestYearId">Id de l'année sélectionnée</param>
        internal static BusinessResult<List<Guid>> GetPlotIds(List<Guid> farmIds, string subscriptionCode, Guid harvestYearId)
        {
            // The command is a UNION of two SELECTs. The first returns main and previous-undersown
            // plots, the second returns secondary plots. UNION also drops any id returned by both
            // halves.
            string command = @"SELECT Plot.Id
                            FROM PV.Plot ";
            // When the subscription code is null or empty, neither the joins nor the
            // SubscriptionCode clauses are added. Every plot of the farms, year and kinds then
            // matches, whatever its specification.
            if (subscriptionCode.IsNotNullOrEmpty())
            {
                // A main or previous-undersown plot is matched through the specification linked to
                // its MainPlotId, not its own Id.
                command += @"INNER Join PV.Specification_Plot on PV.Specification_Plot.PlotId = PV.Plot.MainPlotId And Specification_Plot.DomainId = PV.Plot.DomainId
                                INNER Join PV.Specification on PV.Specification.Id = PV.Specification_Plot.SpecificationId AND PV.Specification.DomainId = PV.Specification_Plot.DomainId";
            }
            command += @" WHERE PV.Plot.DomainId = @DomainId 
                                AND PV.Plot.FarmId In (Select Id From @FarmIds) 
                                AND PV.Plot.HarvestYearId = @HarvestYearId
                                AND (PV.Plot.PVPlotKindId = @PVPlotKindMain or PV.Plot.PVPlotKindId = @PVPlotKindPreviousUndersown)";
            if (subscriptionCode.IsNotNullOrEmpty())
            {
                command += " AND PV.Specification.SubscriptionCode = @SubscriptionCode";
            }
            // The second half repeats the domain, farm and harvest year filters for secondary
            // plots only.
            command += @" UNION
                            SELECT Plot.Id
                            FROM PV.Plot ";
            if (subscriptionCode.IsNotNullOrEmpty())
            {
                // A secondary plot is matched through the specification linked to its own Id.
                command += @" INNER Join PV.Specification_Plot on PV.Specification_Plot.PlotId = PV.Plot.Id And Specification_Plot.DomainId = PV.Plot.DomainId
                                INNER Join PV.Specification on PV.Specification.Id = PV.Specification_Plot.SpecificationId AND PV.Specification.DomainId = PV.Specification_Plot.DomainId";
            }
            command += @" WHERE PV.Plot.DomainId = @DomainId 
                                AND PV.Plot.FarmId In (Select Id From @FarmIds) 
                                AND PV.Plot.HarvestYearId = @HarvestYearId
                                AND (PV.Plot.PVPlotKindId = @PVPlotKindSecondary )";
            if (subscriptionCode.IsNotNullOrEmpty())
            {
                command += "AND PV.Specification.SubscriptionCode = @SubscriptionCode";
            }
            command += ";";

            BusinessResult<List<Guid>> result = new BusinessResult<List<Guid>>();
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var dac = session.CreateSqlCommand(command))
                {
                    // Parameters are cleared before they are filled, so each name below is bound
                    // exactly once on this command.
                    dac.Parameters.Clear();
                    // Every query in this class filters on the current domain id.
                    dac.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The farm ids are sent as a table parameter, which the SQL reads with Select
                    // Id From @FarmIds. An empty list therefore yields no plots.
                    dac.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmIds", farmIds));
                    var ConceptIds = new List<int>
                    {
                        (int)Concept.PvPlot,
                        (int)Concept.EnvironmentPlot,
                        (int)Concept.PvMainPlot
                    };
                    dac.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ConceptIds", ConceptIds));
                    dac.SetParam("@SubscriptionCode", subscriptionCode);
                    dac.SetParam("@HarvestYearId", harvestYearId);
                    dac.SetParam("@PVPlotKindMain", (int)PVPlotKind.Main);
                    dac.SetParam("@PVPlotKindSecondary", (int)PVPlotKind.Secondary);
                    dac.SetParam("@PVPlotKindPreviousUndersown", (int)PVPlotKind.PreviousUndersown);
                    using (var reader = dac.ExecuteReader())
                    {
                        // The list is created before the first read, so a query that returns no
                        // rows leaves an empty list rather than null.
                        result.Value = new List<Guid>();
                        while (reader.Read())
                        {
                            result.Value.Add(reader.GetValue<Guid>("Id"));
                        }
                    }
                    // The session is completed only when the result still reports success after
                    // the rows have been read.
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return result;
        }

        #endregion Queries de récupération de données

        /// <summary>
        /// Méthode de récupération d'une exploitation grace à son siret.
        /// </summary>
        /// <param name="sirets">ensemble de siret des exploitations</param>
        /// <param name="customerKind">Type du client</param>
        /// <param name="subscriptionCode">souscription recherchée.</param>
        /// <returns>Une liste d'identifiant d'exploitations</returns>
        internal static BusinessResult<List<Guid>> GetFarmIds(List<string> sirets, CustomerKind customerKind, string subscriptionCode)
        {
            var result = new BusinessResult<List<Guid>>();
            // Organization customers go through a separate multi-query lookup. The query below is
            // used for every other customer kind.
            if (customerKind == CustomerKind.Organization)
            {
                return GetOrganismFarmIds(sirets, subscriptionCode);
            }

            // A farm matches when its Third record's NationalIdentification is one of the sirets
            // and its farm group is linked through FarmGroupCollabPlatform to a Specification
            // carrying the subscription code. There is no DISTINCT, so a farm linked to two such
            // specifications comes back twice.
            string command = @" Select FarmId
                                FROM PV.Farm
                                INNER JOIN PV.Third On Third.Id=PV.Farm.FarmId AND PV.Third.DomainId = Farm.DomainId
                                INNER JOIN PV.FarmGroup on FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId  = Farm.DomainId
	                            INNER JOIN PV.FarmGroupCollabPlatform on FarmGroupCollabPlatform.FarmGroupId = FarmGroup.Id And FarmGroupCollabPlatform.DomainId = FarmGroup.DomainId
								INNER JOIN PV.Specification On PV.Specification.Id = PV.FarmGroupCollabPlatform.SpecificationId And PV.Specification.DomainId = FarmGroupCollabPlatform.DomainId

                                 WHERE PV.Farm.DomainId = @DomainId                     
                                    AND PV.Specification.SubscriptionCode = @SubscriptionCode               
                                    And PV.Third.NationalIdentification in (@Sirets); ";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var dac = session.CreateSqlCommand(command))
                {
                    dac.Parameters.Clear();
                    dac.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    dac.SetParam("@SubscriptionCode", subscriptionCode);
                    // The sirets are not added as a parameter. CreateStringListParameter returns
                    // new command text for the @Sirets placeholder, so this must happen after the
                    // command is created and before ExecuteReader.
                    dac.CommandText = SqlQueryService.CreateStringListParameter(dac.CommandText, "@Sirets", sirets);

                    using (var reader = dac.ExecuteReader())
                    {
                        // When no siret matches, the value is an empty list.
                        result.Value = new List<Guid>();
                        while (reader.Read())
                        {
                            result.Value.Add(reader.GetValue<Guid>("FarmId"));
                        }
                    }

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Méthode de récupération de la liste des exploitations grace à leur siret des AMP et des exploitations hors AMP.
        /// </summary>
        /// <param name="sirets">ensemble de siret des exploitations</param>
        /// <param name="subscriptionCode">souscription recherchée.</param>
        /// <returns>La liste des identifiants d'exploitations</returns>
        internal static BusinessResult<List<Guid>> GetOrganismFarmIds(List<string> sirets, string subscriptionCode)
        {
            // All three queries report into this one result.
            var result = new BusinessResult<List<Guid>>();
            // The farm ids are kept as strings because they are later passed to
            // CreateStringListParameter, which takes a string list.
            var farmIds = new List<string>();
            // Collects the sirets of the farms the first query finds, so the remaining sirets can
            // be worked out afterwards.
            var ampSirets = new List<string>();

            // The first query finds the AMP farms: those whose farm group has OrganismClientKindId
            // 1 and a CustomerId that is neither empty nor null. This query has no subscription
            // filter.
            string command = @"SELECT 
                                    FarmId
                                    , NationalIdentification
                                FROM PV.Farm
                                INNER JOIN PV.Third On Third.Id=PV.Farm.FarmId AND PV.Third.DomainId = Farm.DomainId
                                INNER JOIN PV.FarmGroup on FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId  = Farm.DomainId
                                WHERE PV.Farm.DomainId = @DomainId 
                                    And PV.Third.NationalIdentification in (@Sirets)
                                    AND (PV.FarmGroup.OrganismClientKindId = 1 
                                    AND (PV.FarmGroup.CustomerId <>'' AND PV.FarmGroup.CustomerId Is Not  Null));";

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var dac = session.CreateSqlCommand(command))
                {
                    dac.Parameters.Clear();
                    dac.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

                    // The whole siret list is bound here. Only the third query uses the reduced
                    // list.
                    dac.CommandText = SqlQueryService.CreateStringListParameter(dac.CommandText, "@Sirets", sirets);

                    using (var reader = dac.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row adds its farm id and its siret to the two lists at the same
                            // time.
                            farmIds.Add(reader.GetValue<Guid>("FarmId").ToString());
                            ampSirets.Add(reader.GetStringValue("NationalIdentification"));
                        }
                    }

                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            // Sirets are compared as exact strings. For example, with sirets [A, B, C], if the
            // first query finds farm F1 for A, then farmIds is [F1] and siretHorsAMP is [B, C].
            // Siret A is left out of the third query, even if another farm carries it.
            List<string> siretHorsAMP = sirets.Where(s => !ampSirets.Contains(s)).ToList();

            // The list is created only after the first session ends, so it is non-null even when
            // both later queries are skipped.
            result.Value = new List<Guid>();
            // The second query runs only when at least one AMP farm was found.
            if (farmIds.Count > 0)
            {
                // Of the AMP farms found above, only those whose farm group is linked to a
                // specification carrying the subscription code are kept.
                string command2 = @"SELECT FarmId
                                            FROM PV.Farm
                                            INNER JOIN PV.FarmGroup on FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId  = Farm.DomainId
                                            INNER JOIN PV.FarmGroupCollabPlatform on FarmGroupCollabPlatform.FarmGroupId = FarmGroup.Id And FarmGroupCollabPlatform.DomainId = FarmGroup.DomainId
                                            INNER JOIN PV.Specification On PV.Specification.Id = PV.FarmGroupCollabPlatform.SpecificationId And PV.Specification.DomainId = FarmGroupCollabPlatform.DomainId                                
                                            WHERE 
                                            	PV.Farm.DomainId = @DomainId 
                                            	AND PV.Farm.FarmId IN (@AmpFarmIds)
                                            	AND PV.Specification.SubscriptionCode = @SubscriptionCode;";
                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
                {
                    using (var dac = session.CreateSqlCommand(command2))
                    {
                        dac.Parameters.Clear();
                        dac.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        dac.SetParam("@SubscriptionCode", subscriptionCode);
                        // The AMP farm ids, as strings, replace the @AmpFarmIds placeholder in the
                        // same way the sirets do.
                        dac.CommandText = SqlQueryService.CreateStringListParameter(dac.CommandText, "@AmpFarmIds", farmIds);

                        using (var reader = dac.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                result.Value.Add(reader.GetValue<Guid>("FarmId"));
                            }
                        }
                        if (result.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }
            }

            // The third query runs only when some siret matched no AMP farm.
            if(siretHorsAMP.Count > 0)
            {
                // This is the complement of the AMP condition: OrganismClientKindId other than 1
                // or null, or a CustomerId that is empty or null. These farms are returned without
                // any subscription check.
                string command3 = @"Select FarmId
                                FROM PV.Farm
                                INNER JOIN PV.Third On Third.Id = PV.Farm.FarmId AND PV.Third.DomainId = Farm.DomainId
                                INNER JOIN PV.FarmGroup on FarmGroup.Id = Farm.FarmGroupId AND FarmGroup.DomainId = Farm.DomainId
                                 WHERE PV.Farm.DomainId = @DomainId 
                                   And PV.Third.NationalIdentification in (@Sirets)  
                                   AND ((PV.FarmGroup.OrganismClientKindId != 1 or PV.FarmGroup.OrganismClientKindId is null)
                                    OR PV.FarmGroup.CustomerId ='' OR PV.FarmGroup.CustomerId Is Null);";

                using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
                {
                    using (var dac = session.CreateSqlCommand(command3))
                    {
                        dac.Parameters.Clear();
                        dac.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        dac.CommandText = SqlQueryService.CreateStringListParameter(dac.CommandText, "@Sirets", siretHorsAMP);
                        using (var reader = dac.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Results are appended after any AMP farms, so the list holds AMP
                                // farms first, then the others.
                                result.Value.Add(reader.GetValue<Guid>("FarmId"));
                            }
                        }
                        if (result.IsSuccess)
                        {
                            session.Complete();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Méthode de récupération d'un dictionnaire de variable et de valeur à insérer.
        /// </summary>
        /// <param name="variables">Liste des variables dont on souhaite avoir le code et les valeurs</param>
        /// <returns>Les variables associées aux code de variable ainsi que les valeurs pour cete dernière.</returns>
        internal static BusinessResult<Dictionary<string, List<string>>> GetValuesFromVariable(List<TaskPVInstanceVariable> variables)
        {
            string command;

            var result = new BusinessResult<Dictionary<string, List<string>>>();
            // The table parameter below holds each VariableId from the input list. Only rows found
            // in PV.Variable produce entries.
            command = @"SELECT PV.Variable.Id, PV.Variable.Code
                        FROM PV.Variable
                        WHERE PV.Variable.Id IN (Select Id From @Ids) ";
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(result))
            {
                using (var dac = session.CreateSqlCommand(command))
                {
                    dac.Parameters.Clear();
                    dac.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", variables.Select(item => item.VariableId).ToList()));
                    using (var reader = dac.ExecuteReader())
                    {
                        // The dictionary is keyed by variable Code, not by Id.
                        result.Value = new Dictionary<string, List<string>>();
                        while (reader.Read())
                        {
                            var variableId = reader.GetValue<Guid>("Id");
                            // The value is the Values list of the first input variable whose
                            // VariableId equals the row's Id, so when an id repeats, only the
                            // first entry's values are used. If two rows share a Code,
                            // Dictionary.Add throws ArgumentException.
                            result.Value.Add(reader.GetStringValue("Code"), variables.First(@var => @var.VariableId == variableId).Values);
                        }
                    }
                    if (result.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }
            return result;
        }

        #region Annexes

        /// <summary>
        /// Fonction permettant de savoir quels variables peuvent être affichées dans l'écran de paramètrage de l'import.
        /// </summary>
        /// <returns>True si l'on peut visualiser la variable.</returns>
        public static bool AuthorizeVariableBO(DefaultFilterSettings defaultFilterSettings, Concept importConcept, LookupIEVariable lookupVariable, FunctionManager functionManager)
        {
            // Here result set to true means the variable is hidden. The method returns the
            // negation, so true means visible.
            var result = false;

            // Farm group name, siret and farm name are hidden for a Lanlavik solution, or for an
            // Organisation solution when the current user is of the Lanlavik kind.
            if (lookupVariable.Code == "VAR_FARMGROUP_NAME" || lookupVariable.Code == "VAR_FARMGROUP_SIRET" || lookupVariable.Code == "VAR_FARMGROUP_FARMNAME")
            {
                if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Lanlavik ||
                    (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Organization && FunctionManagerServerHelper.GetUserKind(functionManager, null, new BusinessResult()) == UserKind.Lanlavik))
                {
                    result = true;
                }
            }

            // The remaining rules are checked only when the farm group rule has not already hidden
            // the variable.
            if (result == false)
            {
                // A farm-concept variable is hidden when the import concept is not Farm, functions
                // "19" and "127" both carry the Navigation right, and the default filter settings
                // hold a non-empty farm id.
                if (importConcept != Concept.Farm && functionManager.GetFunction("19").RightType == RightType.Navigation
                    && functionManager.GetFunction("127").RightType == RightType.Navigation
                    && lookupVariable.ConceptId == (int)Concept.Farm && !GuidHelper.IsNullOrEmpty(DefaultFilterSettingsHelper.GetDefaultFarmId(defaultFilterSettings)))
                {
                    result = true;
                }
                // The company rules do not apply to Contact imports.
                if (importConcept != Concept.Contact)
                {
                    // A missing CompanyMaster function is treated the same as one with the
                    // Navigation right.
                    if (functionManager.GetFunction("CompanyMaster") == null
                       || functionManager.GetFunction("CompanyMaster").RightType == RightType.Navigation)
                    {
                        // Under these conditions, company name and siret are always hidden. The
                        // labor login is hidden only when its ConceptId differs from the import
                        // concept.
                        if (lookupVariable.Code == "VAR_COMPANY_NAME" ||
                            (lookupVariable.Code == "VAR_COMPANYLABOR_LOGIN" && lookupVariable.ConceptId != (int)importConcept) || lookupVariable.Code == "VAR_COMPANY_SIRET")
                        {
                            result = true;
                        }
                    }
                }
            }
            // For example, VAR_COMPANY_NAME in a Farm import with no CompanyMaster function sets
            // result to true, so the method returns false and the variable is not shown.
            return result == false;
        }

        /// <summary>
        /// Fonction permettant de savoir quels variables peuvent être affichées dans l'écran de paramètrage de l'import.
        /// </summary>
        /// <returns>True si l'on peut visualiser la variable.</returns>
        private bool AuthorizeVariableTreatment(DefaultFilterSettings defaultFilterSettings, Concept importConcept, ImportVariable importVariable, FunctionManager functionManager, bool isBO)
        {
            // Here result set to true means the variable is rejected. It starts as the negation of
            // AuthorizeVariable's answer for this concept and code.
            var result = !AuthorizeVariable(importConcept, importVariable.VariablePVCode, functionManager);

            // This block runs even when result is already true, so a variable can be rewritten
            // here and still be rejected.
            if (importVariable.VariablePVCode == "VAR_FARMGROUP_NAME" || importVariable.VariablePVCode == "VAR_FARMGROUP_SIRET"
                || importVariable.VariablePVCode == "VAR_FARMGROUP_FARMNAME")
            {
                // For a Lanlavik solution, or a Lanlavik user on an Organization solution, the
                // farm group variable becomes VAR_FARMGROUP_ID, optional, with no column and not
                // associated. It is then no longer read from an imported column.
                if (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Lanlavik ||
                    (FunctionManagerServerHelper.GetSolutionCustomerKind() == CustomerKind.Organization && FunctionManagerServerHelper.GetUserKind(functionManager, null, new BusinessResult()) == UserKind.Lanlavik))
                {
                    importVariable.IsRequired = false;
                    importVariable.VariablePVCode = "VAR_FARMGROUP_ID";
                    importVariable.ColumnName = string.Empty;
                    importVariable.IsAssociated = false;
                }
                else if (importConcept == Concept.ImportFarmGroup)
                {
                    // Otherwise, farm group variables are mandatory in an ImportFarmGroup import.
                    importVariable.IsRequired = true;
                }
            }

            // The farm and company rewrites below apply only to variables not already rejected.
            if (result == false)
            {
                // This is the same navigation-right condition as in AuthorizeVariableBO. The farm
                // concept and the default farm are checked separately below, so other variables
                // can reach the else branch.
                if (importConcept != Concept.Farm && functionManager.GetFunction("19").RightType == RightType.Navigation
                    && functionManager.GetFunction("127").RightType == RightType.Navigation)
                {
                    if (importVariable.Concept == Concept.Farm && !GuidHelper.IsNullOrEmpty(DefaultFilterSettingsHelper.GetDefaultFarmId(defaultFilterSettings)))
                    {
                        // Only the first farm variable handled by this instance is turned into
                        // VAR_FARM_ID. Once the flag is set, and nothing here resets it, every
                        // later farm variable is rejected.
                        if (!_isFarmRightManaged)
                        {
                            importVariable.IsRequired = false;
                            importVariable.VariablePVCode = "VAR_FARM_ID";
                            importVariable.ColumnName = string.Empty;
                            importVariable.IsAssociated = false;
                            _isFarmRightManaged = true;
                        }
                        else
                        {
                            // With a default farm, a farm variable after the first one is dropped
                            // rather than imported.
                            result = true;
                        }
                    }
                    else
                    {
                        // VAR_FARM_PROVINCIALREGISTERNUMBER est à remplacer automatiquement par "VAR_FARM_ID"
                        if ((int)importConcept == 190 && importVariable.VariablePVCode == "VAR_FARM_PROVINCIALREGISTERNUMBER")
                        {
                            // Setting Concept to Farm also keeps this variable out of the Contact
                            // rewrite that follows.
                            importVariable.VariablePVCode = "VAR_FARM_ID";
                            importVariable.ColumnName = string.Empty;
                            importVariable.IsAssociated = false;
                            importVariable.Concept = Concept.Farm;
                        }
                    }
                }
                // Unlike the farm rule, every Contact-concept variable in a non-Contact import is
                // rewritten to VAR_COMPANY_ID, optional and with no column, each time this runs.
                if (importConcept != Concept.Contact &&
                    (functionManager.GetFunction("CompanyMaster") == null
                    || functionManager.GetFunction("CompanyMaster").RightType == RightType.Navigation)
                    && importVariable.Concept == Concept.Contact)
                {
                    importVariable.IsRequired = false;
                    importVariable.VariablePVCode = "VAR_COMPANY_ID";
                    importVariable.ColumnName = string.Empty;
                    importVariable.IsAssociated = false;
                    // In BO mode the rewritten company variable is rejected. Otherwise it is kept
                    // in its rewritten form.
                    if (isBO)
                    {
                        result = true;
                    }
                }
            }

            // Returns true when the variable, possibly rewritten above, is kept for the import.
            return result == false;
        }

        #endregion Annexes
    }
}
