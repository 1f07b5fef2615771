namespace Lanlavik.PV.Common.SqlParsing
{
    // Visitor of the kinds of tables a FROM clause holds
    public interface ITableVisitor
    {
        void Table(Table tbl);
        void ValuesTable(ValuesTable tbl);
        void SubqueryTable(SubqueryTable tbl);
        void VariableTable(VariableTable tbl);
    }
}
