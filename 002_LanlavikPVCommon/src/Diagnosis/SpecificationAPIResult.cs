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
        APIHasError = 4
    }
}
