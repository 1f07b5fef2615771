// Stand-in for the maker's framework class Lanlavik.ServiceModel.Streaming.DataContainerHelper: the column descriptions of a
// reader, and the copy of a reader's current row into a data container's row.
using System;
using System.Collections.Generic;
using System.Data;

namespace Lanlavik.ServiceModel.Streaming
{
    public static class DataContainerHelper
    {
        /// <summary>
        /// Gives the column descriptions of the reader (those passed in when there are some, else one a column of the reader,
        /// by its name and type) and the reader to read the rows with, over those columns.
        /// </summary>
        public static IDataReader ColumnDescriptionDataContainer(IList<ColumnDescription>? columns, IDataReader reader, out IList<ColumnDescription> columnDescriptions)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));
            if (columns == null)
            {
                columns = new List<ColumnDescription>();
                for (int index = 0; index < reader.FieldCount; index++)
                    columns.Add(new ColumnDescription(reader.GetName(index), ToColumnType(reader.GetFieldType(index))));
            }
            columnDescriptions = columns;
            return reader;
        }

        /// <summary>Copies the first count values of the reader's current row into the container's row, from column offset on.</summary>
        public static void CopyColumnToCount(DataContainer container, int count, IDataReader reader, int offset)
        {
            for (int index = 0; index < count; index++)
                container[offset + index] = reader.GetValue(index);
        }

        /// <summary>
        /// As CopyColumnToCount, leaving out the reader's columns whose ordinals are in deleted: the next ones move up in
        /// the container's row.
        /// </summary>
        public static void CopyColumnToCountWithDeleted(DataContainer container, int count, IDataReader reader, int offset, IList<int> deleted)
        {
            int target = offset;
            for (int index = 0; index < count; index++)
            {
                if (deleted.Contains(index))
                    continue;
                container[target++] = reader.GetValue(index);
            }
        }

        private static ColumnType ToColumnType(Type type)
        {
            if (type == typeof(string)) return ColumnType.String;
            if (type == typeof(Guid)) return ColumnType.UniqueIdentifier;
            if (type == typeof(int)) return ColumnType.Int32;
            if (type == typeof(decimal)) return ColumnType.Decimal;
            if (type == typeof(double)) return ColumnType.Double;
            if (type == typeof(byte[])) return ColumnType.ByteArray;
            return ColumnType.Object;
        }
    }
}
