using System.Collections.Generic;
using System.Globalization;
using System.Windows.Documents;
using Lanlavik.PV.Common.Import.Raster;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.Raster
{
    /// <summary>
    /// View over the raster import parameters of the wizard: the files chosen (with the text shown for them), the
    /// projection of the images, the raster settings, and the report of the import written from its log.
    /// </summary>
    public class ImportRasterParameterView : EntityViewBase<ImportRasterParameter>
    {
        public static readonly EntityValueProperty<ImportRasterParameter, ImportRasterParameterView, System.Guid> IdProperty = new EntityValueProperty<ImportRasterParameter, ImportRasterParameterView, System.Guid>("Id");

        public System.Guid Id
        {
            get { return GetValue(IdProperty); }
        }

        public static readonly EntityReferenceProperty<ImportRasterParameter, ImportRasterParameterView, RasterSettings, RasterSettingsView> RasterSettingsProperty = new EntityReferenceProperty<ImportRasterParameter, ImportRasterParameterView, RasterSettings, RasterSettingsView>("RasterSettings");

        public RasterSettingsView RasterSettings
        {
            get { return GetValue(RasterSettingsProperty); }
        }

        /// <summary>The files chosen, the entity's own list.</summary>
        public List<string> SelectedFiles
        {
            get { return UpdatingEntity.SelectedFiles; }
        }

        /// <summary>The projection of the images (the lookup's value; none until one is chosen).</summary>
        public static readonly EntityValueProperty<ImportRasterParameter, ImportRasterParameterView, int?> SpatialRefSystemIdProperty = new EntityValueProperty<ImportRasterParameter, ImportRasterParameterView, int?>("SpatialRefSystemId");

        public int? SpatialRefSystemId
        {
            get { return GetValue(SpatialRefSystemIdProperty); }
            set { SetValue(SpatialRefSystemIdProperty, value); }
        }

        public static readonly EntityValueProperty<ImportRasterParameter, ImportRasterParameterView, RasterGeorefFormat> RasterGeorefFormatProperty = new EntityValueProperty<ImportRasterParameter, ImportRasterParameterView, RasterGeorefFormat>("RasterGeorefFormat");

        public RasterGeorefFormat RasterGeorefFormat
        {
            get { return GetValue(RasterGeorefFormatProperty); }
            set { SetValue(RasterGeorefFormatProperty, value); }
        }

        public static readonly EntityValueProperty<ImportRasterParameter, ImportRasterParameterView, string> UrlEcwpProperty = new EntityValueProperty<ImportRasterParameter, ImportRasterParameterView, string>("UrlEcwp");

        public string UrlEcwp
        {
            get { return GetValue(UrlEcwpProperty); }
            set { SetValue(UrlEcwpProperty, value); }
        }

        /// <summary>The path of the file chosen, or the number of files chosen.</summary>
        public static readonly ViewValueProperty<ImportRasterParameter, ImportRasterParameterView, string> PathToDisplayProperty = new ViewValueProperty<ImportRasterParameter, ImportRasterParameterView, string>("PathToDisplay");

        public string PathToDisplay
        {
            get { return GetValue(PathToDisplayProperty); }
            set { SetValue(PathToDisplayProperty, value); }
        }

        /// <summary>The path is shown in italics when it gives the number of files chosen.</summary>
        public static readonly ViewValueProperty<ImportRasterParameter, ImportRasterParameterView, bool> IsPathToDisplayInItalicProperty = new ViewValueProperty<ImportRasterParameter, ImportRasterParameterView, bool>("IsPathToDisplayInItalic");

        public bool IsPathToDisplayInItalic
        {
            get { return GetValue(IsPathToDisplayInItalicProperty); }
            set { SetValue(IsPathToDisplayInItalicProperty, value); }
        }

        /// <summary>The report of the last import (see <see cref="ComputeReportInfos"/>).</summary>
        public static readonly ViewValueProperty<ImportRasterParameter, ImportRasterParameterView, FlowDocument> ReportDocumentProperty = new ViewValueProperty<ImportRasterParameter, ImportRasterParameterView, FlowDocument>("ReportDocument");

        public FlowDocument ReportDocument
        {
            get { return GetValue(ReportDocumentProperty) ?? new FlowDocument(); }
            private set { SetValue(ReportDocumentProperty, value); }
        }

        /// <summary>
        /// Writes the report of the import from its log: the images imported, then each kind of file left out with the
        /// files it holds, in the words of the import's log.
        /// </summary>
        public void ComputeReportInfos(LogDataRaster log)
        {
            var document = new FlowDocument();
            if (log.ImportCompleted && !log.IsCancelled && log.RasterFileImported != null)
            {
                AddSection(document, ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.Images"), log.RasterFileImported);
            }

            AddSection(document, "Core.Import.Raster.WizardImportRasterForm.ReportGeorefNotFoundOneItem", log.GeorefFilesNotFound, true);
            AddSection(document, "Core.Import.Raster.WizardImportRasterForm.NotGeoreferencedFilesLine", log.NotGeoreferencedFiles, true);
            AddSection(document, "Core.Import.Raster.WizardImportRasterForm.RasterFilesNotCopiedLine", log.RasterFilesNotCopied, true);
            AddSection(document, "Core.Import.Raster.WizardImportRasterForm.IncorrectResolutionFiles", log.IncorrectResolutionFiles, true);
            AddSection(document, "Core.Import.Raster.WizardImportRasterForm.IncorrectRotationFiles", log.IncorrectRotationFiles, true);
            AddSection(document, "Core.Import.Raster.WizardImportRasterForm.IncorrectSrsFiles", log.IncorrectSrsFiles, true);
            AddSection(document, "Core.Import.Raster.WizardImportRasterForm.OpenFailedFiles", log.OpenFailedFiles, true);
            ReportDocument = document;
        }

        private static void AddSection(FlowDocument document, string title, List<string> files, bool titleIsKey = false)
        {
            if (files == null || files.Count == 0)
                return;
            string text = titleIsKey ? ApplicationResources.Instance.GetString(title, files.Count.ToString(CultureInfo.CurrentCulture)) : title;
            var paragraph = new Paragraph(new Run(text));
            foreach (string file in files)
            {
                paragraph.Inlines.Add(new LineBreak());
                paragraph.Inlines.Add(new Run(file));
            }
            document.Blocks.Add(paragraph);
        }
    }
}
