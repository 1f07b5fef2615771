/*
 * Copies islets into a destination farm and harvest year, reusing any destination islet that
 * already has the same unified code and creating Planted copies for the rest. Run matches sources
 * to destination islets and clones the unmatched ones with new ids and new map object ids. It
 * copies their map objects from the system IDU sheet under those new ids, settles code and ANCode
 * clashes among the copies, assigns missing codes and saves everything. The shared BusinessResult
 * Br collects errors from each DAL step, and the returned map links each source islet id to its
 * destination id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.Rights;
using IsletDalService = Lanlavik.PV.Core.Parcels.Islet.IsletDalService;
using PVMapObject = Lanlavik.PV.Common.Map.PVMapObject;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    public class CopyMissingIslets
    {
        public FunctionManager Functions { get; set; }

        public ConnectBase Conn { get; set; }

        public BusinessResult Br { get; set; }

        public CopyMissingIslets(FunctionManager functions, ConnectBase conn, BusinessResult br)
        {
            Functions = functions;
            Conn = conn;
            Br = br;
        }

        public Dictionary<Guid, Guid> Run(IReadOnlyCollection<Common.Parcels.Islet.Islet> isletsSource, Guid dstHarvestYearId, Guid dstFarmId)
        {
            if (isletsSource.Count == 0)
            {
                return new Dictionary<Guid, Guid>();
            }

            // ANCode takes part in matching and numbering only when the right on function "239" is
            // not None.
            bool useANCode = Functions.GetFunction("239")!.RightType != Lanlavik.Rights.RightType.None;
            // Keys destination islets by unified code, and ToDictionary throws if two of them
            // share a key.
            Dictionary<string, Common.Parcels.Islet.Islet> existingIslets = LoadIslets(dstHarvestYearId, dstFarmId).ToDictionary((Common.Parcels.Islet.Islet item) => IsletRule.GetUnifiedCode(item, useANCode), (Common.Parcels.Islet.Islet item) => item);
            if (Br.HasViolations())
            {
                return new Dictionary<Guid, Guid>();
            }

            List<Common.Parcels.Islet.Islet> addedIslets = new List<Common.Parcels.Islet.Islet>();
            Dictionary<Guid, Guid> mapObjectIdMap = new Dictionary<Guid, Guid>();
            Dictionary<Guid, Guid> isletIdMap = new Dictionary<Guid, Guid>();
            foreach (Common.Parcels.Islet.Islet sourceIslet in isletsSource)
            {
                existingIslets.TryGetValue(IsletRule.GetUnifiedCode(sourceIslet, useANCode), out var targetIslet);
                // Unmatched sources are cloned, while matched ones are only mapped to the existing
                // destination islet.
                if (targetIslet is null)
                {
                    targetIslet = sourceIslet.Clone();
                    targetIslet.HarvestYearId = dstHarvestYearId;
                    targetIslet.FarmId = dstFarmId;
                    // The copy starts with no aspect and as a Planted islet, whatever the source
                    // held.
                    targetIslet.Aspect = null;
                    targetIslet.PVIsletKind = PVIsletKinds.Planted;
                    targetIslet.Id = Guid.NewGuid();
                    // With ANCode matching on, a plain Code can still collide with a destination
                    // islet whose unified code differs, so the copy's Code is dropped and assigned
                    // afresh below.
                    if (useANCode && existingIslets.Values.FirstOrDefault((Common.Parcels.Islet.Islet item) => item.Code == sourceIslet.Code) is not null)
                    {
                        targetIslet.Code = null;
                    }

                    // An empty MapObjectId means there is no map object to copy; otherwise the new
                    // id is recorded so the object can be cloned under it, and Add throws if two
                    // sources share a map object.
                    if (sourceIslet.MapObjectId != Guid.Empty)
                    {
                        targetIslet.MapObjectId = Guid.NewGuid();
                        mapObjectIdMap.Add(sourceIslet.MapObjectId, targetIslet.MapObjectId);
                    }

                    addedIslets.Add(targetIslet);
                }

                // Every source gets an entry, whether new or existing, and a repeated source Id
                // throws here.
                isletIdMap.Add(sourceIslet.Id, targetIslet.Id);
            }

            Guid systemSheetId = SheetDalService.GetSystemSheetId(SheetBusinessKindKind.IDU, Conn, Br);
            // Loads only the source map objects of cloned islets and rewrites each Id in place to
            // its new id, so saving them ties the copies to the new islets.
            List<PVMapObject> mapObjects = MapObjectDalService.LoadMapObjects(mapObjectIdMap.Select((KeyValuePair<Guid, Guid> item) => item.Key).ToList(), systemSheetId, Conn, Br);
            foreach (PVMapObject mapObject in mapObjects)
            {
                mapObject.Id = mapObjectIdMap[mapObject.Id];
            }

            for (int i = 0; i < addedIslets.Count; i++)
            {
                Common.Parcels.Islet.Islet islet = addedIslets[i];
                // Among copies that don't need a code, the first holder of a code keeps it and
                // later duplicates are cleared. Example: copies A, B and C with codes 4, 4 and 9,
                // none needing a code, leave A with 4, B with a null Code and C with 9.
                if (!IsletRule.NeedCode(islet) && addedIslets.IndexRange(0, i).FirstOrDefault((Common.Parcels.Islet.Islet item) => item.Code == islet.Code) != null)
                {
                    islet.Code = null;
                }
            }

            if (useANCode)
            {
                for (int j = 0; j < addedIslets.Count; j++)
                {
                    Common.Parcels.Islet.Islet islet = addedIslets[j];
                    // Applies the same first-holder rule to ANCode, only when ANCode is in use.
                    if (!IsletRule.NeedANCode(islet) && addedIslets.IndexRange(0, j).FirstOrDefault((Common.Parcels.Islet.Islet item) => item.ANCode == islet.ANCode) != null)
                    {
                        islet.ANCode = null;
                    }
                }
            }

            List<Common.Parcels.Islet.Islet> isletsNeedingCode = addedIslets.Where((Common.Parcels.Islet.Islet item) => IsletRule.NeedCode(item)).ToList();
            // Codes kept by other copies are passed to AssignCode so the new numbers avoid them,
            // and Code!.Value expects each copy that doesn't need a code to have one.
            HashSet<int> existingCodes = addedIslets.Where((Common.Parcels.Islet.Islet item) => !IsletRule.NeedCode(item)).Select((Common.Parcels.Islet.Islet item) => item.Code!.Value).ToHashSet();
            IsletRuleService.AssignCode(isletsNeedingCode, existingCodes, Conn, Br);
            if (useANCode)
            {
                List<Common.Parcels.Islet.Islet> isletsNeedingANCode = addedIslets.Where((Common.Parcels.Islet.Islet item) => IsletRule.NeedANCode(item)).ToList();
                HashSet<string> existingANCodes = addedIslets.Where((Common.Parcels.Islet.Islet item) => !IsletRule.NeedANCode(item)).Select((Common.Parcels.Islet.Islet item) => item.ANCode!).ToHashSet();
                IsletRuleService.AssignANCode(isletsNeedingANCode, existingANCodes, Conn, Br);
            }

            // Saves the new islets with their cloned map objects on the system sheet, and the id
            // map is returned even if Br now holds violations.
            Br.Merge(new Lanlavik.PV.Core.Parcels.Islet.IsletDalService().AddIslets(addedIslets, mapObjects, systemSheetId, Conn));
            return isletIdMap;
        }

        private Common.Parcels.Islet.IsletCollection LoadIslets(Guid harvestYearId, Guid farmId)
        {
            // Only Planted islets of this one farm and harvest year take part in matching.
            return IsletDalService.LoadNoSync(IsletFilter.CreateFromFarmsHarvestYear(farmId.Yield(), harvestYearId, PVIsletKinds.Planted), Conn, Br);
        }

        public Common.Parcels.Islet.IsletCollection LoadIslets(IEnumerable<Common.Parcels.Plot.Plot> plots)
        {
            // Loads the islets referenced by the plots' descriptions, skipping plots with no
            // IsletId.
            return IsletDalService.LoadNoSync(IsletFilter.CreateFromIds(plots.Where((Common.Parcels.Plot.Plot plot) => plot.PlotDescription.IsletId.HasValue).Select((Common.Parcels.Plot.Plot plot) => plot.PlotDescription.IsletId!.Value)), Conn, Br);
        }
    }
}
