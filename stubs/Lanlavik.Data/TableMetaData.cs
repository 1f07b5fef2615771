// Stand-in for the maker's framework class Lanlavik.Data.TableMetaData: the table an entity is stored in and its primary
// key columns, read from the entity's type. The stand-in follows the naming the PV tables keep: table PV.<type name>,
// key the properties marked [Key] in their order, or Id when none is.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lanlavik.Data
{
    public sealed class TableMetaData
    {
        private TableMetaData(string tableName, IReadOnlyList<PrimaryKeyDefinition> primaryKeyDefinitions)
        {
            TableName = tableName;
            PrimaryKeyDefinitions = primaryKeyDefinitions;
        }

        /// <summary>The table, with its schema (PV.Document).</summary>
        public string TableName { get; }

        /// <summary>The columns of the primary key, in their order.</summary>
        public IReadOnlyList<PrimaryKeyDefinition> PrimaryKeyDefinitions { get; }

        public static TableMetaData Create<TEntity>() => Create(typeof(TEntity));

        public static TableMetaData Create(Type entityType)
        {
            if (entityType == null)
                throw new ArgumentNullException(nameof(entityType));

            List<PrimaryKeyDefinition> keys = entityType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetCustomAttribute<KeyAttribute>() != null)
                .OrderBy(p => p.MetadataToken)
                .Select(p => new PrimaryKeyDefinition(p.Name))
                .ToList();
            if (keys.Count == 0)
                keys.Add(new PrimaryKeyDefinition("Id"));

            return new TableMetaData("PV." + entityType.Name, keys);
        }

        /// <summary>A column of a primary key.</summary>
        public sealed class PrimaryKeyDefinition
        {
            public PrimaryKeyDefinition(string dataBaseFieldName)
            {
                DataBaseFieldName = dataBaseFieldName;
            }

            /// <summary>The column's name in the table.</summary>
            public string DataBaseFieldName { get; }
        }
    }
}
