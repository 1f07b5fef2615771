// Stand-in for Lanlavik.ServiceModel.CleanUpCriteriaType: the kind of key of the rows a clean-up deletes.
namespace Lanlavik.ServiceModel
{
    public enum CleanUpCriteriaType
    {
        Guid
    }
}
