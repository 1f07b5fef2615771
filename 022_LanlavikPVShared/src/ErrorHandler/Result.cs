using Lanlavik.Data.Internal;


using static System.ArgumentNullException;

namespace Lanlavik.PV.Shared.ErrorHandler;

/// <summary>
/// A null error list marks success. Errors and warnings are never both set by these constructors.
/// </summary>
public class Result
{
    private readonly List<Error>? _errors;
    private readonly List<Warning>? _warnings;

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="Result"/> class indicating a success.
    /// </summary>
    protected internal Result()
    {
    }

    /// <summary>
    /// The list is stored as given, not copied, so later changes by the caller show through
    /// Warnings.
    /// </summary>
    protected internal Result(List<Warning> warnings)
    {
        _warnings = warnings;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Result"/> class indicating a failure.
    /// </summary>
    /// <param name="errors">The error.</param>
    protected internal Result(List<Error> errors)
    {
        ThrowIfNull(errors);

        // An empty list is rejected so that IsError always means at least one error exists.
        if (errors.Count == 0)
        {
            throw new ArgumentException("Cannot create an Result from an empty collection of errors. Provide at least one error.", nameof(errors));
        }
        _errors = errors;
    }
    #endregion

    /// <summary> No errors are recorded. </summary>
    public bool IsSuccess => !IsError;

    /// <summary> The operation returned an error. </summary>
    public bool IsError => _errors is not null;

    /// <summary>
    /// Check this before reading Warnings. A success created without warnings holds no list.
    /// </summary>
    public bool HasWarnings => _warnings is not null && _warnings.Count > 0;

    /// <summary>
    /// Provides a flat <c>List</c> of all errors if <see cref="IsError"/> is true, otherwise, an
    /// <see cref="InvalidOperationException"/> is thrown.
    /// </summary>
    public List<Error> Errors
    {
        get
        {
            if (!IsError)
            {
                throw new InvalidOperationException("The Errors property cannot be accessed when no errors have been recorded. Check IsError before accessing Errors.");
            }
            return _errors!;
        }
    }

    /// <summary>
    /// Warnings is readable only on success. A failed result throws instead of handing back an
    /// empty list.
    /// </summary>
    public List<Warning> Warnings
    {
        get
        {
            if (!IsSuccess)
            {
                throw new InvalidOperationException("The Warnings property cannot be accessed when errors have been recorded. Check IsSuccess before accessing Warnings.");
            }
            return _warnings!;
        }
    }

    /// <summary> Match (pattern matching) over a <c>Result</c> type with exhaustive handling of success and failure cases. </summary>
    /// <param name="onSuccess">Method to call if the operation has succeeded. The first call will be from the closest caller to the service call.</param>
    /// <param name="onError">Method to call if the operation has failed. The first call will be from the closest caller to the service call.</param>
    /// <typeparam name="TOut">Value type to be returned by calling <paramref name="onSuccess"/> or <paramref name="onError"/> methods.</typeparam>
    public TOut Match<TOut>(Func<List<Warning>, TOut> onSuccess, Func<List<Error>, TOut> onError)
        => IsSuccess
            ? onSuccess(Warnings)
            : onError(Errors);

    /// <summary>
    /// The token is passed straight to whichever callback runs. Nothing is awaited before the
    /// branch is chosen.
    /// </summary>
    public async Task<TOut> MatchAsync<TOut>(
    Func<List<Warning>, CancellationToken, Task<TOut>> onSuccessAsync,
    Func<List<Error>, CancellationToken, Task<TOut>> onErrorAsync,
    CancellationToken cancellationToken = default) =>
        IsSuccess
            ? await onSuccessAsync(Warnings, cancellationToken)
            : await onErrorAsync(Errors, cancellationToken);

    #region Success
    /// <summary> Returns a result with no errors indicating a successful operation. </summary>
    public static Result Success() => new Result();

    /// <summary> Returns a result with warning details. </summary>
    public static Result Success(Warning warning) => new Result([warning]);

    /// <summary> Returns a result with warning details. </summary>
    public static Result Success(List<Warning> warnings) => new Result(warnings);
    #endregion

    #region TValue Success
    /// <summary> Returns a result with a return type with no errors indicating a successful operation. </summary>
    /// <param name="value"> The type of the returned value.</param>
    /// <typeparam name="TValue"></typeparam>
    public static Result<TValue> Success<TValue>(TValue value)
        => new Result<TValue>(value);

    /// <summary> Returns a result with a return type and warning details. </summary>
    /// <param name="value"> The type of the returned value.</param>
    public static Result<TValue> Success<TValue>(TValue value, Warning warning)
        => new Result<TValue>(value, [warning]);

    /// <summary> Returns a result with a return type and warning details. </summary>
    /// <param name="value"> The type of the returned value.</param>
    public static Result<TValue> Success<TValue>(TValue value, List<Warning> warnings)
        => new Result<TValue>(value, warnings);
    #endregion

    #region BusinessFailure
    /// <summary>
    /// A business failure turns each warning into a Business error with the same code and message,
    /// so the result is a failure rather than a success.
    /// </summary>
    public static Result BusinessFailure(Warning warning) => new Result([warning.ToBusinessError()]);

    /// <summary>
    /// The resulting Error[] becomes a Result through the array operator. An empty list throws
    /// ArgumentException.
    /// </summary>
    public static Result BusinessFailure(List<Warning> warnings) => warnings.ToBusinessError();

    public static Result<TValue> BusinessFailure<TValue>(Warning warning) => new Result<TValue>([warning.ToBusinessError()]);

    public static Result<TValue> BusinessFailure<TValue>(List<Warning> warnings) => warnings.ToBusinessError();
    #endregion

    #region Failure
    /// <summary> Returns a result with error details. </summary>
    public static Result Failure(Error error) => new Result([error]);

    /// <summary> Returns a result with a list of error details. </summary>
    public static Result Failure(List<Error> errors) => new Result(errors);

    /// <summary> Returns a result with a return type and error details. </summary>
    public static Result<TValue> Failure<TValue>(Error error) => new Result<TValue>([error]);

    /// <summary> Returns a result with a return type and a list of error details. </summary>
    public static Result<TValue> Failure<TValue>(List<Error> errors) => new Result<TValue>(errors);
    #endregion

    #region Helper methods
    /// <summary>
    /// These operators let methods return an Error, a list of errors or a list of warnings
    /// directly. Error types give a failure and Warning types give a success.
    /// </summary>
    public static implicit operator Result(Error error) => Failure(error);

    public static implicit operator Result(List<Error> errors) => Failure(errors);

    public static implicit operator Result(Error[] errors)
    {
        ThrowIfNull(errors);
        return Failure(errors.ToList());
    }

    public static implicit operator Result(Warning warning) => Success(warning);

    public static implicit operator Result(List<Warning> warnings) => Success(warnings);

    public static implicit operator Result(Warning[] warnings)
    {
        ThrowIfNull(warnings);
        return Success(warnings.ToList());
    }
    #endregion
}
