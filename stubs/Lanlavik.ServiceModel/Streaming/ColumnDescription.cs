// Stand-in for the maker's framework class Lanlavik.ServiceModel.Streaming.ColumnDescription: the name and type of one column
// of a data container.
namespace Lanlavik.ServiceModel.Streaming
{
    public class ColumnDescription
    {
        public ColumnDescription(string columnName, ColumnType columnType)
        {
            ColumnName = columnName;
            ColumnType = columnType;
        }

        public string ColumnName { get; }

        public ColumnType ColumnType { get; }
    }
}
