using System.Collections.Generic;
using System.Linq;
using System.Net;
using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Engine.Mileos;
using Lanlavik.PV.Engine.Mileos.Entities;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Common.Mileos
{
    /// <summary>
    /// The Mileos lists of the client's lookups: the producer organisms, asked of the Mileos service through the
    /// IMileosAPIClient the host serves, and the technicians stored from it (PV.MileosTechnician, through MileosDalService).
    /// </summary>
    public class LoadMileosService : ServiceBase, ILoadMileosService
    {
        /// <summary>
        /// The organisms of the filter's country: the service's list when the country is the one Mileos serves
        /// (<see cref="MileosHelper.Country"/>), none for another; when the service does not answer, an error saying so.
        /// </summary>
        public BusinessResult<List<LookupMileosOrganism>> LoadMileosOrganisms(LookupMileosOrganismFilter filter)
        {
            BusinessResult<List<LookupMileosOrganism>> result = new() { Value = [] };
            if (filter.Country != MileosHelper.Country)
                return result;

            IMileosAPIClient apiClient = ServiceProviderHelper<IMileosAPIClient>.Instance;
            result.Merge(apiClient.GenerateToken());
            if (!result.IsSuccess)
                return result;

            BusinessResult<(MileosOrganismsResult Result, HttpStatusCode? StatusCode)> organisms = apiClient.GetOrganisms();
            if (!organisms.IsSuccess || organisms.Value.Result?.Organisms == null)
            {
                result.AddError(MileosAPI.SendAndReceiveError, MileosHelper.FixGetOrganismsAPIErrorMessage(organisms.Value.StatusCode));
                return result;
            }

            result.Value = organisms.Value.Result.Organisms.Select(item => new LookupMileosOrganism { Name = item.Name }).ToList();
            return result;
        }

        /// <summary>
        /// The technicians stored from the Mileos service, hidden ones too (the lookup shows them where they are chosen).
        /// </summary>
        public BusinessResult<LookupMileosTechnicianCollection> LoadMileosTechnicians(LookupMileosTechnicianFilter filter)
        {
            BusinessResult<LookupMileosTechnicianCollection> result = new();
            BusinessResult<List<MileosTechnician>> technicians = MileosDalService.LoadTechnicians(new FilterBase());
            result.Merge(technicians);
            if (!result.IsSuccess)
                return result;

            result.Value = new LookupMileosTechnicianCollection();
            result.Value.AddRange(technicians.Value.Select(item => new LookupMileosTechnician
            {
                Id = item.Id,
                LastName = item.Lastname,
                FirstName = item.Firstname,
                Society = item.Society,
                IsVisible = item.IsVisible
            }));
            return result;
        }
    }
}
