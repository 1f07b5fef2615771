/*
 * Supplies the fertilizer-specific steps of the generic data-generation helper, all driven by one
 * FertilizerDataGenerationParameters object that carries the InputFertilizerModule, the think-time
 * settings and the SupplyDataKinds flags. Adding gets a blank FertilizerView, and updating changes
 * the N, NH4 and K2O figures on the view's current component data set. Filtering gives the module
 * a new fertilizer filter seeded from the PV context defaults. LoadEntities initializes the module
 * and loads every fertilizer info level, and FilterUpdatingEntities picks which of the module's
 * current items to update from the SupplyDataKinds flags.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.TestUtils;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
  /// <summary>
  /// Fertilizer data generation helper class
  /// </summary>
  public class FertilizerDataGenerationHelper : DataGenerationHelper<InputFertilizerModule, PV.Common.Supply.Fertilizer.Fertilizer, FertilizerView, FertilizerDataGenerationParameters>
  {
    #region Use case - adding

    /// <summary>
    /// Initializes the adding view.
    /// </summary>
    /// <param name="dataGenerationParameters">Generation parameters.</param>
    /// <returns>Adding view.</returns>
    public override FertilizerView InitializeAddingView(FertilizerDataGenerationParameters dataGenerationParameters)
    {
      // Prepare return
      BusinessResult initializeResult = new BusinessResult();

      // Get module
      InputFertilizerModule module = dataGenerationParameters.Module;

      // Create new view for adding
      FertilizerDataGenerationHelper dataGenerationHelper = new FertilizerDataGenerationHelper();
      // The returned view is a freshly constructed FertilizerView; nothing from the parameters or
      // the module is applied to it here.
      FertilizerView entityView = new FertilizerView();
      return entityView;
    }

    #endregion

    #region Use case - updating

    /// <summary>
    /// Initializes the updating view.
    /// </summary>
    /// <param name="dataGenerationParameters">Generation parameters.</param>
    /// <param name="entityView">The entity view.</param>
    /// <returns>Initialized entity view.</returns>
    public override FertilizerView InitializeUpdatingView(FertilizerDataGenerationParameters dataGenerationParameters, FertilizerView entityView)
    {
      // Each nutrient uses the same rule: a null value is set to its base value, otherwise the
      // increment is added. For example, N goes null → 2, then 2.1 and 2.2 on later calls, and K2O
      // goes null → 5, then 5.1.
      const int comment_N_Value = 2;
      const decimal comment_N_ValueIncrement = (decimal)0.1;
      const int comment_NH4_Value = 2;
      const decimal comment_NH4_ValueIncrement = (decimal)0.1;
      const int comment_K2O_Value = 5;
      const decimal comment_K2O_ValueIncrement = (decimal)0.1;

      // Apply think time
      ApplyThinkTime(dataGenerationParameters.IsThinkTimeApplying, dataGenerationParameters.ThinkTime);

      // Puts the current component data set into edit mode before its description values are
      // changed below.
      entityView.ComponentDataSets.CurrentItem.BeginEdit();

      {
        // Editable pattern description on current item
        FertilizerComponentDataSetDescriptionView editablePattern = entityView.ComponentDataSets.CurrentItem.Description;
        // editablePattern is the same Description object that the following lines reach through
        // the full CurrentItem path, so those changes happen while it is in edit mode.
        editablePattern.BeginEdit();

        // Basic control : Change description N value
        if (entityView.ComponentDataSets.CurrentItem.Description.N != null)
          entityView.ComponentDataSets.CurrentItem.Description.N += comment_N_ValueIncrement;
        else
          entityView.ComponentDataSets.CurrentItem.Description.N = (decimal)comment_N_Value;

        // Basic control : Change description NH4 value
        if (entityView.ComponentDataSets.CurrentItem.Description.NH4 != null)
          entityView.ComponentDataSets.CurrentItem.Description.NH4 += comment_NH4_ValueIncrement;
        else
          entityView.ComponentDataSets.CurrentItem.Description.NH4 = (decimal)comment_NH4_Value;

        // Basic control : Change description K2O value
        if (entityView.ComponentDataSets.CurrentItem.Description.K2O != null)
          entityView.ComponentDataSets.CurrentItem.Description.K2O += comment_K2O_ValueIncrement;
        else
          entityView.ComponentDataSets.CurrentItem.Description.K2O = (decimal)comment_K2O_Value;
      }
      // The view passed in is changed in place and returned as the same instance.
      return entityView;
    }

    #endregion

    #region Use case - apply filter

    /// <summary>
    /// Initialize test filters
    /// </summary>
    /// <param name="dataGenerationParameters">Data generation parameters</param>
    public override void InitializeFilters(FertilizerDataGenerationParameters dataGenerationParameters)
    {
      InputFertilizerModule module = dataGenerationParameters.Module;
      // Any filter already on the module is replaced, so each call starts from new filter and
      // filter-settings objects.
      module.FertilizerFilter = new FertilizerFilter();
      module.FertilizerFilter.FertilizerFilterSettings = new FertilizerFilterSettings();
      // Initialize filter settings to default PV values
      module.FertilizerFilter.DefaultFilterSettings = new DefaultFilterSettings();
      // The defaults are copied into a new DefaultFilterSettings object, so the customizing call
      // below works on the module's own object and not on the one held by PVContextManager.
      module.FertilizerFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);
      // Customize filter settings
      this.InitializeDefaultFilterSettings(module.FertilizerFilter.DefaultFilterSettings, dataGenerationParameters);
    }

    #endregion

    #region Use case - load entities

    /// <summary>
    /// Load entities
    /// </summary>
    /// <param name="dataGenerationParameters">Data generation parameters</param>
    public override void LoadEntities(FertilizerDataGenerationParameters dataGenerationParameters)
    {
      // The module is set up before LoadData, and FertilizerInfoLevels.All asks for every level of
      // fertilizer information.
      this.InitializeModule(dataGenerationParameters);
      // Load data
      dataGenerationParameters.Module.LoadData(FertilizerInfoLevels.All);
      // Write in log
      UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[LoadEntities] - Après chargement des fertilisants");
    }

    #endregion

    #region Use case - modify a component data set pattern

    /// <summary>
    /// Filter entities
    /// </summary>
    /// <param name="dataGenerationParameters">Data generation parameters</param>
    /// <returns>Updating entities</returns>
    public override List<FertilizerView> FilterUpdatingEntities(FertilizerDataGenerationParameters dataGenerationParameters)
    {
      // Selection works on whatever the module's CurrentItems hold when this is called.
      ListView<FertilizerView> entities = dataGenerationParameters.Module.CurrentItems;
      List<FertilizerView> updatingEntitities;

      // With no kind flag set, every current item is returned without filtering.
      if (dataGenerationParameters.SupplyDataKinds == SupplyDataKinds.None)
        updatingEntitities = entities.ToList();
      else
      {
        updatingEntitities = new List<FertilizerView>();
        // Generic items are those whose description has a null or empty FarmGroupId.
        if ((dataGenerationParameters.SupplyDataKinds & SupplyDataKinds.Generic) == SupplyDataKinds.Generic)
          updatingEntitities.AddRange(entities.Where(item => GuidHelper.IsNullOrEmpty(item.Description.FarmGroupId)));
        // Specific items are those whose description has a set FarmGroupId. With both flags set,
        // every item is returned, generics first, and no item is added twice because the two
        // conditions exclude each other.
        if ((dataGenerationParameters.SupplyDataKinds & SupplyDataKinds.Specific) == SupplyDataKinds.Specific)
          updatingEntitities.AddRange(entities.Where(item => !GuidHelper.IsNullOrEmpty(item.Description.FarmGroupId)));
      }

      // Return filtered entities
      return updatingEntitities;
    }

    #endregion
  }
}
