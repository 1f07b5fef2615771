using System.Collections.Generic;
using System.Linq;
using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Common.Map.Copy;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
    /// <summary>
    /// Implémentation des méthodes utilitaires de la copie de PrintingZones.
    /// </summary>
    public static class PrintingZoneCopier
    {
        /// <summary>
        /// Initialise la liste des PrintingZones (avec leur MapObject) à partir des PrintingZones copiées à l'identique.
        /// Le PrintingZone ainsi que le MapObject reçoivent de nouveaux ID.
        /// </summary>
        /// <param name="printingZones">Les PrintingZones à copier.</param>
        /// <returns>Un résultat métier contenant la liste des PrintingZoneMapObjects à ajouter en base de donnée.</returns>
        internal static BusinessResult<List<PrintingZoneMapObject>> InitializePrintingZonesFromPrintingZones(PrintingZoneCollection printingZones, CopyToSettings copyToSettings)
        {
            var result = new BusinessResult<List<PrintingZoneMapObject>>();
            result.Value = new List<PrintingZoneMapObject>();
            var mapObjects = new List<PVMapObject>();

            // Zones with no MapObjectId are left out here. They find no map object below, so they
            // are not copied.
            var mapIds = new List<Guid>(printingZones.Where(i => !i.MapObjectId.IsNullOrEmpty()).Select(i => i.MapObjectId));

            var br = new BusinessResult();

            // With no map object Id at all, the database is not queried, and the loop below adds
            // nothing.
            if (mapIds.Any())
            {
                // Map objects are loaded from the source sheet only. A zone whose object is on
                // another sheet is silently skipped.
                mapObjects = MapObjectDalService.LoadMapObjects(mapIds, copyToSettings.SourceSheetId, br);

                result.Merge(br);

                if (result.HasViolations())
                {
                    return result;
                }
            }

            foreach (var printingZone in printingZones)
            {
                var mapObject = mapObjects.FirstOrDefault(o => o.Id == printingZone.MapObjectId);

                if (mapObject != null)
                {
                    // The source zone is cloned, so it is left unchanged.
                    var newPrintingZone = printingZone.Clone();

                    newPrintingZone.Id = Guid.NewGuid();
                    // A new object Id is set on both the zone and the map object, which keeps the
                    // two linked in the copy.
                    newPrintingZone.MapObjectId = Guid.NewGuid();
                    newPrintingZone.FarmId = copyToSettings.DestinationFarmId;

                    // The loaded map object itself is changed and reused as the copy, not cloned.
                    // If two zones share one MapObjectId, both get the same instance.
                    mapObject.Id = newPrintingZone.MapObjectId;
                    mapObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
                    mapObject.SheetId = copyToSettings.DestinationSheetId;

                    result.Value.Add(new PrintingZoneMapObject { PrintingZone = newPrintingZone, MapObject = mapObject });
                }
            }

            return result;
        }
    }
}
