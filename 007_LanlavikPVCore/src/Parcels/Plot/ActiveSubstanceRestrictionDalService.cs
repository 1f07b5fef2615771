using System;

using System.Collections.Generic;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
 
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Service de gestion des données concernant la restriction de substance active.
    /// </summary>
    public static class ActiveSubstanceRestrictionDalService
    {
        #region Public Methods

        /// <summary>
        /// Inserts each restriction group and then its active-substance links, all in one session,
        /// so a failure in either pass leaves nothing committed because Complete is never called.
        /// </summary>
        public static BusinessResult Add(ActiveSubstanceRestrictionCollection activeSubstanceRestrictions, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(activeSubstanceRestrictions, "activeSubstanceRestrictions");

            BusinessResult result = new BusinessResult();

            const string queryInsertActiveSubstanceRestrictionGroup = @" INSERT INTO PV.RestrictionActiveSubstanceGroup (Id, SpecificationId, CropId, DomainId)
                                VALUES (@RestrictionActiveSubstanceGroupId, @SpecificationId, @CropId, @DomainId) ; ";

            const string queryInsertActiveSubstanceRestrictionGroup_ActiveSubstance = @"    INSERT INTO PV.RestrictionActiveSubstanceGroup_ActiveSubstance (RestrictionActiveSubstanceGroupId, ActiveSubstanceId, DomainId)
                                                                                    VALUES (@RestrictionActiveSubstanceGroupId, @ActiveSubstanceId, @DomainId) ; ";

            using (DataAccessSession<SQLDataHandlerActiveSubstanceRestriction> session =
                                                    new DataAccessSession<SQLDataHandlerActiveSubstanceRestriction>(connect, result))
            {
                foreach (var item in activeSubstanceRestrictions)
                {
                    // Null items and items with an empty CropId are skipped here, and the second
                    // loop skips them too, so no link row is written without its group row.
                    if ((item != null) && (item.CropId != Guid.Empty))
                    {
                        using (DataAccessCommand cmd = session.CreateSqlCommand(queryInsertActiveSubstanceRestrictionGroup))
                        {
                            // The whole collection is handed to the exception handler, not the
                            // single item, so an error report refers to every restriction in the
                            // call.
                            session.ExceptionHandler.Items = activeSubstanceRestrictions;
                            cmd.SetParam("@RestrictionActiveSubstanceGroupId", item.Id);
                            cmd.SetParam("@SpecificationId", item.SpecificationId);
                            cmd.SetParam("@CropId", item.CropId);
                            cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                // Stops before the link inserts once a group insert has failed, because each link
                // row points at a group Id written by the first pass.
                if (!result.IsSuccess)
                {
                    return result;
                }

                // This pass skips the same items as the first one, so links are written only for
                // groups that were inserted.
                foreach (var item in activeSubstanceRestrictions)
                {
                    if ((item != null) && (item.CropId != Guid.Empty) && (item.ActiveSubstanceIds != null))
                    {
                        // Duplicate ids in ActiveSubstanceIds give one insert per occurrence, and
                        // what the table does with the repeat is left to its own keys.
                        foreach (var activeSubstanceId in item.ActiveSubstanceIds)
                        {
                            using (DataAccessCommand cmd = session.CreateSqlCommand(queryInsertActiveSubstanceRestrictionGroup_ActiveSubstance))
                            {
                                session.ExceptionHandler.Items = activeSubstanceRestrictions;
                                cmd.SetParam("@RestrictionActiveSubstanceGroupId", item.Id);
                                cmd.SetParam("@ActiveSubstanceId", activeSubstanceId);
                                cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Removes the restriction groups of every listed specification in the current domain, link
        /// rows first and then the groups. An empty set matches no rows and deletes nothing.
        /// </summary>
        public static BusinessResult DeleteFromSpecificationIds(HashSet<Guid> specificationIds, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(specificationIds, "specificationIds");

            BusinessResult result = new BusinessResult();

            // The link rows are deleted through a join on the group table in the same batch,
            // before the groups themselves, because each link is reached only through its group's
            // SpecificationId. Deleting the groups first would leave the links with no way to be
            // found.
            const string query = @"   DELETE PV.RestrictionActiveSubstanceGroup_ActiveSubstance 
                                        FROM PV.RestrictionActiveSubstanceGroup 
                                            INNER JOIN PV.RestrictionActiveSubstanceGroup_ActiveSubstance ON (PV.RestrictionActiveSubstanceGroup_ActiveSubstance.DomainId = PV.RestrictionActiveSubstanceGroup.DomainId AND PV.RestrictionActiveSubstanceGroup_ActiveSubstance.RestrictionActiveSubstanceGroupId = PV.RestrictionActiveSubstanceGroup.Id)
                                        WHERE PV.RestrictionActiveSubstanceGroup.DomainId = @DomainId AND PV.RestrictionActiveSubstanceGroup.SpecificationId IN (SELECT Id FROM @Ids);

                                    DELETE PV.RestrictionActiveSubstanceGroup WHERE DomainId = @DomainId AND SpecificationId IN (SELECT Id FROM @Ids);";

            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The ids travel as a single table-valued parameter read by both statements,
                    // so the set size does not change the SQL text.
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", specificationIds));
                    cmd.ExecuteNonQuery();
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }

        /// <summary>
        /// Loads restrictions with their active-substance ids. The query returns one row per group
        /// and substance pair, and the rows are folded back into one ActiveSubstanceRestriction per
        /// group Id.
        /// </summary>
        public static BusinessResult<ActiveSubstanceRestrictionCollection> Load(ActiveSubstanceRestrictionFilter filter, ConnectBase connect)
        {
            ParameterHelper.CheckNullParameter(filter, "filter");

            // A SpecificationId is required only at the PerSpecification level. At other levels
            // SetFilter leaves it empty, and the WHERE clause then gets Guid.Empty.
            if (filter.LoadingLevel == LoadingLevel.PerSpecification)
            {
                ParameterHelper.CheckNullParameter(filter.SpecificationId, "filter.SpecificationId");
            }

            BusinessResult<ActiveSubstanceRestrictionCollection> result = new BusinessResult<ActiveSubstanceRestrictionCollection>();

            ActiveSubstanceRestrictionQueryBuilder qb = new ActiveSubstanceRestrictionQueryBuilder();

            qb.Fields.Set(new string[] {
                                                        "PV.RestrictionActiveSubstanceGroup.Id",
                                                        "PV.RestrictionActiveSubstanceGroup.SpecificationId",
                                                        "PV.RestrictionActiveSubstanceGroup.CropId",
                                                        "PV.RestrictionActiveSubstanceGroup_ActiveSubstance.ActiveSubstanceId" });

            // Sorting on group Id keeps the rows of one group together, and sorting on
            // ActiveSubstanceId keeps each group's ids in ascending order.
            qb.SortingFields.Set(new string[] {
                                                                        "PV.RestrictionActiveSubstanceGroup.Id",
                                                                        "PV.RestrictionActiveSubstanceGroup_ActiveSubstance.ActiveSubstanceId" });
            

            ActiveSubstanceRestrictionQueryBuilder.SetFilter(qb, filter);

            qb.Build();

            using (DataAccessSession<SqlDataExceptionHandlerSpecification> session = new DataAccessSession<SqlDataExceptionHandlerSpecification>(connect, result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(qb.Query))
                {
                    qb.CopyParams(cmd.Parameters);

                    result.Value = new ActiveSubstanceRestrictionCollection();

                    using (DataAccessReaderResult activeSubstanceRestrictionDataReader = cmd.ExecuteReader())
                    {
                        while (activeSubstanceRestrictionDataReader.Read())
                        {
                            // Exists and Find scan the whole list on every row, so the cost grows
                            // with rows times groups. For example, 3 rows for group A and 2 for
                            // group B give 2 restrictions holding 3 and 2 ids.
                            if (!result.Value.Exists(x =>x.Id.Equals(SqlQueryService.GetGuidFromDataReader(activeSubstanceRestrictionDataReader, "Id"))))
                            {
                                ActiveSubstanceRestriction activeSubstanceRestriction = new ActiveSubstanceRestriction();
                                activeSubstanceRestriction.Id = SqlQueryService.GetGuidFromDataReader(activeSubstanceRestrictionDataReader, "Id");
                                activeSubstanceRestriction.SpecificationId = SqlQueryService.GetGuidFromDataReader(activeSubstanceRestrictionDataReader, "SpecificationId");
                                activeSubstanceRestriction.CropId = SqlQueryService.GetGuidFromDataReader(activeSubstanceRestrictionDataReader, "CropId");
                                // The join is a left outer join, so a group with no linked
                                // substance still yields one row, and its empty ActiveSubstanceId
                                // is not added as an id.
                                activeSubstanceRestriction.ActiveSubstanceIds = new List<Guid>();

                                Guid activeSubstanceId = SqlQueryService.GetGuidFromDataReader(activeSubstanceRestrictionDataReader, "ActiveSubstanceId");
                                if (activeSubstanceId != Guid.Empty)
                                {
                                    activeSubstanceRestriction.ActiveSubstanceIds.Add(activeSubstanceId);
                                }

                                result.Value.Add(activeSubstanceRestriction);
                            }
                            else
                            {
                                result.Value.Find(x =>x.Id.Equals(SqlQueryService.GetGuidFromDataReader(activeSubstanceRestrictionDataReader, "Id"))).ActiveSubstanceIds.Add(SqlQueryService.GetGuidFromDataReader(activeSubstanceRestrictionDataReader, "ActiveSubstanceId"));
                            }
                        }
                    }
                }

                // Complete is called on a read-only session too, so that a successful load ends
                // the session the same way a write does.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        #endregion
    }

    /// <summary>
    /// Implement the building of sql queries for the entity ActiveSubstanceRestriction.
    /// </summary>
    public class ActiveSubstanceRestrictionQueryBuilder
    {
        #region Variable & Constants

        /// <summary>
        /// Link to a QueryBuilderHelper.
        /// </summary>
        private readonly QueryBuilderHelper _impl;

        #endregion // Variable & Constants

        #region Filter Properties

        /// <summary>
        /// Gets or sets the specification id.
        /// </summary>
        public Guid SpecificationId { get; set; }

        #endregion Filter Properties

        #region Generic Query Builder

        /// <summary>
        /// Gets or sets Expression to select.
        /// </summary>
        public QueriedExpressionCollection Fields { get; private set; }


        /// <summary>
        /// Gets or sets Expression for sorting.
        /// </summary>
        public QueriedExpressionCollection SortingFields { get; private set; }


        /// <summary>
        /// Gets or sets the optional prefix of SQL keywords that may converted into upper or lower case.
        /// </summary>
        public string KeywordsPrefix
        {
            get { return _impl.KeywordsPrefix; }
            set { _impl.KeywordsPrefix = value; }
        }

        #endregion Generic Query Builder

        #region Readyonly Properties

        /// <summary>
        /// Gets the select clause.
        /// </summary>
        public string Select { get; private set; }


        /// <summary>
        /// Gets the from clause.
        /// </summary>
        public string From { get; private set; }


        /// <summary>
        /// Gets the where clause.
        /// </summary>
        public string Where { get; private set; }


        /// <summary>
        /// Gets the order by clause.
        /// </summary>
        public string OrderBy { get; private set; }


        /// <summary> 
        /// Gets the sql query.
        /// </summary>
        public string Query
        {
            get
            {
                // The four clauses are joined with no separator, so each must carry its own
                // spacing. The parts are only filled by Build, and before that call they are null,
                // which gives an empty string.
                return Select + From + Where + OrderBy;
            }
        }


        /// <summary>
        /// Gets the a list of queried parameters.
        /// </summary>
        public List<Microsoft.Data.SqlClient.SqlParameter> Params
        {
            get { return _impl.Params; }
        }

        #endregion Readyonly Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ActiveSubstanceRestrictionQueryBuilder"/> class.
        /// </summary>
        public ActiveSubstanceRestrictionQueryBuilder()
        {
            _impl = new QueryBuilderHelper();

            this.Fields = new QueriedExpressionCollection();
            this.SortingFields = new QueriedExpressionCollection();

            this.KeywordsPrefix = string.Empty;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Builds the SELECT clause.
        /// </summary>
        private void BuildSelect()
        {
            _impl.SelectClause(this.Fields);
        }

        /// <summary>
        /// Builds the FROM clause.
        /// </summary>
        private void BuildFrom()
        {
            _impl.FromClause("PV.RestrictionActiveSubstanceGroup");

            // The link table is joined only when a selected or sorted field names it. Without the
            // join, a field such as ActiveSubstanceId would point at a table the query does not
            // contain.
            if (NeedRestrictionActiveSubstanceGroup_ActiveSubstance)
            {
                _impl.LeftOuterJoin(QueryBuilderHelper.OperandType.Column, "PV.RestrictionActiveSubstanceGroup", "Id", "PV.RestrictionActiveSubstanceGroup_ActiveSubstance", "RestrictionActiveSubstanceGroupId");
            }
        }

        /// <summary>
        /// Builds the WHERE clause.
        /// </summary>
        private void BuildWhere()
        {
            _impl.WhereClause("PV.RestrictionActiveSubstanceGroup");
            // The condition is always added, even when SpecificationId is Guid.Empty, and how it
            // is then rendered is up to QueryBuilderHelper.
            _impl.WhereCondition("PV.RestrictionActiveSubstanceGroup", "SpecificationId", SpecificationId);
        }

        /// <summary>
        /// Build
        /// </summary>
        public void Build()
        {
            // Reset runs first so that parameters and text from an earlier Build do not leak into
            // this one. Each clause is taken from the shared buffer and the buffer is cleared
            // before the next clause, so the clauses stay apart.
            _impl.Reset();

            BuildSelect();
            this.Select = _impl.Sb.ToString();

            _impl.Sb.Clear();

            BuildFrom();
            this.From = _impl.Sb.ToString();

            _impl.Sb.Clear();

            BuildWhere();
            this.Where = _impl.Sb.ToString();

            _impl.Sb.Clear();

            BuildOrderBy();
            this.OrderBy = _impl.Sb.ToString();

            _impl.Sb.Clear();
        }

        /// <summary>
        /// Builds the ORDER BY clause.
        /// </summary>
        private void BuildOrderBy()
        {
            _impl.OrderByClause(this.SortingFields);
        }

        /// <summary>
        /// Analyzes the data of <paramref name="filter"/> and sets the corresponding values within
        /// the properties of the <paramref name="qb"/> instance.
        /// </summary>
        /// <param name="qb">The <see cref="ActiveSubstanceRestriction"/> query data used to query database.</param>
        /// <param name="filter">The filter.</param>
        public static void SetFilter(ActiveSubstanceRestrictionQueryBuilder qb, ActiveSubstanceRestrictionFilter filter)
        {
            // SpecificationId is reset on every call, so a builder reused with a null filter or
            // another loading level does not keep an earlier id.
            qb.SpecificationId = Guid.Empty;

            if (filter == null)
            {
                return;
            }

            if (filter.LoadingLevel == LoadingLevel.PerSpecification)
            {
                if (!GuidHelper.IsNullOrEmpty(filter.SpecificationId))
                {
                    qb.SpecificationId = filter.SpecificationId;
                }
            }
        }
        #endregion Methods

        #region Indicators

        /// <summary>
        /// Gets a value indicating whether the 'RestrictionActiveSubstanceGroup_ActiveSubstance' table is 
        /// used within query.
        /// </summary>
        private bool NeedRestrictionActiveSubstanceGroup_ActiveSubstance
        {
            get
            {
                return NeedTable("PV.RestrictionActiveSubstanceGroup_ActiveSubstance");
            }
        }

        /// <summary>
        /// Set a value indicating whether the table is used within query.
        /// </summary>
        /// <param name="tableName">Table name.</param>
        /// <returns>True if corresponding table is 
        /// used within query ; False otherwise.</returns>
        private bool NeedTable(string tableName)
        {
            return this.Fields.IsTableUsed(tableName) ||
                   this.SortingFields.IsTableUsed(tableName);
        }

        #endregion Indicators

        #region Copy Params

        /// <summary>
        /// Copies all the sql parameters that were queried in the field _params
        /// into the field <paramref name="dst"/>.
        /// </summary>
        /// <param name="dst">Destination collection.</param>
        public void CopyParams(System.Collections.IList dst)
        {
            _impl.CopyParams(dst);
        }
        #endregion Copy Params
    }
}
