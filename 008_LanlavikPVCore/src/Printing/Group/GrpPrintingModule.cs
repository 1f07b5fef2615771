using System;
using System.IO;
using Lanlavik.Data;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Printing.Group;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Printing.Group.GrpPrinting;
using Lanlavik.PV.Core.Settings;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Printing.Group
{
    /// <summary>
    /// The module of the grouped printing: the document categories whose documents are printed together, the settings of
    /// the grouped printing, and the plots, fertilizer delivery notes, harvests, supplies and actions chosen for the farms
    /// of the default filter.
    /// </summary>
    public class GrpPrintingModule : UIItemModule<GroupPrinting, GroupPrintingView>
    {
        /// <summary>
        /// The default filter the documents are printed for (the farms and the harvest year).
        /// </summary>
        public InputDefaultFilterSettingsModule DefaultFilterModule { get; set; }

        /// <summary>
        /// The folder the grouped printing writes its PDF files to: the last one chosen (kept in the session's printing
        /// settings) while its drive is still there, else the user's documents, as the grouped printing's export does.
        /// </summary>
        public string PDFPath
        {
            get
            {
                BusinessResult result;
                PrintingSettings printingSettings = ServiceInstanceHelper.SettingsService.LoadPrinting(PVContextLevel.Session, out result);
                if (printingSettings != null && !string.IsNullOrEmpty(printingSettings.LastPdfPath) && Directory.Exists(Path.GetPathRoot(printingSettings.LastPdfPath)))
                {
                    return printingSettings.LastPdfPath;
                }

                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
        }

        /// <summary>
        /// Loads the document categories, with their documents, and the settings of the grouped printing.
        /// </summary>
        public void LoadData()
        {
            BusinessResult businessResult;
            IInputGroupPrintingService service = ServiceProviderHelper<IInputGroupPrintingService>.Instance;
            DocumentCategoryCollection documentCategories = service.LoadDocumentCategories(out businessResult);
            CheckBusinessResult(businessResult);
            GroupPrintingSettings groupPrintingSettings = service.LoadGroupPrintingSettings(out businessResult);
            CheckBusinessResult(businessResult);

            CurrentEntity = new GroupPrinting
            {
                DocumentCategories = documentCategories ?? new DocumentCategoryCollection(),
                GroupPrintingSettings = groupPrintingSettings
            };
        }

        /// <summary>
        /// The default filter is about to change: what was chosen belongs to the farms of the former one and is let go.
        /// </summary>
        public void DefaultFilterChanging(DefaultFilterSettings proposedDefaultFilterSettings)
        {
            if (CurrentEntity == null)
            {
                return;
            }

            CurrentEntity.PlotIds.Clear();
            CurrentEntity.FertilizerDeliveryNoteIds.Clear();
            CurrentEntity.HarvestIds.Clear();
            CurrentEntity.SupplyIds.Clear();
            CurrentEntity.ActionIds.Clear();
        }
    }
}
