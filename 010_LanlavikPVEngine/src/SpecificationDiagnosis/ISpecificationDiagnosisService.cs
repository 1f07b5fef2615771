using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Engine.SpecificationDiagnosis
{
    /// <summary>
    /// Contract of the specification diagnosis service.
    /// </summary>
    public interface ISpecificationDiagnosisService
    {
        BusinessResult<bool> TestCredentials(SpecificationDiagnosisSettings settings);
    }
}
