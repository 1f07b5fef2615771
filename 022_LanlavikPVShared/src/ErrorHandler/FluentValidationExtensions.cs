/*
 * Bridges FluentValidation and the Error/Warning types in both directions. Rule builders and
 * validation contexts record Error or Warning values as validation failures, and ToErrors/ToError
 * turn a ValidationResult's failures back into Error values. Errors are stamped with a private
 * state record holding their ErrorType and code, which ToError reads to rebuild the same category.
 * Failures without that state become validation errors named after the property.
 */
using System.Collections.Generic;

using FluentValidation;
using FluentValidation.Results;

namespace Lanlavik.PV.Shared.ErrorHandler;

public static class FluentValidationExtensions
{
    public static IRuleBuilderOptions<T, TProperty> WithResultError<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule, Error error) =>
        rule.WithMessage(error.Message)
            .WithErrorCode(error.Code)
            .WithState(Rule => new CustomStateValidationFailure(error.ErrorType, error.Code))
            .WithSeverity(Severity.Error);

    /// <summary>
    /// No custom state is attached, so if such a failure is passed to ToError it becomes a
    /// validation error keyed by the property name.
    /// </summary>
    public static IRuleBuilderOptions<T, TProperty> WithResultWarning<T, TProperty>(this IRuleBuilderOptions<T, TProperty> rule, Warning warning) =>
        rule.WithMessage(warning.Message)
            .WithErrorCode(warning.Code)
            .WithSeverity(Severity.Warning);

    public static void AddError<T>(this ValidationContext<T> context, Error error)
    {
        var validationFailure = new ValidationFailure
        {
            ErrorCode = error.Code,
            ErrorMessage = error.Message,
            CustomState = new CustomStateValidationFailure(error.ErrorType, error.Code),
            Severity = Severity.Error,
            PropertyName = error.Code
        };

        context.AddFailure(validationFailure);
    }

    public static void AddWarning<T>(this ValidationContext<T> context, Warning warning)
    {
        var validationFailure = new ValidationFailure
        {
            ErrorCode = warning.Code,
            ErrorMessage = warning.Message,
            Severity = Severity.Warning
        };

        context.AddFailure(validationFailure);
    }

    public static void AddErrors<T>(this ValidationContext<T> context, List<Error> errors)
    {
        foreach (var error in errors)
        {
            context.AddError(error);
        }
    }

    public static void AddWarnings<T>(this ValidationContext<T> context, List<Warning> warnings)
    {
        foreach (var warning in warnings)
        {
            context.AddWarning(warning);
        }
    }

    public static List<Error> ToErrors(this ValidationResult validationResult)
    {
        // A valid result yields an empty list; otherwise every failure in Errors is converted one
        // by one.
        if (validationResult.IsValid)
        {
            return [];
        }

        return validationResult.Errors.ConvertAll(e => e.ToError());
    }

    public static Error ToError(this ValidationFailure error)
    {
        if (error.CustomState is CustomStateValidationFailure customState)
        {
            return customState.ErrorType switch
            {
                ErrorType.Failure => Error.Failure(customState.ErrorCode, error.ErrorMessage),
                ErrorType.Validation => Error.Validation(code: customState.ErrorCode ?? error.PropertyName, error.ErrorMessage),
                ErrorType.Conflict => Error.Conflict(customState.ErrorCode, error.ErrorMessage),
                ErrorType.NotFound => Error.NotFound(customState.ErrorCode, error.ErrorMessage),
                ErrorType.Unauthorized => Error.Unauthorized(customState.ErrorCode, error.ErrorMessage),
                ErrorType.Forbidden => Error.Forbidden(customState.ErrorCode, error.ErrorMessage),
                _ => Error.Validation(error.PropertyName, error.ErrorMessage)
            };
        }

        return Error.Validation(error.PropertyName, error.ErrorMessage);
    }

    private sealed record CustomStateValidationFailure(ErrorType ErrorType, string ErrorCode);
}
