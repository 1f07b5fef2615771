/*
 * Turns the result of a diagnosis run into warnings on the listed actions and shows them in the
 * input form. Errors are raised at once. Warnings are walked down a nested tree: action, then
 * product (keyed by ProdFactId), then support entry (keyed by ActionSupportProdFactId), then
 * property, then violation. Each warning is rebuilt into a local BusinessResult at the level the
 * form binds to: the action supply aggregate, the per-support dose, or the nitrogen intake dose.
 * Along the way the method records which tab to open, then either posts the tab change and the
 * raise through the WPF dispatcher or does them directly. NeedSave is held false during the
 * rewrite and set true at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionModule
    {
        /// <summary>
        /// Applies a diagnosis result to CurrentItems. When changeIndex is false, the dispatcher
        /// path never changes the tab, while the direct path still picks a tab and only stops
        /// preferring tab 1. It shares _hasSupplyWarning, _negativeStockWarnings,
        /// _dicDiagnosisBrByAction and replaceProperties-style state with the rest of the module,
        /// so values left by a previous call are reset or overwritten here.
        /// </summary>
        private void DisplayDiagnosisBusinessResult(bool changeIndex, BusinessResult diagnosisBusinessResult)
        {
            // A null result does nothing: NeedSave, sorting and the diagnosis summary are left as
            // they are.
            if (diagnosisBusinessResult == null)
            {
                return;
            }
            // Error-level violations are raised unchanged and stop the method before NeedSave is
            // touched. No warning is rebuilt and no sort or summary update follows.
            if (diagnosisBusinessResult.HasViolations(BusinessViolationLevel.Error))
            {
                ThrowBusinessResult(diagnosisBusinessResult);
                return;
            }
            // Kept false while actions and their supplies are changed below, and set back to true
            // only at the very end of the method.
            NeedSave = false;
            // Only warning-level results go through the rebuild. A result with neither errors nor
            // warnings skips straight to the sort and summary steps.
            if (diagnosisBusinessResult.HasViolations(BusinessViolationLevel.Warning))
            {
                // Collects every rewritten warning. It is the only result raised at the end, so a
                // warning that is not copied into it is never shown.
                var localBr = new BusinessResult();
                // Local copy so the dispatcher lambda captures the value as it was at call time.
                bool changeSelectedIndex = changeIndex;
                // Tab indexes requested by the warnings. Helpers receive it by ref and may add to
                // it. Index 1 is preferred when present; otherwise the first entry wins.
                var selectedIndexLocalList = new List<int>();
                // Shared across all iterations. Once set for a child property, later violations on
                // the same child property reuse it instead of searching again.
                var supplyIndex = 0;
                // Reset for this run and set again whenever a dose or nitrogen warning is found.
                _hasSupplyWarning = false;
                // One five-slot buffer reused for every per-plot dose message, filled again before
                // each use.
                var replaceProperties = new string[5];
                // Each entity reference is expected to carry an "Id" key holding a Guid. The cast
                // throws if the key holds anything else.
                foreach (var entityRef in diagnosisBusinessResult.EntitiesRef)
                {
                    // Chargement de l'action concernée
                    var action = CurrentItems.FirstOrDefault(item => item.Id == (Guid) entityRef.IdEntity["Id"]);
                    // References whose Id matches no item in CurrentItems are skipped without any
                    // warning.
                    if (action != null)
                    {
                        // Anything other than true selects DiagnosticVisitUnAchieved, so the row
                        // is marked even for actions excluded from the phyto diagnosis.
                        if(action.ActionDescription.IsDiagPhytoExcluded == true)
                            action.HasWarning = DiagnosisInfoLevel.DiagnosticVisitUnvalidated;
                        else
                            action.HasWarning = DiagnosisInfoLevel.DiagnosticVisitUnAchieved;

                        // Fertilizing diagnoses start the tooltip with a localized prefix. Other
                        // categories start from empty, which clears any tooltip left by an earlier
                        // run.
                        if (CurrentDiagnosisCategory == DiagnosisCategory.FertilizingAgents)
                            action.DiagnosisToolTip = ApplicationResources.Instance.GetString("Core.Action.InputActionForm.ActionSupplyWarningToolTip");
                        else
                            action.DiagnosisToolTip = string.Empty;
                        // Messages are appended with no separator. For example, a prefix "P" and
                        // messages "A" and "B" give the tooltip "PAB".
                        if (entityRef.Violations != null)
                        {
                            foreach (var violation in entityRef.Violations)
                            {
                                action.DiagnosisToolTip += violation.Message;
                            }
                        }

                        // Only action-level violations feed the tooltip. Property-level violations
                        // below become field warnings instead.
                        if (entityRef.PropertiesRef != null)
                        {
                            foreach (var propertyRef in entityRef.PropertiesRef)
                            {
                                if (propertyRef.EntityChildRef != null)
                                {
                                    // Each child entity here is a product line of the action. Its
                                    // IdEntity must hold a Guid under "ProdFactId", which is read
                                    // further down.
                                    foreach (var entityChildRef in propertyRef.EntityChildRef)
                                    {
                                        // Permet de connaître s'il n'y a pas de produits en stock. 18/01/2017
                                        if (entityChildRef.PropertiesRef != null)
                                        {
                                            // Recreated for each product that has property
                                            // references, so it only ever holds warnings gathered
                                            // for the current product.
                                            _negativeStockWarnings = new List<string>();
                                            foreach (var childPropertyRef in entityChildRef.PropertiesRef)
                                            {
                                                if (childPropertyRef.Violations != null)
                                                {
                                                    foreach (var violation in childPropertyRef.Violations)
                                                    {
                                                        // Product-level violations are delegated to the
                                                        // helper, which can also add tab indexes through the
                                                        // shared list.
                                                        localBr.Merge(AddWarningOnActionProperties(action, ref selectedIndexLocalList, childPropertyRef, violation));
                                                    }
                                                }
                                                // Support-level references sit one level lower. Each
                                                // must hold a Guid under "ActionSupportProdFactId".
                                                if (!childPropertyRef.EntityChildRef.IsNullOrEmpty())
                                                {
                                                    // Per child property. The first Quantity or
                                                    // SupplyDrenchRatio violation does the one-time
                                                    // setup: it loads supplies, selects the tab, finds
                                                    // supplyIndex and adds the per-plot summary message.
                                                    var needWarningOnLddById = false;
                                                    // Supports are visited in the order OrberBySupport
                                                    // returns for this action. This order decides which
                                                    // violation is the first one to reach the aggregate
                                                    // slots below.
                                                    foreach (var entityChildChildRef in OrberBySupport(childPropertyRef.EntityChildRef, action))
                                                    {
                                                        if (entityChildChildRef.PropertiesRef != null)
                                                        {
                                                            foreach (var propertyChildChildRef in entityChildChildRef.PropertiesRef)
                                                            {
                                                                if (propertyChildChildRef.Violations != null)
                                                                {
                                                                    // Every branch below writes into localBr keyed by
                                                                    // the live entity objects, so the warnings attach to
                                                                    // the same instances the form displays.
                                                                    foreach (var violation in propertyChildChildRef.Violations)
                                                                    {
                                                                        // Gestion de l'ajout des avertissements pour les doses des préparations concernées par le diagnostic Phyto 
                                                                        // Si le diagnostic retourne un message d'erreur, il n'y a pas d'affichage de popin, pas de changement de couleur de l'action
                                                                        // L'affectation de produit se fait depuis la grille des préparations dans le fonnet de saisie de l'action

                                                                        if (violation.ErrorKind == BusinessErrorKindsPV.SupplyDiagnosis.NegativeSupplyStockWarning)
                                                                        {
                                                                            // Stock warnings take their own path keyed by
                                                                            // product and support ids. They never reach the dose
                                                                            // aggregation logic.
                                                                            localBr.Merge(
                                                                                GetNegativeSupplyStockWarningBr(
                                                                                    action,
                                                                                    ref selectedIndexLocalList,
                                                                                    (Guid) entityChildRef.IdEntity["ProdFactId"],
                                                                                    (Guid)entityChildChildRef.IdEntity["ActionSupportProdFactId"],
                                                                                    violation));
                                                                        }
                                                                        else if (propertyChildChildRef.PropertyName == "Quantity" || propertyChildChildRef.PropertyName == "SupplyDrenchRatio")
                                                                        {                                                                            
                                                                            // Maps the diagnosed property to its two targets.
                                                                            // Quantity goes to Ratio on the support and
                                                                            // TotalActionRatio on the supply. SupplyDrenchRatio
                                                                            // goes to SupplyDrenchRatio and
                                                                            // TotalActionSupplyDrenchRatio.
                                                                            var propertyActionSupportName = "Ratio";
                                                                            var propertyActionName = "TotalActionRatio";
                                                                            if (propertyChildChildRef.PropertyName == "SupplyDrenchRatio")
                                                                            {
                                                                                propertyActionSupportName = "SupplyDrenchRatio";
                                                                                propertyActionName = "TotalActionSupplyDrenchRatio";
                                                                            }

                                                                            // Runs once per child property, for the first dose
                                                                            // violation only.
                                                                            if (!needWarningOnLddById)
                                                                            {
                                                                                _hasSupplyWarning = true;
                                                                                needWarningOnLddById = true;
                                                                                // Supply details may not be loaded yet. Loading them
                                                                                // first lets the FindIndex below search
                                                                                // ActionSupplies.
                                                                                if (action.Entity.ActionSupplies == null)
                                                                                {
                                                                                    LoadData(ActionInfoLevels.DetailActionSupply, null, action);
                                                                                }
                                                                                // Guarded so the settings tab index is stored at
                                                                                // most once.
                                                                                if (!selectedIndexLocalList.Contains(1))
                                                                                {
                                                                                    selectedIndexLocalList.Add(1); // Index de l'onglet paramétrage
                                                                                }
                                                                                // Obtention de l'index de la meteiere active billée par rapport à la ME à remonter dans le diag
                                                                                supplyIndex = action.Entity.ActionSupplies.FindIndex(item => item.ProdFactId == (Guid)entityChildRef.IdEntity["ProdFactId"]);
                                                                                if (supplyIndex < 0)
                                                                                {
                                                                                    // Skips only this violation. needWarningOnLddById is
                                                                                    // already true, so later violations on this child
                                                                                    // property keep supplyIndex at -1 and fall out at
                                                                                    // the supplyIndex >= 0 check.
                                                                                    continue;
                                                                                }
                                                                                // Ajout de 2 avertissements si une dose non recalculable est en avertissement approbation et/ou minimale
                                                                                if (ActionSettings.ActionDomainSettings.IsInputByPlotActivated == 1 && action.ActionSupplies[supplyIndex].IsDetailed)
                                                                                {
                                                                                    // A drench ratio warning counts only when the action
                                                                                    // has a positive drench volume per hectare. Quantity
                                                                                    // warnings always count.
                                                                                    if ((propertyChildChildRef.PropertyName == "SupplyDrenchRatio" &&
                                                                                         action.Entity.ActionDescription.DrenchVolumeByHa > 0) ||
                                                                                        propertyChildChildRef.PropertyName == "Quantity") {
                                                                                        // Compares the number of supports the diagnosis
                                                                                        // reports for this product with the number of
                                                                                        // supports on the supply. For example, 3 reported
                                                                                        // out of 3 selects the AllPlot message, while 2 out
                                                                                        // of 3 selects ManyPlot.
                                                                                        if (childPropertyRef.EntityChildRef.Count == action.Entity.ActionSupplies[supplyIndex]
                                                                                                .ActionSupportProdFacts.Count)
																						{
                                                                                            // Any kind other than ApprovalDose uses the
                                                                                            // minimal-dose resource.
                                                                                            var messageResource = violation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.ApprovalDose
                                                                                                                      ? "Engine.Diagnosis.Phyto.Message." + "ActionDiagnosisApprovalDoseAllPlot"
                                                                                                                      : "Engine.Diagnosis.Phyto.Message." + "ActionDiagnosisMinimalDoseAllPlot";

                                                                                            // Attached to the supply aggregate property
                                                                                            // (TotalActionRatio or
                                                                                            // TotalActionSupplyDrenchRatio), not to the
                                                                                            // individual support.
                                                                                            localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations.Add(violation.ErrorKind, BusinessViolationLevel.Warning, messageResource);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            var messageResource = violation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.ApprovalDose
                                                                                                                      ? "Engine.Diagnosis.Phyto.Message." + "ActionDiagnosisApprovalDoseManyPlot"
                                                                                                                      : "Engine.Diagnosis.Phyto.Message." + "ActionDiagnosisMinimalDoseManyPlot";

                                                                                            localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations.Add(violation.ErrorKind, BusinessViolationLevel.Warning, messageResource);
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                            // From here on, every dose violation runs, not only
                                                                            // the first. Each one uses the supplyIndex found for
                                                                            // the current product.
                                                                            if (supplyIndex >= 0)
                                                                            {
                                                                                // Locates the support row by matching SupportId with
                                                                                // the reference's ActionSupportProdFactId. A miss
                                                                                // gives -1 and skips the rest for this violation.
                                                                                var supportSupplyIndex = action.Entity.ActionSupplies[supplyIndex].ActionSupportProdFacts.FindIndex(item => item.SupportId == (Guid) entityChildChildRef.IdEntity["ActionSupportProdFactId"]);
                                                                                if (supportSupplyIndex >= 0)
                                                                                {
                                                                                    var actionSupportSupply = action.Entity.ActionSupplies[supplyIndex].ActionSupportProdFacts[supportSupplyIndex];

                                                                                    // Gives the support row a fresh Guid when it has
                                                                                    // none, before the row is used as a key in localBr
                                                                                    // below.
                                                                                    if (actionSupportSupply.ActionSupportProdFactId.IsNullOrEmpty())
                                                                                    {
                                                                                        actionSupportSupply.ActionSupportProdFactId = Guid.NewGuid();
                                                                                    }
                                                                                    // Gère l'exclusion du calcul de la dose si nécessaire (non valeurisée fichier diag.xml)
                                                                                    if (violation.Arguments.IsNotNullOrEmpty())
                                                                                    {
                                                                                        // On invalide la saisie manuelle de la dose avec avertissement car la doseN n'a pas de comportement particulier (comme le stock ou dose minimale)
                                                                                        // Donc on affiche ni le Message [métériere] OU [métérieres], ni */DetailedPlot*/ et on laisse le comportement d'affichage du calcul du diagnostiqueur
                                                                                        // En mode ME avec [DD] pour Exclusion calcul du diagnostiqueur [Article 2.6. le guide MEA fonctionnel_20180723_1]
                                                                                        if (ActionSettings.ActionDomainSettings.IsInputByPlotActivated == 1 && action.ActionSupplies[supplyIndex].IsCollapsed)
                                                                                        {
                                                                                            // Reorders the diagnosis arguments into the slot
                                                                                            // order the detailed message expects: the arguments
                                                                                            // at 0, 4, 1, 2 and 3 become slots 0 to 4. This
                                                                                            // needs at least five arguments.
                                                                                            replaceProperties[0] = violation.Arguments[0].ToString();
                                                                                            replaceProperties[1] = violation.Arguments[4].ToString();
                                                                                            replaceProperties[2] = violation.Arguments[1].ToString();
                                                                                            replaceProperties[3] = violation.Arguments[2].ToString();
                                                                                            replaceProperties[4] = violation.Arguments[3].ToString();

                                                                                            int errorKind;
                                                                                            string messageResource;
                                                                                            // Anything that is not ApprovalDose is reported as
                                                                                            // MinimalDose here, so the kind stored can differ
                                                                                            // from the kind received.
                                                                                            if (violation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.ApprovalDose)
                                                                                            {
                                                                                                messageResource = "Engine.Diagnosis.Phyto.Message." + "ActionDiagnosisApprovalDoseDetailled";
                                                                                                errorKind = BusinessErrorKindsPV.PhytoDiagnosis.ApprovalDose;
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                messageResource = "Engine.Diagnosis.Phyto.Message." + "ActionDiagnosisMinimalDoseDetailled";
                                                                                                errorKind = BusinessErrorKindsPV.PhytoDiagnosis.MinimalDose;
                                                                                            }

                                                                                            // The detailed warning goes on the individual
                                                                                            // support row, under Ratio or SupplyDrenchRatio,
                                                                                            // with the reordered arguments.
                                                                                            localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef["ActionSupportProdFacts"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex].ActionSupportProdFacts[supportSupplyIndex]].PropertiesRef[propertyActionSupportName].Violations.Add(errorKind, BusinessViolationLevel.Warning, messageResource,replaceProperties);

                                                                                            // The supply aggregate keeps a single warning. The
                                                                                            // first violation seeds it with the diagnosis
                                                                                            // message and arguments.
                                                                                            if (localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations.Count == 0)
                                                                                            {
                                                                                                localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations.Add(errorKind, BusinessViolationLevel.Warning, violation.Message, violation.Arguments);
                                                                                            }
                                                                                            else if (!localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations[0].Arguments.IsNullOrEmpty())
                                                                                            {
                                                                                                // Argument 2 is read as the dose with the invariant
                                                                                                // culture, so the text must use a dot decimal
                                                                                                // separator, for example "1.5".
                                                                                                var brMessageDose = Convert.ToDecimal(violation.Arguments[2].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                                                                                                // Only replaces when the stored warning has more
                                                                                                // than one argument to compare against.
                                                                                                if (localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations[0].Arguments.Count() > 1)
                                                                                                {
                                                                                                    var oldBrMessageDose = Convert.ToDecimal(localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations[0].Arguments[2].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                                                                                                    // The aggregate keeps the strictest dose. For an
                                                                                                    // approval dose, a stored 1.5 is replaced by an
                                                                                                    // incoming 1.2. For a minimal dose, a stored 0.8 is
                                                                                                    // replaced by an incoming 1.0.
                                                                                                    if ((violation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.ApprovalDose && brMessageDose < oldBrMessageDose) ||  // Cas du diag dose d'approbation
                                                                                                        (violation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.MinimalDose && brMessageDose > oldBrMessageDose)) // Cas du diag dose minimale
                                                                                                    {
                                                                                                        // Remove then add keeps exactly one warning at index
                                                                                                        // 0, which later comparisons read.
                                                                                                        localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations.RemoveAt(0);
                                                                                                        localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations.Add(errorKind, BusinessViolationLevel.Warning, violation.Message, violation.Arguments);
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                        // Dans le calcul de l'agrégat par action [Article 3.4. du guide MEA fonctionnel_20180723_2]
                                                                                        else if (localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations.Count > 0)
                                                                                        {
                                                                                            // Collapsed rows and rows without per-plot input
                                                                                            // only update the aggregate. A missing argument list
                                                                                            // counts as dose 0.
                                                                                            var brMessageDose = 0m;
                                                                                            if (violation.Arguments.IsNotNullOrEmpty())
                                                                                            {
                                                                                                brMessageDose = Convert.ToDecimal(violation.Arguments[2].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                                                                                            }
                                                                                            // Likewise 0 when the stored warning has no
                                                                                            // arguments. With both doses at 0, neither
                                                                                            // comparison holds and the stored warning stays.
                                                                                            var oldBrMessageDose = 0m;
                                                                                            if (!localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations[0].Arguments.IsNullOrEmpty())
                                                                                            {
                                                                                                oldBrMessageDose = Convert.ToDecimal(localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations[0].Arguments[2].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                                                                                            }
                                                                                            // Same strictest-dose rule as the per-plot branch:
                                                                                            // the lower approval dose wins and the higher
                                                                                            // minimal dose wins.
                                                                                            if ((brMessageDose < oldBrMessageDose && violation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.ApprovalDose) ||  // Cas du diag dose d'approbation
                                                                                                (brMessageDose > oldBrMessageDose && violation.ErrorKind == BusinessErrorKindsPV.PhytoDiagnosis.MinimalDose)) // Cas du diag dose minimale
                                                                                            {
                                                                                                localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations.RemoveAt(0);
                                                                                                // The replacement is added with the incoming kind
                                                                                                // and message only, without its arguments.
                                                                                                localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations.Add(violation.ErrorKind, BusinessViolationLevel.Warning, violation.Message);
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // With no existing aggregate warning, the first dose
                                                                                            // violation is copied as is, arguments included.
                                                                                            localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations.Add(violation.ErrorKind, BusinessViolationLevel.Warning, violation.Message, violation.Arguments);
                                                                                        }
                                                                                    }
                                                                                    // Cas du LDD supprimé par l'utilisateur , malgré (Violation.ErrorKind == BusinessErrorKindsPV.SupplyDiagnosis.ActionSupplyWithoutDoseWarning)
                                                                                    else if (localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations.FirstOrDefault(item => item.PropertyName == "Quantity" || item.PropertyName == "SupplyDrenchRatio") == null)
                                                                                    {
                                                                                        // Reached when the violation has no arguments and
                                                                                        // the aggregate holds no Quantity or
                                                                                        // SupplyDrenchRatio warning yet.
                                                                                        if (violation.ErrorKind == BusinessErrorKindsPV.SupplyDiagnosis.ActionSupplyWithoutDoseWarning)
                                                                                        {
                                                                                            // Built separately so the same warning can be stored
                                                                                            // for the action even when that action is not the
                                                                                            // one currently shown.
                                                                                            var diagnosisBr = new BusinessResult();

                                                                                            diagnosisBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations.Add(violation);

                                                                                            // Only the current item's warning is raised now.
                                                                                            // Others are only kept in the dictionary.
                                                                                            if (GuidHelper.IsEqual(action.Id, CurrentItems.CurrentItem.Id))
                                                                                            {
                                                                                                localBr.Merge(diagnosisBr);
                                                                                            }

                                                                                            if (_isSupplyDiagnosisActive)
                                                                                            {
                                                                                                // Keeps the first result per action id. Later ones
                                                                                                // for the same action are dropped rather than
                                                                                                // overwriting it.
                                                                                                if (!_dicDiagnosisBrByAction.ContainsKey(action.Entity.Id))
                                                                                                    _dicDiagnosisBrByAction.Add(action.Entity.Id, diagnosisBr);
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // Other argument-less violations go straight onto
                                                                                            // the aggregate property.
                                                                                            localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef[propertyActionName].Violations.Add(violation);
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                        else if (propertyChildChildRef.PropertyName == ActionSupportSupplyView.ActionMineralIntakeDoseNProperty.Name || propertyChildChildRef.PropertyName == ActionSupportSupplyView.ActionOrganicIntakeDoseNProperty.Name)
                                                                        {
                                                                            // Nitrogen intake dose warnings also mark a supply
                                                                            // warning and request the settings tab.
                                                                            _hasSupplyWarning = true;
                                                                            if (!selectedIndexLocalList.Contains(1))
                                                                            {
                                                                                selectedIndexLocalList.Add(1); // Index de l'onglet paramétrage
                                                                            }
                                                                                
                                                                            // Correction 200536. Le DVE doit être chargé pour pouvoir utiliser l'index pour ajouter l'avertissement
                                                                            if(action.Entity.ActionSupplies == null)
                                                                            {
                                                                                // Loads supply details so the index lookups below
                                                                                // can work. Unlike the dose branch, the action
                                                                                // itself is not passed.
                                                                                LoadData(ActionInfoLevels.DetailActionSupply, null, null);
                                                                            }

                                                                            // Same product lookup as the dose branch. A miss
                                                                            // skips this violation only.
                                                                            supplyIndex = action.Entity.ActionSupplies.FindIndex(item => item.ProdFactId == (Guid) entityChildRef.IdEntity["ProdFactId"]);
                                                                            if (supplyIndex < 0)
                                                                            {
                                                                                continue;
                                                                            }
                                                                            // May be -1. It is only used behind the
                                                                            // supportSupplyIndex >= 0 check further down.
                                                                            int supportSupplyIndex = action.Entity.ActionSupplies[supplyIndex].ActionSupportProdFacts.FindIndex(item => item.SupportId == (Guid) entityChildChildRef.IdEntity["ActionSupportProdFactId"]);
                                                                            // Gère l'exclusion du calcul de la dose si nécessaire (non valeurisée fichier diag.xml)
                                                                            if (!localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef["ActionIntakeDoseN"].Violations.Any())
                                                                            {
                                                                                BusinessViolation businessNewViolation;
                                                                                string message;
                                                                                // Chooses a localized prefix from the action status:
                                                                                // 4 uses the Advised key, 0 uses no prefix, 2 uses
                                                                                // the Planned keys and any other value uses the
                                                                                // Realized keys.
                                                                                if (action.Entity.ActionDescription.ActionStatusId == 4) // Conseil
                                                                                {
                                                                                    message = ApplicationResources.Instance.GetString("Engine.Diagnosis.Fertilizing.Message." + "PrefixeIntakeDoseNWarning_ActionStatusAdvised");
                                                                                }
                                                                                else if (action.Entity.ActionDescription.ActionStatusId == 0) 
                                                                                {
                                                                                    message = string.Empty;
                                                                                }
                                                                                else
                                                                                {
                                                                                    var status = action.Entity.ActionDescription.ActionStatusId == 2
                                                                                           ? "Planned"
                                                                                           : "Realized";
                                                                                    // Looks through all support references of this
                                                                                    // product for a corrected-dose warning. For example,
                                                                                    // if one of three supports carries
                                                                                    // IntakeDoseWarningWithCorrectedDose, the
                                                                                    // _CorrectedDose variant of the prefix is used.
                                                                                    if (childPropertyRef.EntityChildRef
                                                                                            .Where(e => e.PropertiesRef != null).SelectMany(e => e.PropertiesRef)
                                                                                            .Where(p => p.Violations != null).SelectMany(p => p.Violations)
                                                                                            .Any(v => v.ErrorKind == BusinessErrorKindsPV.FertiDiagnosis.IntakeDoseWarningWithCorrectedDose))
                                                                                    {
                                                                                        message = ApplicationResources.Instance.GetString("Engine.Diagnosis.Fertilizing.Message." +
                                                                                              "PrefixeIntakeDoseNWarning_ActionStatus" + status + "_CorrectedDose");
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        message = ApplicationResources.Instance.GetString("Engine.Diagnosis.Fertilizing.Message." +
                                                                                              "PrefixeIntakeDoseNWarning_ActionStatus" + status);
                                                                                    }
                                                                                }

                                                                                // Copies the diagnosis violation but retargets it to
                                                                                // the ActionIntakeDoseN property so it binds to the
                                                                                // supply's nitrogen field.
                                                                                businessNewViolation = new BusinessViolation(violation.ErrorKind, violation.IdResource, violation.EntityRefKey, "ActionIntakeDoseN", violation.Level, violation.ResourceType, violation.Arguments);
                                                                                // With status 0 the prefix is empty, so the message
                                                                                // starts with the line break.
                                                                                businessNewViolation.Message = message + "\r\n" + businessNewViolation.Message;
                                                                                localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef["ActionIntakeDoseN"].Violations.Add(businessNewViolation);
                                                                            }
                                                                            else
                                                                            {
                                                                                // Later nitrogen violations for the same product are
                                                                                // appended to the first one's message on a new line,
                                                                                // so the warning count stays at one.
                                                                                localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef["ActionIntakeDoseN"].Violations[0].Message += "\r\n" + violation.Message;
                                                                            }
                                                                            // Ajout de l'avertissement si et seulement si il n'existe pas une action pour cette métériere active mais que la lasure a au moins une métériere active
                                                                            if (supportSupplyIndex >= 0 && ActionSettings.ActionDomainSettings.IsInputByPlotActivated == 1 && action.ActionSupplies[supplyIndex].IsCollapsed)
                                                                            {
                                                                                // Ensures the support row has an id before it serves
                                                                                // as a key in localBr.
                                                                                if (action.Entity.ActionSupplies[supplyIndex].ActionSupportProdFacts[supportSupplyIndex].ActionSupportProdFactId.IsNullOrEmpty())
                                                                                {
                                                                                    action.Entity.ActionSupplies[supplyIndex].ActionSupportProdFacts[supportSupplyIndex].ActionSupportProdFactId = Guid.NewGuid();
                                                                                }

                                                                                // Stored under CustomActionIntakeDoseN on the
                                                                                // support row, alongside the aggregate message built
                                                                                // above.
                                                                                localBr.EntitiesRef[action.Entity].PropertiesRef["ActionSupplies"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex]].PropertiesRef["ActionSupportProdFacts"].EntityChildRef[action.Entity.ActionSupplies[supplyIndex].ActionSupportProdFacts[supportSupplyIndex]].PropertiesRef["CustomActionIntakeDoseN"].Violations.Add(violation);
                                                                            }
                                                                        }
                                                                    }

                                                                }
                                                        }
                                                    }
                                                }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }

                // The dispatcher path defers the UI work. The tab change is posted at Send
                // priority and then posts the raise at Input priority, so the tab is switched
                // before the warnings are shown.
                if (_useDiagnosisDispatcher)
                {
                    // The lambda captures localBr and the index list. Both are still read after
                    // this method has returned.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
                        {
                            // Selection de l'onglet du caption panel
                            if (changeSelectedIndex && selectedIndexLocalList.IsNotNullOrEmpty())
                            {
                                // Tab 1 wins over any other requested tab.
                                if (selectedIndexLocalList.Contains(1))
                                {
                                    CurrentTabControlIndex = 1;
                                }
                                else
                                {
                                    CurrentTabControlIndex = selectedIndexLocalList[0];
                                }
                            }
                            // Posted from inside the first callback, so it always runs after the
                            // tab selection.
                            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() => ThrowBusinessResult(localBr)), System.Windows.Threading.DispatcherPriority.Input);
                        }
                        ), System.Windows.Threading.DispatcherPriority.Send);
                }
                else
                {
                    // Selection de l'onglet du caption panel
                    if (selectedIndexLocalList.IsNotNullOrEmpty())
                    {
                        // Here a tab is chosen whenever one was requested. changeSelectedIndex
                        // only decides whether tab 1 takes precedence over the first requested
                        // index.
                        if (changeSelectedIndex && selectedIndexLocalList.Contains(1))
                        {
                            CurrentTabControlIndex = 1;
                        }
                        else
                        {
                            CurrentTabControlIndex = selectedIndexLocalList[0];
                        }
                    }
                    // Déplier le caption panel si fermé [Mantis 200085], mais pas si onglet stocks ouvert [Mantis 200299]
                    if (!IsSlaveExpanded && !States.IsActive(Lanlavik.PV.Common.CommonStates.UIModaleFormState))
                    {
                        // The panel is expanded unless the modal form state is active.
                        IsSlaveExpanded = true;
                    }
                    // Started just before the raise so the warnings are reported immediately.
                    BeginAggregateBusinessResult(AggregateBusinessResultMode.NotifyImmediatly);
                    ThrowBusinessResult(localBr);
                }
            }
            // Also runs when there were no warnings. The list is re-sorted only outside an edit,
            // using the HasWarning values set above.
            if (SortByDiagnosisColumn && !CurrentItems.IsEditing)
            {
                AddSort();
            }
            // Only the fertilizing category refreshes its summary after the warnings are applied.
            if (CurrentDiagnosisCategory == DiagnosisCategory.FertilizingAgents)
            {
                UpdateDiagSummary(CurrentDiagnosisCategory);
            }
            // Restored on every path that reaches the end, including the one with no warnings.
            NeedSave = true;
        }
    }
}
