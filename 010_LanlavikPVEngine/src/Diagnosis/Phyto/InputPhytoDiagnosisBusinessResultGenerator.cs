/*
 * Applies the check-then-update-or-create pattern of
 * DiagnosisPhytoDiagnosisBusinessResultGenerator to the shared BusinessResult Br, but adds no
 * action-level warning of its own. Each override asks the base whether a matching supply,
 * product-target, starting-date or DAR entry already exists. If it does, a base Update or
 * NeedUpdate helper produces merged names or a go-ahead flag for a base overload; otherwise the
 * plain base method creates the entry. Results depend on earlier calls, since every check reads
 * what previous calls wrote into Br.
 */
#region Using directives
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Engine.Diagnosis;
using System;
#endregion

namespace Lanlavik.PV.Engine.Diagnosis.Phyto
{
    /// <summary>
    /// Overrides only the steps that need merging; the base handles every other diagnosis kind
    /// unchanged.
    /// </summary>
    public class InputPhytoDiagnosisBusinessResultGenerator : PhytoDiagnosisBusinessResultGeneratorBase
    {
        public InputPhytoDiagnosisBusinessResultGenerator(BusinessResult br) : base(br)
        {
        }


        /// <summary>
        /// When the supply already has an entry, cropName is replaced by the helper's merged value,
        /// and the base violation is created in both cases.
        /// </summary>
        protected override void CreateActionDiagnosisCropNotInPhytoUseBusinessResult(PV.Common.Action.Action action, Guid phytoId, string phytoName, string cropName)
        {
            if (IsSupplyInBusinessResult(action.Id, phytoId, Br))
            {
                cropName = UpdateActionDiagnosisCropNotInPhytoUseBusinessResult(action, phytoId, cropName);
            }

            base.CreateActionDiagnosisCropNotInPhytoUseBusinessResult(action, phytoId, phytoName, cropName);
        }

        /// <summary>
        /// For an existing product-target pair, the helper may rewrite cropName through ref, and
        /// its boolean decides whether the base violation is written. A new pair always gets the
        /// violation, and no action warning is added first.
        /// </summary>
        protected override void CreateActionDiagnosisWithdrawalDateBusinessResult(PV.Common.Action.Action action, Guid phytoId, string phytoName, string cropName, string targetName, DateTime lastDate)
        {
            if (IsPhytoTargetInBusinessResult(action.Id, phytoId, Br))
            {
                var needUpdate = NeedUpdateActionWithdrawalDateBusinessResult(action, phytoId, lastDate, ref cropName);

                if (needUpdate)
                {
                    base.CreateActionDiagnosisWithdrawalDateBusinessResult(action, phytoId, phytoName, cropName, targetName, lastDate);
                }
            }
            else
            {
                base.CreateActionDiagnosisWithdrawalDateBusinessResult(action, phytoId, phytoName, cropName, targetName, lastDate);
            }
        }

        /// <summary>
        /// needUpdateCall starts false and is set by the helper through out. The returned name and
        /// the flag go to the base overload that handles an existing supply entry.
        /// </summary>
        protected override void CreateActionDiagnosisApplicationMaxNumberBusinessResult(PV.Common.Action.Action action, Guid phytoId, string phytoName, string plotName, int applicationMaxNumber, bool isSplitPhyto)
        {
            if (IsSupplyInBusinessResult(action.Id, phytoId, Br))
            {
                bool needUpdateCall = false;

                var phytoNameToUse = UpdateActionDiagnosisApplicationMaxNumberBusinessResult(action, phytoId, plotName, applicationMaxNumber, out needUpdateCall, isSplitPhyto);

                CreateActionDiagnosisApplicationMaxNumberBusinessResult(action, phytoId, phytoNameToUse, needUpdateCall, applicationMaxNumber, isSplitPhyto);
            }
            else
            {
                base.CreateActionDiagnosisApplicationMaxNumberBusinessResult(action, phytoId, phytoName, plotName, applicationMaxNumber, isSplitPhyto);
            }
        }

        /// <summary>
        /// Passes the original phytoName alongside the merged one, unlike the method above, which
        /// passes only the merged name.
        /// </summary>
        protected override void CreateActionDiagnosisPhytoApplicationMaxNumberBusinessResult(PV.Common.Action.Action action, Guid phytoId, string phytoName, string plotName, int applicationMaxNumber, bool isSplitPhyto)
        {
            if (IsSupplyInBusinessResult(action.Id, phytoId, Br))
            {
                bool needUpdateCall = false;

                var phytoNameToUse = UpdateActionDiagnosisApplicationMaxNumberBusinessResult(action, phytoId, plotName, applicationMaxNumber, out needUpdateCall, isSplitPhyto);

                CreateActionDiagnosisPhytoApplicationMaxNumberBusinessResult(action, phytoId, phytoName, phytoNameToUse, needUpdateCall, applicationMaxNumber, isSplitPhyto);
            }
            else
            {
                base.CreateActionDiagnosisPhytoApplicationMaxNumberBusinessResult(action, phytoId, phytoName, plotName, applicationMaxNumber, isSplitPhyto);
            }
        }

        /// <summary>
        /// Uses the same merge-then-create shape as the crop case, but keyed on the product-target
        /// pair instead of the supply.
        /// </summary>
        protected override void CreateActionDiagnosisNotAuthorizedTargetBusinessResult(PV.Common.Action.Action action, Guid phytoId, string phytoName, string cropName)
        {
            if (IsPhytoTargetInBusinessResult(action.Id, phytoId, Br))
            {
                cropName = UpdateActionDiagnosisNotAuthorizedTargetBusinessResult(action, phytoId, cropName);
            }

            base.CreateActionDiagnosisNotAuthorizedTargetBusinessResult(action, phytoId, phytoName, cropName);
        }


        /// <summary>
        /// The not-authorized product text is merged only for an existing supply, and the base call
        /// always follows.
        /// </summary>
        protected override void CreateActionDiagnosisMixtureBusinessResult(PV.Common.Action.Action action, Guid phytoId, string phytoName, string notAuthorizedPhytoName)
        {
            if (IsSupplyInBusinessResult(action.Id, phytoId, Br))
            {
                notAuthorizedPhytoName = UpdateActionDiagnosisMixtureBusinessResult(action, phytoId, notAuthorizedPhytoName);
            }
        
            base.CreateActionDiagnosisMixtureBusinessResult(action, phytoId, phytoName, notAuthorizedPhytoName);
        }

        /// <summary>
        /// The "plot (crop)" label is built only on the update path and may be rewritten through
        /// ref. If the helper reports no update, nothing is written.
        /// </summary>
        protected override void CreateActionDiagnosisDARBusinessResult(PV.Common.Action.Action action, string operationName, string actionStatusName, string phytoName, int dar, string plotName, string cropName, DateTime possibleActionDate)
        {
            if (IsStartingDateInBusinessResult(action.Id, Br))
            {
                var updatedPlotName = plotName + " (" + cropName + ")";
                var needUpdate = NeedUpdateActionDiagnosisDARBusinessResult(action.Id, ref updatedPlotName);

                if (needUpdate)
                {
                    CreateActionDiagnosisDARBusinessResult(action, operationName, actionStatusName, phytoName, dar, plotName, cropName, possibleActionDate, updatedPlotName);
                }
            }
            else
            {
                base.CreateActionDiagnosisDARBusinessResult(action, operationName, actionStatusName, phytoName, dar, plotName, cropName, possibleActionDate);
            }
        }

        /// <summary>
        /// The check is inverted: a missing entry goes to the base, and an existing one is updated
        /// only when the helper, starting from a null label, reports a change.
        /// </summary>
        protected override void CreateActionDiagnosisDARPhytoBusinessResult(PV.Common.Action.Action action, Guid phytoId, int dar, string plotName, string cropName, DateTime maxApplicationDate)
        {
            if (!IsDARPhytoInBusinessResult(action.Id, phytoId, Br))
            {
                base.CreateActionDiagnosisDARPhytoBusinessResult(action, phytoId, dar, plotName, cropName, maxApplicationDate);
            }
            else
            {
                string updatedPlotName = null;
                var needUpdate = NeedUpdateActionDiagnosisDARPhytoBusinessResult(action.Id, phytoId, maxApplicationDate, ref updatedPlotName);

                if (needUpdate)
                {
                    CreateActionDiagnosisDARPhytoBusinessResult(action, phytoId, dar, plotName, cropName, maxApplicationDate, true, updatedPlotName);
                }
            }
        }
    }
}
