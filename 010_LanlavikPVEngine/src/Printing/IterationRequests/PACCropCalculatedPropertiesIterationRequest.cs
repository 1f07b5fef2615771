/*
 * Supplies calculated properties for one PAC crop to the "Culture_PAC_champs_calcules" report
 * iteration. InitCycleWithParameters takes the IDT column from the enclosing PAC crop iteration's
 * current record and makes it the only cycle id. NeedIterationData then builds a filter from
 * CycleIds[0]. It adds the farm from a farm iteration in the tree, the harvest year from the
 * iteration parameters, and the names of the fields the iteration uses. It loads the data through
 * the base class connection.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.DataAccess;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// PACCropCalculatedPropertiesIterationRequest
    /// <summary>
    public class PACCropCalculatedPropertiesIterationRequest : IterationRequestBase
    {
        #region Public properties

        /// <summary>
        /// UsedFields
        /// </summary>
        public List<string> UsedFields
        {
            // Rebuilt from the iteration's fields on every call to NeedIterationData, so it always
            // reflects the latest request rather than earlier ones.
            get;
            set;
        }

        #endregion

        #region Public methods

        #region IIterationRequest Members

        /// <summary>
        /// Name
        /// </summary>
        public override string Name
        {
            get
            {
                return StaticName;
            }
        }

        /// <summary>
        /// Name static
        /// </summary>
        public static string StaticName
        {
            get { return "Culture_PAC_champs_calcules"; }
        }

        /// <summary>
        /// InitCycleWithParameters
        /// </summary>
        public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;
            // If there is no parent PAC crop iteration, the context id stays null and the cycle is
            // left unchanged.
            Reporting.Data.ReportDescription.Iteration pacCropIterationRequest = GetParentIterationInTree(PACCropIterationRequest.StaticName, iteration);
            if (pacCropIterationRequest != null)
            {
                idForDataContext = (System.Guid)pacCropIterationRequest.CurrentDataRecord["IDT"];
                InitCycleFromPACCropId((Guid)idForDataContext);
            }
        }

        /// <summary>
        /// InitCycleFromPACCropId
        /// </summary>
        /// <returns>int</returns>
        public int InitCycleFromPACCropId(Guid pacCropId)
        {
            // Clears the selection and stores pacCropId as the single cycle id. The list always
            // has one element, so the method returns 1.
            SelectedIds = null;
            List<Guid> pacCropsToPrint = new List<Guid>();
            pacCropsToPrint.Add(pacCropId);

            if (pacCropsToPrint.Count > 0)
            {
                CycleIds = pacCropsToPrint;
            }
            return pacCropsToPrint.Count;
        }

        /// <summary>
        /// NeedIterationData
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only the "Culture_PAC_champs_calcules" iteration is served; other names go to
            // NeedOtherIteration, and true is returned on every path.
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    PACCropCalculatedPropertiesFilter oFilter;
                    BusinessResult oBusinessResult = new BusinessResult();
                    Guid? oHarvestYearId = null;
                    Guid? nFarmId = null;
                    UsedFields = new List<string>();
                    foreach (Field field in e.Iteration.Fields)
                    {
                        UsedFields.Add(field.Name);
                    }
                    // IterationParameters is cast without a null check, so it must hold a
                    // PACCropCalculatedPropertiesIterationParameters. Otherwise the catch below
                    // receives the exception.
                    oHarvestYearId = ((PACCropCalculatedPropertiesIterationParameters)this.IterationParameters).HarvestYearId;

                    // When no farm iteration is found in the tree, FarmId is passed as null.
                    Reporting.Data.ReportDescription.Iteration farmIterationRequest = GetIterationInTree(FarmIterationRequest.StaticName, e.Iteration);
                    if (farmIterationRequest != null)
                    {
                        nFarmId = (System.Guid)farmIterationRequest.CurrentDataRecord["EXPLOIT_IDT"];
                    }
                    // PACCropId comes from the single id stored by InitCycleFromPACCropId. If
                    // CycleIds is empty or null, the exception goes to the catch.
                    oFilter = new PACCropCalculatedPropertiesFilter { PACCropId = CycleIds[0], UsedFields = this.UsedFields, FarmId = nFarmId, HarvestYearId = oHarvestYearId };
                    // Uses the connection held by the base class rather than opening its own.
                    e.DataSource = new DataAccessDalService().LoadPACCropCalculatedProperties(oFilter, Connect, oBusinessResult);
                }
                catch (Exception ex)
                {
                    IterationExceptionHandler iteh = new IterationExceptionHandler();
                    iteh.Analyze(ex, this);
                }

            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }

            return true;
        }

        #endregion

        #endregion
    }
}
