// Stand-in for the client of the Spotifarm web service (Lanlavik.PV.Core.Spotifarm.SpotifarmClient and ISpotifarmClient):
// an outside service, not reachable from here. Its sign-in refuses (wrong login or password), so the client is never
// authenticated; an account creation fails as an unreachable service does, and the biomass of plots is not given (the
// user is not known to Spotifarm); the plot changes it is notified of are refused as by an unreachable service (the
// client is never signed in). The user data shared on connection are kept for the session.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Lanlavik.PV.Core.Spotifarm.Biomass;

namespace Lanlavik.PV.Core.Spotifarm
{
    /// <summary>What the biomass synchronisation asks of Spotifarm.</summary>
    public interface ISpotifarmClient
    {
        /// <summary>The biomass Spotifarm holds for the plots of the selection, or the error that stopped the request.</summary>
        Task<(IReadOnlyCollection<SpotifarmPlotData>, BiomassError)> LoadBiomassOfPlotsAsync(PlotSelection selection);
    }

    public class SpotifarmClient : ISpotifarmClient
    {
        /// <summary>How a sign-in ended.</summary>
        public enum AuthentResult
        {
            Success,
            WrongLoginOrPassword,
            WrongUserCreationInfos
        }

        /// <summary>How an account creation ended.</summary>
        public enum CreateAccountResult
        {
            Success,
            ExistingAccount,
            ConfirmationRequired
        }

        private DatasConnection _sharedDatas;

        /// <summary>Whether a sign-in succeeded (and no disconnection followed).</summary>
        public bool IsAuthenticated { get; private set; }

        /// <summary>Signs the user in for the domain (and the farm group, for an organisation).</summary>
        public Task<AuthentResult> Authenticate(string login, string password, int domainId, Guid? farmGroupId)
        {
            IsAuthenticated = false;
            return Task.FromResult(AuthentResult.WrongLoginOrPassword);
        }

        /// <summary>Creates the farmer's account.</summary>
        public Task<CreateAccountResult> CreateAccount(Detail.Farmer farmer)
        {
            return Task.FromException<CreateAccountResult>(new HttpRequestException("The Spotifarm service is not reachable."));
        }

        /// <summary>Gives Spotifarm the data of the user's session (client, domain, farm group, login and partner secret).</summary>
        public void ShareUserDatas(DatasConnection userDatas)
        {
            _sharedDatas = userDatas;
        }

        /// <summary>Opens the Spotifarm site in the browser on the user's session: the stand-in reaches no site, and
        /// without a session there is no page to open.</summary>
        public void OpenBrowser()
        {
        }

        /// <summary>Ends the session.</summary>
        public void Disconnect()
        {
            IsAuthenticated = false;
            _sharedDatas = null;
        }

        /// <summary>Tells Spotifarm of the plots added, updated or deleted (for the farmer given, when a company sends for
        /// several): the stand-in reaches no service, and the changes are not taken by a client that is not signed in.</summary>
        public Task NotifyChangeOnPlots(Detail.ChangesOnPlots changes, Detail.FarmerIdentification farmer = null)
        {
            if (!IsAuthenticated)
                return Task.FromException(new HttpRequestException("The Spotifarm service is not reachable."));
            return Task.CompletedTask;
        }

        public Task<(IReadOnlyCollection<SpotifarmPlotData>, BiomassError)> LoadBiomassOfPlotsAsync(PlotSelection selection)
        {
            IReadOnlyCollection<SpotifarmPlotData> none = Array.Empty<SpotifarmPlotData>();
            return Task.FromResult((none, (BiomassError)BiomassErrorCode.SpotifarmUnknownUserAuthenticated));
        }
    }

    /// <summary>The data of the user's session given to Spotifarm on connection.</summary>
    public class DatasConnection
    {
        public string ClientId { get; set; }

        public string DataSetLabel { get; set; }

        public int DomainId { get; set; }

        public Guid? FarmGroupId { get; set; }

        public string UserLogin { get; set; }

        public string PartnerSecret { get; set; }
    }
}

namespace Lanlavik.PV.Core.Spotifarm.Detail
{
    /// <summary>The farmer an account is created for.</summary>
    public class Farmer
    {
        public int DomainId { get; set; }

        public Guid? FarmGroupId { get; set; }

        public string Name { get; set; }

        public System.Security.SecureString Password { get; set; }

        public string Email { get; set; }
    }

    /// <summary>A plot added or updated, as Spotifarm knows it: its identity and the harvest year it belongs to.</summary>
    public class PlotChange
    {
        public int HarvestYear { get; set; }

        public string HarvestYearId { get; set; }

        public PlotIdentification PlotIdentity { get; set; }
    }

    /// <summary>The plots added or updated and the ids of the plots deleted, sent in one notification.</summary>
    public class ChangesOnPlots
    {
        public List<PlotChange> PlotsToAddOrUpdate { get; set; }

        public List<Guid> PlotsDeletedIds { get; set; }
    }

    /// <summary>The farmer (domain and farm group) a company's notification is sent for.</summary>
    public class FarmerIdentification
    {
        public int DomainId { get; set; }

        public string FarmGroupId { get; set; }
    }
}
