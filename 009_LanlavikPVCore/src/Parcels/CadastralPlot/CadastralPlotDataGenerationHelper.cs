/*
 * Supplies the cadastral plot steps for the generic data-generation base. Adding creates a view in
 * the module's current items and starts editing it. Updating starts editing a given view and
 * stamps a fixed comment on it. Filter setup builds a new filter, seeds its default settings from
 * the context-wide defaults and then lets the base adjust them. Loading initializes the module,
 * loads its data and writes a trace line.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Contracts;
using Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot;
using Lanlavik.PV.Core.TestUtils;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    public class CadastralPlotDataGenerationHelper : DataGenerationHelper<InputCadastralPlotModule, Common.Parcels.CadastralPlot.CadastralPlot, CadastralPlotView, CadastralPlotDataGenerationParameters>
    {
        public override CadastralPlotView InitializeAddingView(CadastralPlotDataGenerationParameters dataGenerationParameters)
        {
            CadastralPlotView view = dataGenerationParameters.Module.CurrentItems.Add();
            // Add may return null; in that case BeginEdit is skipped and null goes back to the
            // caller.
            view?.BeginEdit();
            return view;
        }

        public override CadastralPlotView InitializeUpdatingView(CadastralPlotDataGenerationParameters dataGenerationParameters, CadastralPlotView entityView)
        {
            // There is no null check here, so the caller must pass an existing view.
            entityView.BeginEdit();
            // A fixed French comment, roughly "cadastral plot modified", marks every view that
            // went through this update path.
            entityView.Comment = "Parcelle cadastrale modifiée";
            return entityView;
        }

        public override void InitializeFilters(CadastralPlotDataGenerationParameters dataGenerationParameters) 
        {
            InputCadastralPlotModule module = dataGenerationParameters.Module;
            module.CadastralPlotFilter = new CadastralPlotFilter();
            module.CadastralPlotFilter.DefaultFilterSettings = new DefaultFilterSettings();
            // The new settings object is filled from PVContextManager's defaults before the base
            // adjustment runs.
            module.CadastralPlotFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);
            // This runs after Copy, so it works on settings that already hold the context values.
            this.InitializeDefaultFilterSettings(module.CadastralPlotFilter.DefaultFilterSettings, dataGenerationParameters);
        }
        public override void LoadEntities(CadastralPlotDataGenerationParameters dataGenerationParameters)
        {
            // The module is initialized before LoadData, which reads from it.
            this.InitializeModule(dataGenerationParameters);
            dataGenerationParameters.Module.LoadData();
            UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[LoadEntities] - Après chargement parcelles cadastrales");
        }
    }
}
