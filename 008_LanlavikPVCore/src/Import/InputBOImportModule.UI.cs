/*
 * Responds to edits in an import-parameters form. Choosing an import format presets the file's
 * separators, encoding and date layout, and turns scheduling on or off. Changing a concept is
 * refused while its variables table holds data; once the change is accepted, the concept key is
 * cleared, the lookups are refreshed and the associations are reset. A new concept key re-checks
 * every variable against the reloaded variable lookup. Picking a variable copies its lookup
 * details into the current row, and LookupInitializeEvents attaches the Initialize handlers that
 * feed these lookups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Core.Export;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import
{
    public partial class InputBOImportModule 
        : PVModule<ImportParameters, WizardImport.ImportParametersView>

    {
        /// <summary>
        /// Only the value 3 and moves away from 3 touch IEFormat; a switch such as 1 to 2 leaves
        /// the user's format settings as they are and only turns scheduling back on.
        /// </summary>
        void FormatIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ImportParameters, WizardImport.IEParametersBaseView<ImportParameters>, int?> e)
        {
            if(e.CurrentValue == 3)
            {
                // BeginEdit is called only when no edit is open yet, so the four format fields can
                // be written without starting a second edit.
                if (e.EntityView.IEFormat.EditState == EditState.None)
                {
                    e.EntityView.IEFormat.BeginEdit();
                }
                e.EntityView.IEFormat.ColumnSep = ColumnSeparator.Caret;
                e.EntityView.IEFormat.DecimalSep = DecimalSeparator.Dot;
                e.EntityView.IEFormat.CharSys = CharSystem.UTF8;
                e.EntityView.IEFormat.FileFormatDate = FormatDate.MMddyyyy;

                // Format 3 also disables scheduling and automatic launch for the current
                // parameters.
                CurrentItems.CurrentItem.IsSchedulable = false;
                e.EntityView.IsAutoLaunch = false;

                // If the planning tab is shown (its right is not None) and selected (index 3),
                // selection goes back to the first tab, since IsSchedulable was just cleared.
                if(CurrentItems.CurrentItem.BOPlanificationTabItemRightType != Rights.RightType.None && CurrentTabControlIndex == 3)
                {
                    CurrentTabControlIndex = 0;
                }
            }
            else
            {
                CurrentItems.CurrentItem.IsSchedulable = true;
                // Leaving 3 puts back the tab, comma, Unicode and ddMMyyyy defaults.
                if(e.OldValue == 3)
                {
                    if (e.EntityView.IEFormat.EditState == EditState.None)
                    {
                        e.EntityView.IEFormat.BeginEdit();
                    }
                    e.EntityView.IEFormat.ColumnSep = ColumnSeparator.Tab;
                    e.EntityView.IEFormat.DecimalSep = DecimalSeparator.Coma;
                    e.EntityView.IEFormat.CharSys = CharSystem.Unicode;
                    e.EntityView.IEFormat.FileFormatDate = FormatDate.ddMMyyyy;
                }
            }
        }

        /// <summary>
        /// Cancels the concept change if the variables table validates under the invariant culture,
        /// has at least one row, and its first row has a column name or a PV variable id. Only the
        /// first row is checked, so a table whose first row is empty but whose second row is filled
        /// still allows the change.
        /// </summary>
        void ConceptIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ImportConcept, ImportConceptView, int> e)
        {
            
            if (CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.Validate(CultureInfo.InvariantCulture)
                &&
                CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.Count>0
                && CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables[0] != null
                && (!string.IsNullOrEmpty(CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables[0].ColumnName) ||
                    !CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables[0].VariablePVId.IsNullOrEmpty()))
            {
                e.CancelValue = true;
                Lanlavik.Windows.DialogBox.ShowMessage("Core.Import.Message.DataInVariablesTable", MessageBoxButton.OK);
            }
        }
        
        void ConceptIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ImportConcept, ImportConceptView, int> e)
        {
            // The concept entity is put into edit mode first so that Concept and ConceptKeyId can
            // be assigned.
            if (e.EntityView.EditState == EditState.None)
            {
                e.EntityView.BeginEdit();
            }

            //cast direct car le type du concept ne peux pas être changer, il est seulement représenter différament dans l'enum dans l'application
            
            e.EntityView.Concept = (Concept)e.CurrentValue;                  
            // The key is cleared and must be picked again for the new concept.
            e.EntityView.ConceptKeyId = Guid.Empty;

            // Both lookup providers are invalidated so their lists are rebuilt for the new
            // concept.
            InstanceFor<LookupConceptKeyDataProvider>(LookupConceptKeyDataProvider.ContextDescription).Invalidate();
            InstanceFor<LookupIEVariableDataProvider>(LookupIEVariableDataProvider.Description).Invalidate();

            // Recommendations on the IEAssociations for these concept ids are cleared before the
            // associated concept is updated.
            HashSet<int> conceptsToReset = new HashSet<int>() { 2, 30, 34, 35, 36, 37, 103, 51, 48, 28, 26 };

            ClearConceptsRecos(CurrentItems.CurrentItem.IEAssociations, conceptsToReset);
            UpdateAssociatedConcept(CurrentItems.CurrentItem.IEAssociations);
        }

        /// <summary>
        /// The VariableConceptId handler is detached while the rows are rewritten, so the
        /// assignments below do not run VariableConceptIdProperty_Changed for each row. The lookup
        /// cache is cleared before reloading so the reloaded list reflects the new key.
        /// </summary>
        void ConceptKeyIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ImportConcept, ImportConceptView, Guid> e)
        {
            ImportVariableView.VariableConceptIdProperty.Changed -= VariableConceptIdProperty_Changed;
            InstanceFor<LookupIEVariableDataProvider>(LookupIEVariableDataProvider.Description).ClearCache();
            var variables = LoadLookupVariables();

            if (e.EntityView.ImportVariables.EditState == EditState.None)
            {
                e.EntityView.ImportVariables.BeginEdit();
            }

            foreach (var variable in e.EntityView.ImportVariables)
            {
                // Rows whose concept differs from the current concept are kept only if their key
                // is still in the reloaded list; rows of the current concept, or rows with no key,
                // only get their naming and required flags refreshed.
                if (variable.Concept != CurrentItems.CurrentItem.ImportConcepts.CurrentItem.Concept && variable.VariableConceptId != null)
                {
                    if (!variables.Any((item) => variable.VariableConceptId.Match(item)))
                    {
                        variable.BeginEdit();
                        variable.VariablePVId = Guid.Empty;
                        variable.IsRequired = false;
                        variable.IsNaming = false;
                        // The rebuilt key uses the id that was just set to Guid.Empty, concept 0
                        // and no variable concept.
                        variable.VariableConceptId = EntityKey.Create(new LookupIEVariable() { Id = variable.VariablePVId, ConceptId = 0, VariableConceptId = null });
                    }
                    else
                    {
                        UpdateNamingRequiredVariable(variables, variable);
                    }
                }
                else
                {
                    UpdateNamingRequiredVariable(variables, variable);
                }
            }
            // Reattached here so later edits by the user trigger it again.
            ImportVariableView.VariableConceptIdProperty.Changed += VariableConceptIdProperty_Changed;
        }

        /// <summary>
        /// Works on the current variable of the current concept, not on e.EntityView. Unit and
        /// association are cleared on every change. A null key also clears VariablePVId. A key that
        /// does not resolve leaves VariablePVId unchanged.
        /// </summary>
        void VariableConceptIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ImportVariable, ImportVariableView, EntityKey> e)
        { 
            CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem.UnitId = Guid.Empty;
            CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem.IsAssociated = false;
            LookupIEVariable lookupVariable;
            if (e.CurrentValue != null)
            {
                lookupVariable = InstanceFor<LookupIEVariableDataProvider>(LookupIEVariableDataProvider.Description).KeyToEntity(e.CurrentValue);                
            }
            else
            {
                lookupVariable = null;
                CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem.VariablePVId = Guid.Empty; 
            }
            if(lookupVariable != null)
            {
                CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem.VariablePVId = lookupVariable.Id;
                CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem.Concept = (Concept)lookupVariable.ConceptId;
                CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem.IsRequired = lookupVariable.IsRequired;
                CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem.IsNaming = lookupVariable.IsNaming;
                // VAR_MAPOBJECT forces the column name "Shape"; for any other variable the column
                // is cleared only when the previous variable was VAR_MAPOBJECT, so a user-typed
                // column name survives other switches.
                if(lookupVariable.Code == "VAR_MAPOBJECT")
                {
                    CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem.ColumnName = "Shape";
                }else
                {
                    if(e.OldValue != null)
                    {
                        var oldLookupVariable = InstanceFor<LookupIEVariableDataProvider>(LookupIEVariableDataProvider.Description).KeyToEntity(e.OldValue);  
                        if(oldLookupVariable != null && oldLookupVariable.Code == "VAR_MAPOBJECT")
                        {
                            CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem.ColumnName = string.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attaches eight Initialize handlers. Six of them go to InputBOImportModule_Initialize,
        /// while transport kind and associable concept use their own handlers. Each call adds
        /// another subscription to every event.
        /// </summary>
        void LookupInitializeEvents()
        {
            LookupIEFormatModule.LookupEvents[IEParametersBaseView<ImportParameters>.FormatIdProperty].Initialize += InputBOImportModule_Initialize;
            LookupConceptModule.LookupEvents[ImportConceptView.ConceptIdProperty].Initialize += InputBOImportModule_Initialize;
            LookupConceptKeyModule.LookupEvents[ImportConceptView.ConceptKeyIdProperty].Initialize += InputBOImportModule_Initialize;
            LookupIEVariableModule.LookupEvents[ImportVariableView.VariableConceptIdProperty].Initialize += InputBOImportModule_Initialize;
            LookupUnitModule.LookupEvents[ImportVariableView.UnitIdProperty].Initialize += InputBOImportModule_Initialize;
            LookupCompanyLaborModule.LookupEvents[IESettingsView.LaunchingThirdIdProperty]. Initialize += InputBOImportModule_Initialize;
            LookupTransportKindModule.LookupEvents[IESettingsView.TransportKindIdProperty].Initialize += WizardExportModule_Initialize;
            LookupAssociableConceptModule.LookupEvents[ImportParametersView.AssociatedConceptIdProperty].Initialize += AssociableConceptLookup_Initialize;

            InitLookupAsso();
        }
    }
}
