/*
 * Supplies the 'PAC_critere_annuel_monocultures' iteration by loading, through
 * PACAnnualCriteriaMonocultureDAL, the rows for one farm and harvest year. No cycle is prepared at
 * initialisation. At data time the farm is found by walking from this iteration to the PAC
 * criteria iteration, from there to the farm calculated-properties iteration, and from there to
 * the farm iteration.
 */
namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    using System;
    using Lanlavik.PV.Common.Printing;
    using Lanlavik.PV.Engine.DataAccess.PAC;
    using Lanlavik.PV.Engine.Printing.IterationParameters;
    using Lanlavik.Reporting.Data;
    using Lanlavik.Reporting.Data.Behaviors.Request;
    using Lanlavik.Reporting.Data.ReportDescription;

    /// <summary>
    /// Classe redéfinissant l'itération 'PAC_critere_annuel_monocultures'
    /// </summary>
    public sealed class PACAnnualCriteriaMonocultureIterationRequest : IterationRequestBase
    {
        #region public properties
        /// <summary>
        /// Name
        /// </summary>
        public override string Name => StaticName;

        /// <summary>
        /// static name
        /// </summary>
        public static string StaticName => "PAC_critere_annuel_monocultures";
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
                // Get the PAC criteria iteration
                Iteration iterationPAC = GetIterationInTree(PACAnnualAndPluriannualCriteriaIterationRequest.StaticName, e.Iteration);
                // If any step of this chain is missing, the method returns false and leaves
                // e.DataSource unset.
                if (iterationPAC == default(Iteration))
                {
                    return false;
                }

                Iteration iterationFarmCalculatedProperties = GetIterationInTree(FarmCalculatedPropertiesIterationRequest.StaticName, iterationPAC);
                if (iterationFarmCalculatedProperties == default(Iteration))
                {
                    return false;
                }

                Iteration iterationFarm = GetIterationInTree(FarmIterationRequest.StaticName, iterationFarmCalculatedProperties);
                if (iterationFarm == default(Iteration))
                {
                    return false;
                }

                // EXPLOIT_IDT is unboxed to Guid, so the farm record must hold a non-null Guid.
                var farmId = (Guid)iterationFarm.CurrentDataRecord["EXPLOIT_IDT"];
                // IterationParameters is cast and read without a null test, so it must be set and
                // be of type PACAnnualCriteriaMonocultureIterationParameters.
                var harvestYearId = ((PACAnnualCriteriaMonocultureIterationParameters)this.IterationParameters).HarvestYearId;
                var pacAnnualCriteriaMonocultureDAL = new PACAnnualCriteriaMonocultureDAL();
                e.DataSource = pacAnnualCriteriaMonocultureDAL.Load(farmId, harvestYearId);

                // The result is whether the DAL's BusinessResult succeeded, read after Load has
                // run on the same instance.
                return pacAnnualCriteriaMonocultureDAL.BR.IsSuccess;
            }
            else
            {
                // Requests for other iteration names are passed on and reported as true.
                this.NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }
        #endregion
    }
}
