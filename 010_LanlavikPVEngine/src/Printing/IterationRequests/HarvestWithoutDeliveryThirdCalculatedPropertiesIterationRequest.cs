/*
 * Supplies the calculated properties printed for a harvest without delivery third.
 * InitCycleWithParameters takes the harvest id from the enclosing harvest-without-delivery-third
 * iteration and makes it the only cycle id. NeedIterationData collects the names of the fields the
 * iteration uses and passes them, together with the harvest year and selected plots from the
 * iteration parameters, to LoadDeliveryThirdCalculatedProperties.
 */
using System;
using System.Collections.Generic;
using IC.Core.Annotations;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using PV.Engine.Entities.Printing;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// Request which gets the calculated properties for the Harvests Without delivery third
    /// </summary>
    [UsedImplicitly]
    public class HarvestWithoutDeliveryThirdCalculatedPropertiesIterationRequest : IterationRequestBase
    {

        #region Properties

        [UsedImplicitly]
        new public static string StaticName
        {
            get { return "Produits_recoltes_sans_client_livre_champs_calcules"; }
        }

        [UsedImplicitly]
        public override string Name
        {
            get { return StaticName; }
        }
        /// <summary>
        /// Gets or sets the used fields.
        /// </summary>
        /// <value>
        /// The used fields.
        /// </value>
        public List<string> UsedFields { get; set; }

        #endregion

        #region Methods


        public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            Reporting.Data.ReportDescription.Iteration currentIteration = GetParentIterationInTree(HarvestWithoutDeliveryThirdIterationRequest.StaticName, iteration);
            if (currentIteration != null)
            {
                // The parent record's IDT column is both the data-context id and the only cycle
                // id.
                idForDataContext = (Guid)currentIteration.CurrentDataRecord["IDT"];
                InitCycleFromHarvestWithoutDeliveryThirdIteration(idForDataContext.Value);
            }
        }

        /// <summary>
        /// Methode Pour initialiser le parametre CycleIds avec une liste contenant l'id passé en parametre
        /// </summary>
        public int InitCycleFromHarvestWithoutDeliveryThirdIteration(Guid harvestId)
        {
            SelectedIds = null;
            List<Guid> harvestIds = new List<Guid>();

            // The list always holds exactly one id, so the count check always passes and the
            // method returns 1.
            harvestIds.Add(harvestId);

            if (harvestIds.Count > 0)
            {
                CycleIds = harvestIds;
            }

            return harvestIds.Count;
        }


        /// <summary>
        /// Methode qui charge les données des champs calculés du produit récolté
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    // The names of the fields defined on the iteration go into the filter as
                    // UsedFields.
                    UsedFields = new List<string>();
                    foreach (Reporting.Data.ReportDescription.Field field in e.Iteration.Fields)
                    {
                        UsedFields.Add(field.Name);
                    }
                    // IterationParameters must be
                    // DeliveryThirdCalculatedPropertiesIterationParameters here; a null or another
                    // type throws inside the try and goes to IterationExceptionHandler.
                    Guid harvestYearId = ((DeliveryThirdCalculatedPropertiesIterationParameters) IterationParameters).HarvestYearId;
                    List<Guid> selectedPlotsIds = ((DeliveryThirdCalculatedPropertiesIterationParameters) IterationParameters).SelectedPlotIds;
                    // The filter carries only the harvest year, the used fields and the selected
                    // plots; neither CycleIds nor the harvest id is passed.
                    var filter = new DeliveryThirdCalculatedPropertiesFilter
                    {
                        HarvestYearId = harvestYearId,
                        UsedFields = UsedFields,
                        SelectedPlotIds = selectedPlotsIds
                    };
                    var rules = new BusinessResult();
                    e.DataSource = DataAccessDalService.LoadDeliveryThirdCalculatedProperties(filter, Connect, rules);
                }
                catch (Exception exception)
                {
                    new IterationExceptionHandler().Analyze(exception, this);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }

            return true;
        }



        #endregion

    }
}
