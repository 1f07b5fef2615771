// Stand-in for Lanlavik.ServiceModel.CleanUpParameter: which rows a clean-up deletes.
namespace Lanlavik.ServiceModel
{
    public enum CleanUpParameter
    {
        /// <summary>All the rows.</summary>
        None,

        /// <summary>Only the rows the synchronisation imported.</summary>
        DeleteJustSyncImported
    }
}
