/*
 * Queues plot changes for Spotifarm, keyed by plot id, and sends them as one batch. An add or
 * update sits in a dictionary and a deletion in a set, and each call for an id first removes it
 * from both, so the latest call for that id decides its fate. Send pushes whatever is pending
 * through a SpotifarmClient and then empties both collections. Users logged in by company get one
 * add/update batch per domain and farm group, plus a separate deletion batch; other users get one
 * combined batch. ComputePlot builds a PlotChange, and IsSendable decides the flag passed to
 * Modify.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Spotifarm;
using Lanlavik.PV.Core.Spotifarm.Detail;
using PlotChange = Lanlavik.PV.Core.Spotifarm.Detail.PlotChange;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class SpotifarmSender
    {
        /// <summary>
        /// Ids to report as deleted. An id is never in this set and in _addedOrUpdatedPlots at the
        /// same time.
        /// </summary>
        private readonly HashSet<Guid> _deleted;
        /// <summary>
        /// Latest pending change for each plot id that should be added or updated.
        /// </summary>
        private readonly Dictionary<Guid, PlotChange> _addedOrUpdatedPlots;

        public SpotifarmSender()
        {
            _deleted = new HashSet<Guid>();
            _addedOrUpdatedPlots = new Dictionary<Guid, PlotChange>();
        }

        public void Modify(IList<(PlotChange change, bool isSendable)> plots)
        {
            foreach (var (change, isSendable) in plots)
            {
                this.Modify(change, isSendable);
            }
        }

        private void Modify(PlotChange plot, bool isSendable)
        {
            // Clearing both collections first keeps each id in one place and stops the Add below
            // from throwing on an id that is already queued.
            _deleted.Remove(plot.PlotIdentity.Id);
            _addedOrUpdatedPlots.Remove(plot.PlotIdentity.Id);

            // A plot that is no longer sendable is queued as a deletion, so it is removed on the
            // Spotifarm side.
            if (!isSendable)
            {
                _deleted.Add(plot.PlotIdentity.Id);
                return;
            }
            _addedOrUpdatedPlots.Add(plot.PlotIdentity.Id, plot);
        }

        public void Delete(IEnumerable<Guid> ids)
        {
            foreach (var id in ids)
            {
                Delete(id);
            }
        }

        /// <summary>
        /// Cancels any queued add or update for the id. A repeated delete is harmless because
        /// HashSet.Add ignores duplicates.
        /// </summary>
        private void Delete(Guid id)
        {
            _addedOrUpdatedPlots.Remove(id);
            _deleted.Add(id);
        }

        public void Clear()
        {
            _addedOrUpdatedPlots.Clear();
            _deleted.Clear();
        }

        public async Task Send(SpotifarmClient client)
        {
            // When nothing is pending, the client is not called at all.
            if (_addedOrUpdatedPlots.Count == 0 && _deleted.Count == 0)
            {
                return;
            }

            var all = _addedOrUpdatedPlots.Select(item => item.Value).ToList();
            bool isLoggedByCompany = PVContextManager.GetThirdUserKind() == ThirdUserKind.LoggedByCompany;

            var deletedPlotIds = _deleted.ToList();

            if (isLoggedByCompany)
            {
                // Each domain and farm group pair gets its own call with its FarmerIdentification.
                foreach (var (farmerIdentification, plotsToAddOrUpdateForFarm) in DispatchAddUpdateByClient(all))
                {
                    await client.NotifyChangeOnPlots(plotsToAddOrUpdateForFarm, farmerIdentification);
                }

                // Deletions go in a separate call with no farmer identification, and only when
                // there are some.
                if (deletedPlotIds.Any())
                {
                    await client.NotifyChangeOnPlots(new ChangesOnPlots
                    {
                        PlotsToAddOrUpdate = new List<PlotChange>(),
                        PlotsDeletedIds = deletedPlotIds
                    });
                }
            }
            else
            {

                await client.NotifyChangeOnPlots(new ChangesOnPlots
                {
                    PlotsToAddOrUpdate = _addedOrUpdatedPlots.Select(item => item.Value).ToList(),
                    PlotsDeletedIds = deletedPlotIds
                });
            }

            // This is reached only after every awaited call succeeds. If one throws, all pending
            // changes stay queued for a later Send.
            Clear();
        }

        /// <summary>
        /// Groups changes by the key DomainId_FarmGroupId. For example, two plots in domain D1,
        /// farm group 7, share the key "D1_7" and end up in one ChangesOnPlots.
        /// </summary>
        private static List<(FarmerIdentification farmerIdentification, ChangesOnPlots plotsToAddOrUpdateForFarm)> DispatchAddUpdateByClient(List<PlotChange> plots)
        {
            var dispatch = new Dictionary<string, (FarmerIdentification farmer, ChangesOnPlots dispatched)>();

            foreach (var plotChange in plots)
            {
                var plotIdentityDomainId = plotChange.PlotIdentity.DomainId;
                var farmGroupId = plotChange.PlotIdentity.FarmGroupId;
                var id = $"{plotIdentityDomainId}_{farmGroupId}";

                if (!dispatch.ContainsKey(id))
                {
                    dispatch.Add(id, (
                        new FarmerIdentification { DomainId = plotIdentityDomainId, FarmGroupId = farmGroupId },
                        new ChangesOnPlots { PlotsDeletedIds = new List<Guid>(), PlotsToAddOrUpdate = new List<PlotChange>() }));
                }

                dispatch[id].dispatched.PlotsToAddOrUpdate.Add(plotChange);
            }

            return dispatch.Values.ToList();
        }

        /// <summary>
        /// FarmGroupId and FarmId are stored as strings, and DomainId comes from the current client
        /// context, not from the plot.
        /// </summary>
        public static PlotChange ComputePlot(Common.Parcels.Plot.Plot plot, int yearId, LookupFarm farm)
        {
            return new PlotChange
            {
                HarvestYear = yearId,
                HarvestYearId = $"{plot.PlotDescription.HarvestYearId}",
                PlotIdentity = new PlotIdentification
                {
                    DomainId = ClientContextHelper.ClientContext.DomainId,
                    FarmGroupId = $"{farm.FarmGroupId}",
                    FarmId = $"{farm.Id}",
                    Id = plot.Id,
                    Name = plot.PlotDescription.Name,
                    FarmName = farm.Name
                }
            };
        }

        /// <summary>
        /// A plot is sendable only when it has a map object and its crop's PVPlotKindId equals 1.
        /// </summary>
        public static bool IsSendable(Common.Parcels.Plot.Plot plot)
        {
            return plot.MapObjectId != Guid.Empty && plot.PlotCrop.PVPlotKindId == 1;
        }
    }
}
