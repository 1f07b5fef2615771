/*
 * Loads lookup rows for the list service: the targets a phyto supply may be applied to, either for
 * all crops or for chosen crops, and the harvest years of the current domain. Each target loader
 * builds one SQL text from a fixed SELECT and FROM and then appends a visibility clause chosen
 * from DataKinds and LoadingLevel. It loads the phyto numerator unit conversions on the same
 * connection and reads the rows into lookup objects, whose approved dose is converted through
 * those conversions and whose key comes from EntityKey.Create. On a SQL error the error is
 * analysed into the BusinessResult and the loader returns null. The harvest-year loader runs
 * through a DataAccessSession on a given connection and completes it only on success.
 */
namespace Lanlavik.PV.Core.List
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using Lanlavik;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using Lanlavik.Progiciel.Data;
    using Lanlavik.Rights;
    using Lanlavik.ServiceModel;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Common.Entities;
    using Lanlavik.PV.Common.List.HarvestYear;
    using Lanlavik.PV.Common.List.Target;
    using Lanlavik.PV.Common.Right;
    using Microsoft.Data.SqlClient;
    using Lanlavik.PV.Common.List.Unit;
    using Lanlavik.PV.Core.List.Target;
    using Lanlavik.PV.Core.List.HarvestYear;
    using Lanlavik.PV.Common.Lookup;

    /// <summary>
    /// Classe d'accès aux données de tables de synthése.
    /// </summary>
    public partial class LoadListService : ServiceBase, ILoadListService
    {
        #region Méthodes privées
        #region target
        /// <summary>
        /// <para>Charge des éléments de synthèse heterogène (Cibles Produit traités) comportant la liste des TypeTraitementId associés au produit 
        /// pour tous les couples (Cibles libres + CibleProduitAutorisées) à tous les niveaux (liste déroulante des cibles libres / CibleProduitAutorisées) </para>
        /// <para>pour le Produit </para>
        /// </summary>  
        /// <param name="lookupTargetFilter">sélection des cibles  </param> 
        /// <param name="businessResult">synthése de l'exécution</param>
        /// <returns>Liste des produits actions</returns>
        private LookupActionSupplyTargetCollection LoadActionSupplyTargetsWithPhytoAllCrops(LookupActionSupplyTargetFilter lookupTargetFilter, out BusinessResult businessResult)
        {
            // Stays null until the reader opens. A caller therefore gets null when the unit
            // conversions report violations or SQL fails, and an empty collection when the query
            // finds no row.
            LookupActionSupplyTargetCollection lstreturn = null;
            // A fresh result is made on every call; unlike the per-crop loader, this method cannot
            // take one from the caller.
            businessResult = new BusinessResult();

            //// Validation des paramètres
            ParameterHelper.CheckNullParameter(lookupTargetFilter, "lookupTargetFilter");
            // LoadingLevel and DataKinds pick the SQL clauses below, so they are checked before
            // any connection is opened.
            ParameterHelper.CheckNullParameter(lookupTargetFilter.LoadingLevel, "LoadingLevel");
            ParameterHelper.CheckNullParameter(lookupTargetFilter.DataKinds, "DataKinds");


            // Reused across rows; a new instance is assigned at the start of every loop pass.
            LookupActionSupplyTarget lookupActionSupplyTarget;
            string request;
            // One connection serves both the unit conversion load and the target query. It is
            // disposed when the block ends, including on the early return from the catch.
            using (Connect connect = new Connect())
            {
                connect.Open();

                // Each row is one phyto use of the supply on one target. It carries the target
                // kind name, the optional treatment kind name, and the supply's unit id, which
                // serves as the dose numerator unit.
                request = @"  SELECT
											PV.Target.Id AS TargetId,
											PV.Target.TargetKindId,
											PV.Target.Name AS TargetName,
											PV.Target.IsVisible  AS TargetIsVisible,
											PV_System.TargetKind.Name AS TargetKindName,
											PV.PhytoUse.Id AS PhytoUseId,
											PV.PhytoUse.PhytoSupplyId,
											PV.PhytoUse.TreatmentKindId,
											PV.TreatmentKind.Name  AS TreatmentKindName,
											PV.PhytoUse.DenominatorUnitId,
											PV.PhytoUse.CropCropId,
											PV.PhytoUse.ApprovedDose,
											PV.PhytoUse.WithdrawalDate,
											PV.Supply.UnitId
											";

                // The inner join keeps only targets that have a use of the requested supply in the
                // domain. Supply and TreatmentKind are outer joined, so a missing row leaves
                // UnitId or TreatmentKindName null but keeps the target. CropCropId IS NULL
                // selects uses that apply to all crops.
                request += @"    FROM PV.Target 
								INNER JOIN PV_System.TargetKind ON PV.Target.TargetKindId = PV_System.TargetKind.Id 
								INNER JOIN PV.PhytoUse ON PV.Target.Id = PV.PhytoUse.TargetId AND PV.PhytoUse.DomainId = @DomainId AND PV.PhytoUse.PhytoSupplyId = @PhytoId
								LEFT OUTER JOIN PV.Supply ON PV.Supply.Id = @PhytoId AND PV.Supply.DomainId = @DomainId 
								LEFT OUTER JOIN PV.TreatmentKind ON PV.TreatmentKind.Id = PV.PhytoUse.TreatmentKindId AND PV.TreatmentKind.DomainId = @DomainId

								WHERE 
									PV.Target.DomainId = @DomainId
									AND
									PV.PhytoUse.CropCropId IS NULL
									";

                // Harvest-year data never add a visibility filter, and other data add IsVisible =
                // 1 only at the AllDatas level. At any other level the request stays as built,
                // without a trailing semicolon, and every matching target of the domain is
                // returned.
                if (lookupTargetFilter.DataKinds == Common.DataKinds.HarvestYearData)
                {
                    if (lookupTargetFilter.LoadingLevel == LoadingLevel.AllDatas)
                    {
                        // Only ends the statement; no row is filtered out here.
                        request += @";";
                    }
                }
                else
                {
                    if (lookupTargetFilter.LoadingLevel == LoadingLevel.AllDatas)
                    {
                        // Appended after the CropCropId condition, so it joins the WHERE clause
                        // with AND.
                        request += @" AND PV.Target.IsVisible = 1;";
                    }
                }

                try
                {
                    // Conversions are loaded before the query. Any violation they add to
                    // businessResult skips the query and leaves the return value null.
                    Dictionary<Guid, decimal> unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PhytoNumerator, connect, businessResult);

                    if (!businessResult.HasViolations())
                    {
                        // The command runs on the connection already opened above, the same one
                        // the conversions were read from.
                        using (SqlCommand sqlCommand = connect.CreateSqlCommand(request))
                        {
                            // The parameter list starts empty before @DomainId and @PhytoId are
                            // added.
                            sqlCommand.Parameters.Clear();
                            if (lookupTargetFilter.DataKinds == DataKinds.HarvestYearData)
                            {
                                // For harvest-year data the domain comes from
                                // PVContextService.GetLanlavikDomain, which reassigns
                                // businessResult. The violations already checked after loading
                                // unit conversions are replaced by this call's result, and the
                                // caller receives that object.
                                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out businessResult)));
                            }
                            else
                            {
                                // Outside harvest-year data the domain parameter comes from
                                // CreateDomainIdParameter, and businessResult keeps the object
                                // created at the start.
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            }
                            // @PhytoId is used twice in the SQL: to select the uses of this supply
                            // and to join the Supply row that gives the numerator unit.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@PhytoId", lookupTargetFilter.PhytoId));

                            using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                            {
                                // Created only once the reader opens, so a query with no row
                                // returns an empty collection rather than null.
                                lstreturn = new LookupActionSupplyTargetCollection();
                                while (dataReader.Read())
                                {
                                    lookupActionSupplyTarget = new LookupActionSupplyTarget();

                                    lookupActionSupplyTarget.TargetId = SqlQueryService.GetGuidFromDataReader(dataReader, "TargetId");
                                    // The nullable value is read twice. A null treatment kind
                                    // becomes Guid.Empty, so the key built below always has a
                                    // value for it.
                                    lookupActionSupplyTarget.TreatmentKindId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "TreatmentKindId").HasValue
                                        ? SqlQueryService.GetNullableGuidFromDataReader(dataReader, "TreatmentKindId").Value
                                        : Guid.Empty;
                                    // Rows from this loader are flagged as all-crops entries.
                                    // CropId is not set here, so it keeps the value a new instance
                                    // gives it.
                                    lookupActionSupplyTarget.IsAllCrops = true;
                                    lookupActionSupplyTarget.IsAllTargets = false;
                                    lookupActionSupplyTarget.TargetKindId = SqlQueryService.GetIntFromDataReader(dataReader, "TargetKindId");
                                    lookupActionSupplyTarget.TargetKindName = SqlQueryService.GetStringFromDataReader(dataReader, "TargetKindName");
                                    lookupActionSupplyTarget.TargetName = SqlQueryService.GetStringFromDataReader(dataReader, "TargetName");
                                    lookupActionSupplyTarget.IsVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "TargetIsVisible");
                                    lookupActionSupplyTarget.PhytoUseId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PhytoUseId");
                                    // The use-specific fields, including PhytoId, are filled only
                                    // when PhytoUseId is neither null nor empty. Otherwise the
                                    // entry has no phyto, units, dose or withdrawal date.
                                    if (!GuidHelper.IsNullOrEmpty(lookupActionSupplyTarget.PhytoUseId))
                                    {
                                        lookupActionSupplyTarget.TreatmentKindName = SqlQueryService.GetStringFromDataReader(dataReader, "TreatmentKindName");
                                        lookupActionSupplyTarget.PhytoId = lookupTargetFilter.PhytoId;
                                        // The numerator unit is the supply's own unit from the
                                        // outer-joined Supply row, not a column of the use.
                                        lookupActionSupplyTarget.NumeratorUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "UnitId");
                                        lookupActionSupplyTarget.DenominatorUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "DenominatorUnitId");
                                        lookupActionSupplyTarget.WithdrawalDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "WithdrawalDate");
                                        // Dose in display units = numerator quantity converted
                                        // from the reference unit, divided by one denominator unit
                                        // converted the same way. Example: a stored dose of 2 with
                                        // a numerator factor giving 2000 and a denominator factor
                                        // giving 1 yields 2000 per denominator unit. The dose is
                                        // left unset if the unit ids or the dose are null.
                                        var approvedDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ApprovedDose");
                                        if (approvedDose.HasValue && lookupActionSupplyTarget.NumeratorUnitId.HasValue && lookupActionSupplyTarget.DenominatorUnitId.HasValue)
                                        {
                                            // Should the converted denominator be zero, the
                                            // decimal division throws DivideByZeroException, which
                                            // the SqlException handler below does not catch.
                                            lookupActionSupplyTarget.ApprovedDosis =
                                                CommonUnitRuleDalService.ConvertFromReferenceUnit(lookupActionSupplyTarget.NumeratorUnitId.Value, approvedDose.Value, unitConversions) /
                                                CommonUnitRuleDalService.ConvertFromReferenceUnit(lookupActionSupplyTarget.DenominatorUnitId.Value, decimal.One, unitConversions);
                                        }
                                    }
                                    // The key is built from a separate instance that holds only
                                    // the identifying values: target, treatment kind, phyto, crop
                                    // and the two flags. Names, units, dose and visibility play no
                                    // part in it.
                                    lookupActionSupplyTarget.ActionSupplyTargetId = EntityKey.Create(new LookupActionSupplyTarget()
                                    {
                                        TargetId = lookupActionSupplyTarget.TargetId,
                                        TreatmentKindId = lookupActionSupplyTarget.TreatmentKindId,
                                        PhytoId = lookupActionSupplyTarget.PhytoId,
                                        CropId = lookupActionSupplyTarget.CropId,
                                        IsAllCrops = true,
                                        IsAllTargets = false
                                    });
                                    // Rows are added in reader order; the SQL has no ORDER BY, so
                                    // the order is whatever the server returns.
                                    lstreturn.Add(lookupActionSupplyTarget);
                                }
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    // A SqlException from the conversion load or the query becomes violations on
                    // businessResult through the target handler. Null is then returned, even if
                    // some rows were already read.
                    SqlDataExceptionHandlerTarget sqlDataExceptionHandlerTarget = new SqlDataExceptionHandlerTarget();
                    sqlDataExceptionHandlerTarget.Analyze(sqlException, businessResult);

                    return (null);
                }
            }

            // Null when the unit conversions reported violations; otherwise the filled or empty
            // collection.
            return lstreturn;
        }

        /// <summary>
        /// <para>Charge des éléments de synthèse heterogène (Cibles Produit traités) comportant la liste des TypeTraitementId associés au produit 
        /// pour tous les couples (Cibles libres + CibleProduitAutorisées) à tous les niveaux (liste déroulante des cibles libres / CibleProduitAutorisées) </para>
        /// <para>pour le Produit et les Cultures indiqués</para>
        /// </summary>
        /// <param name="lookupTargetFilter">Critère de sélection des Cibles</param>
        /// <param name="businessResult">synthése de l'exécution</param>
        /// <returns>Liste des ActionSupplyTargetExists</returns>
        private LookupActionSupplyTargetCollection LoadActionSupplyTargetsWithPhytoCrop(LookupActionSupplyTargetFilter lookupTargetFilter, BusinessResult businessResult)
        {
            // Returned as null for an empty crop list, for conversion violations and for SQL
            // errors.
            LookupActionSupplyTargetCollection lstreturn = null;
            // The caller's BusinessResult receives the violations of this method. A new object is
            // created only when none is given.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            //// Validation des paramètres
            ParameterHelper.CheckNullParameter(lookupTargetFilter, "lookupTargetFilter");
            // These checks run before any connection is opened.
            ParameterHelper.CheckNullParameter(lookupTargetFilter.LoadingLevel, "LoadingLevel");
            ParameterHelper.CheckNullParameter(lookupTargetFilter.DataKinds, "DataKinds");


            // With no crop id there is nothing to match in the IN list, so null is returned at
            // once, and no violation is added to businessResult.
            if (lookupTargetFilter.CropIds.IsNullOrEmpty())
            {
                return null;
            }

            LookupActionSupplyTarget lookupActionSupplyTarget;
            string request;
            // As in the all-crops loader, one connection carries both the conversion load and the
            // query, and it is disposed on every exit from the block.
            using (Connect connect = new Connect())
            {
                connect.Open();

                request = @"  SELECT
											PV.Target.Id AS TargetId,
											PV.Target.TargetKindId,
											PV.Target.Name AS TargetName,
											PV.Target.IsVisible  AS TargetIsVisible,
											PV_System.TargetKind.Name AS TargetKindName,
											PV.PhytoUse.Id AS PhytoUseId,
											PV.PhytoUse.PhytoSupplyId,
											PV.PhytoUse.TreatmentKindId,
											PV.TreatmentKind.Name  AS TreatmentKindName,
											PV.PhytoUse.DenominatorUnitId,
											PV.PhytoUse.CropCropId,
											PV.PhytoUse.ApprovedDose,
											PV.PhytoUse.WithdrawalDate,
											PV.Supply.UnitId
											";

                // The query differs from the all-crops one only in the crop condition: uses whose
                // CropCropId is one of the ids in the @CropIds table. Uses with a null crop are
                // therefore excluded.
                request += @"    FROM PV.Target 
								INNER JOIN PV_System.TargetKind ON PV.Target.TargetKindId = PV_System.TargetKind.Id 
								INNER JOIN PV.PhytoUse ON PV.Target.Id = PV.PhytoUse.TargetId AND PV.PhytoUse.DomainId = @DomainId AND PV.PhytoUse.PhytoSupplyId = @PhytoId
								LEFT OUTER JOIN PV.Supply ON PV.Supply.Id = @PhytoId AND PV.Supply.DomainId = @DomainId 
								LEFT OUTER JOIN PV.TreatmentKind ON PV.TreatmentKind.Id = PV.PhytoUse.TreatmentKindId AND PV.TreatmentKind.DomainId = @DomainId

								WHERE 
									PV.Target.DomainId = @DomainId
									AND
									 PV.PhytoUse.CropCropId IN (SELECT id FROM @CropIds)
									";

                // Same visibility rule as the all-crops loader: none for harvest-year data, and
                // IsVisible = 1 for other data at the AllDatas level.
                if (lookupTargetFilter.DataKinds == Common.DataKinds.HarvestYearData)
                {
                    if (lookupTargetFilter.LoadingLevel == LoadingLevel.AllDatas)
                    {
                        request += @";";
                    }
                }
                else
                {
                    if (lookupTargetFilter.LoadingLevel == LoadingLevel.AllDatas)
                    {
                        request += @" AND PV.Target.IsVisible = 1;";
                    }
                }

                try
                {
                    // Violations from the conversion load go into the caller's object. The query
                    // runs only if that object holds no violation at all, including any the caller
                    // recorded before this call.
                    Dictionary<Guid, decimal> unitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.PhytoNumerator, connect, businessResult);

                    if (!businessResult.HasViolations())
                    {
                        using (SqlCommand sqlCommand = connect.CreateSqlCommand(request))
                        {
                            sqlCommand.Parameters.Clear();
                            if (lookupTargetFilter.DataKinds == DataKinds.HarvestYearData)
                            {
                                // For harvest-year data the domain comes from GetLanlavikDomain,
                                // whose out argument is kept apart so that the caller's
                                // businessResult still receives any SQL error analysed below.
                                BusinessResult domainBusinessResult;
                                sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out domainBusinessResult)));
                            }
                            else
                            {
                                sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            }
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@PhytoId", lookupTargetFilter.PhytoId));
                            // CropIds is sent as a table-valued parameter, which the subquery
                            // SELECT id FROM @CropIds reads.
                            sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", lookupTargetFilter.CropIds));

                            using (SqlDataReader dataReader = sqlCommand.ExecuteReader())
                            {
                                lstreturn = new LookupActionSupplyTargetCollection();
                                while (dataReader.Read())
                                {
                                    lookupActionSupplyTarget = new LookupActionSupplyTarget();

                                    // Unlike the all-crops loader, PhytoId is set on every row
                                    // before the use check, so it is always part of the key.
                                    lookupActionSupplyTarget.PhytoId = lookupTargetFilter.PhytoId;
                                    // CropId comes from the row. A null would become Guid.Empty,
                                    // but the IN condition only lets rows with a listed crop
                                    // through.
                                    lookupActionSupplyTarget.CropId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "CropCropId").HasValue
                                        ? SqlQueryService.GetNullableGuidFromDataReader(dataReader, "CropCropId").Value
                                        : Guid.Empty;
                                    lookupActionSupplyTarget.TargetId = SqlQueryService.GetGuidFromDataReader(dataReader, "TargetId");
                                    lookupActionSupplyTarget.TreatmentKindId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "TreatmentKindId").HasValue
                                        ? SqlQueryService.GetNullableGuidFromDataReader(dataReader, "TreatmentKindId").Value
                                        : Guid.Empty;
                                    // Entries from this loader are per crop, so IsAllCrops is
                                    // false and the key below carries the crop.
                                    lookupActionSupplyTarget.IsAllCrops = false;
                                    lookupActionSupplyTarget.IsAllTargets = false;
                                    lookupActionSupplyTarget.TargetKindId = SqlQueryService.GetIntFromDataReader(dataReader, "TargetKindId");
                                    lookupActionSupplyTarget.TargetKindName = SqlQueryService.GetStringFromDataReader(dataReader, "TargetKindName");
                                    lookupActionSupplyTarget.TargetName = SqlQueryService.GetStringFromDataReader(dataReader, "TargetName");
                                    lookupActionSupplyTarget.IsVisible = SqlQueryService.GetSmallIntFromDataReader(dataReader, "TargetIsVisible");
                                    lookupActionSupplyTarget.PhytoUseId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "PhytoUseId");
                                    if (!GuidHelper.IsNullOrEmpty(lookupActionSupplyTarget.PhytoUseId))
                                    {
                                        lookupActionSupplyTarget.TreatmentKindName = SqlQueryService.GetStringFromDataReader(dataReader, "TreatmentKindName");
                                        lookupActionSupplyTarget.NumeratorUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "UnitId");
                                        lookupActionSupplyTarget.DenominatorUnitId = SqlQueryService.GetNullableGuidFromDataReader(dataReader, "DenominatorUnitId");
                                        lookupActionSupplyTarget.WithdrawalDate = SqlQueryService.GetNullableDateFromDataReader(dataReader, "WithdrawalDate");
                                        // Same dose conversion as the all-crops loader: converted
                                        // numerator quantity over one converted denominator unit,
                                        // left unset when the supply has no unit, the use has no
                                        // denominator unit, or the dose is null.
                                        var approvedDose = SqlQueryService.GetNullableDecimalFromDataReader(dataReader, "ApprovedDose");
                                        if (approvedDose.HasValue && lookupActionSupplyTarget.NumeratorUnitId.HasValue && lookupActionSupplyTarget.DenominatorUnitId.HasValue)
                                        {
                                            lookupActionSupplyTarget.ApprovedDosis =
                                                CommonUnitRuleDalService.ConvertFromReferenceUnit(lookupActionSupplyTarget.NumeratorUnitId.Value, approvedDose.Value, unitConversions) /
                                                CommonUnitRuleDalService.ConvertFromReferenceUnit(lookupActionSupplyTarget.DenominatorUnitId.Value, decimal.One, unitConversions);
                                        }
                                    }

                                    // The key fields match those of the all-crops loader. An
                                    // all-crops entry and a per-crop entry for the same target and
                                    // treatment kind thus differ by CropId and IsAllCrops.
                                    lookupActionSupplyTarget.ActionSupplyTargetId = EntityKey.Create(new LookupActionSupplyTarget()
                                    {
                                        PhytoId = lookupActionSupplyTarget.PhytoId,
                                        CropId = lookupActionSupplyTarget.CropId,
                                        TargetId = lookupActionSupplyTarget.TargetId,
                                        TreatmentKindId = lookupActionSupplyTarget.TreatmentKindId,
                                        IsAllCrops = false,
                                        IsAllTargets = false
                                    });
                                    // Rows are kept in reader order, since the SQL has no ORDER
                                    // BY.
                                    lstreturn.Add(lookupActionSupplyTarget);
                                }
                            }
                        }
                    }
                }
                catch (SqlException sqlException)
                {
                    SqlDataExceptionHandlerTarget sqlDataExceptionHandlerTarget = new SqlDataExceptionHandlerTarget();
                    // Violations land in the caller's object, which may already hold earlier ones.
                    sqlDataExceptionHandlerTarget.Analyze(sqlException, businessResult);

                    return (null);
                }
            }

            return lstreturn;
        }

        #endregion
        #region lookups

        /// <summary>
        /// Charge la liste des lookupHarvestYear (lookups)
        /// </summary>
        /// <param name="lookupHarvestYearFilter">Critère de sélection de l'exploitation</param>
        /// <param name="businessResult">synthése d'exécution</param>
        /// <returns>Liste des Exploitations</returns>
        public Common.List.HarvestYear.LookupHarvestYearCollection LoadHarvestYears(Common.List.HarvestYear.LookupHarvestYearFilter lookupHarvestYearFilter, out BusinessResult businessResult)
        {
            // Instance entry point: it passes null as the connection and leaves the choice of
            // connection to the static overload's DataAccessSession.
            return LoadHarvestYears(lookupHarvestYearFilter, null, out businessResult);
        }
        #endregion
        #region Méthodes utilisées par plusieurs services (static)

        /// <summary>
        /// Charge la liste des lookupHarvestYear (lookups)
        /// </summary>
        /// <param name="lookupHarvestYearFilter">Critère de sélection de l'exploitation</param>
        /// <param name="connect">connexion à utiliser (null)</param> 
        /// <param name="businessResult">synthése d'exécution</param>
        /// <returns>Liste des HarvestYears</returns>
        public static LookupHarvestYearCollection LoadHarvestYears(LookupFilterBase<Guid> lookupHarvestYearFilter, ConnectBase connect, out BusinessResult businessResult)
        {
            //// Validation des paramètres
            ParameterHelper.CheckNullParameter(lookupHarvestYearFilter, "lookupHarvestYearFilter");
            // LoadingLevel is checked first because the checks on the id list and the filter value
            // depend on it.
            ParameterHelper.CheckNullParameter(lookupHarvestYearFilter.LoadingLevel, "lookupHarvestYearFilter.LoadingLevel");
            // Both the include and the exclude id levels need the id list. The query below uses IN
            // for the include level and NOT IN for the exclude level.
            if ((lookupHarvestYearFilter.LoadingLevel == LoadingLevel.ContainIdsToLoad) || (lookupHarvestYearFilter.LoadingLevel == LoadingLevel.NotContainIdsToLoad))
            {
                // IdsToLoad is required only for the two id levels; other levels ignore it.
                ParameterHelper.CheckNullParameter(lookupHarvestYearFilter.IdsToLoad, "lookupHarvestYearFilter.IdsToLoad");
            }
            if (lookupHarvestYearFilter.LoadingLevel == LoadingLevel.Filter)
            {
                // FilterValue is required only for the Filter level.
                ParameterHelper.CheckNullParameter(lookupHarvestYearFilter.FilterValue, "lookupHarvestYearFilter.FilterValue");
            }

            LookupHarvestYearCollection lstreturn = null;
            // The same object is given to the session and returned to the caller, so whatever the
            // session records in it reaches the caller.
            businessResult = new BusinessResult();
            // The session is typed by the harvest-year exception handler and is disposed at the
            // end of the block, whether or not Complete was called.
            using (DataAccessSession<SqlDataExceptionHandlerHarvestYear> dataAccessSession =
                new DataAccessSession<SqlDataExceptionHandlerHarvestYear>(connect, businessResult))
            {

                // Selects all harvest years of the current domain, and the level clauses below
                // narrow them. AllDatas and any other level add no clause.
                string request =
                    @"SELECT PV.HarvestYear.Id as HarvestYearId,
								PV.HarvestYear.YearId as YearId,
								PV.HarvestYear.IsVisible as IsVisible
								FROM PV.HarvestYear
								WHERE PV.HarvestYear.DomainId = @DomainId ";

                if (lookupHarvestYearFilter.LoadingLevel == LoadingLevel.ContainIdsToLoad)
                {
                    // Include level: only years whose id is in the list, so an empty list returns
                    // no row.
                    request += @" AND PV.HarvestYear.Id in (SELECT id FROM @HarvestYearIds)";
                }
                if (lookupHarvestYearFilter.LoadingLevel == LoadingLevel.NotContainIdsToLoad)
                {
                    // Exclude level: every year whose id is not in the list, so an empty list
                    // returns all years of the domain.
                    request += @" AND PV.HarvestYear.Id not in (SELECT id FROM @HarvestYearIds)";
                }
                if (lookupHarvestYearFilter.LoadingLevel == LoadingLevel.Filter)
                {
                    // Filter level: the year number is matched with LIKE against the pattern built
                    // by CreateContainsStringParameter.
                    request += @" AND PV.HarvestYear.YearId LIKE @FilterValue";
                }

                // Ends the statement after whichever clause was added.
                request += @";";

                using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(request))
                {
                    dataAccessCommand.Parameters.Clear();
                    // @DomainId comes from CreateDomainIdParameter at every level; this loader
                    // never uses GetLanlavikDomain.
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    if ((lookupHarvestYearFilter.LoadingLevel == LoadingLevel.ContainIdsToLoad) || (lookupHarvestYearFilter.LoadingLevel == LoadingLevel.NotContainIdsToLoad))
                    {
                        // Uses the same condition as the clause above, so the table parameter is
                        // added exactly when the SQL text refers to @HarvestYearIds.
                        dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", lookupHarvestYearFilter.IdsToLoad));
                    }
                    if (lookupHarvestYearFilter.LoadingLevel == LoadingLevel.Filter)
                    {
                        // Added under the same condition as the LIKE clause, so the text and the
                        // parameters stay in step.
                        dataAccessCommand.Parameters.Add(SqlQueryService.CreateContainsStringParameter("@FilterValue", lookupHarvestYearFilter.FilterValue));
                    }

                    using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                    {
                        // An empty collection when no year matches. lstreturn stays null only if
                        // the reader never opens.
                        lstreturn = new LookupHarvestYearCollection();
                        while (dataAccessReaderResult.Read())
                        {
                            LookupHarvestYear lookupHarvestYear = new LookupHarvestYear();
                            lookupHarvestYear.Id = SqlQueryService.GetGuidFromDataReader(dataAccessReaderResult, "HarvestYearId");
                            // YearId is read as a 32-bit integer and IsVisible as a smallint, the
                            // same reader call that is used for target visibility.
                            lookupHarvestYear.YearId = SqlQueryService.GetInt32FromDataReader(dataAccessReaderResult, "YearId");
                            lookupHarvestYear.IsVisible = SqlQueryService.GetSmallIntFromDataReader(dataAccessReaderResult, "IsVisible");
                            lstreturn.Add(lookupHarvestYear);
                        }
                    }
                }
                // Complete is called only when businessResult reports success after reading, so a
                // session that recorded a failure is disposed without it.
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            // The collection is returned even when the session did not complete, so callers must
            // check businessResult.
            return lstreturn;
        }

        /// <summary>
        /// Récupère les exploitations disponibles pour le login en cours
        /// <para>Prend en compte les droits d'accès liée au rôle</para>
        /// </summary>
        /// <param name="parameters">Critéres de sélection des exploitations</param>
        /// <param name="businessResult">synthése de l'exécution</param>
        /// <returns>la collection d'exploitations</returns>
        public LookupHarvestYearCollection GetAvailableLookupHarvestYears(Common.List.HarvestYear.AvailableLookupHarvestYearFilter parameters, out BusinessResult businessResult)
        {
            // Functions are loaded with a null connection and false as the last argument. Their
            // BusinessResult is a fresh object that is not passed on, so the caller sees none of
            // its violations.
            FunctionManager functionManager = ComputeRightDalService.GetFunctions(null, new BusinessResult(), false);

            // The overload receives the function manager and fills businessResult, which is the
            // only result the caller sees.
            return GetAvailableLookupHarvestYears(parameters, functionManager, out businessResult);
        }
        #endregion
        #endregion
    }
}
