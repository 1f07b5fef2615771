using System;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Data.FormatState;
using Lanlavik.Data;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// PlotActionSupportThirdIterationRequest class.
    /// </summary>
    public class PlotActionSupportThirdIterationRequest : IterationRequestBase
    {
        #region public properties

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override string Name
        {
            get { return StaticName; }
        }

        /// <summary>
        /// Parametres statiques
        /// </summary>
        public static string StaticName { get { return "Parcelle_intervention_main_oeuvres"; } }

        /// <summary>
        /// Gets or sets the support id in database.
        /// </summary>
        /// KeicoF id du support: PINTERV_IDSUPPORT
        /// KeicoT id du support: INTERVPARC_SUPPORTID
        /// IG3En id du support: INTERV_SUPOPI
        /// <value>The support id.</value>
        public Guid? SupportId { get; set; }

        /// <summary>
        /// Gets or sets the action id in database.
        /// </summary>
        /// <value>The action id.</value>
        /// KeicoF id de l'action: PINTERV_IDINTERV
        /// KeicoT id de l'action: INTERVPARC_INTERVIDT
        /// IG3En id de l'action: INTERV_IDT
        public Guid? ActionId { get; set; }

        #endregion public properties

        #region constructors

        /// <summary>
        /// Three parent iteration types are tried in order, each with its own column names. The
        /// first parent found with a current record wins, even when its ids are null.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Guid? supportId = null;
            Guid? actionId = null;

            //On accède d'abord à l'élément directement parent de l'itération collaborateur (itération de PV : Parcelle_interventions)
            Reporting.Data.ReportDescription.Iteration parentIteration0 = GetParentIterationInTree(PlotActionIterationRequest.StaticName, iteration);

            if(parentIteration0 != null && parentIteration0.CurrentDataRecord != null)
            {
                // Direct casts throw InvalidCastException on DBNull, unlike the "as" cast used for
                // the third parent.
                actionId = (Guid?)parentIteration0.CurrentDataRecord["PINTERV_IDINTERV"];
                supportId = (Guid?)parentIteration0.CurrentDataRecord["PINTERV_IDSUPPORT"];
            }
            else
            {
                //Sinon on accède à l'élément Parcelle_interventions de l'itération Parcelle (IGEn)
                Reporting.Data.ReportDescription.Iteration parentIteration1 = GetParentIterationInTree(ActionPlotIterationRequest.StaticName, iteration);

                if (parentIteration1 != null && parentIteration1.CurrentDataRecord != null)
                {
                    actionId = (Guid?)parentIteration1.CurrentDataRecord["INTERVPARC_INTERVIDT"];
                    supportId = (Guid?)parentIteration1.CurrentDataRecord["INTERVPARC_SUPPORTID"];
                }
                else
                {
                    // This parent provides only an action id, so SupportId is set to null.
                    Reporting.Data.ReportDescription.Iteration parentIteration2 = GetParentIterationInTree(ActionIterationRequest.StaticName, iteration);

                    if (parentIteration2 != null && parentIteration2.CurrentDataRecord != null)
                    {
                        actionId = parentIteration2.CurrentDataRecord["INTERV_IDT"] as Guid?;                        
                    }
                }
            }

            // Always called, so a missing parent clears any ids kept from an earlier cycle.
            InitCycle(actionId, supportId);
        }

        #region InitCycle

        /// <summary>
        /// Inits the cycle.
        /// </summary>
        /// <param name="actionId">The action id.</param>
        /// <param name="supportId">The support id.</param>
        public void InitCycle(Guid? actionId, Guid? supportId)
        {
            this.ActionId = actionId;
            this.SupportId = supportId;
        }

        #endregion

        #endregion

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    PlotActionSupportThirdFilter filter;
                    BusinessResult res = new BusinessResult();
                    List<SortedColumn> columns = null;

                    filter = new PlotActionSupportThirdFilter();
                    filter.SupportId = SupportId;
                    filter.ActionId = ActionId;

                    // The cast requires LoadPlotActionSupportThird to return a SqlDataReader and
                    // throws otherwise. That exception is then caught and analyzed below.
                    e.DataSource = (SqlDataReader)new DataAccessDalService().LoadPlotActionSupportThird(filter, GetOrderBy(e.Iteration.SortDescriptions, columns, this), null, res);
                }
                catch (Exception ex)
                {
                    new IterationExceptionHandler().Analyze(ex, this);
                    return true;
                }
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }
    }
}
