using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Guidance
{
	/// <summary>
	/// Query builder for fetching reference points.
	/// This allow get reference points with specific spatial
	/// reference systems and specific map objects filters.
	/// </summary>
	public class ReferencePointQueryBuilder
	{
		private readonly QueryBuilderHelper _impl;

		/// <inheritdoc cref="QueryBuilderHelper.ParamsHandling"/>
		public QueryBuilderParamsHandling ParamsHandling
		{
			get { return _impl.ParamsHandling; }
			set { _impl.ParamsHandling = value; }
		}

		/// <summary>
		/// Criteria on <see cref="ReferencePointCollection.Id"/> property.
		/// If not null or empty fetched objects must have their <see cref="ReferencePointCollection.Id"/> listed.
		/// </summary>
		public IList<Guid> Ids { get; set; }

		/// <summary>
		/// Criteria on <see cref="ReferencePointCollection.FarmGroupId"/> property.
		/// If not null or empty fetched objects must have their <see cref="ReferencePointCollection.FarmGroupId"/> listed.
		/// </summary>
		public IList<Guid> FarmGroupIds { get; set; }

		/// <summary>
		/// Criteria on <see cref="ReferencePointCollection.MapObjectId"/> property.
		/// If not null or empty fetched objects must have their <see cref="ReferencePointCollection.MapObjectId"/> listed.
		/// </summary>
		public IList<Guid> MapObjectIds { get; set; }

		/// <summary>
		/// Used to set maximum number of records to get.
		/// -1 or a negative value to get all records.
		/// 0 to get no record.
		/// >0 for a specific record count.
		/// Default is -1.
		/// </summary>
		public int MaxRecord { get; set; }

		/// <summary>
		/// Used to set minimum <see cref="ReferencePointCollection.Id"/> to fetch.
		/// This negociate the SELECT TOP clause to fetch
		/// to only the records with a superior ID to the given ID.
		/// </summary>
		public Guid? MinId { get; set; }

		/// <summary>
		/// Used to set the minimum <see cref="ReferencePointCollection.MapObjectId"/> to fetch.
		/// This negociate the SELECT TOP clause to fetch
		/// to only the records with a superior ID to the given ID.
		/// </summary>
		public Guid? MinMapObjectId { get; set; }

		/// <summary>
		/// Define SELECT statement properties to be fetched from the database.
		/// If empty, all properties will be fetched.
		/// </summary>
		public QueriedExpressionCollection Fields { get; private set; }

		/// <summary>
		/// Used to specify field(s) used for table sorting.
		/// </summary>
		public QueriedExpressionCollection SortingFields { get; private set; }

		/// <inheritdoc cref="QueryBuilderHelper.KeywordsPrefix"/>
		public string KeywordsPrefix
		{
			get { return _impl.KeywordsPrefix; }
			set { _impl.KeywordsPrefix = value; }
		}

		/// <summary>
		/// Built query select clause.
		/// </summary>
		/// <returns>select part of the built query.</returns>
		public string Select { get; private set; }

		/// <summary>
		/// Built query from clause.
		/// </summary>
		/// <returns>from part of the built query.</returns>
		public string From { get; private set; }

		/// <summary>
		/// Built query where clause.
		/// </summary>
		/// <returns>where part of the built query.</returns>
		public string Where { get; private set; }

		/// <summary>
		/// Built query order by clause.
		/// </summary>
		/// <returns>order by part of the built query.</returns>
		public string OrderBy { get; private set; }

		/// <summary>
		/// Final built query.
		/// </summary>
		/// <returns>built query.</returns>
		public string Query
		{
			get
			{
				// Only meaningful after Build; before it, every part is null and the result is an
				// empty string.
				return Select + From + Where + OrderBy;
			}
		}

		/// <summary>
		/// Parameters contained in built query.
		/// </summary>
		public List<Microsoft.Data.SqlClient.SqlParameter> Params
		{
			get { return _impl.Params; }
		}

		/// <inheritdoc cref="QueryBuilderHelper.CopyParams"/>
		public void CopyParams(System.Collections.IList dst)
		{
			_impl.CopyParams(dst);
		}

		/// <summary>
		/// Instantiate a new query builder and initialize fields
		/// </summary>
		public ReferencePointQueryBuilder()
		{
			_impl = new QueryBuilderHelper();
			Fields = new QueriedExpressionCollection();
			SortingFields = new QueriedExpressionCollection();
			// -1 means no row limit, matching the MaxRecord contract; 0 would return no rows.
			MaxRecord = -1;
			MinId = null;
			MinMapObjectId = null;
		}

		/// <summary>
		/// Builds SQL query.
		/// </summary>
		public void Build()
		{
			// Reset first so parameters and buffer state from an earlier Build call do not leak
			// into this one; the builder can be reused after changing its criteria.
			_impl.Reset();

			BuildSelect();
			// Each clause is captured and the shared buffer cleared before the next is built, so
			// Select, From, Where and OrderBy each hold only their own text.
			Select = _impl.Sb.ToString();
			_impl.Sb.Clear();

			BuildFrom();
			From = _impl.Sb.ToString();
			_impl.Sb.Clear();

			BuildWhere();
			Where = _impl.Sb.ToString();
			_impl.Sb.Clear();

			BuildOrderBy();
			OrderBy = _impl.Sb.ToString();
			_impl.Sb.Clear();
		}

		private void BuildSelect()
		{
			_impl.SelectClause(Fields, MaxRecord);
		}

		private void BuildFrom()
		{
			_impl.FromClause("PV.ReferencePoint");

			// The map object join is added only when a field or sort references it, or when the
			// coordinate system join needs it as a stepping stone.
			if (NeedMapObjectJoin)
			{
				_impl.InnerJoin(2, "PV.ReferencePoint", $"{nameof(PV.Common.Guidance.ReferencePoint.MapObjectId)}", "PV.MapObject", "Id");
				// The coordinate system table is reached through map objects, so this join is
				// nested inside the map object one and never added alone.
				if (NeedSpatialReferenceSystemJoin)
				{
					_impl.MapObjectToSrsJoin(3);
				}
			}
		}

		private void BuildWhere()
		{
			_impl.WhereClause("PV.ReferencePoint");

			// Min filters are passed as nullable values; the nulls set by the constructor are
			// expected to produce no condition.
			_impl.WhereCondition("PV.ReferencePoint", $"{nameof(PV.Common.Guidance.ReferencePoint.Id)}", MinId, QueryBuilderCompOperators.Superior, "@MinId");
			_impl.WhereCondition("PV.ReferencePoint", $"{nameof(PV.Common.Guidance.ReferencePoint.MapObjectId)}", MinMapObjectId, QueryBuilderCompOperators.Superior, "@MinMapObjectId");

			// List criteria follow the documented rule that a null or empty list applies no
			// filter, so an empty Ids list returns everything rather than nothing.
			_impl.WhereCondition("PV.ReferencePoint", $"{nameof(PV.Common.Guidance.ReferencePoint.Id)}", Ids, false);
			_impl.WhereCondition("PV.ReferencePoint", $"{nameof(PV.Common.Guidance.ReferencePoint.FarmGroupId)}", FarmGroupIds, false);
			_impl.WhereCondition("PV.ReferencePoint", $"{nameof(PV.Common.Guidance.ReferencePoint.MapObjectId)}", MapObjectIds, false);
		}

		private void BuildOrderBy()
		{
			_impl.OrderByClause(SortingFields);
		}

		private bool NeedTable(string tableName)
		{
			// A table counts as needed if it appears in either the selected fields or the sorting
			// fields, since an ORDER BY on a joined column also requires the join.
			return Fields.IsTableUsed(tableName) || SortingFields.IsTableUsed(tableName);
		}

		[ExcludeFromCodeCoverage]
		private bool NeedMapObjectJoin
		{
			// Requiring the coordinate system table forces this join too, keeping the two-step
			// join chain intact.
			get => NeedTable("PV.MapObject") || NeedSpatialReferenceSystemJoin;
		}

		[ExcludeFromCodeCoverage]
		private bool NeedSpatialReferenceSystemJoin
		{
			get => NeedTable("PV_System.SpatialReferenceSystem");
		}
	}
}
