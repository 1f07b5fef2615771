using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;

namespace Lanlavik.PV.ParcelActivity;

/// <summary>
/// Creates the database and the tables of the EF model when it has none (at the start of the program).
/// </summary>
public static class ParcelActivitySchema
{
    public static IServiceProvider EnsureParcelActivitySchema(this IServiceProvider services)
    {
        using var scope = services.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<ParcelActivityDbContext>();
        var creator = dbContext.GetService<IRelationalDatabaseCreator>();
        if (!creator.Exists())
        {
            creator.Create();
        }

        if (!creator.HasTables())
        {
            var script = dbContext.Database.GenerateCreateScript();
            // The model's filtered indexes are written with SQL Server's [bracket] quoting; PostgreSQL quotes names
            // with double quotes.
            if (dbContext.Database.ProviderName == "Npgsql.EntityFrameworkCore.PostgreSQL")
            {
                script = Regex.Replace(script, @"\[(\w+)\]", "\"$1\"");
            }

            var connection = dbContext.Database.GetDbConnection();
            connection.Open();
            try
            {
                using var command = connection.CreateCommand();
                command.CommandText = script;
                command.ExecuteNonQuery();
            }
            finally
            {
                connection.Close();
            }
        }

        return services;
    }
}
