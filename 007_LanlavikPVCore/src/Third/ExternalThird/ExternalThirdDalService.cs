/*
 * Reads and writes external third parties, each stored as a PV.ExternalThird row beside a PV.Third
 * row with the same id, always scoped to the current domain. Adds and updates first write the
 * PV.Third part for every non-null item and only then write the PV.ExternalThird rows, all inside
 * one new transaction that is completed only when the BusinessResult holds no violations. Loading
 * builds its SQL text from the info-level flags, the filter mode (company or farm group) or the
 * sync filter, and the solution customer kind, then binds only the parameters that text refers to.
 * In farm-group mode a load can call itself in company mode and add the farm groups' company units
 * before the farm-group rows. Deletion hides thirds that are still in use and physically removes
 * the rest, with their dependent rows, in a second transaction.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Threshold;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Third.Company;
using Lanlavik.Rights;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Transactions;

namespace Lanlavik.PV.Core.Third.ExternalThird;

using Company = Lanlavik.PV.Common.Third.Company.Company;
using ExternalThird = Lanlavik.PV.Common.Third.ExternalThird.ExternalThird;

/// <summary>
/// Add, Load, Update and Delete report problems through the BusinessResult they receive; a
/// SqlException is caught and turned into violations by
/// SqlDataExceptionHandlerExternalThird.Analyze, and the method then stops.
/// </summary>
public class ExternalThirdDalService : ThirdDalService
{
	private const string IsUsedInEquipmentMaintenanceQuery = "\r\nSELECT EMS.ThirdId AS ThirdId\r\nFROM PV.EquipmentMaintenanceSupplier EMS\r\nINNER JOIN @Ids T ON EMS.ThirdId = T.Id AND EMS.DomainId = @DomainId\r\nWHERE EMS.DomainId = @DomainId;\r\n";

	/// <summary>
	/// Same shape as the maintenance query, but a third counts as used when an action in the domain
	/// names it as AgronomistThirdId.
	/// </summary>
	private const string IsUsedInActionQuery = "\r\n            SELECT A.AgronomistThirdId AS ThirdId\r\n            FROM PV.Action A\r\n            INNER JOIN @Ids T ON A.AgronomistThirdId = T.Id AND A.DomainId = @DomainId\r\n            WHERE A.DomainId = @DomainId;";

	/// <summary>
	/// Concept handed to UseContextInQuery and LockRecordWithSyncContext for the statements in this
	/// class that write PV.ExternalThird, including the hide and the final delete.
	/// </summary>
	public static SyncConcept SyncConcept => SyncConcept.ExternalThird;

	/// <summary>
	/// Inserts the Third part of each non-null item, then its ExternalThird row, in a RequiresNew
	/// transaction; on the first failure it stops and nothing of the call is committed.
	/// </summary>
	public static void AddExternalThirds(ExternalThirdCollection externalThirds, ExternalThirdFilter externalThirdFilter, BusinessResult businessResult)
	{
		ParameterHelper.CheckNullParameter(externalThirds, "externalThirds");
		// Outside sync the mode decides which link column is written, so it must be given; in sync
		// each link follows whether its id is filled instead.
		if (externalThirdFilter.FilterInfoLevels != FilterInfoLevels.Sync)
		{
			ParameterHelper.CheckNullParameter(externalThirdFilter.Mode, "externalThirdFilter.Mode");
		}
		ParameterHelper.CheckNullParameter(businessResult, "businessResult");
		SyncSqlQueryService.CheckSyncNullParameter(externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync);
		using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew);
		using Connect connect = new Connect();
		connect.Open();
		// The shared columns are written by AddThird; this row holds only the external-specific
		// part and reuses the third's Id as ExternalThirdId.
		string value = "INSERT INTO PV.ExternalThird (ExternalThirdId, DomainId, JuridicalStatusId, FarmGroupId, CompanyId, ApprovalNumber, IsVisible, PoliceNumber, ExtranjeroId)\r\n                                            VALUES (@ExternalThirdId, @DomainId, @JuridicalStatusId, @FarmGroupId, @CompanyId, @ApprovalNumber, @IsVisible, @PoliceNumber, @ExtranjeroId);";
		foreach (ExternalThird item in from item in externalThirds
			where item != null
			select item)
		{
			// AddThird runs for all items before any ExternalThird insert, and the loop stops at
			// the first item that leaves the result unsuccessful.
			AddThird(item, connect, businessResult);
			if (!businessResult.IsSuccess)
			{
				break;
			}
		}
		if (businessResult.HasViolations())
		{
			// Returning here without Complete lets the scope be disposed uncompleted, so the Third
			// rows already written by AddThird are rolled back.
			return;
		}
		foreach (ExternalThird externalThird in from item in externalThirds
			where item != null
			select item)
		{
			try
			{
				using SqlCommand sqlCommand = connect.CreateSqlCommand(value);
				sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ExternalThirdId", externalThird.Id));
				sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				// The enum member's string value is parsed as the integer stored in the column;
				// None is written as NULL, which LoadExternalThirds reads back as None.
				if (externalThird.ThirdDescription.JuridicalStatusId == JuridicalStatusKinds.None)
				{
					sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@JuridicalStatusId", null));
				}
				else
				{
					sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@JuridicalStatusId", Convert.ToInt32(EnumHelperPV.StringValueOf(externalThird.ThirdDescription.JuridicalStatusId), CultureInfo.InvariantCulture)));
				}
				sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@ApprovalNumber", externalThird.Description.ApprovalNumber));
				// IsVisible goes through an int parameter; LoadExternalThirds reads it back with
				// GetSmallIntFromDataReader.
				sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", externalThird.Description.IsVisible));
				sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@PoliceNumber", externalThird.Description.PoliceNumber));
				sqlCommand.Parameters.Add(SqlQueryService.CreateNullableBoolParameter("@ExtranjeroId", externalThird.Description.ExtranjeroId));
				// In sync mode each link follows whether its id is filled, as in the update, so a
				// third with both ids keeps both; otherwise the mode decides. A link that does not
				// apply is stored as NULL.
				bool isCompanyLink = (externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync && !GuidHelper.IsNullOrEmpty(externalThird.Description.CompanyId)) || externalThirdFilter.Mode == ExternalThirdMode.ForCompany;
				// Example: in sync a third with CompanyId C and an empty FarmGroupId gives
				// isCompanyLink true and isFarmGroupLink false, so CompanyId is C and FarmGroupId
				// is NULL; outside sync in ForFarmGroup mode only FarmGroupId is written, even
				// when CompanyId is filled.
				bool isFarmGroupLink = (externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync && !GuidHelper.IsNullOrEmpty(externalThird.Description.FarmGroupId)) || externalThirdFilter.Mode == ExternalThirdMode.ForFarmGroup;
				sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", isFarmGroupLink ? externalThird.Description.FarmGroupId : null));
				sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CompanyId", isCompanyLink ? externalThird.Description.CompanyId : null));
				// The sync context is attached to the command before it runs, as on every other
				// write to PV.ExternalThird.
				SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
				sqlCommand.ExecuteNonQuery();
			}
			catch (SqlException ex)
			{
				// The handler gets the failing third so the violation can point at it; the break
				// stops further inserts, and the recorded violation keeps the scope from
				// completing.
				new SqlDataExceptionHandlerExternalThird().Analyze(ex, externalThird, businessResult);
				break;
			}
		}
		if (!businessResult.HasViolations())
		{
			// Completes only when both loops recorded no violation; otherwise every Third and
			// ExternalThird row of this call is rolled back.
			transactionScope.Complete();
		}
	}

	/// <summary>
	/// Returns the matching thirds with the parts chosen by the info-level flags. Early exits and a
	/// SqlException give an empty collection, while a violation recorded before the main query runs
	/// (threshold or rights lookup) leaves the collection unset and null is returned.
	/// </summary>
	public static ExternalThirdCollection LoadExternalThirds(ExternalThirdFilter externalThirdFilter, ExternalThirdInfoLevels externalThirdInfoLevels, BusinessResult businessResult)
	{
		ParameterHelper.CheckNullParameter(externalThirdFilter, "externalThirdFilter");
		ParameterHelper.CheckNullParameter(externalThirdInfoLevels, "externalThirdInfoLevels");
		// Mode and DefaultFilterSettings drive the non-sync SQL and are required only there; sync
		// uses SyncFilter instead.
		if (externalThirdFilter.FilterInfoLevels != FilterInfoLevels.Sync)
		{
			ParameterHelper.CheckNullParameter(externalThirdFilter.Mode, "externalThirdFilter.Mode");
			ParameterHelper.CheckNullParameter(externalThirdFilter.DefaultFilterSettings, "externalThirdFilter.DefaultFilterSettings");
		}
		ParameterHelper.CheckNullParameter(businessResult, "businessResult");
		SyncSqlQueryService.CheckSyncNullParameter(externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync);
		// Declared outside the reader loop, so they keep their last value between rows; in each
		// mode that uses them they are read again on every row before being used.
		Guid companyId = Guid.Empty;
		Guid farmGroupId = Guid.Empty;
		ExternalThirdCollection externalThirdCollection = null;
		ExternalThird externalThird;
		string commandText;
		int? nullableIntFromDataReader;
		// Stays empty except in ForFarmGroup mode for Ccpta or Industry, which is also the only
		// path where the command built from it is executed.
		string queryForGetCompaniesOfFarmGroups = string.Empty;
		SqlCommand companiesOfFarmGroupsCommand;
		// Read once; when it is Delete the query gets no WHERE clause and each row yields only its
		// Id.
		SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
		using (Connect connect = new Connect())
		{
			connect.Open();
			CustomerKind solutionCustomerKindServerHelper = FunctionManagerServerHelper.GetSolutionCustomerKind();
			// For Industry and Ccpta an empty id list for the current mode means no third can
			// match, so an empty collection is returned without querying. Example: ForCompany with
			// CompanyIds of count 0 returns at once.
			if (externalThirdFilter.FilterInfoLevels != FilterInfoLevels.Sync && (solutionCustomerKindServerHelper == CustomerKind.Industry || solutionCustomerKindServerHelper == CustomerKind.Ccpta) && ((externalThirdFilter.Mode == ExternalThirdMode.ForCompany && (externalThirdFilter.DefaultFilterSettings.CompanyIds == null || externalThirdFilter.DefaultFilterSettings.CompanyIds.Count == 0)) || (externalThirdFilter.Mode == ExternalThirdMode.ForFarmGroup && (externalThirdFilter.DefaultFilterSettings.FarmGroupIds == null || externalThirdFilter.DefaultFilterSettings.FarmGroupIds.Count == 0))))
			{
				return new ExternalThirdCollection();
			}
			// A sync load needs at least one company or farm group id; with both lists null or
			// empty it returns an empty collection.
			if (externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync && (externalThirdFilter.SyncFilter.CompanyIds == null || externalThirdFilter.SyncFilter.CompanyIds.Count == 0) && (externalThirdFilter.SyncFilter.FarmGroupIds == null || externalThirdFilter.SyncFilter.FarmGroupIds.Count == 0))
			{
				return new ExternalThirdCollection();
			}
			// Id is always selected; it is the only column read for rows when syncAction is
			// Delete.
			commandText = " @SELECT PV.Third.Id";
			if ((externalThirdInfoLevels & ExternalThirdInfoLevels.Common) == ExternalThirdInfoLevels.Common)
			{
				// JuridicalStatusId comes from PV.ExternalThird and the rest from PV.Third; region
				// and country codes come from correlated subqueries, and City from the left-joined
				// PV.City, so a third without a city is still returned.
				commandText += ", PV.ExternalThird.JuridicalStatusId as JuridicalStatusId,                                \r\n                                PV.Third.FirstName as FirstName, \r\n                                PV.Third.Name as Name,\r\n                                PV.Third.NationalIdentification as NationalIdentification,\r\n                                PV.Third.Address as Address,\r\n                                PV.Third.AddressComplement as AddressComplement,\r\n                                PV.Third.Region as Region,\r\n                                (SELECT PV.RegionLevel2.Code\r\n                                    FROM PV.RegionLevel2\r\n                                    WHERE PV.RegionLevel2.LocationId = PV.Third.RegionLevel2LocationId\r\n                                ) as RegionLevel2Code,\r\n                                (SELECT PV_System.Country.Code\r\n                                    FROM PV_System.Country\r\n                                    WHERE PV_System.Country.LocationId = PV.Third.CountryLocationId\r\n                                ) as CountryCode,\r\n                                PV.City.Name as City,\r\n                                PV.Third.CityId as CityId,\r\n                                PV.Third.CityCode as CityCode,\r\n\r\n                                PV.Third.PostalCode as PostalCode,\r\n                                PV.Third.PostalCodeCityId as PostalCodeCityId,\r\n\r\n                                PV.Third.PostOfficePostalCode as PostOfficePostalCode,\r\n                                PV.Third.PostOfficePostalCodeCityId as PostOfficePostalCodeCityId,\r\n\r\n                                PV.Third.PostOfficeCity as PostOfficeCity,\r\n                                PV.Third.PostOfficeCityId as PostOfficeCityId,\r\n                                \r\n                                PV.Third.PostOfficeNumber as PostOfficeNumber,\r\n                                PV.Third.PostOfficeCedex as PostOfficeCedex,\r\n                                PV.Third.Telephone as Telephone, \r\n                                PV.Third.MobilePhone as MobilePhone,\r\n                                PV.Third.Fax as Fax, \r\n                                PV.Third.EmailAddress as EmailAddress, \r\n                                PV.Third.UrlAddress as UrlAddress, \r\n                                PV.Third.Comment as Comment,\r\n                                PV.Third.ImageId as ImageId,\r\n                                PV.Third.AspectId as AspectId";
			}
			if ((externalThirdInfoLevels & ExternalThirdInfoLevels.Description) == ExternalThirdInfoLevels.Description)
			{
				commandText += ",  PV.ExternalThird.IsVisible as IsVisible,\r\n                                                    PV.ExternalThird.ApprovalNumber as ApprovalNumber, \r\n                                                    PV.ExternalThird.PoliceNumber as PoliceNumber,\r\n                                                    PV.ExternalThird.ExtranjeroId as ExtranjeroId";
				// These two conditions must stay in step with those around the CompanyId and
				// FarmGroupId reads further down, or the reader would ask for a column the query
				// does not return.
				if (externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync || externalThirdFilter.Mode == ExternalThirdMode.ForCompany)
				{
					commandText += ", PV.ExternalThird.CompanyId as CompanyId";
				}
				if (externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync || externalThirdFilter.Mode == ExternalThirdMode.ForFarmGroup)
				{
					commandText += ", PV.ExternalThird.FarmGroupId as FarmGroupId ";
				}
			}
			// The inner join keeps only ExternalThird rows that have a matching Third row.
			commandText += "   @FROM PV.ExternalThird\r\n                                                    INNER JOIN PV.Third ON (PV.Third.Id = PV.ExternalThird.ExternalThirdId)\r\n                                                    LEFT OUTER JOIN PV.City ON (PV.City.Id = PV.Third.CityId)";
			if (syncAction != SyncAction.Delete)
			{
				// Both tables are filtered on the same domain, so a third whose two rows belong to
				// different domains is not returned.
				commandText += "   @WHERE PV.ExternalThird.DomainId = @DomainId\r\n                                                    AND PV.Third.DomainId = @DomainId";
				if (externalThirdFilter.FilterInfoLevels != FilterInfoLevels.Sync)
				{
					switch (externalThirdFilter.Mode)
					{
					case ExternalThirdMode.ForCompany:
						// Only thirds linked to one of the requested companies; a NULL CompanyId
						// never matches.
						commandText += "   AND PV.ExternalThird.CompanyId IS NOT NULL \r\n                                                AND PV.ExternalThird.CompanyId IN (SELECT Id FROM @CompanyIds) ";
						break;
					case ExternalThirdMode.ForFarmGroup:
						// Ccpta and Industry filter on the requested farm groups and also prepare
						// the lookup of those farm groups' companies used later for the merged
						// result.
						if (solutionCustomerKindServerHelper == CustomerKind.Ccpta || solutionCustomerKindServerHelper == CustomerKind.Industry)
						{
							commandText += "   AND PV.ExternalThird.FarmGroupId IS NOT NULL\r\n                                                        AND PV.ExternalThird.FarmGroupId IN (SELECT Id FROM @FarmGroupIds) ";
							queryForGetCompaniesOfFarmGroups = "  SELECT DISTINCT PV.FarmGroup.CompanyId as CompanyId\r\n                                                                    FROM PV.FarmGroup\r\n                                                                    WHERE PV.FarmGroup.DomainId = @DomainId\r\n                                                                    AND PV.FarmGroup.Id IN (SELECT Id FROM @FarmGroupIds); ";
						}
						if (solutionCustomerKindServerHelper == CustomerKind.Farmer)
						{
							// For Farmer the farm group is the one of the FarmLabor row named by
							// @FarmLaborId, bound later to the current third; if that row does not
							// exist the subquery yields NULL and no row matches.
							commandText += "   AND PV.ExternalThird.FarmGroupId IS NOT NULL\r\n                                                                AND PV.ExternalThird.FarmGroupId = (SELECT PV.FarmLabor.FarmGroupId\r\n                                                            FROM PV.FarmLabor\r\n                                                            WHERE PV.FarmLabor.FarmLaborId = @FarmLaborId\r\n                                                                                                    AND PV.FarmLabor.DomainId = @DomainId) ";
						}
						break;
					}
					// Hides thirds whose IsVisible is not 1, which includes those hidden by a
					// logical delete.
					if (externalThirdFilter.DefaultFilterSettings.DisplayOnlyVisibleInList)
					{
						commandText += " AND PV.ExternalThird.IsVisible = 1 ";
					}
					// Outside sync an id restriction applies only when the list has at least one
					// id; null or empty means no restriction.
					if (externalThirdFilter.Ids != null && externalThirdFilter.Ids.Count > 0)
					{
						commandText += "   AND PV.Third.Id IN (SELECT Id FROM @IdsToLoad)";
					}
				}
				else
				{
					if (externalThirdFilter.SyncFilter.CompanyIds != null && externalThirdFilter.SyncFilter.CompanyIds.Count > 0)
					{
						// With both lists filled a third matches when either its company or its
						// farm group is listed; with only companies, only the company test
						// applies. Example: CompanyIds {C} and FarmGroupIds {F} return thirds
						// linked to C or to F.
						commandText = ((externalThirdFilter.SyncFilter.FarmGroupIds == null || externalThirdFilter.SyncFilter.FarmGroupIds.Count <= 0) ? (commandText + "   AND (PV.ExternalThird.CompanyId IN (SELECT Id FROM @CompanyIds))") : (commandText + "   AND (PV.ExternalThird.CompanyId IN (SELECT Id FROM @CompanyIds)\r\n                                                        OR PV.ExternalThird.FarmGroupId IN (SELECT Id FROM @FarmGroupIds))"));
					}
					else if (externalThirdFilter.SyncFilter.FarmGroupIds != null && externalThirdFilter.SyncFilter.FarmGroupIds.Count > 0)
					{
						commandText += "   AND (PV.ExternalThird.FarmGroupId IN (SELECT Id FROM @FarmGroupIds))";
					}
					if (externalThirdFilter.SyncFilter.ThirdKinds != ThirdKinds.None)
					{
						// Keeps thirds that have at least one of the selected kinds in
						// PV.Third_ThirdKind.
						commandText += "   AND\r\n                                                            PV.Third.Id IN (SELECT\r\n\t\t\t\t\t\t                                                            PV.Third_ThirdKind.ThirdId\r\n\t\t\t\t\t                                                            FROM\r\n\t\t\t\t\t\t                                                            PV.Third_ThirdKind\r\n\t\t\t\t\t                                                            WHERE \r\n\t\t\t\t\t\t                                                            PV.Third_ThirdKind.ThirdKindId IN (SELECT Id FROM @ThirdKinds)) ";
					}
					// Unlike the non-sync case, any non-null list applies, so an empty IdsToLoad
					// in sync returns no rows.
					if (externalThirdFilter.SyncFilter.IdsToLoad != null)
					{
						commandText += "   AND PV.Third.Id IN (SELECT Id FROM @IdsToLoad)";
					}
				}
			}
			commandText += ";";
			try
			{
				BusinessResult thresholdResult = new BusinessResult();
				// The threshold is read into its own result and merged; its value is passed on to
				// CompleteQuery and, in sync, to SaveLastEntityId.
				int thresholdValue = ThresholdService.GetThresholdValue(ThresholdConcept.ExternalThird, connect, thresholdResult);
				businessResult.Merge(thresholdResult);
				if (!businessResult.HasViolations())
				{
					// Created even when its text is empty; it is only executed on the Ccpta or
					// Industry farm-group path where the text was set.
					companiesOfFarmGroupsCommand = connect.CreateSqlCommand(queryForGetCompaniesOfFarmGroups);
					using SqlCommand sqlCommand = connect.CreateSqlCommand(commandText);
					sqlCommand.Parameters.Clear();
					sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
					if (externalThirdFilter.FilterInfoLevels != FilterInfoLevels.Sync)
					{
						switch (externalThirdFilter.Mode)
						{
						case ExternalThirdMode.ForCompany:
							// In any solution kind other than Industry and Ccpta, the SQL still
							// refers to @CompanyIds, so it is bound too (empty when no company is
							// set), beside the current user id.
							if (solutionCustomerKindServerHelper == CustomerKind.Industry || solutionCustomerKindServerHelper == CustomerKind.Ccpta)
							{
								// For these kinds the early return above has already ensured the
								// list holds at least one id.
								sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", externalThirdFilter.DefaultFilterSettings.CompanyIds));
							}
							else
							{
								sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", externalThirdFilter.DefaultFilterSettings.CompanyIds ?? new List<Guid>()));
								sqlCommand.Parameters.Add(SqlQueryService.CreateCurrentUserIdParameter());
							}
							break;
						case ExternalThirdMode.ForFarmGroup:
							if (solutionCustomerKindServerHelper == CustomerKind.Ccpta || solutionCustomerKindServerHelper == CustomerKind.Industry)
							{
								// The farm group list is bound twice, once on the company lookup
								// command and once on the main query, because each command has its
								// own parameters.
								companiesOfFarmGroupsCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", externalThirdFilter.DefaultFilterSettings.FarmGroupIds));
								companiesOfFarmGroupsCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
								sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", externalThirdFilter.DefaultFilterSettings.FarmGroupIds));
							}
							else
							{
								// For other kinds the current third fills @FarmLaborId; if reading
								// it records a violation the load ends with an empty collection.
								Guid currentThird = PVContextService.GetCurrentThird(connect, businessResult);
								if (businessResult.HasViolations())
								{
									return new ExternalThirdCollection();
								}
								sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmLaborId", currentThird));
							}
							break;
						}
						// Same condition as the one that added the @IdsToLoad clause, so the
						// parameter exists exactly when the text needs it.
						if (externalThirdFilter.Ids != null && externalThirdFilter.Ids.Count > 0)
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", externalThirdFilter.Ids));
						}
					}
					else
					{
						// Each sync table parameter is bound under the same tests that put its
						// clause into the text.
						if (externalThirdFilter.SyncFilter.CompanyIds != null && externalThirdFilter.SyncFilter.CompanyIds.Count > 0)
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CompanyIds", externalThirdFilter.SyncFilter.CompanyIds));
						}
						if (externalThirdFilter.SyncFilter.FarmGroupIds != null && externalThirdFilter.SyncFilter.FarmGroupIds.Count > 0)
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FarmGroupIds", externalThirdFilter.SyncFilter.FarmGroupIds));
						}
						if (externalThirdFilter.SyncFilter.ThirdKinds != ThirdKinds.None)
						{
							// The flags value is split into its selected members; None is skipped,
							// and each other member's data value is parsed as the integer kind id
							// sent in @ThirdKinds.
							List<ThirdKinds> selectedThirdKinds = externalThirdFilter.SyncFilter.ThirdKinds.GetAllSelectedItems<ThirdKinds>().ToList();
							List<int> thirdKindIds = new List<int>();
							foreach (ThirdKinds item in selectedThirdKinds)
							{
								if (item != ThirdKinds.None)
								{
									thirdKindIds.Add(int.Parse(EnumHelper.GetDataValue(item), CultureInfo.InvariantCulture));
								}
							}
							sqlCommand.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ThirdKinds", thirdKindIds));
						}
						if (externalThirdFilter.SyncFilter.IdsToLoad != null)
						{
							sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@IdsToLoad", externalThirdFilter.SyncFilter.IdsToLoad));
						}
					}
					// Called after every parameter is bound, with the table, key column, threshold
					// and filter.
					SqlQueryService.CompleteQuery(sqlCommand, "PV.ExternalThird", "ExternalThirdId", thresholdValue, externalThirdFilter);
					// Tested on Mode alone, so it also applies when a sync filter carries
					// ForFarmGroup.
					if (externalThirdFilter.Mode == ExternalThirdMode.ForFarmGroup)
					{
						FunctionManager functions = ComputeRightDalService.GetFunctions(connect, businessResult);
						if (!businessResult.HasViolations())
						{
							List<Guid> companyIds;
							// Only Ccpta and Industry solutions whose function "22" exists and is
							// not NotDisplayble get the company-merged result.
							if ((solutionCustomerKindServerHelper == CustomerKind.Ccpta || solutionCustomerKindServerHelper == CustomerKind.Industry) && functions.GetFunction("22") != null && functions.GetFunction("22").RightType != RightType.NotDisplayble)
							{
								companyIds = new List<Guid>();
								// Collects the distinct companies that own the requested farm
								// groups.
								using (SqlDataReader companyReader = companiesOfFarmGroupsCommand.ExecuteReader())
								{
									while (companyReader.Read())
									{
										companyIds.Add(SqlQueryService.GetGuidFromDataReader(companyReader, "CompanyId"));
									}
								}
								// Skipped when no company was found or when MergeLevel is
								// ForCompany.
								if (companyIds != null && companyIds.Count > 0 && externalThirdFilter.MergeLevel != Common.Third.MergeFarmGroup.MergeLevel.ForCompany)
								{
									// A deep copy keeps the caller's filter unchanged; switching
									// it to ForCompany keeps the recursive call out of this
									// farm-group block, so it recurses only once.
									ExternalThirdFilter companyFilter = CloneableManager.DeepCopy(externalThirdFilter);
									companyFilter.Mode = ExternalThirdMode.ForCompany;
									companyFilter.DefaultFilterSettings = new DefaultFilterSettings
									{
										CompanyIds = companyIds,
										DisplayOnlyVisibleInList = externalThirdFilter.DefaultFilterSettings.DisplayOnlyVisibleInList
									};
									// The recursive call shares businessResult and fills the
									// collection first, so a later violation still leaves these
									// rows in the returned collection.
									externalThirdCollection = LoadExternalThirds(companyFilter, externalThirdInfoLevels, businessResult);
									if (!businessResult.HasViolations())
									{
										// The companies themselves are loaded as units, with basic
										// data and their associations.
										CompanyCollection companyCollection = CompanyDalService.LoadCompanies(new CompanyFilter
										{
											LoadingLevel = LoadingLevel.Basic,
											CompanyKind = CompanyKind.Unit,
											CompanyInfoLevel = CompanyInfoLevels.Association
										}, companyIds, businessResult);
										if (!businessResult.HasViolations())
										{
											if (externalThirdCollection == null)
											{
												externalThirdCollection = new ExternalThirdCollection();
											}
											if (companyCollection != null)
											{
												foreach (Company company in companyCollection)
												{
													// Each company unit is added as an ExternalThird of
													// kind Unit, visible, with the company's Id and
													// ThirdDescription. Example: for one company C the
													// collection holds C's linked thirds, then unit C,
													// then the farm-group thirds read below.
													externalThirdCollection.Add(new ExternalThird
													{
														Id = company.Id,
														ThirdDescription = company.ThirdDescription,
														Description = new ExternalThirdDescription
														{
															Kind = ExternalThirdKind.Unit,
															IsVisible = 1,
															ExtranjeroId = false
														}
													});
												}
											}
										}
									}
								}
							}
						}
					}
					if (!businessResult.HasViolations())
					{
						// The main query's rows are appended after anything the farm-group merge
						// already put in the collection.
						using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
						{
							if (externalThirdCollection == null)
							{
								externalThirdCollection = new ExternalThirdCollection();
							}
							while (sqlDataReader.Read())
							{
								externalThird = new ExternalThird
								{
									Id = SyncSqlQueryService.GetEntityId<Guid>(sqlDataReader, "Id")
								};
								// For a sync delete only the Id is filled; the descriptions keep
								// whatever the constructor gave them.
								if (syncAction != SyncAction.Delete)
								{
									if ((externalThirdInfoLevels & ExternalThirdInfoLevels.Common) == ExternalThirdInfoLevels.Common)
									{
										nullableIntFromDataReader = SqlQueryService.GetNullableIntFromDataReader(sqlDataReader, "JuridicalStatusId");
										// NULL maps to None and any other value is turned back
										// into the enum through its string form, the reverse of
										// the write in AddExternalThirds.
										externalThird.ThirdDescription.JuridicalStatusId = ((!nullableIntFromDataReader.HasValue) ? JuridicalStatusKinds.None : EnumHelperPV.EnumValueOf<JuridicalStatusKinds>(nullableIntFromDataReader.Value.ToString(CultureInfo.InvariantCulture)));
										externalThird.ThirdDescription.FirstName = SqlQueryService.GetStringFromDataReader(sqlDataReader, "FirstName");
										externalThird.ThirdDescription.Name = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Name");
										externalThird.ThirdDescription.NationalIdentification = SqlQueryService.GetStringFromDataReader(sqlDataReader, "NationalIdentification");
										externalThird.ThirdDescription.Telephone = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Telephone");
										externalThird.ThirdDescription.MobilePhone = SqlQueryService.GetStringFromDataReader(sqlDataReader, "MobilePhone");
										externalThird.ThirdDescription.Fax = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Fax");
										externalThird.ThirdDescription.Email = SqlQueryService.GetStringFromDataReader(sqlDataReader, "EmailAddress");
										externalThird.ThirdDescription.UrlAddress = SqlQueryService.GetStringFromDataReader(sqlDataReader, "UrlAddress");
										externalThird.ThirdDescription.Comment = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Comment");
										externalThird.ThirdDescription.ImageId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "ImageId");
										// Only the aspect's Id is set here; an empty id leaves
										// Aspect unset, and the full aspect may be loaded later in
										// sync.
										Guid guidFromDataReader = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "AspectId");
										if (!GuidHelper.IsNullOrEmpty(guidFromDataReader))
										{
											externalThird.ThirdDescription.Aspect = new Aspect
											{
												Id = guidFromDataReader
											};
										}
										// Kinds are loaded per row with the shared result; on a
										// violation the break stops reading and the third being
										// built is not added.
										externalThird.ThirdDescription.ThirdKind = LoadThirdKinds(externalThird.Id, businessResult);
										if (businessResult.HasViolations())
										{
											break;
										}
										externalThird.ThirdDescription.PostalAddress.Address = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Address");
										externalThird.ThirdDescription.PostalAddress.AddressComplement = SqlQueryService.GetStringFromDataReader(sqlDataReader, "AddressComplement");
										externalThird.ThirdDescription.PostalAddress.Region = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Region");
										externalThird.ThirdDescription.PostalAddress.RegionCode = SqlQueryService.GetStringFromDataReader(sqlDataReader, "RegionLevel2Code");
										externalThird.ThirdDescription.PostalAddress.CountryCodeISO = SqlQueryService.GetStringFromDataReader(sqlDataReader, "CountryCode");
										externalThird.ThirdDescription.PostalAddress.City = SqlQueryService.GetStringFromDataReader(sqlDataReader, "City");
										externalThird.ThirdDescription.PostalAddress.CityCode = SqlQueryService.GetStringFromDataReader(sqlDataReader, "CityCode");
										// A null guid gives an empty string through Nullable
										// ToString, so a missing city id is stored as "".
										externalThird.ThirdDescription.PostalAddress.CityId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "CityId").ToString();
										externalThird.ThirdDescription.PostalAddress.PostalCodeCityId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "PostalCodeCityId").ToString();
										externalThird.ThirdDescription.PostalAddress.PostalCode = SqlQueryService.GetStringFromDataReader(sqlDataReader, "PostalCode");
										externalThird.ThirdDescription.PostalAddress.PostOfficeNumber = SqlQueryService.GetStringFromDataReader(sqlDataReader, "PostOfficeNumber");
										externalThird.ThirdDescription.PostalAddress.PostOfficePostalCode = SqlQueryService.GetStringFromDataReader(sqlDataReader, "PostOfficePostalCode");
										externalThird.ThirdDescription.PostalAddress.PostOfficeCity = SqlQueryService.GetStringFromDataReader(sqlDataReader, "PostOfficeCity");
										externalThird.ThirdDescription.PostalAddress.PostOfficeCityId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "PostOfficeCityId").ToString();
										externalThird.ThirdDescription.PostalAddress.PostOfficePostalCodeCityId = SqlQueryService.GetNullableGuidFromDataReader(sqlDataReader, "PostOfficePostalCodeCityId").ToString();
										externalThird.ThirdDescription.PostalAddress.PostOfficeCedex = SqlQueryService.GetStringFromDataReader(sqlDataReader, "PostOfficeCedex");
									}
									else
									{
										// Without the Common flag ThirdDescription is null, so
										// callers must not expect it.
										externalThird.ThirdDescription = null;
									}
									if ((externalThirdInfoLevels & ExternalThirdInfoLevels.Description) == ExternalThirdInfoLevels.Description)
									{
										externalThird.Description.ApprovalNumber = SqlQueryService.GetStringFromDataReader(sqlDataReader, "ApprovalNumber");
										externalThird.Description.PoliceNumber = SqlQueryService.GetStringFromDataReader(sqlDataReader, "PoliceNumber");
										externalThird.Description.IsVisible = SqlQueryService.GetSmallIntFromDataReader(sqlDataReader, "IsVisible");
										externalThird.Description.ExtranjeroId = SqlQueryService.GetNullableBoolFromDataReader(sqlDataReader, "ExtranjeroId");
										// Both links are cleared first so only the link that
										// applies to this mode or row is returned.
										externalThird.Description.CompanyId = null;
										externalThird.Description.FarmGroupId = null;
										if (externalThirdFilter.Mode == ExternalThirdMode.ForCompany || externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync)
										{
											companyId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "CompanyId");
										}
										if (externalThirdFilter.Mode == ExternalThirdMode.ForFarmGroup || externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync)
										{
											farmGroupId = SqlQueryService.GetGuidFromDataReader(sqlDataReader, "FarmGroupId");
										}
										// Kind follows the last matching test. Example: a sync row
										// with both ids gets Company, then FarmGroup, and keeps
										// both ids; in ForCompany mode Kind is Company even when
										// the column held no company.
										if (externalThirdFilter.Mode == ExternalThirdMode.ForCompany || (externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync && !GuidHelper.IsNullOrEmpty(companyId)))
										{
											externalThird.Description.Kind = ExternalThirdKind.Company;
											externalThird.Description.CompanyId = companyId;
										}
										if (externalThirdFilter.Mode == ExternalThirdMode.ForFarmGroup || (externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync && !GuidHelper.IsNullOrEmpty(farmGroupId)))
										{
											externalThird.Description.Kind = ExternalThirdKind.FarmGroup;
											externalThird.Description.FarmGroupId = farmGroupId;
										}
									}
									else
									{
										// Without the Description flag Description is null.
										externalThird.Description = null;
									}
								}
								externalThirdCollection.Add(externalThird);
							}
							if (externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync)
							{
								// In sync the collection, an id selector and the threshold are
								// handed on after reading.
								SyncSqlQueryService.SaveLastEntityId(externalThirdCollection, (ExternalThird item) => item.Id, thresholdValue);
							}
						}
						// In sync with LoadAspect the aspects found above are loaded together,
						// once, instead of per third.
						if (externalThirdCollection != null && externalThirdCollection.Any() && externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync && externalThirdFilter.SyncFilter.LoadAspect)
						{
							List<Guid> aspectIds = (from item in externalThirdCollection
								where item.ThirdDescription != null && item.ThirdDescription.Aspect != null && item.ThirdDescription.Aspect.Id != Guid.Empty
								select item.ThirdDescription.Aspect.Id).ToList();
							if (aspectIds.IsNotNullOrEmpty())
							{
								BusinessResult aspectResult = new BusinessResult();
								// Loaded aspects replace the Id-only placeholders by matching Id;
								// a placeholder without a loaded match is kept as it is.
								AspectCollection aspects = new AspectDalService().LoadAspects(connect, aspectIds, aspectResult);
								businessResult.Merge(aspectResult);
								if (!businessResult.HasViolations() && aspects != null && aspects.Any())
								{
									foreach (ExternalThird loadedExternalThird in externalThirdCollection)
									{
										if (loadedExternalThird.ThirdDescription.Aspect != null && loadedExternalThird.ThirdDescription.Aspect.Id != Guid.Empty)
										{
											Aspect aspect = aspects.FirstOrDefault((Aspect asp) => asp.Id == loadedExternalThird.ThirdDescription.Aspect.Id);
											if (aspect != null)
											{
												loadedExternalThird.ThirdDescription.Aspect = aspect;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (SqlException ex)
			{
				// Any rows already read are dropped, and the caller gets an empty collection with
				// the violation in businessResult.
				new SqlDataExceptionHandlerExternalThird().Analyze(ex, businessResult);
				return new ExternalThirdCollection();
			}
		}
		return externalThirdCollection;
	}

	/// <summary>
	/// Updates the Third part (when Common is set) and the ExternalThird row of each non-null item
	/// in one RequiresNew transaction; the first failure stops the loop and nothing is committed.
	/// </summary>
	public static void UpdateExternalThirds(ExternalThirdCollection externalThirds, ExternalThirdFilter externalThirdFilter, ExternalThirdInfoLevels externalThirdInfoLevels, BusinessResult businessResult)
	{
		ParameterHelper.CheckNullParameter(externalThirds, "externalThirds");
		ParameterHelper.CheckNullParameter(externalThirdInfoLevels, "externalThirdInfoLevels");
		if (externalThirdFilter.FilterInfoLevels != FilterInfoLevels.Sync)
		{
			ParameterHelper.CheckNullParameter(externalThirdFilter.Mode, "externalThirdFilter.Mode");
		}
		ParameterHelper.CheckNullParameter(businessResult, "businessResult");
		SyncSqlQueryService.CheckSyncNullParameter(externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync);
		using TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew);
		using Connect connect = new Connect();
		connect.Open();
		IEnumerable<ExternalThird> enumerable = from item in externalThirds
			where item != null
			select item;
		// The shared Third row is updated only when Common is requested, and the loop stops at the
		// first unsuccessful third.
		if ((externalThirdInfoLevels & ExternalThirdInfoLevels.Common) == ExternalThirdInfoLevels.Common)
		{
			foreach (ExternalThird thirdToUpdate in enumerable)
			{
				UpdateThird(thirdToUpdate, ThirdInfoLevels.Description, connect, businessResult);
				if (!businessResult.IsSuccess)
				{
					break;
				}
			}
		}
		if (businessResult.HasViolations())
		{
			// Returning without Complete rolls back the Third updates already made.
			return;
		}
		foreach (ExternalThird externalThird in enumerable)
		{
			try
			{
				// Must run before the update helpers: it compares the stored FarmGroupId with the
				// new one, and after the update they would be equal and nothing would be removed.
				DeleteExternalThirdAssociationForMergeFarmGroup(businessResult, connect, externalThird);
				if ((externalThirdInfoLevels & ExternalThirdInfoLevels.Description) == ExternalThirdInfoLevels.Description)
				{
					// Each helper checks its own condition, so in sync a third with both ids runs
					// both and ApprovalNumber, PoliceNumber and IsVisible are written twice with
					// the same values.
					UpdateFarmExternalThird(externalThirdFilter, businessResult, connect, externalThird);
					UpdateCompanyExternalThird(externalThirdFilter, businessResult, connect, externalThird);
				}
				else
				{
					// Without the Description flag no ExternalThird column is written here; the
					// row is locked with the sync context, keyed by ExternalThirdId.
					SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.ExternalThird", new List<TableKeyColumn>(1)
					{
						new TableKeyColumn
						{
							Name = "ExternalThirdId",
							Value = externalThird.Id.ToString()
						}
					}, connect, businessResult);
				}
				// Skipped once any earlier step left the result unsuccessful, though the loop goes
				// on to the next third.
				if (businessResult.IsSuccess)
				{
					UpdateCommonDataExternalThird(externalThirdInfoLevels, businessResult, connect, externalThird);
				}
			}
			catch (SqlException ex)
			{
				// The first SqlException is analyzed with its third and ends the loop; the
				// recorded violation keeps the transaction from completing.
				new SqlDataExceptionHandlerExternalThird().Analyze(ex, externalThird, businessResult);
				break;
			}
		}
		if (!businessResult.HasViolations())
		{
			transactionScope.Complete();
		}
	}

	/// <summary>
	/// Removes import associations of a third whose stored farm group differs from the new one.
	/// When either FarmGroupId is NULL the comparison is never true, so the query selects 0 and
	/// nothing is removed.
	/// </summary>
	private static void DeleteExternalThirdAssociationForMergeFarmGroup(BusinessResult businessResult, Connect connect, ExternalThird externalThird)
	{
		string commandText = "    IF EXISTS(\r\n                                                                                SELECT  PV.ExternalThird.ExternalThirdId\r\n                                                                                FROM    PV.ExternalThird\r\n                                                                                WHERE   PV.ExternalThird.ExternalThirdId = @ExternalThirdId\r\n                                                                                    AND PV.ExternalThird.FarmGroupId <> @FarmGroupId\r\n                                                                             )\r\n                                                                        SELECT 1\r\n                                                                    ELSE\r\n                                                                        SELECT 0 ;";
		using SqlCommand sqlCommand = connect.CreateSqlCommand(commandText);
		sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ExternalThirdId", externalThird.Id));
		sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
		sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", externalThird.Description.FarmGroupId));
		// SELECT 1 or SELECT 0 returns an int, so the cast holds for both branches.
		if ((int)sqlCommand.ExecuteScalar() == 1)
		{
			BusinessResult deleteAssociationsResult = new BusinessResult();
			// Runs with its own result, merged afterwards, so its violations reach the caller and
			// stop the transaction from completing.
			IEDalService.DeleteAssociations(DeleteMode.FromBusinessIds, new List<Guid>(1) { externalThird.Id }, Concept.ExternalThird, connect, deleteAssociationsResult);
			businessResult.Merge(deleteAssociationsResult);
		}
	}

	/// <summary>
	/// Writes CompanyId with the descriptive columns, under the same condition as isCompanyLink in
	/// AddExternalThirds. Example: ForCompany mode always runs it; in sync it runs only when
	/// CompanyId is filled.
	/// </summary>
	private static void UpdateFarmExternalThird(ExternalThirdFilter externalThirdFilter, BusinessResult businessResult, Connect connect, ExternalThird externalThird)
	{
		if ((externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync && !GuidHelper.IsNullOrEmpty(externalThird.Description.CompanyId)) || externalThirdFilter.Mode == ExternalThirdMode.ForCompany)
		{
			string commandText = "UPDATE PV.ExternalThird\r\n                                                        SET PV.ExternalThird.CompanyId = @CompanyId,\r\n                                                            PV.ExternalThird.ApprovalNumber = @ApprovalNumber,\r\n                                                            PV.ExternalThird.PoliceNumber = @PoliceNumber,\r\n                                                            PV.ExternalThird.IsVisible = @IsVisible\r\n                                                        WHERE PV.ExternalThird.ExternalThirdId = @ExternalThirdId\r\n                                                        AND PV.ExternalThird.DomainId = @DomainId;";
			using SqlCommand sqlCommand = connect.CreateSqlCommand(commandText);
			sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ExternalThirdId", externalThird.Id));
			sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CompanyId", externalThird.Description.CompanyId));
			sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
			sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@ApprovalNumber", externalThird.Description.ApprovalNumber));
			sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@PoliceNumber", externalThird.Description.PoliceNumber));
			sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", externalThird.Description.IsVisible));
			SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
			SqlQueryService.ExecuteUpdateQuery(sqlCommand, businessResult);
		}
	}

	/// <summary>
	/// Writes FarmGroupId with the descriptive columns, under the same condition as isFarmGroupLink
	/// in AddExternalThirds.
	/// </summary>
	private static void UpdateCompanyExternalThird(ExternalThirdFilter externalThirdFilter, BusinessResult businessResult, Connect connect, ExternalThird externalThird)
	{
		if ((externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync && !GuidHelper.IsNullOrEmpty(externalThird.Description.FarmGroupId)) || externalThirdFilter.Mode == ExternalThirdMode.ForFarmGroup)
		{
			string commandText = "UPDATE PV.ExternalThird\r\n                                                        SET PV.ExternalThird.FarmGroupId = @FarmGroupId,\r\n                                                            PV.ExternalThird.ApprovalNumber = @ApprovalNumber,\r\n                                                            PV.ExternalThird.PoliceNumber = @PoliceNumber,\r\n                                                            PV.ExternalThird.IsVisible = @IsVisible                        \r\n                                                        WHERE PV.ExternalThird.ExternalThirdId = @ExternalThirdId\r\n                                                        AND PV.ExternalThird.DomainId = @DomainId;";
			using SqlCommand sqlCommand = connect.CreateSqlCommand(commandText);
			sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ExternalThirdId", externalThird.Id));
			sqlCommand.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmGroupId", externalThird.Description.FarmGroupId));
			sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
			sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@ApprovalNumber", externalThird.Description.ApprovalNumber));
			sqlCommand.Parameters.Add(SqlQueryService.CreateStringParameter("@PoliceNumber", externalThird.Description.PoliceNumber));
			sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@IsVisible", externalThird.Description.IsVisible));
			SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
			SqlQueryService.ExecuteUpdateQuery(sqlCommand, businessResult);
		}
	}

	/// <summary>
	/// Runs only with the Common flag and reads ExtranjeroId from Description, so Description must
	/// be set even when only Common is requested.
	/// </summary>
	private static void UpdateCommonDataExternalThird(ExternalThirdInfoLevels externalThirdInfoLevels, BusinessResult businessResult, Connect connect, ExternalThird externalThird)
	{
		if ((externalThirdInfoLevels & ExternalThirdInfoLevels.Common) == ExternalThirdInfoLevels.Common)
		{
			string commandText = "UPDATE PV.ExternalThird\r\n                                                SET PV.ExternalThird.JuridicalStatusId = @JuridicalStatusId,\r\n                                                    PV.ExternalThird.ExtranjeroId = @ExtranjeroId\r\n                                                WHERE PV.ExternalThird.DomainId = @DomainId\r\n                                                AND PV.ExternalThird.ExternalThirdId = @ExternalThirdId ;";
			using SqlCommand sqlCommand = connect.CreateSqlCommand(commandText);
			// None is written as NULL and other members as their parsed integer, as in the insert.
			if (externalThird.ThirdDescription.JuridicalStatusId == JuridicalStatusKinds.None)
			{
				sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@JuridicalStatusId", null));
			}
			else
			{
				sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@JuridicalStatusId", Convert.ToInt32(EnumHelperPV.StringValueOf(externalThird.ThirdDescription.JuridicalStatusId), CultureInfo.InvariantCulture)));
			}
			sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@ExternalThirdId", externalThird.Id));
			sqlCommand.Parameters.Add(SqlQueryService.CreateNullableBoolParameter("@ExtranjeroId", externalThird.Description.ExtranjeroId));
			sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
			SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
			SqlQueryService.ExecuteUpdateQuery(sqlCommand, businessResult);
		}
	}

	/// <summary>
	/// Logical scope hides the thirds still in use and physically deletes the others; Physical
	/// scope deletes every given id. The two steps run in separate transactions, so the hide can
	/// commit even if the deletion later fails.
	/// </summary>
	public void DeleteExternalThirds(List<Guid> externalThirdIds, FilterBase externalThirdFilter, DeleteScope deleteScope, BusinessResult businessResult)
	{
		ParameterHelper.CheckNullParameter(externalThirdIds, "externalThirdIds");
		ParameterHelper.CheckNullParameter(deleteScope, "deleteScope");
		ParameterHelper.CheckNullParameter(businessResult, "businessResult");
		SyncSqlQueryService.CheckSyncNullParameter(externalThirdFilter.FilterInfoLevels == FilterInfoLevels.Sync);
		// An empty list does nothing, and no connection is opened.
		if (externalThirdIds.Count == 0)
		{
			return;
		}
		string commandText;
		HashSet<Guid> usedExternalThirdIds = null;
		List<Guid> list = null;
		if (deleteScope == DeleteScope.Logical)
		{
			using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
			{
				using (Connect connect = new Connect())
				{
					connect.Open();
					try
					{
						// Returns the subset of ids found in use, reporting through
						// businessResult.
						usedExternalThirdIds = new ExternalThirdRuleService().CheckUsed(externalThirdIds, connect, businessResult);
						if (usedExternalThirdIds != null && usedExternalThirdIds.Count > 0)
						{
							// Used thirds are kept and only hidden (IsVisible = 0), which the
							// visible-only load filter then excludes.
							commandText = "UPDATE PV.ExternalThird\r\n                                                                     SET PV.ExternalThird.IsVisible = 0\r\n                                                                     WHERE PV.ExternalThird.ExternalThirdId IN (SELECT id FROM @usedExternalThirdIds)\r\n                                                                     AND PV.ExternalThird.DomainId = @DomainId;";
							using SqlCommand hideCommand = connect.CreateSqlCommand(commandText);
							hideCommand.Parameters.Clear();
							hideCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@usedExternalThirdIds", usedExternalThirdIds));
							hideCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							SyncSqlQueryService.UseContextInQuery(SyncConcept, hideCommand);
							hideCommand.ExecuteNonQuery();
						}
					}
					catch (SqlException ex)
					{
						new SqlDataExceptionHandlerExternalThird().Analyze(ex, businessResult);
					}
				}
				// Violations of kind UsingError do not block the commit; any other violation rolls
				// the hide back.
				if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null && businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
				{
					transactionScope.Complete();
				}
			}
			// Except also removes duplicates from the input, so each unused id is processed once.
			// If the usage check failed before usedExternalThirdIds was assigned, nothing is deleted.
			list = usedExternalThirdIds == null ? null : externalThirdIds.Except(usedExternalThirdIds).ToList();
		}
		else if (deleteScope == DeleteScope.Physical)
		{
			// All ids are deleted as given, duplicates included.
			list = externalThirdIds;
		}
		// Also returns for any other DeleteScope value, for which list stays null.
		if (list == null || list.Count <= 0)
		{
			return;
		}
		using TransactionScope deleteTransactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew);
		using Connect deleteConnect = new Connect();
		deleteConnect.Open();
		try
		{
			// References in FarmPER and SoilAnalysis are set to NULL and link rows are deleted
			// before the ExternalThird and Third rows, so no row of these tables still points at a
			// removed id.
			commandText = "UPDATE PV.FarmPER\r\n                                                            SET PV.FarmPER.AdvisorId = NULL\r\n                                                            WHERE PV.FarmPER.AdvisorId IN (SELECT id FROM @unusedExternalThirdIds)\r\n                                                            AND PV.FarmPER.DomainId = @DomainId";
			using (SqlCommand sqlCommand = deleteConnect.CreateSqlCommand(commandText))
			{
				sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedExternalThirdIds", list));
				sqlCommand.ExecuteNonQuery();
			}
			commandText = "UPDATE PV.SoilAnalysis\r\n                                                                            SET PV.SoilAnalysis.LaboratoryId = NULL\r\n                                                                            WHERE PV.SoilAnalysis.LaboratoryId IN (SELECT id FROM @unusedExternalThirdIds)\r\n                                                                            AND PV.SoilAnalysis.DomainId = @DomainId;";
			using (SqlCommand sqlCommand = deleteConnect.CreateSqlCommand(commandText))
			{
				sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedExternalThirdIds", list));
				sqlCommand.ExecuteNonQuery();
			}
			commandText = "DELETE ActionSupport_Third \r\n                                                                    FROM PV.ActionSupport_Third \r\n                                                                    WHERE PV.ActionSupport_Third.ThirdId IN (SELECT id FROM @unusedExternalThirdIds)\r\n                                                                    AND PV.ActionSupport_Third.DomainId = @DomainId;";
			using (SqlCommand sqlCommand = deleteConnect.CreateSqlCommand(commandText))
			{
				sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedExternalThirdIds", list));
				sqlCommand.ExecuteNonQuery();
			}
			commandText = "DELETE PV.FarmLaborTeamComposition \r\n                                                                    WHERE ThirdId IN (SELECT Id FROM @unusedExternalThirdIds)\r\n                                                                    AND DomainId = @DomainId;";
			using (SqlCommand sqlCommand = deleteConnect.CreateSqlCommand(commandText))
			{
				sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedExternalThirdIds", list));
				sqlCommand.ExecuteNonQuery();
			}
			commandText = "DELETE FROM PV.WorkSheetPrintingSettings \r\n                                                                        WHERE DecisionMakerId IN (SELECT Id FROM @unusedExternalThirdIds)\r\n                                                                            AND DomainId = @DomainId;";
			using (SqlCommand sqlCommand = deleteConnect.CreateSqlCommand(commandText))
			{
				sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedExternalThirdIds", list));
				sqlCommand.ExecuteNonQuery();
			}
			// Only this statement carries the sync context, as the one removing the
			// PV.ExternalThird rows.
			commandText = "DELETE ExternalThird \r\n                                                                    FROM PV.ExternalThird \r\n                                                                    WHERE PV.ExternalThird.ExternalThirdId IN (SELECT id FROM @unusedExternalThirdIds)\r\n                                                                    AND PV.ExternalThird.DomainId = @DomainId;";
			using (SqlCommand sqlCommand = deleteConnect.CreateSqlCommand(commandText))
			{
				sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@unusedExternalThirdIds", list));
				SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
				sqlCommand.ExecuteNonQuery();
			}
			BusinessResult deleteAssociationsResult = new BusinessResult();
			// Associations and then the Third rows are removed on the same connection, each with
			// its own result merged into businessResult.
			IEDalService.DeleteAssociations(DeleteMode.FromBusinessIds, list, Concept.ExternalThird, deleteConnect, deleteAssociationsResult);
			businessResult.Merge(deleteAssociationsResult);
			BusinessResult deleteThirdsResult = new BusinessResult();
			DeleteThirds(list, deleteConnect, deleteThirdsResult);
			businessResult.Merge(deleteThirdsResult);
			// Same rule as the hide: only UsingError violations may remain for the deletion to
			// commit.
			if (businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null && businessResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
			{
				deleteTransactionScope.Complete();
			}
		}
		catch (SqlException ex)
		{
			// The scope is left uncompleted, so every statement of this second transaction is
			// rolled back while the earlier hide stays committed.
			new SqlDataExceptionHandlerExternalThird().Analyze(ex, businessResult);
		}
	}

	/// <summary>
	/// Tells, for each given id, whether an equipment-maintenance supplier row refers to it.
	/// </summary>
	public static BusinessResult<Dictionary<Guid, bool>> IsUsedInEquipmentMaintenance(IEnumerable<Guid> ids, ConnectBase connect)
	{
		return GenericIsUsedIn(ids, connect, IsUsedInEquipmentMaintenanceQuery);
	}

	/// <summary>
	/// Tells, for each given id, whether an action names it as agronomist.
	/// </summary>
	public static BusinessResult<Dictionary<Guid, bool>> IsUsedInAction(IEnumerable<Guid> ids, ConnectBase connect)
	{
		return GenericIsUsedIn(ids, connect, IsUsedInActionQuery);
	}

	/// <summary>
	/// Maps every id to false, then sets true for each ThirdId the query returns; ids missing from
	/// the output stay false. Example: ids {A, B} with one row for B give {A: false, B: true}.
	/// </summary>
	private static BusinessResult<Dictionary<Guid, bool>> GenericIsUsedIn(IEnumerable<Guid> ids, ConnectBase connect, string query)
	{
		BusinessResult<Dictionary<Guid, bool>> result = new BusinessResult<Dictionary<Guid, bool>>
		{
			Value = new Dictionary<Guid, bool>()
		};
		// A duplicate id makes Dictionary.Add throw ArgumentException before any query runs.
		foreach (Guid id in ids)
		{
			result.Value.Add(id, value: false);
		}
		using (DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance> dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerEquipmentMaintenance>(connect, result))
		{
			using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(query))
			{
				dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
				// The ids are enumerated a second time here to fill the table parameter, so the
				// sequence must give the same ids on each pass.
				dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", ids));
				using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
				{
					while (dataAccessReaderResult.Read())
					{
						// The indexer is used, not Add, so a third returned by several rows is
						// simply set to true again.
						result.Value[dataAccessReaderResult.GetGuidValue("ThirdId")] = true;
					}
				}
			}
			if (result.IsSuccess)
			{
				// The session is completed only when no violation was recorded in the result it
				// was given.
				dataAccessSession.Complete();
			}
		}
		return result;
	}
}
