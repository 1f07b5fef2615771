/*
 * Appends another warning list onto this one in place; a null list to append is ignored.
 */
namespace Lanlavik.PV.Shared.ErrorHandler;

public static class WarningExtensions
{
    public static void Append(this List<Warning> warnings, List<Warning>? warningToAppend)
    {
        if (warningToAppend == null) return;

        warnings.AddRange(warningToAppend);
    }
}
