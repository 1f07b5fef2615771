using System.Diagnostics;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Microsoft.Data.SqlClient;
using Xunit;

namespace Lanlavik.PV.Engine.Tests;

/// <summary>The SQL the print data access builds, read as SqlClient reports each command before it finds the connection closed.</summary>
public class DataAccessQueryTests
{
    [Fact]
    public void The_total_supply_of_an_export_is_still_grouped_by_supply()
    {
        ServiceContext.Current ??= new ServiceContext { Language = System.Globalization.CultureInfo.GetCultureInfo("fr-FR"), Country = "FR" };
        var filter = new ActionTotalSupplyFilter { ActionId = Guid.NewGuid(), HarvestYearId = Guid.NewGuid(), AllExportFields = true, UsedFields = new List<string>() };

        var sql = SqlOf("PV.ActionSupport_Supply", () => new DataAccessDalService().LoadActionTotalSupply(filter, string.Empty, new Connect(), null));

        Assert.Matches(@"GROUP BY\s+PV\.Supply\.Name,", sql);
    }

    private static string SqlOf(string marker, Action run)
    {
        var commands = new List<string>();
        var subscriptions = new List<IDisposable>();
        subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
        {
            if (listener.Name == "SqlClientDiagnosticListener")
            {
                subscriptions.Add(listener.Subscribe(new Observer<KeyValuePair<string, object?>>(evt =>
                {
                    if (evt.Key.EndsWith("WriteCommandBefore", StringComparison.Ordinal)
                        && evt.Value?.GetType().GetProperty("Command")?.GetValue(evt.Value) is SqlCommand command
                        && command.CommandText.Contains(marker, StringComparison.Ordinal))
                    {
                        lock (commands) { commands.Add(command.CommandText); }
                    }
                })));
            }
        })));
        try
        {
            Assert.ThrowsAny<Exception>(run);
        }
        finally
        {
            subscriptions.ForEach(subscription => subscription.Dispose());
        }
        return Assert.Single(commands);
    }

    private sealed class Observer<T>(Action<T> onNext) : IObserver<T>
    {
        public void OnCompleted() { }

        public void OnError(Exception error) { }

        public void OnNext(T value) => onNext(value);
    }
}
