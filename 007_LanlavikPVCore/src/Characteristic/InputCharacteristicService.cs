/*
 * Applies adds, updates and deletions of characteristics, and loads and counts them, each through
 * a CharacteristicDalService. Every method creates one BusinessResult and hands it to the DAL and
 * rule services, which record failures on it; callers read IsSuccess from that shared object.
 * Methods that write open a DataAccessSession and give its connection to the DAL service. They
 * call Complete only when the shared result still succeeds, and early returns leave the using
 * block without calling it. Add and Update run every rule check on every item before any write, so
 * one invalid item stops the whole batch.
 */
namespace Lanlavik.PV.Core.Characteristic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Characteristic;
    using Lanlavik.PV.Common.DalTools;

    /// <summary>
    /// Core Characteristic input service.
    /// </summary>
    public class InputCharacteristicService : Lanlavik.ServiceModel.ServiceBase, IInputCharacteristicService
    {
        /// <summary>
        /// Add characteristic
        /// </summary>
        /// <param name="concept">Characteristic concept</param>
        /// <param name="characteristics">Characteristics to add</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult Add(Concept concept, IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics)
        {
            // Initialize BusinessResult object just one time in the method Add with new constructor
            BusinessResult resultBR = new BusinessResult();

            // Create a transaction if no semantic
            using (DataAccessSession<SqlDataExceptionHandlerCharacteristic> session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>((Lanlavik.Data.ConnectBase)null, resultBR))
            {
                // The DAL service and both rule services record into the same resultBR, so a
                // failure raised by any of them is seen by the IsSuccess checks below.
                CharacteristicDalService characteristicService = new CharacteristicDalService();
                characteristicService.BR = resultBR;
                characteristicService.Connect = session.Connection;

                CharacteristicChecker ruleService = new CharacteristicChecker();
                ruleService.BR = resultBR;

                // The rule service reads existing characteristics through the DAL service, so it
                // runs on the session connection.
                CharacteristicRuleService ruleCharacteristicService = new CharacteristicRuleService(concept);
                ruleCharacteristicService.CharacDA = characteristicService;

                // Every item is validated before anything is written; the first item that fails
                // returns at once. The sequence is enumerated here and again by the DAL Add call,
                // so a lazily built sequence is walked twice.
                foreach (Lanlavik.PV.Common.Characteristic.Characteristic characteristic in characteristics)
                {
                    // Controls
                    ruleService.Check(characteristic);
                    if (!resultBR.IsSuccess)
                    {
                        return resultBR;
                    }

                    // The duplicate-name check uses each item's own Concept, while the rule
                    // service itself was built with the method's concept argument.
                    resultBR.Merge(ruleCharacteristicService.CheckCharacWithSameNameAlreadyExisting(characteristic.Id, characteristic.Name, characteristic.Concept));
                    if (!resultBR.IsSuccess)
                    {
                        return resultBR;
                    }
                }

                // Add characteristics
                characteristicService.Add(characteristics, concept);
                if (resultBR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return resultBR;
        }

        /// <summary>
        /// Delete characteristics
        /// </summary>
        /// <param name="concept">Characteristic concept</param>
        /// <param name="ids">Characteristic identifiers</param>
        /// <returns>BusinessResult</returns>
        public BusinessResult Delete(Concept concept, IEnumerable<Guid> ids)
        {
            // Ids are sorted into three groups. Example: ids A (system), B (not system, used) and
            // C (not system, unused) give idsToCheck {B, C}, idsToDelete {A}, idsToHide {B},
            // hidden {A, B} and really deleted {C}.
            BusinessResult resultBR = new BusinessResult();

            // Create a transaction if no semantic
            using (DataAccessSession<SqlDataExceptionHandlerCharacteristic> session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>((Lanlavik.Data.ConnectBase)null, resultBR))
            {
                CharacteristicDalService characteristicDA = new CharacteristicDalService();
                characteristicDA.BR = resultBR;
                characteristicDA.Connect = session.Connection;

                // No CharacteristicDefinitionDA set so no recording
                CharacteristicRuleService characteristicRuleService = new CharacteristicRuleService(concept);
                characteristicRuleService.CharacDA = characteristicDA;

                // The returned dictionary must hold an entry for every id in ids, because the
                // indexer below throws on a missing key.
                BusinessResult<Dictionary<Guid, bool>> isSystemCharacteristicResult = characteristicRuleService.CheckIsSystem(ids);

                // Check SystemCharacteristic first
                if (isSystemCharacteristicResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                {
                    resultBR.Merge(isSystemCharacteristicResult);
                    return resultBR;
                }

                // These are the ids of non-system characteristics, which may be deleted outright
                // if unused. idsToDelete is whatever remains, that is the system ids, and those
                // are only hidden.
                List<Guid> idsToCheck = new List<Guid>(ids.Where(id => !isSystemCharacteristicResult.Value[id]));
                List<Guid> idsToDelete = ids.Except(idsToCheck).ToList();

                BusinessResult<Dictionary<Guid, bool>> isUsedResult;
                // When every id is a system id, the usage check is skipped and an empty dictionary
                // stands in, so idsToHide below is empty.
                if (idsToCheck.Count > 0)
                {
                    isUsedResult = characteristicRuleService.CheckIsUsed(idsToCheck);

                    if (isUsedResult.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Any())
                    {
                        resultBR.Merge(isUsedResult);
                        return resultBR;
                    }
                }
                else
                {
                    isUsedResult = new BusinessResult<Dictionary<Guid, bool>>() { Value = new Dictionary<Guid, bool>() };
                }

                // Characteristics marked true are still in use, so they are hidden rather than
                // removed. Union also drops any id that appears in both sets.
                IEnumerable<Guid> idsToHide = isUsedResult.Value.Where(item => item.Value).Select(item => item.Key);
                IEnumerable<Guid> idsToSetHidden = idsToHide.Union(idsToDelete);

                if (idsToSetHidden.Any())
                {
                    characteristicDA.SetInvisible(idsToSetHidden);
                    if (!resultBR.IsSuccess)
                    {
                        return resultBR;
                    }
                }

                // Only non-system characteristics that are not in use reach the real delete.
                IEnumerable<Guid> idsToRealDelete = idsToCheck.Except(idsToHide);
                characteristicDA.Delete(idsToRealDelete);
                if (resultBR.IsSuccess)
                {
                    session.Complete();
                }

                // The system and usage results are merged after the writes, so warnings such as
                // UsingError still reach the caller on success.
                resultBR.Merge(isSystemCharacteristicResult);
                resultBR.Merge(isUsedResult);
            }

            return resultBR;
        }

        /// <summary>
        /// Count referential data references
        /// </summary>
        /// <returns>The count number</returns>
        public int CountReferentialData()
        {
            // No session is opened and Connect is left unset. Only the count is returned, and
            // resultBR is not passed back to the caller.
            BusinessResult<int> resultBR = new BusinessResult<int>();

            CharacteristicDalService characteristicService = new CharacteristicDalService();
            characteristicService.BR = resultBR;

            return characteristicService.CountReferentialData();
        }

        /// <summary>
        /// Loads characteristic list
        /// </summary>
        /// <param name="filter">Characteristic filter</param>
        /// <returns>Characteristic list</returns>
        public BusinessResult<List<Lanlavik.PV.Common.Characteristic.Characteristic>> Load(CharacteristicFilter filter)
        {
            BusinessResult<List<Lanlavik.PV.Common.Characteristic.Characteristic>> resultBR = new BusinessResult<List<Lanlavik.PV.Common.Characteristic.Characteristic>>();

            // The list is assigned inside the session, and Value is set after the session is
            // disposed, whether or not the load succeeded.
            List<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics;

            using (DataAccessSession<SqlDataExceptionHandlerCharacteristic> session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>((Lanlavik.Data.ConnectBase)null, resultBR))
            {
                CharacteristicDalService characteristicService = new CharacteristicDalService();
                characteristicService.BR = resultBR;
                characteristicService.Connect = session.Connection;

                characteristics = characteristicService.Load(filter);

                if (resultBR.IsSuccess)
                {
                    session.Complete();
                }
            }

            resultBR.Value = characteristics;
            return resultBR;
        }

        /// <summary>
        /// Works like Add: every item passes the checker and the duplicate-name rule before the DAL
        /// update runs, and the session completes only if all steps succeed.
        /// </summary>
        public BusinessResult Update(Concept concept, IEnumerable<Lanlavik.PV.Common.Characteristic.Characteristic> characteristics)
        {
            BusinessResult resultBR = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandlerCharacteristic> session = new DataAccessSession<SqlDataExceptionHandlerCharacteristic>((Lanlavik.Data.ConnectBase)null, resultBR))
            {
                CharacteristicDalService characteristicService = new CharacteristicDalService();
                characteristicService.BR = resultBR;
                characteristicService.Connect = session.Connection;

                CharacteristicChecker ruleService = new CharacteristicChecker();
                ruleService.BR = resultBR;

                CharacteristicRuleService ruleCharacteristicService = new CharacteristicRuleService(concept);
                ruleCharacteristicService.CharacDA = characteristicService;

                foreach (Lanlavik.PV.Common.Characteristic.Characteristic characteristic in characteristics)
                {
                    // Controls
                    ruleService.Check(characteristic);
                    if (!resultBR.IsSuccess)
                    {
                        return resultBR;
                    }

                    resultBR.Merge(ruleCharacteristicService.CheckCharacWithSameNameAlreadyExisting(characteristic.Id, characteristic.Name, characteristic.Concept));
                    if (!resultBR.IsSuccess)
                    {
                        return resultBR;
                    }
                }

                // Update characteristics
                characteristicService.Update(characteristics);
                if (resultBR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return resultBR;
        }

        /// <summary>
        /// Update all characteristics in master
        /// </summary>
        /// <param name="characteristicsVisibility">Characteristics identifiers and visibility</param>
        /// <returns>The business result</returns>
        public BusinessResult UpdateCharacteristicsVisibilityInMaster(Dictionary<Guid, bool> characteristicsVisibility)
        {
            // Passes the whole id-to-visibility map to the DAL in one session and completes it
            // only when the DAL records no failure.
            BusinessResult resultBR = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandlerCharacteristic> session =
                new DataAccessSession<SqlDataExceptionHandlerCharacteristic>((Lanlavik.Data.ConnectBase)null, resultBR))
            {
                CharacteristicDalService characteristicService = new CharacteristicDalService();
                characteristicService.BR = resultBR;
                characteristicService.Connect = session.Connection;

                characteristicService.UpdateCharacteristicsVisibilityInMaster(characteristicsVisibility);

                if (resultBR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return resultBR;
        }

        /// <summary>
        /// Duplicate all data from production into simulation
        /// </summary>
        /// <returns>The business result</returns>
        public static BusinessResult Duplicate()
        {
            // A static method because it uses no instance state; the DAL copy runs in its own
            // session, which completes only on success.
            BusinessResult resultBR = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandlerCharacteristic> session =
                new DataAccessSession<SqlDataExceptionHandlerCharacteristic>((Lanlavik.Data.ConnectBase)null, resultBR))
            {
                CharacteristicDalService characteristicService = new CharacteristicDalService();
                characteristicService.BR = resultBR;
                characteristicService.Connect = session.Connection;

                characteristicService.DuplicateCharacteristics();

                if (resultBR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return resultBR;
        }

        public BusinessResult<List<LookupItemListVariable>> LoadItemListVariables(LookupCharacteristicValueFilter filter)
        {
            // No session is opened; Connect is set to null explicitly, and the lookup list is
            // returned inside the result.
            CharacteristicDalService characteristicService = new CharacteristicDalService();
            BusinessResult<List<LookupItemListVariable>> resultBR = new BusinessResult<List<LookupItemListVariable>>();
            characteristicService.Connect = null;
            characteristicService.BR = resultBR;

            resultBR.Value = characteristicService.LoadLookupItemListVariables(filter);

            return resultBR;
        }
    }
}
