// Stand-in for the maker's framework enum Lanlavik.ServiceModel.Streaming.DataContainerVersion: the layout a data container
// is written in.
namespace Lanlavik.ServiceModel.Streaming
{
    public enum DataContainerVersion
    {
        /// <summary>The first (and only) layout: columns, then rows.</summary>
        Version1 = 1,

        /// <summary>The newest layout.</summary>
        Latest = Version1
    }
}
