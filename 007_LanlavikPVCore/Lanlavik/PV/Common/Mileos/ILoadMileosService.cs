using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Mileos
{
    /// <summary>The Mileos lists the client's lookups load: the producer organisms and the technicians.</summary>
    public interface ILoadMileosService
    {
        BusinessResult<List<LookupMileosOrganism>> LoadMileosOrganisms(LookupMileosOrganismFilter filter);

        BusinessResult<LookupMileosTechnicianCollection> LoadMileosTechnicians(LookupMileosTechnicianFilter filter);
    }
}
