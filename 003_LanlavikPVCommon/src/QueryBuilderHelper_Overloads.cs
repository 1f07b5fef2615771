using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common
{
    public partial class QueryBuilderHelper
    {
        /// <summary>Rows whose column is one of the values; a null list adds nothing, an empty one matches no row.</summary>
        public void WhereCondition(string tblName, string colName, IList<Guid> values)
        {
            WhereCondition(tblName, colName, values, false);
        }

        public void WhereCondition(string tblName, string colName, IList<int> values)
        {
            WhereCondition(tblName, colName, values, false);
        }

        public void WhereCondition(string tblName, string colName, IList<string> values)
        {
            WhereCondition(tblName, colName, values, false);
        }

        /// <summary>Inner join on one column, the right table taken in the given domain.</summary>
        public void InnerJoin(int indent, string leftTbl, string leftCol, string rightTbl, string rightCol, int? domainId)
        {
            Join(indent, QueryBuilderJoinTypes.Inner, leftTbl, leftCol, rightTbl, rightCol, null, domainId);
        }

        /// <summary>Left outer join on one column, the right table taken in the given domain.</summary>
        public void LeftOuterJoin(int indent, string leftTbl, string leftCol, string rightTbl, string rightCol, int? domainId)
        {
            Join(indent, QueryBuilderJoinTypes.LeftOuter, leftTbl, leftCol, rightTbl, rightCol, null, domainId);
        }

        public void InnerJoin(int indent, string leftTbl, string leftCol, string rightTbl, string rightCol, string rightAlias, int? domainId)
        {
            Join(indent, QueryBuilderJoinTypes.Inner, leftTbl, leftCol, rightTbl, rightCol, rightAlias, domainId);
        }

        /// <summary>Join on one column, in the domain of the left table.</summary>
        public void Join(int indent, QueryBuilderJoinTypes type, string leftTbl, string leftCol, string rightTbl, string rightCol)
        {
            Join(indent, type, leftTbl, leftCol, rightTbl, rightCol, null, null);
        }

        /// <summary>Join on one column, the right table taken in the given domain.</summary>
        public void Join(int indent, QueryBuilderJoinTypes type, string leftTbl, string leftCol, string rightTbl, string rightCol, int? domainId)
        {
            Join(indent, type, leftTbl, leftCol, rightTbl, rightCol, null, domainId);
        }

        /// <summary>Join on the columns paired by position, the right table taken in the given domain.</summary>
        public void Join(int indent, QueryBuilderJoinTypes type, string leftTbl, IEnumerable<string> leftCols, string rightTbl, IEnumerable<string> rightCols, int? domainId)
        {
            Join(indent, type, leftTbl, leftCols, rightTbl, rightCols, null, domainId);
        }
    }
}
