/*
 * Supplies the per-supply totals iteration of an intervention. InitCycleWithParameters takes the
 * intervention id from the action iteration in the tree and records the farm id. It then queries
 * the database so that CycleIds holds that intervention id once for each distinct supply and crop
 * combination linked through the intervention's supports and plots. NeedIterationData picks an id
 * from SelectedIds or CycleIds and loads the rows for it. The load is limited to the fields and
 * sort order the iteration declares, and to the farm when one was found.
 */
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// IterationRequest pour une intervention.
    /// </summary>
    public  class ActionCropTotalSupplyIterationRequest :  IterationRequestBase
    {
        #region Attributes

        /// <summary>
        /// Set only by InitCycleWithParameters from the farm iteration's EXPLOIT_IDT. It stays null
        /// when no farm iteration exists, and the filter then receives null.
        /// </summary>
        private Guid? _farmId;

        #endregion

        #region Public  Properties

        /// <summary>
        /// Nom de l'itération.
        /// </summary>
        public override string Name
        {
            get { return StaticName; }
        }

        /// <summary>
        /// Nom de l'itération.
        /// </summary>
        public static string StaticName
        {
            get { return "Intervention_culture_total_par_appros"; }
        }

        #endregion

        #region overrides of IterationRequestBase
        

        /// <summary>
        /// Permet de traiter la méthode de traitement "NeedIterationDatA" des itérations.
        /// </summary>
        /// <param name="sender">Expéditeur de l'évènement.</param>
        /// <param name="e">Arguments supplémentaire à l'évènement.</param>
        /// <returns>Retourne un booléen indiquant si le traitement a pu être réalisé.</returns>
        public override  bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Other iteration names are handed to NeedOtherIteration, and nothing is loaded here.
            if (e.Iteration.Name != this.Name)
            {
                this.NeedOtherIteration(this.Name, sender, e);
                return true;
            }
            BusinessResult businesResult = new BusinessResult();  
            List<SortedColumn> orderByFields = null;
            var usedFields = e.Iteration.Fields.Select(f => f.Name).ToList();

            Guid actionId = Guid.Empty;
            // SelectedIds takes priority over CycleIds. Only the first entry of either list is
            // used, so the repeated ids that InitCycleFromActionId puts in CycleIds make no
            // difference here.
            if (SelectedIds.IsNotNullOrEmpty())
            {
                actionId = SelectedIds[0];
            }
            else if(CycleIds.IsNotNullOrEmpty())
            {
                actionId = CycleIds[0];
            }

            // When neither list supplies an id, actionId keeps Guid.Empty; this check then returns
            // without setting e.DataSource.
            if(actionId.IsNullOrEmpty())
            {
                return true;
            }


            var dalFilter = new ActionCropTotalSupplyPrintingFilter
            {
                ActionId = actionId,
                UsedFields = usedFields,
                FarmId = _farmId
            };

            // GetOrderBy receives the iteration's sort descriptions together with a null extra
            // column list.
            e.DataSource = DataAccessDalService.LoadActionCropTotalSupply(dalFilter, GetOrderBy(e.Iteration.SortDescriptions, orderByFields, this), null, businesResult);
            return true;
        }

        /// <summary>
        /// Permet d'initialiser le cycle de l'itération courante.
        /// </summary>
        /// <param name="iteration"> Contient l'itération courante.</param>
        /// <param name="idForDataContext">Si l'itération est l'itération racine, la méthode retourne l'id de l'intervention trouvée dans le cycle</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // The id also goes back to the caller as the data-context id. Null means no action
            // iteration was found, and the cycle is then left as it was.
            idForDataContext = GetIdForDataContext(iteration);

            var farmIteration = IterationRequestBase.GetIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (farmIteration != null)
            {
                _farmId = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
            }

            if (idForDataContext.HasValue)
            {
                this.InitCycleFromActionId(idForDataContext.Value);
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Récupère l'Id de l'intervention à afficher (null si pas d'information trouvée).
        /// </summary>
        /// <param name="iteration"></param>
        /// <returns></returns>
        private static Guid? GetIdForDataContext(Iteration iteration)
        {
            Guid? result = null;

            var actionIteration = IterationRequestBase.GetIterationInTree(ActionIterationRequest.StaticName, iteration);
            if (actionIteration != null)
            {
               // Reads INTERV_IDT from the current action record; when no action iteration is in
               // the tree, the method returns null instead.
               return (Guid?)actionIteration.CurrentDataRecord["INTERV_IDT"];
            }

            return result;
        }

        /// <summary>
        /// Initialiser le cycle à partir de ActionId (de type INTERV_IDT)
        /// </summary>
        /// <param name="actionId"></param>
        /// <returns></returns>
        private void InitCycleFromActionId(Guid actionId)
        {
            var cycleIds = new List<Guid>();
            Connect connect = Connect;

            // Joins the intervention's supports to its supplies and to the plots on those
            // supports, within the current domain. DISTINCT keeps one row per supply and crop
            // pair, and each row adds the same INTERV_IDT to cycleIds. For example, two supplies
            // on plots with three distinct crops give six rows, so CycleIds repeats the id six
            // times.
            string query = @"
SELECT DISTINCT
    PV.ActionSupport.ActionId AS INTERV_IDT, 
	PV.ActionSupply.SupplyId AS APPRO_IDT,
	PV.Plot.CropId AS CULT_IDT
FROM
    PV.ActionSupport 
		INNER JOIN PV.ActionSupply ON PV.ActionSupply.ActionId = PV.ActionSupport.ActionId AND PV.ActionSupply.DomainId = PV.ActionSupport.DomainId
		INNER JOIN PV.Plot ON PV.Plot.SupportId = PV.ActionSupport.SupportId AND PV.Plot.DomainId = PV.ActionSupport.DomainId
WHERE
    PV.ActionSupply.DomainId = @DomainId AND PV.ActionSupport.ActionId = @ActionId ";
            
            try
            {
                SqlCommand command = connect.CreateSqlCommand(query);
                // Starts from an empty parameter list, so only the domain parameter and @ActionId
                // are bound to the query.
                command.Parameters.Clear();
                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
                command.Parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@ActionId", actionId));

                using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        cycleIds.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.GetGuidFromDataReader(reader, "INTERV_IDT"));
                    }
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                // A failed query is passed to IterationExceptionHandler. In that case cycleIds may
                // be empty or only partly filled when it reaches the check below.
                var handler = new IterationExceptionHandler();
                handler.Analyze(ex, this);
            }

            // CycleIds is replaced only when at least one row was read; with no rows, the previous
            // cycle is kept.
            if(cycleIds.Count > 0)
                CycleIds = cycleIds;
        }
        #endregion
    }
}
