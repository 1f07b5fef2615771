/*
 * Records phytosanitary diagnosis findings for actions into the shared BusinessResult Br by
 * overriding steps of the base generator. Most overrides first ask the base whether a matching
 * entry already exists, using IsSupplyInBusinessResult, IsPhytoTargetInBusinessResult,
 * IsStartingDateInBusinessResult or IsDARPhytoInBusinessResult. If one exists, they call a base
 * Update or NeedUpdate helper to get merged names and pass them to a base overload; otherwise they
 * fall back to the base method. Several overrides first attach an action-level warning chosen by
 * kind, built by two private methods that merge product names into the action's first violation.
 * All state lives in Br, so the order of calls decides which names end up merged into which entry.
 */
#region Using directives
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Engine.Diagnosis;
using System;
using System.Collections.Generic;
using System.Linq;
#endregion

namespace Lanlavik.PV.Engine.Diagnosis.Phyto
{
    /// <summary>
    /// Every override reads and writes the BusinessResult passed to the constructor, so results
    /// from successive calls accumulate in that one instance.
    /// </summary>
    public class DiagnosisPhytoDiagnosisBusinessResultGenerator : PhytoDiagnosisBusinessResultGeneratorBase
    {
        public DiagnosisPhytoDiagnosisBusinessResultGenerator(BusinessResult br):base(br)
        { }

        /// <summary>
        /// Adds one Warning violation to the action's entity reference, with a message key built
        /// from the kind and the product name text as its only argument. For example, kind
        /// SupplyAuthorized yields Engine.Diagnosis.Phyto.Message.NotAuthorizedProduct, and a kind
        /// matching none of the tests leaves the bare prefix as the key.
        /// </summary>
        private void AddActionDiagnosisActionWarningBusinessResult(PV.Common.Action.Action action, string args, int diagnosisBusinessErroKind)
        {
            // Arguments[0] of this violation is the value the merge step later reads and extends.
            string[] businessMsgParams = { args };
            string messageDesc = "Engine.Diagnosis.Phyto.Message.";
            if (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized)
            {
                messageDesc += "NotAuthorizedProduct";
            }
            // The literal 100 is the kind passed by the not-authorized-target and withdrawal-date
            // overrides, and it maps to the NotAuthorizedTarget key.
            if (diagnosisBusinessErroKind == 100)
            {
                messageDesc += "NotAuthorizedTarget";
            }
            // ZNT and ZNT_G share one message key, but the stored kind still tells them apart.
            if (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.ZNT || diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.ZNT_G)
            {
                messageDesc += "ZNT";
            }
            if (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.ApprovalDose)
            {
                messageDesc += "ApprovalDose";
            }

            if (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.MinimalDose)
            {
                messageDesc += "MinimalDose";
            }

            // The violation is reached through the indexer on the action itself, while the other
            // lookups here match IdEntity["Id"] against action.Id.
            Br.EntitiesRef[action].Violations.Add(diagnosisBusinessErroKind, BusinessViolationLevel.Warning, messageDesc, businessMsgParams);
        }

        /// <summary>
        /// Keeps product names for an action in one warning. A new action gets a fresh warning, and
        /// an action already in Br has its first violation replaced by one whose argument puts the
        /// new name in front. Example: existing argument "Alpha" and phytoName "Beta" give a new
        /// warning with argument "Beta, Alpha". Nothing is recorded when the action is in Br but
        /// has no violations, or when the name already appears.
        /// </summary>
        private void CreateActionDiagnosisActionWarningBusinessResult(PV.Common.Action.Action action, string phytoName, int diagnosisBusinessErroKind)
        {
            if (IsActionInBusinessResult(action.Id, Br))
            {
                // The cast expects each entity reference to carry a Guid under the "Id" key.
                var entityRef = Br.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == action.Id);

                // If no reference matches, nothing is written even though the action was reported
                // present.
                if (entityRef == null)
                {
                    return;
                }

                if (entityRef.Violations.Count > 0)
                {
                    var businessViolation = entityRef.Violations[0];

                    // This is a substring test, so a name already contained in the existing
                    // argument text counts as present and is not appended.
                    if (!businessViolation.Arguments[0].ToString().Contains(phytoName))
                    {
                        phytoName = phytoName + ", " + businessViolation.Arguments[0];

                        // Repeats the earlier search to find the same reference before removing
                        // its violation.
                        var refToRemove = Br.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == action.Id);

                        if (refToRemove != null)
                        {
                            // The old violation is removed before the merged one is added, so both
                            // are not kept; the replacement takes the kind passed in, not the
                            // removed violation's kind.
                            refToRemove.Violations.Remove(businessViolation);
                        }

                        AddActionDiagnosisActionWarningBusinessResult(action, phytoName, diagnosisBusinessErroKind);
                    }
                }
            }
            else
            {
                AddActionDiagnosisActionWarningBusinessResult(action, phytoName, diagnosisBusinessErroKind);
            }
        }

        /// <summary>
        /// When the supply already has an entry, the update helper returns the name to use and sets
        /// needUpdateCall through out, and both go to the base overload for existing entries.
        /// Otherwise the base creates the entry.
        /// </summary>
        protected override void CreateActionDiagnosisApplicationMaxNumberBusinessResult(PV.Common.Action.Action action, Guid phytoId, string phytoName, string plotName, int applicationMaxNumber, bool isSplitPhyto)
        {
            if (IsSupplyInBusinessResult(action.Id, phytoId, Br))
            {
                bool needUpdateCall = false;

                var phytoNameToUse = UpdateActionDiagnosisApplicationMaxNumberBusinessResult(action, phytoId, plotName, applicationMaxNumber, out needUpdateCall, isSplitPhyto); ;

                CreateActionDiagnosisApplicationMaxNumberBusinessResult(action, phytoId, phytoNameToUse, needUpdateCall, applicationMaxNumber,  isSplitPhyto);
            }
            else
            {
                base.CreateActionDiagnosisApplicationMaxNumberBusinessResult(action, phytoId, phytoName, plotName, applicationMaxNumber, isSplitPhyto);
            }
        }


        /// <summary>
        /// Follows the same flow as the method above, but the overload receives both the original
        /// phytoName and the merged name.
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
        /// Always records or merges the NotAuthorizedProduct action warning first. The base date
        /// violation is created only when the supply has no entry in Br.
        /// </summary>
        protected override void CreateActionDiagnosisDateBusinessResult(PV.Common.Action.Action action, Guid phytoId, string phytoName, DateTime phytoDate, bool endingDateInput)
        {            
            CreateActionDiagnosisActionWarningBusinessResult(action, phytoName, BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized);

            if (!IsSupplyInBusinessResult(action.Id, phytoId, Br))
            {
                base.CreateActionDiagnosisDateBusinessResult(action, phytoId, phytoName, phytoDate, endingDateInput);
            }
        }

        /// <summary>
        /// Uses the same order as the date case: the action warning first, then the base violation
        /// only if the supply is absent from Br.
        /// </summary>
        protected override void CreateActionDiagnosisWithoutPhytoUseBusinessResult(PV.Common.Action.Action action, Guid phytoId, string phytoName)
        {
            CreateActionDiagnosisActionWarningBusinessResult(action, phytoName, BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized);

            if (!IsSupplyInBusinessResult(action.Id, phytoId, Br))
            {
                base.CreateActionDiagnosisWithoutPhytoUseBusinessResult(action, phytoId, phytoName);
            }
        }

        /// <summary>
        /// Uses the same warning-then-check order, here for an action without a target.
        /// </summary>
        protected override void CreateActionDiagnosisActionWithoutTargetBusinessResult(PV.Common.Action.Action action, Guid phytoId, string phytoName, short displayTarget)
        {
            CreateActionDiagnosisActionWarningBusinessResult(action, phytoName, BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized);

            if (!IsSupplyInBusinessResult(action.Id, phytoId, Br))
            {

                base.CreateActionDiagnosisActionWithoutTargetBusinessResult(action, phytoId, phytoName, displayTarget);
            }
        }

        /// <summary>
        /// Unlike the cases above, the base violation is always created. When the supply is already
        /// in Br, the crop name is first replaced by the value the update helper returns.
        /// </summary>
        protected override void CreateActionDiagnosisCropNotInPhytoUseBusinessResult(PV.Common.Action.Action action, Guid phytoId, string phytoName, string cropName)
        {
            CreateActionDiagnosisActionWarningBusinessResult(action, phytoName, BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized);

            if (IsSupplyInBusinessResult(action.Id, phytoId, Br))
            {
                cropName = UpdateActionDiagnosisCropNotInPhytoUseBusinessResult(action, phytoId, cropName);
            }

            base.CreateActionDiagnosisCropNotInPhytoUseBusinessResult(action, phytoId, phytoName, cropName);
        }

        /// <summary>
        /// Adds the kind 100 action warning only when the action has no entry in Br at all, so an
        /// action that already carries an entry gets no target warning here. The crop name is
        /// merged when the product-target pair exists, and the base violation is always created.
        /// </summary>
        protected override void CreateActionDiagnosisNotAuthorizedTargetBusinessResult(PV.Common.Action.Action action, Guid phytoId, string phytoName, string cropName)
        {
            if(!IsActionInBusinessResult(action.Id, Br))
            {
                CreateActionDiagnosisActionWarningBusinessResult(action, phytoName, 100);
            }

            if (IsPhytoTargetInBusinessResult(action.Id, phytoId, Br))
            {
                cropName = UpdateActionDiagnosisNotAuthorizedTargetBusinessResult(action, phytoId, cropName);
            }

            base.CreateActionDiagnosisNotAuthorizedTargetBusinessResult(action, phytoId, phytoName, cropName);
        }

        /// <summary>
        /// Adds or merges the kind 100 action warning on every call. For an existing product-target
        /// pair, the helper may rewrite cropName through ref, and its result decides whether the
        /// base violation is written at all; a new pair always gets one.
        /// </summary>
        protected override void CreateActionDiagnosisWithdrawalDateBusinessResult(PV.Common.Action.Action action, Guid phytoId, string phytoName, string cropName, string targetName, DateTime lastDate)
        {
            CreateActionDiagnosisActionWarningBusinessResult(action, phytoName, 100);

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
        /// Merges the dose warning into the action first, then always adds the base violation.
        /// </summary>
        protected override void CreateActionDiagnosisApprovalDoseBusinessResult(PV.Common.Action.Action action, Guid phytoId, Guid plotId, string phytoName, decimal approvedDose, decimal usedDose, string unitSymbol, string supplyUnitSymbol, decimal drenchVolumeByHa)
        {
            CreateActionDiagnosisActionWarningBusinessResult(action, phytoName, BusinessErrorKindsPV.PhytoDiagnosis.ApprovalDose);

            base.CreateActionDiagnosisApprovalDoseBusinessResult(action, phytoId, plotId, phytoName, approvedDose, usedDose, unitSymbol, supplyUnitSymbol, drenchVolumeByHa);
        }

        /// <summary>
        /// Takes the product name from refDoseInfo, then follows the same two steps as the approval
        /// dose case.
        /// </summary>
        protected override void CreateActionDiagnosisMinimalDoseBusinessResult(PV.Common.Action.Action action, RefDoseInfo refDoseInfo)
        {
            CreateActionDiagnosisActionWarningBusinessResult(action, refDoseInfo.PhytoName, BusinessErrorKindsPV.PhytoDiagnosis.MinimalDose);

            base.CreateActionDiagnosisMinimalDoseBusinessResult(action, refDoseInfo);
        }

        /// <summary>
        /// When the supply exists, the not-authorized product text is replaced by the helper's
        /// merged value before the base call.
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
        /// Builds a combined label, so plot "North" and crop "Wheat" give "North (Wheat)", and the
        /// helper may rewrite it through ref. If the helper reports no update, nothing is written;
        /// otherwise the overload taking the label is used. Without an existing starting-date
        /// entry, the base creates one.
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
        /// The check is inverted compared with the other methods: absent entries go to the base,
        /// and present ones go through the helper. The true argument reaches the overload only on
        /// that update path.
        /// </summary>
        protected override void CreateActionDiagnosisDARPhytoBusinessResult(PV.Common.Action.Action action, Guid phytoId, int dar, string plotName, string cropName, DateTime maxApplicationDate)
        {
            if (!IsDARPhytoInBusinessResult(action.Id, phytoId, Br))
            {
                base.CreateActionDiagnosisDARPhytoBusinessResult(action, phytoId, dar, plotName, cropName, maxApplicationDate);
            }
            else
            {
                // Starts as null; the helper sets it through ref before the overload uses it.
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
