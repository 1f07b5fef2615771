/*
 * Builds a DispatchProxy that implements a service contract, so a test can register it wherever
 * the service is resolved. Each call is routed to Invoke, counted by method name and answered by
 * the delegate set for that name. An answer gets the call's argument array, and writing into it
 * sets out parameters, as the supply and user tests do.
 */
using System.Reflection;

namespace Lanlavik.PV.Core.Client.Tests;

/// <summary>A contract's service for a test: the calls it answers are given by method name, and each call is counted.</summary>
public class ServiceFake<TContract> : DispatchProxy where TContract : class
{
    private readonly Dictionary<string, Func<object?[], object?>> _answers = new();

    public Dictionary<string, int> Calls { get; } = new();

    public static (TContract Contract, ServiceFake<TContract> Fake) Create()
    {
        TContract contract = DispatchProxy.Create<TContract, ServiceFake<TContract>>();
        // DispatchProxy.Create returns a ServiceFake that also implements TContract. The cast goes
        // through object because the compiler cannot relate the two types.
        return (contract, (ServiceFake<TContract>)(object)contract);
    }

    public ServiceFake<TContract> Answer(string method, Func<object?[], object?> answer)
    {
        // A later answer for the same name replaces the earlier one. Returning this lets answers
        // be chained.
        _answers[method] = answer;
        return this;
    }

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        string name = targetMethod!.Name;
        // The call is counted before its answer is looked up, so an unanswered call still counts
        // before it throws. Overloads that share a name share one count and one answer.
        Calls[name] = Calls.GetValueOrDefault(name) + 1;
        if (!_answers.TryGetValue(name, out Func<object?[], object?>? answer))
            throw new InvalidOperationException(name + " is not answered by this test.");
        return answer(args ?? Array.Empty<object?>());
    }
}
