/*
 * Registers the recalculate-TFI-task services: a publisher and a queue as singletons, a hosted
 * background worker, and a scoped repository.
 */
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Abstractions;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Lanlavik.PV.ParcelActivity.RecalculateTfiTasks;

internal static class DependencyInjection
{
    public static IServiceCollection AddRecalculateTfiTasksServices(this IServiceCollection services)
    {
        // TryAddSingleton adds nothing when the type is already registered, so an earlier
        // registration wins and calling this twice does not duplicate these two.
        services.TryAddSingleton<IRecalculateTfiTaskCreatedPublisher, RecalculateTfiTaskCreatedPublisher>();
        services.TryAddSingleton<RecalculateTfiTaskCreatedQueue>();
        services.AddHostedService<RecalculateTfiTaskCreatedWorker>();
        // The repository is scoped, so each scope gets its own instance.
        services.AddScoped<IRecalculateTfiTaskRepository, RecalculateTfiTaskRepository>();
        return services;
    }
}
