/*
 * Feeds the report iteration named by StaticName with the calculated fields of one intervention.
 * InitCycleWithParameters first looks for the intervention id in the action iteration in the tree;
 * failing that, it uses a parent harvest-movement iteration. It stores that id as the single
 * CycleIds entry. NeedIterationData later reads CycleIds[0], adds farm, decision-maker and
 * amount-kind context taken from other iterations and from its parameters, and loads only the
 * fields the iteration declares. Requests for other iteration names are passed on through
 * NeedOtherIteration.
 */
using Lanlavik.Data;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// IterationRequest pour la liste des champs calculés d'un intervention
    /// </summary>
    public class ActionCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Nom de l'itération
        /// </summary>
        public override string Name
        {
            get { return StaticName; }
        }
        /// <summary>
        /// Nom de l'itération
        /// </summary>
        public static string StaticName
        {
            get { return "Intervention_champs_calcules"; }
        }

        /// <summary>
        /// Liste des noms des champs calculés utilisés
        /// </summary>
        public List<String> UsedFields { get; set; }

        #region Public methods

        /// <summary>
        /// NeedIterationData
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only this iteration's own name is served here; every other name goes to
            // NeedOtherIteration below.
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    Guid? farmId = null;
                    Guid? decisionMakerId = null;
                    int? amountKindId = null;

                    // The farm and decision-maker ids stay null when their iteration is not in the
                    // tree, and the filter then carries null for them.
                    Iteration farmIteration = IterationRequestBase
                        .GetIterationInTree(FarmIterationRequest.StaticName,e.Iteration);
                    if (farmIteration != null)
                    {
                        farmId = (Guid)farmIteration.CurrentDataRecord["EXPLOIT_IDT"];
                    }

                    Iteration actionIteration = IterationRequestBase
                        .GetIterationInTree(ActionIterationRequest.StaticName, e.Iteration);
                    if (actionIteration != null)
                    {
                        decisionMakerId = (Guid?)actionIteration.CurrentDataRecord["INTERV_IDT_DECIDEUR_CHANTIER"];
                    }

                    if(this.IterationParameters != null)
                    {
                        // The cast expects any parameters set on this request to be
                        // ActionCalculatedPropertiesIterationParameters; another type throws and
                        // is handled by the catch below.
                        amountKindId = ((ActionCalculatedPropertiesIterationParameters)this.IterationParameters).AmountKindId;
                    }

                    //Liste champs
                    this.UsedFields = new List<string>();
                    // Collects the name of every field the iteration declares, so the loader
                    // receives the exact list of calculated properties to return.
                    foreach (var theField in e.Iteration.Fields)
                    {
                        UsedFields.Add(theField.Name);
                    }

                    BusinessResult businessResult = new BusinessResult();
                    // ActionId depends on CycleIds having been filled by InitCycleWithParameters.
                    // If CycleIds is null or empty, the indexing throws and the catch reports it
                    // without e.DataSource being set here.
                    ActionCalculatedPropertiesPrintingFilter dalFilter = new ActionCalculatedPropertiesPrintingFilter
                    {
                        ActionId = this.CycleIds[0],
                        UsedFields = UsedFields,
                        FarmId = farmId,
                        DecisionMakerId = decisionMakerId,
                        AmountKindId = amountKindId
                    };

                    e.DataSource = new DataAccessDalService().LoadActionCalculatedProperties(dalFilter, Connect, businessResult);
                }
                catch (Exception ex)
                {
                    // Any failure while gathering context or loading goes to
                    // IterationExceptionHandler instead of leaving the event handler.
                    IterationExceptionHandler handler = new IterationExceptionHandler();
                    handler.Analyze(ex, this);
                }
            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }

            // True is returned in every branch, including after a handled exception.
            return true;
        }

        /// <summary>
        /// InitCycleWithParameters
        /// </summary>
        /// <param name="iteration"></param>
        /// <param name="idForDataContext"></param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // Stays null, and CycleIds stays unchanged, when neither an action iteration nor a
            // parent harvest-movement iteration is found.
            idForDataContext = default(Guid?);

            Iteration actionIteration = IterationRequestBase.GetIterationInTree(ActionIterationRequest.StaticName, iteration);

            if (actionIteration != null)
            {
                idForDataContext = (Guid?)actionIteration.CurrentDataRecord["INTERV_IDT"];
                this.InitCycleFromActionId(idForDataContext.Value);
            }
            else
            {
                // Fallback lookup: only a parent iteration of the harvest-movement kind is
                // searched, and its PRODRECMOV_IDTINTERV column is taken as the intervention id.
                Iteration plotActionSupportHarvestIteration = IterationRequestBase.GetParentIterationInTree(PlotActionSupportHarvestMovementIterationRequest.StaticName, iteration);
                if (plotActionSupportHarvestIteration != null)
                {
                    idForDataContext = (Guid?)plotActionSupportHarvestIteration.CurrentDataRecord["PRODRECMOV_IDTINTERV"];
                    this.InitCycleFromActionId(idForDataContext.Value);
                }
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Initialiser le cycle à partir de ActionId (de type INTERV_IDT)
        /// </summary>
        /// <param name="actionId"></param>
        /// <returns></returns>
        public int InitCycleFromActionId(Guid actionId)
        {
            // Clears any earlier SelectedIds and makes actionId the only cycle id; the returned
            // count is the number of ids stored, which is 1 for any input.
            this.SelectedIds = null;
            List<Guid> Ids = new List<Guid>();
            Ids.Add(actionId);
            if (Ids.Count > 0)
            {
                CycleIds = Ids;
            }
            return Ids.Count;
        }
        #endregion
    }
}
