/*
 * Declares loading, adding, deleting by id and updating of sheets through an out BusinessResult.
 * The entity types are written out as Common.Map.Config.Sheet because the enclosing namespace is
 * itself named Sheet.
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
using Lanlavik.PV.Core.Map.Config.Sheet;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
    /// <summary>
    /// Contrat du service InputSheetService
    /// </summary>
    public interface IInputSheetService
    {
        SheetCollection LoadSheets(Common.Map.Config.Sheet.SheetFilter filter, out BusinessResult businessResult);

        void AddSheet(Common.Map.Config.Sheet.Sheet sheet, out BusinessResult businessResult);

        void DeleteSheets(List<Guid> sheetIds, out BusinessResult businessResult);

        void UpdateSheet(Common.Map.Config.Sheet.Sheet sheet, out BusinessResult businessResult);

        /// <summary>
        /// Takes no argument and returns its BusinessResult directly, unlike the other members
        /// here.
        /// </summary>
        BusinessResult AddBingAerialRaster();
    }
}
