/*
 * Builds a SELECT query on PV.SPESettings. The columns come from Fields, and the filters come from
 * the domain, farm and settings-kind options. A call to Build resets the shared
 * QueryBuilderHelper, then appends the SELECT, FROM and WHERE parts in that order, then stores the
 * text in Query. The inner join to PV.ExclusionParameter and the ORDER BY on the settings Id are
 * added only when Fields uses that table. Fields and options must be set before Build, and Query
 * and Params are read after it.
 */
using System.Collections.Generic;
using System.Collections;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels.Plot;
using System;

namespace Lanlavik.PV.Core.Map.Spreading
{
	public class SpeSettingsQueryBuilder
	{
        public QueriedExpressionCollection Fields { get; private set; }

        private readonly QueryBuilderHelper _impl;

		public int Indent { get { return _impl.Indent; } set { _impl.Indent = value; } }

		public string KeywordsPrefix { get { return _impl.KeywordsPrefix; } set { _impl.KeywordsPrefix = value; } }

		/// <summary>
		/// Effacé à chaque appel de Build().
		/// </summary>
		public string Query { get; private set; }

		public List<SqlParameter> Params { get { return _impl.Params; } }
		
		public void CopyParams( IList dst ) { _impl.CopyParams( dst ); }

		#region Options de BD
		public int DomainId { get; set; }
        public IList<Guid> FarmIds { get; set; }
        public bool FarmNull { get; set; }
		public SPESettingsKind? SPESettingsKind { get; set; }
        #endregion
		public SpeSettingsQueryBuilder()
		{
            _impl = new QueryBuilderHelper();
            Fields = new QueriedExpressionCollection();
		}

		public void Build()
		{
			// Reset runs first on every Build, so building twice does not stack clauses from the
			// earlier call.
			_impl.Reset();
			BuildSelect();
			BuildFrom();
			BuildWhere();
			// With the inner join, one settings row appears once per matching exclusion parameter.
			// Ordering by Id keeps those rows together.
			if( NeedExclusionParameterJoin )
            {
				_impl.AppendIndent( Indent );
                _impl.OrderByClause( new string[] { "PV.SPESettings.Id" } );
			}
			Query = _impl.Sb.ToString();
		}

		private void BuildSelect()
		{
            _impl.SelectClause( Fields );
		}

		private void BuildFrom()
		{
            _impl.FromClause( "PV.SPESettings" );
            if ( NeedExclusionParameterJoin)
            {
                _impl.InnerJoin( 1, "PV.SPESettings", "Id", "PV.ExclusionParameter", "SPESettingsId" );
			}
		}

		private void BuildWhere()
		{
            _impl.WhereClause( "PV.SPESettings", DomainId );
            _impl.WhereCondition( "PV.SPESettings", "FarmId", FarmIds, FarmNull );
            // The nullable enum is cast to int?, so an unset SPESettingsKind reaches the helper as
            // null.
            _impl.WhereCondition( "PV.SPESettings", "SpeSettingsKind", (int?)SPESettingsKind );
		}

		#region Utilitaires pour les tests conditionnels
        private bool NeedTable( string tableName ) { return Fields.IsTableUsed( tableName ); }

        /// <summary>
        /// This depends on the current Fields. Build and BuildFrom both read it, so the join and
        /// the ORDER BY always appear together.
        /// </summary>
        private bool NeedExclusionParameterJoin { get { return NeedTable( "PV.ExclusionParameter" ); } }
		#endregion
	}
}
