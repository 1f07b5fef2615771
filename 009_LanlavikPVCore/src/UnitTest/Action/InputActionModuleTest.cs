using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.UITestUtils;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;

namespace Lanlavik.PV.Core.UnitTest.Action
{
  /// <summary>
  /// Classe de gestion des tests unitaires des actions.
  /// </summary>
  [TestClass]
  public class InputActionModuleTest : UnitTestPVBase
  {
    /// <summary>
    /// Nombre max de parcelles utilisées pour les tests
    /// </summary>
    private int _plotNumber;

    /// <summary>
    /// Nombre max de tiers utilisés pour les tests
    /// </summary>
    private int _moNumber;

    /// <summary>
    /// Nombre max de produits utilisés pour les tests
    /// </summary>
    private int _supplyNumber;

    /// <summary>
    /// Nombre max d'équipements utilisés pour les tests
    /// </summary>
    private int _equipmentNumber;

    /// <summary>
    /// Indique qu'on doit charger les entités (Utile si qu'on fait exclusivement des Update ou des Delete)
    /// </summary>
    private bool _loadEntites;

    /// <summary>
    /// Constructeur
    /// </summary>
    public InputActionModuleTest()
    {
      // Upper limits on the number of plots, third parties, supplies and equipment that are passed
      // to the add test.
      _plotNumber = 10;
      _moNumber = 10;
      _supplyNumber = 10;
      _equipmentNumber = 10;

      // Turns on loading in the add test. The update and delete tests set loading to true
      // themselves and ignore this field.
      _loadEntites = true;

      // Set on the shared static helper, so it also affects any other test class run in the same
      // process.
      LoadTestHelper.UseTraceMode = true;

      // The keys must match the names read by GetParameter in each test, or the counts are not
      // found.
      this.Parameters = new System.Collections.Generic.Dictionary<string, string>
      {
        {"AddActionCount", "10"},
        {"UpdateActionCount", "15"},
        {"DeleteActionCount", "10"}
      };
    }

    /// <summary>
    /// Test de création du module action.
    /// </summary>
    [TestMethod]
    public void AddActionTest()
    {
      // The counts come from the fields set in the constructor. Only this test passes the plot,
      // supply, third-party and equipment limits.
      ActionDataGenerationParameters dataGenerationParameters = new ActionDataGenerationParameters
      {
        UnitTestBase = this,
        EntitiesCount = GetParameter<int>("AddActionCount"),
        AreEntitiesLoading = _loadEntites,
        IsThinkTimeApplying = false,
        PlotCount = _plotNumber,
        SupplyCount = _supplyNumber,
        ThirdCount = _moNumber,
        EquipmentCount = _equipmentNumber
      };

      new ActionDataGenerationHelper().AddEntities(dataGenerationParameters);
    }

    /// <summary>
    /// Test de modification du module actions.
    /// </summary>
    [TestMethod]
    public void UpdateActionTest()
    {
      // The flag expression keeps every AllLightList flag and clears each bit that belongs to
      // ActionDetailAll.
      ActionDataGenerationParameters dataGenerationParameters = new ActionDataGenerationParameters
      {
        UnitTestBase = this,
        EntitiesCount = GetParameter<int>("UpdateActionCount"),
        AreEntitiesLoading = true,
        IsThinkTimeApplying = false,
        IsDefaultFilterSettingsInitializing = true,
        ActionInfoLevels = ActionInfoLevels.AllLightList & ~ActionInfoLevels.ActionDetailAll,
        HarvestYearId = 2012
      };

      new ActionDataGenerationHelper().UpdateEntities(dataGenerationParameters);
    }

    /// <summary>
    /// Test de suppression du module actions.
    /// </summary>
    [TestMethod]
    public void DeleteActionTest()
    {
      // Combines exactly three flags. Any level left out here is not requested for the entities
      // that are deleted.
      ActionDataGenerationParameters dataGenerationParameters = new ActionDataGenerationParameters
      {
        UnitTestBase = this,
        EntitiesCount = GetParameter<int>("DeleteActionCount"),
        AreEntitiesLoading = true,
        IsThinkTimeApplying = false,
        IsDefaultFilterSettingsInitializing = true,
        ActionInfoLevels = ActionInfoLevels.HeaderList
                                            | ActionInfoLevels.ActionMoList
                                            | ActionInfoLevels.ActionHeader,
        HarvestYearId = 2012
      };

      new ActionDataGenerationHelper().DeleteEntities(dataGenerationParameters);
    }
  }
}
