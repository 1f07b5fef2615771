/*
 * Sets the static ServiceContext.Current and ServiceContextPV.CurrentOrganismMobilityMode, then
 * calls the collection and reset methods of CheckUsedVolumePV. It checks that each call reports
 * success or failure as expected and that the given volumes come back unchanged.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.Data.Licence.CheckVolumes;
using Lanlavik.Progiciel.ServiceModel;
using Xunit;

namespace Lanlavik.PV.Common.Server.Tests;

// The licence volumes PV counts: which are counted at all, and the reset, which the licence database must accept.
public class CheckUsedVolumePVTests
{
    [Fact]
    public void VolumesAreNotCountedOnAMobileDeviceNorForCodesTheLicenceDoesNotLimit()
    {
        // The licence is of the Community kind, with C1 as both the client and the provider client
        // id.
        ServiceContext.Current = new ServiceContext { InstalledLicence = new InstalledLicence { ClientKind = ClientKind.Community, ClientId = "C1", ProviderClientId = "C1" } };
        var companies = new UsedVolume { Code = "Entreprises", Value = 3 };
        var other = new UsedVolume { Code = "Parcelles", Value = 5 };
        // The mobility mode is static and shared, so it is saved here and restored in finally even
        // when an assertion fails.
        OrganismMobilityMode mode = ServiceContextPV.CurrentOrganismMobilityMode;
        try
        {
            ServiceContextPV.CurrentOrganismMobilityMode = OrganismMobilityMode.Mobile;
            // In Mobile mode the collection must succeed for the Entreprises volume.
            Assert.True(new CheckUsedVolumePV().CollectUsedVolumes(new UsedVolumeCollection { companies }).IsSuccess);

            ServiceContextPV.CurrentOrganismMobilityMode = OrganismMobilityMode.Online;
            // In Online mode the monthly collection must succeed for the Parcelles volume too.
            Assert.True(new CheckUsedVolumePV().CollectMonthlyUsedVolumes(DateTime.Today, new UsedVolumeCollection { other }).IsSuccess);
        }
        finally
        {
            ServiceContextPV.CurrentOrganismMobilityMode = mode;
        }

        // After both calls, ResourceId is still null and the values are still 3 and 5. This shows
        // the collections succeeded without filling or changing either volume.
        Assert.Equal((null, 3d), (companies.ResourceId, companies.Value));
        Assert.Equal((null, 5d), (other.ResourceId, other.Value));
        Assert.True(CheckUsedVolumePV.LanlaVik);
        Assert.False(CheckUsedVolumePV.IsCollab);
    }

    [Fact]
    public void ResettingTheVolumesIsRefusedWithoutALicenceDatabase()
    {
        // This context has a client and a domain but no licence. ResetVolumes is expected to
        // return a failed result rather than throw.
        ServiceContext.Current = new ServiceContext { ClientId = "C1", DomainId = 1 };

        Assert.False(new CheckUsedVolumePV().ResetVolumes().IsSuccess);
    }
}
