namespace Lanlavik.PV.Common.Diagnosis
{
    /// <summary>How a call of the specification diagnosis service went.</summary>
    public enum SpecificationAPIResult
    {
        /// <summary>No service is set up: nothing was sent.</summary>
        ServiceHasNoSettings = 0,
        /// <summary>No plot to diagnose: nothing was sent.</summary>
        NowReadyToWork = 1,
        /// <summary>The service answered and found nothing to report.</summary>
        ServiceExecutedSuccessfully = 2,
        /// <summary>The service made diagnoses, each with its page.</summary>
        DiagnosesCreated = 3,
        /// <summary>The service did not answer, or answered with an error.</summary>
        APIHasError = 4,
        // The states the action screen gives an action and each of its plots (its alert icon and tooltip).
        /// <summary>The service answered with a specification violation (a known code with its page).</summary>
        Ok = 5,
        /// <summary>No diagnosis for the plot (the service is off, simulated, or the plot is outside any specification).</summary>
        NotAvailablePlot = 6,
        /// <summary>The service answered and found no violation.</summary>
        SpecificationOk = 7,
        /// <summary>The call to the service failed.</summary>
        NotAvailable = 8,
        /// <summary>Shown as an alert (its icon and tooltip).</summary>
        Alert = 9,
        /// <summary>Shown as compliant (its icon).</summary>
        Compliant = 10,
        /// <summary>Shown as a problem of the service (its icon and tooltip).</summary>
        APIProblem = 11,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        Error = 12,
        NoSettings = 13,
        OK = 14,
        TooManyRequests = 15,
        Unauthorized = 16,
        // The plot screen's names of the diagnosis manager's answers: diagnoses made (the results to show), the service
        // unavailable (an error from it), no settings to call it with.
        Success = DiagnosesCreated,
        ApiUnavailable = APIHasError,
        NullParameter = ServiceHasNoSettings
    }
}
