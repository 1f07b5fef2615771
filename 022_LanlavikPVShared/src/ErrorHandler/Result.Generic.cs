using System.Diagnostics.CodeAnalysis;
using static System.ArgumentNullException;

namespace Lanlavik.PV.Shared.ErrorHandler;

/// <summary>
/// Adds a value that is required on success. A failed result never holds a value.
/// </summary>
public class Result<TValue> : Result
{
    private readonly TValue? _value;

    /// <summary> Initializes a new instance of the <see cref="Result&lt;TValue&gt;"/> class, indicating a success. </summary>
    /// <param name="value"> The return type. This cannot be null and will throw an <see cref="ArgumentNullException"/>. </param>
    protected internal Result(TValue value)
    {
        // Null is refused so that a successful Value is never null, which backs the NotNull
        // annotation on the getter.
        ThrowIfNull(value);
        _value = value;
    }

    /// <summary> Initializes a new instance of the <see cref="Result&lt;TValue&gt;"/> class indicating a success with warnings. </summary>
    /// <param name="value"> The return type. This cannot be null and will throw an <see cref="ArgumentNullException"/>. </param>
    /// <param name="warnings"> The warnings.</param>
    protected internal Result(TValue value, List<Warning> warnings) : base(warnings)
    {
        ThrowIfNull(value);
        _value = value;
    }

    /// <summary> Initializes a new instance of the <see cref="Result&lt;TValue&gt;"/> class indicating a failure. </summary>
    /// <param name="errors">The error list. Cannot be empty or null and will throw an <see cref="ArgumentException"/> or <see cref="ArgumentNullException"/>.</param>
    protected internal Result(List<Error> errors) : base(errors)
    {
    }

    /// <summary> Provides the return value if <see cref="IsError"/> is false, otherwise, an 
    /// <see cref="InvalidOperationException"/> is thrown.</summary>
    public TValue Value
    {
        // Reading the value of a failed result throws rather than returning a default.
        [return: NotNull]
        get => this.IsError 
            ? throw new InvalidOperationException("The Value property cannot be accessed when errors have been recorded. Check IsError before accessing Value.") 
            : _value!;
    }


    /// <summary> Match (pattern matching) over a <c>Result</c> type with exhaustive handling of success and failure cases. </summary>
    /// <param name="onSuccess">Method to call if the operation has succeeded. The first call will be from the closest caller to the service call.</param>
    /// <param name="onError">Method to call if the operation has failed. The first call will be from the closest caller to the service call.</param>
    /// <typeparam name="TOut">Value type to be returned by calling <paramref name="onSuccess"/> or <paramref name="onError"/> methods.</typeparam>
    public TOut Match<TOut>(Func<TValue, List<Warning>, TOut> onSuccess, Func<List<Error>, TOut> onError)
        => IsSuccess
            ? onSuccess(Value, Warnings)
            : onError(Errors);


    public async Task<TOut> MatchAsync<TOut>(
        Func<TValue, List<Warning>, CancellationToken, Task<TOut>> onSuccessAsync,
        Func<List<Error>, CancellationToken, Task<TOut>> onErrorAsync,
        CancellationToken cancellationToken = default) =>
            IsSuccess
                ? await onSuccessAsync(Value, Warnings, cancellationToken)
                : await onErrorAsync(Errors, cancellationToken);

    #region Helper methods
    /// <summary>
    /// There is no conversion from warnings here, so a value with warnings must go through
    /// Result.Success(value, warnings).
    /// </summary>
    public static implicit operator Result<TValue>(TValue value) => Success(value);

    public static implicit operator Result<TValue>(Error error) => Failure<TValue>(error);

    public static implicit operator Result<TValue>(List<Error> errors) => Failure<TValue>(errors);

    /// <summary>
    /// A null array throws ArgumentNullException, and an empty one throws ArgumentException from
    /// the base constructor.
    /// </summary>
    public static implicit operator Result<TValue>(Error[] errors)
    {
        ThrowIfNull(errors);
        return Failure<TValue>(errors.ToList());
    }
    #endregion
}
