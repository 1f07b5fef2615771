/*
 * Holds a sub-query's table name, key and data-key labels.
 */
namespace Lanlavik.PV.Engine.DataAccess
{
    internal struct SubQueryLabels
    {
        public string TableName;
        public string TableKey;
        public string TableDataKey;
    }
}
