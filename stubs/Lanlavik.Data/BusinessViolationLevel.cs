// Stand-in for the maker's framework enum Lanlavik.Data.BusinessViolationLevel.
namespace Lanlavik.Data
{
    public enum BusinessViolationLevel
    {
        Error,
        Warning,
        Fatal,
        None,
        Blocking,
        ERROR,
        ModifyInput,
        MustCorrect,
        Standard,
        TechnicalError,
        CRITICAL,
        WarningOnly = 11,
        ErrorInRule = 12,
        NotBlocking = 13,
        ReturnToClient = 14,
        Alert = 15,
        CantValue = 16,
        BlockingSave = 17,
        Critical = 18,
        Info = 19
    }
}
