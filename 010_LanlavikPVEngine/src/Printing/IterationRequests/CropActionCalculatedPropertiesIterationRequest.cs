/*
 * Supplies a one-row data source of computed values for the current crop action of a report.
 * InitCycleWithParameters takes the action id from the enclosing action iteration and the crop id
 * from the crop iteration. InitDataCache then loads each DAL table into the shared
 * ReportingDataCache, but only for fields the iteration actually uses and only once per action.
 * NeedIterationData calls the private InitCycle, which filters those cached tables by action id,
 * derives the values and returns them as a single DataTable row through a reader. The calls must
 * come in this order, because InitCycle reads UsedFields and the tables that InitDataCache fills.
 */
using System.Data;
using System.Globalization;
using System.Text;

using Lanlavik.Data;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.PV.Engine.Printing.IterationRequests;

public class CropActionCalculatedPropertiesIterationRequest : IterationRequestBase
{
    public override string Name => StaticName;
    /// <summary>
    /// Other requests, such as CropActionSupplyIterationRequest, use this name to find this
    /// iteration in the tree.
    /// </summary>
    public static string StaticName => "Culture_intervention_champs_calcules";

    /// <summary>
    /// Filled in InitDataCache from the iteration's field names. Each load there and each
    /// computation in InitCycle is skipped when its field name is absent.
    /// </summary>
    public List<string> UsedFields { get; set; }

    public Guid ActionId { get; set; }

    public Guid CropId { get; set; }

    public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
    {
        idForDataContext = null;

        var actionIteration = GetParentIterationInTree(CropActionIterationRequest.StaticName, iteration);

        // With no parent action iteration or no current record, the method returns with
        // idForDataContext null and ActionId not updated.
        if (actionIteration == null || actionIteration.CurrentDataRecord == null)
        {
            return;
        }

        // This is a direct cast, so a DBNull or non-Guid value throws here, because this method
        // has no catch.
        ActionId = (Guid)actionIteration.CurrentDataRecord["CULT_INTERV_IDINTERV"];

        // The crop is looked up anywhere in the tree, not only among parents. When no crop
        // iteration is found, CropId keeps its previous value, which is Guid.Empty on a new
        // instance.
        var cropIteration = GetIterationInTree(CropIterationRequest.StaticName, iteration);

        if (cropIteration != null)
        {
            CropId = (Guid)cropIteration.CurrentDataRecord["IDT"];
        }

        // The data context id is the action id, and it is only set once both lookups have passed.
        idForDataContext = ActionId;
    }

    public override bool InitDataCache(Iteration iteration)
    {
        // When no action id was found, all loading is skipped but the method still reports
        // success.
        if (GuidHelper.IsNullOrEmpty(ActionId))
        {
            return true;
        }

        // The list is rebuilt on each call, so it reflects the fields of the iteration being
        // prepared.
        UsedFields = new List<string>();

        foreach (var field in iteration.Fields)
        {
            UsedFields.Add(field.Name);
        }

        var filter = new CropActionCalculatedPropertiesFilter
        {
            ActionId = ActionId,
            UsedFields = UsedFields,
            CropId = CropId,
        };

        // The shared cache is replaced only when the last recorded key is a different action. For
        // the same action, tables loaded earlier are reused, so each table is fetched once per
        // action. The key is written only after a load, so a call that loads nothing leaves the
        // key unchanged.
        if (ReportingRequest.ReportingDataCache.LastMainEntityKey != ActionId)
        {
            ReportingRequest.ReportingDataCache.EntityDataCache = new CropActionDataCache();
        }

        var businessResult = new BusinessResult();

        try
        {
            // A table is fetched only if it is not cached yet and its field is used in the report.
            if (((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionDrenchByHaDataTable == null
                && UsedFields.Contains("CULT_INTERV_VOLUME_BOUILLIE_PAR_HA"))
            {
                var cropActionTable = CropActionCalculatedPropertiesDalService.LoadDrenchVolumeCropActionCalculatedProperty(filter, null, businessResult);
                ((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionDrenchByHaDataTable = cropActionTable;
                // Recording the key after each load is what lets the next call for the same action
                // keep this cache.
                ReportingRequest.ReportingDataCache.LastMainEntityKey = ActionId;
            }

            if (((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionMaxDARMaxDataTable == null)
            {
                // Both fields share one table, since the plus-one value is derived from the
                // maximum in InitCycle.
                if (UsedFields.Contains("CULT_INTERV_MAX_DAR")
                    || UsedFields.Contains("CULT_INTERV_MAX_DAR_PLUS_1"))
                {
                    var dataTable1 = CropActionCalculatedPropertiesDalService.LoadDARMaxCropActionCalculatedProperty(filter, null, businessResult);
                    ((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionMaxDARMaxDataTable = dataTable1;
                    ReportingRequest.ReportingDataCache.LastMainEntityKey = ActionId;
                }
            }

            if (((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionFarmLaborOrderDataTable == null
                && UsedFields.Contains("CULT_INTERV_LISTE_NUM_ORDRE_MO"))
            {
                var dataTable2 = CropActionCalculatedPropertiesDalService.LoadFarmLaborOrderActionCalculatedProperty(filter, null, businessResult);
                ((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionFarmLaborOrderDataTable = dataTable2;
                ReportingRequest.ReportingDataCache.LastMainEntityKey = ActionId;
            }

            if (((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionEquipmentOrderDataTable == null
                && UsedFields.Contains("CULT_INTERV_LISTE_NUM_ORDRE_MATERIEL"))
            {
                var dataTable3 = CropActionCalculatedPropertiesDalService.LoadEquipmentOrderCropActionCalculatedProperty(filter, null, businessResult);
                ((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionEquipmentOrderDataTable = dataTable3;
                ReportingRequest.ReportingDataCache.LastMainEntityKey = ActionId;
            }

            if (((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionCadastralPlotOrderDataTable == null
                && UsedFields.Contains("CULT_INTERV_ORDRE_CADASTRALES_PAR_CULTURE"))
            {
                var dataTable4 = CropActionCalculatedPropertiesDalService.LoadCadastralPlotOrderCropActionCalculatedProperty(filter, null, businessResult);
                ((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionCadastralPlotOrderDataTable = dataTable4;
                ReportingRequest.ReportingDataCache.LastMainEntityKey = ActionId;
            }
        }
        catch (Exception exception)
        {
            // A failure is handed to the handler and true is still returned. Tables loaded before
            // the exception stay cached, while later ones remain null, so InitCycle leaves their
            // values at defaults.
            _ = new IterationExceptionHandler().Analyze(exception, this);
        }

        return true;
    }

    /// <summary>
    /// Retrieve et fournit les données permettant de peupler cette itération.
    /// </summary>
    /// <param name="sender">Le demandeur.</param>
    /// <param name="e">Evènement emmené par la demande de données de cette itération.</param>
    /// <returns>Résultat de l'opération.</returns>
    public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
    {
        // This request only answers for its own iteration name. Any other name is forwarded
        // through NeedOtherIteration.
        if (e.Iteration.Name == Name)
        {
            try
            {
                var calculatedProps = InitCycle();

                using (var dataTable = new DataTable())
                {
                    dataTable.Locale = CultureInfo.CurrentCulture;

                    dataTable.Columns.Add("CULT_INTERV_VOLUME_BOUILLIE_PAR_HA", typeof(decimal));
                    dataTable.Columns.Add("CULT_INTERV_MAX_DAR", typeof(int));
                    dataTable.Columns.Add("CULT_INTERV_LISTE_NUM_ORDRE_MO", typeof(string));
                    dataTable.Columns.Add("CULT_INTERV_LISTE_NUM_ORDRE_MATERIEL", typeof(string));
                    dataTable.Columns.Add("CULT_INTERV_ORDRE_CADASTRALES_PAR_CULTURE", typeof(string));
                    dataTable.Columns.Add("CULT_INTERV_MAX_DAR_PLUS_1", typeof(int));

                    // The table always has exactly one row. Values InitCycle did not compute stay
                    // at their defaults: 0 for the numbers and null for the strings.
                    dataTable.Rows.Add(new object[]
                    {
                        calculatedProps.DrenchVolumeByHa,
                        calculatedProps.MaxDar,
                        calculatedProps.FarmLaborOrder,
                        calculatedProps.EquipmentOrder,
                        calculatedProps.CadastralPlotOrder,
                        calculatedProps.MaxDar1,
                    });

                    e.DataSource = dataTable.CreateDataReader();
                }
            }
            catch (Exception exception)
            {
                // If an error occurs, it is analyzed, e.DataSource is left unset, and true is
                // still returned.
                _ = new IterationExceptionHandler().Analyze(exception, this);
            }
        }
        else
        {
            NeedOtherIteration(Name, sender, e);
        }

        return true;
    }

    /// <summary>
    /// Builds the values from the cached tables. Each block runs only when its table is loaded and
    /// its field is used. Every block selects rows whose ACTION_ID equals the current action id,
    /// compared as the Guid's default string form.
    /// </summary>
    private CropActionCalculatedProperties InitCycle()
    {
        var propertieCache = new CropActionCalculatedProperties();

        if (((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionDrenchByHaDataTable != null && UsedFields.Contains("CULT_INTERV_VOLUME_BOUILLIE_PAR_HA"))
        {
            using (var dataView = new DataView(((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionDrenchByHaDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", string.Empty, DataViewRowState.CurrentRows))
            {
                // Exactly one matching row is required. With zero or several rows,
                // DrenchVolumeByHa stays 0.
                if (dataView.Count == 1)
                {
                    var liquidVolume = 0M;

                    // Column 0 and column 1 are read by position as decimals. A DBNull in either
                    // column counts as 0.
                    if (dataView[0][0] != DBNull.Value)
                    {
                        liquidVolume = (decimal)dataView[0][0];
                    }

                    var doseQuantity = 0M;

                    if (dataView[0][1] != DBNull.Value)
                    {
                        doseQuantity = (decimal)dataView[0][1];
                    }

                    // The result is only computed when both inputs are non-zero; otherwise it
                    // stays 0.
                    if (liquidVolume != 0 && doseQuantity != 0)
                    {
                        // The first column is divided by the unit conversion from the iteration
                        // parameters, then by the second column. For example, 500 / 10 / 2 gives
                        // 25.
                        propertieCache.DrenchVolumeByHa = (liquidVolume / ((CropActionCalculatedPropertiesIterationParameters)IterationParameters).DrenchVolumeUnitConversion) / doseQuantity;
                    }
                }
            }
        }

        if (((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionMaxDARMaxDataTable != null)
        {
            if (UsedFields.Contains("CULT_INTERV_MAX_DAR")
                    || UsedFields.Contains("CULT_INTERV_MAX_DAR_PLUS_1"))
            {
                using (var dataView = new DataView(((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionMaxDARMaxDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", string.Empty, DataViewRowState.CurrentRows))
                {
                    // A single row with a non-null first column sets both values, for example 14
                    // and 15. Otherwise both stay 0.
                    if (dataView.Count == 1 && dataView[0][0] != DBNull.Value)
                    {
                        propertieCache.MaxDar = (int)dataView[0][0];
                        propertieCache.MaxDar1 = propertieCache.MaxDar + 1;
                    }
                }
            }
        }

        if (((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionFarmLaborOrderDataTable != null && UsedFields.Contains("CULT_INTERV_LISTE_NUM_ORDRE_MO"))
        {
            using (var dataView = new DataView(((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionFarmLaborOrderDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", string.Empty, DataViewRowState.CurrentRows))
            {
                if (dataView.Count >= 1)
                {
                    // Joins every matching row's first column in view order, separated by ", " and
                    // formatted in the invariant culture, skipping DBNull and values of 0 or less.
                    // For example, the rows 3, null, 0, 7 give "3, 7". If every row is skipped,
                    // the result is an empty string.
                    var builder = new StringBuilder();

                    for (var i = 0; i < dataView.Count; i++)
                    {
                        if (dataView[i][0] != DBNull.Value && (int)dataView[i][0] > 0)
                        {
                            if (builder.Length > 0)
                            {
                                builder.Append(", ");
                            }

                            builder.Append(((int)dataView[i][0]).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                    }

                    propertieCache.FarmLaborOrder = builder.ToString();
                }
            }
        }

        // Builds the equipment list with the same joining rules as the labor list above.
        if (((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionEquipmentOrderDataTable != null && UsedFields.Contains("CULT_INTERV_LISTE_NUM_ORDRE_MATERIEL"))
        {
            using (var dataView = new DataView(((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionEquipmentOrderDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", string.Empty, DataViewRowState.CurrentRows))
            {
                if (dataView.Count >= 1)
                {
                    var builder = new StringBuilder();

                    for (var i = 0; i < dataView.Count; i++)
                    {
                        if (dataView[i][0] != DBNull.Value && (int)dataView[i][0] > 0)
                        {
                            if (builder.Length > 0)
                            {
                                builder.Append(", ");
                            }

                            builder.Append(((int)dataView[i][0]).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                    }

                    propertieCache.EquipmentOrder = builder.ToString();
                }
            }
        }

        // Builds the cadastral plot list with the same joining rules as the labor list above.
        if (((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionCadastralPlotOrderDataTable != null && UsedFields.Contains("CULT_INTERV_ORDRE_CADASTRALES_PAR_CULTURE"))
        {
            using (var dataView = new DataView(((CropActionDataCache)ReportingRequest.ReportingDataCache.EntityDataCache).CropActionCadastralPlotOrderDataTable, "[ACTION_ID] = '" + ActionId.ToString() + "'", string.Empty, DataViewRowState.CurrentRows))
            {
                if (dataView.Count >= 1)
                {
                    var builder = new StringBuilder();

                    for (var i = 0; i < dataView.Count; i++)
                    {
                        if (dataView[i][0] != DBNull.Value && (int)dataView[i][0] > 0)
                        {
                            if (builder.Length > 0)
                            {
                                builder.Append(", ");
                            }

                            builder.Append(((int)dataView[i][0]).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                    }

                    propertieCache.CadastralPlotOrder = builder.ToString();
                }
            }
        }

        return propertieCache;
    }
}
