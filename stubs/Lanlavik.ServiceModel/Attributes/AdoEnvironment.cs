// Stand-in for Lanlavik.ServiceModel.AdoEnvironment: the environments a connection is opened on.
namespace Lanlavik.ServiceModel
{
    public enum AdoEnvironment
    {
        /// <summary>The farm's database.</summary>
        Farm
    }
}
