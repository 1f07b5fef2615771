/*
 * Feeds the Appros_entrees_sorties report iteration with input and output movements for one supply
 * record. InitCycleWithParameters takes the IDT of the current row of the enclosing supply-plot
 * iteration as the sole cycle id and records the active farm id in FarmId. NeedIterationData
 * builds a filter for InOutMovementLoader from the first cycle or selected id, FarmId, and the
 * dates, harvest year and period kind in InOutMovementsSupplyIterationParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Economic.Stock.Supply;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class InOutMovementsSupplyIterationRequest : IterationRequestBase
    {
        public override string Name
        {
            get { return StaticName; }
        }

        public static string StaticName
        {
            get { return "Appros_entrees_sorties"; }
        }

        /// <summary>
        /// Set only by InitCycleWithParameters when a parent supply iteration exists; otherwise it
        /// keeps Guid.Empty or an earlier value.
        /// </summary>
        public Guid FarmId { get; set; }

        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;

            // Recherche de l'itération d'approvisionnement des parcelles
            Iteration parentSupply = GetParentIterationInTree(SupplyPlotActionIterationRequest.StaticName, iteration);

            if (parentSupply != null)
            {
                idForDataContext = (Guid)parentSupply.CurrentDataRecord["IDT"];
                this.InitCycleFromSupplyId(idForDataContext);
                
                //Initialisation Exploitation active
                Iteration parentFarm = GetIterationInTree(FarmIterationRequest.StaticName, iteration);
                // The farm lookup runs only after a supply row was found, so FarmId is refreshed
                // in step with the supply cycle id.
                this.FarmId = (Guid)parentFarm.CurrentDataRecord["EXPLOIT_IDT"];
            }
        }

        /// <summary>
        /// Initialise l'id de cycle, à partir de l'identifiant d'approvisionnement trouvé
        /// </summary>
        /// <param name="supplyId">supplyId</param>
        private void InitCycleFromSupplyId(Guid? supplyId)
        {
            List<Guid> ids = new List<Guid>();

            // Ajout, s'il y a lieu, de l'id de l'approvisionnement sous le curseur
            if (!Lanlavik.GuidHelper.IsNullOrEmpty(supplyId))
            {
                ids.Add(supplyId.Value);
            }
            // A null or empty supply id leaves CycleIds unchanged.
            if (ids.Count > 0)
            {
                CycleIds = ids;
            }
        }

        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                var supplyIds = new List<Guid>();

                if (this.SelectedIds != null && this.SelectedIds.Count > 0)
                {
                    supplyIds = this.SelectedIds;
                }
                else if (this.CycleIds != null && this.CycleIds.Count > 0)
                {
                    supplyIds = this.CycleIds;
                }

                var iterParam =  this.IterationParameters as InOutMovementsSupplyIterationParameters;

                // supplyIds must hold at least one id, because First() throws
                // InvalidOperationException on an empty list. Only the first id is used, even when
                // several are selected. No try block surrounds this branch, so such exceptions
                // reach the caller.
                var filter = new InOutMovementPrintingFilter
                {
                    EndingDate = iterParam.EndingDate,
                    StartingDate = iterParam.StartingDate,
                    SupplyId = supplyIds.First(),
                    HarvestYearId = iterParam.HarvestYearId,
                    PeriodKindId = iterParam.PeriodKindId,
                    FarmId = this.FarmId
                };
                
                e.DataSource = InOutMovementLoader.LoadInOutMovements(filter, null);
            }
            else
            {
                NeedOtherIteration(this.Name, sender, e);
            }
            // Returns true in both branches.
            return true;
        }
    }
}
