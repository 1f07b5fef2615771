/*
 * Loads action-supply targets for a phyto product where a use is not tied to one specific target,
 * and expands each matching use into one entry per available target. One method handles uses
 * limited to chosen crops with no target set. The other handles uses coded as covering all crops
 * and all targets. Both methods first load unit conversions and stop with null if the shared
 * BusinessResult already has violations. They then read PhytoUse rows, turn the approved dose into
 * the display units, and copy the row's values onto each target loaded through LoadTargets and
 * LoadTargetKinds. A SqlException is handed to SqlDataExceptionHandlerTarget and also ends the
 * method with null.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lanlavik.PV.Core.List
{
    public partial class LoadListService : ILoadListService
    {
        /// <summary>
        ///  Complet l'hyphothèse Cultures(Autorisé)/Cibles(Non spécifié)
        /// </summary>
        /// <param name="lookupTargetFilter">Filtre</param>
        /// <param name="businessResult">Résultat de l'exécution</param>
        /// <returns>Collection des cibles pour les produit</returns>
        private LookupActionSupplyTargetCollection LoadActionSupplyTargetsWithPhytoCropAllTargets(LookupActionSupplyTargetFilter lookupTargetFilter, BusinessResult businessResult)
        {
            // Stays null until the reader opens, so the early returns give null while a query with
            // no rows gives an empty collection.
            LookupActionSupplyTargetCollection list = null;
            LookupActionSupplyTarget actionSupplyTarget;
            LookupActionSupplyTargetCollection tempList;
            string sql;
            // Guards the one-time LoadTargets call inside the row loop.
            bool operationDone = false;
            LookupTargetCollection availableTargets = null;
            BusinessResult loadResult;

            // A null argument is replaced by a local instance, and violations written into it then
            // reach no caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            ParameterHelper.CheckNullParameter(lookupTargetFilter, "lookupTargetFilter");
            ParameterHelper.CheckNullParameter(lookupTargetFilter.LoadingLevel, "LoadingLevel");

            ParameterHelper.CheckNullParameter(lookupTargetFilter.DataKinds, "DataKinds");

            // Without crop ids the IN list would match nothing, so the method returns null at once
            // and the caller skips it.
            if (lookupTargetFilter.CropIds.IsNullOrEmpty())
            {
                return null;
            }

            // The connection is disposed when this block exits, including the return paths inside
            // the try.
            using (Connect connect = new Connect())
            {
                connect.Open();

                // Only uses for one of the given crops whose TargetId is null are read. The left
                // joins keep a use even when its treatment kind or supply row is missing, so
                // TreatmentKindName and UnitId may be null.
                sql = @"  SELECT
												PV.PhytoUse.Id AS PhytoUseId,
												PV.PhytoUse.PhytoSupplyId,
												PV.PhytoUse.TreatmentKindId,
												PV.PhytoUse.DenominatorUnitId,
												PV.PhytoUse.CropCropId,
												PV.PhytoUse.ApprovedDose,
												PV.PhytoUse.WithdrawalDate,
												PV.TreatmentKind.Name AS TreatmentKindName,
												PV.Supply.UnitId
											FROM PV.PhytoUse 
											LEFT OUTER JOIN PV.TreatmentKind ON PV.TreatmentKind.Id = PV.PhytoUse.TreatmentKindId
											LEFT OUTER JOIN PV.Supply ON PV.Supply.Id = PV.PhytoUse.PhytoSupplyId
											WHERE PV.PhytoUse.DomainId = @DomainId 
											AND PV.PhytoUse.PhytoSupplyId = @PhytoId 
											AND PV.PhytoUse.CropCropId IN (SELECT id FROM @CropIds) 
											AND PV.PhytoUse.TargetId IS NULL; ";

                try
                {
                    // The conversion table is read once and reused for every row's dose
                    // calculation.
                    Dictionary<Guid, decimal> defaultUnitsConversion = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Phyto, connect, businessResult);

                    // HasViolations checks the whole object, so violations recorded earlier on the
                    // same result by another loader also end this method here with null.
                    if (businessResult.HasViolations())
                        return null;

                    using (SqlCommand command = connect.CreateSqlCommand(sql))
                    {
                        command.Parameters.Clear();

                        // Lanlavik data is read from the Lanlavik domain id; any other DataKinds
                        // uses the current domain id parameter. The out argument goes into a
                        // separate local, so businessResult stays the caller's object.
                        if (lookupTargetFilter.DataKinds == DataKinds.Lanlavik)
                        {
                            command.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", PVContextService.GetLanlavikDomain(out loadResult)));
                        }
                        else
                        {
                            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        }

                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PhytoId", lookupTargetFilter.PhytoId));
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", lookupTargetFilter.CropIds));

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Built fresh once the query succeeds. The row object itself is never
                            // added; only its per-target clones are.
                            list = new LookupActionSupplyTargetCollection();

                            while (reader.Read())
                            {
                                actionSupplyTarget = new LookupActionSupplyTarget();

                                actionSupplyTarget.PhytoId = lookupTargetFilter.PhytoId;

                                Guid? nullableCropId = SqlQueryService.GetNullableGuidFromDataReader(reader, "CropCropId");
                                // A null crop id becomes Guid.Empty, and that value flows into the
                                // entity key and the query key.
                                actionSupplyTarget.CropId = nullableCropId == null ? Guid.Empty : nullableCropId.Value;

                                Guid? treatmentKindId = SqlQueryService.GetNullableGuidFromDataReader(reader, "TreatmentKindId");
                                actionSupplyTarget.TreatmentKindId = treatmentKindId == null ? Guid.Empty : treatmentKindId.Value;

                                // These flags mark the entry as crop-specific and valid for every
                                // target. The same pair is repeated in each clone's key.
                                actionSupplyTarget.IsAllCrops = false;
                                actionSupplyTarget.IsAllTargets = true;

                                // Ajout pour déterminer si la ligne est une "coquille vide" ou pas
                                actionSupplyTarget.PhytoUseId = SqlQueryService.GetNullableGuidFromDataReader(reader, "PhytoUseId");
                                // Treatment kind name, units, withdrawal date and dose are filled
                                // only for a row with a real use id. Otherwise they keep their
                                // defaults on every clone.
                                if (!GuidHelper.IsNullOrEmpty(actionSupplyTarget.PhytoUseId))
                                {
                                    actionSupplyTarget.TreatmentKindName = SqlQueryService.GetStringFromDataReader(reader, "TreatmentKindName");
                                    actionSupplyTarget.NumeratorUnitId = SqlQueryService.GetNullableGuidFromDataReader(reader, "UnitId");
                                    actionSupplyTarget.DenominatorUnitId = SqlQueryService.GetNullableGuidFromDataReader(reader, "DenominatorUnitId");
                                    actionSupplyTarget.WithdrawalDate = SqlQueryService.GetNullableDateFromDataReader(reader, "WithdrawalDate");
                                    // Dose = numerator converted from the reference unit / one
                                    // denominator unit converted from the reference unit. For
                                    // example, a dose of 2 with a numerator factor of 1000 and a
                                    // denominator factor of 10 gives 2000 / 10 = 200. This
                                    // is left unset when UnitId, DenominatorUnitId or ApprovedDose
                                    // is null, and a zero denominator conversion throws
                                    // DivideByZeroException.
                                    var approvedDose = SqlQueryService.GetNullableDecimalFromDataReader(reader, "ApprovedDose");
                                    if (approvedDose.HasValue && actionSupplyTarget.NumeratorUnitId.HasValue && actionSupplyTarget.DenominatorUnitId.HasValue)
                                    {
                                        actionSupplyTarget.ApprovedDosis = CommonUnitRuleDalService.ConvertFromReferenceUnit(actionSupplyTarget.NumeratorUnitId.Value, approvedDose.Value, defaultUnitsConversion) / CommonUnitRuleDalService.ConvertFromReferenceUnit(actionSupplyTarget.DenominatorUnitId.Value, 1M, defaultUnitsConversion);
                                    }
                                }

                                LookupActionSupplyTargetQueryKey queryKey = new LookupActionSupplyTargetQueryKey();
                                queryKey.CropId = actionSupplyTarget.CropId;
                                queryKey.PhytoId = actionSupplyTarget.PhytoId;
                                queryKey.PhytoUseSupportKind = PhytoUseSupportKinds.AnyCrops;
                                queryKey.PhytoUseTargetKind = PhytoUseTargetKinds.AllTargets;

                                // The target list does not depend on the row, so it is loaded only
                                // once, on the first row. LoadTargets returns its result through
                                // a separate local out parameter.
                                if (!operationDone)
                                {
                                    LookupTargetFilter filter = new LookupTargetFilter();
                                    filter.DataKinds = lookupTargetFilter.DataKinds;
                                    filter.LoadingLevel = LoadingLevel.Full;

                                    // 56834 Initier les cibles disponibles pour les produits à phyto associé
                                    availableTargets = LoadTargets(filter, out loadResult);

                                    operationDone = true;
                                }

                                // With no targets available, the row adds nothing to the result.
                                // With N rows and T targets the list gains N × T entries, for
                                // example 3 rows and 4 targets give 12.
                                if (availableTargets != null && availableTargets.Count > 0)
                                {
                                    // A new tempList is made for each row, so each row's clones
                                    // are appended to list in one block.
                                    tempList = new LookupActionSupplyTargetCollection();

                                    // Target kinds are loaded again for each row that reaches this
                                    // point. They are only used to look up kind names.
                                    LookupTargetKindCollection targetKinds = LoadTargetKinds(out loadResult);

                                    foreach (LookupTarget target in availableTargets)
                                    {
                                        // Retrouver le LookupTargetKind correspondant à la cible réèlle
                                        LookupTargetKind targetKind = targetKinds.FirstOrDefault(item => item.Id == target.TargetKindId);

                                        // A deep copy per target keeps the clones from sharing
                                        // state with the row object or with each other, since only
                                        // the target fields differ between them.
                                        LookupActionSupplyTarget actionSupplyTargetClone = CloneableManager.DeepCopy(actionSupplyTarget);
                                        // The key combines phyto, crop, target and treatment kind
                                        // with the flag pair. Each clone therefore gets a distinct
                                        // id for each target, unlike the all-crops case where
                                        // every target shares one key.
                                        actionSupplyTargetClone.ActionSupplyTargetId = EntityKey.Create(new LookupActionSupplyTarget() { PhytoId = actionSupplyTarget.PhytoId, CropId = actionSupplyTarget.CropId, TargetId = target.Id, TreatmentKindId = actionSupplyTarget.TreatmentKindId, IsAllCrops = false, IsAllTargets = true });
                                        actionSupplyTargetClone.TargetId = target.Id;
                                        actionSupplyTargetClone.TargetKindId = target.TargetKindId;
                                        actionSupplyTargetClone.TargetKindName = targetKind?.Name;
                                        actionSupplyTargetClone.TargetName = target.Name;
                                        // Visibility is taken from the target itself here, while
                                        // the all-crops method always sets it to 1.
                                        actionSupplyTargetClone.IsVisible = target.IsVisible;

                                        tempList.Add(actionSupplyTargetClone);
                                    }

                                    list.AddRange(tempList);
                                }
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // The handler turns the SQL error into violations on businessResult. Any
                    // entries built so far are dropped and null is returned. Other exception types
                    // are not caught here.
                    new SqlDataExceptionHandlerTarget().Analyze(ex, businessResult);

                    return null;
                }
            }

            // Empty when no row matched or no targets were available.
            return list;
        }

        /// <summary>
        ///  Complet l'hyphothèse Cultures(Non spécifié)/Cibles(Non spécifié)
        /// </summary>
        /// <param name="lookupTargetFilter">Filtre</param>
        /// <param name="businessResult">Résultat de l'exécution</param>
        /// <returns>Collection des cibles pour les produit</returns>
        private LookupActionSupplyTargetCollection LoadActionSupplyTargetsWithPhytoAllCropsAllTargets(LookupActionSupplyTargetFilter lookupTargetFilter, BusinessResult businessResult)
        {
            // As in the crop-specific method, this stays null until the reader opens.
            LookupActionSupplyTargetCollection list = null;
            LookupActionSupplyTargetCollection tempList = null;
            string sql;

            // The same local substitution as above. The caller passes its shared result, so
            // violations normally reach it.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // Only the filter itself is checked, because this query uses neither crop ids,
            // LoadingLevel nor DataKinds.
            ParameterHelper.CheckNullParameter(lookupTargetFilter, "lookupTargetFilter");

            using (Connect connect = new Connect())
            {
                connect.Open();

                // Uses are matched by the codes of their support and target kinds rather than by
                // null crop or target columns. The inner-join-like WHERE on the joined codes drops
                // uses without such a support or target row.
                sql = @"  SELECT
												PV.PhytoUse.Id AS PhytoUseId,
												PV.PhytoUse.TreatmentKindId,
												PV.PhytoUse.PhytoSupplyId,
												PV.PhytoUse.DenominatorUnitId,
												PV.PhytoUse.ApprovedDose,
												PV.PhytoUse.WithdrawalDate,
												PV.TreatmentKind.Name AS TreatmentKindName,
												PV.Supply.UnitId
												FROM PV.PhytoUse 
												LEFT OUTER JOIN PV.TreatmentKind ON PV.TreatmentKind.Id = PV.PhytoUse.TreatmentKindId
												LEFT OUTER JOIN PV.Supply ON PV.Supply.Id = PV.PhytoUse.PhytoSupplyId
												LEFT OUTER JOIN PV_System.PhytoUseSupport ON PV.PhytoUse.PhytoUseSupportId = PV_System.PhytoUseSupport.Id
												LEFT OUTER JOIN PV_System.PhytoUseTarget ON PV.PhytoUse.PhytoUseTargetId = PV_System.PhytoUseTarget.Id
												WHERE PV.PhytoUse.DomainId = @DomainId 
												AND PV.PhytoUse.PhytoSupplyId = @PhytoId 
												AND PV_System.PhytoUseSupport.Code = @AllCrops
												AND PV_System.PhytoUseTarget.Code = @AllTargets; ";

                try
                {
                    // The same early stop as above applies: violations already on the shared
                    // result end this method with null before any query runs.
                    Dictionary<Guid, decimal> defaultUnitsConversion = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Phyto, connect, businessResult);

                    if (businessResult.HasViolations())
                        return null;

                    using (SqlCommand command = connect.CreateSqlCommand(sql))
                    {
                        command.Parameters.Clear();

                        // Unlike the crop-specific method, the current domain is used whatever
                        // DataKinds the filter asks for.
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateGuidParameter("@PhytoId", lookupTargetFilter.PhytoId));
                        // The codes are compared with the enum member names as text, so renaming
                        // either enum member changes which rows match.
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@AllCrops", PhytoUseSupportKinds.AllCrops.ToString(), false));
                        command.Parameters.Add(SqlQueryService.CreateStringParameter("@AllTargets", PhytoUseTargetKinds.AllTargets.ToString(), false));

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // tempList gathers entries from all rows and is appended to list once
                            // after the loop, not per row.
                            tempList = new LookupActionSupplyTargetCollection();
                            list = new LookupActionSupplyTargetCollection();

                            LookupTargetFilter filter = new LookupTargetFilter();
                            // Targets always come from the Contexte data kind here, whatever
                            // filter.DataKinds says. Both loads return their result through a
                            // separate local out parameter.
                            filter.DataKinds = DataKinds.Contexte;
                            filter.LoadingLevel = LoadingLevel.Full;
                            // Targets and kinds are loaded once, before any row is read, so the
                            // same collections serve every row.
                            LookupTargetCollection approuvedTargets = LoadTargets(filter, out BusinessResult loadResult);
                            LookupTargetKindCollection targetKinds = LoadTargetKinds(out loadResult);

                            // Kept outside the loop so that, after reading, a non-null value shows
                            // that at least one row was read.
                            LookupActionSupplyTarget actionSupplyTarget = null;
                            while (reader.Read())
                            {
                                actionSupplyTarget = new LookupActionSupplyTarget();

                                Guid? treatmentKindId = SqlQueryService.GetNullableGuidFromDataReader(reader, "TreatmentKindId");
                                actionSupplyTarget.TreatmentKindId = treatmentKindId == null ? Guid.Empty : treatmentKindId.Value;

                                actionSupplyTarget.IsAllCrops = true;
                                actionSupplyTarget.IsAllTargets = true;

                                // Ajout pour déterminer si la ligne est une "coquille vide" ou pas
                                actionSupplyTarget.PhytoUseId = SqlQueryService.GetNullableGuidFromDataReader(reader, "PhytoUseId");
                                // PhytoId is set only inside this branch. A row without a use id
                                // therefore keeps the default PhytoId in its key and in all its
                                // entries.
                                if (!GuidHelper.IsNullOrEmpty(actionSupplyTarget.PhytoUseId))
                                {
                                    actionSupplyTarget.PhytoId = lookupTargetFilter.PhytoId;

                                    actionSupplyTarget.TreatmentKindName = SqlQueryService.GetStringFromDataReader(reader, "TreatmentKindName");
                                    actionSupplyTarget.NumeratorUnitId = SqlQueryService.GetNullableGuidFromDataReader(reader, "UnitId");
                                    actionSupplyTarget.DenominatorUnitId = SqlQueryService.GetNullableGuidFromDataReader(reader, "DenominatorUnitId");
                                    actionSupplyTarget.WithdrawalDate = SqlQueryService.GetNullableDateFromDataReader(reader, "WithdrawalDate");
                                    // Same dose formula as the crop-specific case: converted dose
                                    // / one converted denominator unit, left unset without units
                                    // or dose. It needs a non-zero denominator.
                                    var approvedDose = SqlQueryService.GetNullableDecimalFromDataReader(reader, "ApprovedDose");
                                    if (approvedDose.HasValue && actionSupplyTarget.NumeratorUnitId.HasValue && actionSupplyTarget.DenominatorUnitId.HasValue)
                                    {
                                        actionSupplyTarget.ApprovedDosis = CommonUnitRuleDalService.ConvertFromReferenceUnit(actionSupplyTarget.NumeratorUnitId.Value, approvedDose.Value, defaultUnitsConversion) / CommonUnitRuleDalService.ConvertFromReferenceUnit(actionSupplyTarget.DenominatorUnitId.Value, 1M, defaultUnitsConversion);
                                    }
                                }

                                // CropId and TargetId are Guid.Empty in this key, so all entries
                                // built from one row share the same ActionSupplyTargetId. For
                                // example, 2 rows and 5 targets give 10 entries with only 2
                                // distinct ids.
                                actionSupplyTarget.ActionSupplyTargetId = EntityKey.Create(new LookupActionSupplyTarget() { PhytoId = actionSupplyTarget.PhytoId, CropId = Guid.Empty, TargetId = Guid.Empty, TreatmentKindId = actionSupplyTarget.TreatmentKindId, IsAllCrops = true, IsAllTargets = true });

                                // 56834 - Initier les cibles disponibles pour les produits à phyto associé
                                foreach (LookupTarget unapprouvedTarget in approuvedTargets)
                                {
                                    // Retrouver le LookupTargetKind correspondant à la cible réèlle
                                    LookupTargetKind targetKind = targetKinds.FirstOrDefault(item => item.Id == unapprouvedTarget.TargetKindId);

                                    // Each entry is built field by field instead of deep-copied. A
                                    // missing target kind gives an empty name here, not null, and
                                    // every entry is made visible.
                                    tempList.Add(new LookupActionSupplyTarget
                                    {
                                        TargetId = unapprouvedTarget.Id,
                                        TargetName = unapprouvedTarget.Name,
                                        TargetKindId = unapprouvedTarget.TargetKindId,
                                        TargetKindName = targetKind == null ? string.Empty : targetKind.Name,
                                        ActionSupplyTargetId = actionSupplyTarget.ActionSupplyTargetId,
                                        ApprovedDosis = actionSupplyTarget.ApprovedDosis,
                                        CropId = Guid.Empty,
                                        DenominatorUnitId = actionSupplyTarget.DenominatorUnitId,
                                        IsAllCrops = true,
                                        IsAllTargets = true,
                                        IsVisible = 1,
                                        WithdrawalDate = actionSupplyTarget.WithdrawalDate,
                                        NumeratorUnitId = actionSupplyTarget.NumeratorUnitId,
                                        PhytoId = actionSupplyTarget.PhytoId,
                                        PhytoUseId = actionSupplyTarget.PhytoUseId,
                                        TreatmentKindId = actionSupplyTarget.TreatmentKindId,
                                        TreatmentKindName = actionSupplyTarget.TreatmentKindName
                                    });
                                }
                            }

                            // The collected entries are appended only when at least one row was
                            // read. With no rows, list stays empty and is not null.
                            if (actionSupplyTarget != null)
                            {
                                LookupActionSupplyTargetQueryKey queryKey = new LookupActionSupplyTargetQueryKey();
                                queryKey.CropId = Guid.Empty;
                                queryKey.PhytoId = actionSupplyTarget.PhytoId;
                                queryKey.PhytoUseSupportKind = PhytoUseSupportKinds.AllCrops;
                                queryKey.PhytoUseTargetKind = PhytoUseTargetKinds.AllTargets;

                                list.AddRange(tempList);
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // As in the crop-specific method, the error becomes violations on
                    // businessResult and the partial list is discarded.
                    new SqlDataExceptionHandlerTarget().Analyze(ex, businessResult);

                    return null;
                }
            }

            // Holds one block of entries per matching use, each block with one entry per Contexte
            // target.
            return list;
        }

    }
}
