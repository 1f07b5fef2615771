using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.PV.Common.Spotifarm.Biomass
{
    /// <summary>Biomass from Spotifarm: the crops it may measure, and the save of the measured weights on the ferti plots.</summary>
    public interface IBiomassManagerService
    {
        List<AuthorizedCropForBiomass> LoadAuthorisedCrops(int domainId);

        BusinessResult<(List<Guid> SuccessIds, List<Guid> FailedIds)> SaveBiomass(List<PlotBiomassUpdate> plotsToUpdate);
    }
}
