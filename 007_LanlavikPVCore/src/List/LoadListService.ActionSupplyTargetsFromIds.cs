/*
 * Loads lookup lists from SQL: animal categories and action supply targets. LoadAnimalCategories
 * builds its query text from the filter's LoadingLevel and DataKinds and binds the parameters that
 * text needs. It then maps each row into a LookupAnimalCategory inside a DataAccessSession on the
 * caller's connection. LoadActionSupplyTargetsFromIds opens its own connection and reads the
 * supplier unit conversions once. For each composite key in IdsToLoad it runs a target query and a
 * phyto use query, then converts the approved dose with those conversions.
 * LoadUnapprouvedActionSupplyTargets builds entries from the visible named targets and the target
 * kinds instead, with empty ids and false flags.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using Microsoft.Data.SqlClient;

using Lanlavik.ServiceModel;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.List.TreatmentKind;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.List.TreatmentKind;
using Lanlavik.PV.Core.List.Unit;

namespace Lanlavik.PV.Core.List
{
    public partial class LoadListService : ServiceBase, ILoadListService
    {
		
		#region LoadAnimalCategories
		
		/// <summary>
		/// Loads lookup class LookupAnimalCategory
		/// </summary>
		/// <param name="lookupAnimalCategoryFilter">LookupAnimalCategoryFilter that specifies search criteria. Mandatory.</param>
		/// <param name="connect">The connection to use. Mandatory.</param>
		/// <param name="businessResult">Object that holds information on whether or not the operation has succeeded.</param>
		/// <returns>LookupAnimalCategoryCollection that contains search results.</returns>
		public static LookupAnimalCategoryCollection LoadAnimalCategories(LookupFilterBase<Guid> lookupAnimalCategoryFilter, ConnectBase connect, out BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(lookupAnimalCategoryFilter, "lookupAnimalCategoryFilter");
				
			// Only the ById branch binds @Ids, so IdsToLoad is required only for that loading
			// level.
			if (lookupAnimalCategoryFilter.LoadingLevel == LoadingLevel.ById)
			{
				ParameterHelper.CheckNullParameter(lookupAnimalCategoryFilter.IdsToLoad, "idsToLoad");
			}
			
			businessResult = new BusinessResult();
			var progressStatementSettings = string.Empty;
			var result = new LookupAnimalCategoryCollection();
			LookupAnimalCategory lookupObject;
            // The out argument replaces the BusinessResult created just above. The object returned
            // by GetLanlavikDomain is therefore the one the session fills and the final IsSuccess
            // check reads.
            var lanlavikDomainId = PVContextService.GetLanlavikDomain(out businessResult);

			using (var session = new DataAccessSession<SqlDataExceptionHandlerAnimalCategory>(connect, businessResult))
			{
				// Each display flag comes from the category's own row in AnimalCategoryPERDisplay
				// (alias DisplayRef). Through ISNULL it falls back to the row of the category its
				// NationalId points to (ACRef, then Display). For example, a local copy with no
				// display row takes every flag from its national category. The inner joins drop
				// any category whose kind or kind image has no matching row. The WHERE opens a
				// parenthesis that the loading-level branches below must close.
				progressStatementSettings = @"      SELECT PV.AnimalCategory.Id AS Id
														, PV.AnimalCategory.Name AS Name
														, PV.AnimalCategory.AnimalCategoryKindId AS AnimalCategoryKindId
														, PV.Image.ResourceId AS AnimalCategoryKindImageId
														, PV.AnimalCategory.LivestockKindId AS LivestockKindId
														, PV.AnimalCategory.N AS N
														, PV.AnimalCategory.NManageable AS NManageable
														, PV.AnimalCategory.P AS P
														, PV.AnimalCategory.K AS K
														, PV.animalCategory.LivestockUnit AS LivestockUnit
														, PV.AnimalCategory.IsNManageableUsed AS IsNManageableUsed
														, PV.AnimalCategory.IsLocked AS IsLocked
														, PV.AnimalCategory.IsVisible AS IsVisible
                                                        , PV.AnimalCategory.Code AS Code
														, PV.AnimalCategory.DomainId AS DomainId
                                                        , PV.AnimalCategory.MilkProduction AS MilkProduction
                                                        , PV.AnimalCategory.TotalConcentrate AS TotalConcentrate
                                                        , PV.AnimalCategory.NationalId AS NationalId
                                                        , ISNULL(DisplayRef.MilkProductionDisplay, Display.MilkProductionDisplay) as MilkProductionDisplay
                                                        , ISNULL(DisplayRef.TotalConcentrateDisplay, Display.TotalConcentrateDisplay) as TotalConcentrateDisplay
                                                        , ISNULL(DisplayRef.FreeStallDisplay, Display.FreeStallDisplay) as FreeStallDisplay
                                                        , ISNULL(DisplayRef.AverageDailyGainDisplay, Display.AverageDailyGainDisplay) as AverageDailyGainDisplay
                                                        , ISNULL(DisplayRef.LiveWeightDisplay, Display.LiveWeightDisplay) as LiveWeightDisplay
                                                        , ISNULL(DisplayRef.CustomFodderConsumptionDisplay, Display.CustomFodderConsumptionDisplay) as CustomFodderConsumptionDisplay
                                                        , ISNULL(DisplayRef.SummeringConcentrateDisplay, Display.SummeringConcentrateDisplay) as SummeringConcentrateDisplay
                                                        , ISNULL(DisplayRef.GrassConsumptionDisplay, Display.GrassConsumptionDisplay) as GrassConsumptionDisplay,
															" + SqlQueryService.GetResourceString("PV_System.AnimalCategoryKind.NameResourceId", "AnimalCategoryKindName") + @" 
														FROM PV.AnimalCategory
														INNER JOIN PV_System.AnimalCategoryKind
														ON PV.AnimalCategory.AnimalCategoryKindId = PV_System.AnimalCategoryKind.Id
														INNER JOIN PV.Image
														ON PV.Image.Id = PV_System.AnimalCategoryKind.ImageId
                                                        LEFT OUTER JOIN PV.AnimalCategory ACRef ON PV.AnimalCategory.NationalId = ACRef.Id
                                                        LEFT OUTER JOIN PV.AnimalCategoryPERDisplay Display ON ACRef.Id = Display.AnimalCategoryId
	                                                    LEFT OUTER JOIN PV.AnimalCategoryPERDisplay DisplayRef ON PV.AnimalCategory.Id = DisplayRef.AnimalCategoryId
														WHERE (PV.AnimalCategory.DomainId = @DomainId";

				// The finished clause reads WHERE (DomainId = @DomainId AND Id IN (SELECT Id FROM
				// @Ids)), so only the requested ids of the local domain are returned.
				if (lookupAnimalCategoryFilter.LoadingLevel == LoadingLevel.ById)
				{
					progressStatementSettings += " AND PV.AnimalCategory.Id IN (SELECT Id FROM @Ids))";
				}

				// Like ById, Visible never adds the shared domain rows; only the ByFilterValue
				// branch can add them.
				if (lookupAnimalCategoryFilter.LoadingLevel == LoadingLevel.Visible)
				{
					progressStatementSettings += " AND PV.AnimalCategory.IsVisible = 1)";
				}

				if (lookupAnimalCategoryFilter.LoadingLevel == LoadingLevel.ByFilterValue)
				{
					// Adds the shared categories of the Lanlavik domain, except those that a
					// category of the current domain already references through NationalId. A
					// local copy therefore hides the shared one it was made from, and no pair is
					// returned twice.
					if (lookupAnimalCategoryFilter.DataKinds == DataKinds.All)
					{
						 progressStatementSettings +=
							" OR (PV.AnimalCategory.DomainId = @LanlavikDomainId" +
							" AND PV.AnimalCategory.Id NOT IN (SELECT PV.AnimalCategory.NationalId FROM PV.AnimalCategory WHERE PV.AnimalCategory.DomainId = @DomainId AND PV.AnimalCategory.NationalId IS NOT NULL))";
					}	

					// This closes the parenthesis opened after WHERE, so the LIKE applies to the
					// whole domain group. With All the clause reads WHERE (DomainId = @DomainId OR
					// (DomainId = @LanlavikDomainId AND Id NOT IN (...))) AND Name LIKE
					// @FilterValue. The name filter therefore covers local and shared rows alike.
					progressStatementSettings += ") AND PV.AnimalCategory.Name LIKE @FilterValue";
					// The text from GetCollate follows @FilterValue directly, so it becomes part
					// of the name comparison.
					progressStatementSettings += SqlQueryService.GetCollate();		
				}
				
			    progressStatementSettings += ";";				

				using (DataAccessCommand progressCommand = session.CreateSqlCommand(progressStatementSettings))
				{
					// The parameters added below are chosen by the same DataKinds and LoadingLevel
					// tests that shaped the text. Each name the text uses needs a matching
					// parameter here, or the statement cannot run.
					progressCommand.Parameters.Clear();

					// The parameters must match the names used in the text. The text always refers
					// to @DomainId, and the All branch also refers to @LanlavikDomainId.
					if (lookupAnimalCategoryFilter.DataKinds == DataKinds.Lanlavik)
					{
						progressCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
					}

					if (lookupAnimalCategoryFilter.DataKinds == DataKinds.Named)
					{
						progressCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter()); 
					}

                    // All needs both domains: @DomainId for the local rows and the NOT IN
                    // subquery, and @LanlavikDomainId for the shared rows.
                    if (lookupAnimalCategoryFilter.DataKinds == DataKinds.All)
                    {
                        progressCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        progressCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    }

					if (lookupAnimalCategoryFilter.LoadingLevel == LoadingLevel.ById)
					{
						// @Ids is bound as a table parameter built from IdsToLoad, which the text
						// reads with SELECT Id FROM @Ids.
						progressCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", lookupAnimalCategoryFilter.IdsToLoad));
					}

					if (lookupAnimalCategoryFilter.LoadingLevel == LoadingLevel.ByFilterValue)
					{
						// The filter value is bound only for ByFilterValue, the one level whose
						// text contains LIKE @FilterValue.
						progressCommand.Parameters.Add(SqlQueryService.CreateStartsWithStringParameter("@FilterValue", lookupAnimalCategoryFilter.FilterValue));
					}

					using (DataAccessReaderResult dataReader = progressCommand.ExecuteReader())
					{
						// Rows are added in the order the reader returns them, and the query gives
						// no ORDER BY.
						result = new LookupAnimalCategoryCollection();

						while (dataReader.Read())
						{
							lookupObject = new LookupAnimalCategory();
							lookupObject.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
							lookupObject.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
							lookupObject.AnimalCategoryKindId = SqlQueryService.GetInt32FromDataReader(dataReader, "AnimalCategoryKindId");
							lookupObject.AnimalCategoryKindImageId = SqlQueryService.GetStringFromDataReader(dataReader, "AnimalCategoryKindImageId");
							lookupObject.LivestockKindId = SqlQueryService.GetInt32FromDataReader(dataReader, "LivestockKindId");
							lookupObject.N = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "N");
							lookupObject.NManageable = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "NManageable");
							lookupObject.P = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "P");
							lookupObject.K = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "K");
							lookupObject.LivestockUnit = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "LivestockUnit");
							lookupObject.IsNManageableUsed = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsNManageableUsed");
							lookupObject.IsLocked = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsLocked");
							lookupObject.IsVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsVisible");
							lookupObject.Code = SqlQueryService.GetStringFromDataReader(dataReader, "Code");
							// A row counts as referential only when it belongs to the Lanlavik
							// domain read before the session opened. Any other domain gives 0.
							lookupObject.IsReferential = (SqlQueryService.GetInt32FromDataReader(dataReader, "DomainId") == lanlavikDomainId) ? (short)1 : (short)0;
							lookupObject.AnimalCategoryKindName = SqlQueryService.GetStringFromDataReader(dataReader, "AnimalCategoryKindName");
                            lookupObject.MilkProduction = SqlQueryService.GetNullableIntFromDataReader(dataReader, "MilkProduction");
                            lookupObject.TotalConcentrate = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "TotalConcentrate");
                            // ISNULL still yields null when neither the category nor its
                            // NationalId category has a display row. These values are read with
                            // GetNullableBoolValue.
                            lookupObject.Display = new AnimalCategoryPERDisplay
                            {
                                MilkProductionDisplay = dataReader.GetNullableBoolValue("MilkProductionDisplay"),
                                TotalConcentrateDisplay = dataReader.GetNullableBoolValue("TotalConcentrateDisplay"),
                                FreeStallDisplay = dataReader.GetNullableBoolValue("FreeStallDisplay"),
                                AverageDailyGainDisplay = dataReader.GetNullableBoolValue("AverageDailyGainDisplay"),
                                LiveWeightDisplay = dataReader.GetNullableBoolValue("LiveWeightDisplay"),
                                CustomFodderConsumptionDisplay = dataReader.GetNullableBoolValue("CustomFodderConsumptionDisplay"),
                                SummeringConcentrateDisplay = dataReader.GetNullableBoolValue("SummeringConcentrateDisplay"),
                                GrassConsumptionDisplay = dataReader.GetNullableBoolValue("GrassConsumptionDisplay"),
                            };

							result.Add(lookupObject);
						}
					}
				}

				// A failed result leaves the session uncompleted, yet the collection read so far
				// is still returned.
				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			return result;
		}

		
		#endregion
		
		#region Action Supplies Targets
		
		/// <summary>
		/// Loads action supply targets from their ids.
		/// </summary>
		/// <param name="lookupTargetFilter">The lookupTargetFilter that specifies search criteria. Mandatory.</param>
		/// <param name="businessResult">Object that holds information on whether or not the operation has succeeded.</param>
		/// <returns>LookupActionSupplyTargetCollection that contains search results.</returns>
		public LookupActionSupplyTargetCollection LoadActionSupplyTargetsFromIds(LookupActionSupplyTargetFilter lookupTargetFilter, out BusinessResult businessResult)
		{
			// result is assigned a collection before any query runs, so a null return comes only
			// from the SqlException path below.
			LookupActionSupplyTargetCollection result = null;
			businessResult = new BusinessResult();
			
			// Check parameters
			ParameterHelper.CheckNullParameter(lookupTargetFilter, "lookupTargetFilter");
			ParameterHelper.CheckNullParameter(lookupTargetFilter.LoadingLevel, "LoadingLevel");
			ParameterHelper.CheckNullParameter(lookupTargetFilter.DataKinds, "DataKinds");
			if (lookupTargetFilter.LoadingLevel == LoadingLevel.ById) { ParameterHelper.CheckNullParameter(lookupTargetFilter.IdsToLoad, "Ids"); }
			
			// Create LookupActionSupplyTarget
			LookupActionSupplyTarget actionSupplyTargetObject;
			// One connection serves the unit conversion read and both queries of every key, and is
			// disposed when the method returns.
			using (var connect = new Lanlavik.Progiciel.Data.Connect())
			{		
				connect.Open();
				// The target query text is the same for every key and only its parameters change,
				// so it is built once outside the loop. Its inner join drops a target whose kind
				// has no row.
				string strSqlTarget = @"SELECT
											PV.Target.Name as 'TargetName',
											PV.Target.IsVisible,
											PV_System.TargetKind.Id as 'TargetKindId',
											PV_System.TargetKind.Name as 'TargetKindName'
										FROM
											PV.Target
										INNER JOIN PV_System.TargetKind ON PV.Target.TargetKindId = PV_System.TargetKind.Id
										WHERE
											PV.Target.DomainId = @DomainId
											AND PV.Target.Id = @TargetId;";
				
				result = new LookupActionSupplyTargetCollection();
				
				// Conversions are read once for all keys. If they report violations, the loop is
				// skipped and an empty collection is returned, not null.
				var unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Suppliers, connect, businessResult);
				if (!businessResult.HasViolations())
				{
					
					// Each item of IdsToLoad is a composite key read by field name; it is kept as
					// ActionSupplyTargetId and its fields are copied onto the new object. The
					// (Guid) and (bool) casts unbox the stored values, so each field must hold a
					// non-null value of exactly that type or the cast throws.
					foreach (var actionSupplyTarget in lookupTargetFilter.IdsToLoad)
					{
						actionSupplyTargetObject = new LookupActionSupplyTarget();
						actionSupplyTargetObject.ActionSupplyTargetId = actionSupplyTarget;
						actionSupplyTargetObject.CropId = (Guid)actionSupplyTarget["CropId"];
						actionSupplyTargetObject.IsAllCrops = (bool)actionSupplyTarget["IsAllCrops"];
						actionSupplyTargetObject.IsAllTargets = (bool)actionSupplyTarget["IsAllTargets"];
						actionSupplyTargetObject.PhytoId = (Guid)actionSupplyTarget["PhytoId"];
						actionSupplyTargetObject.TargetId = (Guid)actionSupplyTarget["TargetId"];
						actionSupplyTargetObject.TreatmentKindId = (Guid)actionSupplyTarget["TreatmentKindId"];
												
						// The phyto use query is rebuilt for each key because its columns, joins
						// and conditions depend on that key's fields.
						string strSqlPhytoUse = @"SELECT
													PV.PhytoUse.ApprovedDose,
													PV.PhytoUse.DenominatorUnitId,
													PV.PhytoUse.WithdrawalDate,
													PV.PhytoUse.Id as 'PhytoUseId',
													PV.Supply.UnitId";
						
						// The same empty-TreatmentKindId test controls the column, the join, the
						// condition, the parameter and the name read below. They must change
						// together, or the text names a column or parameter that does not exist.
						if ((Guid)actionSupplyTarget["TreatmentKindId"] != Guid.Empty)
						{
							strSqlPhytoUse += ", PV.TreatmentKind.Name as 'TreatmentKindName'";
						}
						
						strSqlPhytoUse +=
										@"
										FROM
											PV.PhytoUse
											INNER JOIN PV.Supply ON PV.PhytoUse.PhytoSupplyId = PV.Supply.Id";
						
						if ((Guid)actionSupplyTarget["TreatmentKindId"] != Guid.Empty)
						{
							strSqlPhytoUse += @" INNER JOIN PV.TreatmentKind ON PV.PhytoUse.TreatmentKindId = PV.TreatmentKind.Id";
						}
						
						strSqlPhytoUse += @"
										WHERE
											PV.PhytoUse.DomainId = @DomainId
											AND PV.PhytoUse.PhytoSupplyId = @PhytoId";


						if ((Guid)actionSupplyTarget["TreatmentKindId"] != Guid.Empty)
						{
							strSqlPhytoUse += @" AND PV.PhytoUse.TreatmentKindId = @TreatmentKindId";
						}
						
						// IsAllCrops selects phyto uses with no crop instead of one crop, and
						// IsAllTargets does the same for the target. For example, IsAllCrops true
						// and IsAllTargets false append AND CropCropId is NULL AND TargetId =
						// @TargetId.
						if (actionSupplyTargetObject.IsAllCrops )
						{
							strSqlPhytoUse += " AND PV.PhytoUse.CropCropId is NULL";
						}
						else
						{
							strSqlPhytoUse += " AND PV.PhytoUse.CropCropId = @CropId";
						}
						
						if (actionSupplyTargetObject.IsAllTargets)
						{
							strSqlPhytoUse += " AND PV.PhytoUse.TargetId is NULL";
						}
						else
						{
							strSqlPhytoUse += " AND PV.PhytoUse.TargetId = @TargetId";
						}
						
						
						// Both queries run inside one try, so a SqlException from either ends the
						// whole call.
						try
						{
							using (var cmdTarget = connect.CreateSqlCommand(strSqlTarget))
							{
								// Reusing Connect is faster than having a connection for each query
								cmdTarget.Parameters.Clear();
								cmdTarget.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
								cmdTarget.Parameters.Add(SqlQueryService.CreateGuidParameter("@TargetId", (Guid)actionSupplyTarget["TargetId"]));

								using (var reader = cmdTarget.ExecuteReader())
								{
									// If no target row matches, the four target fields keep their
									// defaults; if several match, the values of the last row read
									// remain.
									while (reader.Read())
									{
										actionSupplyTargetObject.IsVisible = SqlQueryService.GetSmallIntFromDataReader(reader, "IsVisible");	
										actionSupplyTargetObject.TargetName = SqlQueryService.GetStringFromDataReader(reader, "TargetName");
										actionSupplyTargetObject.TargetKindId = SqlQueryService.GetIntFromDataReader(reader, "TargetKindId");
										actionSupplyTargetObject.TargetKindName = SqlQueryService.GetStringFromDataReader(reader, "TargetKindName");
									}
								}
							}
							
							using (var cmdPhytoUse = connect.CreateSqlCommand(strSqlPhytoUse))
							{
								// Reusing Connect is faster than having a connection for each query
								cmdPhytoUse.Parameters.Clear();
								cmdPhytoUse.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
								cmdPhytoUse.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@PhytoId", (Guid?)actionSupplyTarget["PhytoId"]));
								
								if ((Guid)actionSupplyTarget["TreatmentKindId"] != Guid.Empty)
								{
									cmdPhytoUse.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@TreatmentKindId", (Guid?)actionSupplyTarget["TreatmentKindId"]));
								}
								
								// These parameters are added under the same IsAllCrops and
								// IsAllTargets tests that chose the text, so @CropId and @TargetId
								// exist exactly when the text uses them.
								if (!actionSupplyTargetObject.IsAllCrops) { cmdPhytoUse.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@CropId", (Guid?)actionSupplyTarget["CropId"])); }
								if (!actionSupplyTargetObject.IsAllTargets) { cmdPhytoUse.Parameters.Add(SqlQueryService.CreateGuidParameter("@TargetId", (Guid)actionSupplyTarget["TargetId"])); }
								
								using (var reader = cmdPhytoUse.ExecuteReader())
								{
									// As with the target query, several matching phyto uses leave
									// the values of the last row. With none, the unit ids, dose,
									// date and PhytoUseId stay unset.
									while (reader.Read())
									{
										actionSupplyTargetObject.NumeratorUnitId = SqlQueryService.GetNullableGuidFromDataReader(reader,"UnitId");
										actionSupplyTargetObject.DenominatorUnitId = SqlQueryService.GetNullableGuidFromDataReader(reader, "DenominatorUnitId");

										// The dose is stored in reference units and shown as
										// numerator per denominator. The stored value is converted
										// in the numerator unit, then divided by what one
										// reference unit becomes in the denominator unit. For
										// example, if 2 converts to 2000 and 1 converts to 10, the
										// dose is 200. The dose is left unset if the unit ids or
										// the dose are null.
										var approvedDose = SqlQueryService.GetNullableDecimalFromDataReader(reader, "ApprovedDose");
										if (approvedDose.HasValue && actionSupplyTargetObject.NumeratorUnitId.HasValue && actionSupplyTargetObject.DenominatorUnitId.HasValue)
										{
											actionSupplyTargetObject.ApprovedDosis = CommonUnitRuleDalService.ConvertFromReferenceUnit(actionSupplyTargetObject.NumeratorUnitId.Value, approvedDose.Value, unitConversions)
												/ CommonUnitRuleDalService.ConvertFromReferenceUnit(actionSupplyTargetObject.DenominatorUnitId.Value, 1, unitConversions);
										}
										
										
										actionSupplyTargetObject.WithdrawalDate = SqlQueryService.GetNullableDateFromDataReader(reader, "WithdrawalDate");
										actionSupplyTargetObject.PhytoUseId = SqlQueryService.GetNullableGuidFromDataReader(reader, "PhytoUseId");
										
										// Complete kind with treatment if neccessary
										if ((Guid)actionSupplyTarget["TreatmentKindId"] != Guid.Empty)
										{
											// The TreatmentKindName column is selected only when
											// the key has a treatment kind, so it can be read only
											// under this test.
											actionSupplyTargetObject.TreatmentKindName = SqlQueryService.GetStringFromDataReader(reader, "TreatmentKindName");
										}
									}
								}
							}
						}
						catch (SqlException sqlEx)
						{
							// The exception is analyzed into businessResult and null is returned,
							// so the targets already built for earlier keys are discarded.
							var sqlAnalyzer = new SqlDataExceptionHandlerTarget();
							sqlAnalyzer.Analyze(sqlEx, businessResult);
							return null;
						}
						
						if (actionSupplyTargetObject != null)
						{
							result.Add(actionSupplyTargetObject);
						}
					}
				}
			}
			
			// One entry per key, in IdsToLoad order, including keys whose target or phyto use
			// queries returned no row.
			return result;
		}
		
		
		/// <summary>
		/// Load LookupActionSupplyTargetCollection of all unapprouved targets (all animals and all crops were set).
		/// EXACT SAME Loading as BASIC CONCEPT
		/// </summary>
		/// <param name="businessResult">Object that holds information on whether or not the operation has succeeded.</param>
		/// <returns>LookupActionSupplyTargetCollection that contains search results.</returns>
		public LookupActionSupplyTargetCollection LoadUnapprouvedActionSupplyTargets(out BusinessResult businessResult)
		{
			LookupActionSupplyTargetCollection collection = null;
			// Only visible targets of the named data kind are loaded, and each one becomes one
			// unapproved entry.
			var targetFilter = new LookupTargetFilter();
			targetFilter.DataKinds = DataKinds.Named;
			targetFilter.LoadingLevel = LoadingLevel.Visible;
			
			var targetCollection = LoadTargets(targetFilter, out businessResult);
			// Target kinds are loaded once and searched for each target below.
			var targetKindCollection = LoadTargetKinds(out businessResult);
			
			collection = new LookupActionSupplyTargetCollection();
			
			// Load Unapprouved Targets will be the same as the Basic Concept
			if (targetCollection != null && targetCollection.Count > 0)
			{
				foreach (var unapprouvedTarget in targetCollection)
				{
					// Load Target Kind with target kind id given
					var targetKind = targetKindCollection.FirstOrDefault(item => item.Id == unapprouvedTarget.TargetKindId);
					// Every crop, phyto and treatment id is Guid.Empty and both flags are false,
					// so entries differ only by target. ActionSupplyTargetId is built by
					// EntityKey.Create from a second object carrying the same key fields, so the
					// key matches the values set on the entry itself.
					collection.Add(new LookupActionSupplyTarget
					               {
					               	TargetId = unapprouvedTarget.Id,
					               	TargetName = unapprouvedTarget.Name,
					               	TargetKindId = unapprouvedTarget.TargetKindId,
					               	TargetKindName = targetKind == null ? string.Empty : targetKind.Name,
					               	CropId = Guid.Empty, // Constant
					               	PhytoId = Guid.Empty, // Constant
					               	TreatmentKindId = Guid.Empty, // Constant
					               	IsAllCrops = false, // Constant
					               	IsAllTargets = false, // Constant
					               	ActionSupplyTargetId = EntityKey.Create(new LookupActionSupplyTarget
					               	                                        {
					               		PhytoId = Guid.Empty, // Constant
					               		CropId = Guid.Empty, // Constant
					               		TargetId = unapprouvedTarget.Id,
					               		TreatmentKindId = Guid.Empty, // Constant
					               		IsAllCrops = false, // Constant
					               		IsAllTargets = false, // Constant
					               	})
					               });
				}
			}
			
			// Entries follow the order of the loaded target collection.
			return collection;
		}
		
		#endregion
    }
}
