/*
 * Writes JOIN lines into the builder's shared text, one line per call. Every overload funnels into
 * the ten-argument Join. That method indents by the Indent property plus the given extra levels,
 * then writes the join keyword, the right table, an optional alias and an optional table hint, and
 * then an ON clause. The ON clause always opens with a DomainId condition, chosen by which domain
 * ids are set, and adds one equality per paired column. The shorter overloads only fill defaults:
 * no hint, no domain id, no alias, or a single column per side.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Common
{
    public partial class QueryBuilderHelper
    {
        /// <summary>
        /// Example: with Indent 0, InnerJoin(1, "A", "X", "B", "Y") reaches here with no alias,
        /// domain id or hint and writes "  INNER JOIN B ON (A.DomainId = B.DomainId AND A.X = B.Y)"
        /// plus a line break. When rightAlias is set, it replaces rightTbl as the right-hand
        /// qualifier throughout the ON clause, while the left side is always qualified by leftTbl.
        /// </summary>
        public void Join(int indent, QueryBuilderJoinTypes type, string leftTbl, IEnumerable<string> leftCols, string rightTbl, IEnumerable<string> rightCols, string rightAlias, int? domainId, TableHint rightTblHint, int? secondDomainId = null)
        {
            AppendIndent(Indent + indent);
            // GetJoin throws NotImplementedException for any join kind other than Inner and
            // LeftOuter, and by then the indent has already been written.
            Append("{0} {1} ", GetJoin(type), rightTbl);
            if (rightAlias != null)
                Append("{0} ", rightAlias);
            if (rightTblHint != null)
                Append("{0} ", rightTblHint.GetSql());
            Append("ON (");
            // When both domain ids are given, the right table may match either the Lanlavik domain
            // or the current domain. The two passed values are not written, only whether they are
            // set.
            if (domainId.HasValue && secondDomainId.HasValue)
                Append("{0}.DomainId IN ({1}, {2})", rightAlias ?? rightTbl, SqlQueryService.GetLanlavikDomainId(), SqlQueryService.GetCurrentDomainId());
            else if (!domainId.HasValue)
                Append("{0}.DomainId = {1}.DomainId", leftTbl, rightAlias ?? rightTbl);
            else
                Append("{1}.DomainId = {0}", domainId.Value, rightAlias ?? rightTbl);
            // Columns are paired by position. The Zip comes from Lanlavik.IC.Common.Linq, and a
            // Key/Value pair is read from each element.
            foreach (var pair in leftCols.Zip(rightCols))
                Append(" AND {0}.{1} = {2}.{3}", leftTbl, pair.Key, rightAlias ?? rightTbl, pair.Value);
            // The closing parenthesis ends the line, so the next clause or join starts on a fresh
            // line.
            AppendLine(")");
        }

        /// <summary>
        /// Same as the full Join with no table hint and no second domain id.
        /// </summary>
        public void Join(int indent, QueryBuilderJoinTypes type, string leftTbl, IEnumerable<string> leftCols, string rightTbl, IEnumerable<string> rightCols, string rightAlias, int? domainId)
        {
            Join(indent, type, leftTbl, leftCols, rightTbl, rightCols, rightAlias, domainId, null);
        }

        public void Join(int indent, QueryBuilderJoinTypes type, string leftTbl, string leftCol, string rightTbl, string rightCol, string rightAlias, int? domainId)
        {
            Join(indent, type, leftTbl, leftCol.Yield(), rightTbl, rightCol.Yield(), rightAlias, domainId);
        }

        /// <summary>
        /// No domain id, so the ON clause joins the two tables' DomainId columns.
        /// </summary>
        public void Join(int indent, QueryBuilderJoinTypes type, string leftTbl, IEnumerable<string> leftCols, string rightTbl, IEnumerable<string> rightCols, string rightAlias)
        {
            Join(indent, type, leftTbl, leftCols, rightTbl, rightCols, rightAlias, null);
        }

        /// <summary>
        /// No alias either, so the right table name qualifies its columns in the ON clause.
        /// </summary>
        public void Join(int indent, QueryBuilderJoinTypes type, string leftTbl, IEnumerable<string> leftCols, string rightTbl, IEnumerable<string> rightCols)
        {
            Join(indent, type, leftTbl, leftCols, rightTbl, rightCols, null, null);
        }

        public void InnerJoin(int indent, string leftTbl, string leftCol, string rightTbl, string rightCol)
        {
            Join(indent, QueryBuilderJoinTypes.Inner, leftTbl, leftCol.Yield(), rightTbl, rightCol.Yield());
        }

        public void InnerJoin(int indent, string leftTbl, string leftCol, string rightTbl, string rightCol, string rightAlias)
        {
            Join(indent, QueryBuilderJoinTypes.Inner, leftTbl, leftCol.Yield(), rightTbl, rightCol.Yield(), rightAlias);
        }

        public void InnerJoin(int indent, string leftTbl, string leftCol, string rightTbl, string rightCol, TableHintCollection tblHints)
        {
            // The hint is looked up in tblHints by the right table's name, and no alias or domain
            // id is used.
            Join(indent, QueryBuilderJoinTypes.Inner, leftTbl, leftCol.Yield(), rightTbl, rightCol.Yield(), null, null, tblHints.Get(rightTbl));
        }

        public void InnerJoin(int indent, string leftTbl, string leftCol, string rightTbl, string rightCol, string rightAlias, int? domainId, TableHint rightTblHint)
        {
            Join(indent, QueryBuilderJoinTypes.Inner, leftTbl, leftCol.Yield(), rightTbl, rightCol.Yield(), rightAlias, domainId, rightTblHint);
        }

        public void LeftOuterJoin(int indent, string leftTbl, string leftCol, string rightTbl, string rightCol)
        {
            Join(indent, QueryBuilderJoinTypes.LeftOuter, leftTbl, leftCol.Yield(), rightTbl, rightCol.Yield());
        }

        public void LeftOuterJoin(int indent, string leftTbl, string leftCol, string rightTbl, string rightCol, string rightAlias)
        {
            Join(indent, QueryBuilderJoinTypes.LeftOuter, leftTbl, leftCol.Yield(), rightTbl, rightCol.Yield(), rightAlias);
        }

        public void LeftOuterJoin(int indent, string leftTbl, string leftCol, string rightTbl, string rightCol, string rightAlias, int? domainId)
        {
            Join(indent, QueryBuilderJoinTypes.LeftOuter, leftTbl, leftCol.Yield(), rightTbl, rightCol.Yield(), rightAlias, domainId);
        }

        public void LeftOuterJoin(int indent, string leftTbl, string leftCol, string rightTbl, string rightCol, string rightAlias, int? domainId, int? secondDomainId)
        {
            Join(indent, QueryBuilderJoinTypes.LeftOuter, leftTbl, leftCol.Yield(), rightTbl, rightCol.Yield(), rightAlias, domainId, null, secondDomainId);
        }
        
        /// <summary>
        /// The spatial reference system table is always filtered on the Lanlavik domain, not the
        /// current one.
        /// </summary>
        public void MapObjectToSrsLeftOuterJoin(int indent)
        {
            Join(indent, QueryBuilderJoinTypes.LeftOuter, "PV.MapObject", "SpatialReferenceSystemId", "PV_System.SpatialReferenceSystem", "Id", null, SqlQueryService.GetLanlavikDomainId());
        }

        /// <summary>
        /// Inner form of the join above with the same fixed domain filter, so map object rows
        /// without a matching reference system row in that domain are dropped rather than kept with
        /// nulls.
        /// </summary>
        public void MapObjectToSrsJoin(int indent)
        {
            Join(indent, QueryBuilderJoinTypes.Inner, "PV.MapObject", "SpatialReferenceSystemId", "PV_System.SpatialReferenceSystem", "Id", null, SqlQueryService.GetLanlavikDomainId());
        }

        /// <summary>The JOIN line of a join of several columns, at no indent, as the stock query builder names its arguments.</summary>
        public void Join(QueryBuilderJoinTypes joinType, string leftTableName, IEnumerable<string> leftColNames, string rightTableName, IEnumerable<string> rightColNames)
        {
            // Zero extra levels, so only the Indent property sets this line's indent.
            Join(0, joinType, leftTableName, leftColNames, rightTableName, rightColNames);
        }

        /// <summary>An inner JOIN line at no indent (the supply entry query builder's form).</summary>
        public void InnerJoin(JoinType joinType, string leftTbl, string leftCol, string rightTbl, string rightCol)
        {
            InnerJoin(0, leftTbl, leftCol, rightTbl, rightCol);
        }

        /// <summary>A JOIN line at no indent whose kind the guidance query builders give as a queried expression's join type.</summary>
        public void InnerJoin(QueriedExpression.EJoinTypes joinType, string leftTbl, string leftCol, string rightTbl, string rightCol)
        {
            Join(0, ToJoinType(joinType), leftTbl, leftCol, rightTbl, rightCol);
        }

        /// <summary>The spatial reference system join of the map object at no indent, of the given kind.</summary>
        public void MapObjectToSrsJoin(QueriedExpression.EJoinTypes joinType)
        {
            // Same join as MapObjectToSrsJoin(int) at zero extra indent, with the kind mapped
            // through ToJoinType.
            Join(0, ToJoinType(joinType), "PV.MapObject", "SpatialReferenceSystemId", "PV_System.SpatialReferenceSystem", "Id", null, SqlQueryService.GetLanlavikDomainId());
        }

        /// <summary>
        /// LEFT maps to LeftOuter, and every other value maps to Inner.
        /// </summary>
        static QueryBuilderJoinTypes ToJoinType(QueriedExpression.EJoinTypes joinType)
        {
            return joinType == QueriedExpression.EJoinTypes.LEFT ? QueryBuilderJoinTypes.LeftOuter : QueryBuilderJoinTypes.Inner;
        }
    }
}
