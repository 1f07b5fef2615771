/*
 * Generates one plot's report as a file through group printing and reports whether it worked. It
 * loads the client-level group printing settings, requires SFTP settings whose upload directory
 * passes a connection test, then narrows the document categories to one document of the category
 * coded ITK. The caller's filter settings are changed so their farm list holds only the plot's
 * farm. The file name gets a suffix built from the plot's codes, name, crop and surface. Failed
 * loads or a missing category return false silently, while a failed connection test or an empty
 * printing result shows a warning first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Printing.Group;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public static class SendReportBySftpManager
    {
        public static bool Execute(DefaultFilterSettings defaultFilterSettings, Common.Parcels.Plot.Plot plot, decimal plotUnitConversion, ComponentModel.ObjectContext objectContext)
        {
            BusinessResult businessResult = new BusinessResult();

            bool isSucceed = true;

            //Load GroupPrintingSettings
            GroupPrintingSettings groupPrintingSettings = ServiceProviderHelper<ISettingsService>.Instance.LoadGroupPrinting(PVContextLevel.Client, out BusinessResult result);
            businessResult.Merge(result);
            // A failed settings load returns before any warning is shown.
            if (!businessResult.IsSuccess) return false;

            // Check SFTP settings 
            if (groupPrintingSettings?.SFTPSettings != null && SFTPHelper.IsConnexionWorking(SFTPHelper.GetConnectionInfo(groupPrintingSettings.SFTPSettings), groupPrintingSettings.SFTPSettings.UploadDirectory, false))
            {
                // Passed into the printing manager as the main file name, then overwritten by the
                // out value of Printing.
                System.String printedMainFilename = "";

                // Load all documents to test.
                DocumentCategoryCollection allDocuments = ServiceProviderHelper<IInputGroupPrintingService>.Instance.LoadDocumentCategories(out result);
                businessResult.Merge(result);
                if (!businessResult.IsSuccess) return false;

                // Extract ITK document and the good subset
                allDocuments = new DocumentCategoryCollection(allDocuments.Where(dc => String.Equals(dc.Code, "ITK")));
                // With no ITK category there is nothing to print, and the method returns false
                // without a warning.
                if (EnumerableHelper.IsNullOrEmpty(allDocuments))
                    return false;
                // In the first matching category, the documents are reduced to the one whose id
                // equals this fixed value.
                allDocuments[0].Documents = new DocumentCollection(allDocuments[0].Documents.Where(d => GuidHelper.IsEqual(d.Id, new Guid("4579F9C2-93E8-40FF-95B6-E46AD94B20CC"))));

                // Create printing params
                Dictionary<ReportConceptKinds, List<Guid>> printingParams = new Dictionary<ReportConceptKinds, List<Guid>>
                {
                    {ReportConceptKinds.Plot, new List<Guid>{plot.Id}}
                };

                // Set farmId in the filter list for the printing
                defaultFilterSettings.FarmIds = new List<Guid>{ plot.PlotDescription.FarmId };

                // Call grp printing with onlyOne = true
                if ( new GrpPrintingManager(objectContext, groupPrintingSettings, allDocuments, defaultFilterSettings, PrintingKinds.Printable, PrintingAssembly.File, PrintingDestination.FileSystem, printedMainFilename, printingParams, true)
                    {
                        FilenameComplement = GetFilenameComplement(plot, plotUnitConversion)
                    }.Printing(out printedMainFilename).Count == 0)
                {
                    
                    // An empty collection returned by Printing counts as a failed print.
                    DialogBox.Warning("Core.Parcels.Plot.Message.SFTPPrintingFailed");
                    isSucceed = false;
                }
            }
            else
            {
                // Reached when the SFTP settings are missing or the connection test fails.
                DialogBox.Warning("Core.Parcels.Plot.Message.SFTPSendFailed");
                isSucceed = false;
            }

            return isSucceed;
        }

        /// <summary>
        /// Joins the traceability code, name, EDI code, crop name and rounded surface with
        /// underscores, writing XXX for each empty text part. For example, code T1, name North, no
        /// EDI code, crop Wheat and surface 12.4 with conversion 1 give T1_North_XXX_Wheat_12
        /// before sanitizing.
        /// </summary>
        private static string GetFilenameComplement(Common.Parcels.Plot.Plot plot, decimal plotUnitConversion)
        {
            string filenameComplement = "";

            if (plot.PlotDescription.TraceabilityCode.IsEmpty())
            {
                filenameComplement += "XXX_";
            }
            else
            {
                filenameComplement += plot.PlotDescription.TraceabilityCode + "_";
            }
            
            if (plot.PlotDescription.Name.IsEmpty())
            {
                filenameComplement += "XXX_";
            }
            else
            {
                filenameComplement += plot.PlotDescription.Name + "_";
            }

            if (plot.PlotDescription.EDICode.IsEmpty())
            {
                filenameComplement += "XXX_";
            }
            else
            {
                filenameComplement += plot.PlotDescription.EDICode + "_";
            }

            if (plot.PlotCrop.CropName.IsEmpty())
            {
                filenameComplement += "XXX_";
            }
            else
            {
                filenameComplement += plot.PlotCrop.CropName + "_";
            }

            // The surface is converted to the target unit first and then rounded to whole units;
            // for example, 0.5 times 100 gives 50.
            decimal surface = Math.Round(Math.RoundKind.Standard, plot.PlotSurfaces.Surface * plotUnitConversion, 0);

            // Uses the current culture. Because the surface is always followed by an underscore,
            // the trailing-underscore removal below always applies.
            filenameComplement += surface.ToString(CultureInfo.CurrentCulture) + "_";

            // Remove the last "_"
            if (filenameComplement.LastOrDefault() == '_')
                filenameComplement = filenameComplement.Remove(filenameComplement.Length - 1, 1);

            // Sanitize every space which could be in the 'plot.Name'
            filenameComplement = FormatRule.SanitizeFileName(filenameComplement);

            return filenameComplement;
        }
    }
}
