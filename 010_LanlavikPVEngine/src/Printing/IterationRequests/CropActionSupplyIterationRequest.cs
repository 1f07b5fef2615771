/*
 * Returns the supply rows of the current crop action, loaded by CropActionSupplyDalService, as a
 * SqlDataReader. InitCycleWithParameters reads the crop id from the crop iteration. It reads the
 * action id either from a direct parent action iteration or, when nested under the
 * calculated-properties iteration, from that iteration's parent action. NeedIterationData then
 * builds the filter from the two stored ids.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.Printing.IterationRequests;

public class CropActionSupplyIterationRequest : IterationRequestBase
{
    public override string Name => StaticName;
    public static string StaticName => "Culture_intervention_appro";

    /// <summary>
    /// Both ids are set only through InitCycle. They stay null until a current action record is
    /// found.
    /// </summary>
    public Guid? ActionId { get; set; }

    public Guid? CropId { get; set; }

    public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
    {
        idForDataContext = null;

        var cropIteration = GetIterationInTree(CropIterationRequest.StaticName, iteration);
        Guid? cropDefinitionId = null;

        if (cropIteration != null && cropIteration.CurrentDataRecord != null)
        {
            // Using as Guid? yields null for a DBNull or non-Guid value instead of throwing.
            cropDefinitionId = cropIteration.CurrentDataRecord["IDT"] as Guid?;
        }

        var actionIteration = GetParentIterationInTree(CropActionIterationRequest.StaticName, iteration);
        Guid? actionId = null;
        if (actionIteration != null && actionIteration.CurrentDataRecord != null)
        {
            actionId = actionIteration.CurrentDataRecord["CULT_INTERV_IDINTERV"] as Guid?;

            // InitCycle runs only when an action record exists, and the crop id passed to it may
            // be null.
            InitCycle(actionId, cropDefinitionId);
        }

        // This second lookup covers nesting under the calculated-properties iteration. When both
        // paths match, this one overwrites the ids set above.
        var actionPropertiesIteration = GetParentIterationInTree(CropActionCalculatedPropertiesIterationRequest.StaticName, iteration);
        if (actionPropertiesIteration != null && actionPropertiesIteration.CurrentDataRecord != null)
        {
            actionIteration = GetParentIterationInTree(CropActionIterationRequest.StaticName, actionPropertiesIteration);
            if (actionIteration != null && actionIteration.CurrentDataRecord != null)
            {
                actionId = actionIteration.CurrentDataRecord["CULT_INTERV_IDINTERV"] as Guid?;

                InitCycle(actionId, cropDefinitionId);
            }
        }
    }

    public void InitCycle(Guid? actionId, Guid? cropId)
    {
        ActionId = actionId;
        CropId = cropId;
    }

    public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
    {
        if (e.Iteration.Name == Name)
        {
            try
            {
                // Reading .Value on a null id throws InvalidOperationException, which is caught
                // below. In that case e.DataSource stays unset and true is returned.
                var filter = new CropActionSupplyFilter
                {
                    ActionId = ActionId.Value,
                    CropId = CropId.Value,
                };

                var businessResult = new BusinessResult();

                // The DAL result must be a SqlDataReader, otherwise the cast throws and the
                // exception is analyzed like any other.
                e.DataSource = (SqlDataReader)CropActionSupplyDalService.LoadCropActionSupplies(filter, null, businessResult);
            }
            catch (Exception exception)
            {
                _ = new IterationExceptionHandler().Analyze(exception, this);
            }
        }
        else
        {
            NeedOtherIteration(Name, sender, e);
        }

        return true;
    }
}
