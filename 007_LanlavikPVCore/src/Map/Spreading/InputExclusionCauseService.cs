using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Service concernant les causes d'exclusion en mode saisie.
    /// </summary>
    public class InputExclusionCauseService : ServiceBase, IInputExclusionCauseService, ILoader<ExclusionCause, ExclusionCauseFilter>, IMerger<ExclusionCause, ExclusionCauseFilter>
    {
        #region Count

        /// <summary>
        /// Retourne le nombre de causes d'exclusion.
        /// </summary>
        /// <param name="filter">Filtre.</param>
        /// <returns>Nombre de causes d'exclusion.</returns>
        public BusinessResult<int> Count(ExclusionCauseFilter filter)
        {
            // The result object is shared with the session and the DAL service, so any error the
            // DAL records makes IsSuccess false and the session is left uncompleted.
            var br = new BusinessResult<int>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExclusionCauseDalService();
                service.Connect = session.Connection as Connect;
                service.Br = br;
                br.Value = service.Count(filter);

                if(br.IsSuccess)
                {
                    // Completing only on success means a failed count leaves the session
                    // uncommitted when it is disposed.
                    session.Complete();
                }
            }

            return br;          
        }
        #endregion

        #region Load
        /// <summary>
        /// Obtient la liste des causes d'exclusion.
        /// </summary>
        /// <param name="filter">Filtre.</param>
        /// <returns>Liste des causes d'exclusion.</returns>
        public BusinessResult<List<ExclusionCause>> Load(ExclusionCauseFilter filter)
        {
            var br = new BusinessResult<List<ExclusionCause>>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExclusionCauseDalService();
                service.Connect = session.Connection as Connect;
                service.Br = br;
                // The DAL writes its errors into br rather than throwing, which is why success is
                // checked after the call and not by catching.
                br.Value = service.Load(filter);

                if(br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;  
        }
        #endregion

        #region Add List
        public BusinessResult Add(IList<ExclusionCauseMapObject> causes)
        {
            var br = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExclusionCauseDalService();
                service.Connect = session.Connection as Connect;
                service.Br = br;
                service.Add(causes);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }
        #endregion

        #region AddFromSecondaryObjectCopying
        /// <summary>
        /// Ajoute les causes d'exclusions d'une copie depuis une source de copie et en ne fusionnant pas les géométries de même source 
        /// </summary>
        public BusinessResult AddFromSecondaryObjectCopying(IList<ExclusionCauseMapObject> causes, out int nbAdded, out int nbUpdated)
        {
            // The out parameters are set to zero first so that they hold a value even if the
            // session setup fails before the final counts.
            var br = new BusinessResult();
            nbAdded = 0;
            nbUpdated = 0;
            List<Guid> updatedCauseIds = new List<Guid>();
            List<Guid> excludedCauseIds = new List<Guid>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                // Récupère les causes déjà existante
                var service = new ExclusionCauseDalService();
                service.Connect = session.Connection as Connect;
                service.Br = br;

                // Only causes whose SourceId already exists are returned; those records are
                // matched against the incoming list below by farm group and source.
                var existingCausesToAdd = service.LoadExistingSourceIds(causes.Select(it => it.Cause.SourceId).ToList());  // Liste des causes à ajouter et se trouvant déjà dans la base

                // S'il existe des causes déjà existantes
                if (existingCausesToAdd.Any())
                {
                    // Si la géométrie est identique à une cause déjà existante, on ne fait rien
                    // Sinon on la met à jour pour ajouter la géométrie de la nouvelle cause à celle de la cause déjà existantes
                    var updatedMapObjects = new List<PVMapObject>();
                    foreach (var causeToAdd in causes)
                    {
                        // A match needs both the same farm group and the same SourceId, so one
                        // source re-imported into another farm group is added as a new cause.
                        var existingCause = existingCausesToAdd.FirstOrDefault(it => it.Cause.FarmGroupId == causeToAdd.Cause.FarmGroupId && it.Cause.SourceId == causeToAdd.Cause.SourceId);
                        if (existingCause != null)
                        {
                            var updatedMapObject = causeToAdd.MapObject;

                            // Geometries are compared byte by byte on their WKB arrays; reference
                            // equality would treat every reloaded array as different.
                            if (!StructuralComparisons.StructuralEqualityComparer.Equals(existingCause.MapObject.Wkb, causeToAdd.MapObject.Wkb))
                            {
                                // Ajoute l'Id de la géométrie existante à l'objet à mettre à jour
                                updatedMapObject.Id = existingCause.Cause.MapObjectId;                                
                                updatedMapObjects.Add(updatedMapObject);

                                updatedCauseIds.Add(causeToAdd.Cause.Id);
                            }
                            else
                            {
                                // An identical geometry is neither added nor updated, so a
                                // repeated import of an unchanged shape creates no duplicate.
                                excludedCauseIds.Add(causeToAdd.Cause.Id);
                            }
                        }
                    }

                    // Met à jour les objets cartographique
                    if (updatedMapObjects.Any())
                    {
                        var mapObjectDS = new MapObjectDalService();
                        // All updated map objects are written on the sheet of the first incoming
                        // cause, so the list is assumed to belong to a single sheet and to be
                        // non-empty here.
                        mapObjectDS.UpdateMapObjects(updatedMapObjects, causes[0].MapObject.SheetId, false, session.Connection as Connect, br);
                    }
                }

                // S'il existe des causes d'exclusion à ajouter qui ne sont pas déjà dans la base les ajouter (méthode normale de copie des objets secondaires avec géométrie)
                var causesToAdd = causes.Where(it => !updatedCauseIds.Contains(it.Cause.Id) && !excludedCauseIds.Contains(it.Cause.Id)).ToList();
                if (causesToAdd.Any())
                {
                    service.Add(causesToAdd);
                }

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            nbUpdated = updatedCauseIds.Count();
            // Example: with 10 incoming causes, 3 updated and 2 identical, nbAdded is 10 - 3 - 2 =
            // 5.
            nbAdded = causes.Count - nbUpdated - excludedCauseIds.Count;

            return br;
        }
        #endregion

        #region Update causes
        /// <summary>
        /// Met à jour les informations.
        /// </summary>
        /// <param name="causes">Liste des causes avec leurs géomètries et ids de groupement.</param>        
        /// <returns>Code retour du traitement.</returns>
        public BusinessResult Update(IList<ExclusionCauseMapObject> causes)
        {
            var br = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExclusionCauseDalService();
                service.Connect = session.Connection as Connect;
                service.Br = br;
                service.Update(causes);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }
        #endregion

        #region Update added, updated & deleted
        /// <summary>
        /// Met à jour les informations.
        /// </summary>
        /// <param name="added">Liste des causes à ajouter.</param>
        /// <param name="updated">Liste des causes à modifier.</param>
        /// <param name="deleted">Liste des causes à supprimer.</param>
        /// <returns>Code retour du traitement.</returns>
        public BusinessResult Update(IList<ExclusionCauseMapObject> added, IList<ExclusionCauseMapObject> updated, IList<Guid> deleted)
        {
            var br = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var service = new ExclusionCauseDalService();
                service.Connect = session.Connection as Connect;
                service.Br = br;
                // Deletion runs before adding and updating, so an id that is both deleted and
                // re-added ends up present. The cast avoids copying when the caller already passed
                // a List.
                service.Delete(deleted as List<Guid> ?? deleted.ToList());
                service.Add(added);
                service.Update(updated);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }
        #endregion

        #region Delete
        /// <summary>
        /// Supprime les causes d'exclusion.
        /// </summary>
        /// <param name="filter">Filtre.</param>
        /// <returns>Code retour du traitement.</returns>
        public BusinessResult Delete(ExclusionCauseFilter filter)
        {
            var br = new BusinessResult();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var busAdminContext = new ExclusionCauseDalService();
                busAdminContext.Connect = session.Connection as Connect;
                busAdminContext.Br = br;
                busAdminContext.Delete(filter);

                if (br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return br;
        }
        #endregion

        #region Copy ExclusionCauses
        /// <summary>
        /// Copie les causes d'exclusions pour création de trames dérivées
        /// </summary>
        /// <param name="ids">Id des causes à copier</param>
        /// <param name="copyToSettings">Paramètres de copie</param>
        /// <returns>Liste des ids des objets nouvellement crées</returns>
        public BusinessResult<CopyToResult> CopyExclusionCauses(HashSet<Guid> ids, CopyToSettings copyToSettings)
        {
            var result = new BusinessResult<CopyToResult>();
            var brLoadex = new BusinessResult<List<ExclusionCause>>();

            using (var sessionIn = new DataAccessSession<SqlDataExceptionHandler<object>>(brLoadex))
            {
                var filterService = new ExclusionCauseDalService();
                filterService.Connect = sessionIn.Connection as Connect;
                filterService.Br = brLoadex;

                //on recharge les causes d'exclusion depuis la source
                var filter = new ExclusionCauseFilter();
                filter.SheetId = copyToSettings.SourceSheetId;
                filter.Ids = ids;
                brLoadex.Value = filterService.Load(filter);

                if (!brLoadex.IsSuccess)
                {
                    // The caller reads Value, so a failed load returns an empty copy result.
                    result.Value = new CopyToResult();
                    result.Merge(brLoadex);
                    return result;
                }

                // Only plugin and temporary destination sheets are copied; for any other kind the
                // returned result has no Value.
                switch (copyToSettings.DestinationSheetKindKind)
                {
                    case SheetBusinessKindKind.Plugin:
                    case SheetBusinessKindKind.Temporary:
                        // The copy runs on the same connection as the reload, but its errors go to
                        // a separate result; a copy failure stops the session from completing.
                        result = CopyToSecondaryObjects(filterService.Connect, brLoadex.Value, copyToSettings);
                        break;
                }

                if (result.IsSuccess)
                {
                    sessionIn.Complete();
                }
            }

            // Errors from reloading the causes are merged into the returned result before any
            // copy is attempted.
            return result;

        }
        #endregion

        #region CopyToSecondaryObjects
        /// <summary>
        /// Copie les causes d'exclusions dans l'objet secondaire de destination
        /// </summary>
        private static BusinessResult<CopyToResult> CopyToSecondaryObjects(Connect connect, List<ExclusionCause> exclusionCauses, CopyToSettings copyToSettings)
        {
            BusinessResult<CopyToResult> result = new BusinessResult<CopyToResult>();
            result.Value = new CopyToResult();
            // Copied objects keep the name of their source cause, so no name is generated.
            result.Value.NameGenerated = false;

            //On charge les géométries
            var mapObjects = MapObjectDalService.LoadMapObjects(exclusionCauses.Select(item => item.MapObjectId).ToList(), copyToSettings.SourceSheetId, connect, result);    //source sheetId to get the good wkb coordinates with the shifting
            if (!result.IsSuccess)
            {
                return result;
            }

            // ToDictionary throws if two loaded map objects share an id. The lookup below throws
            // if a cause's map object was not loaded.
            Dictionary<Guid, PVMapObject> mapObjectsDict = mapObjects.ToDictionary(item => item.Id);

            //On sauve les secondaryObject
            var rightLinkLevel = copyToSettings.DestinationFarmGroupId.IsNullOrEmpty() ? RightLinkLevel.User : RightLinkLevel.FarmGroup;
            var dbItems = new List<SecondaryObjectMapObject>();
            foreach (var item in exclusionCauses)
            {
                var dbItem = new SecondaryObjectMapObject();
                dbItem.SecondaryObject = new SecondaryObject();
                dbItem.SecondaryObject.Id = Guid.NewGuid();
                dbItem.SecondaryObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
                dbItem.SecondaryObject.Name = item.Name;
                dbItem.SecondaryObject.Comment = item.Comment;
                dbItem.SecondaryObject.FarmGroupId = rightLinkLevel == RightLinkLevel.FarmGroup ? copyToSettings.DestinationFarmGroupId : (Guid?)null;
                // New ids for both the secondary object and its map object make the copy
                // independent of the source rows.
                dbItem.SecondaryObject.MapObjectId = Guid.NewGuid();

                dbItem.MapObject = mapObjectsDict[item.MapObjectId];                                                 //On prend la géometrie et ses caractéristiques
                // The loaded source map object is modified in place and reused; it now points to
                // the new id, business kind and destination sheet.
                dbItem.MapObject.Id = dbItem.SecondaryObject.MapObjectId;
                dbItem.MapObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
                dbItem.MapObject.SheetId = copyToSettings.DestinationSheetId;
                dbItems.Add(dbItem);
            }

            //ajout
            var dataService = new SecondaryObjectDalService { Connect = connect, Br = result };

            dataService.Add(dbItems, rightLinkLevel);

            if (!result.IsSuccess)
            {
                return result;
            }

            // Both id lists follow the order of the copied causes, so the same position pairs a
            // map object with its secondary object.
            result.Value.CopiedMapObjectIds = dbItems.Select(item => item.SecondaryObject.MapObjectId).ToList();
            result.Value.CopiedIds = dbItems.Select(item => item.SecondaryObject.Id).ToList();

            return result;
        }
        #endregion

        #region Interface ILoader/IMerger

        public BusinessResult<List<ExclusionCause>> LoadData(ExclusionCauseFilter filter)
        {
            return Load(filter);
        }

        public BusinessResult MergeData(List<ExclusionCause> entities, ExclusionCauseFilter filter)
        {
            // The filter is only checked for null; it is not used when the data is merged.
            ParameterHelper.CheckNullParameter(filter, "filter");

            BusinessResult br = new BusinessResult();

            ExclusionCauseDalService dalService = new ExclusionCauseDalService();

            // An empty or null list returns success without touching the database.
            if (entities.IsNullOrEmpty())
            {
                return br;
            }

            // No connection or session is set on this DAL service, so this update runs outside the
            // session pattern used by the other methods.
            dalService.Br = new BusinessResult();

            dalService.Update(entities);

            // Errors from the DAL update are copied into the returned result.
            br.Merge(dalService.Br);

            return br;
        }


        #endregion
    }
}
