using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core
{
    /// <summary>
    /// The services the client calls most, each the instance of its contract that <see cref="ServiceProviderHelper{T}"/>
    /// gives (the service in process, or its remote proxy).
    /// </summary>
    public static class ServiceInstanceHelper
    {
        /// <summary>The service of the asynchronous (group) printing settings.</summary>
        public static global::Lanlavik.PV.Core.Printing.DocumentCategory.IAsyncPrintingSettingsService AsyncPrintingSettingsService => ServiceProviderHelper<global::Lanlavik.PV.Core.Printing.DocumentCategory.IAsyncPrintingSettingsService>.Instance;

        /// <summary>The service of the diagnoses.</summary>
        public static global::Lanlavik.PV.Engine.Diagnosis.IDiagnosisManagerService DiagnosisManagerService => ServiceProviderHelper<global::Lanlavik.PV.Engine.Diagnosis.IDiagnosisManagerService>.Instance;

        /// <summary>The service of the screen formats.</summary>
        public static global::Lanlavik.PV.Common.IFormatService FormatService => ServiceProviderHelper<global::Lanlavik.PV.Common.IFormatService>.Instance;

        /// <summary>The service of the raster import.</summary>
        public static global::Lanlavik.PV.Core.Import.Raster.IImportRasterService ImportRasterService => ServiceProviderHelper<global::Lanlavik.PV.Core.Import.Raster.IImportRasterService>.Instance;

        /// <summary>The service of the import.</summary>
        public static global::Lanlavik.PV.Core.Import.IImportService ImportService => ServiceProviderHelper<global::Lanlavik.PV.Core.Import.IImportService>.Instance;

        /// <summary>The service of the actions.</summary>
        public static global::Lanlavik.PV.Core.Action.IInputActionService InputActionService => ServiceProviderHelper<global::Lanlavik.PV.Core.Action.IInputActionService>.Instance;

        /// <summary>The service of the document categories.</summary>
        public static global::Lanlavik.PV.Core.Printing.Document.IInputDocumentCategoryService InputDocumentCategoryService => ServiceProviderHelper<global::Lanlavik.PV.Core.Printing.Document.IInputDocumentCategoryService>.Instance;

        /// <summary>The service of the farms.</summary>
        public static global::Lanlavik.PV.Core.Third.Farm.IInputFarmService InputFarmService => ServiceProviderHelper<global::Lanlavik.PV.Core.Third.Farm.IInputFarmService>.Instance;

        /// <summary>The service of the operations.</summary>
        public static global::Lanlavik.PV.Core.List.Operation.IInputOperationService InputOperationService => ServiceProviderHelper<global::Lanlavik.PV.Core.List.Operation.IInputOperationService>.Instance;

        /// <summary>The service of the plots.</summary>
        public static global::Lanlavik.PV.Core.Parcels.Plot.IInputPlotService InputPlotService => ServiceProviderHelper<global::Lanlavik.PV.Core.Parcels.Plot.IInputPlotService>.Instance;

        /// <summary>The service of the printing.</summary>
        public static global::Lanlavik.PV.Core.Printing.IInputPrintingService InputPrintingService => ServiceProviderHelper<global::Lanlavik.PV.Core.Printing.IInputPrintingService>.Instance;

        /// <summary>The service of the supply stock prices.</summary>
        public static global::Lanlavik.PV.Core.Economic.Supply.IInputStockPriceSupplyService InputStockPriceSupplyService => ServiceProviderHelper<global::Lanlavik.PV.Core.Economic.Supply.IInputStockPriceSupplyService>.Instance;

        /// <summary>The service of the loading of actions.</summary>
        public static global::Lanlavik.PV.Core.Action.ILoadActionService LoadActionService => ServiceProviderHelper<global::Lanlavik.PV.Core.Action.ILoadActionService>.Instance;

        /// <summary>The service of the loading of equipments.</summary>
        public static global::Lanlavik.PV.Core.Equipment.ILoadEquipmentService LoadEquipmentService => ServiceProviderHelper<global::Lanlavik.PV.Core.Equipment.ILoadEquipmentService>.Instance;

        /// <summary>The service of the loading of the fertilizing data.</summary>
        public static global::Lanlavik.PV.Core.Fertilizing.ILoadFertilizingService LoadFertilizingService => ServiceProviderHelper<global::Lanlavik.PV.Core.Fertilizing.ILoadFertilizingService>.Instance;

        /// <summary>The service of the loading of harvests.</summary>
        public static global::Lanlavik.PV.Core.Harvest.ILoadHarvestService LoadHarvestService => ServiceProviderHelper<global::Lanlavik.PV.Core.Harvest.ILoadHarvestService>.Instance;

        /// <summary>The service of the loading of units.</summary>
        public static global::Lanlavik.PV.Common.List.Unit.ILoadUnitService LoadUnitService => ServiceProviderHelper<global::Lanlavik.PV.Common.List.Unit.ILoadUnitService>.Instance;

        /// <summary>The service of the map.</summary>
        public static global::Lanlavik.PV.Core.Map.IMapService MapService => ServiceProviderHelper<global::Lanlavik.PV.Core.Map.IMapService>.Instance;

        /// <summary>The service of the raster streaming.</summary>
        public static global::Lanlavik.PV.Core.Map.IRasterStreamingService RasterStreamingService => ServiceProviderHelper<global::Lanlavik.PV.Core.Map.IRasterStreamingService>.Instance;

        /// <summary>The service of the reporting (the data of the printed documents).</summary>
        public static global::Lanlavik.PV.Engine.Printing.IReportingService ReportingService => ServiceProviderHelper<global::Lanlavik.PV.Engine.Printing.IReportingService>.Instance;

        /// <summary>The service of the settings.</summary>
        public static global::Lanlavik.PV.Core.Settings.ISettingsService SettingsService => ServiceProviderHelper<global::Lanlavik.PV.Core.Settings.ISettingsService>.Instance;

        /// <summary>The service of the task queue (the task service, as TaskPVManagerService).</summary>
        public static global::Lanlavik.PV.Common.Task.ITaskPVManagerService TaskManagerService => ServiceProviderHelper<global::Lanlavik.PV.Common.Task.ITaskPVManagerService>.Instance;

        /// <summary>The service of the tasks and their logs.</summary>
        public static global::Lanlavik.PV.Common.Task.ITaskPVManagerService TaskPVManagerService => ServiceProviderHelper<global::Lanlavik.PV.Common.Task.ITaskPVManagerService>.Instance;
    }
}
