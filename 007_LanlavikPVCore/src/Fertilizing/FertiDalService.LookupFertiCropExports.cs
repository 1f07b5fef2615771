/*
 * Copies the crop export values held in one data reader row into a LookupFertiCrop. The row's
 * FertiElementId decides which set of properties receives them: the nitrogen (N), phosphorus (P)
 * or potash (K) set. Each call fills at most one element's set and leaves the other two as they
 * were, so a lookup only gets all three sets once it has been given a row for each element.
 */
using System.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Classe de service pour la Dal de la fertilisation
    /// </summary>
    public partial class FertiDalService
    {
        /// <summary>
        /// Requires the reader to sit on a row with FertiElementId and all eleven export columns.
        /// It changes lookupFertiCrop in place and returns nothing.
        /// </summary>
        static void SetLookupFertiCropFromFertiElement(LookupFertiCrop lookupFertiCrop, IDataReader dataReader)
        {
            // The local variable has the same name as its enum type, which C# allows, so
            // FertiElements.Nitrogen below still refers to the enum member.
            FertiElements FertiElements = FertilizingHelper.GetFertiElements(SqlQueryService.GetIntFromDataReader(dataReader, "FertiElementId"));

            #region variables locales
            // All eleven columns are read before the element is known because every branch uses
            // the same columns. The values stay as decimal? so that a null reaches the target
            // property unchanged instead of becoming zero.
            decimal? exportedResidues = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ExportedResidues");
            decimal? buriedOrBurnedResidues = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BuriedOrBurnedResidues");
            decimal? exportedStraws = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ExportedStraws");
            decimal? intensiveGrazedExport = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "IntensiveGrazedExport");
            decimal? grazedExport = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "GrazedExport");
            decimal? ensiledExport = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "EnsiledExport");
            decimal? beribbonedExport = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "BeribbonedExport");
            decimal? mownExport = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "MownExport");
            decimal? lateMownExport = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "LateMownExport");
            decimal? grazedAndMownExport = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "GrazedAndMownExport");
            decimal? greenCutExport = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "GreenCutExport");
            #endregion

            #region Récupération des exports en fonction du FertiElement
            // Only these three elements are handled; for any other element nothing is assigned and
            // the method just returns. Example: a Phosphorus row with ExportedStraws 12.5 sets
            // ExportedStrawsP to 12.5, and ExportedStrawsN and ExportedStrawsK keep their earlier
            // values.
            if (FertiElements == FertiElements.Nitrogen)
            {
                // Each property is the column name with the element letter added, here N.
                lookupFertiCrop.ExportedResiduesN = exportedResidues;
                lookupFertiCrop.BuriedOrBurnedResiduesN = buriedOrBurnedResidues;
                lookupFertiCrop.ExportedStrawsN = exportedStraws;
                lookupFertiCrop.IntensiveGrazedExportN = intensiveGrazedExport;
                lookupFertiCrop.GrazedExportN = grazedExport;
                lookupFertiCrop.EnsiledExportN = ensiledExport;
                lookupFertiCrop.BeribbonedExportN = beribbonedExport;
                lookupFertiCrop.MownExportN = mownExport;
                lookupFertiCrop.LateMownExportN = lateMownExport;
                lookupFertiCrop.GrazedAndMownExportN = grazedAndMownExport;
                lookupFertiCrop.GreenCutExportN = greenCutExport;
            }
            else if (FertiElements == FertiElements.Phosphorus)
            {
                // Same mapping, in the same order, onto the P properties.
                lookupFertiCrop.ExportedResiduesP = exportedResidues;
                lookupFertiCrop.BuriedOrBurnedResiduesP = buriedOrBurnedResidues;
                lookupFertiCrop.ExportedStrawsP = exportedStraws;
                lookupFertiCrop.IntensiveGrazedExportP = intensiveGrazedExport;
                lookupFertiCrop.GrazedExportP = grazedExport;
                lookupFertiCrop.EnsiledExportP = ensiledExport;
                lookupFertiCrop.BeribbonedExportP = beribbonedExport;
                lookupFertiCrop.MownExportP = mownExport;
                lookupFertiCrop.LateMownExportP = lateMownExport;
                lookupFertiCrop.GrazedAndMownExportP = grazedAndMownExport;
                lookupFertiCrop.GreenCutExportP = greenCutExport;
            }
            else if (FertiElements == FertiElements.Potash)
            {
                // Same mapping onto the K properties. A second row for the same element overwrites
                // the first, so the last row wins.
                lookupFertiCrop.ExportedResiduesK = exportedResidues;
                lookupFertiCrop.BuriedOrBurnedResiduesK = buriedOrBurnedResidues;
                lookupFertiCrop.ExportedStrawsK = exportedStraws;
                lookupFertiCrop.IntensiveGrazedExportK = intensiveGrazedExport;
                lookupFertiCrop.GrazedExportK = grazedExport;
                lookupFertiCrop.EnsiledExportK = ensiledExport;
                lookupFertiCrop.BeribbonedExportK = beribbonedExport;
                lookupFertiCrop.MownExportK = mownExport;
                lookupFertiCrop.LateMownExportK = lateMownExport;
                lookupFertiCrop.GrazedAndMownExportK = grazedAndMownExport;
                lookupFertiCrop.GreenCutExportK = greenCutExport;
            }
            #endregion
        }
    }
}
