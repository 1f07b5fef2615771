/*
 * Declares the printing zone contract: Count, Load and Delete all select through a
 * PrintingZoneFilter, so one filter can size, fetch or remove the same zones, while Add and Update
 * take PrintingZoneMapObject lists.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Core;
using Lanlavik.PV.Engine.Printing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
    /// <summary>
    /// Contrat du service InputPrintingZoneService
    /// </summary>
    public interface IInputPrintingZoneService
    {
        BusinessResult<int> Count(PrintingZoneFilter filter);

        BusinessResult<PrintingZoneCollection> Load(PrintingZoneFilter filter);

        BusinessResult Add(IList<PrintingZoneMapObject> printingZones);

        BusinessResult Update(IList<PrintingZoneMapObject> printingZones);

        BusinessResult Delete(PrintingZoneFilter filter);

        /// <summary>
        /// The ids come as a HashSet, so a repeated id cannot be passed twice.
        /// </summary>
        BusinessResult<CopyToResult> CopyPrintingZones(HashSet<Guid> ids, CopyToSettings copyToSettings);

        BusinessResult<List<MapPaperSize>> GetMapPaperSizes();
    }
}
