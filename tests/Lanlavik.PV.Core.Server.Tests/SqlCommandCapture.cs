using System.Diagnostics;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Tests;

/// <summary>The SQL commands SqlClient reports to its diagnostic listener before it finds the connection closed, so a
/// query can be read with no server (linked into Engine.Tests too).</summary>
internal static class SqlCommandCapture
{
    /// <summary>Adds to <paramref name="commands"/> each command whose text holds <paramref name="marker"/>, until disposed.</summary>
    public static IDisposable Subscribe(string marker, List<SqlCommand> commands)
    {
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
                        lock (commands)
                        {
                            commands.Add(command);
                        }
                    }
                })));
            }
        })));
        return new Subscriptions(subscriptions);
    }

    private sealed class Observer<T>(Action<T> onNext) : IObserver<T>
    {
        public void OnCompleted() { }

        public void OnError(Exception error) { }

        public void OnNext(T value) => onNext(value);
    }

    private sealed class Subscriptions(List<IDisposable> subscriptions) : IDisposable
    {
        public void Dispose() => subscriptions.ForEach(subscription => subscription.Dispose());
    }
}
