using Lanlavik.Data;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System.Collections.Generic;
using System;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// Top-level report iteration over farm groups; it has no parent to derive a cycle from, so
    /// only user-selected or preset cycle ids restrict it.
    /// </summary>
    public class FarmGroupIterationRequest : IterationRequestBase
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
            get { return "Groupe_exploitation"; }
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
                    FarmGroupFilter filter;
                    BusinessResult businessResult = new BusinessResult();
                    List<Lanlavik.Data.FormatState.SortedColumn> sortedColumns = null;

                    // Si l'utilisateur a sélectionné des lignes, on filtre le résultat avec ces ids
                    List<Guid> idsList = new List<Guid>(); // On peut filtrer les résultats par Ids
                    if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                    {
                        idsList = this.SelectedIds;
                    }
                    // Sinon, filtre par les lignes du cycle (avec les critères de sélection)
                    else if (this.CycleIds != null && this.CycleIds.Count > 0)
                    {
                        idsList = this.CycleIds;
                    }
                    // On appelle la dalService pour la requête sql
                    filter = new FarmGroupFilter { FarmGroupIds = idsList };
                    DataAccessDalService service = new DataAccessDalService();
                    e.DataSource = service.LoadFarmGroup(filter, GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this), null, businessResult);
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

        /// <inheritdoc />
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // Rien a faire pour cet object
        }
    }
}
