using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Mileos.Entities;

namespace Lanlavik.PV.Engine.Mileos
{
    /// <summary>
    /// Loader for Mileos.
    /// </summary>
    public class MileosLoader : IMileosLoader
    {
        /// <summary>
        /// Gets or sets the connexion.
        /// </summary>
        public ConnectBase Conn { get; set; }

        /// <summary>
        /// Loads the Mileos plots.
        /// </summary>
        /// <param name="harvestYearId">The filter by harvest year id.</param>
        /// <param name="plotIds">The filter by plots ids.</param>
        /// <param name="isProdEnvironment">Boolean to know if we are executing in an production environment.</param>
        /// <returns>The Mileos plots.</returns>
        public BusinessResult<List<MileosPlotParam>> LoadMileosPlots(Guid harvestYearId, HashSet<Guid> plotIds, bool isProdEnvironment)
        {
            // The contract is set here, before any plot is loaded, so every later use of Contract
            // matches the environment of the latest load.
            MileosHelper.InitContract(isProdEnvironment);
            return MileosDalService.LoadMileosPlots(harvestYearId, plotIds, this.Conn);
        }

        public BusinessResult<List<MileosPlotAdvisors>> LoadMileosPlotAdvisors(Dictionary<Guid, int> mileosPlotIdByPlotId)
        {
            return MileosDalService.LoadMileosPlotAdvisors(mileosPlotIdByPlotId, this.Conn);
        }

        public BusinessResult<List<MileosPlotTreatments>> LoadMileosTreatments(Dictionary<Guid, int> mileosPlotIdByPlotId)
        {
            return MileosDalService.LoadMileosTreatments(mileosPlotIdByPlotId, this.Conn);
        }

        public BusinessResult<List<MileosPlotIrrigations>> LoadMileosIrrigations(Dictionary<Guid, int> mileosPlotIdByPlotId)
        {
            var irrigations = MileosDalService.LoadMileosIrrigations(mileosPlotIdByPlotId, this.Conn);

            // Merging changes Irrigations in place on the returned value, so callers only ever see
            // merged irrigations.
            MergeOverlappingIrrigations(irrigations.Value);

            return irrigations;
        }

        public BusinessResult<List<MileosPlotRainCorrections>> LoadMileosRainCorrections(Dictionary<Guid, int> mileosPlotIdByPlotId)
        {
            return MileosDalService.LoadMileosRainCorrections(mileosPlotIdByPlotId, this.Conn);
        }

        public BusinessResult<List<MileosFarmer>> LoadMileosFarmers(HashSet<Guid> farmIds)
        {
            return MileosDalService.LoadMileosFarmers(farmIds, this.Conn);
        }

        public BusinessResult<Dictionary<Guid, int>> LoadMileosPlotsIds(HashSet<Guid> plotIds)
        {
            return MileosDalService.LoadMileosPlotsIds(plotIds, this.Conn);
        }

        /// <summary>
        /// Searches for irrigation on the same day that overlaps. If two are found, retrieves the minimum and maximum
        /// hours of the two irrigations, and calculates the new weighted dose for the overlapping period.
        /// </summary>
        /// <param name="mileosPlotIrrigations">MileosIrrigations list per mileos plot id. No existing case of Mileos working
        /// on 2 differents Harvest Years on the same plot.</param>
        private static void MergeOverlappingIrrigations(List<MileosPlotIrrigations> /*!*/ mileosPlotIrrigations)
        {
            foreach (MileosPlotIrrigations irrigation in mileosPlotIrrigations)
            {
                MergeOverlappingIrrigations(irrigation);
            }
        }

        private static void MergeOverlappingIrrigations(MileosPlotIrrigations mileosPlotIrrigations)
        {
            mileosPlotIrrigations.Irrigations = MergeOverlappingIrrigations(mileosPlotIrrigations.Irrigations);
        }

        internal static List<MileosIrrigation> /*!*/ MergeOverlappingIrrigations(List<MileosIrrigation> /*!*/ mileosIrrigations)
        {
            // Use a last list to avoid recursivity when search for overlaps (source list will decrease at each iteration).
            var result = new List<MileosIrrigation>();

            foreach (var irrigation in mileosIrrigations)
            {
                // Intervals are half-open. One that ends exactly when another begins is not an
                // overlap and stays separate.
                var overlappings = result.Where(mi => mi.BeginAt.IsLessThan(irrigation.EndAt) && irrigation.BeginAt.IsLessThan(mi.EndAt)).ToList();

                // The matches are taken once, before BeginAt and EndAt grow, so RemoveAll
                // drops only the entries this loop merged.
                foreach (var overlapping in overlappings)
                {
                    if (overlapping.BeginAt.IsLessThan(irrigation.BeginAt))
                    {
                        irrigation.BeginAt = overlapping.BeginAt;
                    }

                    if (overlapping.EndAt.IsGreaterThan(irrigation.EndAt))
                    {
                        irrigation.EndAt = overlapping.EndAt;
                    }

                    // The dose is weighted before WorkedSurface is summed, so the surface of the
                    // current irrigation is still its own. For example, 10 on 2 and 20 on 3 gives
                    // (20+60)/5 = 16.
                    irrigation.WaterDose = Math.Round(Math.RoundKind.Up, WeightedAverageDose(irrigation, overlapping), 4);

                    // The surfaces add up so that a later merge weights this combined irrigation
                    // by its full area.
                    irrigation.WorkedSurface += overlapping.WorkedSurface;
                }

                // Remove overlappings from list before add the new irrigation to the list.
                result.RemoveAll(i => overlappings.Contains(i));
                // The incoming irrigation object is reused as the merged one, so the input items
                // are changed and the output holds no two overlapping entries from one pass.
                result.Add(irrigation);
            }

            return result;
        }

        private static double WeightedAverageDose(MileosIrrigation mir1, MileosIrrigation mir2)
        {
            // If the two surfaces add up to zero, the double division gives NaN or Infinity.
            return ((mir1.WaterDose * Convert.ToDouble(mir1.WorkedSurface)) + (mir2.WaterDose * Convert.ToDouble(mir2.WorkedSurface))) / Convert.ToDouble(mir1.WorkedSurface + mir2.WorkedSurface);
        }

        public BusinessResult<List<Common.Mileos.DetailsByPlot>> LoadPlotDatasToSend(Common.Mileos.PlotForMileosFilter filter)
        {
            return MileosDalService.LoadPlotDatasToSend(filter, Conn);
        }

        public BusinessResult<List<Common.Mileos.DetailsByAction>> LoadActionDatasToSend(HashSet<Guid> plotIds)
        {
            return MileosDalService.LoadActionDatasToSend(plotIds, Conn);
        }
        /// <summary>
        /// Load all Mileos plots id.
        /// </summary>
        /// <returns>the Mileos plots ids.</returns>
        public BusinessResult<Dictionary<Guid, int>> LoadMileosPlotsIds()
        {
            return MileosDalService.LoadMileosPlotsIds(this.Conn);
        }
    }
}
