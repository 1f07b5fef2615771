/*
 * Exercises the ParcelActivity API against the fixture's database. Each test first seeds its own
 * action on a fresh harvest year through the EF context, then reads, writes, recalculates or is
 * refused through the API. Reads go through an authenticated HTTP client. Writes and deletes call
 * the activity service adapter directly, in a scope whose HttpContext user is set by hand. Because
 * every seed uses a new harvest year, filtering by it matches only that test's rows in the shared
 * database.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using Lanlavik.PV.ParcelActivity.Activities.BusinessEntities;
using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.ParcelActivity.Activities.Interfaces;
using Lanlavik.PV.ParcelActivity.Activities.Models;
using Lanlavik.PV.ParcelActivity.Fields.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanlavik.PV.ParcelActivity.Tests;

[Collection(nameof(ParcelActivityApiFixture))]
public sealed class ParcelActivityApiTests(ParcelActivityApiFixture fixture)
{
    /// <summary>
    /// This is the base path of the internal v2 activity routes; the filters, core and single-read
    /// URLs are all built on it.
    /// </summary>
    private const string ActivitiesV2 = "api/parcelactivity/v2/activities/internal";

    /// <summary>An action done on one field (a plot of the fixture's farm, 2 ha, 1 ha of it worked) of a new harvest year.</summary>
    private async Task<(Guid ActionId, Guid FieldId, Guid SupportId, Guid HarvestYearId)> SeedActivityAsync(Action<ActionEntity, ActionSupportEntity>? complete = null)
    {
        // All four ids are new on each call, so seeds from different tests in the shared database
        // do not collide.
        var (actionId, fieldId, supportId, harvestYearId) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        await fixture.WithDbContextAsync(async db =>
        {
            // The plot and the action support both point at supportId, which is what ties the
            // action to the field.
            db.Supports.Add(new SupportEntity { Id = supportId, DomainId = fixture.DomainId, SupportKindId = 1 });
            // Surface 20000 and WorkedSurface 10000 below are the 2 ha plot with 1 ha worked, in
            // square metres. MainPlotId equals Id, so the plot is its own main plot.
            db.Plots.Add(new PlotEntity
            {
                Id = fieldId, MainPlotId = fieldId, SupportId = supportId, FarmId = fixture.FarmId, DomainId = fixture.DomainId,
                Name = "Parcelle du moulin", Surface = 20000m, PVPlotKindId = 1, CityId = Guid.NewGuid()
            });
            var action = new ActionEntity
            {
                Id = actionId, DomainId = fixture.DomainId, HarvestYearId = harvestYearId, OperationId = fixture.OperationId,
                FarmGroupId = fixture.FarmGroupId, ActionStatusId = ActionStatuses.Realized, Comment = "Semis de blé"
            };
            var support = new ActionSupportEntity { ActionId = actionId, SupportId = supportId, DomainId = fixture.DomainId, WorkedSurface = 10000m };
            action.ActionSupports.Add(support);
            // The hook runs after the support is attached and before the action is added. Callers
            // can therefore hang supplies on both the action and its support and have them saved
            // by the same SaveChangesAsync.
            complete?.Invoke(action, support);
            db.Actions.Add(action);
            await db.SaveChangesAsync();
        });
        return (actionId, fieldId, supportId, harvestYearId);
    }

    [Fact]
    public async Task Activities_by_filters_and_their_core_are_read_from_the_EF_model()
    {
        var (actionId, fieldId, _, harvestYearId) = await SeedActivityAsync();
        var client = fixture.ClientFor(fixture.UserId);

        // Filtering by the fresh harvest year alone must match exactly the one seeded action, as
        // Assert.Single checks.
        var page = await client.PostAsJsonAsync($"{ActivitiesV2}/filters", new { harvestYearId });
        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        var activity = Assert.Single((await page.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("results").EnumerateArray());
        Assert.Equal(actionId, activity.GetProperty("id").GetGuid());
        // Implantation is the expected kind name of fixture.OperationId.
        Assert.Equal("Implantation", activity.GetProperty("operationKindName").GetString());
        Assert.Equal(fieldId, Assert.Single(activity.GetProperty("fields").EnumerateArray()).GetProperty("id").GetGuid());

        var core = await client.GetFromJsonAsync<JsonElement>($"{ActivitiesV2}/{actionId}/core");
        Assert.Equal("Semis de blé", core.GetProperty("comment").GetString());
        // The core read returns the action support's worked surface, 10000 as seeded, not the
        // plot's 20000.
        Assert.Equal(10000m, Assert.Single(core.GetProperty("fields").EnumerateArray()).GetProperty("workedSurface").GetDecimal());
    }

    [Fact]
    public async Task An_activity_written_over_the_EF_model_is_read_back_then_deleted()
    {
        var (_, fieldId, supportId, harvestYearId) = await SeedActivityAsync();
        var equipmentId = Guid.NewGuid();
        // activity.Id is never set here, yet the URLs below use it after AddActivity, so the test
        // relies on the writer filling it in on this object.
        var activity = new Activity
        {
            OperationId = fixture.OperationId, HarvestYearId = harvestYearId, FarmGroupId = fixture.FarmGroupId, Status = 2,
            StartingDate = new DateTime(2025, 3, 1), Weather = new ActivityWeather { Temperature = 12m },
            Fields = [new WorkedField { Id = fieldId, SupportId = supportId, WorkedSurface = 5000m }],
            Equipments = [new EquipmentActivity { EquipmentId = equipmentId, FieldId = fieldId, Duration = 1.5m }]
        };

        // The adapter is resolved from a new scope outside any request, so the HttpContext
        // assigned next is its only source of claims.
        using (var scope = fixture.Factory.Services.CreateScope())
        {
            // The writer takes the domain and the user from the caller's claims.
            scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
            {
                User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("Id", fixture.UserId.ToString()), new Claim("DomainId", fixture.DomainId.ToString())], "test"))
            };
            // Only IsSuccess is checked here; the stored values are checked over HTTP below.
            Assert.True(scope.ServiceProvider.GetRequiredService<IActivityServiceAdapter>().AddActivity(activity).IsSuccess);
        }

        var client = fixture.ClientFor(fixture.UserId);
        // Reading through the API shows that the adapter's write is visible to the HTTP side:
        // status 2, temperature 12 from the weather, and the single equipment.
        var written = await client.GetFromJsonAsync<JsonElement>($"{ActivitiesV2}/{activity.Id}");
        Assert.Equal(2, written.GetProperty("status").GetInt32());
        Assert.Equal(12m, written.GetProperty("temperature").GetDecimal());
        Assert.Equal(equipmentId, Assert.Single(written.GetProperty("equipments").EnumerateArray()).GetProperty("equipmentId").GetGuid());

        // The first scope is disposed, so the delete needs a new scope with the same claims set
        // again.
        using (var scope = fixture.Factory.Services.CreateScope())
        {
            scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext
            {
                User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("Id", fixture.UserId.ToString()), new Claim("DomainId", fixture.DomainId.ToString())], "test"))
            };
            Assert.True(scope.ServiceProvider.GetRequiredService<IActivityServiceAdapter>().DeleteActivity(activity.Id).IsSuccess);
        }

        // A 404 on the same read shows the delete reached the stored activity.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{ActivitiesV2}/{activity.Id}")).StatusCode);
    }

    [Fact]
    public async Task A_TFI_recalculation_task_runs_in_the_background_and_recomputes_the_TFIs()
    {
        var supplyId = Guid.NewGuid();
        // The hook adds one supply to the action and to its support, 2 units, with a TFI row whose
        // referential dose is 1 and whose ComputedValue is left unset.
        var (actionId, _, supportId, harvestYearId) = await SeedActivityAsync((action, support) =>
        {
            action.ActionSupplies.Add(new ActionSupplyEntity { ActionId = action.Id, SupplyId = supplyId, DomainId = fixture.DomainId });
            support.ActionSupportSupplies.Add(new ActionSupportSupplyEntity
            {
                ActionId = action.Id, SupportId = support.SupportId, SupplyId = supplyId, DomainId = fixture.DomainId, Quantity = 2m,
                ActionSupportSupplyTfi = new ActionSupportSupplyTfiEntity
                {
                    ActionId = action.Id, SupportId = support.SupportId, SupplyId = supplyId, DomainId = fixture.DomainId, ReferentialDose = 1m
                }
            });
        });
        var client = fixture.ClientFor(fixture.UserId);

        // The recalculation is queued: the API answers 202 Accepted with the task id as the body,
        // and the work runs after the response.
        var created = await client.PostAsJsonAsync("api/parcelactivity/v2/ift/recalculate-tasks", new { harvestYearId, farmId = fixture.FarmId });
        Assert.Equal(HttpStatusCode.Accepted, created.StatusCode);
        var taskId = await created.Content.ReadFromJsonAsync<Guid>();

        // Polls every 200 ms, at most 50 times (about 10 s), while the status is 0 or 1. Any other
        // status ends the loop, and only 2 passes the assert.
        var status = 0;
        for (var attempt = 0; attempt < 50 && status is 0 or 1; attempt++)
        {
            await Task.Delay(200);
            status = (await client.GetFromJsonAsync<JsonElement>($"api/parcelactivity/v2/ift/recalculate-tasks/{taskId}")).GetProperty("status").GetInt32();
        }

        Assert.Equal(2, status); // Completed
        await fixture.WithDbContextAsync(async db =>
        {
            // SingleAsync on action and support means the recalculation must update the seeded TFI
            // row in place, not add a second one.
            var tfi = await db.ActionSupportSupplyTfis.SingleAsync(t => t.ActionId == actionId && t.SupportId == supportId);
            // 2 units on 1 ha worked out of 2 ha, for a referential dose of 1 per ha.
            Assert.Equal(1m, tfi.ComputedValue);
        });
    }

    [Fact]
    public async Task Filters_need_a_harvest_year_or_fields()
    {
        // An empty body has neither a harvest year nor fields, so validation answers 400 and names
        // HarvestYearId.
        var response = await fixture.ClientFor(fixture.UserId).PostAsJsonAsync($"{ActivitiesV2}/filters", new { });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("HarvestYearId", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task A_user_without_the_activities_right_is_refused()
    {
        var (actionId, _, _, harvestYearId) = await SeedActivityAsync();
        var client = fixture.ClientFor(fixture.UserWithoutRights);

        // The user without rights gets 403 on both the filters and the single read, even though
        // the action exists.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.PostAsJsonAsync($"{ActivitiesV2}/filters", new { harvestYearId })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync($"{ActivitiesV2}/{actionId}")).StatusCode);
        // A factory client sends no token, so the same read gives 401, not 403: an unauthenticated
        // caller is told apart from an unauthorised one.
        Assert.Equal(HttpStatusCode.Unauthorized, (await fixture.Factory.CreateClient().GetAsync($"{ActivitiesV2}/{actionId}")).StatusCode);
    }
}
