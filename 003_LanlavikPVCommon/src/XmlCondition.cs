/*
 * Holds one condition as a node type, column, relational operator and value.
 */
namespace Lanlavik.PV.Common
{
    public class XmlCondition
    {
        public string NodeType { get; set; }
        public string ColumnName { get; set; }
        public RelationalOperator RelationalOperator { get; set; }
        public string Value { get; set; }
    }
}
