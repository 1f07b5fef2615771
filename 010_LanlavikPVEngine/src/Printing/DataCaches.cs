/*
 * Defines printing-time caches that hold query results as DataTables or plain values, all deriving
 * from EntityDataCache. SupplyDataCache keeps an NPK table and a Guid-keyed map of per-crop
 * caches. PlotDataCache composes a PlotActionDataCache and a PlotActionSupportSupplyDataCache,
 * creating both in its constructor. The other classes are property bags with no logic, and every
 * DataTable stays null until a caller assigns it, so readers must check for null before use.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Lanlavik.PV.Engine.Printing
{
  public class SupplyDataCache : EntityDataCache
  {
    /// <summary>
    /// Stays null until a caller assigns it; the getter returns the same DataTable reference that
    /// was stored.
    /// </summary>
    private DataTable _nPKValues;
    /// <summary>
    /// Created empty in the constructor so lookups and inserts work at once; the setter can still
    /// replace it, including with null.
    /// </summary>
    private Dictionary<Guid, SupplyCropDataCache> _dicSupplyCrop;

    public DataTable NPKValues
    {
      get { return _nPKValues; }
      set { _nPKValues = value; }
    }

    public Dictionary<Guid, SupplyCropDataCache> DicSupplyCrop
    {
      get { return _dicSupplyCrop; }
      set { _dicSupplyCrop = value; }
    }

    /// <summary>
    /// Explicitly starts the NPK table as null while the crop map starts empty, so "no NPK data
    /// yet" and "no crops yet" are told apart differently.
    /// </summary>
    public SupplyDataCache()
    {
      this._nPKValues = null;
      this._dicSupplyCrop = new Dictionary<Guid, SupplyCropDataCache>();
    }
  }



  /// <summary>
  /// Per-crop values for one supply, held as nullable decimals and strings so that a missing value
  /// stays null rather than becoming zero or empty.
  /// </summary>
  public class SupplyCropDataCache : EntityDataCache
  {
    private Decimal? _approvedDose;
    private string _unitSymbolPhytoUse;
    private Decimal? _unitConversionPhytoUse;
    private string _unitKindCodePhytoUse;
    /// <summary>
    /// Kept separately from ApprovedDose; nothing in this class converts one into the other or
    /// applies UnitConversionPhytoUse.
    /// </summary>
    private Decimal? _approvedDoseReference;

    public Decimal? ApprovedDoseReference
    {
      set { _approvedDoseReference = value; }
      get { return _approvedDoseReference; }
    }

    public Decimal? ApprovedDose
    {
      set { _approvedDose = value; }
      get { return _approvedDose; }
    }

    public string UnitSymbolPhytoUse
    {
      set { _unitSymbolPhytoUse = value; }
      get { return _unitSymbolPhytoUse; }
    }

    public Decimal? UnitConversionPhytoUse
    {
      set { _unitConversionPhytoUse = value; }
      get { return _unitConversionPhytoUse; }
    }

    public string UnitKindCodePhytoUse
    {
      set { _unitKindCodePhytoUse = value; }
      get { return _unitKindCodePhytoUse; }
    }

    public SupplyCropDataCache()
    {
      // These assignments match the defaults of nullable fields; the string fields and
      // ApprovedDoseReference are left at their default null.
      this._approvedDose = null;
      this._unitConversionPhytoUse = null;
    }
  }

  public class PlotDataCache : EntityDataCache
  {
    public DataTable PlotActionDataTable { get; set; }
    public DataTable PlotActionSupportSuppliesDataTable { get; set; }
    public DataTable PlotActionSupportHarvestsDataTable { get; set; }
    public PlotActionDataCache PlotActionDataCache { get; set; }
    public PlotActionSupportSupplyDataCache PlotActionSupportSupplyDataCache { get; set; }
    /// <summary>
    /// Nullable, so null means no crop has been set for the plot.
    /// </summary>
    public Guid? CropId { get; set; }

    /// <summary>
    /// Only the two nested caches are created here, so they are non-null after construction unless
    /// replaced; all DataTable properties and CropId start null.
    /// </summary>
    public PlotDataCache()
    {
      PlotActionDataCache = new PlotActionDataCache();
      PlotActionSupportSupplyDataCache = new PlotActionSupportSupplyDataCache();
    }
  }

  /// <summary>
  /// None of these tables is initialised here, so each one is null until it is filled and must be
  /// checked before reading rows.
  /// </summary>
  public class PlotActionDataCache : EntityDataCache
  {
    public DataTable PlotActionCountWaterDataTable { get; set; }
    public DataTable PlotActionCountSeedDataTable { get; set; }
    public DataTable PlotActionCountPhytoDataTable { get; set; }
    public DataTable PlotActionCountOtherDataTable { get; set; }
    public DataTable PlotActionCountOtherWithoutWaterSupplyKindDataTable { get; set; }
    public DataTable PlotActionCountHarvestDataTable { get; set; }
    public DataTable PlotActionCountFertiDataTable { get; set; }
    public DataTable PlotActionCountMineralFertiDataTable { get; set; }
    public DataTable PlotActionCountOrganicFertiDataTable { get; set; }
    public DataTable PlotActionOrderNumberOrganicFerti { get; set; }
    public DataTable PlotActionOrderNumberMineralFerti { get; set; }
    public DataTable PlotActionCountSupplyDataTable { get; set; }
    public DataTable PlotActionCountEquipmentDataTable { get; set; }
    public DataTable PlotActionCountThirdDataTable { get; set; }
    public DataTable PlotActionFertilizerDataSetNPKCaMgSDataTable { get; set; }
    public DataTable PlotActionPlannedFertilizerDataSetNPKDataTable { get; set; }
    public DataTable PlotActionDrenchVolumeDataTable { get; set; }
    public DataTable PlotActionMaxDARDataTable { get; set; }
    public DataTable PlotActionMaxDAR1DataTable { get; set; }
    public DataTable PlotActionThirdsDataTable { get; set; }
    public DataTable PlotActionThirdsWithDurationDataTable { get; set; }
    public DataTable PlotActionThirdOrdersDataTable { get; set; }
    public DataTable PlotActionEquipmentDataTable { get; set; }
    public DataTable PlotActionEquipmentOrdersDataTable { get; set; }
    public DataTable PlotActionCadastralPlotOrdersDataTable { get; set; }
    public DataTable PlotActionThirdWithPatentinoDataTable { get; set; }
    public DataTable PlotActionThirdsWithPatentinoAndExpirationDateDataTable { get; set; }
    public DataTable PlotActionEquipmentCapacityDataTable { get; set; }
    public DataTable PlotActionEquipmentHorsePowerDataTable { get; set; }
    public DataTable PlotActionActiveSubstanceDataTable { get; set; }
    public DataTable PlotActionGrazingDateDataTable { get; set; }
    public DataTable PlotActionFirstFarmLaborWithCertificateDataTable { get; set; }
    public DataTable PlotActionAgronomistDataTable { get; set; }
    public DataTable PlotActionSeedQuantity { get; set; }
    public DataTable PlotActionEquipmentsWithPropertyDataTable { get; set; }
    public DataTable NationalIdWorkContractorsActionDataTable { get; set; }
    public DataTable IsSeedTreatmentActionDataTable { get; set; }
  }

  /// <summary>
  /// Supply-related tables for plot actions; all start null, and this instance is created by the
  /// PlotDataCache constructor.
  /// </summary>
  public class PlotActionSupportSupplyDataCache : EntityDataCache
  {
    public DataTable PlotActionSupportSupplyDensityDataTable { get; set; }
    public DataTable PlotActionSupportSupplyApprovedDoseDataTable { get; set; }
    public DataTable PlotActionSupportSupplyZNTDataTable { get; set; }
    public DataTable PlotActionSupportSupplyDARDataTable { get; set; }
    public DataTable PlotActionSupportSupplyMaxDARDataTable { get; set; }
    public DataTable PlotActionSupportSupplyApplicationMaxNumberDataTable { get; set; }
    public DataTable PlotActionSupportSupplyActiveIngredientWithCompositionListDataTable { get; set; }
    public DataTable PlotActionSupportSupplyBatchNumberListDataTable { get; set; }
    public DataTable PlotActionSupportSupplyEntryDateSupplyBatchNumberDataTable { get; set; }
    public DataTable PlotActionSupportSupplyThirdSupplyBatchNumberDataTable { get; set; }
    public DataTable PlotActionSupportSupplyActiveIngredientWithQuantityListDataTable { get; set; }
    public DataTable PlotActionSupportSupplyEAMUNumberDataTable { get; set; }
    public DataTable PlotActionSupportSupplyDVPDataTable { get; set; }
    public DataTable PlotActionSupportFertiSupplierDataTable { get; set; }
    public DataTable PlotActionSupportSupplyPossibleHarvestDateDataTable { get; set; }
  }

  /// <summary>
  /// Not part of PlotDataCache's composition, so it is created and filled on its own; all six
  /// tables start null.
  /// </summary>
  public class CropActionDataCache : EntityDataCache
  {
    public DataTable CropActionDrenchByHaDataTable { get; set; }
    public DataTable CropActionMaxDARMaxDataTable { get; set; }

    public DataTable CropActionFarmLaborOrderDataTable { get; set; }
    public DataTable CropActionEquipmentOrderDataTable { get; set; }
    public DataTable CropActionCadastralPlotOrderDataTable { get; set; }
    public DataTable CropActionMaxDarPlusOneDataTable { get; set; }
  }
}
