/*
 * Checks the two sign-in settings sync services by writing through UpdateData and reading back
 * through LoadData on the same service, so the assertions see whatever the service keeps between
 * the two calls. The SAML test also switches ServiceContext.Current from one domain to another to
 * show that what is kept is tied to the domain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Progiciel.Authentication;
using Lanlavik.Progiciel.Data.Startup;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Settings;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// The sync of the domain's sign-in settings (`SyncAuthenticationModeService`, `SyncSamlSettingsService`): what one site
/// writes is what the other loads, as the single entity of the load, with the context's resume points cleared.
/// </summary>
public class SettingsAuthenticationSyncTests
{
    [Fact]
    public void Authentication_modes_written_by_the_sync_are_loaded_back_as_one_entity_of_empty_id()
    {
        var service = new SyncAuthenticationModeService();
        // Any value works here, as long as the same one comes back from LoadData.
        var modes = (AuthenticationModes)3;

        service.UpdateData(new SyncContext(), new[] { new SyncAuthenticationModeParameter { Parameter = modes } }, Array.Empty<object>(), Array.Empty<object>(), new Dictionary<object, object>(), out BusinessResult updateResult);
        // The resume ids are filled on purpose, so the assertions can show that LoadData resets
        // all three to null.
        var context = new SyncContext { LastAddedEntityId = "x", LastUpdatedEntityId = "y", LastDeletedEntityId = "z" };
        service.LoadData(context, out IEnumerable added, out IEnumerable updated, out IEnumerable deleted, out BusinessResult loadResult);

        Assert.True(updateResult.IsSuccess);
        Assert.True(loadResult.IsSuccess);
        // Exactly one entity comes back as added, with Guid.Empty as its id, and nothing comes
        // back as updated or deleted.
        var parameter = Assert.Single(added.Cast<SyncAuthenticationModeParameter>());
        Assert.Equal(Guid.Empty, parameter.Id);
        Assert.Equal(modes, parameter.Parameter);
        Assert.Empty(updated.Cast<object>());
        Assert.Empty(deleted.Cast<object>());
        Assert.Null(context.LastAddedEntityId);
        Assert.Null(context.LastUpdatedEntityId);
        Assert.Null(context.LastDeletedEntityId);
        // Null collections make UpdateData throw an ArgumentException or a subtype of it, instead
        // of returning a failed result.
        Assert.ThrowsAny<ArgumentException>(() => service.UpdateData(new SyncContext(), null, null, null, null, out _));
    }

    [Fact]
    public void Saml_parameters_are_kept_by_domain_and_an_empty_update_writes_nothing()
    {
        var service = new SyncSamlSettingsService();
        var parameters = new SamlAuthenticationParameter();
        // Domain 41 is the one the parameters are written under; domain 42 below never receives
        // any.
        ServiceContext.Current = new ServiceContext { DomainId = 41 };

        service.UpdateData(new SyncContext(), new[] { new SyncSamlAuthenticationParameter { Parameter = parameters } }, null, null, null, out BusinessResult updateResult);
        // An empty array leaves the earlier write in place: the load below still finds the same
        // parameter object.
        service.UpdateData(new SyncContext(), Array.Empty<SyncSamlAuthenticationParameter>(), null, null, null, out BusinessResult emptyResult);
        service.LoadData(new SyncContext(), out IEnumerable added, out _, out _, out BusinessResult loadResult);
        ServiceContext.Current = new ServiceContext { DomainId = 42 };
        service.LoadData(new SyncContext(), out IEnumerable addedOtherDomain, out _, out _, out _);

        Assert.True(updateResult.IsSuccess && emptyResult.IsSuccess && loadResult.IsSuccess);
        // Assert.Same shows that the loaded entity wraps the very object that was written, not an
        // equal copy.
        Assert.Same(parameters, Assert.Single(added.Cast<SyncSamlAuthenticationParameter>()).Parameter);
        // A domain with nothing written still gets one entity, only with a null Parameter, so the
        // load returns one entity rather than none.
        Assert.Null(Assert.Single(addedOtherDomain.Cast<SyncSamlAuthenticationParameter>()).Parameter);
    }
}
