// Stand-in for Lanlavik.ServiceModel.CleanUpAttribute: a table of deleted rows a synchronisation service empties, by
// its key column and the kind of key, optionally only of the rows the synchronisation imported.
using System;

namespace Lanlavik.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CleanUpAttribute : Attribute
    {
        public CleanUpAttribute(string tableName, string keyColumn, CleanUpCriteriaType criteriaType)
            : this(tableName, keyColumn, criteriaType, CleanUpParameter.None)
        {
        }

        public CleanUpAttribute(string tableName, string keyColumn, CleanUpCriteriaType criteriaType, CleanUpParameter parameter)
        {
            TableName = tableName;
            KeyColumn = keyColumn;
            CriteriaType = criteriaType;
            Parameter = parameter;
        }

        public string TableName { get; }

        public string KeyColumn { get; }

        public CleanUpCriteriaType CriteriaType { get; }

        public CleanUpParameter Parameter { get; }
    }
}
