using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply.Phyto;

// ReSharper disable once CheckNamespace
namespace Lanlavik.PV.Core.Supply.Phyto
{
	/// <summary>
	/// Classe listant les noms des colonnes de la UDT représentant les usages de produit phyto dans la base de données et 
	/// proposant des méthodes statiques utilitaires pour construire la UDT.
	/// </summary>
	public static class PhytoUseTableHelper
	{
		/// <summary>
		/// Nom de la colonne Id
		/// </summary>
		public static readonly string IdColumnName = "Id";

		/// <summary>
		/// Nom de la colonne ZNTAquaKindId
		/// </summary>
		public static readonly string ZNTAquaKindIdColumnName = "ZNTAquaKindId";

		/// <summary>
		/// Nom de la colonne TreatmentKindId
		/// </summary>
		public static readonly string TreatmentKindIdColumnName = "TreatmentKindId";

		/// <summary>
		/// Nom de la colonne DomainId
		/// </summary>
		public static readonly string DomainIdColumnName = "DomainId";

		/// <summary>
		/// Nom de la colonne TargetId
		/// </summary>
		public static readonly string TargetIdColumnName = "TargetId";

		/// <summary>
		/// Nom de la colonne PhytoUseTargetId
		/// </summary>
		public static readonly string PhytoUseTargetIdColumnName = "PhytoUseTargetId";

		/// <summary>
		/// Nom de la colonne PhytoUseSupportId
		/// </summary>
		public static readonly string PhytoUseSupportIdColumnName = "PhytoUseSupportId";

		/// <summary>
		/// Nom de la colonne DenominatorUnitId
		/// </summary>
		public static readonly string DenominatorUnitIdColumnName = "DenominatorUnitId";

		/// <summary>
		/// Nom de la colonne PhytoSupplyId
		/// </summary>
		public static readonly string PhytoSupplyIdColumnName = "PhytoSupplyId";

		/// <summary>
		/// Nom de la colonne CropCropId
		/// </summary>
		public static readonly string CropCropIdColumnName = "CropCropId";

		/// <summary>
		/// Nom de la colonne DAR
		/// </summary>
		public static readonly string DARColumnName = "DAR";

		/// <summary>
		/// Nom de la colonne ApplicationMaxNumber
		/// </summary>
		public static readonly string ApplicationMaxNumberColumnName = "ApplicationMaxNumber";

		/// <summary>
		/// Nom de la colonne ApprovedDose
		/// </summary>
		public static readonly string ApprovedDoseColumnName = "ApprovedDose";

		/// <summary>
		/// Nom de la colonne WithdrawalDate
		/// </summary>
		public static readonly string WithdrawalDateColumnName = "WithdrawalDate";

		/// <summary>
		/// Nom de la colonne Cautions
		/// </summary>
		public static readonly string CautionsColumnName = "Cautions";

		/// <summary>
		/// Nom de la colonne MinistryTargetCode
		/// </summary>
		public static readonly string MinistryTargetCodeColumnName = "MinistryTargetCode";

		/// <summary>
		///  Nom de la colonne IsSplitPhyto
		/// </summary>
		public static readonly string IsSplitPhytoColumnName = "IsSplitPhyto";

		/// <summary>
		/// Nom de la colonne ZNTResidentKindId
		/// </summary>
		public static readonly string ZNTResidentKindIdColumnName = "ZNTResidentKindId";

		/// <summary>
		/// Nom de la colonne DVPKindId
		/// </summary>
		public static readonly string DVPKindIdColumnName = "DVPKindId";

		/// <summary>
		///  Nom de la colonne IsZNTResidentExempted
		/// </summary>
		public static readonly string IsZNTResidentExemptedColumnName = "IsZNTResidentExempted";

		/// <summary>
		/// Nom de la colonne EAMUNumber
		/// </summary>
		public static readonly string EAMUNumberColumnName = "EAMUNumber";
		/// <summary>
		/// Nom de la colonne IsExceptionalAuthorization
		/// </summary>
		public static readonly string IsExceptionalAuthorizationColumnName = "IsExceptionalAuthorization";
		/// <summary>
		/// Nom de la colonne MinimalDose
		/// </summary>
		public static readonly string MinimalDoseColumnName = "MinimalDose";
		/// <summary>
		/// Nom de la colonne NationalId
		/// </summary>
		public static readonly string NationalIdColumnName = "NationalId";

		/// <summary>
		/// Cette méthode construit une nouvelle table d'usage phyto de type <see cref="DataTable" />.
		/// </summary>
		/// <returns>La représentation de la table d'usage phyto.</returns>
		public static DataTable CreateDataTable()
		{
			DataTable retour = new DataTable();

			// If adding a column throws, the half-built table is disposed before the exception is
			// rethrown, so nothing leaks to the caller.
			try
			{
				// An invariant locale keeps string and number handling in the table independent of
				// the server culture.
				retour.Locale = CultureInfo.InvariantCulture;
				// Column order and types here must match the database table type the rows are sent
				// to. Adding a column means adding it here and filling it in AddRowsToDataTable.
				retour.Columns.Add(IdColumnName, typeof(Guid));
				retour.Columns.Add(ZNTAquaKindIdColumnName, typeof(Guid));
				retour.Columns.Add(TreatmentKindIdColumnName, typeof(Guid));
				retour.Columns.Add(DomainIdColumnName, typeof(int));
				retour.Columns.Add(TargetIdColumnName, typeof(Guid));
				retour.Columns.Add(PhytoUseTargetIdColumnName, typeof(Guid));
				retour.Columns.Add(PhytoUseSupportIdColumnName, typeof(Guid));
				retour.Columns.Add(DenominatorUnitIdColumnName, typeof(Guid));
				retour.Columns.Add(PhytoSupplyIdColumnName, typeof(Guid));
				retour.Columns.Add(CropCropIdColumnName, typeof(Guid));
				retour.Columns.Add(DARColumnName, typeof(int));
				retour.Columns.Add(ApplicationMaxNumberColumnName, typeof(int));
				retour.Columns.Add(ApprovedDoseColumnName, typeof(decimal));
				retour.Columns.Add(WithdrawalDateColumnName, typeof(DateTime));
				retour.Columns.Add(CautionsColumnName, typeof(string));
				retour.Columns.Add(MinistryTargetCodeColumnName, typeof(string));
				retour.Columns.Add(IsSplitPhytoColumnName, typeof(short));
				retour.Columns.Add(ZNTResidentKindIdColumnName, typeof(Guid));
				retour.Columns.Add(DVPKindIdColumnName, typeof(int));
				retour.Columns.Add(IsZNTResidentExemptedColumnName, typeof(short));
				retour.Columns.Add(EAMUNumberColumnName, typeof(string));
				retour.Columns.Add(IsExceptionalAuthorizationColumnName, typeof(bool));
				retour.Columns.Add(MinimalDoseColumnName, typeof(decimal));
				retour.Columns.Add(NationalIdColumnName, typeof(Guid));
			}
			catch
			{
				retour.Dispose();
				throw;
			}

			return retour;
		}

		/// <summary>
		/// Cette méthode convertit une collection d'usages de produit phyto en lignes de la table <paramref name="dataTable" />.
		/// </summary>
		/// <param name="phytoUses">La collection d'usages à convertir dans la table.</param>
		/// <param name="domainId">Identifiant du domaine.</param>
		/// <param name="dataTable">La table fournie pour accueillir les lignes converties.</param>
		/// <param name="unitConversions">Les ratios d'unités.</param>
		public static void AddRowsToDataTable(IEnumerable<PhytoUse> phytoUses, int domainId, DataTable dataTable, Dictionary<Guid, decimal> unitConversions = null)
		{
			foreach (PhytoUse phytoUse in phytoUses)
			{
				DataRow row = dataTable.NewRow();
				row[DomainIdColumnName] = domainId;
				// An empty id is replaced in the caller's PhytoUse object as well as in the row,
				// so the caller sees the generated id after this call.
				phytoUse.Id = phytoUse.Id.IsNullOrEmpty() ? Guid.NewGuid() : phytoUse.Id;
				row[IdColumnName] = phytoUse.Id;
				row[ZNTAquaKindIdColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.ZNTAquaKindId);
				row[ZNTResidentKindIdColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.ZNTResidentKindId);
				row[DVPKindIdColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.DVPKindId);
				row[TreatmentKindIdColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.TreatmentKindId);
				row[DenominatorUnitIdColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.DenominatorUnitId);
				row[PhytoSupplyIdColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.PhytoId);
				row[DARColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.DAR);
				row[ApplicationMaxNumberColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.ApplicationMaxNumber);
				row[WithdrawalDateColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.WithdrawalDate);
				// Only one of the two target columns is filled for a use. A specific target goes
				// to TargetId, and any other kind goes to PhytoUseTargetId. The unused column is
				// set to DBNull.
				if (phytoUse.PhytoUseTargetKind != PhytoUseTargetKinds.Target)
				{
					row[TargetIdColumnName] = DBNull.Value;
					row[PhytoUseTargetIdColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.PhytoUseTargetId);
				}
				else
				{
					row[TargetIdColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.PhytoUseTargetId);
					row[PhytoUseTargetIdColumnName] = DBNull.Value;
				}

				// The support works the same way. A crop goes to CropCropId, and any other support
				// kind goes to PhytoUseSupportId.
				if (phytoUse.PhytoUseSupportKind != PhytoUseSupportKinds.Crop)
				{
					row[PhytoUseSupportIdColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.PhytoUseSupportId);
					row[CropCropIdColumnName] = DBNull.Value;
				}
				else
				{
					row[PhytoUseSupportIdColumnName] = DBNull.Value;
					row[CropCropIdColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.PhytoUseSupportId);
				}


				// With conversion ratios, doses are stored per reference unit: the numerator is
				// converted and then divided by the converted value of one denominator unit. For
				// example, 2 in a numerator unit with ratio 1000 over a denominator unit with
				// ratio 10 gives 2000 / 10 = 200.
				if ((unitConversions != null) && (unitConversions.Count > 0))
				{
					decimal? denominator = CommonUnitRuleDalService.ConvertToReferenceUnit(phytoUse.DenominatorUnitId, 1.0m, unitConversions);

					// A zero approved dose is stored as is, without conversion.
					row[ApprovedDoseColumnName] = phytoUse.ApprovedDose == (decimal)(0)
						                              ? phytoUse.ApprovedDose
						                              : (CommonUnitRuleDalService.ConvertToReferenceUnit(phytoUse.NumeratorUnitId, phytoUse.ApprovedDose, unitConversions) /
						                                 denominator);

					// A missing minimal dose stays DBNull even when ratios are given.
					row[MinimalDoseColumnName] = phytoUse.MinimalDose.HasValue ? (CommonUnitRuleDalService.ConvertToReferenceUnit(phytoUse.NumeratorUnitId, phytoUse.MinimalDose.Value, unitConversions) / denominator) : (object)DBNull.Value;
				}
				else
				{
					// Without ratios, or with an empty dictionary, doses are stored in the units
					// as entered.
					row[ApprovedDoseColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.ApprovedDose);
					row[MinimalDoseColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.MinimalDose);
				}

				row[CautionsColumnName] = phytoUse.Cautions;
				row[MinistryTargetCodeColumnName] = phytoUse.MinistryTargetCode;
				// The flag columns are typed short, so booleans are written as 1 or 0.
				row[IsSplitPhytoColumnName] = phytoUse.IsSplitPhyto ? (short)1 : (short)0;
				row[IsZNTResidentExemptedColumnName] = phytoUse.IsZNTResidentExempted ? (short)1 : (short)0;
				row[EAMUNumberColumnName] = phytoUse.EAMUNumber;
				row[IsExceptionalAuthorizationColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.IsExceptionalAuthorization);
				row[NationalIdColumnName] = SqlQueryService.GetDataTableParameter(phytoUse.NationalId);
				dataTable.Rows.Add(row);
			}
		}

		/// <summary>
		/// Cette méthode construit une nouvelle table d'usage phyto de type <see cref="DataTable" /> et y ajoute toutes les lignes
		/// d'usage phyto fourni dans la propriété <paramref name="phytoUses" />.
		/// </summary>
		/// <param name="phytoUses">La collection d'usages de produit phyto pour créer la table.</param>
		/// <param name="domainId">Identifiant du domaine.</param>
		/// <returns>La représentation de la table d'usage phyto.</returns>
		public static DataTable CreateDataTableWithRows(IEnumerable<PhytoUse> phytoUses, int domainId)
		{
			// The table is handed to retour and the local is cleared only after every row was
			// added. The finally block then disposes the table only when filling failed.
			DataTable dataTable = null;
			DataTable retour = null;
			try
			{
				dataTable = CreateDataTable();
				// No ratios are passed here, so doses are always stored unconverted by this
				// method.
				AddRowsToDataTable(phytoUses, domainId, dataTable);

				retour = dataTable;
				dataTable = null;
			}
			finally
			{
				if (dataTable != null)
				{
					dataTable.Dispose();
				}
			}
			return retour;
		}
	}
}
