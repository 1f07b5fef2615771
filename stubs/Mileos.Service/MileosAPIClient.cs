// Stand-in for the client of the Mileos crop-monitoring service (IMileosAPIClient): an outside service, not reachable
// from here. Its token request is refused as by an unreachable service, and so is every other call (no token is ever
// given), so nothing is sent to Mileos nor read from it.
using System;
using System.Collections.Generic;
using System.Net;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Mileos.Entities;

namespace Lanlavik.PV.Engine.Mileos
{
    public class MileosAPIClient : IMileosAPIClient
    {
        public BusinessResult GenerateToken() => Unreachable<object>();

        public BusinessResult GenerateToken(MileosLoginParam mlp) => Unreachable<object>();

        public BusinessResult<bool> CheckWeatherStationExists(string constructor, string deviceCode) => Unreachable<bool>();

        public BusinessResult<List<MileosSendPlotResult>> SendPlots(List<MileosPlotParam> mileosPlots) => Unreachable<List<MileosSendPlotResult>>();

        public BusinessResult<Dictionary<Guid, MileosError>> SendPlotAdvisors(List<MileosPlotAdvisors> mileosPlotAdvisors) => Unreachable<Dictionary<Guid, MileosError>>();

        public BusinessResult<Dictionary<Guid, MileosError>> SendTreatments(List<MileosPlotTreatments> mileosPlotTreatments) => Unreachable<Dictionary<Guid, MileosError>>();

        public BusinessResult<Dictionary<Guid, MileosError>> SendIrrigations(List<MileosPlotIrrigations> mileosPlotIrrigations) => Unreachable<Dictionary<Guid, MileosError>>();

        public BusinessResult<Dictionary<Guid, MileosError>> SendRainCorrections(List<MileosPlotRainCorrections> mileosPlotRainCorrections) => Unreachable<Dictionary<Guid, MileosError>>();

        public BusinessResult<HashSet<int>> DeletePlots(HashSet<int> mileosPlotIds) => Unreachable<HashSet<int>>();

        public BusinessResult<Dictionary<Guid, MileosIndicesResult>> GetIndices(Dictionary<Guid, int> mileosPlotIdByPlotId, DateTime? beginDate, DateTime? endDate) => Unreachable<Dictionary<Guid, MileosIndicesResult>>();

        public BusinessResult<List<MileosVariety>> GetVarieties() => Unreachable<List<MileosVariety>>();

        public BusinessResult<MileosTechniciansResult> GetTechnicians() => Unreachable<MileosTechniciansResult>();

        /// <summary>No answer was received: no status code.</summary>
        public BusinessResult<(MileosOrganismsResult Result, HttpStatusCode? StatusCode)> GetOrganisms() => Unreachable<(MileosOrganismsResult, HttpStatusCode?)>();

        public BusinessResult<MileosFarmerResult> SendFarmers(List<MileosFarmer> farmers) => Unreachable<MileosFarmerResult>();

        private static BusinessResult<T> Unreachable<T>()
        {
            var result = new BusinessResult<T>();
            result.AddError(MileosAPI.SendAndReceiveError, "The Mileos service is not reachable.");
            return result;
        }
    }
}
