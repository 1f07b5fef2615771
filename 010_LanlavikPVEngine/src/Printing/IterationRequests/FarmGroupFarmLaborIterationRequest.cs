/*
 * Supplies a farm group's farm labor to a report iteration. When the iteration lies under a farm
 * iteration, InitCycleWithParameters reads the current farm's id. InitCycleFromFarmId then queries
 * the ids of farm labor in that farm's group, optionally limited to a preset list, and stores them
 * as CycleIds even when there are none. NeedIterationData prefers the user's SelectedIds, falls
 * back to the cycle, and skips loading for an empty cycle. It then asks FarmLaborDalService for
 * the rows, with the iteration's fields, period and action-kind filters. AliasFromColumnName maps
 * report column names to the aliases of those rows.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess.FarmLabor;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class FarmGroupFarmLaborIterationRequest : IterationRequestBase
    {
        #region IIterationRequest

        /// <summary>
        /// Req quest name
        /// </summary>
        public override string Name
        {
            get { return StaticName; }
        }

        public static string StaticName
        {
            // NeedIterationData serves only an iteration with exactly this name; all others go to
            // NeedOtherIteration.
            get { return "GroupeDExploitation_MainDOeuvre"; }
        }

        /// <summary>
        /// With no farm iteration above, idForDataContext stays null and CycleIds keeps whatever
        /// value it held. The unboxing cast throws if EXPLOIT_IDT holds no Guid.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Iteration parentIter = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (parentIter != null)
            {
                idForDataContext = (Guid)parentIter.CurrentDataRecord["EXPLOIT_IDT"];
                this.InitCycleFromFarmId(idForDataContext);
            }
        }

        /// <summary>
        /// Returns the number of farm labor ids read. A query error is handed to
        /// IterationExceptionHandler, and the ids read before the error still become the cycle.
        /// </summary>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            // On repasse à null au cas où l'utilisateur a sélectionné des contrats et qu'il veut les imprimés tous
            this.SelectedIds = null;
            SqlCommand cmd;
            List<Guid> farmLaborIds = new List<Guid>();

            // A l'initialisation des paramètres, cette classe a pu définir les paramètres ci-dessous

            List<Guid> setFarmLaborIds = new List<Guid>();// Filtre sur les main d'œuvres d'un groupe d'exploitation

            // When parameters are present they must be a FarmGroupFarmLaborIterationParameters;
            // the cast sits outside the try block, so another type throws to the caller.
            if ((FarmGroupFarmLaborIterationParameters)this.IterationParameters != null)
            {
                setFarmLaborIds = ((FarmGroupFarmLaborIterationParameters)this.IterationParameters).SelectedFarmLaborIds;
            }
            try
            {
                Connect connectionBase = Connect;
                // Farm labor is matched through the farm's group, not the farm itself, so every
                // farm of one group gets the same list. A farm with a null FarmGroupId, or a null
                // farmId, matches nothing, which gives an empty cycle.
                string sqlSelectQuery = @"SELECT
                                        PV.FarmLabor.FarmLaborId as FarmLaborId
                                    FROM
                                        PV.FarmLabor
                                    WHERE
                                        PV.FarmLabor.FarmGroupId IN (SELECT PV.Farm.FarmGroupId
                                                                    FROM PV.Farm
                                                                    WHERE PV.Farm.FarmId = @FarmId AND PV.Farm.DomainId = @DomainId)
                                        AND
                                        PV.FarmLabor.DomainId = @DomainId ";
                // A null or empty preset list adds no condition, meaning all of the group's labor.
                // Example: with three preset ids of which only one belongs to the group, one id is
                // read.
                if (setFarmLaborIds != null && setFarmLaborIds.Count > 0)
                {
                    sqlSelectQuery += "  AND PV.FarmLabor.FarmLaborId IN (SELECT Id FROM @FarmLaborIds) ";
                }
                cmd = connectionBase.CreateSqlCommand(sqlSelectQuery);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                // Kept in step with the test above so that the table parameter exists exactly when
                // the query names @FarmLaborIds.
                if (setFarmLaborIds != null && setFarmLaborIds.Count > 0)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmLaborIds", setFarmLaborIds));
                }
                using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        // One Guid per row, read through the FarmLaborId alias set in the SELECT.
                        farmLaborIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "FarmLaborId"));
                    }

                    reader.Close();
                }
            }
            catch (System.Exception e)
            {
                IterationExceptionHandler excepHandler = new IterationExceptionHandler();
                excepHandler.Analyze(e, this);
            }

            // Set even when nothing was found, so that NeedIterationData lists none for this farm.
            this.CycleIds = farmLaborIds;

            return farmLaborIds.Count;
        }

        /// <summary>
        /// Event triggered when a NeedData is needed concerning type of request
        /// </summary>
        /// <remarks>
        /// "sender" and "e" are fill by event's publisher.
        ///  You need to explicitly fill "resultSetIndex" in "NeedDataEventArgs" argument 
        ///  if query have multiple output result set (BEWARE that index is 0 based).
        /// </remarks>
        /// <param name="sender">The event publisher</param>
        /// <param name="e">Event parameter. "e.DataSource" has to be filled.</param>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // The method always returns true. A failure inside this branch is handed to
            // IterationExceptionHandler, so e.DataSource is not assigned by this call.
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    FarmLaborFilter filter;
                    BusinessResult businessResult = new BusinessResult();
                    List<Lanlavik.Data.FormatState.SortedColumn> sortedColumns = null;
                    List<Guid> idsList = new List<Guid>(); // On peut filtrer les résultats par Ids

                    // These sorted columns feed GetOrderBy together with the iteration's own sort
                    // descriptions.
                    if (this.IterationParameters != null)
                    {
                        sortedColumns = ((FarmGroupFarmLaborIterationParameters)this.IterationParameters).SortedColumns;
                    }

                    // Si l'utilisateur a sélectionné des lignes, on filtre le résultat avec ces ids
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                    {
                        idsList = this.SelectedIds;
                    }
                    // Sinon, filtre par les lignes du cycle (avec les critères de sélection)
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                    {
                        idsList = this.CycleIds;
                    }
                    // A farm without farm labor has an empty cycle: it lists none, where the
                    // loader would read no id as every farm labor.
                    else if (this.CycleIds != null)
                    {
                        return true;
                    }

                    // Usedfields
                    List<string> usedFieldName = new List<string>();
                    // Collects the name of every field the report iteration declares, in order,
                    // for the loader's UsedFields.
                    foreach (Field field in e.Iteration.Fields)
                    {

                        usedFieldName.Add(field.Name);
                    }
                    // On appelle la dalService pour la requête sql
                    filter = new FarmLaborFilter();
                    // idsList can still be empty here only when CycleIds is null, that is when no
                    // cycle was built, for instance because no farm iteration lies above.
                    filter.FarmLaborIds = idsList;
                    filter.UsedFields = usedFieldName;
                    // The period bounds and the planned and realized flags narrow the loaded rows
                    // beyond the id list; without parameters they are left as the filter sets
                    // them.
                    if (this.IterationParameters != null)
                    {
                        sortedColumns = ((FarmGroupFarmLaborIterationParameters)this.IterationParameters).SortedColumns;
                        filter.StartingDate = ((FarmGroupFarmLaborIterationParameters)this.IterationParameters).StartingDate;
                        filter.EndingDate = ((FarmGroupFarmLaborIterationParameters)this.IterationParameters).EndingDate;
                        filter.IsPlannedAction = ((FarmGroupFarmLaborIterationParameters)this.IterationParameters).IsPlannedAction;
                        filter.IsRealizedAction = ((FarmGroupFarmLaborIterationParameters)this.IterationParameters).IsRealizedAction;
                    }
                    FarmLaborDalService service = new FarmLaborDalService();
                    e.DataSource = service.LoadFarmLabor(filter, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, businessResult);
                }
                catch (System.Exception ex)
                {
                    IterationExceptionHandler excepHandler = new IterationExceptionHandler();
                    excepHandler.Analyze(ex, this);
                }
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }

        /// <summary>
        /// Maps report column names to row aliases by exact, case-sensitive match. Example:
        /// xFarmLaborMobilePhoneNumber gives TELEPHONE_PORTABLE.
        /// </summary>
        public override string AliasFromColumnName(string columnName)
        {
            //Itération principale
            if (columnName == "xFarmLaborOrder")
            {
                return "NUM_ORDRE";
            }

            if (columnName == "xROPONumber")
            {
                return "NUM_ROPO";
            }

            if (columnName == "xFarmLaborName")
            {
                return "NOM";
            }

            if (columnName == "xFarmLaborFirstName")
            {
                return "PRENOM";
            }

            if (columnName == "xFarmLaborKind")
            {
                return "TYPE";
            }

            if (columnName == "xFarmLaborFarm")
            {
                return "NOM_GROUPE_EXPLOITATION";
            }

            if (columnName == "xFarmLaborIdentification")
            {
                return "NUM_INSEE";
            }

            if (columnName == "xFarmLaborStartingDate")
            {
                return "DATE_DEBUT";
            }

            if (columnName == "xFarmLaborEndingDate")
            {
                return "DATE_FIN";
            }

            if (columnName == "xFarmLaborAddress")
            {
                return "ADRESSE";
            }

            if (columnName == "xFarmLaborPostalCode")
            {
                return "CODE_POSTAL";
            }

            if (columnName == "xFarmLaborCity")
            {
                return "COMMUNE";
            }

            if (columnName == "xFarmLaborPhoneNumber")
            {
                return "TELEPHONE";
            }

            // Attention : numéro mobile <=> numéro portable
            if (columnName == "xFarmLaborMobilePhoneNumber")
            {
                return "TELEPHONE_PORTABLE";
            }

            if (columnName == "xFarmLaborFaxNumber")
            {
                return "FAX";
            }

            if (columnName == "xFarmLaborEmailAdress")
            {
                return "EMAIL";
            }

            if (columnName == "xFarmLaborComment")
            {
                return "COMMENTAIRE";
            }

            if (columnName == "xFarmLaborIsVisible")
            {
                return "VISIBLE";
            }
            // Any column name not listed above gets no alias.
            return null;
        }
        #endregion IIterationRequest
    }

}
