/*
 * Converts BusinessResult outcomes into Result objects. On success the value is kept and business
 * warnings become Warning entries coded by ErrorKind. On failure each violation becomes an Error,
 * either through the private ToError mapping, which picks the error category from ErrorKind, or
 * through a converter supplied by the caller.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;

using ResultError = Lanlavik.PV.Shared.ErrorHandler.Error;

namespace Lanlavik.PV.Shared.ErrorHandler;

public static class BusinessResultExtensions
{
    /// <param name="convertError">
    /// Permet de traduire les <see cref="BusinessViolation"/> attendus en <see cref ="ResultError"/>,
    /// en prévision des consommateurs <see cref="Result"/> qui s'appuient sur <see cref ="ResultError"/>.
    /// </param>
    public static Result ToResult(this BusinessResult businessResult, Func<BusinessViolation, ResultError>? convertError = null)
    {
        if (businessResult.IsSuccess) // Succès avec ou sans warnings
        {
            var warnings = businessResult.AllWarnings();
            if (warnings is null || warnings.Count == 0)
            {
                return Result.Success();
            }

            // With warnings, the List<Warning> is returned and implicitly converted by Result into
            // a successful result that carries them.
            return warnings.Select(bvw => Warning.Create(bvw.ErrorKind.ToString()!, bvw.Message)).ToList();
        }
        // businessResult est en échec => liste d'erreurs
        return businessResult.AllErrors()!
            .Select(bve => convertError is null ? bve.ToError() : convertError(bve))
            .ToList();
    }

    /// <summary>
    /// Works like the non-generic overload but keeps the value on success; a supplied convertError
    /// replaces ToError for every violation, not only the unmapped ones.
    /// </summary>
    public static Result<TValue> ToResult<TValue>(this BusinessResult<TValue> businessResult, Func<BusinessViolation, ResultError>? convertError = null)
    {
        if (businessResult.IsSuccess) // Succès avec ou sans warnings
        {
            var warnings = businessResult.AllWarnings();
            if (warnings == null || warnings.Count == 0)
            {
                // A warning-free value is implicitly wrapped by Result<TValue>.Success, whose
                // constructor throws ArgumentNullException if the value is null.
                return businessResult.Value!;
            }

            // Warning codes are the textual ErrorKind, so a warning of kind 422 gets the code
            // "422".
            return Result.Success(businessResult.Value!, warnings.Select(bvw => Warning.Create(bvw.ErrorKind.ToString()!, bvw.Message)).ToList());
        }
        // businessResult est en échec => liste d'erreurs
        return businessResult.AllErrors()!
                    .Select(bve => convertError is null ? bve.ToError() : convertError(bve))
                    .ToList();
    }

    #region Private methods

    private static ResultError ToError(this BusinessViolation error)
    {
        const int BadRequest = 400;
        const int NotFound = 404;
        const int Conflict = 409;
        const int BusinessError = 422;
        const int Unauthorized = 401;
        const int Forbidden = 403;

        // Example: ErrorKind 404 gives NotFound("404", message), and any kind outside the six
        // listed, such as 500, becomes a Failure error; in every branch the code is ErrorKind as
        // text.
        return error.ErrorKind switch
            {
                BadRequest => ResultError.Validation(error.ErrorKind.ToString(), error.Message),
                NotFound => ResultError.NotFound(error.ErrorKind.ToString(), error.Message),
                Conflict => ResultError.Conflict(error.ErrorKind.ToString(), error.Message),
                BusinessError => ResultError.Business(error.ErrorKind.ToString(), error.Message),
                Unauthorized => ResultError.Unauthorized(error.ErrorKind.ToString(), error.Message),
                Forbidden => ResultError.Forbidden(error.ErrorKind.ToString(), error.Message),
                _ => ResultError.Failure(error.ErrorKind.ToString(), error.Message)
            };



    }
    #endregion
}
