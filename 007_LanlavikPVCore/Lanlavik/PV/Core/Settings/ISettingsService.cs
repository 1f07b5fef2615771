/*
 * Declares the loading and saving of each kind of settings, most of them scoped by a
 * PVContextLevel. Some members return the settings and report status through an out
 * BusinessResult, while others return BusinessResult or BusinessResult<T>, so status is read in
 * two ways depending on the member. Each Load usually returns the type its matching Save takes.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Economic.Operation;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.PV.Common.Supply.OtherSupply;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.Supply.Seed;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Economic.Operation;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.Progiciel.Data;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Contract of the settings service (SettingsService): loads and saves each kind of settings at a context level.
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// Returns every settings object for the level as the common base type SettingsBase, so
        /// callers cast to the kind they need.
        /// </summary>
        List<SettingsBase> LoadSettings(PVContextLevel level, out BusinessResult businessResult);

        /// <summary>
        /// LoadDefaultFilter and SaveDefaultFilter act on the same DefaultFilterSettings type that
        /// the override method and LoadDefaultSettings return.
        /// </summary>
        DefaultFilterSettings LoadDefaultFilter(PVContextLevel level, out BusinessResult businessResult);

        /// <summary>
        /// Takes farm group ids plus a filter and hands back a DefaultFilterSettings; callers read
        /// the returned object.
        /// </summary>
        DefaultFilterSettings OverrideFarmGroupsDefaultFilterSettings(List<Guid> farmGroupIds, DefaultFilterSettings filter, out BusinessResult businessResult);

        void SaveDefaultFilter(DefaultFilterSettings filter, PVContextLevel level, out BusinessResult businessResult);

        ActionSettings LoadAction(PVContextLevel level, out BusinessResult businessResult);

        DiagnosisSettings LoadDiagnosis(PVContextLevel level, out BusinessResult businessResult);

        SyncSettings LoadSyncSettings(PVContextLevel level, out BusinessResult businessResult);

        void SaveSyncSettings(SyncSettings syncSettings, PVContextLevel pvContextLevel, out BusinessResult businessResult);

        /// <summary>
        /// SaveAction, SaveDiagnosis and SaveParcelsGeneration name their settings parameter filter
        /// although its type is the settings kind itself; calls with named arguments must use that
        /// name.
        /// </summary>
        void SaveAction(ActionSettings filter, PVContextLevel level, out BusinessResult businessResult);

        void SaveDiagnosis(DiagnosisSettings filter, PVContextLevel level, out BusinessResult businessResult);

        BotanicalSpeciesSettings LoadBotanicalSpecies(PVContextLevel level, out BusinessResult businessResult);

        void SaveBotanicalSpecies(BotanicalSpeciesSettings botanicalSpeciesSettings, PVContextLevel pvContextLevel, out BusinessResult businessResult);

        ParcelsGenerationSettings LoadParcelsGeneration(PVContextLevel level, out BusinessResult businessResult);

        void SaveParcelsGeneration(ParcelsGenerationSettings filter, PVContextLevel level, out BusinessResult businessResult);

        MapSettings LoadMap(PVContextLevel level, out BusinessResult businessResult);

        void SaveMap(MapSettings mapSettings, PVContextLevel level, out BusinessResult businessResult);

        PlotSettings LoadPlot(PVContextLevel level, out BusinessResult businessResult);

        void SavePlot(PlotSettings plotSettings, PVContextLevel level, out BusinessResult businessResult);

        PlotFilterSettings LoadPlotFilter(PVContextLevel level, out BusinessResult businessResult);

        void SavePlotFilter(PlotFilterSettings plotFilterSettings, PVContextLevel level, out BusinessResult businessResult);

        AttractionSettings LoadAttraction(PVContextLevel level, out BusinessResult businessResult);

        /// <summary>
        /// SaveAttraction's parameter is named mapSettings though its type is AttractionSettings,
        /// and SaveFarmFilter's is named actionFilterSettings; calls with named arguments must use
        /// those names.
        /// </summary>
        void SaveAttraction(AttractionSettings mapSettings, PVContextLevel level, out BusinessResult businessResult);

        /// <summary>
        /// The filter loads come as a block with their saves after them; ActionFilter, FarmFilter
        /// and OtherSupplyFilter each pair by type.
        /// </summary>
        ActionFilterSettings LoadActionFilter(PVContextLevel level, out BusinessResult businessResult);

        FarmFilterSettings LoadFarmFilter(PVContextLevel level, out BusinessResult businessResult);

        OtherSupplyFilterSettings LoadOtherSupplyFilter(PVContextLevel level, out BusinessResult businessResult);

        void SaveActionFilter(ActionFilterSettings actionFilterSettings, PVContextLevel level, out BusinessResult businessResult);

        void SaveFarmFilter(FarmFilterSettings actionFilterSettings, PVContextLevel level, out BusinessResult businessResult);

        void SaveOtherSupplyFilter(OtherSupplyFilterSettings otherSupplyFilterSettings, PVContextLevel level, out BusinessResult businessResult);

        /// <summary>
        /// LoadUnit takes no level while SaveUnit requires one, so the two are not symmetric in
        /// scope.
        /// </summary>
        UnitSettings LoadUnit(out BusinessResult businessResult);

        void SaveUnit(UnitSettings unitSettings, PVContextLevel level, out BusinessResult businessResult);

        FertilizerFilterSettings LoadFertilizerFilter(PVContextLevel level, out BusinessResult businessResult);

        void SaveFertilizerFilter(FertilizerFilterSettings fertilizerFilterSettings, PVContextLevel level, out BusinessResult businessResult);

        PhytoFilterSettings LoadPhytoFilter(PVContextLevel level, out BusinessResult businessResult);

        void SavePhytoFilter(PhytoFilterSettings phytoFilterSettings, PVContextLevel level, out BusinessResult businessResult);

        SeedFilterSettings LoadSeedFilter(PVContextLevel level, out BusinessResult businessResult);

        void SaveSeedFilter(SeedFilterSettings seedFilterSettings, PVContextLevel level, out BusinessResult businessResult);

        PrintingSettings LoadPrinting(PVContextLevel level, out BusinessResult businessResult);

        void SavePrinting(PrintingSettings printingSettings, PVContextLevel level, out BusinessResult businessResult);

        DocumentKindSettings LoadDocumentKind(PVContextLevel level, out BusinessResult businessResult);

        void SaveDocumentKind(DocumentKindSettings documentKindSettings, PVContextLevel level, out BusinessResult businessResult);

        /// <summary>
        /// Loads by level and Concept, but the matching save takes only the settings object and the
        /// level.
        /// </summary>
        BusinessResult<IESelectedConceptSettings> LoadIEConceptSettings(PVContextLevel level, Concept concept);

        BusinessResult SaveIEConceptSettings(IESelectedConceptSettings filter, PVContextLevel level);

        /// <summary>
        /// Updates settings are loaded and saved with no level at all.
        /// </summary>
        UpdatesSettings LoadUpdates(out BusinessResult businessResult);

        void SaveUpdates(UpdatesSettings updatesSettings, out BusinessResult businessResult);

        DebugParamsSettings LoadDebugParams(PVContextLevel level, out BusinessResult businessResult);

        void SaveDebugParams(DebugParamsSettings debugParamsSettings, PVContextLevel level, out BusinessResult businessResult);

        /// <summary>
        /// Reads a single debug-param value by string key instead of the whole DebugParamsSettings
        /// object.
        /// </summary>
        string GetDebugParamsSettingsValue(string key, PVContextLevel level, out BusinessResult businessResult);

        /// <summary>
        /// LoadFertiForm has no matching save in this contract.
        /// </summary>
        FertiFormSettings LoadFertiForm(PVContextLevel level, out BusinessResult businessResult);

        /// <summary>
        /// Stock filter settings are of type StockPriceSupplyFilterSettings on both the load and
        /// the save.
        /// </summary>
        StockPriceSupplyFilterSettings LoadStockFilter(PVContextLevel level, out BusinessResult businessResult);

        void SaveStockFilter(StockPriceSupplyFilterSettings stockFilterSettings, PVContextLevel level, out BusinessResult businessResult);

        VideoSettings LoadVideo(PVContextLevel level, out BusinessResult businessResult);

        void SaveVideo(VideoSettings videoSettings, PVContextLevel level, out BusinessResult businessResult);

        /// <summary>
        /// Keyed by farm ids and an SPESettingsKind rather than by a context level, returning a
        /// list; the save takes a single SpeSettings.
        /// </summary>
        BusinessResult<List<SpeSettings>> LoadSpeSettings(IList<Guid> farmIds, SPESettingsKind settingsKind);

        BusinessResult SaveSpeSettings(SpeSettings settings);

        GroupPrintingSettings LoadGroupPrinting(PVContextLevel level, out BusinessResult businessResult);

        void SaveGroupPrinting(GroupPrintingSettings groupPrintingSettings, PVContextLevel level, out BusinessResult businessResult);

        /// <summary>
        /// LoadExchange returns the base SettingsBase while SaveExchange takes
        /// ExchangeExportSettings, so callers cast the loaded value before saving;
        /// LoadPrintingZoneSettings below works the same way.
        /// </summary>
        BusinessResult<SettingsBase> LoadExchange(PVContextLevel level);

        BusinessResult SaveExchange(ExchangeExportSettings exchangeExportSettings, PVContextLevel level);

        BusinessResult<SettingsBase> LoadPrintingZoneSettings(PVContextLevel level);

        BusinessResult SavePrintingZoneSettings(PrintingZoneSettings settings, PVContextLevel level);

        /// <summary>
        /// Pairs with SaveOperationPriceFilter, whose name differs but whose parameter is the same
        /// OperationPriceSettings type.
        /// </summary>
        BusinessResult<OperationPriceSettings> LoadOperationPriceSettings(PVContextLevel level);

        BusinessResult SaveOperationPriceFilter(OperationPriceSettings operationPriceSettings, PVContextLevel level);

        /// <summary>
        /// SaveFerti and SaveGrasslandYieldCalculatorSettings are save-only here and return their
        /// status directly.
        /// </summary>
        BusinessResult SaveFerti(FertiSettings settings, PVContextLevel level);

        BusinessResult SaveGrasslandYieldCalculatorSettings(GrasslandYieldCalculatorSettings settings, PVContextLevel level);

        /// <summary>
        /// Unlike LoadDefaultFilter, this load also takes a third id and a domain id besides the
        /// level.
        /// </summary>
        DefaultFilterSettings LoadDefaultSettings(PVContextLevel level, Guid thirdId, int domainId, out BusinessResult businessResult);

        void SaveDefaultSettings(DefaultFilterSettings defaultFilterSettings, PVContextLevel level, out BusinessResult businessResult);

        /// <summary>
        /// Takes no argument and returns only a status.
        /// </summary>
        BusinessResult ActiveTMCSynchroDebugParam();

        /// <summary>
        /// SaveEconomic puts the level first and the settings second, the reverse of the other
        /// saves.
        /// </summary>
        void SaveEconomic(PVContextLevel pVContextLevel, EconomicUserSettings settings, out BusinessResult businessResult);

        /// <summary>
        /// The referential update switches take no argument; the bool query below is separate, with
        /// its answer held in a BusinessResult&lt;bool&gt;.
        /// </summary>
        BusinessResult DisableReferentialUpdate();

        BusinessResult EnableReferentialUpdate();

        BusinessResult<bool> IsReferentialUpdateTaskEnablable();
    }
}
