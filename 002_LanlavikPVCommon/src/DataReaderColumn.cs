using System;

namespace Lanlavik.PV.Common
{
    /// <summary>A column of a data reader built by the product: its name and its type.</summary>
    public class DataReaderColumn
    {
        public DataReaderColumn(string name, Type colType)
        {
            Name = name;
            ColType = colType;
        }

        public string Name { get; }

        public Type ColType { get; }
    }
}
