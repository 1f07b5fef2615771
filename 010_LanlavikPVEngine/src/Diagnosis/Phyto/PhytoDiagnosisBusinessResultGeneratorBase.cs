/*
 * Builds and merges warning violations for product (phyto) diagnosis inside the one BusinessResult
 * held in Br. Public overloads create Br when it is null, build a stub Action or Plot from ids
 * through the base class, and hand it to protected methods. Those methods add a localized message
 * key with arguments at a path such as action, then ActionSupplies child, then ProdFactId
 * property. Update and NeedUpdate methods find earlier violations of the same kind on that path,
 * fold their names into the new value and remove them, so the Create call that follows writes one
 * combined warning. Plot methods add a plot-wide warning when the plot is absent, then create or
 * merge a per-action entry.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Engine.Diagnosis.ZntDiagnosis;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Action = Lanlavik.PV.Common.Action.Action;

namespace Lanlavik.PV.Engine.Diagnosis.Phyto
{
    /// <summary>
    /// Base for the product diagnosis generators. The protected virtual Create methods are the ones
    /// a subclass can replace; the Update helpers and the public id-based overloads are not
    /// virtual.
    /// </summary>
    public class PhytoDiagnosisBusinessResultGeneratorBase : DiagnosisBusinessResultGeneratorBase
    {
        /// <summary>
        /// The result every method reads and writes. It may start null when the constructor is
        /// given null; each public entry point then replaces it with a new BusinessResult before
        /// building a stub. Protected methods use it without a null check, so they rely on a public
        /// entry having run first or on a non-null result from the constructor.
        /// </summary>
        public BusinessResult Br { get; private set; }

        /// <summary>
        /// Keeps the caller's result so that new warnings are merged with the ones it already
        /// holds; passing null makes the first public call start from an empty result.
        /// </summary>
        public PhytoDiagnosisBusinessResultGeneratorBase(BusinessResult br) : base()
        {
            this.Br = br;
        }

        #region Common
        /// <summary>
        /// Reports whether the plot's entry for the action already carries a Mixture violation on
        /// the action entity itself. It returns false when the plot, the action under it, or such a
        /// violation is missing. CreatePlotDiagnosisMixtureBusinessResult uses it to choose between
        /// merging and creating, so violations of other kinds on the same action do not count.
        /// </summary>
        internal static bool IsMixturePlotActionInBusinessResult(Guid plotId, Guid actionId, BusinessResult businessResult)
        {
            if (!DiagnosisBusinessResultGeneratorBase.IsPlotInBusinessResult(plotId, businessResult) || !DiagnosisBusinessResultGeneratorBase.IsPlotActionInBusinessResult(plotId, actionId, businessResult))
            {
                return false;
            }
            // The base checks only say that the plot and the action exist; this lookup fetches the
            // plot entity by the Guid stored under its Id key so that its Actions children can be
            // searched.
            EntityRef plotEntityRef = businessResult.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == plotId);
            if (plotEntityRef == null)
            {
                return false;
            }
            EntityRef actionEntityRef = plotEntityRef.PropertiesRef["Actions"].EntityChildRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == actionId);
            if (actionEntityRef == null)
            {
                return false;
            }
            // Only violations on the action entity are checked, not those on its properties, which
            // matches where CreatePlotActionDiagnosisBusinessResult writes Mixture entries.
            if (actionEntityRef.Violations.Where(item => item.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.Mixture).IsNotNullOrEmpty())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shared by the two crop-name updates. It walks from the action to the ActionSupplies
        /// child whose ProdFactId matches phytoId, then to the property named propertyName. It
        /// appends the first argument of each SupplyAuthorized violation there to cropName and
        /// removes those violations. Example: cropName "Wheat" with one stored violation whose
        /// argument is "Barley" returns "Wheat, Barley". When the action is not in Br, the input
        /// comes back unchanged.
        /// </summary>
        private string UpdateActionDiagnosisCropName(Action action, Guid phytoId, string cropName, string propertyName)
        {
            // Matches are collected here and removed after the inner loop, so the violation
            // collection being walked is not changed during its own enumeration.
            BusinessViolationCollection violations = new BusinessViolationCollection();
            if (!DiagnosisBusinessResultGeneratorBase.IsActionInBusinessResult(action.Id, this.Br))
            {
                return cropName;
            }
            EntityRef actionEntityRef = this.Br.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == action.Id);
            if (actionEntityRef == null)
            {
                return cropName;
            }
            // Properties are matched by name in a loop instead of through the indexer, so more
            // than one ActionSupplies property is handled and none is required.
            foreach (PropertyRef actionSuppliesPropertyRef in actionEntityRef.PropertiesRef)
            {
                if (actionSuppliesPropertyRef.PropertyName != "ActionSupplies")
                {
                    continue;
                }
                foreach (EntityRef actionSupplyEntityRef in actionSuppliesPropertyRef.EntityChildRef)
                {
                    // Supply children are keyed by the product id stored under ProdFactId, so only
                    // the supply for this product is touched.
                    if ((Guid)actionSupplyEntityRef.IdEntity["ProdFactId"] != phytoId)
                    {
                        continue;
                    }
                    foreach (PropertyRef prodFactPropertyRef in actionSupplyEntityRef.PropertiesRef)
                    {
                        if (prodFactPropertyRef.PropertyName != propertyName)
                        {
                            continue;
                        }
                        // Only SupplyAuthorized violations are folded in; violations of other
                        // kinds on the same property stay as they are.
                        foreach (BusinessViolation violation in prodFactPropertyRef.Violations.Where(item => item.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized))
                        {
                            // Arguments[0] is the crop name written by the CropNotInPhytoUse and
                            // NotAuthorizedTarget create methods. A null argument still adds the
                            // ", " separator, with nothing after it.
                            cropName += $", {violation.Arguments[0]?.ToString()}";
                            violations.Add(violation);
                        }
                        foreach (var violation in violations)
                        {
                            prodFactPropertyRef.Violations.Remove(violation);
                        }
                    }
                }
            }
            return cropName;
        }

        /// <summary>
        /// True when the supply of phytoId under the action has a DAR violation on one of its
        /// ProdFactId properties. Each level that is checked (the action, the ActionSupplies child
        /// list, the supply) gives false when it is missing.
        /// </summary>
        protected static bool IsDARPhytoInBusinessResult(Guid actionId, Guid phytoId, BusinessResult businessResult)
        {
            bool exists = false;
            if (DiagnosisBusinessResultGeneratorBase.IsActionInBusinessResult(actionId, businessResult))
            {
                EntityRef actionEntityRef = DiagnosisBusinessResultGeneratorBase.GetActionInBusinessResult(actionId, businessResult);
                // A null child list means no supply is recorded for the action, so there is
                // nothing to search.
                if (actionEntityRef.PropertiesRef["ActionSupplies"].EntityChildRef != null)
                {
                    EntityRef actionSupplyEntityRef = actionEntityRef.PropertiesRef["ActionSupplies"].EntityChildRef.FirstOrDefault(item => (Guid)item.IdEntity["ProdFactId"] == phytoId);
                    if (actionSupplyEntityRef != null)
                    {
                        // Filtering by name allows several ProdFactId properties; one DAR
                        // violation on any of them is enough for a true result.
                        IEnumerable<PropertyRef> prodFactIdProperties = actionSupplyEntityRef.PropertiesRef.Where(item => item.PropertyName == "ProdFactId");
                        if (prodFactIdProperties.IsNotNullOrEmpty())
                        {
                            foreach (PropertyRef prodFactIdProperty in prodFactIdProperties)
                            {
                                if (prodFactIdProperty.Violations.FirstOrDefault(item => item.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.DAR) != null)
                                {
                                    exists = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return exists;
        }

        /// <summary>
        /// Looks for a violation of errorKind on the supply's ProdFactId properties whose substance
        /// argument equals substanceName. Which argument is read depends on the kind and mirrors
        /// the layouts the create methods write. AccumulatedActiveSubstances stores {max, unit,
        /// substance, plot}, so index 2 is read. ApplicationMaxNumberActiveSubstances stores {max,
        /// substance, plot} and ActiveSubstancesRestriction stores {specification, substance, plot,
        /// support}, so index 1 is read. Callers use the answer to choose between creating a
        /// warning and merging into an earlier one.
        /// </summary>
        protected static bool IsSubstanceNameInBusinessResult(Guid actionId, Guid phytoId, string substanceName, int errorKind, BusinessResult businessResult)
        {
            bool exists = false;
            string actualSubstanceName = string.Empty;

            if (!DiagnosisBusinessResultGeneratorBase.IsActionInBusinessResult(actionId, businessResult))
            {
                return exists;
            }

            EntityRef actionEntityRef = DiagnosisBusinessResultGeneratorBase.GetActionInBusinessResult(actionId, businessResult);
            if (actionEntityRef.PropertiesRef["ActionSupplies"].EntityChildRef == null)
            {
                return exists;
            }

            EntityRef actionSupplyEntityRef = actionEntityRef.PropertiesRef["ActionSupplies"].EntityChildRef.FirstOrDefault(item => (Guid)item.IdEntity["ProdFactId"] == phytoId);
            if (actionSupplyEntityRef == null)
            {
                return exists;
            }

            IEnumerable<PropertyRef> prodFactIdProperties = actionSupplyEntityRef.PropertiesRef.Where(item => item.PropertyName == "ProdFactId");
            if (prodFactIdProperties.IsNullOrEmpty())
            {
                return exists;
            }

            foreach (PropertyRef property in prodFactIdProperties)
            {
                IEnumerable<BusinessViolation> violations = property.Violations.Where(item => item.ErrorKind == errorKind);
                if (!violations.IsEmpty())
                {
                    foreach (BusinessViolation violation in violations)
                    {
                        if (errorKind == BusinessErrorKindsPV.PhytoDiagnosis.AccumulatedActiveSubstances)
                        {
                            actualSubstanceName = violation.Arguments[2].ToString();
                        }
                        else if (errorKind == BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumberActiveSubstances ||
                                 errorKind == BusinessErrorKindsPV.PhytoDiagnosis.ActiveSubstancesRestriction)
                        {
                            actualSubstanceName = violation.Arguments[1].ToString();
                        }
                        else
                        {
                            actualSubstanceName = string.Empty;
                        }
                        // string.Equals here is ordinal and case-sensitive, so "Copper" and
                        // "copper" count as different substances.
                        if (actualSubstanceName.Equals(substanceName))
                        {
                            exists = true;
                            // The break leaves only the inner loop. The outer loop keeps running
                            // over the remaining properties, but exists cannot go back to false.
                            break;
                        }
                    }
                }
            }

            return exists;
        }

        /// <summary>
        /// Same walk as IsSubstanceNameInBusinessResult, but it compares the specification name.
        /// Only ActiveSubstancesRestriction carries one, at Arguments[0], as
        /// CreateActionDiagnosisActiveSubstancesRestrictionBusinessResult writes it. For any other
        /// errorKind the name that is compared is left at its initial value.
        /// </summary>
        protected static bool IsSpecificationNameInBusinessResult(Guid actionId, Guid phytoId, string specificationName, int errorKind, BusinessResult businessResult)
        {
            bool exists = false;
            if (!DiagnosisBusinessResultGeneratorBase.IsActionInBusinessResult(actionId, businessResult))
            {
                return exists;
            }

            EntityRef actionEntityRef = DiagnosisBusinessResultGeneratorBase.GetActionInBusinessResult(actionId, businessResult);
            if (actionEntityRef.PropertiesRef["ActionSupplies"].EntityChildRef == null)
            {
                return exists;
            }

            EntityRef actionSupplyEntityRef = actionEntityRef.PropertiesRef["ActionSupplies"].EntityChildRef.FirstOrDefault(item => (Guid)item.IdEntity["ProdFactId"] == phytoId);
            if (actionSupplyEntityRef == null)
            {
                return exists;
            }

            IEnumerable<PropertyRef> prodFactIdProperties = actionSupplyEntityRef.PropertiesRef.Where(item => item.PropertyName == "ProdFactId");
            if (prodFactIdProperties.IsNullOrEmpty())
            {
                return exists;
            }

            foreach (PropertyRef property in prodFactIdProperties)
            {
                IEnumerable<BusinessViolation> violations = property.Violations.Where(item => item.ErrorKind == errorKind);
                if (!violations.IsEmpty())
                {
                    foreach (BusinessViolation violation in violations)
                    {
                        // Reset for each violation, so a value read from an earlier violation
                        // cannot produce a match for a later one.
                        string actualSpecificationName = string.Empty;
                        if (errorKind == BusinessErrorKindsPV.PhytoDiagnosis.ActiveSubstancesRestriction)
                        {
                            actualSpecificationName = violation.Arguments[0].ToString();
                        }
                        if (actualSpecificationName.Equals(specificationName))
                        {
                            exists = true;
                            break;
                        }
                    }
                }
            }

            return exists;
        }

        /// <summary>
        /// Adds two SupplyAuthorized warnings for a product whose use date does not fit. The first
        /// goes on the action description's EndingDate or StartingDate, chosen by endingDateInput,
        /// and carries the product name and the date. The second goes on the supply's ProdFactId
        /// and carries only the date. Dates use the current culture's short date pattern, so the
        /// stored text differs between cultures.
        /// </summary>
        protected virtual void CreateActionDiagnosisDateBusinessResult(Action action, Guid phytoId, string phytoName, DateTime phytoDate, bool endingDateInput)
        {
            string propertyName;
            if (endingDateInput)
            {
                propertyName = "EndingDate";
            }
            else
            {
                propertyName = "StartingDate";
            }

            // The action's ActionDescription object is the key of the child entity on this path,
            // so the action passed in needs one.
            Br.EntitiesRef[action].PropertiesRef["ActionDescription"].EntityChildRef[action.ActionDescription].PropertiesRef[propertyName].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized, BusinessViolationLevel.Warning, "Engine.Diagnosis.Phyto.Message.ActionDiagnosisDateWarning", phytoName, phytoDate.ToString("d", CultureInfo.CurrentCulture));

            // The supply at the index GetActionSupplyIndex returns for phytoId is the key of the
            // ActionSupplies child entity. Every supply-level warning below uses the same lookup.
            Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ProdFactId"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized, BusinessViolationLevel.Warning, "Engine.Diagnosis.Phyto.Message.ActionDiagnosisPhytoDateWarning", phytoDate.ToString("d", CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Adds a SupplyAuthorized warning without message arguments on the supply's ProdFactId
        /// property.
        /// </summary>
        protected virtual void CreateActionDiagnosisWithoutPhytoUseBusinessResult(Action action, Guid phytoId, string phytoName)
        {
            Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ProdFactId"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized, BusinessViolationLevel.Warning, "Engine.Diagnosis.Phyto.Message.ActionDiagnosisPhytoWithoutPhytoUseWarning");
        }

        /// <summary>
        /// displayTarget 0 selects the Column variant of the message key and 1 selects the plain
        /// one; only those two values complete the key. The warning has no arguments and uses the
        /// SupplyAuthorized kind, like the other supply checks.
        /// </summary>
        protected virtual void CreateActionDiagnosisActionWithoutTargetBusinessResult(Action action, Guid phytoId, string phytoName, short displayTarget)
        {
            string message = "Engine.Diagnosis.Phyto.Message.";
            if (displayTarget == 0)
            {
                message += "ActionDiagnosisActionWithoutTargetColumnWarning";
            }
            if (displayTarget == 1)
            {
                message += "ActionDiagnosisActionWithoutTargetWarning";
            }

            Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ProdFactId"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized, BusinessViolationLevel.Warning, message);
        }

        /// <summary>
        /// Writes the crop name as Arguments[0] of a SupplyAuthorized warning on ProdFactId.
        /// UpdateActionDiagnosisCropNotInPhytoUseBusinessResult reads it back from there when
        /// merging.
        /// </summary>
        protected virtual void CreateActionDiagnosisCropNotInPhytoUseBusinessResult(Action action, Guid phytoId, string phytoName, string cropName)
        {
            Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ProdFactId"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized, BusinessViolationLevel.Warning, "Engine.Diagnosis.Phyto.Message.ActionDiagnosisCropNotInPhytoUseWarning", cropName);
        }

        /// <summary>
        /// Call this before the create method. It removes earlier SupplyAuthorized warnings on
        /// ProdFactId for this supply and returns their crops joined to cropName. The caller passes
        /// that value to CreateActionDiagnosisCropNotInPhytoUseBusinessResult, so one warning lists
        /// every crop.
        /// </summary>
        protected string UpdateActionDiagnosisCropNotInPhytoUseBusinessResult(Action action, Guid phytoId, string cropName)
        {
            return UpdateActionDiagnosisCropName(action, phytoId, cropName, "ProdFactId");
        }

        /// <summary>
        /// Same layout as the crop warning, but on the ActionSupplyTargetId property, which keeps
        /// target problems apart from product problems on ProdFactId.
        /// </summary>
        protected virtual void CreateActionDiagnosisNotAuthorizedTargetBusinessResult(Action action, Guid phytoId, string phytoName, string cropName)
        {
            Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ActionSupplyTargetId"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized, BusinessViolationLevel.Warning, "Engine.Diagnosis.Phyto.Message.ActionDiagnosisNotAuthorizedTargetWarning", cropName);
        }

        /// <summary>
        /// Merges on ActionSupplyTargetId. Both the not-authorized-target warning and the
        /// withdrawal-date warning write SupplyAuthorized there, so this merge takes in crops from
        /// both.
        /// </summary>
        protected string UpdateActionDiagnosisNotAuthorizedTargetBusinessResult(Action action, Guid phytoId, string cropName)
        {
            return UpdateActionDiagnosisCropName(action, phytoId, cropName, "ActionSupplyTargetId");
        }

        /// <summary>
        /// Adds a pair of warnings. The crop and the last allowed date go on ActionSupplyTargetId;
        /// the product, crop, target and date go on StartingDate.
        /// NeedUpdateActionWithdrawalDateBusinessResult removes both halves before a merged pair is
        /// written.
        /// </summary>
        protected virtual void CreateActionDiagnosisWithdrawalDateBusinessResult(Action action, Guid phytoId, string phytoName, string cropName, string targetName, DateTime lastDate)
        {
            Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ActionSupplyTargetId"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized, BusinessViolationLevel.Warning, "Engine.Diagnosis.Phyto.Message.ActionDiagnosisWithdrawalDateTargetWarning", cropName, lastDate.ToString("d", CultureInfo.CurrentCulture));
            Br.EntitiesRef[action].PropertiesRef["ActionDescription"].EntityChildRef[action.ActionDescription].PropertiesRef["StartingDate"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized, BusinessViolationLevel.Warning, "Engine.Diagnosis.Phyto.Message.ActionDiagnosisWithdrawalDateDateWarning", phytoName, cropName, targetName, lastDate.ToString("d", CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Prepares a merge of withdrawal warnings. SupplyAuthorized violations on the supply's
        /// ActionSupplyTargetId have their crop (Arguments[0]) appended to cropName through ref and
        /// are then removed. After that, every SupplyAuthorized violation on StartingDate is
        /// removed without being read. The return value is true only when the first pass found
        /// something. The second pass also clears a StartingDate warning from
        /// CreateActionDiagnosisDateBusinessResult, because that method uses the same kind and
        /// property.
        /// </summary>
        protected bool NeedUpdateActionWithdrawalDateBusinessResult(Action action, Guid phytoId, DateTime lastDate, ref string cropName)
        {
            bool needUpdate = false;
            BusinessViolationCollection violations = new BusinessViolationCollection();
            foreach (BusinessViolation violation in Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ActionSupplyTargetId"].Violations)
            {
                if (violation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized)
                {
                    cropName += $", {violation.Arguments[0]?.ToString()}";
                    violations.Add(violation);
                    needUpdate = true;
                }
            }
            foreach (var violation in violations)
            {
                Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ActionSupplyTargetId"].Violations
                .Remove(violation);
            }
            // The list is reused for the StartingDate pass, so it is emptied here; otherwise
            // target violations would also be removed from the date property.
            violations.Clear();
            // datetime
            foreach (BusinessViolation violation in Br.EntitiesRef[action].PropertiesRef["ActionDescription"].EntityChildRef[action.ActionDescription].PropertiesRef["StartingDate"].Violations)
            {
                if (violation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized)
                {
                    violations.Add(violation);
                }
            }
            foreach (var violation in violations)
            {
                Br.EntitiesRef[action].PropertiesRef["ActionDescription"].EntityChildRef[action.ActionDescription].PropertiesRef["StartingDate"].Violations
                .Remove(violation);
            }
            return needUpdate;
        }

        /// <summary>
        /// Id-based entry for the two-zone ZNT warning. It ensures Br exists, builds a stub action
        /// holding the plot, and delegates to the protected overload.
        /// </summary>
        public void CreateActionDiagnosisZNTBusinessResult(Guid actionId, Guid plotId, string phytoName, bool hasManyPhytos, decimal ztSurface, string zntNameAqua, string? zntNameResident, string unitSymbol, int? dvpMax, UnitSettings unitSettings)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }

            CreateActionDiagnosisZNTBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPlot(actionId, plotId), plotId, phytoName, hasManyPhytos, ztSurface, zntNameAqua, zntNameResident, unitSymbol, dvpMax, unitSettings);
        }

        /// <summary>
        /// Writes a ZNT_G warning on the plot's ConvertedWorkedSurface. The zone text starts with
        /// zntNameAqua, adds the DvpValue text when dvpMax is set, and adds zntNameResident when
        /// one is given. Example: zntNameAqua "A", dvpMax 20 and zntNameResident "B" give "ZNT A ;
        /// " followed by the DvpValue text for 20, then " et ZNT B". The fifth argument is the
        /// surface in invariant culture, which UpdateActionDiagnosisZNTBusinessResult parses to
        /// keep the smallest surface.
        /// </summary>
        protected void CreateActionDiagnosisZNTBusinessResult(Action action, Guid plotId, string phytoName, bool hasManyPhytos, decimal ztSurface, string zntNameAqua, string? zntNameResident, string unitSymbol, int? dvpMax, UnitSettings unitSettings)
        {
            string ztSurfaceStr = FormatSurfaceString(ztSurface, unitSettings);
            // The culture-free copy lets the surface be parsed back the same way everywhere; the
            // display copy above may use a comma as its decimal separator.
            string ztSurfaceStrNoCulture = FormatSurfaceString(ztSurface, unitSettings, CultureInfo.InvariantCulture);

            StringBuilder sb = new StringBuilder();
            sb.Append("ZNT ").Append(zntNameAqua);
            if (dvpMax != null)
            {
                sb.Append(" ; ");
                sb.Append(ApplicationResources.Instance.GetString("Engine.Diagnosis.Phyto.Message.DvpValue", (int)dvpMax));
            }
            if (zntNameResident.IsNotNullOrEmpty())
            {
                sb.Append(" et ");
                sb.Append("ZNT ").Append(zntNameResident);
            }
            string zntName = sb.ToString();

            // Argument order matters: the merge reads Arguments[0] as the product list, [1] as the
            // zone name and [4] as the invariant surface.
            object[] arguments = new object[] { phytoName, zntName, ztSurfaceStr, unitSymbol, ztSurfaceStrNoCulture };
            string message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisZNTWarning";
            if (hasManyPhytos)
            {
                message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisZNTWithManyPhytosWarning";
            }

            // Nothing is written when the action has no ActionPlots or none for plotId. The index
            // is found twice: once for the test and once to pick the key object.
            if (action.ActionPlots != null && action.ActionPlots.FindIndex(item => item.PlotId == plotId) >= 0)
            {
                Br.EntitiesRef[action].PropertiesRef["ActionPlots"].EntityChildRef[action.ActionPlots[action.ActionPlots.FindIndex(item => item.PlotId == plotId)]].PropertiesRef["ConvertedWorkedSurface"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.ZNT_G, BusinessViolationLevel.Warning, message, arguments);
            }
        }

        public void CreateActionDiagnosisZNTBusinessResult(Guid actionId, Guid plotId, string phytoName, bool hasManyPhytos, decimal ztSurface, ZntKinKind zntKinKind, string zntName, string unitSymbol, int? dvpMax, UnitSettings unitSettings)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }

            CreateActionDiagnosisZNTBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPlot(actionId, plotId), plotId, phytoName, hasManyPhytos, ztSurface, zntKinKind, zntName, unitSymbol, dvpMax, unitSettings);
        }

        /// <summary>
        /// One-kind ZNT warning, of kind ZNT. zntKinKind selects a localized label: Aqua and
        /// Resident each have their own, while Zone and any other value leave it empty. Unlike the
        /// ZNT_G overload, the label comes first in the arguments and the product name second, and
        /// no invariant surface is stored.
        /// </summary>
        protected void CreateActionDiagnosisZNTBusinessResult(Action action, Guid plotId, string phytoName, bool hasManyPhytos, decimal ztSurface, ZntKinKind zntKinKind, string zntName, string unitSymbol, int? dvpMax, UnitSettings unitSettings)
        {
            string zntKindName = "";
            string ztSurfaceStr = FormatSurfaceString(ztSurface, unitSettings);

            switch (zntKinKind)
            {
                case ZntKinKind.Aqua:
                    zntKindName = ApplicationResources.Instance.GetString("Engine.Diagnosis.Phyto.Message.Aqua");
                    break;
                case ZntKinKind.Resident:
                    zntKindName = ApplicationResources.Instance.GetString("Engine.Diagnosis.Phyto.Message.Resident");
                    break;
                case ZntKinKind.Zone:
                default:
                    break;
            }

            // A non-empty name is wrapped in the form " (ZNT A; DvpValue text)", with the DvpValue
            // part only when dvpMax is set; for example, "A" without dvpMax becomes " (ZNT A)". An
            // empty or null name stays as it was passed.
            if (zntName.IsNotNullOrEmpty())
            {
                StringBuilder zntNameBuilder = new StringBuilder(" (ZNT ").Append(zntName);
                if (dvpMax != null)
                {
                    zntNameBuilder.Append("; ");
                    zntNameBuilder.Append(ApplicationResources.Instance.GetString("Engine.Diagnosis.Phyto.Message.DvpValue", (int)dvpMax));
                }
                zntNameBuilder.Append(")");
                zntName = zntNameBuilder.ToString();
            }

            object[] arguments = new object[] { zntKindName, phytoName, zntName, ztSurfaceStr, unitSymbol };
            string message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisZNTOneKindWarning";
            if (hasManyPhytos)
            {
                message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisZNTOneKindManyPhytosWarning";
            }

            if (action.ActionPlots != null && action.ActionPlots.FindIndex(item => item.PlotId == plotId) >= 0)
            {
                Br.EntitiesRef[action].PropertiesRef["ActionPlots"].EntityChildRef[action.ActionPlots[action.ActionPlots.FindIndex(item => item.PlotId == plotId)]].PropertiesRef["ConvertedWorkedSurface"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.ZNT, BusinessViolationLevel.Warning, message, arguments);
            }
        }

        /// <summary>
        /// Id-based entry for the range ZNT warning, which has a minimum and a maximum surface.
        /// </summary>
        public void CreateActionDiagnosisZNTBusinessResult(Guid actionId, Guid plotId, string phytoName, bool hasManyPhytos, decimal surfaceMin, decimal surfaceMax, string zntNameAqua, string zntNameResident, string unitSymbol, int? dvpMax, UnitSettings unitSettings)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }

            CreateActionDiagnosisZNTBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPlot(actionId, plotId), plotId, phytoName, hasManyPhytos, surfaceMin, surfaceMax, zntNameAqua, zntNameResident, unitSymbol, dvpMax, unitSettings);
        }

        /// <summary>
        /// Writes a ZNT warning that gives a surface range. The zone text is built only when both
        /// zone names are present: "(ZNT " plus zntNameResident, ", ZNT " plus zntNameAqua, then "
        /// et " and the DvpValue text when dvpMax is set, then ")". Otherwise it is empty. The
        /// arguments are product, zone text, minimum, maximum and unit, with both bounds in the
        /// current culture.
        /// </summary>
        protected void CreateActionDiagnosisZNTBusinessResult(Action action, Guid plotId, string phytoName, bool hasManyPhytos, decimal surfaceMin, decimal surfaceMax, string zntNameAqua, string zntNameResident, string unitSymbol, int? dvpMax, UnitSettings unitSettings)
        {
            string minSurfaceStr = FormatSurfaceString(surfaceMin, unitSettings);
            string maxSurfaceStr = FormatSurfaceString(surfaceMax, unitSettings);

            StringBuilder zntNameBuilder = new StringBuilder();
            if (zntNameAqua.IsNotNullOrEmpty() && zntNameResident.IsNotNullOrEmpty())
            {
                zntNameBuilder.Append("(");
                zntNameBuilder.Append("ZNT ").Append(zntNameResident);
                zntNameBuilder.Append(", ");
                zntNameBuilder.Append("ZNT ").Append(zntNameAqua);
                if (dvpMax != null)
                {
                    zntNameBuilder.Append(" et ");
                    zntNameBuilder.Append(ApplicationResources.Instance.GetString("Engine.Diagnosis.Phyto.Message.DvpValue", (int)dvpMax));
                }
                zntNameBuilder.Append(")");
            }
            string zntName = zntNameBuilder.ToString();

            object[] arguments = new object[] { phytoName, zntName, minSurfaceStr, maxSurfaceStr, unitSymbol };
            string message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisZNTAllKindWarning";
            if (hasManyPhytos)
            {
                message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisZNTAllKindManyPhytosWarning";
            }

            if (action.ActionPlots != null && action.ActionPlots.FindIndex(item => item.PlotId == plotId) >= 0)
            {
                Br.EntitiesRef[action].PropertiesRef["ActionPlots"].EntityChildRef[action.ActionPlots[action.ActionPlots.FindIndex(item => item.PlotId == plotId)]].PropertiesRef["ConvertedWorkedSurface"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.ZNT, BusinessViolationLevel.Warning, message, arguments);
            }
        }

        /// <summary>
        /// Id-based entry for the ZNT warning that carries no figures.
        /// </summary>
        public void CreateActionDiagnosisZNTBusinessResult(Guid actionId, Guid plotId)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }

            CreateActionDiagnosisZNTBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPlot(actionId, plotId), plotId);
        }

        /// <summary>
        /// Adds the ZNTPossible warning, with no arguments, on the plot's ConvertedWorkedSurface
        /// when the action holds that plot.
        /// </summary>
        protected void CreateActionDiagnosisZNTBusinessResult(Action action, Guid plotId)
        {
            string message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisZNTPossibleWarning";
            if (action.ActionPlots != null && action.ActionPlots.FindIndex(item => item.PlotId == plotId) >= 0)
            {
                Br.EntitiesRef[action].PropertiesRef["ActionPlots"].EntityChildRef[action.ActionPlots[action.ActionPlots.FindIndex(item => item.PlotId == plotId)]].PropertiesRef["ConvertedWorkedSurface"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.ZNT, BusinessViolationLevel.Warning, message);
            }
        }

        /// <summary>
        /// Display formatting for messages, in the current culture.
        /// </summary>
        private static string FormatSurfaceString(decimal surface, UnitSettings? unitSettings)
        {
            return FormatSurfaceString(surface, unitSettings, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// With unitSettings, the pattern that ParcelRule.SurfaceFormat returns for worked surfaces
        /// is placed in a composite item "{0:pattern}" and applied with cultureInfo. Without them,
        /// the decimal's own ToString is used. Example without settings: 12.5 gives "12.5" in
        /// invariant culture and "12,5" in a culture that uses a comma separator.
        /// </summary>
        private static string FormatSurfaceString(decimal surface, UnitSettings? unitSettings, CultureInfo cultureInfo)
        {
            string ztSurfaceStr;
            if (unitSettings != null)
            {
                string fmt = Lanlavik.PV.Common.Parcel.ParcelRule.SurfaceFormat(unitSettings, Lanlavik.PV.Common.Parcels.PlotKindSurfaceUnitType.Worked, true);
                ztSurfaceStr = string.Format(cultureInfo, "{0:" + fmt + "}", surface);
            }
            else
            {
                ztSurfaceStr = surface.ToString(cultureInfo);
            }

            return ztSurfaceStr;
        }

        /// <summary>
        /// Merges earlier buffer-zone warnings (ZNT or ZNT_G) on the plot's "ConvertedWorkedSurface"
        /// property. It returns the product names joined together, and through the ref parameters
        /// the smallest surface found and its zone name.
        /// </summary>
        protected string UpdateActionDiagnosisZNTBusinessResult(Action action, Guid plotId, string phytoName, ref string zntName, ref decimal ztSurface)
        {
            BusinessViolationCollection violations = new BusinessViolationCollection();
            string plotNames = string.Empty;

            // The action entity is found by the Guid under its Id key. Without it there is nothing
            // to merge, and an empty product list is returned.
            EntityRef actionEntityRef = this.Br.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == action.Id);
            if (actionEntityRef == null)
            {
                return plotNames;
            }

            // ActionPlots children are keyed by PlotId, so only this plot's warnings are merged.
            EntityRef plotEntityRef = actionEntityRef.PropertiesRef["ActionPlots"].EntityChildRef.FirstOrDefault(item => (Guid)item.IdEntity["PlotId"] == plotId);
            if (plotEntityRef == null)
            {
                return plotNames;
            }

            PropertyRef workedSurfacePropertyRef = plotEntityRef.PropertiesRef.FirstOrDefault(item => item.PropertyName == "ConvertedWorkedSurface");
            if (workedSurfacePropertyRef == null)
            {
                return plotNames;
            }

            foreach (BusinessViolation businessViolation in workedSurfacePropertyRef.Violations)
            {
                if (businessViolation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.ZNT || businessViolation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.ZNT_G)
                {
                    // The product list comes from the last matching violation, with phytoName
                    // added when it is missing. Contains is a substring test: stored "P1" with
                    // phytoName "P2" gives "P1, P2", while phytoName "P" is treated as already
                    // present.
                    plotNames = businessViolation.Arguments[0].ToString();
                    if (!plotNames.Contains(phytoName))
                    {
                        plotNames += $", {phytoName}";
                    }
                    // Keeps the smallest surface. Example: current 12.5 and stored 8 give
                    // ztSurface 8 and that warning's zone name. Only ZNT_G warnings carry the
                    // invariant-culture surface, at argument 4; other warnings are not compared.
                    if (businessViolation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.ZNT_G &&
                        decimal.TryParse(businessViolation.Arguments[4]?.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal storedSurface) &&
                        ztSurface > storedSurface)
                    {
                        ztSurface = storedSurface;
                        zntName = businessViolation.Arguments[1].ToString();
                    }
                    // Every ZNT and ZNT_G violation on the property is removed, including those
                    // whose surface was not smaller. The property is then free of them for the
                    // caller's combined warning.
                    violations.Add(businessViolation);
                }
            }

            foreach (var violation in violations)
            {
                workedSurfacePropertyRef.Violations.Remove(violation);
            }

            return plotNames;
        }

        /// <summary>
        /// Writes the approval-dose warning for one product on one plot. The support is the entry
        /// of the supply's ActionSupportProdFacts whose ActionSupportProdFactId equals plotId. The
        /// property is Quantity when drenchVolumeByHa is -1 and SupplyDrenchRatio otherwise. Two
        /// zero doses mean no dose could be compared: a DrenchVolumeMissing warning goes on
        /// DrenchVolumeByHa, but only while Br reports no ApprovalDose violation, so this path adds
        /// it once.
        /// </summary>
        protected virtual void CreateActionDiagnosisApprovalDoseBusinessResult(Action action, Guid phytoId, Guid plotId, string phytoName, decimal approvedDose, decimal usedDose, string unitSymbol, string supplyUnitSymbol, decimal drenchVolumeByHa)
        {
            int supplyIndex = GetActionSupplyIndex(action, phytoId);
            // The else branch indexes ActionSupportProdFacts with this value, so a support for
            // plotId has to exist; FindIndex gives -1 when none matches.
            int supportIndex = action.ActionSupplies[supplyIndex].ActionSupportProdFacts.FindIndex(item => item.ActionSupportProdFactId == plotId);
            string property = drenchVolumeByHa == -1 ? "Quantity" : "SupplyDrenchRatio";
            if (approvedDose == 0 && usedDose == 0)
            {
                if (!this.Br.HasViolations(BusinessErrorKindsPV.PhytoDiagnosis.ApprovalDose))
                {
                    this.Br.EntitiesRef[action].PropertiesRef["ActionDescription"].EntityChildRef[action.ActionDescription].PropertiesRef["DrenchVolumeByHa"].Violations
                        .Add(BusinessErrorKindsPV.PhytoDiagnosis.ApprovalDose, BusinessViolationLevel.Warning, "Engine.Diagnosis.Phyto.Message.DrenchVolumeMissing");
                }
            }
            else
            {
                // Doses are written with four decimals in invariant culture, then up to two
                // trailing zeros are cut, which keeps two to four decimals. Example: 2.5 becomes
                // "2.5000" and then "2.50"; 0.1234 stays "0.1234"; 3 becomes "3.00".
                string usedDoseStr = usedDose.ToString("F4", CultureInfo.InvariantCulture);
                string approvedDoseStr = approvedDose.ToString("F4", CultureInfo.InvariantCulture);
                if (usedDoseStr[^1] == '0')
                {
                    usedDoseStr = usedDoseStr.Remove(usedDoseStr.Length - 1, 1);
                }
                if (usedDoseStr[^1] == '0')
                {
                    usedDoseStr = usedDoseStr.Remove(usedDoseStr.Length - 1, 1);
                }

                if (approvedDoseStr[^1] == '0')
                {
                    approvedDoseStr = approvedDoseStr.Remove(approvedDoseStr.Length - 1, 1);
                }
                if (approvedDoseStr[^1] == '0')
                {
                    approvedDoseStr = approvedDoseStr.Remove(approvedDoseStr.Length - 1, 1);
                }

                // The arguments are used dose, unit, approved dose, unit again, and supply unit;
                // unitSymbol is passed twice, once after each dose.
                this.Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[supplyIndex]].PropertiesRef["DiagnosisActionSupportProdFacts"].EntityChildRef[action.ActionSupplies[supplyIndex].ActionSupportProdFacts[supportIndex]].PropertiesRef[property].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.ApprovalDose, BusinessViolationLevel.Warning, "Engine.Diagnosis.Phyto.Message.ActionDiagnosisApprovalDoseWarning", usedDoseStr, unitSymbol, approvedDoseStr, unitSymbol, supplyUnitSymbol);
            }
        }

        /// <summary>
        /// Same structure as the approval-dose warning, but driven by a RefDoseInfo that carries
        /// the ids, doses, units and drench volume, and written with the MinimalDose kind.
        /// </summary>
        protected virtual void CreateActionDiagnosisMinimalDoseBusinessResult(Action action, RefDoseInfo refDoseInfo)
        {
            int supplyIndex = GetActionSupplyIndex(action, refDoseInfo.PhytoId);
            int supportIndex = action.ActionSupplies[supplyIndex].ActionSupportProdFacts.FindIndex(item => item.ActionSupportProdFactId == refDoseInfo.PlotId);
            string property = refDoseInfo.DrenchVolumeByHa == -1 ? "Quantity" : "SupplyDrenchRatio";

            // Zero doses mean the dose could not be computed. The missing drench-volume warning is
            // added at most once per result, and no dose warning is written.
            if (refDoseInfo.UsedDose == 0 && refDoseInfo.RefDose == 0)
            {
                if (!this.Br.HasViolations(BusinessErrorKindsPV.PhytoDiagnosis.MinimalDose))
                {
                    this.Br.EntitiesRef[action].PropertiesRef["ActionDescription"].EntityChildRef[action.ActionDescription].PropertiesRef["DrenchVolumeByHa"].Violations
                        .Add(BusinessErrorKindsPV.PhytoDiagnosis.MinimalDose, BusinessViolationLevel.Warning, "Engine.Diagnosis.Phyto.Message.DrenchVolumeMissing");
                }
                return;
            }

            // RefDose is shown as the reference dose, with the same trimming as the used dose:
            // four invariant decimals, then at most two trailing zeros removed; for example, 1.2
            // becomes "1.20".
            string usedDoseStr = refDoseInfo.UsedDose.ToString("F4", CultureInfo.InvariantCulture);
            string approvedDoseStr = refDoseInfo.RefDose.ToString("F4", CultureInfo.InvariantCulture);
            if (usedDoseStr[^1] == '0') // Remove decimals
            {
                usedDoseStr = usedDoseStr.Remove(usedDoseStr.Length - 1, 1);
            }
            if (usedDoseStr[^1] == '0') // Remove decimals
            {
                usedDoseStr = usedDoseStr.Remove(usedDoseStr.Length - 1, 1);
            }

            if (approvedDoseStr[^1] == '0') // Remove decimals
            {
                approvedDoseStr = approvedDoseStr.Remove(approvedDoseStr.Length - 1, 1);
            }
            if (approvedDoseStr[^1] == '0') // Remove decimals
            {
                approvedDoseStr = approvedDoseStr.Remove(approvedDoseStr.Length - 1, 1);
            }

            // The path and argument order match the approval-dose warning, so both can sit on the
            // same Quantity or SupplyDrenchRatio property with different kinds.
            this.Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[supplyIndex]].PropertiesRef["DiagnosisActionSupportProdFacts"].EntityChildRef[action.ActionSupplies[supplyIndex].ActionSupportProdFacts[supportIndex]].PropertiesRef[property].Violations
            .Add(BusinessErrorKindsPV.PhytoDiagnosis.MinimalDose, BusinessViolationLevel.Warning, "Engine.Diagnosis.Phyto.Message.ActionDiagnosisMinimalDoseWarning", usedDoseStr, refDoseInfo.UnitSymbol, approvedDoseStr, refDoseInfo.UnitSymbol, refDoseInfo.SupplyUnitSymbol);
        }

        /// <summary>
        /// Single-plot form. It forwards with hasManyPlotNames false, so the one-plot message
        /// variant is chosen.
        /// </summary>
        protected virtual void CreateActionDiagnosisPhytoApplicationMaxNumberBusinessResult(Action action, Guid phytoId, string phytoName, string plotName, int applicationMaxNumber, bool isSplitPhyto)
        {
            CreateActionDiagnosisPhytoApplicationMaxNumberBusinessResult(action, phytoId, phytoName, plotName, false, applicationMaxNumber, isSplitPhyto);
        }

        /// <summary>
        /// Picks the message key. A split use gives the Split keys, a maximum above 1 gives the
        /// plural keys, and 1 or less gives the "One..." keys, each in a one-plot or many-plot
        /// variant. The maximum and the split flag are stored as text in Arguments[0] and [2] so
        /// that UpdateActionDiagnosisApplicationMaxNumberBusinessResult can read them back with
        /// Convert; the plot names sit at [1].
        /// </summary>
        protected void CreateActionDiagnosisPhytoApplicationMaxNumberBusinessResult(Action action, Guid phytoId, string phytoName, string plotNames, bool hasManyPlotNames, int applicationMaxNumber, bool isSplitPhyto)
        {
            object[] arguments = new object[] { applicationMaxNumber.ToString(CultureInfo.CurrentCulture), plotNames, isSplitPhyto.ToString(CultureInfo.CurrentCulture) };
            string message = string.Empty;
            if (isSplitPhyto)
            {
                if (hasManyPlotNames)
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisPhytoSplitMultiPhytoUseWarning";
                }
                else
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisPhytoSplitPhytoUseWarning";
                }
            }
            else if (applicationMaxNumber > 1)
            {
                if (hasManyPlotNames)
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisPhytoApplicationMaxNumberManyPlotWarning";
                }
                else
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisPhytoApplicationMaxNumberOnePlotWarning";
                }
            }
            else
            {
                if (hasManyPlotNames)
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisOnePhytoApplicationMaxNumberManyPlotWarning";
                }
                else
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisOnePhytoApplicationMaxNumberOnePlotWarning";
                }
            }
            Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ProdFactId"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumber, BusinessViolationLevel.Warning, message, arguments);
        }

        /// <summary>
        /// Forwards with hasManyPlotNames false, so a single-plot key is used.
        /// </summary>
        protected virtual void CreateActionDiagnosisApplicationMaxNumberBusinessResult(Action action, Guid phytoId, string phytoName, string plotName, int applicationMaxNumber, bool isSplitPhyto)
        {
            CreateActionDiagnosisApplicationMaxNumberBusinessResult(action, phytoId, plotName, false, applicationMaxNumber, isSplitPhyto);
        }

        /// <summary>
        /// Same key selection and argument layout as the Phyto variant above, but with keys that
        /// lack "Phyto"; the split keys are shared by both. Both write the ApplicationMaxNumber
        /// kind on ProdFactId, so one merge method serves both.
        /// </summary>
        protected void CreateActionDiagnosisApplicationMaxNumberBusinessResult(Action action, Guid phytoId, string plotNames, bool hasManyPlotNames, int applicationMaxNumber, bool isSplitPhyto)
        {
            string message = string.Empty;
            object[] arguments = new object[] { applicationMaxNumber.ToString(CultureInfo.CurrentCulture), plotNames, isSplitPhyto.ToString(CultureInfo.CurrentCulture) };

            if (isSplitPhyto)
            {
                if (hasManyPlotNames)
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisPhytoSplitMultiPhytoUseWarning";
                }
                else
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisPhytoSplitPhytoUseWarning";
                }
            }
            else if (applicationMaxNumber > 1)
            {
                if (hasManyPlotNames)
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisApplicationMaxNumberManyPlotWarning";
                }
                else
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisApplicationMaxNumberOnePlotWarning";
                }
            }
            else
            {
                if (hasManyPlotNames)
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisOneApplicationMaxNumberManyPlotWarning";
                }
                else
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisOneApplicationMaxNumberOnePlotWarning";
                }
            }

            Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ProdFactId"].Violations
               .Add(BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumber, BusinessViolationLevel.Warning, message, arguments);
        }

        /// <summary>
        /// Merges ApplicationMaxNumber warnings on this supply that have the same maximum and split
        /// flag; the others stay. If the stored plot list lacks plotName, the list is appended and
        /// hasManyPlotNames is set; if it already contains it, the stored list replaces plotName.
        /// Example: plotName "North" with stored "South" gives "North, South" and true; with stored
        /// "North, South" it gives "North, South" and false.
        /// </summary>
        protected string UpdateActionDiagnosisApplicationMaxNumberBusinessResult(Action action, Guid phytoId, string plotName, int applicationMaxNumber, out bool hasManyPlotNames, bool isSplitPhyto)
        {
            BusinessViolationCollection violations = new BusinessViolationCollection();
            hasManyPlotNames = false;

            EntityRef actionEntityRef = this.Br.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == action.Id);
            if (actionEntityRef == null)
            {
                return plotName;
            }

            // Walks the ActionSupplies children keyed by this product and collects every
            // ProdFactId property under them, which is where the create methods write.
            IEnumerable<PropertyRef> prodFactIdProperties = actionEntityRef.PropertiesRef.Where(item => item.PropertyName == "ActionSupplies").SelectMany(item => item.EntityChildRef).Where(item => (Guid)item.IdEntity["ProdFactId"] == phytoId).SelectMany(item => item.PropertiesRef).Where(item => item.PropertyName == "ProdFactId");
            foreach (PropertyRef property in prodFactIdProperties)
            {
                foreach (BusinessViolation violation in property.Violations.Where(item => item.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumber))
                {
                    // Convert reads back the text written by the create methods; Convert.ToBoolean
                    // accepts the "True" or "False" text that bool.ToString produces.
                    if (Convert.ToInt32(violation.Arguments[0], CultureInfo.CurrentCulture) == applicationMaxNumber &&
                        Convert.ToBoolean(violation.Arguments[2], CultureInfo.CurrentCulture) == isSplitPhyto)
                    {
                        if (!violation.Arguments[1].ToString().Contains(plotName))
                        {
                            plotName += $", {violation.Arguments[1]?.ToString()}";
                            hasManyPlotNames = true;
                        }
                        else
                        {
                            plotName = violation.Arguments[1].ToString();
                        }
                        violations.Add(violation);
                    }
                }
                foreach (var violation in violations)
                {
                    property.Violations.Remove(violation);
                }
            }
            return plotName;
        }

        /// <summary>
        /// Like the ApplicationMaxNumber merge, but for active substances: plot names sit at
        /// Arguments[2], and only the maximum has to match, not the substance.
        /// </summary>
        protected string UpdateActionDiagnosisApplicationMaxNumberActiveSubstancesBusinessResult(Action action, Guid phytoId, string plotName, int applicationMaxNumber, out bool hasManyPlotNames)
        {
            BusinessViolationCollection violations = new BusinessViolationCollection();
            hasManyPlotNames = false;

            EntityRef actionEntityRef = this.Br.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == action.Id);
            if (actionEntityRef == null)
            {
                return plotName;
            }

            IEnumerable<PropertyRef> prodFactIdProperties = actionEntityRef.PropertiesRef.Where(item => item.PropertyName == "ActionSupplies").SelectMany(item => item.EntityChildRef).Where(item => (Guid)item.IdEntity["ProdFactId"] == phytoId).SelectMany(item => item.PropertiesRef).Where(item => item.PropertyName == "ProdFactId");
            foreach (PropertyRef property in prodFactIdProperties)
            {
                foreach (BusinessViolation violation in property.Violations.Where(item => item.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumberActiveSubstances).Where(item => Convert.ToInt32(item.Arguments[0], CultureInfo.CurrentCulture) == applicationMaxNumber))
                {
                    if (!violation.Arguments[2].ToString().Contains(plotName))
                    {
                        plotName += $", {violation.Arguments[2]?.ToString()}";
                        hasManyPlotNames = true;
                    }
                    else
                    {
                        plotName = violation.Arguments[2].ToString();
                    }
                    violations.Add(violation);
                }
                foreach (var violation in violations)
                {
                    property.Violations.Remove(violation);
                }
            }
            return plotName;
        }

        /// <summary>
        /// Creates a new substance warning when none exists for substanceName; otherwise it merges
        /// first. The merge removes every ApplicationMaxNumberActiveSubstances violation on the
        /// supply with the same maximum, whichever substance it names, and the new warning carries
        /// the merged plot list.
        /// </summary>
        protected void CreateActionDiagnosisApplicationMaxNumberActiveSubstancesBusinessResult(Action action, Guid phytoId, int applicationMax, string substanceName, string plotName)
        {
            if (!IsSubstanceNameInBusinessResult(action.Id, phytoId, substanceName, BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumberActiveSubstances, Br))
            {
                CreateActionDiagnosisApplicationMaxNumberActiveSubstancesBusinessResult(action, phytoId, applicationMax, substanceName, plotName, false);
            }
            else
            {
                bool hasManyPlotNames = false;
                string actualPlotName = UpdateActionDiagnosisApplicationMaxNumberActiveSubstancesBusinessResult(action, phytoId, plotName, applicationMax, out hasManyPlotNames);
                CreateActionDiagnosisApplicationMaxNumberActiveSubstancesBusinessResult(action, phytoId, applicationMax, substanceName, actualPlotName, hasManyPlotNames);
            }
        }

        /// <summary>
        /// The arguments are the maximum as text, the substance and the plot list, which is the
        /// layout the merge above and IsSubstanceNameInBusinessResult read. A maximum above 1 picks
        /// the plural keys; 1 or less picks the "One..." keys.
        /// </summary>
        protected void CreateActionDiagnosisApplicationMaxNumberActiveSubstancesBusinessResult(Action action, Guid phytoId, int applicationMax, string substanceName, string plotName, bool hasManyPlotNames)
        {
            string message = string.Empty;
            object[] arguments = new object[] { applicationMax.ToString(CultureInfo.CurrentCulture), substanceName, plotName };
            if (applicationMax > 1)
            {
                if (hasManyPlotNames)
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisApplicationMaxNumberActiveSubstancesManyPlotWarning";
                }
                else
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisApplicationMaxNumberActiveSubstancesOnePlotWarning";
                }
            }
            else
            {
                if (hasManyPlotNames)
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisOneApplicationMaxNumberActiveSubstancesManyPlotWarning";
                }
                else
                {
                    message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisOneApplicationMaxNumberActiveSubstancesOnePlotWarning";
                }
            }

            Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ProdFactId"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumberActiveSubstances, BusinessViolationLevel.Warning, message, arguments);
        }

        /// <summary>
        /// Single-plot form that forwards with hasManyPlotNames false.
        /// </summary>
        protected virtual void CreateActionDiagnosisAccumulatedActiveSubstancesBusinessResult(Action action, Guid phytoId, decimal substanceMax, string unitName, string substanceName, string plotName)
        {
            CreateActionDiagnosisAccumulatedActiveSubstancesBusinessResult(action, phytoId, substanceMax, unitName, substanceName, plotName, false);
        }

        /// <summary>
        /// The maximum is formatted with "F0" in invariant culture, so decimals are rounded away:
        /// 2.6 shows as "3". The arguments are maximum, unit, substance and plot list.
        /// IsSubstanceNameInBusinessResult reads the substance at index 2, and the merge reads the
        /// plots at index 3.
        /// </summary>
        protected virtual void CreateActionDiagnosisAccumulatedActiveSubstancesBusinessResult(Action action, Guid phytoId, decimal substanceMax, string unitName, string substanceName, string plotName, bool hasManyPlotNames)
        {
            string message = string.Empty;
            object[] arguments = new object[] { substanceMax.ToString("F0", CultureInfo.InvariantCulture), unitName, substanceName, plotName };
            if (hasManyPlotNames)
            {
                message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisAccumulatedActiveSubstancesManyPlotNamesWarning";
            }
            else
            {
                message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisAccumulatedActiveSubstancesWarning";
            }

            Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ProdFactId"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.AccumulatedActiveSubstances, BusinessViolationLevel.Warning, message, arguments);
        }

        /// <summary>
        /// Removes every AccumulatedActiveSubstances violation on the supply and returns the plot
        /// list for the new warning. A stored violation for the same substance has its plots
        /// (Arguments[3]) appended and sets hasManyPlotNames. A stored violation for another
        /// substance replaces plotName with its plots. Example: plotName "P2" with stored "P1" for
        /// the same substance gives "P2, P1".
        /// </summary>
        protected string UpdateActionDiagnosisAccumulatedActiveSubstancesBusinessResult(Action action, Guid phytoId, string substanceName, string plotName, out bool hasManyPlotNames)
        {
            BusinessViolationCollection violations = new BusinessViolationCollection();
            hasManyPlotNames = false;

            EntityRef actionEntityRef = this.Br.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == action.Id);
            if (actionEntityRef == null)
            {
                return plotName;
            }

            IEnumerable<PropertyRef> prodFactIdProperties = actionEntityRef.PropertiesRef.Where(item => item.PropertyName == "ActionSupplies").SelectMany(item => item.EntityChildRef).Where(item => (Guid)item.IdEntity["ProdFactId"] == phytoId).SelectMany(item => item.PropertiesRef).Where(item => item.PropertyName == "ProdFactId");
            foreach (PropertyRef property in prodFactIdProperties)
            {
                foreach (BusinessViolation violation in property.Violations)
                {
                    if (violation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.AccumulatedActiveSubstances)
                    {
                        // Arguments[2] is compared with the object's own Equals, so a string
                        // substance is compared by value.
                        if (violation.Arguments[2].Equals(substanceName))
                        {
                            plotName += $", {violation.Arguments[3]?.ToString()}";
                            hasManyPlotNames = true;
                        }
                        else
                        {
                            plotName = violation.Arguments[3].ToString();
                        }
                        violations.Add(violation);
                    }
                }

                foreach (var violation in violations)
                {
                    property.Violations.Remove(violation);
                }
            }

            return plotName;
        }

        /// <summary>
        /// Writes the restriction warning with the specification, substances, plots and the support
        /// id as text. The merge compares that id text to decide whether a plot is already listed.
        /// </summary>
        protected void CreateActionDiagnosisActiveSubstancesRestrictionBusinessResult(Action action, Guid phytoId, string specificationName, string substanceName, string plotName, Guid supportId, bool hasManyPlotNames)
        {
            string message = string.Empty;
            object[] arguments = new object[] { specificationName, substanceName, plotName, supportId.ToString() };
            if (hasManyPlotNames)
            {
                message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisActiveSubstancesRestrictionManyPlotWarning";
            }
            else
            {
                message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisActiveSubstancesRestrictionOnePlotWarning";
            }

            Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ProdFactId"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.ActiveSubstancesRestriction, BusinessViolationLevel.Warning, message, arguments);
        }
        /// <summary>
        /// Forwards with hasManyPlotNames false.
        /// </summary>
        protected virtual void CreateActionDiagnosisActiveSubstancesRestrictionBusinessResult(Action action, Guid phytoId, string specificationName, string substanceName, string plotName, Guid supportId)
        {
            CreateActionDiagnosisActiveSubstancesRestrictionBusinessResult(action, phytoId, specificationName, substanceName, plotName, supportId, false);
        }

        /// <summary>
        /// Merges ActiveSubstancesRestriction violations on the supply that have the same
        /// specification name, and returns substances and plots in arrayNames[0] and [1]. When the
        /// stored substance list does not contain substanceName, it is appended after it; otherwise
        /// the stored list is taken. A plot is reused only when it is in the stored list and the
        /// support id matches; otherwise the stored plots are appended. hasManyPlotNames follows
        /// whether the plot text contains ", ".
        /// </summary>
        protected void UpdateActionDiagnosisActiveSubstancesRestrictionBusinessResult(Action action, Guid phytoId, string specificationName, string substanceName, string plotName, Guid supportId, out string[] arrayNames, out bool hasManyPlotNames)
        {
            BusinessViolationCollection violations = new BusinessViolationCollection();
            hasManyPlotNames = false;
            // Stays {"", ""} when nothing matches. The public caller runs this only after
            // IsSpecificationNameInBusinessResult has found a match for the same supply, kind and
            // specification.
            arrayNames = new string[] { "", "" };

            EntityRef actionEntityRef = this.Br.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == action.Id);
            if (actionEntityRef == null)
            {
                return;
            }

            IEnumerable<PropertyRef> prodFactIdProperties = actionEntityRef.PropertiesRef.Where(item => item.PropertyName == "ActionSupplies").SelectMany(item => item.EntityChildRef).Where(item => (Guid)item.IdEntity["ProdFactId"] == phytoId).SelectMany(item => item.PropertiesRef).Where(item => item.PropertyName == "ProdFactId");
            foreach (PropertyRef property in prodFactIdProperties)
            {
                foreach (BusinessViolation violation in property.Violations.Where(item => item.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.ActiveSubstancesRestriction).Where(item => item.Arguments[0].Equals(specificationName)))
                {
                    if (!violation.Arguments[1].ToString().Contains(substanceName))
                    {
                        substanceName += $", {violation.Arguments[1]?.ToString()}";
                    }
                    else
                    {
                        substanceName = violation.Arguments[1].ToString();
                    }

                    // Example: stored plot "P1" for support X and a new "P1" for X keep "P1"; the
                    // same plot for another support gives "P1, P1".
                    if (violation.Arguments[2].ToString().Contains(plotName) && violation.Arguments[3].ToString().Equals(supportId.ToString()))
                    {
                        plotName = violation.Arguments[2].ToString();
                    }
                    else
                    {
                        plotName += $", {violation.Arguments[2]?.ToString()}";
                    }

                    // The test is on the combined text, so a single plot name that itself contains
                    // ", " also counts as many.
                    if (plotName.Contains(", "))
                    {
                        hasManyPlotNames = true;
                    }

                    arrayNames[0] = substanceName;
                    arrayNames[1] = plotName;

                    violations.Add(violation);
                }
                foreach (var violation in violations)
                {
                    property.Violations.Remove(violation);
                }
            }
        }

        /// <summary>
        /// Stores the product and the product it may not be mixed with as Arguments[0] and [1] of a
        /// Mixture warning on ProdFactId.
        /// </summary>
        protected virtual void CreateActionDiagnosisMixtureBusinessResult(Action action, Guid phytoId, string phytoName, string notAuthorizedPhytoName)
        {
            object[] arguments = new object[] { phytoName, notAuthorizedPhytoName };
            Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ProdFactId"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.Mixture, BusinessViolationLevel.Warning, "Engine.Diagnosis.Phyto.Message.ActionDiagnosisMixtureWarning", arguments);
        }

        /// <summary>
        /// Removes every Mixture violation on this supply. It returns notAuthorizedPhytoName with
        /// each stored partner (Arguments[1]) appended when it is not already contained.
        /// </summary>
        protected string UpdateActionDiagnosisMixtureBusinessResult(Action action, Guid phytoId, string notAuthorizedPhytoName)
        {
            BusinessViolationCollection violations = new BusinessViolationCollection();

            EntityRef actionEntityRef = this.Br.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == action.Id);
            if (actionEntityRef == null)
            {
                return notAuthorizedPhytoName;
            }

            IEnumerable<PropertyRef> prodFactIdProperties = actionEntityRef.PropertiesRef.Where(item => item.PropertyName == "ActionSupplies").SelectMany(item => item.EntityChildRef).Where(item => (Guid)item.IdEntity["ProdFactId"] == phytoId).SelectMany(item => item.PropertiesRef).Where(item => item.PropertyName == "ProdFactId");
            foreach (PropertyRef property in prodFactIdProperties)
            {
                foreach (BusinessViolation violation in property.Violations)
                {
                    if (violation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.Mixture)
                    {
                        if (!violation.Arguments[1].ToString().Contains(notAuthorizedPhytoName))
                        {
                            notAuthorizedPhytoName += $", {violation.Arguments[1]?.ToString()}";
                        }
                        violations.Add(violation);
                    }
                }

                foreach (var violation in violations)
                {
                    property.Violations.Remove(violation);
                }
            }

            return notAuthorizedPhytoName;
        }

        /// <summary>
        /// Forwards without an earlier plot list, so the message names only this plot.
        /// </summary>
        protected virtual void CreateActionDiagnosisDARBusinessResult(Action action, string operationName, string actionStatusName, string phytoName, int dar, string plotName, string cropName, DateTime possibleActionDate)
        {
            CreateActionDiagnosisDARBusinessResult(action, operationName, actionStatusName, phytoName, dar, plotName, cropName, possibleActionDate, null);
        }

        /// <summary>
        /// Writes a DAR warning on the action's StartingDate. A dar of 1 selects the one-day key
        /// and any other value selects the many-days key; the key keeps a %Activity% token that
        /// this class does not fill in. plotCropName becomes "plot (crop)", appended after an
        /// earlier list when one is given, and sits at Arguments[4]. Example: earlier "P0 (Maize)",
        /// plot "P1" and crop "Wheat" give "P0 (Maize), P1 (Wheat)". The status name is lower-cased
        /// in the current culture.
        /// </summary>
        protected void CreateActionDiagnosisDARBusinessResult(Action action, string operationName, string actionStatusName, string phytoName, int dar, string plotName, string cropName, DateTime possibleActionDate, string? plotCropName)
        {
            string message = $"Engine.Diagnosis.Phyto.%Activity%.Message.";
            if (dar == 1)
            {
                message += "ActionDiagnosisDAROneDayWarning";
            }
            else
            {
                message += $"ActionDiagnosisDARManyDaysWarning";
            }

            if (plotCropName == null)
            {
                plotCropName = plotName + " (" + cropName + ")";
            }
            else
            {
                plotCropName = plotCropName + ", " + plotName + " (" + cropName + ")";
            }

            Br.EntitiesRef[action].PropertiesRef["ActionDescription"].EntityChildRef[action.ActionDescription].PropertiesRef["StartingDate"].Violations
                .Add(BusinessErrorKindsPV.PhytoDiagnosis.DAR, BusinessViolationLevel.Warning, message, operationName, actionStatusName.ToLower(CultureInfo.CurrentCulture), phytoName, dar.ToString(CultureInfo.CurrentCulture), plotCropName, possibleActionDate.ToString("d", CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Looks at DAR violations on StartingDate of the first ActionDescription child. A
        /// violation whose plot list (Arguments[4]) lacks plotCropName hands that list back through
        /// ref and is removed. One that already contains it is kept, and no update is reported for
        /// it. True means the caller should write a new warning with the returned list; when
        /// several violations are removed, the last one's list wins.
        /// </summary>
        internal bool NeedUpdateActionDiagnosisDARBusinessResult(Guid actionId, ref string plotCropName)
        {
            bool needUpdate = false;
            BusinessViolationCollection violations = new BusinessViolationCollection();
            EntityRef actionEntityRef = this.Br.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == actionId);
            if (actionEntityRef == null)
            {
                return needUpdate;
            }

            // Index 0 is used rather than the action's ActionDescription object, so the first
            // description child is the one checked.
            foreach (BusinessViolation violation in actionEntityRef.PropertiesRef["ActionDescription"].EntityChildRef[0].PropertiesRef["StartingDate"].Violations)
            {
                if (violation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.DAR)
                {
                    if (!violation.Arguments[4].ToString().Contains(plotCropName))
                    {
                        plotCropName = violation.Arguments[4].ToString();
                        violations.Add(violation);
                        needUpdate = true;
                    }
                }
            }

            foreach (var violation in violations)
            {
                actionEntityRef.PropertiesRef["ActionDescription"].EntityChildRef[0].PropertiesRef["StartingDate"].Violations.Remove(violation);
            }

            return needUpdate;
        }

        /// <summary>
        /// Forwards with one plot and no earlier list.
        /// </summary>
        protected virtual void CreateActionDiagnosisDARPhytoBusinessResult(Action action, Guid phytoId, int dar, string plotName, string cropName, DateTime maxApplicationDate)
        {
            CreateActionDiagnosisDARPhytoBusinessResult(action, phytoId, dar, plotName, cropName, maxApplicationDate, false, null);
        }

        /// <summary>
        /// Writes the product-level DAR warning on ProdFactId with the day count, the plot and crop
        /// list, and the last allowed application date in the current culture's short pattern. An
        /// earlier list is followed by ", " and then "plot (crop)". The keys split on dar equal to
        /// 1 or above 1 and on hasManyPlot; for dar below 1 no key is set and nothing is written.
        /// </summary>
        protected void CreateActionDiagnosisDARPhytoBusinessResult(Action action, Guid phytoId, int dar, string plotName, string cropName, DateTime maxApplicationDate, bool hasManyPlot, string? plotCropName)
        {
            if (plotCropName != null)
            {
                plotCropName += ", ";
            }
            else
            {
                plotCropName = string.Empty;
            }

            plotCropName = plotCropName + plotName + " (" + cropName + ")";
            object[] arguments = new object[] { dar.ToString(CultureInfo.CurrentCulture), plotCropName, maxApplicationDate.ToString("d", CultureInfo.CurrentCulture) };

            string? warnMessage = null;
            if (dar == 1 && !hasManyPlot)
            {
                warnMessage = "Engine.Diagnosis.Phyto.%Activity%.Message.ActionDiagnosisDARPhytoWarningOneDayOnePlot";
            }
            else if (dar == 1 & hasManyPlot)
            {
                warnMessage = "Engine.Diagnosis.Phyto.%Activity%.Message.ActionDiagnosisDARPhytoWarningOneDayManyPlots";
            }
            else if (dar > 1 && !hasManyPlot)
            {
                warnMessage = "Engine.Diagnosis.Phyto.%Activity%.Message.ActionDiagnosisDARPhytoWarningManyDaysOnePlot";
            }
            else if (dar > 1 & hasManyPlot)
            {
                warnMessage = "Engine.Diagnosis.Phyto.%Activity%.Message.ActionDiagnosisDARPhytoWarningManyDaysManyPlots";
            }

            if (warnMessage.IsNotNullOrEmpty())
            {
                Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ProdFactId"].Violations
                    .Add(BusinessErrorKindsPV.PhytoDiagnosis.DAR, BusinessViolationLevel.Warning, warnMessage, arguments);
            }
        }

        /// <summary>
        /// Finds DAR violations on the supply's ProdFactId whose stored date (Arguments[2]) is on
        /// or after maxApplicationDate. Each one hands its plot list (Arguments[1]) back through
        /// ref and is removed, and true is returned so that the caller can write a merged warning.
        /// Violations with an earlier stored date stay.
        /// </summary>
        internal bool NeedUpdateActionDiagnosisDARPhytoBusinessResult(Guid actionId, Guid phytoId, DateTime maxApplicationDate, ref string plotCropName)
        {
            bool needUpdate = false;
            BusinessViolationCollection violations = new BusinessViolationCollection();
            EntityRef actionEntityRef = this.Br.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == actionId);
            if (actionEntityRef == null)
            {
                return needUpdate;
            }

            EntityRef actionSupplyEntityRef = actionEntityRef.PropertiesRef["ActionSupplies"].EntityChildRef.FirstOrDefault(item => (Guid)item.IdEntity["ProdFactId"] == phytoId);
            if (actionSupplyEntityRef == null)
            {
                return needUpdate;
            }

            BusinessViolationCollection prodFactIdViolations = actionSupplyEntityRef.PropertiesRef["ProdFactId"].Violations;
            if (prodFactIdViolations.IsNullOrEmpty())
            {
                return needUpdate;
            }

            foreach (BusinessViolation violation in prodFactIdViolations)
            {
                // The date is parsed with Convert.ToDateTime in the current culture, which matches
                // the short date text the create method stored; the parsed value has no time of
                // day.
                if (violation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.DAR && maxApplicationDate <= Convert.ToDateTime(violation.Arguments[2].ToString()))
                {
                    plotCropName = violation.Arguments[1].ToString();
                    violations.Add(violation);
                    needUpdate = true;
                }
            }

            foreach (var violation in violations)
            {
                actionSupplyEntityRef.PropertiesRef["ProdFactId"].Violations.Remove(violation);
            }

            return needUpdate;
        }

        /// <summary>
        /// Adds a ReentryDelay warning on StartingDate naming the delay, operation, product, plot
        /// and reentry time. The time uses the custom layout day/month/year, " - ", hours, a
        /// literal "h", then minutes; the "/" becomes the current culture's date separator because
        /// no provider is given. The plot name at Arguments[3] is what
        /// UpdatePlotInPreviousCheckReentryDelayBusinessResult appends when merging.
        /// </summary>
        protected void CreateActionDiagnosisPreviousCheckReentryDelayBusinessResult(Action action, string phytoName, string plotName, string operationName, int outdoorReentryDelay, DateTime reentryDate)
        {
            string message = string.Empty;

            object[] arguments = new object[] { outdoorReentryDelay.ToString(), operationName, phytoName, plotName, string.Format("{0:dd/MM/yyyy} - {0:HH}h{0:mm}", reentryDate) };
            message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisPreviousCheckReentryDelayWarning";

            Br.EntitiesRef[action].PropertiesRef["ActionDescription"].EntityChildRef[action.ActionDescription].PropertiesRef["StartingDate"].Violations.Add(BusinessErrorKindsPV.PhytoDiagnosis.ReentryDelay, BusinessViolationLevel.Warning, message, arguments);
        }

        /// <summary>
        /// Adds a ReentryDelay warning on the supply's ProdFactId. The plot names are joined with
        /// ", ", and the reentry date is stored as the caller formatted it.
        /// </summary>
        protected void CreateActionDiagnosisNextCheckReentryDelayBusinessResult(Action action, Guid phytoId, List<string> plotNames, int outdoorReentryDelay, string reentryDate)
        {
            string plotName = string.Join(", ", plotNames);
            object[] arguments = new object[] { outdoorReentryDelay.ToString(), plotName, reentryDate };
            var message = "Engine.Diagnosis.Phyto.Message.ActionDiagnosisNextCheckReentryDelayWarning";
            Br.EntitiesRef[action].PropertiesRef["ActionSupplies"].EntityChildRef[action.ActionSupplies[GetActionSupplyIndex(action, phytoId)]].PropertiesRef["ProdFactId"].Violations.Add(BusinessErrorKindsPV.PhytoDiagnosis.ReentryDelay, BusinessViolationLevel.Warning, message, arguments);
        }

        /// <summary>
        /// Collects ReentryDelay violations on StartingDate under each ActionDescription child and
        /// appends their plot names (Arguments[3]) to plotName without checking for repeats. It
        /// then removes them and writes one new warning. Example: plotName "A" with stored "B"
        /// gives "A, B". When nothing is stored, a warning for plotName alone is still written.
        /// </summary>
        protected void UpdatePlotInPreviousCheckReentryDelayBusinessResult(Action action, string phytoName, string plotName, string operationName, int outdoorReentryDelay, DateTime reentryDate)
        {
            BusinessViolationCollection violations = new BusinessViolationCollection();
            EntityRef actionEntityRef = Br.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == action.Id);
            if (actionEntityRef == null)
            {
                return;
            }
            EntityRef actionEntityWithDescription = Br.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == action.Id);
            if (actionEntityWithDescription == null)
            {
                return;
            }

            foreach (PropertyRef actionRef in actionEntityWithDescription.PropertiesRef)
            {
                if (actionRef.PropertyName == "ActionDescription")
                {
                    foreach (EntityRef entityActionDescriptionRef in actionRef.EntityChildRef)
                    {
                        foreach (PropertyRef proDesc in entityActionDescriptionRef.PropertiesRef)
                        {
                            if (proDesc.PropertyName == "StartingDate")
                            {
                                foreach (BusinessViolation violation in proDesc.Violations)
                                {
                                    if (violation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.ReentryDelay)
                                    {
                                        plotName = new StringBuilder(plotName).Append(", ").Append(violation.Arguments[3]).ToString();
                                        violations.Add(violation);
                                    }
                                }
                                foreach (BusinessViolation violation in violations)
                                {
                                    proDesc.Violations.Remove(violation);
                                }
                            }
                        }
                    }
                }
            }
            CreateActionDiagnosisPreviousCheckReentryDelayBusinessResult(action, phytoName, plotName, operationName, outdoorReentryDelay, reentryDate);
        }
        #endregion

        #region Plot
        /// <summary>
        /// Plot-level warning with the generic FieldDiagnosisWarning key; the lambda names the plot
        /// as the entity to mark. The plot Create methods below call it only when the plot is not
        /// yet in Br.
        /// </summary>
        protected void CreatePlotDiagnosisNotAuthorizedSupplyBusinessResult(Plot plot)
        {
            Br.AddWarning(() => plot, BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized, "Engine.Diagnosis.Phyto.Message.FieldDiagnosisWarning");
        }

        /// <summary>
        /// Adds a per-action warning on the plot's Actions child, with phytoName as its one
        /// argument. The kind picks the key suffix. Besides the named kinds, the plot methods below
        /// pass the literals 100 to 104, which select the NotAuthorizedTarget, the two
        /// without-target, the ApprovalDose and the DrenchVolumeMissing suffixes. For ZNT and
        /// ZNT_G, an empty phytoName selects UncontrollableZNT. A kind that matches none of the
        /// tests leaves only the key prefix.
        /// </summary>
        protected void CreatePlotActionDiagnosisBusinessResult(Plot plot, Guid actionId, string phytoName, int diagnosisBusinessErroKind)
        {
            string message = "Engine.Diagnosis.Phyto.Message.";
            if (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized)
            {
                message += "NotAuthorizedProduct";
            }
            if (diagnosisBusinessErroKind == 100)
            {
                message += "NotAuthorizedTarget";
            }
            if (diagnosisBusinessErroKind == 101)
            {
                message += "ActionDiagnosisActionWithoutTargetWarning";
            }
            if (diagnosisBusinessErroKind == 102)
            {
                message += "ActionDiagnosisActionWithoutTargetColumnWarning";
            }
            if (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.ZNT || diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.ZNT_G)
            {
                if (phytoName.IsNullOrEmpty())
                {
                    message += "UncontrollableZNT";
                }
                else
                {
                    message += "ZNT";
                }
            }
            if (diagnosisBusinessErroKind == 103)
            {
                message += "ApprovalDose";
            }
            if (diagnosisBusinessErroKind == 104)
            {
                message += "DrenchVolumeMissing";
            }
            if (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumber)
            {
                message += "ApplicationMaxNumber";
            }
            if (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.Mixture)
            {
                message += "Mixture";
            }
            if (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.DAR)
            {
                message += "DAR";
            }
            if (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.AccumulatedActiveSubstances)
            {
                message += "AccumulatedActiveSubstances";
            }
            if (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumberActiveSubstances)
            {
                message += "ApplicationMaxNumberActiveSubstances";
            }
            if (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.ActiveSubstancesRestriction)
            {
                message += "ActiveSubstancesRestriction";
            }
            if (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.SplitPhytoUse)
            {
                message += "SplitPhytoUse";
            }
            if (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.ReentryDelay)
            {
                message += "ReentryDelay";
            }
            if (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.MinimalDose)
            {
                message += "MinimalDose";
            }
            // The action object inside the plot stub, found in plot.Actions by actionId, is the
            // key of the child entity.
            Br.EntitiesRef[plot].PropertiesRef["Actions"].EntityChildRef[plot.Actions[plot.Actions.FindIndex(item => item.Id == actionId)]].Violations
                .Add(diagnosisBusinessErroKind, BusinessViolationLevel.Warning, message, phytoName);
        }

        /// <summary>
        /// Merges per-action warnings on a plot before rewriting them. Every violation of the same
        /// kind on the action entity is removed, and its names (Arguments[0]) are added to
        /// phytoName when absent. A SplitPhytoUse call also absorbs ApplicationMaxNumber entries,
        /// which come back as SplitPhytoUse. The combined warning is then created, even when the
        /// plot or the action was not found. Example: phytoName "X" with stored "Y" gives "X, Y".
        /// </summary>
        protected void UpdatePlotActionDiagnosisBusinessResult(Plot plot, Guid actionId, string phytoName, int diagnosisBusinessErroKind)
        {
            BusinessViolationCollection violations = new BusinessViolationCollection();
            EntityRef plotEntityRef = Br.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == plot.Id);
            if (plotEntityRef != null)
            {
                EntityRef actionEntityRef = plotEntityRef.PropertiesRef["Actions"].EntityChildRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == actionId);
                if (actionEntityRef != null)
                {
                    foreach (BusinessViolation violation in actionEntityRef.Violations)
                    {
                        if (violation.ErrorKind == diagnosisBusinessErroKind || (diagnosisBusinessErroKind == BusinessErrorKindsPV.PhytoDiagnosis.SplitPhytoUse && violation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumber))
                        {
                            // IndexOf with StringComparison.CurrentCulture is a culture-aware
                            // substring test. An empty phytoName is found at position 0, so
                            // nothing is appended and the merged warning keeps the empty name.
                            if (violation.Arguments[0].ToString().IndexOf(phytoName, StringComparison.CurrentCulture) == -1)
                            {
                                phytoName += $", {violation.Arguments[0].ToString()}";
                            }
                            violations.Add(violation);
                        }
                    }
                    foreach (var violation in violations)
                    {
                        actionEntityRef.Violations.Remove(violation);
                    }
                }
            }
            CreatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, diagnosisBusinessErroKind);
        }

        /// <summary>
        /// Mixture variant of the plot merge: the stored product list is extended with phytoName
        /// and notApprovedPhytoName when they are missing. The list starts empty, so if no matching
        /// violation is found the new Mixture warning has an empty list; the only caller runs this
        /// after IsMixturePlotActionInBusinessResult has found one.
        /// </summary>
        private void UpdateMixturePlotActionDiagnosisBusinessResult(Plot plot, Guid actionId, string phytoName, string notApprovedPhytoName, int diagnosisBusinessErroKind)
        {
            BusinessViolationCollection violations = new BusinessViolationCollection();
            string phytoNames = string.Empty;
            EntityRef plotEntityRef = Br.EntitiesRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == plot.Id);
            if (plotEntityRef != null)
            {
                EntityRef actionEntityRef = plotEntityRef.PropertiesRef["Actions"].EntityChildRef.FirstOrDefault(item => (Guid)item.IdEntity["Id"] == actionId);
                if (actionEntityRef != null)
                {
                    foreach (BusinessViolation violation in actionEntityRef.Violations)
                    {
                        if (violation.ErrorKind == diagnosisBusinessErroKind)
                        {
                            phytoNames = violation.Arguments[0].ToString();
                            // Contains is a substring test, so a name that is part of a longer
                            // stored name is not added again.
                            if (!phytoNames.Contains(phytoName))
                            {
                                phytoNames += $", {phytoName}";
                            }
                            if (!phytoNames.Contains(notApprovedPhytoName))
                            {
                                phytoNames += $", {notApprovedPhytoName}";
                            }

                            violations.Add(violation);
                        }
                    }
                    foreach (var violation in violations)
                    {
                        actionEntityRef.Violations.Remove(violation);
                    }
                }
            }
            CreatePlotActionDiagnosisBusinessResult(plot, actionId, phytoNames, BusinessErrorKindsPV.PhytoDiagnosis.Mixture);
        }

        /// <summary>
        /// Each one-line plot helper here adds the same FieldDiagnosisWarning key with its own
        /// kind. Callers add it only while IsPlotInBusinessResult reports the plot absent, so the
        /// plot-level kind is that of the first diagnosis that reached the plot.
        /// </summary>
        protected void CreatePlotDiagnosisZNTBusinessResult(Plot plot)
        {
            Br.AddWarning(() => plot, BusinessErrorKindsPV.PhytoDiagnosis.ZNT, "Engine.Diagnosis.Phyto.Message.FieldDiagnosisWarning");
        }

        protected void CreatePlotDiagnosisApprovalDoseBusinessResult(Plot plot)
        {
            Br.AddWarning(() => plot, BusinessErrorKindsPV.PhytoDiagnosis.ApprovalDose, "Engine.Diagnosis.Phyto.Message.FieldDiagnosisWarning");
        }

        protected void CreatePlotDiagnosisMinimalDoseBusinessResult(Plot plot)
        {
            Br.AddWarning(() => plot, BusinessErrorKindsPV.PhytoDiagnosis.MinimalDose, "Engine.Diagnosis.Phyto.Message.FieldDiagnosisWarning");
        }

        protected void CreatePlotDiagnosisApplicationMaxNumberBusinessResult(Plot plot)
        {
            Br.AddWarning(() => plot, BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumber, "Engine.Diagnosis.Phyto.Message.FieldDiagnosisWarning");
        }

        protected void CreatePlotDiagnosisSplitBusinessResult(Plot plot)
        {
            Br.AddWarning(() => plot, BusinessErrorKindsPV.PhytoDiagnosis.SplitPhytoUse, "Engine.Diagnosis.Phyto.Message.FieldDiagnosisWarning");
        }

        protected void CreatePlotDiagnosisAccumulatedActiveSubstanceBusinessResult(Plot plot)
        {
            Br.AddWarning(() => plot, BusinessErrorKindsPV.PhytoDiagnosis.AccumulatedActiveSubstances, "Engine.Diagnosis.Phyto.Message.FieldDiagnosisWarning");
        }

        protected void CreatePlotDiagnosisApplicationMaxNumberActiveSubstanceBusinessResult(Plot plot)
        {
            Br.AddWarning(() => plot, BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumberActiveSubstances, "Engine.Diagnosis.Phyto.Message.FieldDiagnosisWarning");
        }

        protected void CreatePlotDiagnosisActiveSubstancesRestrictionBusinessResult(Plot plot)
        {
            Br.AddWarning(() => plot, BusinessErrorKindsPV.PhytoDiagnosis.ActiveSubstancesRestriction, "Engine.Diagnosis.Phyto.Message.FieldDiagnosisWarning");
        }

        protected void CreatePlotDiagnosisMixtureBusinessResult(Plot plot)
        {
            Br.AddWarning(() => plot, BusinessErrorKindsPV.PhytoDiagnosis.Mixture, "Engine.Diagnosis.Phyto.Message.FieldDiagnosisWarning");
        }

        protected void CreatePlotDiagnosisDARBusinessResult(Plot plot)
        {
            Br.AddWarning(() => plot, BusinessErrorKindsPV.PhytoDiagnosis.DAR, "Engine.Diagnosis.Phyto.Message.FieldDiagnosisWarning");
        }

        /// <summary>
        /// Shared pattern of the plot diagnoses: first the plot-level warning when the plot is new
        /// to Br, then a merge into an existing action entry or a new entry. A date problem is
        /// recorded here with the SupplyAuthorized kind, so it merges with the
        /// not-authorized-product entries of that action.
        /// </summary>
        protected virtual void CreatePlotDiagnosisDateBusinessResult(Plot plot, Guid actionId, string phytoName)
        {
            if (!DiagnosisBusinessResultGeneratorBase.IsPlotInBusinessResult(plot.Id, Br))
            {
                CreatePlotDiagnosisNotAuthorizedSupplyBusinessResult(plot);
            }

            if (DiagnosisBusinessResultGeneratorBase.IsPlotActionInBusinessResult(plot.Id, actionId, Br))
            {
                UpdatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized);
            }
            else
            {
                CreatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, BusinessErrorKindsPV.PhytoDiagnosis.SupplyAuthorized);
            }
        }

        /// <summary>
        /// displayTarget 1 uses kind 101 and 0 uses kind 102. Any other value adds only the
        /// plot-level warning, and only when the plot is new.
        /// </summary>
        protected virtual void CreatePlotDiagnosisActionsWithoutTargetBusinessResult(Plot plot, Guid actionId, string phytoName, short displayTarget)
        {
            if (!DiagnosisBusinessResultGeneratorBase.IsPlotInBusinessResult(plot.Id, Br))
            {
                CreatePlotDiagnosisNotAuthorizedSupplyBusinessResult(plot);
            }

            if (DiagnosisBusinessResultGeneratorBase.IsPlotActionInBusinessResult(plot.Id, actionId, Br))
            {
                if (displayTarget == 1)
                {
                    UpdatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, 101);
                }

                if (displayTarget == 0)
                {
                    UpdatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, 102);
                }
            }
            else
            {
                if (displayTarget == 1)
                {
                    CreatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, 101);
                }

                if (displayTarget == 0)
                {
                    CreatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, 102);
                }
            }
        }

        /// <summary>
        /// Uses kind 100, which selects the NotAuthorizedTarget suffix.
        /// </summary>
        protected virtual void CreatePlotDiagnosisNotAuthorizedTargetBusinessResult(Plot plot, Guid actionId, string phytoName)
        {
            if (!DiagnosisBusinessResultGeneratorBase.IsPlotInBusinessResult(plot.Id, Br))
            {
                CreatePlotDiagnosisNotAuthorizedSupplyBusinessResult(plot);
            }

            if (DiagnosisBusinessResultGeneratorBase.IsPlotActionInBusinessResult(plot.Id, actionId, Br))
            {
                UpdatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, 100);
            }
            else
            {
                CreatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, 100);
            }
        }

        /// <summary>
        /// Merges with earlier ZNT entries of the same action; ZNT_G entries have another kind and
        /// are not merged here.
        /// </summary>
        protected virtual void CreatePlotDiagnosisZNTBusinessResult(Plot plot, Guid actionId, string phytoName)
        {
            if (!DiagnosisBusinessResultGeneratorBase.IsPlotInBusinessResult(plot.Id, Br))
            {
                CreatePlotDiagnosisZNTBusinessResult(plot);
            }

            if (DiagnosisBusinessResultGeneratorBase.IsPlotActionInBusinessResult(plot.Id, actionId, Br))
            {
                UpdatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, BusinessErrorKindsPV.PhytoDiagnosis.ZNT);
            }
            else
            {
                CreatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, BusinessErrorKindsPV.PhytoDiagnosis.ZNT);
            }
        }

        /// <summary>
        /// hasDrenchVolume 1 selects kind 103 (the ApprovalDose suffix); any other value selects
        /// 104 (DrenchVolumeMissing).
        /// </summary>
        protected virtual void CreatePlotDiagnosisApprovalDoseBusinessResult(Plot plot, Guid actionId, string phytoName, short hasDrenchVolume)
        {
            if (!DiagnosisBusinessResultGeneratorBase.IsPlotInBusinessResult(plot.Id, Br))
            {
                CreatePlotDiagnosisApprovalDoseBusinessResult(plot);
            }

            if (DiagnosisBusinessResultGeneratorBase.IsPlotActionInBusinessResult(plot.Id, actionId, Br))
            {
                if (hasDrenchVolume == 1)
                {
                    UpdatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, 103);
                }
                else
                {
                    UpdatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, 104);
                }
            }
            else
            {
                if (hasDrenchVolume == 1)
                {
                    CreatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, 103);
                }
                else
                {
                    CreatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, 104);
                }
            }
        }

        /// <summary>
        /// Any hasDrenchVolume other than 1 uses kind 104, the same as the approval-dose path, so
        /// the drench-volume entries of both diagnoses merge on one action.
        /// </summary>
        protected virtual void CreatePlotDiagnosisMinimalDoseBusinessResult(Plot plot, Guid actionId, string phytoName, short hasDrenchVolume)
        {
            if (!DiagnosisBusinessResultGeneratorBase.IsPlotInBusinessResult(plot.Id, Br))
            {
                CreatePlotDiagnosisMinimalDoseBusinessResult(plot);
            }

            if (DiagnosisBusinessResultGeneratorBase.IsPlotActionInBusinessResult(plot.Id, actionId, Br))
            {
                if (hasDrenchVolume == 1)
                {
                    UpdatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, BusinessErrorKindsPV.PhytoDiagnosis.MinimalDose);
                }
                else
                {
                    UpdatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, 104);
                }
            }
            else
            {
                if (hasDrenchVolume == 1)
                {
                    CreatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, BusinessErrorKindsPV.PhytoDiagnosis.MinimalDose);
                }
                else
                {
                    CreatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, 104);
                }
            }
        }

        /// <summary>
        /// A split use records SplitPhytoUse, and the merge then also absorbs the action's
        /// ApplicationMaxNumber entries; otherwise ApplicationMaxNumber is used.
        /// </summary>
        protected virtual void CreatePlotDiagnosisApplicationMaxNumberBusinessResult(Plot plot, Guid actionId, string phytoName, bool isSplitPhyto)
        {
            int diagnosisnErrorKind = isSplitPhyto ? BusinessErrorKindsPV.PhytoDiagnosis.SplitPhytoUse : BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumber;

            if (!DiagnosisBusinessResultGeneratorBase.IsPlotInBusinessResult(plot.Id, Br))
            {
                CreatePlotDiagnosisApplicationMaxNumberBusinessResult(plot);
            }

            if (DiagnosisBusinessResultGeneratorBase.IsPlotActionInBusinessResult(plot.Id, actionId, Br))
            {
                UpdatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, diagnosisnErrorKind);
            }
            else
            {
                CreatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, diagnosisnErrorKind);
            }
        }

        /// <summary>
        /// Same as the split branch above, but uses the split plot-level warning for a new plot.
        /// </summary>
        protected virtual void CreatePlotDiagnosisSplitBusinessResult(Plot plot, Guid actionId, string phytoName)
        {
            if (!DiagnosisBusinessResultGeneratorBase.IsPlotInBusinessResult(plot.Id, Br))
            {
                CreatePlotDiagnosisSplitBusinessResult(plot);
            }

            if (DiagnosisBusinessResultGeneratorBase.IsPlotActionInBusinessResult(plot.Id, actionId, Br))
            {
                UpdatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, BusinessErrorKindsPV.PhytoDiagnosis.SplitPhytoUse);
            }
            else
            {
                CreatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, BusinessErrorKindsPV.PhytoDiagnosis.SplitPhytoUse);
            }
        }

        /// <summary>
        /// The substance name fills the argument that other entries use for product names, so
        /// merges join substance names.
        /// </summary>
        protected virtual void CreatePlotDiagnosisApplicationMaxNumberActiveSubstanceBusinessResult(Plot plot, Guid actionId, string substanceName)
        {
            if (!DiagnosisBusinessResultGeneratorBase.IsPlotInBusinessResult(plot.Id, Br))
            {
                CreatePlotDiagnosisApplicationMaxNumberActiveSubstanceBusinessResult(plot);
            }

            if (DiagnosisBusinessResultGeneratorBase.IsPlotActionInBusinessResult(plot.Id, actionId, Br))
            {
                UpdatePlotActionDiagnosisBusinessResult(plot, actionId, substanceName, BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumberActiveSubstances);
            }
            else
            {
                CreatePlotActionDiagnosisBusinessResult(plot, actionId, substanceName, BusinessErrorKindsPV.PhytoDiagnosis.ApplicationMaxNumberActiveSubstances);
            }
        }

        /// <summary>
        /// The specification name is stored in the argument that other entries use for product
        /// names.
        /// </summary>
        protected virtual void CreatePlotDiagnosisActiveSubstancesRestrictionBusinessResult(Plot plot, Guid actionId, string specificationName)
        {
            if (!DiagnosisBusinessResultGeneratorBase.IsPlotInBusinessResult(plot.Id, Br))
            {
                CreatePlotDiagnosisActiveSubstancesRestrictionBusinessResult(plot);
            }

            if (DiagnosisBusinessResultGeneratorBase.IsPlotActionInBusinessResult(plot.Id, actionId, Br))
            {
                UpdatePlotActionDiagnosisBusinessResult(plot, actionId, specificationName, BusinessErrorKindsPV.PhytoDiagnosis.ActiveSubstancesRestriction);
            }
            else
            {
                CreatePlotActionDiagnosisBusinessResult(plot, actionId, specificationName, BusinessErrorKindsPV.PhytoDiagnosis.ActiveSubstancesRestriction);
            }
        }

        /// <summary>
        /// Accumulated-substance entries of one action merge by substance name, through the same
        /// plot merge as the product kinds.
        /// </summary>
        protected virtual void CreatePlotDiagnosisAccumulatedActiveSubstanceBusinessResult(Plot plot, Guid actionId, string substanceName)
        {
            if (!DiagnosisBusinessResultGeneratorBase.IsPlotInBusinessResult(plot.Id, Br))
            {
                CreatePlotDiagnosisAccumulatedActiveSubstanceBusinessResult(plot);
            }

            if (DiagnosisBusinessResultGeneratorBase.IsPlotActionInBusinessResult(plot.Id, actionId, Br))
            {
                UpdatePlotActionDiagnosisBusinessResult(plot, actionId, substanceName, BusinessErrorKindsPV.PhytoDiagnosis.AccumulatedActiveSubstances);
            }
            else
            {
                CreatePlotActionDiagnosisBusinessResult(plot, actionId, substanceName, BusinessErrorKindsPV.PhytoDiagnosis.AccumulatedActiveSubstances);
            }
        }

        /// <summary>
        /// Decides by the presence of a Mixture entry rather than of any entry, so an action that
        /// has only other warnings gets a new Mixture entry. A new entry lists "notApproved,
        /// phyto", built with the current-culture format.
        /// </summary>
        protected virtual void CreatePlotDiagnosisMixtureBusinessResult(Plot plot, Guid actionId, string notApprovedPhytoName, string phytoName)
        {
            if (!DiagnosisBusinessResultGeneratorBase.IsPlotInBusinessResult(plot.Id, Br))
            {
                CreatePlotDiagnosisMixtureBusinessResult(plot);
            }

            if (PhytoDiagnosisBusinessResultGeneratorBase.IsMixturePlotActionInBusinessResult(plot.Id, actionId, Br))
            {
                UpdateMixturePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, notApprovedPhytoName, BusinessErrorKindsPV.PhytoDiagnosis.Mixture);
            }
            else
            {
                string phytoNames = string.Format(CultureInfo.CurrentCulture, "{0}, {1}", notApprovedPhytoName, phytoName);
                CreatePlotActionDiagnosisBusinessResult(plot, actionId, phytoNames, BusinessErrorKindsPV.PhytoDiagnosis.Mixture);
            }
        }

        /// <summary>
        /// DAR entries of the action merge by product name.
        /// </summary>
        protected virtual void CreatePlotDiagnosisDARBusinessResult(Plot plot, Guid actionId, string phytoName)
        {
            if (!DiagnosisBusinessResultGeneratorBase.IsPlotInBusinessResult(plot.Id, Br))
            {
                CreatePlotDiagnosisDARBusinessResult(plot);
            }

            if (DiagnosisBusinessResultGeneratorBase.IsPlotActionInBusinessResult(plot.Id, actionId, Br))
            {
                UpdatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, BusinessErrorKindsPV.PhytoDiagnosis.DAR);
            }
            else
            {
                CreatePlotActionDiagnosisBusinessResult(plot, actionId, phytoName, BusinessErrorKindsPV.PhytoDiagnosis.DAR);
            }
        }

        /// <summary>
        /// Passes an empty name, so the merge never appends stored names and the entry keeps an
        /// empty argument.
        /// </summary>
        protected virtual void CreatePlotDiagnosisCheckReentryDelayBusinessResult(Plot plot, Guid actionId)
        {
            if (!DiagnosisBusinessResultGeneratorBase.IsPlotInBusinessResult(plot.Id, Br))
            {
                CreatePlotDiagnosisCheckReentryDelayBusinessResult(plot);
            }

            if (DiagnosisBusinessResultGeneratorBase.IsPlotActionInBusinessResult(plot.Id, actionId, Br))
            {
                UpdatePlotActionDiagnosisBusinessResult(plot, actionId, "", BusinessErrorKindsPV.PhytoDiagnosis.ReentryDelay);
            }
            else
            {
                CreatePlotActionDiagnosisBusinessResult(plot, actionId, "", BusinessErrorKindsPV.PhytoDiagnosis.ReentryDelay);
            }
        }

        /// <summary>
        /// Plot-level ReentryDelay warning, added only for a plot not yet in Br.
        /// </summary>
        protected void CreatePlotDiagnosisCheckReentryDelayBusinessResult(Plot plot)
        {
            Br.AddWarning(() => plot, BusinessErrorKindsPV.PhytoDiagnosis.ReentryDelay, "Engine.Diagnosis.Phyto.Message.FieldDiagnosisWarning");
        }
        #endregion Plot

        #region Business Result : Action
        /// <summary>
        /// The public entries in this region share one shape: create Br if it is null, build a stub
        /// action from the ids through the base class, and call the protected method. A subclass
        /// override of that method therefore also runs through these entries.
        /// </summary>
        public void CreateActionDiagnosisDateBusinessResult(Guid actionId, Guid phytoId, string phytoName, DateTime phytoDate, bool endingDateInput)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreateActionDiagnosisDateBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPhyto(actionId, phytoId), phytoId, phytoName, phytoDate, endingDateInput);
        }

        public void CreateActionDiagnosisWithoutPhytoUseBusinessResult(Guid actionId, Guid phytoId, string phytoName)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreateActionDiagnosisWithoutPhytoUseBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPhyto(actionId, phytoId), phytoId, phytoName);
        }

        public void CreateActionDiagnosisActionWithoutTargetBusinessResult(Guid actionId, Guid phytoId, string phytoName, short displayTarget)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreateActionDiagnosisActionWithoutTargetBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPhyto(actionId, phytoId), phytoId, phytoName, displayTarget);
        }

        public void CreateActionDiagnosisCropNotInPhytoUseBusinessResult(Guid actionId, Guid phytoId, string phytoName, string cropName)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreateActionDiagnosisCropNotInPhytoUseBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPhyto(actionId, phytoId), phytoId, phytoName, cropName);
        }

        public void CreateActionDiagnosisNotAuthorizedTargetBusinessResult(Guid actionId, Guid phytoId, string phytoName, string cropName)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreateActionDiagnosisNotAuthorizedTargetBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPhyto(actionId, phytoId), phytoId, phytoName, cropName);
        }

        public void CreateActionDiagnosisWithdrawalDateBusinessResult(Guid actionId, Guid phytoId, string phytoName, string cropName, string targetName, DateTime lastDate)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }

            // The stub gets a new ActionDescription, which is the key for the StartingDate warning
            // that the protected method writes.
            Action action = DiagnosisBusinessResultGeneratorBase.CreateActionWithPhyto(actionId, phytoId);
            action.ActionDescription = new ActionDescription();
            CreateActionDiagnosisWithdrawalDateBusinessResult(action, phytoId, phytoName, cropName, targetName, lastDate);
        }

        /// <summary>
        /// The stub is built with the plot as well, because the protected method looks up a support
        /// by plotId.
        /// </summary>
        public void CreateActionDiagnosisApprovalDoseBusinessResult(Guid actionId, Guid phytoId, Guid plotId, string phytoName, decimal approvedDose, decimal usedDose, string unitSymbol, string supplyUnitSymbol, decimal drenchVolumeByHa)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreateActionDiagnosisApprovalDoseBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPhytoAndPlot(actionId, phytoId, plotId), phytoId, plotId, phytoName, approvedDose, usedDose, unitSymbol, supplyUnitSymbol, drenchVolumeByHa);
        }

        /// <summary>
        /// All ids come from refDoseInfo, which is also passed on whole for the doses and units.
        /// </summary>
        public void CreateActionDiagnosisMinimalDoseBusinessResult(RefDoseInfo refDoseInfo)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreateActionDiagnosisMinimalDoseBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPhytoAndPlot(refDoseInfo.ActionId, refDoseInfo.PhytoId, refDoseInfo.PlotId), refDoseInfo);
        }

        public void CreateActionDiagnosisApplicationMaxNumberBusinessResult(Guid actionId, Guid phytoId, string phytoName, string plotName, int applicationMaxNumber, bool isSplitPhyto)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreateActionDiagnosisApplicationMaxNumberBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPhyto(actionId, phytoId), phytoId, phytoName, plotName, applicationMaxNumber, isSplitPhyto);
        }

        public void CreateActionDiagnosisPhytoApplicationMaxNumberBusinessResult(Guid actionId, Guid phytoId, string phytoName, string plotName, int applicationMaxNumber, bool isSplitPhyto)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreateActionDiagnosisPhytoApplicationMaxNumberBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPhyto(actionId, phytoId), phytoId, phytoName, plotName, applicationMaxNumber, isSplitPhyto);
        }

        public void CreateActionDiagnosisApplicationMaxNumberActiveSubstancesBusinessResult(Guid actionId, Guid phytoId, int applicationMax, string substanceName, string plotName)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }

            CreateActionDiagnosisApplicationMaxNumberActiveSubstancesBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPhyto(actionId, phytoId), phytoId, applicationMax, substanceName, plotName);
        }

        /// <summary>
        /// Merges when a warning for this substance exists; the merge removes all
        /// accumulated-substance warnings of the supply before the combined one is written.
        /// </summary>
        public void CreateActionDiagnosisAccumulatedActiveSubstancesBusinessResult(Guid actionId, Guid phytoId, decimal substanceMax, string unitName, string substanceName, string plotName)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            Action action = DiagnosisBusinessResultGeneratorBase.CreateActionWithPhyto(actionId, phytoId);

            if (!IsSubstanceNameInBusinessResult(actionId, phytoId, substanceName, BusinessErrorKindsPV.PhytoDiagnosis.AccumulatedActiveSubstances, Br))
            {
                CreateActionDiagnosisAccumulatedActiveSubstancesBusinessResult(action, phytoId, substanceMax, unitName, substanceName, plotName);
            }
            else
            {
                bool hasManyPlotNames = false;
                string actualPlotName = UpdateActionDiagnosisAccumulatedActiveSubstancesBusinessResult(action, phytoId, substanceName, plotName, out hasManyPlotNames);
                CreateActionDiagnosisAccumulatedActiveSubstancesBusinessResult(action, phytoId, substanceMax, unitName, substanceName, actualPlotName, hasManyPlotNames);
            }
        }

        /// <summary>
        /// Decides by specification name. When one exists, the merged substance and plot lists
        /// replace the stored warning.
        /// </summary>
        public void CreateActionDiagnosisActiveSubstancesRestrictionBusinessResult(Guid actionId, Guid phytoId, string specificationName, string substanceName, string plotName, Guid supportId)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }

            Action action = DiagnosisBusinessResultGeneratorBase.CreateActionWithPhyto(actionId, phytoId);
            if (!IsSpecificationNameInBusinessResult(actionId, phytoId, specificationName, BusinessErrorKindsPV.PhytoDiagnosis.ActiveSubstancesRestriction, Br))
            {
                CreateActionDiagnosisActiveSubstancesRestrictionBusinessResult(action, phytoId, specificationName, substanceName, plotName, supportId);
            }
            else
            {
                bool hasManyPlotNames = false;
                string[] arrayNames;
                UpdateActionDiagnosisActiveSubstancesRestrictionBusinessResult(action, phytoId, specificationName, substanceName, plotName, supportId, out arrayNames, out hasManyPlotNames);
                CreateActionDiagnosisActiveSubstancesRestrictionBusinessResult(action, phytoId, specificationName, arrayNames[0], arrayNames[1], supportId, hasManyPlotNames);
            }
        }

        /// <summary>
        /// Adds a Mixture warning without merging; UpdateActionDiagnosisMixtureBusinessResult is
        /// not called on this path.
        /// </summary>
        public void CreateActionDiagnosisMixtureBusinessResult(Guid actionId, Guid phytoId, string phytoName, string notAuthorizedPhytoName)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreateActionDiagnosisMixtureBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPhyto(actionId, phytoId), phytoId, phytoName, notAuthorizedPhytoName);
        }

        /// <summary>
        /// The stub is built with CreateAction from the id alone, because the warning goes on the
        /// action description rather than on a supply.
        /// </summary>
        public void CreateActionDiagnosisDARBusinessResult(Guid actionId, string operationName, string actionStatusName, string phytoName, int dar, string plotName, string cropName, DateTime possibleActionDate)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreateActionDiagnosisDARBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateAction(actionId), operationName, actionStatusName, phytoName, dar, plotName, cropName, possibleActionDate);
        }

        public void CreateActionDiagnosisDARPhytoBusinessResult(Guid actionId, Guid phytoId, int dar, string plotName, string cropName, DateTime maxApplicationDate)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreateActionDiagnosisDARPhytoBusinessResult(DiagnosisBusinessResultGeneratorBase.CreateActionWithPhyto(actionId, phytoId), phytoId, dar, plotName, cropName, maxApplicationDate);
        }

        /// <summary>
        /// An action not yet in Br gets a fresh warning. Otherwise, earlier reentry warnings on
        /// StartingDate are merged into the new plot list.
        /// </summary>
        public void CreateActionDiagnosisPreviousCheckReentryDelayBusinessResult(Guid actionId, string phytoName, string plotName, string operationName, int outdoorReentryDelay, DateTime reentryDate)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }

            Action action = DiagnosisBusinessResultGeneratorBase.CreateAction(actionId);

            if (!IsActionInBusinessResult(actionId, Br))
            {
                CreateActionDiagnosisPreviousCheckReentryDelayBusinessResult(action, phytoName, plotName, operationName, outdoorReentryDelay, reentryDate);
            }
            else
            {
                UpdatePlotInPreviousCheckReentryDelayBusinessResult(action, phytoName, plotName, operationName, outdoorReentryDelay, reentryDate);
            }
        }

        /// <summary>
        /// Writes without merging; the plot list is joined as given.
        /// </summary>
        public void CreateActionDiagnosisNextCheckReentryDelayBusinessResult(Guid actionId, Guid phytoId, List<string> plotNames, int outdoorReentryDelay, string reentryDate)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }

            Action action = DiagnosisBusinessResultGeneratorBase.CreateActionWithPhyto(actionId, phytoId);

            CreateActionDiagnosisNextCheckReentryDelayBusinessResult(action, phytoId, plotNames, outdoorReentryDelay, reentryDate);
        }
        #endregion Action

        #region Business Result : Plot
        /// <summary>
        /// The public plot entries build a stub plot holding the action and call the protected
        /// method. That method adds the plot-level warning when needed and creates or merges the
        /// action entry.
        /// </summary>
        public void CreatePlotDiagnosisDateBusinessResult(Guid plotId, Guid actionId, string phytoName)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreatePlotDiagnosisDateBusinessResult(DiagnosisBusinessResultGeneratorBase.CreatePlot(plotId, actionId), actionId, phytoName);
        }

        public void CreatePlotDiagnosisActionsWithoutTargetBusinessResult(Guid plotId, Guid actionId, string phytoName, short displayTarget)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreatePlotDiagnosisActionsWithoutTargetBusinessResult(DiagnosisBusinessResultGeneratorBase.CreatePlot(plotId, actionId), actionId, phytoName, displayTarget);
        }

        public void CreatePlotDiagnosisNotAuthorizedTargetBusinessResult(Guid plotId, Guid actionId, string phytoName)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreatePlotDiagnosisNotAuthorizedTargetBusinessResult(DiagnosisBusinessResultGeneratorBase.CreatePlot(plotId, actionId), actionId, phytoName);
        }

        public void CreatePlotDiagnosisZNTBusinessResult(Guid plotId, Guid actionId, string phytoName)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreatePlotDiagnosisZNTBusinessResult(DiagnosisBusinessResultGeneratorBase.CreatePlot(plotId, actionId), actionId, phytoName);
        }

        public void CreatePlotDiagnosisApprovalDoseBusinessResult(Guid plotId, Guid actionId, string phytoName, short hasDrenchVolume)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreatePlotDiagnosisApprovalDoseBusinessResult(DiagnosisBusinessResultGeneratorBase.CreatePlot(plotId, actionId), actionId, phytoName, hasDrenchVolume);
        }

        public void CreatePlotDiagnosisMinimalDoseBusinessResult(Guid plotId, Guid actionId, string phytoName, short hasDrenchVolume)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreatePlotDiagnosisMinimalDoseBusinessResult(DiagnosisBusinessResultGeneratorBase.CreatePlot(plotId, actionId), actionId, phytoName, hasDrenchVolume);
        }

        public void CreatePlotDiagnosisApplicationMaxNumberBusinessResult(Guid plotId, Guid actionId, string phytoName, bool isSplitPhyto)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreatePlotDiagnosisApplicationMaxNumberBusinessResult(DiagnosisBusinessResultGeneratorBase.CreatePlot(plotId, actionId), actionId, phytoName, isSplitPhyto);
        }

        public void CreatePlotDiagnosisSplitBusinessResult(Guid plotId, Guid actionId, string phytoName)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreatePlotDiagnosisSplitBusinessResult(DiagnosisBusinessResultGeneratorBase.CreatePlot(plotId, actionId), actionId, phytoName);
        }

        public void CreatePlotDiagnosisApplicationMaxNumberActiveSubstanceBusinessResult(Guid plotId, Guid actionId, string substanceName)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreatePlotDiagnosisApplicationMaxNumberActiveSubstanceBusinessResult(DiagnosisBusinessResultGeneratorBase.CreatePlot(plotId, actionId), actionId, substanceName);
        }

        public void CreatePlotDiagnosisAccumulatedActiveSubstanceBusinessResult(Guid plotId, Guid actionId, string substanceName)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreatePlotDiagnosisAccumulatedActiveSubstanceBusinessResult(DiagnosisBusinessResultGeneratorBase.CreatePlot(plotId, actionId), actionId, substanceName);
        }

        public void CreatePlotDiagnosisActiveSubstancesRestrictionBusinessResult(Guid plotId, Guid actionId, string substanceName)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreatePlotDiagnosisActiveSubstancesRestrictionBusinessResult(DiagnosisBusinessResultGeneratorBase.CreatePlot(plotId, actionId), actionId, substanceName);
        }

        public void CreatePlotDiagnosisMixtureBusinessResult(Guid plotId, Guid actionId, string notApprovedPhytoName, string phytoName)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreatePlotDiagnosisMixtureBusinessResult(DiagnosisBusinessResultGeneratorBase.CreatePlot(plotId, actionId), actionId, notApprovedPhytoName, phytoName);
        }

        public void CreatePlotDiagnosisDARBusinessResult(Guid plotId, Guid actionId, string phytoName)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreatePlotDiagnosisDARBusinessResult(DiagnosisBusinessResultGeneratorBase.CreatePlot(plotId, actionId), actionId, phytoName);
        }

        /// <summary>
        /// Reentry delay at plot level, with no name argument, so a merged entry keeps an empty
        /// name.
        /// </summary>
        public void CreatePlotDiagnosisCheckReentryDelayBusinessResult(Guid plotId, Guid actionId)
        {
            if (Br == null)
            {
                Br = new BusinessResult();
            }
            CreatePlotDiagnosisCheckReentryDelayBusinessResult(DiagnosisBusinessResultGeneratorBase.CreatePlot(plotId, actionId), actionId);
        }
        #endregion Plot
    }
}
