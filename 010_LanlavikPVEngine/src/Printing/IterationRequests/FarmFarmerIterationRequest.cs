using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess.FarmLabor;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System;
using System.Collections.Generic;
using System.Data;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// Report iteration that lists the farm labor rows linked to the farm currently printed by the
    /// parent farm iteration, then loads them for the report engine.
    /// </summary>
    public class FarmFarmerIterationRequest : IterationRequestBase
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
            get { return "Exploitation_Exploitants"; }
        }

        /// <summary>
        /// Without a farm iteration above this one in the tree, the out id stays null and the cycle
        /// is left as it was.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Iteration parentIter = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (parentIter != null)
            {
                // The cast assumes the parent record always carries a non-null EXPLOIT_IDT; a
                // missing or DBNull value would throw here, outside any try block.
                idForDataContext = (Guid)parentIter.CurrentDataRecord["EXPLOIT_IDT"];
                this.InitCycleFromFarmId(idForDataContext);
            }
        }

        /// <summary>
        /// Returns the number of ids found, which is 0 both when the farm has none and when the
        /// query failed and the handler did not rethrow.
        /// </summary>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            // On repasse à null au cas où l'utilisateur a sélectionné des contrats et qu'il veut les imprimés tous
            this.SelectedIds = null;
            List<Guid> farmFarmerIds = new List<Guid>();
            try
            {
                Connect connectionBase = Connect;
                string sqlSelectQuery = @"SELECT
                                        PV.Farm_FarmLabor.FarmLaborId AS FarmLaborId
                                    FROM
                                        PV.Farm_FarmLabor
                                    WHERE
                                        PV.Farm_FarmLabor.FarmId = @FarmId
                                        AND
                                        PV.Farm_FarmLabor.DomainId = @DomainId ";
                Microsoft.Data.SqlClient.SqlCommand cmd = connectionBase.CreateSqlCommand(sqlSelectQuery);
                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                using (Microsoft.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        farmFarmerIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "FarmLaborId"));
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
            this.CycleIds = farmFarmerIds;
            return farmFarmerIds.Count;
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
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    FarmLaborFilter filter;
                    BusinessResult businessResult = new BusinessResult();
                    List<Lanlavik.Data.FormatState.SortedColumn> sortedColumns = null;
                    List<Guid> idsList = new List<Guid>(); // On peut filtrer les résultats par Ids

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
                    foreach (Field field in e.Iteration.Fields)
                    {

                        usedFieldName.Add(field.Name);
                    }

                    // On appelle la dalService pour la requête sql
                    filter = new FarmLaborFilter();
                    filter.FarmLaborIds = idsList;
                    filter.UsedFields = usedFieldName;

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
        #endregion IIterationRequest
    }
}
