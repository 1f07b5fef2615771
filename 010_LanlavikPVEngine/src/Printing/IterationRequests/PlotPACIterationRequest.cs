namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    using System;
    using Lanlavik.Data;
    using Lanlavik.PV.Engine.DataAccess;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.Reporting.Data;
    using Lanlavik.Reporting.Data.Behaviors.Request;
    using Lanlavik.Reporting.Data.ReportDescription;

    /// <summary>
    /// Classe redéfinissant l'itération 'Parcelle_culturale_PAC'
    /// </summary>
    public sealed class PlotPACIterationRequest : IterationRequestBase
    {
        #region public properties
        /// <summary>
        /// Name
        /// </summary>
        public override string Name => StaticName;

        /// <summary>
        /// static name
        /// </summary>
        public static string StaticName => "Parcelle_culturale_PAC";
        #endregion
        #region public methods
        /// <summary>
        /// init cycle
        /// </summary>
        /// <param name="iteration"></param>
        /// <param name="idForDataContext"></param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            // IdForDataContext retourné.
            idForDataContext = default(Guid?);

            // ITERATION parente Exploitation de l'itération courante
            Iteration iterationFarm = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);

            if (iterationFarm != default(Iteration))
            {
                // On passe l'ID de l'exploitation de l'itération parente au data context de l'itération parcelle PAC
                idForDataContext = (Guid)iterationFarm.CurrentDataRecord["EXPLOIT_IDT"];
                // Without iteration parameters, Guid.Empty is passed as the harvest year. How that
                // value is treated is up to LoadPlotIdsFromFarmIdAndHarvestYearId.
                Guid harvestYearId = Guid.Empty;

                if (this.IterationParameters != null)
                {
                    harvestYearId = ((PlotPACIterationParameters)IterationParameters).HarvestYearId;
                }

                // On passe l'ID de l'exploitation de l'itération parente au cycle de l'itération parcelle PAC
                this.InitCycleFromFarmId((Guid)idForDataContext, harvestYearId);
            }
        }

        /// <summary>
        /// Set the data source of the iteration
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                // The data loads from CycleIds. If no farm parent was found, the cycle was never
                // initialised here.
                e.DataSource = new PlotPACDAL() { Connect = Connect }.Load(CycleIds);
            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }

        /// <summary>
        /// Init the cycle
        /// </summary>
        /// <param name="farmId"></param>
        /// <param name="harvestYearId"></param>
        public void InitCycleFromFarmId(Guid farmId, Guid harvestYearId)
        {
            PlotPACDAL plotPACDAL = new PlotPACDAL() { Connect = Connect };
            // The cycle is replaced on every call, so each farm row gets only its own plots for
            // that year.
            this.CycleIds = plotPACDAL.LoadPlotIdsFromFarmIdAndHarvestYearId(farmId, harvestYearId);
        }
        #endregion
    }
}
