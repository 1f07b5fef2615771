/*
 * Supplies the rows of the "Client_livre" print iteration: the distinct third parties that
 * received harvest movements from realized actions in one harvest year. When an iteration is
 * initialised, InitCycleWithParameters finds the enclosing harvest-year iteration and passes that
 * year's id to InitCycleFromHarvestYearId. InitCycleFromHarvestYearId queries the third ids,
 * optionally limited to the plots chosen in the iteration parameters, and stores them in CycleIds.
 * NeedIterationData later turns SelectedIds, or else CycleIds, into a DeliveryThirdFilter and
 * loads the rows. Initialisation must therefore run before the data request, because
 * NeedIterationData only reads the ids that were stored earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

using Microsoft.Data.SqlClient;

using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Progiciel.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.DataAccess;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    #region DeliveryThird

    public class DeliveryThirdIterationRequest:IterationRequestBase
    {
        #region Propriétés
        public override string Name
        { 
            get 
            {
                return StaticName;
            }
        }

        public static string StaticName
        { 
            get  
            {
                return "Client_livre";
            }
        }
        #endregion

        #region Méthodes

        /// <summary>
        /// idForDataContext stays null when there is no harvest-year ancestor, and in that case the
        /// cycle ids are not reset here.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Iteration iterationHarvestYear = GetParentIterationInTree(HarvestYearIterationRequest.StaticName, iteration);

            if (iterationHarvestYear != null)
            {
                // On récupère l'annee de recolte
                // Dans le DC, on ne récupérera que les plots de l'année de rétolse
                idForDataContext = (Guid)iterationHarvestYear.CurrentDataRecord["IDT"];
                // The unboxing cast requires IDT to hold a boxed Guid; a null or any other type
                // throws before the cycle is filled.
                InitCycleFromHarvestYearId(idForDataContext.Value);
            }
        }

        /// <summary>
        /// Clears SelectedIds so that NeedIterationData falls back to the cycle. Returns the number
        /// of third ids read. CycleIds is replaced only when at least one id came back, so an empty
        /// result leaves the earlier CycleIds in place.
        /// </summary>
        public Int32 InitCycleFromHarvestYearId(Guid harvestYearId)
        {
            this.SelectedIds = null;
            List<Guid> deliveryThirdIds = new List<Guid>();
            SqlCommand sqlCommand;

            List<Guid> plotIds = null;
            if (this.IterationParameters != null)
            {
                // The cast assumes the parameters are DeliveryThirdIterationParameters; a null or
                // empty SelectedPlotIds means no plot restriction.
                plotIds = ((DeliveryThirdIterationParameters)this.IterationParameters).SelectedPlotIds;
            }

            Connect connect = this.Connect;

            try
            {
                // L'ordre de récup des ID des intervenants ne doit pas etre modifié
                string query = @"SELECT 
                                            PV.ActionSupport_HarvestMovement.ThirdId
                                        FROM
	                                        PV.Action
                                            INNER JOIN PV.ActionSupport ON (PV.ActionSupport.DomainId = PV.Action.DomainId AND PV.ActionSupport.ActionId = PV.Action.Id)
                                            INNER JOIN PV.ActionSupport_HarvestMovement ON (PV.ActionSupport_HarvestMovement.DomainId = PV.ActionSupport.DomainId AND PV.ActionSupport_HarvestMovement.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupport_HarvestMovement.SupportId = PV.ActionSupport.SupportId)
                                            INNER JOIN PV.Plot ON (PV.Plot.DomainId = PV.ActionSupport.DomainId AND PV.Plot.SupportId = PV.ActionSupport.SupportId)
                                        WHERE
	                                        PV.Action.DomainId = @DomainId	                                        
	                                        AND
	                                        PV.Action.ActionStatusId = @ActionStatusId
	                                        AND
	                                        PV.Action.HarvestYearId = @HarvestYearId ";
                // The SQL clause and the table-valued @SelectedPlotIds parameter are added under
                // the same condition and must stay in step, since the query only names
                // @SelectedPlotIds when the parameter exists.
                if (plotIds != null && plotIds.Any())
                {
                    query += @" AND
                                      PV.Plot.Id IN (Select Id From @SelectedPlotIds) ";
                }

                // The grouping yields each ThirdId once; for example, three movements delivered to
                // the same third give a single id.
                query += " GROUP BY PV.ActionSupport_HarvestMovement.ThirdId ; ";
                sqlCommand = connect.CreateSqlCommand(query);
                sqlCommand.Parameters.Clear();
                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@ActionStatusId", (int)Common.ActionStatus.Realized));
                sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId));
                if (plotIds != null && plotIds.Any())
                {
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SelectedPlotIds", plotIds));
                }

                using (SqlDataReader reader = sqlCommand.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        deliveryThirdIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "ThirdId"));
                    }
                }

            }
            catch (Exception ex)
            {
                // If the handler returns instead of throwing, any ids read before the failure are
                // still used below.
                new IterationExceptionHandler().Analyze(ex, this);
            }

            if (deliveryThirdIds.Count > 0)
            {
                this.CycleIds = deliveryThirdIds;
            }

            return deliveryThirdIds.Count;
        }

        #endregion
        
        #region Event handling

        /// <summary>
        /// Always returns true. Only a request for this iteration's own name is served here.
        /// </summary>
        public override bool NeedIterationData(Object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    DeliveryThirdFilter filter;
                    BusinessResult returnResult = new BusinessResult();

                    List<Guid> multiOutgoingMovementIds = new List<Guid>();

                    List<SortedColumn> sortedColumns = null;

                    // SelectedIds takes precedence over CycleIds. When both are empty, an empty id
                    // list goes into the filter.
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                    {
                        multiOutgoingMovementIds = this.SelectedIds;
                    }
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                    {
                        multiOutgoingMovementIds = this.CycleIds;
                    }

                    // Pour cette impression, il ne peut pas y avoir de sélection sur les années de récolte
                    filter = new DeliveryThirdFilter
                    {
                        DeliveryThirdIds = multiOutgoingMovementIds
                    };

                    // sortedColumns is always null here, so only the iteration's SortDescriptions
                    // reach GetOrderBy.
                    e.DataSource = DataAccessDalService.LoadDeliveryThird(
                        filter,
                        GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this),
                        null,
                        returnResult);
                }
                catch (Exception ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this);
                }
            }
            else
            {
                // Requests for any other iteration name are handed on unchanged.
                NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }

        #endregion
    }

    #endregion

}
