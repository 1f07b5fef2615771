/*
 * Runs a raster import wizard that checks the user's raster files, cuts them into tiles and
 * attaches them to the active sheet as one raster map object. Execute opens the choice step. Each
 * ComputeNextStep call then moves one step forward, from choice to import to log. The import step
 * first checks the files on a BackgroundWorker, collecting rejected files in LogDataRaster and
 * accepted ones in _inputFiles. It then sets up a TilesGenerator whose tile callbacks upload tiles
 * and report progress, and whose Done or Aborted events move the wizard on. Progress and step
 * changes reach the UI through events, with progress marshalled to the dispatcher captured at
 * construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Algorithms;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Rasters;
using Lanlavik.IC.Projections;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import.Raster;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Import.Raster;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Import.Raster
{
    /// <summary>
    /// Manager which generates rasters tiles from selected files.
    /// </summary>
    public class ImportRasterManager : ITaskPVManager
    {
        /// <summary>
        /// Map engine that receives the raster geometry once generation finishes: an updated object
        /// is removed from it, and then every object is loaded and zoomed to.
        /// </summary>
        private readonly PVMapEngine _mapEngine;

        // Parameters for Import Raster
        private ImportRasterParameter _importRasterParameter;

        /// <summary>
        /// Wizard state: "RasterChoice", "Import" or "Log", and null until Execute runs;
        /// ComputeNextStep treats any other value, including "Log" and null, as the end of the
        /// wizard.
        /// </summary>
        private string _currentStep;
        /// <summary>
        /// Active sheet; its Id keys every map-service call and tile upload, and its business kind
        /// picks _profil and the raster object kind.
        /// </summary>
        private LookupSheet _lookupActiveSheet;
        /// <summary>
        /// Tile profile chosen once in the constructor from the sheet kind and passed both to
        /// SetupImageTiles and to every tile upload.
        /// </summary>
        private Tile.Profil _profil;

        /// <summary>
        /// Raster map object for the sheet, either newly built or loaded and widened in
        /// InitRasterMapObject; its Id tags uploaded tiles.
        /// </summary>
        private PVMapObject _rasterMapObject;

        // Step doing the real generation and where to get the generation result
        private TilesGenerator _tileGenerator;

        /// <summary>
        /// True when InitRasterMapObject found no raster object for the sheet, so
        /// BackgroundProcessing_Done must add the object rather than reload an existing one.
        /// </summary>
        private bool _newRasterGeneration;

        // All informations for the log (real generation)
        public LogDataRaster LogDataRaster { get; set; }

        /// <summary>
        /// Data source description used as the base connection string for the raster geometry, with
        /// the object Id added as the "Id" key.
        /// </summary>
        private string _dataSourceDescription;

        // Manage progress bar 
        private int _nbImportSteps;

        // Length between each check file
        private int _lengthImportStep = 5;

        /// <summary>
        /// Spatial reference id set by the caller; it is the SRS of the bounding and image polygons
        /// in the file checks and is passed to SetupImageTiles, so it must be set before the import
        /// step starts.
        /// </summary>
        public string SpatialReferenceSystemDescription { get; set; }

        // List of files selected to import
        private List<TilesGenerator.InputFile> _inputFiles;
        /// <summary>
        /// Collects technical and business log entries; its business entries are saved when the
        /// wizard leaves the import step.
        /// </summary>
        private TaskPVLoggingManager _loggingManager;
        /// <summary>
        /// Id of the general title entry under which root-level warnings are grouped; created
        /// lazily by the first AddBusinessInfo call that has no parent.
        /// </summary>
        private Guid _logTitleMsgId = Guid.Empty;
        /// <summary>
        /// Parent id used by AddBusinessInfo for entries whose level compares at or above Debug; it
        /// keeps its Guid.Empty initial value here.
        /// </summary>
        private Guid _logTitleConceptNoImportedId = Guid.Empty;

        /// <summary>
        /// Dispatcher of the thread that built the manager; OnProgressBarChanged posts to it so
        /// handlers run on that thread whichever thread reports progress.
        /// </summary>
        private Dispatcher _currentDispatcher;

        /// <summary>
        /// Raised synchronously, on the calling thread, with the id of the wizard step to display.
        /// </summary>
        public event EventHandler<StepIdEventArgs> StepChanged;

        /// <summary>
        /// Raised on the captured dispatcher with a position computed as a fraction, 0.05 meaning 5
        /// %.
        /// </summary>
        public event EventHandler<UpdateProgressBarEventArgs> ProgressBarChanged;

        /// <summary>
        /// Raised when a map-service call returns violations, carrying the failing BusinessResult.
        /// </summary>
        public event EventHandler<BusinessErrorEventArgs> BusinessErrorCatched;

        /// <summary>
        /// Must be constructed on the UI thread, because the dispatcher captured here is the one
        /// that progress updates are posted to.
        /// </summary>
        public ImportRasterManager(PVMapEngine mapEngine, LookupSheet lookupSheet, string dataSourceDescription)
        {
            _mapEngine = mapEngine;
            _lookupActiveSheet = lookupSheet;
            _dataSourceDescription = dataSourceDescription;

            _loggingManager = new TaskPVLoggingManager(null);

            // Foncier and ModeleDeTransport use the Fonciere profile, Transport uses Photo, and
            // any other kind falls back to Fonciere.
            switch (_lookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind)
            {
                case SheetBusinessKindKind.Foncier:
                case SheetBusinessKindKind.ModeleDeTransport:
                    _profil = Tile.Profil.Fonciere;
                    break;

                case SheetBusinessKindKind.Transport:
                    _profil = Tile.Profil.Photo;
                    break;

                default:
                    _profil = Tile.Profil.Fonciere;
                    break;
            }

            // Default parameters for use when LoadRasterParameters finds nothing stored: an empty
            // directory path, which later skips saving, and an empty file list.
            _importRasterParameter = new ImportRasterParameter();

            _importRasterParameter.RasterSettings = new RasterSettings();
            _importRasterParameter.RasterSettings.DirectoryPath = string.Empty;
            _importRasterParameter.SelectedFiles = new List<string>();

            _currentDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// The only method to control step when user clicks on next button.
        /// </summary>
        public void ComputeNextStep()
        {
            // Advances the wizard by one step. Since "Log" falls into the default case, extra
            // calls made after the log step is reached do nothing, and several handlers rely on
            // that.
            try
            {
                switch (_currentStep)
                {
                    // Leaves the choice step: it shows the import page, resets the log data and
                    // the input file list, and starts the file check in the background; tile
                    // generation starts later, from the completion handler.
                    case "RasterChoice":
                        // Launch background worker for import raster files
                        _currentStep = "Import";
                        NextStep(WizardImportRasterModule.StepImportId);

                        // The log data must be replaced before the worker starts, because DoWork,
                        // CheckFiles and the completion handler all write to this object.
                        LogDataRaster = new LogDataRaster();
                        LogDataRaster.ImportCompleted = true;
                        LogDataRaster.NbTilesComputed = 0;
                        LogDataRaster.NbTilesGenerated = 0;
                        LogDataRaster.IsCancelled = false;
                        _nbImportSteps = 0;

                        // The list is reused across runs and cleared, so files accepted in an
                        // earlier import do not reach the next TilesGenerator.
                        if (_inputFiles == null)
                        {
                            _inputFiles = new List<TilesGenerator.InputFile>();
                        }
                        else
                        {
                            _inputFiles.Clear();
                        }

                        // DoWork checks the files off the UI thread; RunWorkerCompleted then
                        // decides whether tile generation starts or the wizard moves to the log
                        // step.
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
                        worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);
                        worker.RunWorkerAsync();
                        break;

                    // Reached from the completion handler, from the generator's Done or Aborted
                    // handlers, or from the user. It saves the parameters, turns LogDataRaster
                    // into business log entries and shows the log page.
                    case "Import":
                        // Parameters are saved only when a directory path is set; with the
                        // constructor's empty default nothing is saved.
                        if (!string.IsNullOrEmpty(_importRasterParameter.RasterSettings.DirectoryPath))
                        {
                            SaveRasterParameters();
                        }

                        // LogError must run before the save so its warnings are among the saved
                        // business entries.
                        LogError();
                        _loggingManager.SaveTaskPVBusinessLoggings();
                        _currentStep = "Log";
                        NextStep(WizardImportRasterModule.StepLogId);
                        break;

                    // End of wizard
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // The message is logged with a kind that depends on the step that failed, and the
                // exception is rethrown to the caller unchanged.
                AddTechnicalInfo(ex.Message, _currentStep);
                throw;
            }
        }

        /// <summary>
        /// Maps the wizard step to a technical log kind: "RasterChoice" gives Debug and "Import"
        /// gives Error; for any other step, "Log" or null included, the message is dropped without
        /// logging.
        /// </summary>
        private void AddTechnicalInfo(string message, string currentStep)
        {
            TaskPVTechnicalLogKind type = TaskPVTechnicalLogKind.Info;
            switch (currentStep)
            {
                case "RasterChoice":
                    type = TaskPVTechnicalLogKind.Debug;
                    break;

                case "Import":
                    type = TaskPVTechnicalLogKind.Error;
                    break;

                default:
                    return;
            }

            _loggingManager.AddTaskPVTechnicalLogging(0, message, type);
        }

        /// <summary>
        /// Adds a business log entry and returns its id. With a parent, the entry goes directly
        /// under it. Without one, a Warning goes under the general title, and any level comparing
        /// at or above Debug goes under _logTitleConceptNoImportedId. When both conditions hold two
        /// entries are added and the returned id is the second; when neither holds Guid.Empty is
        /// returned.
        /// </summary>
        private Guid AddBusinessInfo(string message, int order, InfoLevelLog level, Guid parent)
        {
            Guid id = Guid.Empty;

            // The title entry, order 2 at Error level, is created once and only when a root-level
            // entry is requested, so a run with nothing to report writes no title.
            if (_logTitleMsgId == Guid.Empty && parent == Guid.Empty)
            {
                string logTitleMsg = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.LogGeneral");
                _logTitleMsgId = _loggingManager.AddTaskPVBusinessLogging(logTitleMsg, 2, InfoLevelLog.Error, Guid.Empty);
            }

            if (parent == Guid.Empty)
            {
                if (level == InfoLevelLog.Warning)
                {
                    id = _loggingManager.AddTaskPVBusinessLogging(message, order, level, _logTitleMsgId);
                }

                if (level >= InfoLevelLog.Debug)
                {
                    id = _loggingManager.AddTaskPVBusinessLogging(message, order, level, _logTitleConceptNoImportedId);
                }
            }
            else
            {
                id = _loggingManager.AddTaskPVBusinessLogging(message, order, level, parent);
            }

            return id;
        }

        /// <summary>
        /// Method called when backgroundWorker_DoWork has finished.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed or cancelled check skips generation: ComputeNextStep goes from "Import" to
            // "Log", which logs the rejected files.
            if (!LogDataRaster.ImportCompleted || LogDataRaster.IsCancelled)
            {
                ComputeNextStep();
                return;
            }
            else
            {
                try
                {
                    // The generator handlers must be attached before SetupImageTiles and Start,
                    // because Done, Aborted and TilesComputed drive uploads, progress and the
                    // final step change.
                    _tileGenerator = new TilesGenerator(1, 50);
                    _tileGenerator.BackgroundProcessing.Done += new EventHandler(BackgroundProcessing_Done);
                    _tileGenerator.BackgroundProcessing.Aborted += new EventHandler(BackgroundProcessing_Aborted);
                    _tileGenerator.TilesComputed += new EventHandler<TilesEventArgs>(TileGenerator_TilesComputed);

                    // SetupImageTiles returns one result per problem found; any code other than
                    // Default blocks generation.
                    List<TilesGenerator.Result> results = _tileGenerator.SetupImageTiles(_inputFiles, _profil, SpatialReferenceSystemDescription);

                    // We get error during check files
                    if (results.Any(item => item.ResultCode != TilesGenerator.ResultCodes.Default))
                    {
                        // Each rejected file goes into the list for its result code, and the
                        // resolution and rotation lists are created here on first use. Codes
                        // outside the four cases are left out of every list.
                        foreach (TilesGenerator.Result result in results)
                        {
                            switch (result.ResultCode)
                            {
                                case TilesGenerator.ResultCodes.IncorrectResolution:
                                    if (LogDataRaster.IncorrectResolutionFiles == null)
                                    {
                                        LogDataRaster.IncorrectResolutionFiles = new List<string>();
                                    }

                                    LogDataRaster.IncorrectResolutionFiles.Add(result.Filename);
                                    LogDataRaster.ImportCompleted = false;
                                    break;

                                case TilesGenerator.ResultCodes.IncorrectRotation:
                                    if (LogDataRaster.IncorrectRotationFiles == null)
                                    {
                                        LogDataRaster.IncorrectRotationFiles = new List<string>();
                                    }

                                    LogDataRaster.IncorrectRotationFiles.Add(result.Filename);
                                    LogDataRaster.ImportCompleted = false;
                                    break;

                                case TilesGenerator.ResultCodes.IncorrectSrs:
                                    if (LogDataRaster.IncorrectSrsFiles == null)
                                    {
                                        LogDataRaster.IncorrectSrsFiles = new List<string>();
                                    }

                                    LogDataRaster.IncorrectSrsFiles.Add(result.Filename);
                                    LogDataRaster.ImportCompleted = false;
                                    break;

                                case TilesGenerator.ResultCodes.OpenFailed:
                                    if (LogDataRaster.OpenFailedFiles == null)
                                    {
                                        LogDataRaster.OpenFailedFiles = new List<string>();
                                    }

                                    LogDataRaster.OpenFailedFiles.Add(result.Filename);
                                    LogDataRaster.ImportCompleted = false;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Only files with no setup problem reach this point: InitRasterMapObject
                        // builds or updates the sheet's raster object and may clear
                        // ImportCompleted on a service violation.
                        InitRasterMapObject();

                        // Generation runs in the generator's own background processing; its Done
                        // or Aborted event later calls ComputeNextStep.
                        if (!LogDataRaster.IsCancelled && LogDataRaster.ImportCompleted)
                        {
                            _tileGenerator.BackgroundProcessing.Start();
                        }
                    }
                }
                catch
                {
                    // Any exception during setup is treated as a cancellation so the wizard still
                    // reaches the log step.
                    LogDataRaster.IsCancelled = true;
                    ComputeNextStep();
                }
            }

            // Covers the setup failures recorded above. If the catch branch already moved to
            // "Log", this second call hits the default case and does nothing.
            if (!LogDataRaster.ImportCompleted)
            {
                ComputeNextStep();
            }
        }

        /// <summary>
        /// Checks the selected raster files in background.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, which is why every progress update goes through the
            // captured dispatcher.
            OnProgressBarChanged(0);

            // An empty GeorefType tells LogError to pick the not-georeferenced messages that carry
            // no format name.
            if (_importRasterParameter.RasterGeorefFormat != RasterGeorefFormat.AutoComputed)
            {
                LogDataRaster.GeorefType = _importRasterParameter.RasterGeorefFormat.ToString();
            }
            else
            {
                LogDataRaster.GeorefType = string.Empty;
            }

            LogDataRaster.RasterFileImported = _importRasterParameter.SelectedFiles;

            // Applies the main service configuration on this worker thread before CheckFiles makes
            // service calls; TileGenerator_TilesComputed does the same for the first tile batch.
            ServiceProvider.Instance.ChangeConfigWithCurrentConfigOfMainSingleton();

            // Check selected files and create input files list for TileGenerator
            CheckFiles();
        }

        /// <summary>
        /// Used when abort button of the progress tiles form is clicked.
        /// </summary>
        public void AbortTilesGeneration()
        {
            // Setting the flag first also stops CheckFile from checking further files when the
            // abort comes during the check phase, and makes the completion handler skip
            // generation.
            LogDataRaster.IsCancelled = true;
            // The generator exists only after the check phase; aborting it raises Aborted, which
            // moves the wizard to the log step.
            if (_tileGenerator != null)
            {
                _tileGenerator.BackgroundProcessing.Abort();
            }
        }

        /// <summary>
        /// When wizard form is loaded, restores user parameters.
        /// </summary>
        public ImportRasterParameter LoadRasterParameters()
        {
            // Restores stored parameters. When none exist, the constructor defaults stay in place
            // and no task log is attached.
            ImportRasterParameter parameters = ServiceInstanceHelper.ImportRasterService.LoadImportRasterParameters(out _);

            // Parameters found in bdd
            if (parameters != null)
            {
                _importRasterParameter = parameters;

                // Registers a task instance, with an empty queue id, for the stored parameters' Id
                // and links the logging manager to it, so later log entries belong to that
                // instance.
                TaskPVInstance taskPVInstance = new TaskPVInstance();
                taskPVInstance.TaskQueueId = Guid.Empty;
                taskPVInstance.TaskPV = new TaskPV { Id = _importRasterParameter.Id };
                BusinessResult<Guid> taskPVInstanceId = ServiceInstanceHelper.TaskPVManagerService.AddTaskPVInstance(taskPVInstance);
                _loggingManager.AddTaskPVLog(taskPVInstanceId.Value);

                // Stored values are normalised: a null file list becomes empty, a georef format of
                // None becomes AutoComputed and an extension of None becomes Tif.
                if (_importRasterParameter.SelectedFiles == null)
                {
                    _importRasterParameter.SelectedFiles = new List<string>();
                }

                if (_importRasterParameter.RasterGeorefFormat == RasterGeorefFormat.None)
                {
                    _importRasterParameter.RasterGeorefFormat = RasterGeorefFormat.AutoComputed;
                }

                // User has not yet select the raster extension on the wizard form
                if (_importRasterParameter.RasterSettings.RasterExtension == RasterFileFormat.None)
                {
                    _importRasterParameter.RasterSettings.RasterExtension = RasterFileFormat.Tif;
                }
            }

            // The SRS id always comes from the current map settings, overriding whatever was
            // stored.
            _importRasterParameter.SpatialRefSystemId = SettingsManager.GetSettings<MapSettings>().MapDomainSettings.SpatialRefSystemId;

            return _importRasterParameter;
        }

        /// <summary>
        /// Event to move to the next step in the wizard.
        /// </summary>
        /// <param name="stepId">The step id</param>
        private void NextStep(Lanlavik.Windows.Data.WizardStepId stepId)
        {
            // Forwards only the Id string of the wizard step.
            OnStepChanged(stepId.Id);
        }

        /// <summary>
        /// Save in bdd, parameters defined by user.
        /// </summary>
        private void SaveRasterParameters()
        {
            // Persists the current parameters; the business result is discarded.
            ServiceInstanceHelper.ImportRasterService.SaveImportRasterParameters(_importRasterParameter, out _);
        }

        /// <summary>
        /// Check files selected by the user before generate tiles.
        /// </summary>
        private void CheckFiles()
        {
            // Only these four lists are created here; the resolution and rotation lists are
            // created later by the completion handler.
            if (LogDataRaster.GeorefFilesNotFound == null)
            {
                LogDataRaster.GeorefFilesNotFound = new List<string>();
            }

            if (LogDataRaster.NotGeoreferencedFiles == null)
            {
                LogDataRaster.NotGeoreferencedFiles = new List<string>();
            }

            if (LogDataRaster.IncorrectSrsFiles == null)
            {
                LogDataRaster.IncorrectSrsFiles = new List<string>();
            }

            if (LogDataRaster.OpenFailedFiles == null)
            {
                LogDataRaster.OpenFailedFiles = new List<string>();
            }

            // Progress starts at _nbImportSteps × 5 percent; on a fresh import _nbImportSteps is
            // 0, so the bar starts at 0.
            float progressBarPosition = _nbImportSteps * _lengthImportStep;
            OnProgressBarChanged(progressBarPosition / 100);

            // Without the raster database nothing is checked and generation is blocked, but the
            // step counter still advances.
            if (!ServiceInstanceHelper.ImportRasterService.CheckExistDataBase().Value)
            {
                LogDataRaster.ImportCompleted = false;
                LogDataRaster.ExistDataBase = false;

                // Each completed check phase adds one step, so TileGenerator_TilesComputed starts
                // its range at 5 % (1 × 5 / 100 = 0.05).
                _nbImportSteps++;
            }
            else
            {
                LogDataRaster.ExistDataBase = true;

                // WMS - Web Map Service
                if (_importRasterParameter.RasterSettings.RasterExtension != RasterFileFormat.Wms)
                {
                    // Plain files are checked one by one; CheckFile adds only the accepted ones to
                    // _inputFiles.
                    foreach (string file in _importRasterParameter.SelectedFiles)
                    {
                        CheckFile(file, progressBarPosition);
                    }
                }
                else
                {
                    // The WMS URL is added as an input with no transform before it is checked; if
                    // the check fails, ImportCompleted is false and generation never starts.
                    _inputFiles.Add(new TilesGenerator.InputFile(_importRasterParameter.UrlEcwp, null));

                    // Disposing the GdalSource after the check releases the source opened from the
                    // URL.
                    using (GdalSource gdalSource = new GdalSource())
                    {
                        if (gdalSource.Open(_importRasterParameter.UrlEcwp, null))
                        {
                            Polygon polygonBounding = GetPolygonBounding(SpatialReferenceSystemDescription);

                            // Create polygon for image coordinates
                            Polygon polygonImage = new Polygon(SpatialReferenceSystemDescription);
                            // The image polygon is built from the four extent points returned by
                            // the opened source, in the caller's SRS.
                            polygonImage.Points.Add(gdalSource.Extent.GetPoints(), 4);

                            // Check if image polygone intersects rastermapobject
                            if (!polygonBounding.Intersects(polygonImage))
                            {
                                // A source whose extent does not intersect the SRS area of use is
                                // reported among the incorrect SRS files.
                                LogDataRaster.IncorrectSrsFiles.Add(_importRasterParameter.UrlEcwp);
                                LogDataRaster.ImportCompleted = false;
                            }
                        }
                        else
                        {
                            // A URL that cannot be opened is reported among the open-failure
                            // files.
                            LogDataRaster.OpenFailedFiles.Add(_importRasterParameter.UrlEcwp);
                            LogDataRaster.ImportCompleted = false;
                        }
                    }
                }

                _nbImportSteps++;
            }
        }

        // Check if selected file is usable
        private void CheckFile(string file, float progressBarPosition)
        {
            // Once cancelled, the remaining files are skipped and none of them is added to any
            // list.
            if (!LogDataRaster.IsCancelled)
            {
                // Update progress bar
                progressBarPosition += (float)_lengthImportStep / _importRasterParameter.SelectedFiles.Count;
                // progressBarPosition is passed by value, so every file reports the same value,
                // base + 5 / n. With base 0 and 4 files each call sends 1.25, which becomes
                // 0.0125.
                OnProgressBarChanged(progressBarPosition / 100);

                GdalGeoTransform transform = null;

                // A missing raster is reported as an open failure before any georef file is looked
                // for.
                if (!File.Exists(file))
                {
                    LogDataRaster.OpenFailedFiles.Add(file);
                    LogDataRaster.ImportCompleted = false;

                    return;
                }

                using (GdalSource gdalSource = new GdalSource())
                {
                    // Read georef file if a georef format is selected
                    if (_importRasterParameter.RasterGeorefFormat != RasterGeorefFormat.AutoComputed)
                    {
                        // The georef file sits beside the raster; its extension is the ToString()
                        // text of the selected format, so the raster's extension is replaced by
                        // that name.
                        string georefFile = Path.ChangeExtension(file, _importRasterParameter.RasterGeorefFormat.ToString());

                        // With a manual georef format the georef file is required; without it the
                        // raster is listed in GeorefFilesNotFound.
                        if (File.Exists(georefFile))
                        {
                            using (FileStream rawFile = new FileStream(georefFile, FileMode.Open, FileAccess.Read))
                            {
                                // Each reader fills transform by reference. A reader that fails
                                // sends the raster to NotGeoreferencedFiles, and a format with no
                                // case here leaves transform null.
                                switch (_importRasterParameter.RasterGeorefFormat)
                                {
                                    case RasterGeorefFormat.GeoConcept: //.grf
                                        if (!GeoConceptGrfFile.Read(rawFile, true, ref transform))
                                        {
                                            LogDataRaster.NotGeoreferencedFiles.Add(file);
                                            LogDataRaster.ImportCompleted = false;
                                            return;
                                        }

                                        break;

                                    case RasterGeorefFormat.MapInfo: // .tab
                                        if (!MapInfoTabFile.Read(rawFile, ref transform))
                                        {
                                            LogDataRaster.NotGeoreferencedFiles.Add(file);
                                            LogDataRaster.ImportCompleted = false;
                                            return;
                                        }

                                        break;

                                    case RasterGeorefFormat.Scan25: // .tfw
                                        if (!IgnTlFile.Read(rawFile, true, ref transform))
                                        {
                                            LogDataRaster.NotGeoreferencedFiles.Add(file);
                                            LogDataRaster.ImportCompleted = false;
                                            return;
                                        }

                                        break;

                                    case RasterGeorefFormat.World: // .wld
                                        if (!EsriWorldFile.Read(rawFile, ref transform))
                                        {
                                            LogDataRaster.NotGeoreferencedFiles.Add(file);
                                            LogDataRaster.ImportCompleted = false;
                                            return;
                                        }

                                        break;
                                }
                            }
                        }
                        else
                        {
                            LogDataRaster.GeorefFilesNotFound.Add(file);
                            LogDataRaster.ImportCompleted = false;
                            return;
                        }
                    }

                    // transform is null in AutoComputed mode, and otherwise holds the one read
                    // from the georef file.
                    if (!gdalSource.Open(file, transform))
                    {
                        LogDataRaster.OpenFailedFiles.Add(file);
                        LogDataRaster.ImportCompleted = false;
                        return;
                    }

                    // Each file recomputes the SRS area-of-use polygon, along with a new
                    // transformation cache.
                    Polygon polygonBounding = GetPolygonBounding(SpatialReferenceSystemDescription);

                    // Create polygon for image coordinates
                    Polygon polygonImage = new Polygon(SpatialReferenceSystemDescription);
                    // Four points from the opened source's extent form the footprint tested
                    // against the area of use.
                    polygonImage.Points.Add(gdalSource.Extent.GetPoints(), 4);

                    // Check if image polygone intersects rastermapobject
                    if (!polygonBounding.Intersects(polygonImage))
                    {
                        // A footprint that does not intersect the area of use marks the file as an
                        // incorrect SRS file.
                        LogDataRaster.IncorrectSrsFiles.Add(file);
                        LogDataRaster.ImportCompleted = false;
                        return;
                    }
                }

                // Only a file that passes every check is added, with the transform used to open
                // it, which SetupImageTiles reuses.
                _inputFiles.Add(new TilesGenerator.InputFile(file, transform));
            }
        }

        /// <summary>
        /// Gets the area of use of the spatial ref system as a polygon.
        /// </summary>
        private Polygon GetPolygonBounding(string srsId)
        {
            // Builds the area of use of srsId as a polygon in that SRS. The area is densified with
            // LineDensifier, built in EPSG:4326 and then transformed with the same cache.
            using (TransformationCache cache = new TransformationCache())
            {
                // In services layer, sheet bounding is stored in 4326
                Points2d points = LineDensifier.Outline(cache.Get(srsId, true).AreaOfUse.GetPoints(), 2d, 0.01).ToPoints();
                Polygon polygon = new Polygon("EPSG:4326");
                polygon.Points.Add(points, points.Count);
                polygon.Transform(srsId, cache);

                return polygon;
            }
        }

        /// <summary>
        /// Log error content.
        /// </summary>
        public void LogError()
        {
            // Turns each non-empty category of LogDataRaster into one root-level warning. The
            // categories are added in a fixed order, and orders count up from 1, one per message
            // written.
            string message;
            int messageOrder = 1;

            // Log generic errors
            if (LogDataRaster.GeorefFilesNotFound != null && LogDataRaster.GeorefFilesNotFound.Count > 0)
            {
                // Each count-dependent message uses a singular form for a single file and passes
                // the count, formatted in the current culture, for more than one.
                if (LogDataRaster.GeorefFilesNotFound.Count == 1)
                {
                    message = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.ReportGeorefNotFoundOneItem");
                }
                else
                {
                    message = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.ReportGeorefNotFoundOneItem", LogDataRaster.GeorefFilesNotFound.Count.ToString(CultureInfo.CurrentCulture));
                }

                // Warnings with an empty parent go under the general title, which AddBusinessInfo
                // creates on its first call.
                AddBusinessInfo(message, messageOrder, InfoLevelLog.Warning, Guid.Empty);
                messageOrder++;
            }

            // Log files with didn't get georef file
            if (LogDataRaster.NotGeoreferencedFiles != null && LogDataRaster.NotGeoreferencedFiles.Count > 0)
            {
                // GeorefType is empty in AutoComputed mode, so this branch uses the messages
                // without a format name.
                if (LogDataRaster.GeorefType == string.Empty)
                {
                    if (LogDataRaster.NotGeoreferencedFiles.Count == 1)
                    {
                        message = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.NotGeoreferencedFilesLineOneItem");
                    }
                    else
                    {
                        message = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.NotGeoreferencedFilesLine", LogDataRaster.NotGeoreferencedFiles.Count.ToString(CultureInfo.CurrentCulture));
                    }

                    AddBusinessInfo(message, messageOrder, InfoLevelLog.Warning, Guid.Empty);
                    messageOrder++;
                }
                else
                {
                    if (LogDataRaster.NotGeoreferencedFiles.Count == 1)
                    {
                        message = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.NotGeorefFilesLineOneItemWithType", LogDataRaster.GeorefType);
                    }
                    else
                    {
                        message = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.NotGeorefFilesLineWithType", LogDataRaster.NotGeoreferencedFiles.Count.ToString(CultureInfo.CurrentCulture), LogDataRaster.GeorefType);
                    }

                    AddBusinessInfo(message, messageOrder, InfoLevelLog.Warning, Guid.Empty);
                    messageOrder++;
                }
            }

            // Reported only when some other code has filled this list; nothing here adds to it.
            if (LogDataRaster.RasterFilesNotCopied != null && LogDataRaster.RasterFilesNotCopied.Count > 0)
            {
                if (LogDataRaster.RasterFilesNotCopied.Count == 1)
                {
                    message = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.RasterFilesNotCopiedLineOneItem");
                }
                else
                {
                    message = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.RasterFilesNotCopiedLine");
                }

                AddBusinessInfo(message, messageOrder, InfoLevelLog.Warning, Guid.Empty);
                messageOrder++;
            }

            // The resolution, rotation and SRS messages use fixed text with no count.
            if (LogDataRaster.IncorrectResolutionFiles != null && LogDataRaster.IncorrectResolutionFiles.Count > 0)
            {
                message = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.IncorrectResolutionFiles");
                AddBusinessInfo(message, messageOrder, InfoLevelLog.Warning, Guid.Empty);
                messageOrder++;
            }

            if (LogDataRaster.IncorrectRotationFiles != null && LogDataRaster.IncorrectRotationFiles.Count > 0)
            {
                message = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.IncorrectRotationFiles");

                AddBusinessInfo(message, messageOrder, InfoLevelLog.Warning, Guid.Empty);
                messageOrder++;
            }

            if (LogDataRaster.IncorrectSrsFiles != null && LogDataRaster.IncorrectSrsFiles.Count > 0)
            {
                message = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.IncorrectSrsFiles");

                AddBusinessInfo(message, messageOrder, InfoLevelLog.Warning, Guid.Empty);
                messageOrder++;
            }

            // Covers missing files, files GDAL could not open and a WMS URL that could not be
            // opened.
            if (LogDataRaster.OpenFailedFiles != null && LogDataRaster.OpenFailedFiles.Count > 0)
            {
                if (LogDataRaster.OpenFailedFiles.Count == 1)
                {
                    message = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.OpenFailedFilesOneItem");
                }
                else
                {
                    message = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.OpenFailedFiles", LogDataRaster.OpenFailedFiles.Count.ToString(CultureInfo.CurrentCulture));
                }

                AddBusinessInfo(message, messageOrder, InfoLevelLog.Warning, Guid.Empty);
                messageOrder++;
            }
        }

        /// <summary>
        /// Prepares the sheet's single raster object before generation starts: it builds a new one
        /// covering the generator zone, or widens the existing one.
        /// </summary>
        private void InitRasterMapObject()
        {
            BusinessResult<PVMapObject> result = ServiceInstanceHelper.MapService.LoadRasterMapObject(_lookupActiveSheet.Id);

            // A violation blocks generation: the completion handler sees ImportCompleted false and
            // moves the wizard to the log step.
            if (result.HasViolations())
            {
                OnBusinessErrorCatched(result);
                LogDataRaster.ImportCompleted = false;
            }
            else
            {
                if (result.Value == null)
                {
                    // A new object is only built here; it is stored after every tile is done, in
                    // BackgroundProcessing_Done.
                    _newRasterGeneration = true;

                    // The bounding is the generator zone computed by SetupImageTiles; the SRS is
                    // EPSG:3857 and the business kind is looked up for a raster on this sheet
                    // kind.
                    _rasterMapObject = new PVMapObject
                    {
                        Id = Guid.NewGuid(),
                        SheetId = _lookupActiveSheet.Id,
                        GeometryType = GeometryType.Raster,
                        Bounding = _tileGenerator.Zone,
                        SrsId = "EPSG:3857",
                        ObjectBusinessKindId = ServiceInstanceHelper.MapService.GetOjectBusinessKindId(ObjectKind.Raster, _lookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind).Value
                    };

                    // The raster geometry's connection string is the data source description with
                    // this object's Id, linking the geometry to its tiles.
                    ConnectionStringBuilder connectionStringBuilder = new ConnectionStringBuilder(_dataSourceDescription);
                    connectionStringBuilder["Id"] = _rasterMapObject.Id.ToString();

                    // The geometry is serialised as WKB for the map object, using its EPSG:3857
                    // bounding as coordinates.
                    Lanlavik.IC.Core.Geometries.Raster raster = new Lanlavik.IC.Core.Geometries.Raster("EPSG:3857");
                    raster.ConnectionString = connectionStringBuilder.ToConnectionString();

                    raster.Coordinates = _rasterMapObject.Bounding;
                    _rasterMapObject.Wkb = raster.ToWKB();
                }
                else
                {
                    // An existing object keeps its Id, so new tiles are uploaded under the same
                    // object.
                    _newRasterGeneration = false;
                    _rasterMapObject = result.Value; // get the existing object

                    // The stored bounding grows to cover both the old area and the new zone; it
                    // never shrinks.
                    _rasterMapObject.Bounding = _rasterMapObject.Bounding.Union(_tileGenerator.Zone);

                    // Update raster object
                    ConnectionStringBuilder connectionStringBuilder = new ConnectionStringBuilder(_dataSourceDescription);
                    connectionStringBuilder["Id"] = _rasterMapObject.Id.ToString();

                    Lanlavik.IC.Core.Geometries.Raster raster = new Lanlavik.IC.Core.Geometries.Raster("EPSG:3857");
                    raster.ConnectionString = connectionStringBuilder.ToConnectionString();

                    raster.Coordinates = _rasterMapObject.Bounding;
                    _rasterMapObject.Wkb = raster.ToWKB();

                    // An existing object is updated before any tile is generated; a violation here
                    // is reported but does not stop the import.
                    ServiceInstanceHelper.MapService.UpdateMapObject(_rasterMapObject, _lookupActiveSheet.Id, out BusinessResult updateMapObjectBusinessResult);

                    // Notify business error
                    if (updateMapObjectBusinessResult.HasViolations())
                    {
                        OnBusinessErrorCatched(updateMapObjectBusinessResult);
                    }
                }
            }
        }

        #region On event

        /// <summary>
        /// Raises StepChanged synchronously on the calling thread; with no subscriber nothing
        /// happens.
        /// </summary>
        private void OnStepChanged(string newStepId)
        {
            if (StepChanged != null)
            {
                StepIdEventArgs stepArgs = new StepIdEventArgs
                {
                    StepId = newStepId
                };

                StepChanged(this, stepArgs);
            }
        }

        /// <summary>
        /// Posts asynchronously with BeginInvoke, so the caller never waits on the UI, and the
        /// subscriber check runs later on the dispatcher thread.
        /// </summary>
        private void OnProgressBarChanged(float position)
        {
            // Refresh interface with TileGenerator.TilesComputed
            _currentDispatcher.BeginInvoke(new System.Action(() =>
            {
                if (ProgressBarChanged != null)
                {
                    UpdateProgressBarEventArgs updateProgressBarArgs = new UpdateProgressBarEventArgs
                    {
                        Position = position
                    };

                    ProgressBarChanged(this, updateProgressBarArgs);
                }
            }));
        }

        /// <summary>
        /// Runs on the caller's thread; with no subscriber the result is dropped.
        /// </summary>
        private void OnBusinessErrorCatched(BusinessResult br)
        {
            if (BusinessErrorCatched != null)
            {
                BusinessErrorEventArgs businessErrorArgs = new BusinessErrorEventArgs
                {
                    BusinessResult = br
                };

                BusinessErrorCatched(this, businessErrorArgs);
            }
        }

        /// <summary>
        /// An aborted generation moves the wizard from "Import" to "Log".
        /// </summary>
        private void BackgroundProcessing_Aborted(object sender, EventArgs e)
        {
            ComputeNextStep();
        }

        // Called each time tile generator has finished its job
        private void BackgroundProcessing_Done(object sender, EventArgs e)
        {
            // A generator exception is rethrown from this handler, so the wizard does not advance.
            if (_tileGenerator.ExceptionThrown != null)
            {
                throw _tileGenerator.ExceptionThrown;
            }

            // A new object is stored only after its tiles are uploaded. If storing fails, the
            // import is marked failed, the raster object is checked by Id and the wizard moves to
            // the log step.
            if (_newRasterGeneration)
            {
                ServiceInstanceHelper.MapService.AddMapObjects(_lookupActiveSheet.Id, new List<PVMapObject> { _rasterMapObject }, out BusinessResult addMapObjectsBusinessResult);

                if (addMapObjectsBusinessResult.HasViolations())
                {
                    OnBusinessErrorCatched(addMapObjectsBusinessResult);
                    LogDataRaster.ImportCompleted = false;
                    // When adding the object fails, CheckRasterMapObject is run, its result in the
                    // same variable, for the object whose tiles were already uploaded.
                    ServiceInstanceHelper.MapService.CheckRasterMapObject(_rasterMapObject.Id, _lookupActiveSheet.Id, out addMapObjectsBusinessResult);
                    ComputeNextStep();
                    return;
                }
            }
            else
            {
                // An updated object is removed from the map engine first so loading it again
                // replaces the old geometry.
                _mapEngine.RemoveGeometries(_lookupActiveSheet.Id, (_rasterMapObject.Id).Yield());
            }

            // SrsId is reset to EPSG:3857 before loading, matching the geometry built in
            // InitRasterMapObject.
            _rasterMapObject.SrsId = "EPSG:3857";
            _mapEngine.LoadGeometries(_lookupActiveSheet.Id, null, null, _rasterMapObject.Yield().ToList());

            // The view zooms to the whole raster bounding, which for an updated object includes
            // the old area.
            _mapEngine.ToolManager.Zoom.ZoomToFit(_rasterMapObject.Bounding);

            // Moves from "Import" to "Log", where LogError and the log save run.
            ComputeNextStep();
        }

        /// <summary>
        /// Handles each batch of computed tiles: it uploads the usable ones under the raster object
        /// and reports progress over the range left after the check phase.
        /// </summary>
        private void TileGenerator_TilesComputed(object sender, TilesEventArgs e)
        {
            // For the first batch, while TilesDone is 0, the main service configuration is applied
            // again before any upload, as DoWork does.
            if (((TilesGenerator)sender).TilesDone == 0)
            {
                ServiceProvider.Instance.ChangeConfigWithCurrentConfigOfMainSingleton();
            }

            // The check phase filled _nbImportSteps × 5 % and tiles fill the rest. With 1 step, 40
            // of 200 tiles give 0.05 + 0.95 × 0.2 = 0.24.
            float initialPosition = _nbImportSteps * _lengthImportStep / 100f;
            float currentPosition = initialPosition + (1 - initialPosition) * ((float)((TilesGenerator)sender).TilesDone / ((TilesGenerator)sender).TilesCount);

            #region Stream
            // Only tiles at level 20 or lower that carry colour or alpha data are uploaded; other
            // tiles are dropped.
            List<Tile> computeTiles = e.Tiles
                .Where(tile => tile.Index.Level <= 20 && (tile.Rgb != null || tile.Alpha != null))
                .ToList();

            // A batch with nothing left after filtering makes no service call, but progress is
            // still reported.
            if (computeTiles.Count > 0)
            {
                // The upload parameters are disposed once AddRasterTiles returns.
                using (UploadRasterTileParameters parameters = new UploadRasterTileParameters())
                {
                    parameters.SheetId = _rasterMapObject.SheetId;
                    parameters.MapObjectId = _rasterMapObject.Id;
                    parameters.Profil = _profil;

                    // This stream will automatically close when upload finishes and it will delete its temp file
                    parameters.Stream = new RasterTileStream(computeTiles);
                    ServiceInstanceHelper.RasterStreamingService.AddRasterTiles(parameters);
                }
            }
            #endregion

            OnProgressBarChanged(currentPosition);
        }
        #endregion

        /// <summary>
        /// Only opens the first step; the instance, parameters and business result arguments are
        /// not used.
        /// </summary>
        public void Execute(TaskPVInstance taskPVInstance, object parameters, BusinessResult businessResult)
        {
            _currentStep = "RasterChoice";
            NextStep(WizardImportRasterModule.StepRasterChoiceId);
        }

        /// <summary>
        /// Disposes the generator if one exists; unlike AbortTilesGeneration it does not set
        /// IsCancelled and raises no event here.
        /// </summary>
        internal void Stop()
        {
            if (_tileGenerator != null)
            {
                _tileGenerator.Dispose();
            }
        }
    }
}
