/*
 * Checks the shared dispatch in two ways. Request handlers are found by scanning an assembly and
 * reached through ISender. Domain events go through the dispatcher to the handlers registered for
 * their type. The types declared first are the probes: a query that its handler doubles or
 * refuses, a query with no handler, an event, and a log that the event handler writes to.
 */
using Lanlavik.PV.Shared.DomainEvents;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Handlers;
using Lanlavik.PV.Shared.Requests;
using Lanlavik.PV.Shared.Senders;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lanlavik.PV.Shared.Tests;

public sealed record DoubleQuery(int Value) : IQuery<int>;

public sealed record UnhandledQuery : IQuery<int>;

internal sealed class DoubleQueryHandler : IQueryHandler<DoubleQuery, int>
{
    /// <summary>
    /// Negative values fail with a validation error and the others succeed doubled: 21 gives 42,
    /// and -1 gives Value.Negative.
    /// </summary>
    public Task<Result<int>> HandleAsync(DoubleQuery request, CancellationToken cancellationToken = default)
        => Task.FromResult(request.Value < 0
            ? Result.Failure<int>(Error.Validation("Value.Negative", "The value is negative."))
            : Result.Success(request.Value * 2));
}

public sealed record PlotRenamed(string Name) : IDomainEvent;

/// <summary>
/// It is registered as a singleton so the test can read what the scoped handler wrote once the
/// dispatch is done.
/// </summary>
public sealed class RenameLog
{
    public List<string> Names { get; } = [];
}

internal sealed class PlotRenamedHandler(RenameLog log) : IDomainEventHandler<PlotRenamed>
{
    public Task HandleAsync(PlotRenamed domainEvent, CancellationToken cancellationToken)
    {
        log.Names.Add(domainEvent.Name);
        return Task.CompletedTask;
    }
}

/// <summary>
/// Requests sent to their handlers, and domain events to theirs.
/// </summary>
public class DispatchTests
{
    [Fact]
    public async Task A_query_reaches_the_handler_found_in_its_assembly()
    {
        // The assembly scan picks up DoubleQueryHandler even though it is internal, and
        // TryAddSender registers ISender.
        await using var services = new ServiceCollection()
            .AddRequestHandlersFromAssembly(typeof(DispatchTests).Assembly)
            .TryAddSender()
            .BuildServiceProvider();
        var sender = services.CreateScope().ServiceProvider.GetRequiredService<ISender>();

        var doubled = await sender.SendAsync(new DoubleQuery(21));
        var refused = await sender.SendAsync(new DoubleQuery(-1));

        Assert.Equal(42, doubled.Value);
        Assert.Equal("Value.Negative", Assert.Single(refused.Errors).Code);
        // UnhandledQuery has no handler in the assembly, so sending it throws
        // InvalidOperationException rather than returning a failed result.
        await Assert.ThrowsAsync<InvalidOperationException>(() => sender.SendAsync(new UnhandledQuery()));
    }

    [Fact]
    public async Task Domain_events_reach_the_scoped_handlers_of_their_type()
    {
        var log = new RenameLog();
        // With ValidateScopes, resolving the scoped handler from the root provider would throw.
        // The dispatcher is taken from the root, so the dispatch succeeding shows it resolves
        // handlers within a scope.
        await using var services = new ServiceCollection()
            .AddSingleton(log)
            .AddScoped<IDomainEventHandler<PlotRenamed>, PlotRenamedHandler>()
            .AddDomainEventsDispatcher()
            .BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true });

        await services.GetRequiredService<IDomainEventsDispatcher>().DispatchAsync([new PlotRenamed("North"), new PlotRenamed("South")], CancellationToken.None);

        // The log holds both names in the order the events were passed.
        Assert.Equal(["North", "South"], log.Names);
    }
}
