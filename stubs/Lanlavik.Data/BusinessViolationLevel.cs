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
        BlockingAndModal
    }
}
