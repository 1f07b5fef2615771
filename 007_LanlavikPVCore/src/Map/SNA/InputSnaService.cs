/*
 * Provides count, load, add-or-update, delete and copy operations on Sna objects, plus conversion
 * of selected Sna objects into secondary objects, exclusion causes or SIEs. Every public method
 * opens a DataAccessSession bound to a BusinessResult and builds a SnaDalService on that session's
 * connection, sharing the same result object. The session is completed only when that result still
 * reports success. Copy uses two sessions: one reads the source harvest year, then new ids are
 * assigned in memory, then a second session replaces the destination year's objects. CopySna
 * chooses a converter from the destination sheet kind; each converter hands the Sna's MapObject
 * over to the new object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Copy;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Secondary;
using Lanlavik.PV.Core.Map.Spreading;

namespace Lanlavik.PV.Core.Map.SNA
{
    /// <summary>
    /// Service de gestion des capteurs.
    /// </summary>
    public class InputSnaService : ServiceBase, IInputSnaService
    {
        /// <summary>
        /// Nombre de capteurs correspondant au filtre.
        /// </summary>
        /// <param name="filter">Filtre.</param>
        /// <returns>Retourne le nombre de capteurs.</returns>
        public BusinessResult<int> Count(SnaFilter filter)
        {
            // The session and the DAL service share this result, so the success check below covers
            // errors recorded by either of them.
            var br = new BusinessResult<int>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                // Because of the `as` cast, Connect is null if the session connection is of
                // another type.
                var dalService = new SnaDalService
                {
                    Connect = session.Connection as Lanlavik.Progiciel.Data.Connect,
                    Br = br
                };
                br.Value = dalService.Count(filter);
                // When the count fails, Complete is skipped and the session is disposed at the end
                // of the using block without being completed.
                if (br.IsSuccess)
                    session.Complete();
            }
            return br;
        }
        /// <summary>
        /// Chargement des capteurs correspondant au filtre.
        /// </summary>
        /// <param name="filter">Filtre.</param>
        /// <returns>Retourne la liste des capteurs.</returns>
        public BusinessResult<List<Sna>> Load(SnaFilter filter)
        {
            var br = new BusinessResult<List<Sna>>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var dalService = new SnaDalService
                {
                    Connect = session.Connection as Lanlavik.Progiciel.Data.Connect,
                    Br = br
                };
                // The DAL fills a list supplied by the caller, so Value is never null, even when
                // the load fails.
                br.Value = new List<Sna>();
                dalService.Load(filter, br.Value);
                if (br.IsSuccess)
                    session.Complete();

            }
            return br;
        }
        /// <summary>
        /// Ajout ou modification des capteurs.
        /// </summary>
        /// <param name="snas">Les capteurs à ajouter ou modifier.</param>
        /// <returns>Retourne l'état d'exécution.</returns>
        public BusinessResult Add(IList<SnaMapObject> snas)
        {
            var br = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var dalService = new SnaDalService
                {
                    Connect = session.Connection as Lanlavik.Progiciel.Data.Connect,
                    Br = br
                };
                // The whole list goes in one DAL call and one session, so a single failure
                // prevents Complete for every item.
                dalService.Add(snas);
                if (br.IsSuccess)
                    session.Complete();
            }
            return br;
        }
        /// <summary>
        /// Suppression des objets répondant au filtre.
        /// </summary>
        /// <param name="filter">Le filtre.</param>
        public void Delete(SnaFilter filter)
        {
            // This method returns nothing, so a failure is reported only by the exception thrown
            // after the session is disposed; the details held in br do not reach the caller.
            var br = new BusinessResult();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var dalService = new SnaDalService
                {
                    Connect = session.Connection as Lanlavik.Progiciel.Data.Connect,
                    Br = br
                };
                dalService.Delete(filter);
                if (br.IsSuccess)
                    session.Complete();
            }
            if (!br.IsSuccess)
                throw new InvalidOperationException("La suppression des capteurs a échoué.");
        }
        /// <summary>
        /// Copie des capteurs d'une campagne à une autre.
        /// </summary>
        /// <param name="farmIds">Liste identifiants des fermes.</param>
        /// <param name="srcHarvestYearId">Identifiant de la campagne source.</param>
        /// <param name="dstHarvestYearId">Identifiant de la campagne de destination.</param>
        /// <returns>Retourne l'état d'exécution.</returns>
        public BusinessResult Copy(List<Guid> farmIds, Guid srcHarvestYearId, Guid dstHarvestYearId)
        {
            var br = new BusinessResult();
            // This list is declared outside the first session so the loaded objects can still be
            // used after that session is disposed.
            var snaMapObjects = new List<SnaMapObject>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {

                var dalService = new SnaDalService
                {
                    Connect = session.Connection as Lanlavik.Progiciel.Data.Connect,
                    Br = br
                };


                // Only FarmIds and the source year restrict the read; FarmGroupIds is left null.
                var filter = new SnaFilter
                {
                    DefaultFilterSettings = new Lanlavik.PV.Common.Settings.DefaultFilterSettings
                    {
                        FarmGroupIds = null,
                        FarmIds = farmIds,
                        HarvestYearId = srcHarvestYearId
                    }
                };
                dalService.LoadNoSync(filter, snaMapObjects);


                if (br.IsSuccess)
                    session.Complete();
            }
            // With no source objects, the method returns before the delete, so the destination
            // year's existing objects stay in place. A failed load that returned nothing also
            // exits here, carrying its failing result.
            if (snaMapObjects.Count == 0)
                return br;

            // Fresh ids stop the inserted rows from clashing with the source rows. MapObject.Id
            // must be set before Sna.MapObjectId copies it, so the link points to the new map
            // object.
            foreach (var snaMapObject in snaMapObjects)
            {
                snaMapObject.Sna.Id = Guid.NewGuid();
                snaMapObject.Sna.HarvestYearId = dstHarvestYearId;
                snaMapObject.MapObject.Id = Guid.NewGuid();
                snaMapObject.Sna.MapObjectId = snaMapObject.MapObject.Id;
            }

            // If the first session failed but still loaded objects, this session still runs, but
            // br stays failed and Complete is never called.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var dalService = new SnaDalService
                {
                    Connect = session.Connection as Lanlavik.Progiciel.Data.Connect,
                    Br = br
                };

                var snaFilter = new SnaFilter
                {
                    DefaultFilterSettings = new Lanlavik.PV.Common.Settings.DefaultFilterSettings
                    {
                        FarmGroupIds = null,
                        FarmIds = farmIds,
                        HarvestYearId = dstHarvestYearId
                    }
                };
                // The delete and the inserts share one session, so the destination year is
                // replaced only when all of them succeed. Batch(100) splits 250 objects into
                // inserts of 100, 100 and 50.
                dalService.Delete(snaFilter);
                foreach (var snaGroup in snaMapObjects.Batch(100))
                {
                    dalService.Add(snaGroup.ToList());
                }


                if (br.IsSuccess)
                    session.Complete();
            }

            return br;
        }

        /// <summary>
        /// Ids that match no stored Sna simply produce fewer copies; the list capacity is only a
        /// hint.
        /// </summary>
        public BusinessResult<CopyToResult> CopySna(HashSet<Guid> ids, CopyToSettings copyToSettings)
        {
            var br = new BusinessResult<CopyToResult>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
            {
                var filter = new SnaFilter
                {
                    Ids = ids
                };

                var dalService = new SnaDalService
                {
                    Connect = session.Connection as Lanlavik.Progiciel.Data.Connect,
                    Br = br
                };

                var sna = new List<SnaMapObject>(ids.Count);
                dalService.LoadNoSync(filter, sna);

                // Trace and Unique share the secondary-object path. An unlisted kind throws inside
                // the using block, so the session is disposed without Complete.
                switch (copyToSettings.DestinationSheetKindKind)
                {
                    case SheetBusinessKindKind.Trace:
                    case SheetBusinessKindKind.Unique:
                        br.Value = CopyToSecondaryObjects(sna, copyToSettings, br, dalService.Connect);
                        break;
                    case SheetBusinessKindKind.Soc:
                        br.Value = CopyToExclusionCauses(sna, copyToSettings, br, dalService.Connect);
                        break;
                    case SheetBusinessKindKind.Sie:
                        br.Value = CopyToSies(sna, copyToSettings, br, dalService.Connect);
                        break;
                    default:
                        throw new NotSupportedException();
                }

                if (br.IsSuccess)
                    session.Complete();
            }
            return br;
        }

        /// <summary>
        /// Reuses the Sna's MapObject instance with a new Id, business kind and sheet, then clears
        /// sna.MapObject so that instance belongs only to the new wrapper. The same Sna cannot be
        /// converted twice. FarmGroupId is set only at FarmGroup level, otherwise it stays null.
        /// </summary>
        static SecondaryObjectMapObject ToSecondaryObject(SnaMapObject sna, CopyToSettings copyToSettings, RightLinkLevel level)
        {
            var secondaryObject = new SecondaryObjectMapObject();
            secondaryObject.MapObject = sna.MapObject;
            secondaryObject.MapObject.Id = Guid.NewGuid();
            secondaryObject.MapObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
            secondaryObject.MapObject.SheetId = copyToSettings.DestinationSheetId;
            sna.MapObject = null;//Pas de double instance

            secondaryObject.SecondaryObject = new SecondaryObject();
            secondaryObject.SecondaryObject.Id = Guid.NewGuid();
            secondaryObject.SecondaryObject.ObjectBusinessKindId = secondaryObject.MapObject.ObjectBusinessKindId;
            secondaryObject.SecondaryObject.Name = sna.Sna.Name;
            secondaryObject.SecondaryObject.Comment = string.Empty;
            secondaryObject.SecondaryObject.MapObjectId = secondaryObject.MapObject.Id;
            secondaryObject.SecondaryObject.FarmGroupId = level == RightLinkLevel.FarmGroup ? copyToSettings.DestinationFarmGroupId : null;
            return secondaryObject;
        }

        static CopyToResult CopyToSecondaryObjects(IList<SnaMapObject> snas, CopyToSettings copyToSettings, BusinessResult br, Lanlavik.Progiciel.Data.Connect connect)
        {
            //La cible est une sheet organisée par objets atomiques

            var level = copyToSettings.DestinationFarmGroupId.IsNullOrEmpty() ? RightLinkLevel.Farm : RightLinkLevel.FarmGroup;

            // The level is Farm when DestinationFarmGroupId is null or empty and FarmGroup
            // otherwise. The same level drives both the FarmGroupId set by the converter and the
            // DAL Add call.
            var secondaryObjects = snas.Select(item => ToSecondaryObject(item, copyToSettings, level)).ToList();

            var secondaryObjectService = new SecondaryObjectDalService
            {
                Connect = connect,
                Br = br
            };
            secondaryObjectService.Add(secondaryObjects, level);

            // Both id lists follow the order of the input, so index i in CopiedMapObjectIds and
            // index i in CopiedIds refer to the same copy. NameGenerated is false because each
            // name is copied from the Sna.
            return new CopyToResult
            {
                NameGenerated = false,
                CopiedMapObjectIds = secondaryObjects.Select(item => item.MapObject.Id).ToList(),
                CopiedIds = secondaryObjects.Select(item => item.SecondaryObject.Id).ToList()
            };
        }

        /// <summary>
        /// Takes over the MapObject the same way as ToSecondaryObject. Unlike that method,
        /// FarmGroupId is always set to DestinationFarmGroupId, with no level check.
        /// </summary>
        static ExclusionCauseMapObject ToExclusionCause(SnaMapObject sna, CopyToSettings copyToSettings)
        {
            var exclusionCause = new ExclusionCauseMapObject();
            exclusionCause.MapObject = sna.MapObject;
            exclusionCause.MapObject.Id = Guid.NewGuid();
            exclusionCause.MapObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
            exclusionCause.MapObject.SheetId = copyToSettings.DestinationSheetId;
            sna.MapObject = null;//Pas de double instance

            exclusionCause.Cause = new ExclusionCause();
            exclusionCause.Cause.Id = Guid.NewGuid();
            exclusionCause.Cause.ObjectBusinessKindId = exclusionCause.MapObject.ObjectBusinessKindId;
            exclusionCause.Cause.Name = sna.Sna.Name;
            exclusionCause.Cause.Comment = string.Empty;
            exclusionCause.Cause.MapObjectId = exclusionCause.MapObject.Id;
            exclusionCause.Cause.FarmGroupId = copyToSettings.DestinationFarmGroupId;
            return exclusionCause;
        }

        static CopyToResult CopyToExclusionCauses(IList<SnaMapObject> snas, CopyToSettings copyToSettings, BusinessResult br, Lanlavik.Progiciel.Data.Connect connect)
        {
            //La cible est une sheet organisée par objets atomiques

            var exclusionCauses = snas.Select(item => ToExclusionCause(item, copyToSettings)).ToList();

            // The DAL service receives the session connection and the shared result, so a failed
            // insert keeps CopySna from completing the session.
            var dalService = new ExclusionCauseDalService
            {
                Connect = connect,
                Br = br
            };
            dalService.Add(exclusionCauses);


            return new CopyToResult
            {
                NameGenerated = false,
                CopiedMapObjectIds = exclusionCauses.Select(item => item.MapObject.Id).ToList(),
                CopiedIds = exclusionCauses.Select(item => item.Cause.Id).ToList()
            };
        }

        /// <summary>
        /// The MapObject's Area is cast to decimal and converted from the reference unit into the
        /// given unit before being stored as InputSurface. Farm and harvest year come from the
        /// destination settings, not from the Sna.
        /// </summary>
        private static SIEMapObject ToSie(SnaMapObject sna, CopyToSettings copyToSettings, int sieKindId, Unit unit)
        {
            var sie = new SIEMapObject();
            sie.MapObject = sna.MapObject;
            sie.MapObject.Id = Guid.NewGuid();
            sie.MapObject.ObjectBusinessKindId = copyToSettings.DestinationObjectBusinessKindId;
            sie.MapObject.SheetId = copyToSettings.DestinationSheetId;
            sna.MapObject = null;//Pas de double instance
            sie.Sie = new Lanlavik.PV.Common.Map.SIE.SIE();
            sie.Sie.Id = Guid.NewGuid();
            sie.Sie.Name = sna.Sna.Name;
            sie.Sie.Comment = string.Empty;
            sie.Sie.ObjectBusinessKindId = sie.MapObject.ObjectBusinessKindId;
            sie.Sie.FarmId = copyToSettings.DestinationFarmId;
            sie.Sie.HarvestYearId = copyToSettings.DestinationHarvestYearId;
            sie.Sie.MapObjectId = sie.MapObject.Id;
            sie.Sie.SIEKindId = sieKindId;
            sie.Sie.InputSurface = UnitHelper.ConvertFromReferenceUnit(unit, (decimal)sie.MapObject.Area).Value;

            return sie;
        }

        private static CopyToResult CopyToSies(IList<SnaMapObject> snas, CopyToSettings copyToSettings, BusinessResult br, Lanlavik.Progiciel.Data.Connect connect)
        {
            //La cible est une sheet organisée par objets atomiques

            //Toutes les SIE sont du même type

            var dalService = new Lanlavik.PV.Core.Map.SIE.SIEDalService()
            {
                Connect = connect,
                Br = br
            };

            // Loads the SIE kinds and keeps the first one whose ObjectBusinessKindId equals the
            // destination business kind; every SIE created below uses that one kind.
            var sieKindFilter = new LookupSIEKindFilter
            {
                LoadingLevel = LoadingLevel.WithLinkToKind,
                SIEKindSheet = SIEKindSheet.SIEKind
            };
            var sieKind = dalService
                .LoadSIEKinds(sieKindFilter)
                .FirstOrDefault(item => item.ObjectBusinessKindId == copyToSettings.DestinationObjectBusinessKindId);


            // When no kind matches, the SIEs get kind id 0 and a null IAE kind; this is not
            // treated as an error.
            int sieKindId = 0;
            int? defaultIAEKindId = null;
            if (sieKind != null)
            {
                sieKindId = sieKind.Id;
                defaultIAEKindId = sieKind.DefaultIAEKindId;
            }

            // Merging the unit lookup into br means a failed lookup also stops the session from
            // being completed.
            var unit = UnitHelperService.GetUnit(PlotKindSurfaceUnitType.Ha, connect);
            br.Merge(unit);

            var sies = snas.Select(item => ToSie(item, copyToSettings, sieKindId, unit.Value)).ToList();

            // ToSie does not set IAEKindId, so the default taken from the matched kind is applied
            // to each SIE afterwards.
            sies.ForEach(item =>
            {
                item.Sie.IAEKindId = defaultIAEKindId;
            });

            // This second SIEDalService uses the same connection and result as the one that loaded
            // the kinds.
            var secondaryObjectService = new Lanlavik.PV.Core.Map.SIE.SIEDalService
            {
                Connect = connect,
                Br = br
            };
            secondaryObjectService.Add(sies);

            // Ids are taken after Add, so they are the ids assigned in ToSie, listed in input
            // order.
            return new CopyToResult
            {
                NameGenerated = false,
                CopiedMapObjectIds = sies.Select(item => item.MapObject.Id).ToList(),
                CopiedIds = sies.Select(item => item.Sie.Id).ToList()
            };
        }
    }
}
