/*
 * Exposes loading, adding, updating and deleting of sheets, plus two database maintenance
 * operations, and each one creates a fresh BusinessResult for the caller. Adding and updating
 * first pass the sheet through SheetRuleService.Check and stop before any write if violations were
 * recorded. Loading and deleting go straight to SheetDalService. The raster operation is the only
 * one that opens its own DataAccessSession, and it returns its result rather than using an out
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.ServiceModel;
using Lanlavik.IC.Common.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Core.Map.Config.Sheet;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
    /// <summary>
    /// Service de gestion des fiches.
    /// </summary>
    public class InputSheetService : ServiceBase, IInputSheetService
    {
        #region Méthodes

        /// <inheritdoc cref="IInputSheetService.LoadSheets" />
        public SheetCollection LoadSheets(Common.Map.Config.Sheet.SheetFilter filter, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // No rule check runs here: the caller's filter goes to the data layer unchanged and
            // its result is returned as is.
            return new SheetDalService().LoadSheets(filter, businessResult);
        }

        /// <inheritdoc cref="IInputSheetService.AddSheet" />
        public void AddSheet(Common.Map.Config.Sheet.Sheet sheet, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // The rule and data services take collections, so the single sheet is wrapped in a
            // one-element collection.
            SheetCollection sheetAddCollection = new SheetCollection();
            sheetAddCollection.Add(sheet);

            SheetRuleService.Check(sheetAddCollection, null, businessResult);

            if (businessResult.HasViolations())
            {
                return;
            }

            // Adding and deleting each pass a new Level4 filter rather than one supplied by the
            // caller.
            SheetDalService.AddSheets(new Common.Map.Config.Sheet.SheetFilter { FilterInfoLevels = FilterInfoLevels.Level4 }, sheetAddCollection, businessResult);
        }

        /// <inheritdoc cref="IInputSheetService.DeleteSheets" />
        public void DeleteSheets(List<Guid> sheetIds, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            SheetDalService.DeleteSheets(new Common.Map.Config.Sheet.SheetFilter { FilterInfoLevels = FilterInfoLevels.Level4 }, sheetIds, businessResult);
        }

        /// <inheritdoc cref="IInputSheetService.UpdateSheet" />
        public void UpdateSheet(Common.Map.Config.Sheet.Sheet sheet, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            // Yield().ToList() builds the same one-element batch as in AddSheet, here as a List
            // rather than a SheetCollection.
            List<Common.Map.Config.Sheet.Sheet> sheetUpdateCollection = sheet.Yield().ToList();

            SheetRuleService.Check(sheetUpdateCollection, null, businessResult);

            if (businessResult.HasViolations())
            {
                return;
            }

            SheetDalService.UpdateSheets(sheetUpdateCollection, businessResult);
        }

        /// <summary>
        /// Duplication du domaine des fiches spécifique à Lanlavik dans la base de données.
        /// </summary> 
        public static void DuplicateLanlavikSheetDomain(out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            SheetDalService sds = new SheetDalService();
            // Unlike the other methods this one is static and passes no filter, only the result to
            // fill.
            sds.DuplicateLanlavikSheetDomain(null, businessResult);
        }

        public BusinessResult AddBingAerialRaster()
        {
            BusinessResult businessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                SheetDalService.AddBingAerialRaster(session.Connection, businessResult);

                // Complete is called only when the data call reported success; otherwise the
                // session is disposed without it.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }
        #endregion
    }
}
