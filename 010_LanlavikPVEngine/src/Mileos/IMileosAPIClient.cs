/*
 * Declares the client for the Mileos service. It covers token generation, the sending of plots,
 * advisors, treatments, irrigations, rain corrections and farmers, the deletion of plots, and the
 * reading of indices, varieties, technicians and organisms. Every call wraps its outcome in a
 * BusinessResult.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Mileos.Entities;

namespace Lanlavik.PV.Engine.Mileos
{
    public interface IMileosAPIClient
    {
        BusinessResult GenerateToken();

        /// <summary>
        /// Overload that takes explicit login parameters instead of none.
        /// </summary>
        BusinessResult GenerateToken(MileosLoginParam mlp);

        BusinessResult<bool> CheckWeatherStationExists(string constructor, string deviceCode);

        BusinessResult<List<MileosSendPlotResult>> SendPlots(List<MileosPlotParam> mileosPlots);

        /// <summary>
        /// Returns a map from plot Guid to MileosError, the same shape as the treatment, irrigation
        /// and rain-correction sends.
        /// </summary>
        BusinessResult<Dictionary<Guid, MileosError>> SendPlotAdvisors(List<MileosPlotAdvisors> mileosPlotAdvisors);

        BusinessResult<Dictionary<Guid, MileosError>> SendTreatments(List<MileosPlotTreatments> mileosPlotTreatments);

        BusinessResult<Dictionary<Guid, MileosError>> SendIrrigations(List<MileosPlotIrrigations> mileosPlotIrrigations);

        BusinessResult<Dictionary<Guid, MileosError>> SendRainCorrections(List<MileosPlotRainCorrections> mileosPlotRainCorrections);

        /// <summary>
        /// Takes and returns sets of integer Mileos plot ids, unlike the Guid-keyed sends.
        /// </summary>
        BusinessResult<HashSet<int>> DeletePlots(HashSet<int> mileosPlotIds);

        /// <summary>
        /// Both dates are nullable, so a call may leave out either bound.
        /// </summary>
        BusinessResult<Dictionary<Guid, MileosIndicesResult>> GetIndices(Dictionary<Guid, int> mileosPlotIdByPlotId, DateTime? beginDate, DateTime? endDate);

        BusinessResult<List<MileosVariety>> GetVarieties();

        BusinessResult<MileosTechniciansResult> GetTechnicians();

        /// <summary>
        /// Pairs the result with a nullable HTTP status code in a named tuple.
        /// </summary>
        BusinessResult<(MileosOrganismsResult Result, HttpStatusCode? StatusCode)> GetOrganisms();

        BusinessResult<MileosFarmerResult> SendFarmers(List<MileosFarmer> farmers);
    }
}
