using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.ZDH
{
    /// <summary>
    /// Service managing the ZDH entities.
    /// </summary>
    [DataAccess(DataAccessDataModeSelector.BasicConcept)]
    public class InputZDHService : ServiceBase, IInputZDHService
    {
        #region Methods

        #region IInputZDHService Members

        /// <summary>
        /// Load ZDHs filtered by <see cref="FilterBase"/>.
        /// </summary>
        /// <param name="filter">Identifies the ZDHs to load.</param>
        /// <returns>All the ZDHs corresponding to the filtered requested.</returns>
        public BusinessResult<ZDHCollection> Load(FilterBase filter)
        {
            return ZDHDalService.Load(filter);
        }

        /// <summary>
        /// Delete all the ZDHs of a filtered set.
        /// </summary>
        /// <param name="filter">Defines the conditions used for ZDH deletion.</param>
        /// <param name="connect">The database connection.</param>
        /// <returns>The result of ZDH deletion.</returns>
        public BusinessResult Delete(FilterBase filter, ConnectBase connect)
        {
            return ZDHDalService.Delete(filter, connect);
        }

        /// <summary>
        /// Copy the specified ZDHs from a sheet to another.
        /// </summary>
        /// <param name="ids">Identifiers of the entities to copy.</param>
        /// <param name="copyToSettings">The settings of the copy.</param>
        /// <returns>The result of the copy.</returns>
        [AdoConnection(AdoEnvironment.Farm)]
        public BusinessResult<CopyToResult> CopyZDH(HashSet<Guid> ids, CopyToSettings copyToSettings)
        {
            BusinessResult<CopyToResult> br = new BusinessResult<CopyToResult>();

            // Nothing is committed unless Complete is called below, so any failure leaves the farm
            // database unchanged.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                BusinessResult<ZDHCollection> zdhs = ZDHDalService.Load(new FilterBase() { Ids = ids }, session.Connection as Connect);
                br.Merge(zdhs);

                // Only secondary and ZDH destination sheets are handled; any other kind throws
                // before the session completes.
                switch (copyToSettings.DestinationSheetKindKind)
                {
                    case SheetBusinessKindKind.Secondary:
                    case SheetBusinessKindKind.ZDH:
                        BusinessResult<CopyToResult> copyToMapObjectResult = CopyToSecondaryObjects(session.Connection as Connect, zdhs.Value, copyToSettings);
                        br.Merge(copyToMapObjectResult);
                        br.Value = copyToMapObjectResult.Value;
                        break;
                    default:
                        throw new NotImplementedException();
                }

                // Load or copy violations merged into br stop the commit.
                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }

        /// <summary>
        /// Copy the secondary object of an list of zones of status.
        /// </summary>
        /// <param name="connect">The database connection.</param>
        /// <param name="zDHCollection">The zones of status.</param>
        /// <param name="copyToSettings">The settings of the copy.</param>
        /// <returns>The result of the copy.</returns>
        private static BusinessResult<CopyToResult> CopyToSecondaryObjects(Connect connect, ZDHCollection zDHCollection, CopyToSettings copyToSettings)
        {
            BusinessResult<CopyToResult> br = new BusinessResult<CopyToResult>();

            br.Value = new CopyToResult();
            br.Value.NameGenerated = false;

            // Map objects are looked up on the source sheet; a failure returns at once, before any
            // secondary object is built.
            List<PVMapObject> mapObjects = MapObjectDalService.LoadMapObjects(zDHCollection.Select(item => item.MapObjectId).ToList(), copyToSettings.SourceSheetId, connect, br);
            if (!br.IsSuccess)
            {
                return br;
            }

            // ToDictionary throws on duplicate ids, and the lookup below throws if a zone's map
            // object was not loaded.
            Dictionary<Guid, PVMapObject> mapObjectDictionnary = mapObjects.ToDictionary(item => item.Id);

            // An empty destination farm group makes the copies global; otherwise they are scoped
            // to that farm group.
            RightLinkLevel secondaryRightLinkLevel = copyToSettings.DestinationFarmGroupId.IsNullOrEmpty() ? RightLinkLevel.Global : RightLinkLevel.FarmGroup;

            List<SecondaryObjectMapObject> secondaryObjectMapObjects = new List<SecondaryObjectMapObject>(zDHCollection.Count);
            foreach (Common.Map.ZDH.ZDH zdh in zDHCollection)
            {
                SecondaryObjectMapObject item = new SecondaryObjectMapObject();

                item.SecondaryObject = new SecondaryObject();
                item.SecondaryObject.Id = Guid.NewGuid();
                item.SecondaryObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
                item.SecondaryObject.Name = String.Empty;
                item.SecondaryObject.Comment = String.Empty;
                // A null farm group keeps global copies unscoped, matching the right level passed
                // to Add.
                item.SecondaryObject.FarmGroupId = secondaryRightLinkLevel == RightLinkLevel.FarmGroup ? copyToSettings.DestinationFarmGroupId : new Guid?();

                item.SecondaryObject.MapObjectId = Guid.NewGuid();
                // The loaded source map object is reused and given a new id, kind and sheet, so it
                // is added as a new row and the source row stays as it is.
                item.MapObject = mapObjectDictionnary[zdh.MapObjectId];
                item.MapObject.Id = item.SecondaryObject.MapObjectId;
                item.MapObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
                item.MapObject.SheetId = copyToSettings.DestinationSheetId;

                secondaryObjectMapObjects.Add(item);
            }

            SecondaryObjectDalService secondaryObjectDalService = new SecondaryObjectDalService();
            secondaryObjectDalService.Connect = connect;
            secondaryObjectDalService.Br = br;
            // The DAL writes its violations into br, which is checked straight after.
            secondaryObjectDalService.Add(secondaryObjectMapObjects, secondaryRightLinkLevel);

            if (!br.IsSuccess)
            {
                return br;
            }

            // Ids are only reported after a successful add, in the same order as the input zones.
            br.Value.CopiedMapObjectIds = secondaryObjectMapObjects.Select(item => item.SecondaryObject.MapObjectId).ToList();
            br.Value.CopiedIds = secondaryObjectMapObjects.Select(item => item.SecondaryObject.Id).ToList();
            return br;
        }
        #endregion
        #endregion
    }
}
