namespace Lanlavik.PV.Shared;

/// <summary>
/// One error or warning of an <see cref="ApiBusinessResult"/>, written as { code, message }.
/// </summary>
public sealed class ApiBusinessViolation
{
    public string Code { get; init; } = "";

    public string Message { get; init; } = "";
}
