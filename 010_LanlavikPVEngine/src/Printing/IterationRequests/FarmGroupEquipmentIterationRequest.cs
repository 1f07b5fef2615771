/*
 * Supplies a farm group's equipment rows to a report iteration. When the iteration sits under a
 * farm iteration, InitCycleWithParameters takes the current farm's id. InitCycleFromFarmId then
 * queries the ids of equipment in that farm's group, optionally adding the group's company and
 * optionally limited to a preset list, and those ids become CycleIds. NeedIterationData builds an
 * EquipmentPrintingFilter from SelectedIds or those cycle ids plus the iteration parameters, and
 * asks DataAccessDalService for the rows. AliasFromColumnName maps report column names to the
 * aliases of those rows.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;


using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class FarmGroupEquipmentIterationRequest : IterationRequestBase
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
            // NeedIterationData serves only an iteration with exactly this name; any other
            // iteration is passed on through NeedOtherIteration.
            get { return "GroupeDExploitation_Materiel"; }
        }

        /// <summary>
        /// When no farm iteration is found above this one, idForDataContext stays null and no cycle
        /// is built. Otherwise the farm's EXPLOIT_IDT value from the parent's current record
        /// becomes both the data-context id and the farm filter. The unboxing cast throws if that
        /// field holds no Guid.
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
        /// Returns the number of equipment ids read. A query error is handed to
        /// IterationExceptionHandler, and the method then returns the count of ids read before the
        /// error.
        /// </summary>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            // On repasse à null au cas où l'utilisateur a sélectionné des contrats et qu'il veut les imprimés tous
            this.SelectedIds = null;
            SqlCommand cmd;
            List<Guid> equipmentIds = new List<Guid>();

            // A l'initialisation des paramètres, cette classe a pu définir les paramètres ci-dessous
            short farmGroupindicator = 0;                 // Indicateur pour savoir si il faut filtrer sur 'farmgroupid' ou sur 'farmgroupid ou companyid'
            List<Guid> setEquipmentIds = new List<Guid>(); // Filtre sur les matériels d'un groupe d'exploitation

            // When parameters are set they must be a FarmGroupEquipmentIterationParameters,
            // because this cast sits outside the try block and would throw to the caller. Without
            // parameters the indicator stays 0 and no preset list applies.
            if ((FarmGroupEquipmentIterationParameters)this.IterationParameters != null)
            {
                farmGroupindicator = ((FarmGroupEquipmentIterationParameters)this.IterationParameters).WithCompanyEquipment;
                setEquipmentIds = ((FarmGroupEquipmentIterationParameters)this.IterationParameters).SelectedEquipmentIds;
            }

            try
            {
                Connect connectionBase = Connect;
                // The WHERE clause opens a parenthesis around the farm-group test so that the
                // optional company test can join it by OR, while the domain test and the optional
                // id test, joined by AND, apply to both branches.
                string sqlSelectQuery = @"SELECT
                                        PV.Equipment.Id as EquipmentId
                                    FROM
                                        PV.Equipment
                                    WHERE
                                        PV.Equipment.DomainId = @DomainId
                                        AND
                                        (
                                            PV.Equipment.FarmGroupId IN (SELECT PV.Farm.FarmGroupId
                                                                        FROM PV.Farm
                                                                        WHERE PV.Farm.FarmId = @FarmId AND PV.Farm.DomainId = @DomainId) ";
                // Only the value 1 adds the company branch; any other value keeps the farm group
                // alone. The LEFT OUTER JOIN yields a null CompanyId for a farm with no group, and
                // IN never matches null.
                if (farmGroupindicator == 1)
                {
                    sqlSelectQuery += @" OR PV.Equipment.CompanyId IN (SELECT PV.FarmGroup.CompanyId
                                                                FROM
                                                                    PV.Farm
                                                                    LEFT OUTER JOIN PV.FarmGroup ON PV.FarmGroup.Id = PV.Farm.FarmGroupId
                                                                WHERE PV.Farm.FarmId = @FarmId AND PV.Farm.DomainId = @DomainId) ";
                }
                // Closes the parenthesis opened in the base query, and must be appended whether or
                // not the OR branch was, or the statement would not parse.
                sqlSelectQuery += " ) ";
                // Example: with indicator 1 and two preset ids, the condition reads DomainId =
                // @DomainId AND (group match OR company match) AND Id IN (SELECT Id FROM
                // @EquipmentIds). A null or empty preset list adds no id condition, so it means no
                // restriction rather than no equipment.
                if (setEquipmentIds != null && setEquipmentIds.Count > 0)
                {
                    sqlSelectQuery += "  AND PV.Equipment.Id IN (SELECT Id FROM @EquipmentIds) ";
                }
                sqlSelectQuery += ";";

                cmd = connectionBase.CreateSqlCommand(sqlSelectQuery);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                // This test must stay the same as the one that appends the IN clause, so the table
                // parameter is added exactly when the query text names @EquipmentIds.
                if (setEquipmentIds != null && setEquipmentIds.Count > 0)
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@EquipmentIds", setEquipmentIds));
                }
                // Each row gives one Guid, read through the EquipmentId alias set in the SELECT.
                using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        equipmentIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "EquipmentId"));
                    }

                    reader.Close();
                }
            }
            catch (System.Exception e)
            {
                IterationExceptionHandler excepHandler = new IterationExceptionHandler();
                excepHandler.Analyze(e, this);
            }

            if (equipmentIds.Count > 0)
            {
                this.CycleIds = equipmentIds;
            }

            return equipmentIds.Count;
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
            // Either way the method returns true. A failure inside this branch is handed to
            // IterationExceptionHandler, so e.DataSource is not assigned by this call.
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    EquipmentPrintingFilter filter;
                    BusinessResult businessResult = new BusinessResult();
                    List<Lanlavik.Data.FormatState.SortedColumn> sortedColumns = null;
                    List<Guid> idsList = new List<Guid>(); // On peut filtrer les résultats par Ids

                    // Filtre
                    filter = new EquipmentPrintingFilter();
                    // Copies the period, harvest year and display options into the filter, and
                    // keeps the parameters' sorted columns for GetOrderBy.
                    if (this.IterationParameters != null)
                    {
                        FarmGroupEquipmentIterationParameters parameters = this.IterationParameters as FarmGroupEquipmentIterationParameters;
                        sortedColumns = parameters.SortedColumns;
                        filter.StartingDate = parameters.StartingDate;
                        filter.EndingDate = parameters.EndingDate;
                        filter.HarvestYearId = parameters.HarvestYearId;
                        filter.PeriodKindId = parameters.PeriodKindId;
                        filter.DisplayDepreciation = parameters.DisplayDepreciation;
                        filter.OnlyWithEquiMaint = parameters.OnlyWithEquiMaint;
                    }

                    // The farm filter comes from the current record of the farm iteration found
                    // above this one, the same EXPLOIT_IDT value that InitCycleWithParameters
                    // used.
                    if (e.Iteration?.ParentIteration != null)
                    {
                        Iteration parentIter = GetParentIterationInTree(FarmIterationRequest.StaticName, e.Iteration);
                        if (parentIter != null)
                        {
                            filter.FarmId = (Guid)parentIter.CurrentDataRecord["EXPLOIT_IDT"];
                        }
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

                    // Ids chosen by the user win over the cycle ids. When both are null or empty,
                    // an empty list is passed on.
                    filter.EquipmentIds = idsList;

                    // On appelle la dalService pour la requête sql
                    DataAccessDalService service = new DataAccessDalService();
                    e.DataSource = service.LoadEquipment(filter, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, businessResult);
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
        /// Returns the alias used in the loaded rows for a report column name, by exact,
        /// case-sensitive comparison. Any name not listed yields null. Example: xEquipmentFarm
        /// gives NOM_GROUPE_EXPLOITATION, while xequipmentfarm gives null.
        /// </summary>
        public override string AliasFromColumnName(string columnName)
        {
            // Itération principale
            if (columnName == "xEquipmentOrder")
            {
                return "NUM_ORDRE";
            }

            if (columnName == "xEquipmentName")
            {
                return "NOM";
            }

            if (columnName == "xEquipmentKind")
            {
                return "FAMILLE";
            }

            if (columnName == "xEquipmentFarm")
            {
                return "NOM_GROUPE_EXPLOITATION";
            }

            if (columnName == "xEquipmentHorsePower")
            {
                return "PUISSANCE";
            }

            if (columnName == "xEquipmentRegistration")
            {
                return "IMMATRICULATION";
            }

            if (columnName == "xEquipmentCapacity")
            {
                return "CAPACITE";
            }

            if (columnName == "xEquipmentComment")
            {
                return "COMMENTAIRE";
            }

            if (columnName == "xEquipmentVisibility")
            {
                return "VISIBLE";
            }

            if (columnName == "xEquipmentSelfPropelled")
            {
                return "AUTOMOTEUR";
            }

            if (columnName == "xROMANumber")
            {
                return "NUM_ROMA";
            }

            if (columnName == "xPurchaseDate")
            {
                return "DATE_ACHAT";
            }

            if (columnName == "xLastControlDate")
            {
                return "DATE_DERNIER_CONTROL";
            }

            if (columnName == "xControlReference")
            {
                return "REFERENCE_CONTROLE";
            }

            return null;
        }
        #endregion IIterationRequest
    }
}
