/*
 * Part of the module that edits import parameters. Two commands move the selected import variables
 * one column earlier or later. Each move swaps ColumnNumber with the single variable already in
 * the target slot, then the list is re-sorted by ColumnNumber. A launch command saves any pending
 * edits through the import service before starting an import task and reports the outcome in a
 * dialog. The FTP password property encrypts on write and decrypts on read against the current
 * item's transport settings, and a helper compares supply business ids.
 */
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Reflection;
using Lanlavik.PV.Contracts.Core.Import;

namespace Lanlavik.PV.Core.Import
{
    /// <summary>
    /// Module de gestion des paramètres d'importation des BO d'entrée
    /// </summary>
    public partial class InputBOImportModule : PVModule<ImportParameters, WizardImport.ImportParametersView>
    {
        #region VARIABLE_IMPORT_COMMANDS

        /// <summary>Augmenter le positionnement de la variable d'import sélectionnée</summary>
        public static readonly ViewCommandProperty<InputBOImportModule> IncreaseImportVariableCommandProperty
            = new ViewCommandProperty<InputBOImportModule>(nameof(IncreaseImportVariableCommand), IncreaseImportVariableCommandProperty_Execute,
                IncreaseImportVariableCommandProperty_CanExecute);

        /// <summary>
        /// Enabled only when a current import item exists and the variable list's current position
        /// is above 0, so the first row in view order cannot move earlier; CurrentPosition is the
        /// view index, not ColumnNumber.
        /// </summary>
        private static void IncreaseImportVariableCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputBOImportModule> e)
        {
            if (e.EntityView.CurrentItems.CurrentItem != null)
            {
                if (e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables != null
                    && e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentPosition > 0)
                {
                    e.CanExecute = true;
                }
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Moves each selected variable one column earlier by decrementing its ColumnNumber and
        /// pushing the variable that held that number one column later, so the two swap places.
        /// </summary>
        private static void IncreaseImportVariableCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputBOImportModule> e)
        {
            // The module's current item, then its current concept, then that concept's variable
            // list; every later step works on this one list.
            ListView<ImportVariableView> importVariables = e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables;

            // Confirmer les modifications en cours sur l'élément
            if (importVariables != null && importVariables.CurrentItem.IsEditing)
            {
                // An item still being edited is committed first, so its current values take part
                // in the reordering; if validation fails, the command stops and changes nothing.
                if (importVariables.CurrentItem.Validate(System.Globalization.CultureInfo.CurrentCulture))
                {
                    importVariables.CurrentItem.EndEdit();
                }
                else
                {
                    return;
                }
            }

            // Ascending order lets a contiguous block move as one; with 3 and 4 selected, 3 goes
            // to 2 (old 2 goes to 3), then 4 goes to 3 and that displaced variable goes on to 4.
            List<ImportVariableView> listImportVariable = importVariables.SelectedItems.OrderBy(importVariable => importVariable.ColumnNumber).ToList();

            // Si aucun élément n'est sélectionné -> on prend l'élément courant
            if (e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.SelectedItems.Count == 0
                && e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem != null)
            {
                // With no explicit selection, only the current row is moved.
                listImportVariable = new List<ImportVariableView>() { e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem };
            }

            // parcourir les variables à augmenter leur ordre dans la liste d'export de l'import
            foreach (ImportVariableView importVariableView in listImportVariable)
            {
                // Column 0 is the lowest slot, so a variable already there is skipped rather than
                // given a negative number.
                if (importVariableView.ColumnNumber > 0)
                {
                    importVariableView.BeginEdit();
                    // Example: ColumnNumber 5 becomes 4, and 4 is captured below to find the
                    // variable that must move to 5.
                    importVariableView.ColumnNumber = importVariableView.ColumnNumber - 1;
                    int? itemInScreenOrder = importVariableView.ColumnNumber;
                    importVariableView.EndEdit();

                    // Looks up the other variable now sharing the new column number, identified by
                    // a different VariablePVId.
                    IEnumerable<ImportVariableView> variablesWithSameScreenOrder = e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables
                                                                                      .Where(variable => variable.ColumnNumber == itemInScreenOrder && variable.VariablePVId != importVariableView.VariablePVId);

                    // A swap happens only when exactly one other variable holds the target number;
                    // with none or several, the loop stops and later selected variables stay where
                    // they are, while earlier moves remain.
                    if (variablesWithSameScreenOrder.Count() == 1)
                    {
                        ImportVariableView otherVariable = variablesWithSameScreenOrder.First();
                        otherVariable.BeginEdit();
                        otherVariable.ColumnNumber = otherVariable.ColumnNumber + 1;
                        otherVariable.EndEdit();
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Sorting by ColumnNumber ascending is added once, and Refresh then re-applies it so
            // the rows show the new order.
            SortDescription colNumberSortDescription = new SortDescription(nameof(ImportVariableView.ColumnNumber), ListSortDirection.Ascending);
            if (!e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.SortDescriptions.Contains(colNumberSortDescription))
            {
                e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.SortDescriptions.Add(colNumberSortDescription);
            }
            e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.Refresh();
        }

        /// <summary>Diminuer le positionnement de la variable d'import sélectionnée</summary>
        public static readonly ViewCommandProperty<InputBOImportModule> DecreaseImportVariableCommandProperty
            = new ViewCommandProperty<InputBOImportModule>(nameof(DecreaseImportVariableCommand), DecreaseImportVariableCommandProperty_Execute,
                DecreaseImportVariableCommandProperty_CanExecute);

        /// <summary>
        /// Declares the property path this command depends on: the IsSelected flag of any variable
        /// in the current concept's list.
        /// </summary>
        [DependOn(nameof(CurrentItems) + ".CurrentItem.ImportConcepts.CurrentItem.ImportVariables[AnyItems].IsSelected")]
        public ViewCommand DecreaseImportVariableCommand
        {
            get
            {
                return GetValue(DecreaseImportVariableCommandProperty);
            }
        }

        /// <summary>
        /// Disabled when the list or its current item is missing, or when the current position is
        /// the last row (Count - 1); otherwise enabled. Nothing is set when no import item is
        /// current.
        /// </summary>
        private static void DecreaseImportVariableCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputBOImportModule> e)
        {
            if (e.EntityView.CurrentItems.CurrentItem != null)
            {
                if (e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables == null || e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem == null || e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentPosition == e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.Count - 1)
                {
                    e.CanExecute = false;
                }
                else
                {
                    e.CanExecute = true;
                }
            }
        }

        /// <summary>
        /// Mirror of the increase command: moves selected variables one column later by
        /// incrementing ColumnNumber and decrementing the variable that held the target number.
        /// </summary>
        private static void DecreaseImportVariableCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputBOImportModule> e)
        {
            // The current item is validated and committed with EndEdit before reordering; an
            // invalid item ends the command.
            ListView<ImportVariableView> importVariables = e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables;

            // Confirmer les modifications en cours sur l'élément
            if (importVariables.CurrentItem.Validate(System.Globalization.CultureInfo.CurrentCulture))
            {
                importVariables.CurrentItem.EndEdit();
            }
            else
            {
                return;
            }

            // Descending order is the counterpart of the ascending order used for moving earlier,
            // so a selected block moves later as one, starting from its highest column.
            List<ImportVariableView> listImportVariable = importVariables.SelectedItems.OrderByDescending(importVariable => importVariable.ColumnNumber).ToList();

            if (e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.SelectedItems.Count == 0
                && e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem != null)
            {
                listImportVariable = new List<ImportVariableView>() { e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.CurrentItem };
            }

            foreach (ImportVariableView importVariableView in listImportVariable)
            {
                // The upper bound is Count - 1, so with 6 variables a variable at column 5 is
                // skipped and one at 4 may move to 5.
                if (importVariableView.ColumnNumber < e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.Count - 1)
                {
                    importVariableView.BeginEdit();
                    importVariableView.ColumnNumber = importVariableView.ColumnNumber + 1;
                    int? itemInScreenOrder = importVariableView.ColumnNumber;
                    importVariableView.EndEdit();

                    // Finds the single other variable that now shares the incremented column
                    // number, so it can take the vacated slot.
                    IEnumerable<ImportVariableView> variablesWithSameScreenOrder = e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables
                                                                                      .Where(variable => variable.ColumnNumber == itemInScreenOrder && variable.VariablePVId != importVariableView.VariablePVId);

                    // As with moving earlier, a target slot held by zero or several other
                    // variables ends the loop.
                    if (variablesWithSameScreenOrder.Count() == 1)
                    {
                        ImportVariableView otherVariable = variablesWithSameScreenOrder.First();
                        otherVariable.BeginEdit();
                        otherVariable.ColumnNumber = otherVariable.ColumnNumber - 1;

                        otherVariable.EndEdit();
                        // Sorting and refresh happen here after each swap, so the view reflects
                        // every individual move.
                        SortDescription colNumberSortDescription = new SortDescription(nameof(ImportVariableView.ColumnNumber), ListSortDirection.Ascending);

                        if (!e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.SortDescriptions.Contains(colNumberSortDescription))
                        {
                            e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.SortDescriptions.Add(colNumberSortDescription);
                        }
                        e.EntityView.CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.Refresh();
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        #endregion VARIABLE_IMPORT_COMMANDS

        /// <summary>Commande de lancement d'une tâche d'import</summary>
        public static readonly ViewCommandProperty<InputBOImportModule> LaunchImportCommandProperty
            = new ViewCommandProperty<InputBOImportModule>(nameof(LaunchImportCommand), LaunchImportCommandProperty_Execute,
                LaunchImportCommandProperty_CanExecute);

        /// <summary>
        /// Declares the property paths this command depends on: the current position, the current
        /// item's IsAutoLaunch, and selection of any import item.
        /// </summary>
        [DependOn(nameof(CurrentItems) + ".CurrentPosition")]
        [DependOn(nameof(CurrentItems) + ".CurrentItem.IsAutoLaunch")]
        [DependOn(nameof(CurrentItems) + "[AnyItems].IsSelected")]
        public ViewCommand LaunchImportCommand
        {
            get
            {
                return GetValue(LaunchImportCommandProperty);
            }
        }

        /// <summary>
        /// Starts enabled and switches off only when one of the conditions below fails.
        /// </summary>
        private static void LaunchImportCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputBOImportModule> e)
        {
            // Activer le bouton permettant de lancer la tâche d'import que si le paramétrage s'y prête
            e.CanExecute = true;

            // Requires exactly one selected import and a current item. IsAutoLaunch blocks only
            // when explicitly false; null or true leaves the command enabled.
            if (e.EntityView.CurrentItems.SelectedItems.Count != 1 || e.EntityView.CurrentItems.CurrentItem == null
                || (e.EntityView.CurrentItems.CurrentItem.IsAutoLaunch.HasValue && !e.EntityView.CurrentItems.CurrentItem.IsAutoLaunch.Value))
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Permet de lancer la tâche d'import
        /// </summary>
        private static void LaunchImportCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputBOImportModule> e)
        {
            // If the current item is edited, we must save it before launching the import.
            var businessResult = new BusinessResult();

            // Starts empty and receives the Value of whichever launch result is produced below.
            Guid importIDTemp = Guid.Empty;

            // lancer l'import
            if (e.EntityView.CurrentItems.CurrentItem.EditState != EditState.None)
            {
                //Validate the InputParameter
                if (!e.EntityView.CurrentItems.CurrentItem.Validate(System.Globalization.CultureInfo.CurrentCulture))
                {
                    // An invalid item neither saves nor launches, and no dialog is shown.
                    return;
                }

                // Sauvegarder les modifications en cours
                businessResult.Merge(ServiceProviderHelper<IInputBOImportService>.Instance.SaveImportParameters(e.EntityView.CurrentItems.CurrentItem.Entity));
                // The launch call is reached only if CheckBusinessResult accepts the save result;
                // otherwise businessResult keeps the save violations for the dialog below.
                if (e.EntityView.CheckBusinessResult(businessResult))
                {
                    // The launch result is merged into the same BusinessResult as the save, so one
                    // success check covers both calls.
                    var launchResult = ServiceProviderHelper<IInputBOImportService>.Instance.LaunchImport(e.EntityView.CurrentItems.CurrentItem.Entity);
                    importIDTemp = launchResult.Value;
                    businessResult.Merge(launchResult);
                }
            }
            else
            {
                // An item with no pending edits is launched directly, without validation or save.
                var launchResult = ServiceProviderHelper<IInputBOImportService>.Instance.LaunchImport(e.EntityView.CurrentItems.CurrentItem.Entity);
                importIDTemp = launchResult.Value;
                businessResult.Merge(launchResult);
            }

            // IsSuccess reflects the merged save and launch results.
            if (businessResult.IsSuccess)
            {
                DialogBox.ShowInformation("Core.Import.Message.TaskHasBeenLaunched", MessageBoxButton.OK);
            }
            else
            {
                // Only the first violation's message is shown.
                DialogBox.ShowInformation(businessResult.Violations[0].Message, MessageBoxButton.OK);
            }
        }

        /// <summary>Commande permettant de tester la connexion <see cref="ViewCommandProperty{T}"/></summary>
        public static readonly ViewCommandProperty<InputBOImportModule> TestConnectionCommandProperty
            = new ViewCommandProperty<InputBOImportModule>(nameof(TestConnectionCommand), TestConnectionCommandProperty_Execute);

        /// <summary>
        /// Commande permettant de valoriser les propriétés configurables par rapport au modèle souhaité <see cref="ViewCommandProperty{T}"/>
        /// </summary>
        public static readonly ViewCommandProperty<InputBOImportModule> UseModelFileCommandProperty
            = new ViewCommandProperty<InputBOImportModule>(nameof(UseModelFileCommand), UseModelFileCommandProperty_Execute);

        /// <summary>Mot de passe d'accès au dossier FTP</summary>
        public static readonly ViewValueProperty<InputBOImportModule, string> FTPPasswordProperty = new ViewValueProperty<InputBOImportModule, string>(nameof(FTPPassword), ViewPropertyOptions.Default);

        /// <summary>Gets or sets le mot de passe d'accès au dossier FTP</summary>
        /// <value>Mot de passe d'accès au dossier FTP</value>
        public string FTPPassword
        {
            get
            {
                // Reads the stored encrypted password and decrypts it. When TransportKindId equals
                // 2, the FTP transport parameters are used, otherwise the SFTP ones; the value
                // kept by SetValue is not read here.
                if (this.CurrentItems.CurrentItem.IESettings.TransportKindId == 2)
                {
                    return new AESEncodingHelper().DecryptString(this.CurrentItems.CurrentItem.IESettings.FTPTransportParameters.Password);
                }
                else
                {
                    return new AESEncodingHelper().DecryptString(this.CurrentItems.CurrentItem.IESettings.SFTPTransportParameters.Password);
                }
            }

            set
            {
                // The plain value is kept in the view property, and the encrypted form is written
                // to the entity's settings, chosen by the same TransportKindId test as the getter.
                SetValue(FTPPasswordProperty, value);
                if (this.CurrentItems.CurrentItem.IESettings.TransportKindId == 2)
                {
                    this.CurrentItems.CurrentItem.Entity.IESettings.FTPTransportParameters.Password = new AESEncodingHelper().EncryptToString(value);
                }
                else
                {
                    this.CurrentItems.CurrentItem.Entity.IESettings.SFTPTransportParameters.Password = new AESEncodingHelper().EncryptToString(value);
                }
            }
        }

        /// <summary>
        /// True only when the item has a BusinessId and it differs from that of the current supply
        /// recognition of the current item's associations; a null BusinessId gives false.
        /// </summary>
        private bool HasOtherBusinessIdThanCurrentSupply(SupplyRecognitionView item)
        {
            if (item.BusinessId != null && item.BusinessId != CurrentItems.CurrentItem.IEAssociations.RecoSupplies.CurrentItem.BusinessId)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
