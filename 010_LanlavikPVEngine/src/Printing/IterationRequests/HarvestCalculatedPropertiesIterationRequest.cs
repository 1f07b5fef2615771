/*
 * Loads calculated properties for a single harvest record, for the iteration named
 * Produit_recolte_champs_calcules. InitCycleWithParameters takes the IDT of the enclosing harvest
 * iteration and makes it the only cycle id. NeedIterationData combines that id with several other
 * inputs and loads the data over this request's Connect. Those inputs are the farm id from the
 * farm iteration, the harvest year, period kind and date range from
 * HarvestCalculatedPropertiesIterationParameters, and the names of the fields placed in the
 * iteration. Only the first cycle id is read.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Data;
using Lanlavik.Reporting.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Iteration = Lanlavik.Reporting.Data.ReportDescription.Iteration;
using Lanlavik.PV.Engine.Printing.DalFilters;


namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    #region Request for Iteration.
    /// <summary>
    /// Request for Iteration "Produit_recolte_champs_calcules"
    /// </summary>
    public class HarvestCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        #region Override of the Mother's class
        /// <summary>
        /// Name of the current iteration that will be named.
        /// </summary>
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }
        #endregion

        #region Static Name of the Iteration.
        /// <summary>
        /// Name of the current iteration that will be named.
        /// </summary>
        public static string StaticName
        {
            get
            {
                return "Produit_recolte_champs_calcules";
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Used fields.
        /// </summary>
        public List<String> UsedFields { get; set; }
        #endregion

        #region Override of the Mother's function
        /// <summary>
        /// Define what to do according to events selected.
        /// </summary>
        /// <param name="sender">Trigger Object</param>
        /// <param name="e">Event arguments</param>
        /// <returns>Boolean indicating true or false</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    HarvestCalculatedPropertiesFilter filter;
                    BusinessResult bizRes;
                    // Defaults when no parameters are set: Guid.Empty harvest year, period kind 1,
                    // and no start or end date. FarmId also stays null when no farm iteration is
                    // found.
                    Guid harvestYearId = Guid.Empty;
                    Iteration exploitIteration;
                    Guid? exploitIdt = null;
                    int periodKindId = 1;
                    System.DateTime? startingDate = null;
                    System.DateTime? endingDate = null;

                    // Found with GetIterationInTree rather than a parent lookup, and a missing
                    // farm iteration is allowed, leaving FarmId null.
                    exploitIteration = GetIterationInTree(FarmIterationRequest.StaticName, e.Iteration);

                    if (exploitIteration != null)
                    {
                        exploitIdt = (Guid)exploitIteration.CurrentDataRecord["EXPLOIT_IDT"];
                    }

                    if (this.IterationParameters != null)
                    {
                        // IterationParameters must be a
                        // HarvestCalculatedPropertiesIterationParameters here; otherwise as yields
                        // null, the property read throws, and the catch below takes over.
                        harvestYearId = (this.IterationParameters as HarvestCalculatedPropertiesIterationParameters).HarvestYearId;
                        periodKindId = (this.IterationParameters as HarvestCalculatedPropertiesIterationParameters).PeriodKindId;
                        startingDate = (this.IterationParameters as HarvestCalculatedPropertiesIterationParameters).StartingDate;
                        endingDate = (this.IterationParameters as HarvestCalculatedPropertiesIterationParameters).EndingDate;
                    }

                    // Replaced on every call, so the property reflects the fields of the iteration
                    // last served.
                    UsedFields = new List<string>();

                    foreach (Field field in ((ContainerBase)e.Iteration).Fields)
                    {
                        UsedFields.Add(field.Name);
                    }

                    // Only CycleIds[0] is used, matching the single id that InitCycleFromHarvestId
                    // stores. A null or empty CycleIds throws here and ends in the catch, with no
                    // data source assigned.
                    filter = new HarvestCalculatedPropertiesFilter()
                    {
                        HarvestId = CycleIds[0],
                        UsedFields = UsedFields,
                        HarvestYearId = harvestYearId,
                        FarmId = exploitIdt,
                        PeriodKindId = periodKindId,
                        StartingDate = startingDate,
                        EndingDate = endingDate
                    };
                   
                    bizRes = new BusinessResult();

                    // The request's own Connect is passed to the loader, and no ordering argument
                    // is given.
                    e.DataSource = new DataAccessDalService().LoadHarvestCalculatedProperties(filter, Connect, bizRes);
                }
                catch (Exception exception)
                {
                    // Managing Exceptions
                    new IterationExceptionHandler().Analyze(exception, this, null);
                }
            }
            else
            {
                // Iterations with other names are passed on to NeedOtherIteration.
                NeedOtherIteration(Name, sender, e);
            }

            // Returns true in every path.
            return true;
        }

        /// <summary>
        /// Initialise the cycle with parameters
        /// </summary>
        /// <param name="iteration">Iteration</param>
        /// <param name="idForDataContext">Current id for the iteration if needed</param>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
          
            // Only a harvest parent counts; without one idForDataContext stays null and CycleIds
            // keeps its previous value.
            Iteration parentIterationInHarversting = GetParentIterationInTree(HarvestIterationRequest.StaticName, iteration);

            if (parentIterationInHarversting != null)
            {
                // IDT must hold a Guid for the unboxing cast, and this method does not catch a
                // failure.
                idForDataContext = (Guid)parentIterationInHarversting.CurrentDataRecord["IDT"];

                // .Value cannot fail here, because idForDataContext was just assigned from a cast
                // Guid.
                InitCycleFromHarvestId(idForDataContext.Value);
            }
        }

        /// <summary>
        /// Initialize the main cycle from harvest.
        /// </summary>
        /// <param name="harvestId">Harvest Id</param>
        /// <returns>The cycle.</returns>
        public int InitCycleFromHarvestId(Guid harvestId)
        {
            // Cleared so NeedIterationData reads the cycle id rather than an old selection.
            this.SelectedIds = null;
            var list = new List<Guid>();

            list.Add(harvestId);

            // The list always holds exactly the given harvest id, so this branch always runs and 1
            // is always returned; a harvest id H gives CycleIds containing only H.
            if (list.Count > 0)
            {
                this.CycleIds = list;
            }

            return list.Count;
        }
        #endregion
    }
    #endregion
}
