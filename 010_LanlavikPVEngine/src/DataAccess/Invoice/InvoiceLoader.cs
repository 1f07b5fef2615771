/*
 * Builds and runs one SQL Server query that lists supply entries and transfer invoices together as
 * printable rows for a report. Three SELECT blocks share the same output columns and are joined
 * with UNION: one over supply entries, then transfer invoices seen from the source farm, then the
 * same invoices seen from the destination farm. The caller sets Filter (and optionally Connect and
 * OrderBy) before calling Execute, which builds the SQL, binds parameters under the same filter
 * conditions used to write the SQL text, and returns an open reader.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Globalization;
using System.Text;

namespace Lanlavik.PV.Engine.DataAccess.Invoice
{
	public sealed class InvoiceLoader
	{
		#region Properties

		private Lanlavik.Data.BusinessResult _br;
		/// <summary>
		/// Created on first read, so callers always get a result object; Execute fills it when a
		/// SqlException is analysed.
		/// </summary>
		public Lanlavik.Data.BusinessResult BR
		{
			get
			{
				if (this._br == null)
				{
					this._br = new Lanlavik.Data.BusinessResult();
				}
				return this._br;
			}
			set
			{
				this._br = value;
			}
		}

		public Lanlavik.Data.ConnectBase Connect
		{
			get;
			set;
		}

		/// <summary>
		/// The Filter.
		/// </summary>
		public SupplyEntriesPrintingFilter Filter
		{
			get;
			set;
		}

		/// <summary>
		/// Raw SQL appended after the last SELECT, so in SQL Server it orders the whole UNION and
		/// must use output column aliases such as TRI_TYPE_ENTREE_IDT.
		/// </summary>
		public string OrderBy
		{
			get;
			set;
		}

		#endregion

		/// <summary>
		/// Writes the supply-entry SELECT into sb. Filter must be set; UsedFields may be null, in
		/// which case the count column, its join and the GROUP BY are all left out. The two
		/// GetResourceString calls each supply one aliased column expression, and their position
		/// fixes the column order the transfer SELECTs must match.
		/// </summary>
		public void GetLoadSupplyEntriesQuery(StringBuilder sb)
		{
			sb.AppendLine("SELECT PV.SupplyEntry.SupplyEntryKindId AS IDT_TYPE_ENTREE," + Lanlavik.PV.Common.DalTools.SqlQueryService.GetResourceString("PV_System.SupplyEntryKind.NameResourceId", "TYPE_ENTREE") + @",
PV.HarvestYear.YearId       AS CAMPAGNE,
PV.Third.Name               AS FOURNISSEUR,
Farm.Name                   AS EXPLOITATION,
PV.SupplyEntry.EntryDate    AS DATE,
PV.SupplyEntry.Description  AS DESCRIPTION,
PV.SupplyEntry.Comment      AS COMMENTAIRE,
PV.SupplyEntry.Id           AS IDENTIFIANT,
PV.Third.FirstName              	AS FOURNISSEUR_PRENOM,
PV.Third.NationalIdentification     AS FOURNISSEUR_NUM_SIRET,
PV.ExternalThird.ApprovalNumber     AS FOURNISSEUR_NUM_AGREMENT," + Lanlavik.PV.Common.DalTools.SqlQueryService.GetResourceString("PV_System.JuridicalStatus.NameResourceId", "FOURNISSEUR_STATUT") + @",
PV.Third.Comment AS FOURNISSEUR_COMMENTAIRE,
PV.Third.Address AS FOURNISSEUR_ADRESSE,
PV.Third.AddressComplement AS FOURNISSEUR_COMPLEMENT_ADRESSE,
PV.Third.PostalCode AS FOURNISSEUR_COMMUNE_CODE_POSTAL,
PV.Third.Telephone AS FOURNISSEUR_NUM_TELEPHONE,
PV.Third.MobilePhone AS FOURNISSEUR_NUM_MOBILE,
PV.Third.Fax AS FOURNISSEUR_NUM_FAX,
PV.Third.EmailAddress AS FOURNISSEUR_EMAIL,
PV.Third.UrlAddress AS FOURNISSEUR_SITE_WEB,
PV.Third.CityCode AS FOURNISSEUR_INSEE,
PV.City.Name AS FOURNISSEUR_COMMUNE,
CONVERT(nvarchar(max),PV.SupplyEntry.SupplyEntryKindId) + CONVERT(nvarchar(max),PV.SupplyEntry.Id)    AS TRI_TYPE_ENTREE_IDT ");
			// The count column, the item join and the GROUP BY are added under the same test,
			// because COUNT without the GROUP BY would fail. The LEFT JOIN plus COUNT of a column
			// gives 0 for an entry with no items, since NULLs are not counted.
			if (this.Filter.UsedFields != null && this.Filter.UsedFields.Contains("NBRE_APPROS_ENTREE"))
			{
				sb.AppendLine(", COUNT(PV.ItemSupplyEntry.SupplyEntryId) AS NBRE_APPROS_ENTREE");
			}
			sb.AppendLine(@"  FROM PV.SupplyEntry
INNER JOIN PV.HarvestYear ON PV.HarvestYear.Id = PV.SupplyEntry.HarvestYearId AND PV.HarvestYear.DomainId = PV.SupplyEntry.DomainId
LEFT OUTER JOIN PV.Third ON PV.Third.Id = PV.SupplyEntry.ThirdId AND PV.Third.DomainId = PV.SupplyEntry.DomainId
LEFT OUTER JOIN PV.City ON PV.Third.DomainId = PV.City.DomainId AND PV.Third.CityId = PV.City.Id
INNER JOIN PV.Third AS Farm ON Farm.Id = PV.SupplyEntry.FarmId AND Farm.DomainId = PV.SupplyEntry.DomainId
INNER JOIN PV_System.SupplyEntryKind ON PV_System.SupplyEntryKind.Id = PV.SupplyEntry.SupplyEntryKindId AND PV_System.SupplyEntryKind.DomainId = @LanlavikDomainId
LEFT OUTER JOIN PV.ExternalThird ON PV.ExternalThird.ExternalThirdId = PV.Third.Id AND PV.ExternalThird.DomainId = PV.Third.DomainId
LEFT OUTER JOIN PV_System.JuridicalStatus ON PV_System.JuridicalStatus.Id = PV.ExternalThird.JuridicalStatusId AND PV_System.JuridicalStatus.DomainId = @LanlavikDomainId");
			if (this.Filter.UsedFields != null && this.Filter.UsedFields.Contains("NBRE_APPROS_ENTREE"))
			{
				sb.AppendLine("LEFT OUTER JOIN PV.ItemSupplyEntry ON PV.SupplyEntry.Id = PV.ItemSupplyEntry.SupplyEntryId AND PV.SupplyEntry.DomainId = PV.ItemSupplyEntry.DomainId");
			}
			sb.AppendLine(@"WHERE PV.SupplyEntry.DomainId = @DomainId
AND PV.SupplyEntry.Id IN (SELECT Id FROM @SupplyEntryIds)");
			// Dates only narrow the rows when PeriodKindId is 1; each bound is optional on its
			// own. AddSqlParameters uses the same tests, so the two must change together.
			if (this.Filter.PeriodKindId == 1)
			{
				if (this.Filter.StartingDate.HasValue)
				{
					sb.AppendLine(" AND PV.SupplyEntry.EntryDate >= @StartingDate");
				}
			}
			if (this.Filter.PeriodKindId == 1)
			{
				if (this.Filter.EndingDate.HasValue)
				{
					sb.AppendLine(" AND PV.SupplyEntry.EntryDate <= @EndingDate");
				}
			}
			if (this.Filter.UsedFields != null && this.Filter.UsedFields.Contains("NBRE_APPROS_ENTREE"))
			{
				sb.AppendLine(@" GROUP BY PV.Third.Name, Farm.Name, PV.SupplyEntry.EntryDate, PV.SupplyEntry.Description, PV.HarvestYear.YearId, PV.SupplyEntry.Comment, PV.SupplyEntry.Id, PV.Third.FirstName, PV.Third.NationalIdentification, 
                                PV.ExternalThird.ApprovalNumber, PV_System.JuridicalStatus.NameResourceId, PV.Third.Comment, PV.Third.Address, PV.Third.AddressComplement, PV.Third.PostalCode, PV.Third.Telephone,
                                PV.Third.MobilePhone, PV.Third.Fax, PV.Third.EmailAddress, PV.Third.UrlAddress, PV.Third.CityCode, PV.City.Name, PV.SupplyEntry.SupplyEntryKindId, PV_System.SupplyEntryKind.NameResourceId");
			}
		}

		/// <summary>
		/// Writes one transfer-invoice SELECT whose columns line up with the supply-entry SELECT.
		/// With fromSource true, the type is 2 and EXPLOITATION is the source farm; with false, the
		/// type is 1 and EXPLOITATION is the destination farm. FOURNISSEUR is always the source
		/// farm.
		/// </summary>
		public void GetLoadTransferInvoicesQuery(StringBuilder sb, bool fromSource)
		{
			// AppendFormat treats braces as placeholders, so any literal brace added to this SQL
			// must be doubled. @TILabel has no alias because UNION takes column names from the
			// first SELECT. The '99' prefix makes a sort key, for example '99' followed by the
			// invoice id.
			sb.AppendFormat(CultureInfo.InvariantCulture, @"SELECT {0} AS IDT_TYPE_ENTREE,
@TILabel,
HY.YearId AS CAMPAGNE,
F_Source.Name AS FOURNISSEUR,
F.Name AS EXPLOITATION,
TI.InvoiceDate AS DATE,
NULL AS DESCRIPTION,
TI.Comment AS COMMENTAIRE,
TI.Id AS IDENTIFIANT,
F_Source.FirstName AS FOURNISSEUR_PRENOM,
F_Source.NationalIdentification AS FOURNISSEUR_NUM_SIRET,
NULL AS FOURNISSEUR_NUM_AGREMENT,
NULL AS FOURNISSEUR_STATUT,
F_Source.Comment AS FOURNISSEUR_COMMENTAIRE,
F_Source.Address AS FOURNISSEUR_ADRESSE,
F_Source.AddressComplement AS FOURNISSEUR_COMPLEMENT_ADRESSE,
F_Source.PostalCode AS FOURNISSEUR_COMMUNE_CODE_POSTAL,
F_Source.Telephone AS FOURNISSEUR_NUM_TELEPHONE,
F_Source.MobilePhone AS FOURNISSEUR_NUM_MOBILE,
F_Source.Fax AS FOURNISSEUR_NUM_FAX,
F_Source.EmailAddress AS FOURNISSEUR_EMAIL,
F_Source.UrlAddress AS FOURNISSEUR_SITE_WEB,
F_Source.CityCode AS FOURNISSEUR_INSEE,
C.Name AS FOURNISSEUR_COMMUNE,
'99' + CONVERT(nvarchar(max),TI.Id) AS TRI_TYPE_ENTREE_IDT", fromSource ? 2 : 1);
			sb.AppendLine();
			// This count column must be added under the same test as in the supply SELECT, or the
			// UNION blocks would have different column counts.
			if (this.Filter.UsedFields != null && this.Filter.UsedFields.Contains("NBRE_APPROS_ENTREE"))
			{
				sb.AppendLine(", COUNT(TII.TransferInvoiceId) AS NBRE_APPROS_ENTREE");
			}
			sb.AppendLine(@"FROM PV.TransferInvoice TI
INNER JOIN PV.HarvestYear HY ON HY.Id = TI.HarvestYearId AND HY.DomainId = TI.DomainId");
			if (fromSource)
			{
				sb.AppendLine("INNER JOIN PV.Third AS F ON F.Id = TI.SourceFarmId AND F.DomainId = TI.DomainId");
			}
			else
			{
				sb.AppendLine("INNER JOIN PV.Third AS F ON F.Id = TI.DestinationFarmId AND F.DomainId = TI.DomainId");
			}
			sb.AppendLine(@"INNER JOIN PV.Third F_Source ON F_Source.Id = TI.SourceFarmId AND F_Source.DomainId = TI.DomainId
LEFT OUTER JOIN PV.City C ON F_Source.DomainId = C.DomainId AND F_Source.CityId = C.Id");
			if (this.Filter.UsedFields != null && this.Filter.UsedFields.Contains("NBRE_APPROS_ENTREE"))
			{
				sb.AppendLine("LEFT OUTER JOIN PV.TransferInvoiceItem TII ON TI.Id = TII.TransferInvoiceId AND TI.DomainId = TII.DomainId");
			}
			sb.AppendLine(@"WHERE TI.DomainId = @DomainId
AND TI.Id IN (SELECT Id FROM @TransferInvoiceIds)");
			// The farm filter applies only to transfer invoices and follows the side chosen by
			// fromSource, so one invoice can appear once as outgoing and once as incoming.
			if (this.Filter.CurrentFarmId != Guid.Empty)
			{
				if (fromSource)
				{
					sb.AppendLine("AND TI.SourceFarmId = @FarmId");
				}
				else
				{
					sb.AppendLine("AND TI.DestinationFarmId = @FarmId");
				}
			}
			if (this.Filter.PeriodKindId == 1)
			{
				if (this.Filter.StartingDate.HasValue)
				{
					sb.AppendLine(" AND TI.InvoiceDate >= @StartingDate");
				}
			}
			if (this.Filter.PeriodKindId == 1)
			{
				if (this.Filter.EndingDate.HasValue)
				{
					sb.AppendLine(" AND TI.InvoiceDate <= @EndingDate");
				}
			}
			if (this.Filter.UsedFields != null && this.Filter.UsedFields.Contains("NBRE_APPROS_ENTREE"))
			{
				sb.AppendLine(@" GROUP BY F_Source.Name, F.Name, TI.InvoiceDate, HY.YearId, TI.Comment, TI.Id, F_Source.FirstName, F_Source.NationalIdentification, F_Source.Comment, F_Source.Address, F_Source.AddressComplement, F_Source.PostalCode, F_Source.Telephone, F_Source.MobilePhone, F_Source.Fax, F_Source.EmailAddress, F_Source.UrlAddress, F_Source.CityCode, C.Name");
			}
		}

		/// <summary>
		/// Supply entries come first, so their aliases name the result columns. UNION drops
		/// identical rows, but the two transfer views differ in IDT_TYPE_ENTREE, so both are kept.
		/// </summary>
		public string GetQuery()
		{
			StringBuilder sb = new StringBuilder();
			this.GetLoadSupplyEntriesQuery(sb);
			sb.AppendLine("UNION");
			this.GetLoadTransferInvoicesQuery(sb, true);
			sb.AppendLine("UNION");
			this.GetLoadTransferInvoicesQuery(sb, false);

			if (this.OrderBy != null)
			{
				sb.AppendLine(this.OrderBy);
			}
			return sb.ToString();
		}

		public void AddSqlParameters(System.Data.IDataParameterCollection parameters)
		{
			parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDomainIdParameter());
			parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
			parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@SupplyEntryIds", this.Filter.SupplyEntryIds));
			parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidTableParameter("@TransferInvoiceIds", this.Filter.SupplyEntryIds));
			parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateStringParameter("@TILabel", ApplicationResources.Instance.GetString("Core.Economic.Supply.TransferInvoice.TransferInvoicePrinting.TransferInvoiceLabel"), false));
			if (this.Filter.PeriodKindId == 1)
			{
				if (this.Filter.StartingDate.HasValue)
				{
					parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDateParameter("@StartingDate", this.Filter.StartingDate.Value));
				}
			}
			if (this.Filter.PeriodKindId == 1)
			{
				if (this.Filter.EndingDate.HasValue)
				{
					parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateDateParameter("@EndingDate", this.Filter.EndingDate.Value));
				}
			}
			if (this.Filter.CurrentFarmId != Guid.Empty)
			{
				parameters.Add(Lanlavik.PV.Common.DalTools.SqlQueryService.CreateGuidParameter("@FarmId", this.Filter.CurrentFarmId));
			}
		}

		/// <summary>
		/// Gets a connection through GetConnectLocal from Connect, builds the command and returns
		/// the reader. CloseConnection means disposing the reader closes the connection, so the
		/// caller owns the reader.
		/// </summary>
		public IDataReader Execute()
		{
			try
			{
				ConnectBase connect = Lanlavik.PV.Common.DalTools.DalHelper.GetConnectLocal(this.Connect);
				string query = this.GetQuery();
				SqlCommand command = connect.CreateSqlCommand(query);
				this.AddSqlParameters(command.Parameters);
				return command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
			}
			catch (SqlException ex)
			{
				// The error is first recorded into BR, then rethrown unchanged, so callers see
				// both.
				new Lanlavik.PV.Common.DalTools.SqlDataExceptionHandler<object>().Analyze(ex, this.BR);
				throw;
			}
		}
	}
}
