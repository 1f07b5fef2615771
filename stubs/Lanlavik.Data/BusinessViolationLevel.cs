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
        BlockingAndModal,
        WarningOnly = 13,
        ErrorInRule = 14,
        NotBlocking = 15,
        ReturnToClient = 16,
        Alert = 17,
        CantValue = 18,
        BlockingSave = 19,
        Critical = 20,
        Info = 21,
        UserError = 22,
        /// <summary>A warning of middle weight (shown, does not fail the result).</summary>
        WarningMedium = 23,
        /// <summary>A notice (shown, does not fail the result).</summary>
        Notification = 24,
        /// <summary>A plain notice set on an entity or a property (shown, does not fail the result).</summary>
        Normal = 25,
        /// <summary>A severe error (fails the result).</summary>
        severe = 26,
        /// <summary>An information (shown, does not fail the result).</summary>
        Information = 27,
        /// <summary>The lower-case name of <see cref="Error"/>.</summary>
        error = Error,
        /// <summary>A violation detected (an error: fails the result).</summary>
        Detected = Error,
        BlockingError = Error,
        ELEVEL_ERROR = Error,
        Major = Error,
        Serious = Error,
        Validation = Error,
        /// <summary>An entity whose use forbids the change (an error: fails the result).</summary>
        Denied = Error,
        /// <summary>An error that stops the save (fails the result).</summary>
        Stop = Error,
        /// <summary>A violation of high level (an error: fails the result).</summary>
        High = Error,
        /// <summary>The first level: the errors.</summary>
        Level_1 = Error,
        /// <summary>The other name of <see cref="NotBlocking"/>.</summary>
        NonBlocking = NotBlocking,

        JustWarn = WarningOnly,
        /// <summary>The cadastral plot and islet DALs' names of an error (fails the result).</summary>
        Violation = Error,
        MajorError = Error,
        /// <summary>The plot services' names: a critical error (a parcels generation made twice), an update that found no
        /// row (an error), an alert shown when the user validates.</summary>
        Critic = Error,
        Update = Error,
        AlertOnValidate = Alert,
        Message = Information,
        // The import's names: a rule's violation, a strong (blocking) one, an alarm.
        Rule = ErrorInRule,
        Strong = Error,
        Alarm = Alert,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        RequireUserValidate = 28,
        /// <summary>The planted grape view's name: a value that keeps the view from being saved (a blocking error).</summary>
        ViewMustNotSaved = BlockingSave,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        FunctionalError = 29,
        /// <summary>The plot screen's names of an error (fails the result).</summary>
        Full = Error,
        HardError = Error
    }
}
