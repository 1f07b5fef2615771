/*
 * For each (phyto, target, crop, treatment kind) tuple, works out whether the best-matching phyto
 * use in the current domain carries caution text, and runs two domain-scoped commands keyed by
 * crop ids. HasCaution sends the distinct phyto, target and crop ids as table parameters to one
 * UNION query with four levels of specificity. It loads every returned row into a dictionary keyed
 * by all four ids, then resolves each input tuple by trying the exact key and falling back to
 * broader keys. DeleteDomainPhytoUsesFromCropIds and AddDomainPhytoUsesFromCropIds run their
 * command text in a session on the caller's connection and BusinessResult, and complete it only
 * while that result is successful.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Supply.Phyto;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    public partial class PhytoDalService : SupplyDalService
    {
        #region Request

        #region HasCaution

        /// <summary>
        /// Maps each distinct input tuple to true when the best-matching use has non-empty
        /// cautions, and to false when it has none or no use matches. Item4 is the treatment kind:
        /// the query does not filter on it, but it is part of every lookup key.
        /// </summary>
        public static BusinessResult<Dictionary<Tuple<System.Guid, System.Guid, System.Guid, System.Guid>, bool>> HasCaution(IEnumerable<Tuple<System.Guid, System.Guid, System.Guid, System.Guid>> phytoTargetCropIds)
        {
            ParameterHelper.CheckNullParameter(phytoTargetCropIds, "phytoTargetCropIds");

            BusinessResult<Dictionary<Tuple<System.Guid, System.Guid, System.Guid, System.Guid>, bool>> returnResult = new BusinessResult<Dictionary<Tuple<System.Guid, System.Guid, System.Guid, System.Guid>, bool>>();
            var dictHasCaution = new Dictionary<Tuple<System.Guid, System.Guid, System.Guid, System.Guid>, bool>();
            // Each id set is deduplicated on its own, so the query matches any combination of the
            // listed phytos, targets and crops, not only the input tuples; the extra rows stay
            // unused in the dictionary. The input is enumerated four times, by three projections
            // and the final loop.
            var phytoIds = phytoTargetCropIds.Select(item => item.Item1).Distinct();
            var targetIds = phytoTargetCropIds.Select(item => item.Item2).Distinct();
            var cropIds = phytoTargetCropIds.Select(item => item.Item3).Distinct();

            using (DataAccessSession<SqlDataExceptionHandler<object>> dac = new DataAccessSession<SqlDataExceptionHandler<object>>(returnResult))
            {
                // The branches run from most to least specific: exact phyto/crop/target,
                // phyto/crop with a null target, phyto/target with a null crop, then phyto alone
                // with both null. HasCaution is 1 when Cautions is neither null nor empty, and
                // UNION drops identical rows produced by more than one branch.
                string sqlText = @"--Phyto/Culture/Cible
                                (
                                select P.Id PhytoId, T.Id TargetId, C.Id CropId,
		                               PU.TreatmentKindId, (CASE WHEN (PU.Cautions is null OR PU.Cautions = '')
                                                      THEN 0
                                                      ELSE 1
                                                      END) HasCaution
                                from PV.PhytoUse PU
                                   inner join @PhytoIds P ON PU.PhytoSupplyId = P.Id
                                   inner join @TargetIds T ON PU.TargetId = T.Id
                                   inner join @CropIds C ON PU.CropCropId = C.Id
                                where PU.DomainId = @DomainId
                                )

                                UNION

                                --Phyto/Culture/Toutes cibles
                                (
                                select P.Id PhytoId, PU.TargetId TargetId, C.Id CropId,
		                               PU.TreatmentKindId, (CASE WHEN (PU.Cautions is null OR PU.Cautions = '')
                                                      THEN 0
                                                      ELSE 1
                                                      END) HasCaution
                                from PV.PhytoUse PU
                                   inner join @PhytoIds P ON PU.PhytoSupplyId = P.Id
                                   inner join @CropIds C ON PU.CropCropId = C.Id
                                where PU.DomainId = @DomainId
                                   and PU.TargetId is null
                                )

                                UNION

                                --Phyto/Toutes cultures/Cible
                                (
                                select P.Id PhytoId, PU.TargetId TargetId, PU.CropCropId CropId,
		                               PU.TreatmentKindId, (CASE WHEN (PU.Cautions is null OR PU.Cautions = '')
                                                      THEN 0
                                                      ELSE 1
                                                      END) HasCaution
                                from PV.PhytoUse PU
                                   inner join @PhytoIds P ON PU.PhytoSupplyId = P.Id
                                   inner join @TargetIds T ON PU.TargetId = T.Id
                                where PU.DomainId = @DomainId
                                   and PU.CropCropId is null
                                )

                                UNION

                                --Phyto/Toutes cultures/Toutes cibles
                                (
                                select P.Id PhytoId, PU.TargetId TargetId, PU.CropCropId CropId,
		                               PU.TreatmentKindId, (CASE WHEN (PU.Cautions is null OR PU.Cautions = '')
                                                      THEN 0
                                                      ELSE 1
                                                      END) HasCaution
                                from PV.PhytoUse PU
                                   inner join @PhytoIds P ON PU.PhytoSupplyId = P.Id
                                where PU.DomainId = @DomainId
                                   and PU.CropCropId is null
                                   and PU.TargetId is null
                                );";
                
                using (DataAccessCommand dmdc = dac.CreateSqlCommand(sqlText))
                {
                    dmdc.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dmdc.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PhytoIds", phytoIds));
                    dmdc.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@TargetIds", targetIds));
                    dmdc.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", cropIds));

                    using (DataAccessReaderResult dataReader = dmdc.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // The ids are read with Guid.Empty as the default, which is the value
                            // the fallback keys in the loop below put in the target or crop slot
                            // of the broader branches.
                            var phytoId = dataReader.GetValue("PhytoId", System.Guid.Empty);
                            var targetId = dataReader.GetValue("TargetId", System.Guid.Empty);
                            var cropId = dataReader.GetValue("CropId", System.Guid.Empty);
                            var treatmentKindId = dataReader.GetValue("TreatmentKindId", System.Guid.Empty);
                            // The CASE expression yields only 0 or 1, so this comparison gives the
                            // caution flag.
                            var isHasCaution = dataReader.GetValue<int>("HasCaution") == 1;

                            // Add needs the four ids to be unique across all returned rows; a
                            // repeated key raises an exception instead of overwriting the entry.
                            dictHasCaution.Add(new Tuple<System.Guid, System.Guid, System.Guid, System.Guid>(phytoId, targetId, cropId, treatmentKindId), isHasCaution);
                        }
                    }
                    // This early return skips dac.Complete and leaves returnResult.Value unset, so
                    // callers should check IsSuccess before reading Value.
                    if (!returnResult.IsSuccess)
                    {
                        return returnResult;
                    }
                }

                if (!returnResult.HasViolations())
                {
                    dac.Complete();
                }
            }

            // Value is filled from the in-memory dictionary after the session has closed, with no
            // further database access; an empty input gives an empty dictionary.
            returnResult.Value = new Dictionary<Tuple<System.Guid, System.Guid, System.Guid, System.Guid>, bool>();

            //Pour chaque élément de la liste des paramètres, on détermine la caution pérenne
            foreach (var phytoTargetCropId in phytoTargetCropIds)
            {
                // Stays false when no key matches at any level, because a failed TryGetValue
                // writes false.
                bool bfoundCaution = false;
                var phytoId = phytoTargetCropId.Item1;
                var targetId = phytoTargetCropId.Item2;
                var cropId = phytoTargetCropId.Item3;
                var treatmentKindId = phytoTargetCropId.Item4;

                //1. Phyto/Culture/Cible
                if (!dictHasCaution.TryGetValue(phytoTargetCropId, out bfoundCaution))
                {
                    // 2. Phyto/Culture/Toutes cibles
                    var tupleKey = new Tuple<System.Guid, System.Guid, System.Guid, System.Guid>(phytoId, System.Guid.Empty, cropId, treatmentKindId);
                    // Example: input (P, T, C, K) has no exact row, but a use exists for P and C
                    // with a null target and kind K. The key (P, Empty, C, K) is found, its flag
                    // becomes the result, and the broader lookups are skipped.
                    if (!dictHasCaution.TryGetValue(tupleKey, out bfoundCaution))
                    {
                        // 3. Phyto/Toutes cultures/Cible
                        tupleKey = new Tuple<System.Guid, System.Guid, System.Guid, System.Guid>(phytoId, targetId, System.Guid.Empty, treatmentKindId);
                        // A fallback runs only when every more specific key was absent, so a
                        // specific row whose flag is false still wins over a broader row that has
                        // caution.
                        if (!dictHasCaution.TryGetValue(tupleKey, out bfoundCaution))
                        {
                            // 4. Phyto/Toutes cultures/Toutes cibles
                            tupleKey = new Tuple<System.Guid, System.Guid, System.Guid, System.Guid>(phytoId, System.Guid.Empty, System.Guid.Empty, treatmentKindId);
                            // The return value is ignored because bfoundCaution is already false
                            // when this last key is missing.
                            dictHasCaution.TryGetValue(tupleKey, out bfoundCaution);
                        }
                    }
                }
                // The result key is rebuilt from the input tuple, so duplicate input tuples share
                // one entry.
                returnResult.Value[new Tuple<System.Guid, System.Guid, System.Guid, System.Guid>(phytoId, targetId, cropId, treatmentKindId)] = bfoundCaution;
            }
            return returnResult;
        }
        #endregion

        #region Absorption / Translocation

        /// <summary>
        /// Runs the command text in DeleteDomainPhytoUsesFromCropIdsQuery with the current domain
        /// id and the given crop ids, on the caller's connection, recording its outcome in br.
        /// </summary>
        public static void DeleteDomainPhytoUsesFromCropIds(IEnumerable<System.Guid> cropIds, ConnectBase connect, BusinessResult br)
        {
            using (var dac = new DataAccessSession<SqlDataExceptionHandlerPhytoUse>(connect, br))
            {
                using (var dmdc = dac.CreateSqlCommand(DeleteDomainPhytoUsesFromCropIdsQuery))
                {
                    dmdc.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dmdc.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", cropIds));

                    dmdc.ExecuteNonQuery();
                }

                // br comes from the caller, so a failure recorded before this call also keeps the
                // session from being completed.
                if (br.IsSuccess)
                {
                    dac.Complete();
                }
            }
        }

        public static void AddDomainPhytoUsesFromCropIds(IEnumerable<System.Guid> cropIds, ConnectBase connect, BusinessResult br)
        {
            using (var dac = new DataAccessSession<SqlDataExceptionHandlerPhytoUse>(connect, br))
            {
                using (var dpdc = dac.CreateSqlCommand(AddDomainPhytoUsesFromCropIdsQuery))
                {
                    dpdc.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    dpdc.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    dpdc.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@CropIds", cropIds));

                    dpdc.ExecuteNonQuery();
                }

                if (br.IsSuccess)
                {
                    dac.Complete();
                }
            }
        }
        #endregion
        #endregion
    }
}
