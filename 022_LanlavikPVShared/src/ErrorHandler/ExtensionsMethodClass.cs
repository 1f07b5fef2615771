/*
 * Escalates warnings into business errors, keeping each code and message; the list overload
 * returns an array in the same order.
 */
namespace Lanlavik.PV.Shared.ErrorHandler;

public static class ExtensionsMethodClass
{
    public static Error ToBusinessError(this Warning warning) => Error.Business(warning.Code, warning.Message);
    
    public static Error[] ToBusinessError(this List<Warning> warnings) => [.. warnings.Select(warning => warning.ToBusinessError())];
    
}
