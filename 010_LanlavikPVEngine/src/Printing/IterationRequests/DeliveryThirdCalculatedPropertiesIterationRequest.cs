/*
 * Supplies the "Client_livre_champs_calcules" iteration: computed values for the one delivery
 * third of the enclosing DeliveryThird iteration. InitCycleWithParameters reads that record's IDT
 * and stores it as the only cycle id. NeedIterationData then builds a
 * DeliveryThirdCalculatedPropertiesFilter from that id, the harvest year and selected plots of the
 * iteration parameters, and the iteration's field names, and loads the rows through
 * DataAccessDalService on this request's connection.
 */
#region Usings
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Reporting.Data;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.DataAccess;
#endregion

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class DeliveryThirdCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Get the name of the iteration
        /// </summary>
        public override string Name
        {
            get { return StaticName; }
        }

        public static string StaticName
        {
            get
            {
                return "Client_livre_champs_calcules";
            }
        }

        /// <summary>
        /// Fields to use
        /// </summary>
        public List<string> UsedFields { get; set; }


        /// <summary>
        /// Init the data cycle of the iteration from a parent dataRecord
        /// </summary>
        /// <param name="iteration">Iteration who needs data/param>
        /// <param name="idForDataContext">Id to check relevant data provided to iteration</param>
        public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Lanlavik.Reporting.Data.ReportDescription.Iteration parentIteration = GetParentIterationInTree(DeliveryThirdIterationRequest.StaticName, iteration);
            if (parentIteration != null)
            {
                // The parent record must hold a Guid in IDT; the unboxing cast fails on null or
                // DBNull.
                idForDataContext = (Guid)parentIteration.CurrentDataRecord["IDT"];
                this.InitCycleFromDeliveryThirdId(idForDataContext.Value);
            }
        }

        /// <summary>
        /// The list always holds exactly the given id, so the count check always passes, CycleIds
        /// becomes that one id, and the method returns 1.
        /// </summary>
        public new int InitCycleFromDeliveryThirdId(Guid deliveryThirdId)
        {
            // SelectedIds is cleared even though NeedIterationData reads only CycleIds.
            this.SelectedIds = null;
            List<Guid> deliveryThirdIds = new List<Guid>();
            deliveryThirdIds.Add(deliveryThirdId);
            if (deliveryThirdIds.Count > 0)
            {
                this.CycleIds = deliveryThirdIds;
            }
            return deliveryThirdIds.Count;
        }

        /// <summary>
        /// Get the data source from the server
        /// </summary>
        /// <param name="e">The event object of the request</param>
        /// <returns>True : DataSource is not null; 
        /// False : The iteration must get the data on local (often by the parent)</returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    this.UsedFields = new List<string>();
                    foreach (Field field in e.Iteration.Fields)
                    {
                        this.UsedFields.Add(field.Name);
                    }

                    // HarvestYearId is a non-nullable Guid here, and IterationParameters must be a
                    // DeliveryThirdCalculatedPropertiesIterationParameters; a null or other type
                    // throws into the catch.
                    Guid harvestYearId = ((DeliveryThirdCalculatedPropertiesIterationParameters)this.IterationParameters).HarvestYearId;
                    List<Guid> selectedPlotIds = ((DeliveryThirdCalculatedPropertiesIterationParameters)this.IterationParameters).SelectedPlotIds;
                    // CycleIds[0] depends on InitCycleFromDeliveryThirdId having run; a null or
                    // empty CycleIds throws inside the try.
                    DeliveryThirdCalculatedPropertiesFilter filter = new DeliveryThirdCalculatedPropertiesFilter()
                    {
                        DeliveryThirdId = this.CycleIds[0],
                        HarvestYearId = harvestYearId,
                        UsedFields = this.UsedFields,
                        SelectedPlotIds = selectedPlotIds
                    };

                    var br = new BusinessResult();
                    // Unlike the operation-kind cost requests, this load is given the request's
                    // own Connect.
                    e.DataSource = DataAccessDalService.LoadDeliveryThirdCalculatedProperties(filter, this.Connect, br);
                }
                catch (Exception exc)
                {
                    new IterationExceptionHandler().Analyze(exc, this, null);
                }
            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }

            // Returns true on every path, as the other iteration requests do.
            return true;
        }
    }
}
