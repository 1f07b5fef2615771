/*
 * Loads one referential phyto product from the national data on behalf of the current domain, and
 * returns it together with any errors in a BusinessResult. The requested PhytoInfoLevels flags
 * drive each step. They decide which supply fields LoadSupplies fetches first and which columns
 * and joins the main SQL query adds. They also decide whether uses, unit-converted doses and
 * compositions are read. Domain targets are added next, then the main query runs on the same open
 * connection. A fallback query rereads the base phyto columns when the main query returns no rows,
 * and SQL errors are analysed into the same result.
 */
using System;
using System.Collections.Generic;

using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply.Phyto;

using Lanlavik.PV.Core.List.Unit;

using Microsoft.Data.SqlClient;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common;
using BalBusinessFilter= Lanlavik.PV.Common.BusinessFilter;
namespace Lanlavik.PV.Core.Supply.Phyto
{
	public partial class PhytoDalService
	{
        /// <summary>
        /// Chargement des données propres à un phyto,
        /// Les données sont à charger dans la base référentielle National ou CommonPhyto
        /// </summary>
        /// <param name="referentialPhytoId">référence du phyto dans la base référentielle</param>
        /// <param name="phytoFilter">Filtre sur les données à renvoyer</param>
        /// <param name="phytoInfoLevel">Données facultatives à renvoyer</param>
        /// <returns>Données du phyto</returns>
        public static BusinessResult<Common.Supply.Phyto.Phyto> LoadPhytoFromNationalPhyto(Guid referentialPhytoId, PhytoFilter phytoFilter, PhytoInfoLevels phytoInfoLevel)
		{
			// The flags are tested with bitwise AND throughout, so any mix of levels is accepted;
			// None skips the supply load and every optional block below.
			ParameterHelper.CheckNullParameter(phytoInfoLevel, "phytoInfoLevel");


			//cas où les données ZNT doivent être renseignées
			bool IsMissingDataPhytoUseInCache = false;

			// Value is created up front so the supply fields below can be copied into it before
			// any SQL runs.
			BusinessResult<Common.Supply.Phyto.Phyto> phytoResult = new()
			{
				Value = new Common.Supply.Phyto.Phyto()
			};

			//Chargement des données de base du phyto
			SupplyInfoLevels supplyInfoLevel = SupplyInfoLevels.None;

			// Each phyto level maps onto the matching supply level, e.g. Description plus
			// RiskPhrase gives SupplyDescription plus RiskPhrasesDescription; Uses and Composition
			// have no supply counterpart.
			if (phytoInfoLevel != PhytoInfoLevels.None)
			{
				if ((phytoInfoLevel & PhytoInfoLevels.Description) == PhytoInfoLevels.Description)
					supplyInfoLevel |= SupplyInfoLevels.SupplyDescription;

				if ((phytoInfoLevel & PhytoInfoLevels.Toxicity) == PhytoInfoLevels.Toxicity)
					supplyInfoLevel |= SupplyInfoLevels.ToxicityDescription;

				if ((phytoInfoLevel & PhytoInfoLevels.RiskPhrase) == PhytoInfoLevels.RiskPhrase)
					supplyInfoLevel |= SupplyInfoLevels.RiskPhrasesDescription;

				if ((phytoInfoLevel & PhytoInfoLevels.SafetyPhrase) == PhytoInfoLevels.SafetyPhrase)
					supplyInfoLevel |= SupplyInfoLevels.SafetyPhrasesDescription;
	

				// Only one id is requested, so the collection's first entry is the supply for this
				// phyto.
				BusinessResult<SupplyCollection> result = LoadSupplies(new List<Guid> { referentialPhytoId }, supplyInfoLevel);

				// The supply load outcome is carried into phytoResult before the IsSuccess check
				// further down.
				phytoResult.Merge(result);

				SupplyCollection supplies = result.Value;
				if (supplies != null)
				{
					Common.Supply.Supply supply = supplies[0];
					if (supply != null)
					{
						// Copies only the parts that were requested, so the flags stay the single
						// source of which supply fields are filled.
						if ((phytoInfoLevel & PhytoInfoLevels.Description) == PhytoInfoLevels.Description)
							phytoResult.Value.SupplyDescription = supply.SupplyDescription;

						if ((phytoInfoLevel & PhytoInfoLevels.Toxicity) == PhytoInfoLevels.Toxicity)
							phytoResult.Value.ToxicityDescription = supply.ToxicityDescription;

						if ((phytoInfoLevel & PhytoInfoLevels.RiskPhrase) == PhytoInfoLevels.RiskPhrase)
							phytoResult.Value.RiskAndSafetyPhrasesDescription.RiskPhrases = supply.RiskAndSafetyPhrasesDescription.RiskPhrases;

						if ((phytoInfoLevel & PhytoInfoLevels.SafetyPhrase) == PhytoInfoLevels.SafetyPhrase)
							phytoResult.Value.RiskAndSafetyPhrasesDescription.SafetyPhrases = supply.RiskAndSafetyPhrasesDescription.SafetyPhrases;

					}
				}
			}



			// Domain targets, unit conversions, both queries and the composition load all share
			// this connection, which is disposed at the end of the block.
			using (Connect connect = new())
			{
				connect.Open();
				TargetDalService targetDalService = new();
                // The filter restricts targets to this national id and to national-sourced uses.
                TargetFilter filter = new()
                {
                    NationalIds = new() { referentialPhytoId },
                    PhytoUseSource = PhytoUseSource.National
                };
                targetDalService.AddDomainTargets(filter, connect, phytoResult);

				// Fallback query with the base columns only: no use joins and no domain filter, so
				// it finds the phyto even when every use was filtered out of the main query.
				string sqlQueryZNT = @"  SELECT  PV.Phyto.PhytoId,
                                PV.Supply.Name,
                                PV.Phyto.IsForSeedTreatment,
                                PV.Phyto.IsForBioTreatment,
                                PV.Phyto.LastDateForUse,
                                PV.Phyto.OutdoorReentryDelay,
                                PV.Phyto.IndoorReentryDelay,
                                PV.Phyto.Url,
                                PR.IsParallelImport,
                                PR.IsCommonName,
                                PV.Phyto.DelayAfterApplication
                            FROM PV.Phyto
                                INNER JOIN PV.Supply ON PV.Phyto.PhytoId = PV.Supply.Id
                                LEFT OUTER JOIN PV.PhytoReto PR ON PR.PhytoId = PV.Phyto.PhytoId
                            WHERE PV.Phyto.PhytoId = @Id";

				// The main query is built in pieces; the Uses blocks add use columns, domain
				// lookup columns, joins, a filter and an ordering, and all must be added together
				// because the later pieces reference aliases from the earlier ones.
				string sqlQuery = @"  SELECT  PV.Phyto.PhytoId,
                            PV.Supply.Name,
                            PV.Phyto.IsForSeedTreatment,
                            PV.Phyto.IsForBioTreatment,
                            PV.Phyto.LastDateForUse,
                            PV.Phyto.OutdoorReentryDelay,
                            PV.Phyto.IndoorReentryDelay,
                            PV.Phyto.Url,
                            PR.IsParallelImport,
                            PR.IsCommonName,
                            PV.Phyto.DelayAfterApplication";

				if ((phytoInfoLevel & PhytoInfoLevels.Uses) == PhytoInfoLevels.Uses)
				{
					// Raw use columns from the national PhytoUse row, including national target
					// and crop ids plus the support code used later to parse PhytoUseSupportKind.
					sqlQuery += ",    PV.PhytoUse.Id AS PhytoUseId,\r\n                                    PV.PhytoUse.ZNTAquaKindId,\r\n                                    PV.PhytoUse.TreatmentKindId,\r\n                                    PV.PhytoUse.TargetId,\r\n                                    PV.PhytoUse.PhytoUseTargetId,\r\n                                    PV.PhytoUse.PhytoUseSupportId,\r\n                                    PV_System.PhytoUseSupport.Code AS PhytoUseSupportCode,\r\n                                    PV.PhytoUse.DenominatorUnitId,\r\n                                    PV.PhytoUse.CropCropId,\r\n                                    PV.PhytoUse.DAR,\r\n                                    PV.PhytoUse.ApplicationMaxNumber,\r\n                                    PV.PhytoUse.ApprovedDose,\r\n                                    PV.PhytoUse.WithdrawalDate,\r\n                                    PV.PhytoUse.Cautions,\r\n                                    PV.PhytoUse.MinistryTargetCode,\r\n                                    PV.PhytoUse.IsSplitPhyto,\r\n                                    PV.PhytoUse.ZNTResidentKindId,\r\n                                    PV.PhytoUse.DVPKindId,\r\n                                    PV.PhytoUse.IsZNTResidentExempted,\r\n                                    PV.PhytoUse.EAMUNumber,\r\n                                    PV.PhytoUse.IsExceptionalAuthorization,\r\n                                    PV.PhytoUse.MinimalDose,\r\n                                    PV.PhytoUse.NationalId";
				}

                // Domain-level ids looked up by national id; they replace the national target,
                // crop and treatment kind ids when a use is read.
                if ((phytoInfoLevel & PhytoInfoLevels.Uses) == PhytoInfoLevels.Uses)
                sqlQuery += @",    PV.Crop.CropId AS UserCropId,
                                PV.Crop.IsVisible AS CropIsVisible,
                                PV.Target.Id AS UserTargetId,
                                PV.Target.IsVisible AS TargetIsVisible,
                                PV.TreatmentKind.Id AS UserTreatmentKindId";


                sqlQuery += @"   FROM PV.Phyto
                                        INNER JOIN PV.Supply ON PV.Phyto.PhytoId = PV.Supply.Id
                                        LEFT OUTER JOIN PV.PhytoReto PR ON PR.PhytoId = PV.Phyto.PhytoId
                                        ";

				if ((phytoInfoLevel & PhytoInfoLevels.Uses) == PhytoInfoLevels.Uses)
				{
					sqlQuery += @"   LEFT OUTER JOIN PV.PhytoUse ON PV.Phyto.PhytoId = PV.PhytoUse.PhytoSupplyId
                                            LEFT OUTER JOIN PV_System.PhytoUseSupport ON PV.PhytoUse.PhytoUseSupportId = PV_System.PhytoUseSupport.Id
                                            ";
				}

                // Crop, Target and TreatmentKind are joined on their national id and limited to
                // the current @DomainId; Harvest is joined only to sort by crop name.
                if ((phytoInfoLevel & PhytoInfoLevels.Uses) == PhytoInfoLevels.Uses)
                sqlQuery += @"   LEFT OUTER JOIN PV.Crop ON PV.Crop.NationalCropId = PhytoUse.CropCropId AND PV.Crop.DomainId = @DomainId
                                        LEFT OUTER JOIN PV.Target ON PV.Target.NationalId = PhytoUse.TargetId AND PV.Target.DomainId = @DomainId
                                        LEFT OUTER JOIN PV.TreatmentKind ON PV.TreatmentKind.NationalTreatmentKindId = PhytoUse.TreatmentKindId AND PV.TreatmentKind.DomainId = @DomainId
                                        LEFT OUTER JOIN PV.Harvest ON (PV.Crop.CropId = PV.Harvest.Id)";

				// @Id is bound to referentialPhytoId; @DomainId is always bound too, though the
				// query only uses it when Uses is requested.
				sqlQuery += " WHERE  PV.Phyto.PhytoId = @Id ";


				if ((phytoInfoLevel & PhytoInfoLevels.Uses) == PhytoInfoLevels.Uses)
				{
					// spécificités Beyond
					// cas d'un Phyto sans usage "classique" ( = Crop & Target) on trouve
					// un usage défini par Domain/Distributor (DomainId <> NULL)
					sqlQuery += @" AND ((PV.PhytoUse.CropCropId IS NULL) AND (PV.Crop.CropId IS NULL)
                                            OR (PV.Crop.CropId IS NOT NULL))";

					//tri rajouté pour faire apparaître en 1er temps les usages non présents dans les tables de conf (Cultures/Cibles)
					//puis par ordre alpha des cultures et enfin des cibles
					sqlQuery += @" ORDER BY PV.PhytoUse.PhytoUseSupportId DESC, PV.Harvest.Name, PV.PhytoUse.PhytoUseTargetId DESC, PV.Target.Name";
				}
				 
				try
				{
					// Conversions are loaded only when no filter is given or the mode is None; the
					// same condition later decides whether doses are converted.
					Dictionary<Guid, decimal> unitRuleConversions = null;
					if (phytoFilter is null || phytoFilter.UnitConversionMode == UnitConversionMode.None)
						unitRuleConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Supply, connect, phytoResult);

					// Skips both queries if the supply load, domain targets or conversion loading
					// already failed.
					if (phytoResult.IsSuccess)
					{
						using (SqlCommand command = connect.CreateSqlCommand(sqlQuery))
						{
							command.Parameters.Clear();
							command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
							command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", referentialPhytoId));

                            using (SqlDataReader reader = command.ExecuteReader())
                            {
							// HasRows is read before the loop; e.g. a phyto whose uses all have
							// unmapped national crops returns zero rows here, so the fallback
							// query must refill the description.
							if (!reader.HasRows && ((phytoInfoLevel & PhytoInfoLevels.Description) == PhytoInfoLevels.Description))
								IsMissingDataPhytoUseInCache = true;
							while (reader.Read())
							{

								// The row comes from the WHERE on @Id, so reassigning the id keeps
								// the same value; the fallback query and the composition load both
								// reuse it.
								referentialPhytoId = SqlQueryService.GetGuidFromDataReader(reader, "PhytoId");

								phytoResult.Value ??= new Common.Supply.Phyto.Phyto();

                                phytoResult.Value.Id = referentialPhytoId;

                                // Name is overwritten on every row, since use rows repeat the
                                // phyto columns once per joined use.
                                phytoResult.Value.SupplyDescription.Name = SqlQueryService.GetStringFromDataReader(reader, "Name");

								if ((phytoInfoLevel & PhytoInfoLevels.Description) == PhytoInfoLevels.Description)
								{
									
									phytoResult.Value.PhytoDescription.IsAvailableForSeedTreatment = SqlQueryService.GetSmallIntFromDataReader(reader, "IsForSeedTreatment");
									phytoResult.Value.PhytoDescription.IsAvailableForBioTreatment = SqlQueryService.GetSmallIntFromDataReader(reader, "IsForBioTreatment");
									phytoResult.Value.PhytoDescription.LastDateForUse = SqlQueryService.GetNullableDateFromDataReader(reader, "LastDateForUse");
									phytoResult.Value.PhytoDescription.OutdoorReentryDelay = SqlQueryService.GetNullableIntFromDataReader(reader, "OutdoorReentryDelay");
									phytoResult.Value.PhytoDescription.IndoorReentryDelay = SqlQueryService.GetNullableIntFromDataReader(reader, "IndoorReentryDelay");
									phytoResult.Value.PhytoDescription.Url = SqlQueryService.GetStringFromDataReader(reader, "Url");
									phytoResult.Value.PhytoDescription.IsParallelImport = SqlQueryService.GetNullableBoolFromDataReader(reader, "IsParallelImport");
									phytoResult.Value.PhytoDescription.IsCommonName = SqlQueryService.GetNullableBoolFromDataReader(reader, "IsCommonName");
									phytoResult.Value.PhytoDescription.DelayAfterApplication = SqlQueryService.GetNullableIntFromDataReader(reader, "DelayAfterApplication");
								}

								// A phyto with no uses still yields one row with null use columns
								// through the left join; that row leaves an empty PhytoUses list
								// rather than a null one.
								if ((phytoInfoLevel & PhytoInfoLevels.Uses) == PhytoInfoLevels.Uses)
								{
									Guid? phytoUseId = SqlQueryService.GetNullableGuidFromDataReader(reader, "PhytoUseId");
									phytoResult.Value.PhytoUses ??= [];

									// Rows without a use id only refresh the base fields and add
									// nothing to PhytoUses.
									if (!GuidHelper.IsNullOrEmpty(phytoUseId))
									{
                                        PhytoUse phytoUse = new()
                                        {
                                            Id = phytoUseId.Value,
                                            ZNTAquaKindId = SqlQueryService.GetGuidFromDataReader(reader, "ZNTAquaKindId"),
                                            ZNTResidentKindId = SqlQueryService.GetGuidFromDataReader(reader, "ZNTResidentKindId"),
                                            TreatmentKindId = SqlQueryService.GetNullableGuidFromDataReader(reader, "UserTreatmentKindId"),
                                            DenominatorUnitId = SqlQueryService.GetGuidFromDataReader(reader, "DenominatorUnitId"),
                                            NumeratorUnitId = phytoResult.Value.SupplyDescription.UnitId,
                                            DAR = SqlQueryService.GetNullableIntFromDataReader(reader, "DAR"),
                                            ApplicationMaxNumber = SqlQueryService.GetNullableIntFromDataReader(reader, "ApplicationMaxNumber"),
                                            DVPKindId = SqlQueryService.GetNullableIntFromDataReader(reader, "DVPKindId")
                                        };


                                        //ConvertFromReferenceUnit
                                        decimal? approvedDoseView;
                                        decimal? minimalDoseView;
										if (phytoFilter is null || phytoFilter.UnitConversionMode == UnitConversionMode.None)
										{
											// Dose per denominator unit is the converted numerator
											// dose divided by the converted value of one
											// denominator unit; e.g. converted dose 2 and
											// converted denominator 0.5 give 4.
											decimal? approvedDose = CommonUnitRuleDalService.ConvertFromReferenceUnit(
												phytoUse.NumeratorUnitId,
												SqlQueryService.GetDecimalFromDataReader(reader, "ApprovedDose"),
												unitRuleConversions);

											decimal? denominatorValue = CommonUnitRuleDalService.ConvertFromReferenceUnit(
												phytoUse.DenominatorUnitId,
												1,
												unitRuleConversions
												);
											// Nullable decimal division gives null if either side
											// is null, which ApprovedDose later turns into 0 while
											// MinimalDose keeps the null.
											approvedDoseView = approvedDose / denominatorValue;

											approvedDose = CommonUnitRuleDalService.ConvertFromReferenceUnit(
												phytoUse.NumeratorUnitId, SqlQueryService.GetNullableDecimalFromDataReader(reader, "MinimalDose"), unitRuleConversions);
											denominatorValue = CommonUnitRuleDalService.ConvertFromReferenceUnit(
												phytoUse.DenominatorUnitId, 1, unitRuleConversions
												);
											minimalDoseView = approvedDose / denominatorValue;
										}
										else if (phytoFilter is not null && phytoFilter.UnitConversionMode == UnitConversionMode.Reference)
										{
											approvedDoseView = SqlQueryService.GetDecimalFromDataReader(reader, "ApprovedDose");
											minimalDoseView = SqlQueryService.GetNullableDecimalFromDataReader(reader, "MinimalDose");
										}
										else
										{
                                            // Any other mode leaves ApprovedDose at 0 and
                                            // MinimalDose null.
                                            approvedDoseView = default;
                                            minimalDoseView = default;
                                        }

                                        phytoUse.ApprovedDose = approvedDoseView.GetValueOrDefault();
                                        phytoUse.MinimalDose = minimalDoseView;
                                        phytoUse.WithdrawalDate = SqlQueryService.GetNullableDateFromDataReader(reader, "WithdrawalDate");

										string cautions = SqlQueryService.GetStringFromDataReader(reader, "Cautions");
										// Null or empty cautions are stored as read; otherwise
										// each run of six spaces becomes a line break, e.g. "A
										// B" becomes "A" and "B" on two lines.
										if (string.IsNullOrEmpty(cautions))
											phytoUse.Cautions = cautions;
										else // gestion d'une enumération des cautions
											phytoUse.Cautions = cautions.Replace("      ", "\r\n");
										
										phytoUse.MinistryTargetCode = SqlQueryService.GetStringFromDataReader(reader, "MinistryTargetCode");
										// Small-int flags count as true only when equal to 1; any
										// other value is false.
										phytoUse.IsSplitPhyto = SqlQueryService.GetSmallIntFromDataReader(reader, "IsSplitPhyto") == 1;
										phytoUse.IsZNTResidentExempted = SqlQueryService.GetSmallIntFromDataReader(reader, "IsZNTResidentExempted") == 1;

										// The national target and crop ids are read first, and
										// their emptiness decides which columns supply the final
										// ids below.
										phytoUse.PhytoUseTargetId = SqlQueryService.GetGuidFromDataReader(reader, "TargetId");
										phytoUse.PhytoUseSupportId = SqlQueryService.GetGuidFromDataReader(reader, "CropCropId");
										phytoUse.PhytoId = referentialPhytoId;
										// With no national target, the use's own PhytoUseTargetId
										// is used and the kind is marked Target_50WP; otherwise
										// the domain target id from the Target join replaces the
										// national one.
										if (GuidHelper.IsNullOrEmpty(phytoUse.PhytoUseTargetId))
										{
											phytoUse.PhytoUseTargetId = SqlQueryService.GetGuidFromDataReader(reader, "PhytoUseTargetId");
											phytoUse.PhytoUseTargetKind =  PhytoUseTargetKinds.Target_50WP;
										}
										else
										{
											phytoUse.PhytoUseTargetId = SqlQueryService.GetGuidFromDataReader(reader, "UserTargetId");
										}

										// With no national crop, the support comes from the use's
										// own PhytoUseSupportId and its kind is parsed from the
										// support code; otherwise the domain crop id from the Crop
										// join is used.
										if (GuidHelper.IsNullOrEmpty(phytoUse.PhytoUseSupportId))
										{

											phytoUse.PhytoUseSupportId = SqlQueryService.GetGuidFromDataReader(reader, "PhytoUseSupportId");
                                            phytoUse.PhytoUseSupportKind = EnumHelperPV.EnumValueOf<PhytoUseSupportKinds>(SqlQueryService.GetStringFromDataReader(reader, "PhytoUseSupportCode"));
                                        }
										else
										{
											phytoUse.PhytoUseSupportId = SqlQueryService.GetGuidFromDataReader(reader, "UserCropId");
										}

										phytoUse.EAMUNumber = SqlQueryService.GetStringFromDataReader(reader, "EAMUNumber");
										short? exceptionalAuthorization = SqlQueryService.GetNullableSmallIntFromDataReader(reader, "IsExceptionalAuthorization");
										// A null column gives false, since the null-conditional
										// comparison yields null and null == 0 is false; only 1
										// gives true.
										phytoUse.IsExceptionalAuthorization = exceptionalAuthorization?.CompareTo((short)1) == 0;
										phytoUse.NationalId = SqlQueryService.GetNullableGuidFromDataReader(reader, "NationalId");

										// A use is kept only when it has a resolved support and
										// either a target kind or a target id.
										if (!GuidHelper.IsNullOrEmpty(phytoUse.PhytoUseSupportId))
										{
											if (phytoUse.PhytoUseTargetKind != PhytoUseTargetKinds.None || !GuidHelper.IsNullOrEmpty(phytoUse.PhytoUseTargetId))
												phytoResult.Value.PhytoUses.Add(phytoUse);
										}
									}
								}
							}
                            }


							// Runs after the first reader's using block has closed it, so the two
							// readers are never open on the connection at the same time.
							if (IsMissingDataPhytoUseInCache)
							{
								using SqlCommand command2 = connect.CreateSqlCommand(sqlQueryZNT);

                                command2.Parameters.Clear();
                                // Only @Id is bound, as this query has no domain filter.
                                command2.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", referentialPhytoId));

                                using SqlDataReader reader2 = command2.ExecuteReader();

								// Only the first row is read; it fills the same base fields as the
								// main loop, without any uses.
								if (reader2.Read())
								{
									referentialPhytoId = SqlQueryService.GetGuidFromDataReader(reader2, "PhytoId");

									phytoResult.Value ??= new Common.Supply.Phyto.Phyto();
                                    phytoResult.Value.Id = referentialPhytoId;

                                    phytoResult.Value.SupplyDescription.Name = SqlQueryService.GetStringFromDataReader(reader2, "Name");

									if ((phytoInfoLevel & PhytoInfoLevels.Description) == PhytoInfoLevels.Description)
									{
										phytoResult.Value.PhytoDescription.IsAvailableForSeedTreatment = SqlQueryService.GetSmallIntFromDataReader(reader2, "IsForSeedTreatment");
										phytoResult.Value.PhytoDescription.IsAvailableForBioTreatment = SqlQueryService.GetSmallIntFromDataReader(reader2, "IsForBioTreatment");
										phytoResult.Value.PhytoDescription.LastDateForUse = SqlQueryService.GetNullableDateFromDataReader(reader2, "LastDateForUse");
										phytoResult.Value.PhytoDescription.OutdoorReentryDelay = SqlQueryService.GetNullableIntFromDataReader(reader2, "OutdoorReentryDelay");
										phytoResult.Value.PhytoDescription.IndoorReentryDelay = SqlQueryService.GetNullableIntFromDataReader(reader2, "IndoorReentryDelay");
										phytoResult.Value.PhytoDescription.Url = SqlQueryService.GetStringFromDataReader(reader2, "Url");
										phytoResult.Value.PhytoDescription.IsParallelImport = SqlQueryService.GetNullableBoolFromDataReader(reader2, "IsParallelImport");
										phytoResult.Value.PhytoDescription.IsCommonName = SqlQueryService.GetNullableBoolFromDataReader(reader2, "IsCommonName");
										phytoResult.Value.PhytoDescription.DelayAfterApplication = SqlQueryService.GetNullableIntFromDataReader(reader2, "DelayAfterApplication");

									}
								}
							}
						}

					}


					// The composition load runs whatever the earlier success state, and its result
					// is merged.
					if (phytoInfoLevel.HasFlag(PhytoInfoLevels.Composition))
					{
						BusinessResult<PhytoCompositionCollection> phytoCompositionResult = LoadPhytoCompositionsFromNationalPhyto(referentialPhytoId, connect);
						phytoResult.Merge(phytoCompositionResult);


						// The compositions are attached only if the merged result is still
						// successful, so a failed load leaves PhytoCompositions unset.
						if (phytoResult.IsSuccess)
							phytoResult.Value.PhytoCompositions = phytoCompositionResult.Value;

					}




					return phytoResult;
				}
				catch (SqlException exception)
				{
					// Only SqlException is caught; the handler records it into phytoResult, which
					// is returned with whatever was already filled in.
					SqlDataExceptionHandlerPhyto sqlExceptionHandler = new();
					sqlExceptionHandler.Analyze(exception, phytoResult);

					return phytoResult;
				}

			}


		}
	}
}
