/*
 * Runs the shared EF repository against a local PostgreSQL database registered through
 * AddDomainAwareDbContext, and separately checks the per-domain connection string provider. Before
 * each test the database is dropped and recreated, then seeded with four plots in domain 1 and one
 * in domain 2. Every call to Repository opens a new scope, so a read there sees only what has been
 * saved.
 */
using System.Security.Claims;
using Lanlavik.PV.Shared.Connections;
using Lanlavik.PV.Shared.Entities;
using Lanlavik.PV.Shared.Exceptions;
using Lanlavik.PV.Shared.Repositories;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanlavik.PV.Shared.Tests;

public sealed class Plot : IEntity
{
    public int Id { get; set; }

    public int DomainId { get; set; }

    public string Name { get; set; } = "";

    public int Rank { get; set; }
}

public sealed class PlotDbContext(DbContextOptions<PlotDbContext> options) : DbContext(options)
{
    public DbSet<Plot> Plots => Set<Plot>();
}

public sealed class PlotRepository(PlotDbContext dbContext) : GenericRepository<PlotDbContext, Plot>(dbContext);

/// <summary>
/// The shared EF repositories on PostgreSQL, with the context registered by
/// <c>AddDomainAwareDbContext</c> as the services register theirs.
/// </summary>
public sealed class RepositoryTests : IAsyncLifetime
{
    private const string ConnectionString = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres;Database=lanlavik_pv_shared_tests";

    private ServiceProvider _services = null!;

    public async Task InitializeAsync()
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:AgriCompany"] = ConnectionString })
            .Build();
        _services = new ServiceCollection()
            .AddSingleton<IConfiguration>(configuration)
            .AddDomainAwareDbContext<PlotDbContext>(ConnectionType.AgriCompany)
            .AddScoped<PlotRepository>()
            .BuildServiceProvider();

        await using var scope = _services.CreateAsyncScope();
        var context = scope.ServiceProvider.GetRequiredService<PlotDbContext>();
        // Dropping first clears rows left by an earlier test, so the counts asserted below start
        // from the five seeded plots.
        await context.Database.EnsureDeletedAsync();
        await context.Database.EnsureCreatedAsync();
        context.Plots.AddRange(
            new Plot { DomainId = 1, Name = "b", Rank = 1 },
            new Plot { DomainId = 1, Name = "a", Rank = 2 },
            new Plot { DomainId = 1, Name = "c", Rank = 1 },
            new Plot { DomainId = 1, Name = "d", Rank = 3 },
            new Plot { DomainId = 2, Name = "e", Rank = 9 });
        await context.SaveChangesAsync();
    }

    public async Task DisposeAsync() => await _services.DisposeAsync();

    /// <summary>
    /// Each call builds a new scope, so it gets a new repository and DbContext that do not see
    /// another's tracked, unsaved entities.
    /// </summary>
    private PlotRepository Repository() => _services.CreateScope().ServiceProvider.GetRequiredService<PlotRepository>();

    [Fact]
    public async Task A_page_is_read_sorted_with_the_total_of_the_matches()
    {
        // Sorted by rank descending and then by name, domain 1 runs d(3), a(2), b(1), c(1). Page 2
        // of size 2 is b and c, and Total counts all four matches, not just the page.
        var page = await Repository().GetAllWithOffsetPaginationAsync(new PaginationParameter(2, 2, "rank.desc,Name"), p => p.DomainId == 1);
        // A null pagination parameter returns every match.
        var all = await Repository().GetAllWithOffsetPaginationAsync(null, p => p.DomainId == 1);

        Assert.Equal((4, 2, 2), (page.Total, page.Limit, page.Page));
        Assert.Equal(["b", "c"], page.Results.Select(p => p.Name));
        Assert.Equal(4, all.Results.Count);
        // A sort field that Plot lacks throws UnsupportedSortFieldException.
        await Assert.ThrowsAsync<UnsupportedSortFieldException>(() => Repository().GetAllWithOffsetPaginationAsync(new PaginationParameter(1, 2, "colour"), null));
    }

    [Fact]
    public async Task Added_entities_wait_for_the_save_and_deletes_are_written_at_once()
    {
        var repository = Repository();
        // AddAsync only tracks the plot, so a read from another scope before SaveChangesAsync
        // finds nothing.
        await repository.AddAsync(new Plot { DomainId = 3, Name = "x" });
        var beforeSave = await Repository().ExistsAsync(p => p.DomainId == 3);
        await repository.SaveChangesAsync();
        var afterSave = await Repository().ExistsAsync(p => p.DomainId == 3);

        // DeleteAsync writes without a SaveChangesAsync and returns the number of rows removed, 1
        // here.
        var deleted = await Repository().DeleteAsync(p => p.DomainId == 3);

        Assert.False(beforeSave);
        Assert.True(afterSave);
        Assert.Equal(1, deleted);
        Assert.False(await Repository().ExistsAsync(p => p.DomainId == 3));
    }

    [Fact]
    public void A_per_domain_connection_string_takes_the_callers_domain()
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:AgriCompany"] = "Database=agri_{DomainId}" })
            .Build();
        var accessor = new HttpContextAccessor { HttpContext = new DefaultHttpContext() };
        var provider = new PvContextServiceProvider(accessor, configuration);

        // With no DomainId claim on the user, the provider throws instead of returning the
        // placeholder unfilled.
        Assert.Throws<InvalidOperationException>(() => provider.GetConnectionString(ConnectionType.AgriCompany));
        accessor.HttpContext.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("DomainId", "7")], "test"));
        Assert.Equal("Database=agri_7", provider.GetConnectionString(ConnectionType.AgriCompany));
    }
}
