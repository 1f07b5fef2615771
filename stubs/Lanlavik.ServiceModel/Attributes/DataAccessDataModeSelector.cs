// Stand-in for Lanlavik.ServiceModel.DataAccessDataModeSelector: the data modes a service can work in.
namespace Lanlavik.ServiceModel
{
    public enum DataAccessDataModeSelector
    {
        /// <summary>The database of the basic concepts (farms, plots, map objects).</summary>
        BasicConcept
    }
}
