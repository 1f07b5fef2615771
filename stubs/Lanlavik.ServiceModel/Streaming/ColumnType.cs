// Stand-in for the maker's framework enum Lanlavik.ServiceModel.Streaming.ColumnType: the type of a column a data container
// is described with.
namespace Lanlavik.ServiceModel.Streaming
{
    public enum ColumnType
    {
        String,
        UniqueIdentifier,
        Int32,
        Decimal,
        Double,
        ByteArray,
        Object
    }
}
