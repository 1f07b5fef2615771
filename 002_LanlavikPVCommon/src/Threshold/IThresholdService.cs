using Lanlavik.Data;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Common.Threshold
{
    /// <summary>Reads the thresholds (limits of loads and counts) of the domain, of the product or of the user.</summary>
    public interface IThresholdService
    {
        BusinessResult<Threshold> GetThreshold(ThresholdConcept thresholdConcept);

        BusinessResult<int> GetThresholdValue(ThresholdConcept thresholdConcept);

        BusinessResult<ThresholdCollection> GetThresholds(ConfigurationType configurationType);

        BusinessResult<Threshold> LoadThreshold(ThresholdConcept? thresholdConcept, ConfigurationType configurationType, bool isUserData);
    }
}
