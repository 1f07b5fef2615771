// Stand-in for Lanlavik.ServiceModel.TableAttribute: the table a synchronisation service reads, and its key column.
using System;

namespace Lanlavik.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TableAttribute : Attribute
    {
        public TableAttribute(string tableName, string keyColumn)
        {
            TableName = tableName;
            KeyColumn = keyColumn;
        }

        public string TableName { get; }

        public string KeyColumn { get; }
    }
}
