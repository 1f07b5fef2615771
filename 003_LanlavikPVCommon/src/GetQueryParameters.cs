/*
 * Plain settable values that describe a query: table, column, node path, XML conditions, extra
 * conditions, ordering column and type, typed attributes and a row-number flag.
 */
using System.Collections.Generic;
using System.Data;

namespace Lanlavik.PV.Common
{
    public class GetQueryParameters
    {
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public string NodePath { get; set; }
        public XmlConditionCollection XmlConditions { get; set; }
        public List<string> MainQueryConditions { get; set; }
        public string OrderByColumnName { get; set; }
        public string OrderByColumnType { get; set; }
        public Dictionary<string,  SqlDbType> Attributes { get; set; }
        public bool GetRowNumber { get; set; }

    }
}
