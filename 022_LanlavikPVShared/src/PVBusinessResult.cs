namespace Lanlavik.PV.Shared;

/// <summary>
/// Represents the result of a PV business operation.
/// </summary>
/// <typeparam name="T">The type of the result value.</typeparam>
public class PVBusinessResult<T> : PVBusinessResult
{
    /// <summary>
    /// The result value of the operation.
    /// </summary>
    public T? Result { get; set; }
}

/// <summary>
/// Represents the result of a PV business operation.
/// </summary>
/// <remarks>This class encapsulates the result of a PV business operation, including
/// potential error information, and whether an error or warning occurred.</remarks>
public class PVBusinessResult
{
    /// <summary>
    /// Potential error details, including the error code, message, and type of error that occurred during the operation.
    /// </summary>
    public PVError? Error { get; private set; }

    /// <summary>
    /// Indicates whether an error occurred during the operation.
    /// </summary>
    public bool HasError { get; private set; }

    /// <summary>
    /// Warnings that occurred during the operation. If this collection is not empty, it indicates that one or more warnings were encountered.
    /// </summary>
    public List<PVWarning> Warnings { get; } = [];

    /// <summary>
    /// Indicates whether a warning occurred during the operation.
    /// </summary>
    public bool HasWarning { get; private set; }

    /// <summary>
    /// Add a warning to the result. If warnings were already added, the new warning is appended to the existing list.
    /// </summary>
    /// <param name="message">A descriptive message providing details about the warning condition.</param>
    /// <param name="code">An optional code associated with the warning for programmatic identification and handling.</param>
    public void AddWarning(string message, string code = "")
    {
        // HasWarning is set only here, so warnings added straight into the Warnings list leave it
        // false.
        HasWarning = true;
        Warnings.Add(new PVWarning { Message = message, Code = code });
    }

    /// <summary>
    /// Add an error to the result. If an error was already added, the new error replaces the existing one.
    /// </summary>
    /// <param name="kind">The type of error, which helps in categorizing the error.</param>
    /// <param name="message">A descriptive message providing details about the error condition.</param>
    /// <param name="code">An optional code associated with the error for programmatic identification and handling.</param>
    public void AddError(ErrorKind kind, string message, string code = "")
    {
        // Only the last error is kept; HasError stays true once set, as nothing clears it.
        HasError = true;
        // Kind is required on Error, so every error built here carries a category, while Code
        // defaults to an empty string.
        Error = new PVError { Message = message, Code = code, Kind = kind };
    }
}

/// <summary>
/// Represents a warning that occurred during the PV business operation.
/// </summary>
public sealed class PVWarning
{
    /// <summary>
    /// Code indicating the type of warning that occurred, which can be used for programmatic identification and handling of warnings.
    /// </summary>
    public string? Code { get; init; }

    /// <summary>
    /// Descriptive message providing details about the warning condition, which can be used to inform users or log for debugging purposes.
    /// </summary>
    public string? Message { get; init; }
}

/// <summary>
/// Represents an error that occurred during the PV business operation.
/// </summary>
public sealed class PVError
{
    /// <summary>
    /// Kind of error, which helps in categorizing the error.
    /// </summary>
    public required ErrorKind Kind { get; init; }

    /// <summary>
    /// Code indicating the type of error that occurred, which can be used for programmatic identification and handling of errors.
    /// </summary>
    public string? Code { get; init; }

    /// <summary>
    /// Descriptive message providing details about the error condition, which can be used to inform users or log for debugging purposes.
    /// </summary>
    public string? Message { get; init; }
}
