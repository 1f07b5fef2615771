/*
 * Drives the screen that edits printing documents and their ordered list of reports. It loads the
 * lookups and the documents, validates and saves the current document, and keeps report orders
 * consistent. The constructor wires all behavior by subscribing handlers to manager, report row,
 * lookup and footer notifier events. Every handler works on the module's CurrentItems, whose
 * CurrentItem is the document being edited and whose Reports list holds that document's report
 * rows. The report lookup, filled by LoadData and reloaded by AddReport, is where
 * IdProperty_Changed reads a report's Version and PrintingDataKind to copy onto the row. Static
 * command properties move the selected reports up or down by swapping Order values, and import or
 * export documents; a successful import reloads everything through LoadData.
 */
#region Imports

using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Printing.Document.InputDocument;
using Lanlavik.PV.Core.Printing.Report;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

#endregion // Imports

namespace Lanlavik.PV.Core.Printing.Document
{
    /// <summary>
    /// Module in item save mode over Document entities shown through DocumentView; the handlers
    /// share its CurrentItems and DeletedEntities state.
    /// </summary>
    public class InputDocumentModule : PVModule<Common.Printing.Document.Document, InputDocument.DocumentView>
    {
        #region Constructeur

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="InputDocumentModule"/>.
        /// </summary>
        public InputDocumentModule()
            : base(UIListModuleOptions.ItemSaveMode)
        {
            //Le message de suppression des sélections dépend de l'existance des rapports dans la source des données
            Manager.PreviewCommandCanExecute += this.Manager_PreviewCommandCanExecute;

            //Enregistrement de la sauvegarde
            Manager.SaveExecuted += this.Manager_SaveExecuted;

            //Gestion de l'evenement liés au lookup rapport
            ReportView.IdProperty.Changed += this.IdProperty_Changed;
            // Both creating a report row and deleting one set Order values, which the move
            // commands below compare against the row count.
            ReportView.ReportViewInstance.SetDefaultValues += this.ReportViewInstance_SetDefaultValues;
            ReportView.ReportViewInstance.Delete += this.ReportViewInstance_Delete;
            // The report lookup receives the ids of the reports the current document already uses,
            // apart from the row being edited.
            LookupEvents[ReportView.IdProperty].Initialize += this.LookupEventsManager_Initialize;

            // DocumentDescription est éditable via la grille de sélection ou le lookup : il faut détecter le PrintKind
            CurrentItemsProperty.DeleteRequestMessage += this.CurrentItemsProperty_DeleteRequestMessage1;
            // The computed right lookup is filtered by the current document's kind.
            LookupEvents[DocumentDescriptionView.ComputedRightIdProperty].Initialize += this.LookupComputedRightModule_Initialize;

            // Notification du footer d'ajout de report
            this.InstanceFor<UINotifier<ReportFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.ReportFooterNotifierDescription).Notified +=this.UINotifier_Notified;

            // Validation précise
            InputDocument.DocumentView.DocumentViewInstance.Validating += this.DocumentViewInstance_Validating;
        }
        #endregion // Constructeurs

        #region Method

        /// <summary>
        /// Détéctions des règles de gestion sur la validité des valeurs de saisie des données sur une instance.
        /// </summary>
        private void DocumentViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Printing.Document.Document, InputDocument.DocumentView> e)
        {
            // Validation précise du document
            BusinessResult result = new DocumentRule().CheckDocumentRequiredFields(e.EntityView.UpdatingEntity);
            // DocumentDescription is tested before Reports, so when both have errors the tab for
            // the description is chosen. The index follows the property that failed: 0 for
            // DocumentDescription, 1 for Reports.
            if (result.EntitiesRef.Count > 0
                && result.EntitiesRef[0].PropertiesRef.Count > 0
                && result.EntitiesRef[0].PropertiesRef["DocumentDescription"] != null
                && result.EntitiesRef[0].PropertiesRef["DocumentDescription"].HasViolations(BusinessViolationLevel.Error))
            {
                CurrentTabControlIndex = 0;
            }
            else if (result.EntitiesRef.Count > 0
                && result.EntitiesRef[0].PropertiesRef.Count > 0
                && result.EntitiesRef[0].PropertiesRef["Reports"] != null
                && result.EntitiesRef[0].PropertiesRef["Reports"].HasViolations(BusinessViolationLevel.Error))
            {
                CurrentTabControlIndex = 1;
            }
            // The result is passed to CheckBusinessResult in every case, after any tab switch.
            this.CheckBusinessResult(result);
        }

        /// <summary>
        /// Envoi sur le lookup les droits à utiliser pour obtenir la liste des IdComputedRight valide
        /// </summary>
        void LookupComputedRightModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupComputedRightFilter> e)
        {
            // Zero is sent when there is no current document or its kind is unset, so a previous
            // document's kind never stays in the filter.
            e.Params.DocumentKindId = 0;
            if (this.CurrentItems != null && this.CurrentItems.CurrentItem != null)
            {
                if (this.CurrentItems.CurrentItem.DocumentDescription.DocumentKindId.HasValue)
                {
                    e.Params.DocumentKindId = this.CurrentItems.CurrentItem.DocumentDescription.DocumentKindId.Value;
                }
            }
        }

        /// <summary>
        /// Méthode déclenchée lors de l'évènement Notified
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UINotifier_Notified(object sender, ReportFooterNotifierEventArgs e)
        {
            // A null argument and FooterAccess notifications are ignored, and levels other than
            // the two cases below do nothing.
            if (e != null && e.NotifierLevel != FooterNotifierLevel.FooterAccess)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.AddCommandExecuting:
                        // The footer passes the chosen report's id, which AddReport puts on the
                        // current report row.
                        this.AddReport(e.AddedEntityId);
                        break;
                    case FooterNotifierLevel.AddCommandCanExecute:
                        // Adding a report from the footer is allowed only while a document is
                        // current.
                        e.CanExecute = this.CurrentItems != null && this.CurrentItems.CurrentItem != null;
                        break;
                }
            }
        }

        /// <summary>
        /// Méthode permettant d'ajouter un rapport à la liste des rapports déjà présents
        /// </summary>
        /// <param name="reportId">Identifiant du rapport à ajouter</param>
        private void AddReport(Guid reportId)
        {
            if (this.CurrentItems.CurrentItem != null)
            {
                // The set holds the ids already on the document plus the new one; being a HashSet,
                // it drops the duplicate if the report is already present.
                HashSet<Guid> idsToLoad = new HashSet<Guid>();
                idsToLoad.UnionWith(this.CurrentItems.CurrentItem.Reports.Select(item => item.Id));
                idsToLoad.Add(reportId);

                // The provider is invalidated, then reloaded with exactly those ids at level
                // SFASFA, so the lookup holds the new report before the row points to it.
                this.InstanceFor(LookupReportDataProvider.Description).Invalidate();
                LookupReportFilter filter = new LookupReportFilter
                    {
                        IdsToLoad = idsToLoad,
                        LoadingLevel = LoadingLevel.SFASFA
                    };
                BusinessResult result = this.InstanceFor(LookupReportDataProvider.Description).GetEntities(filter);
                this.CheckBusinessResult(result);

                // The Id is assigned inside an edit scope. IdProperty_Changed, which is subscribed
                // to this property, reads the report from the reloaded provider to copy its
                // Version and PrintingDataKind.
                this.CurrentItems.CurrentItem.Reports.CurrentItem.BeginEdit();
                this.CurrentItems.CurrentItem.Reports.CurrentItem.Id = reportId;
                this.CurrentItems.CurrentItem.Reports.CurrentItem.EndEdit();
            }
        }

        /// <summary>
        /// Evenement appelé lors de la recherche d'une l'entité d'une entité
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LookupEventsManager_Initialize(object sender, InitializeLookupModuleEventArgs<LookupReportFilter> e)
        {
            // A null AffectedIds is replaced by an empty list so ids can be appended.
            if (e.Params.AffectedIds == null)
            {
                e.Params.AffectedIds = new List<Guid>();
            }
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.Reports != null)
            {
                foreach (ReportView report in this.CurrentItems.CurrentItem.Reports)
                {
                    // Only rows with a non-empty Id other than the current row are collected. For
                    // rows A, B and C with B current, AffectedIds gets A and C. With no current
                    // row, nothing is added.
                    if (!GuidHelper.IsNullOrEmpty(report.Id)
                        && this.CurrentItems.CurrentItem.Reports.CurrentItem != null
                        && this.CurrentItems.CurrentItem.Reports.CurrentItem.Id != report.Id)
                    {
                        e.Params.AffectedIds.Add(report.Id);
                    }
                }
            }
        }

        //Evenement déclenché lors de la suppression de la ligne courante  de la grille de report
        private void ReportViewInstance_Delete(object sender, Windows.Data.PropertyDescription.EntityInstancePropertyBaseEventArgs<Common.Printing.Report.Report, ReportView> e)
        {
            //On décale les éléments à la suite de la séléction.
            int count = 1;
            // Orders are rewritten as 1, 2, 3 and so on in enumeration order, without opening an
            // edit. Rows enumerated with orders 1, 3 and 4 therefore end up 1, 2 and 3.
            foreach (ReportView item in this.CurrentItems.CurrentItem.Reports)
            {
                item.SetValueWithoutEdit(ReportView.OrderProperty, count);
                count++;
            }
        }

        /// <summary>
        /// Méthode déclenchée lors de la demande de message complementaire plus spécifique apres la suppression des entitiés selectionnés dans une liste
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentItemsProperty_DeleteRequestMessage1(object sender, DeleteRequestMessageEventArgs<InputDocument.DocumentView> e)
        {
            e.Message = new DocumentDeleteManager(this).GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Nettoyage post Delete.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Manager_SaveExecuted(Object sender, ExecutedEventArgs e)
        {
            // Starts as an empty result so the merges below work when nothing was deleted.
            BusinessResult result = new BusinessResult();

            // When entities were deleted, TryDeleteEntities replaces this result through its out
            // parameter before the save result is merged in.
            if (this.DeletedEntities != null && this.DeletedEntities.Count > 0)
            {
                (new DocumentDeleteManager(this)).TryDeleteEntities(out result);
            }

            //Sauvegarde en bdd du document et de ses rapports associés (ajout/mettre à jour et  suppression)
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.IsAdded)
            {
                // The add or update result is merged with the result of the deletion step.
                result.Merge(ServiceProviderHelper<IInputDocumentService>.Instance.AddDocument(this.CurrentItems.CurrentItem.Entity));
            }
            else if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.IsModified)
            {
                // Only the current document is sent to the service. IsAdded is tested before
                // IsModified, so a new document goes through AddDocument even if it is also
                // modified.
                result.Merge(ServiceProviderHelper<IInputDocumentService>.Instance.UpdateDocument(this.CurrentItems.CurrentItem.Entity));
            }

            this.CheckBusinessResult(result);
            // The success flag reflects the merged result of the delete step and the add or update
            // step.
            e.Success = result.IsSuccess;
        }

        private void ReportViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Printing.Report.Report, ReportView> e)
        {
            // The new row's Order is the number of rows Reports counts at this moment; for
            // example, it is 3 when three rows are counted.
            e.NewEntity.Order = this.CurrentItems.CurrentItem.Reports.Count();
        }

        private void IdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Printing.Report.Report, ReportView, Guid> e)
        {
            // If the new Id is not in the report lookup, the row keeps its current Version and
            // PrintingDataKind.
            LookupReport report = this.InstanceFor(LookupReportDataProvider.Description).GetEntity(e.CurrentValue);
            if (report != null)
            {
                this.CurrentItems.CurrentItem.Reports.CurrentItem.Version = report.Version;
                this.CurrentItems.CurrentItem.Reports.CurrentItem.PrintingDataKind = report.PrintingDataKind;
            }
        }

        /// <summary>
        /// Detection du droit NOTE - Edit KO lors d'un suppression
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            // Only DeleteCommand is decided here. It is enabled when the selection holds any Rdlc
            // document, or any Iw document while function "13" exists with Edit right. A selection
            // of Iw documents without that right, or one with neither kind, disables it. A mixed
            // Rdlc and Iw selection is enabled whatever the right.
            if (e.Command.Equals(UIModuleManager.DeleteCommand) && (this.CurrentItems.SelectedItems.FirstOrDefault(item => item.DocumentDescription.PrintingDataKind == PrintingDataKind.Rdlc) != null
            || (this.CurrentItems.SelectedItems.FirstOrDefault(item => item.DocumentDescription.PrintingDataKind == PrintingDataKind.Iw) != null
            && FunctionManager.Instance.GetFunction("13") != null
            && FunctionManager.Instance.GetFunction("13").RightType == RightType.Edit)))
            {
                e.CanExecute = true;
            }
            else if (e.Command.Equals(UIModuleManager.DeleteCommand))
                e.CanExecute = false;
        }

        /// <summary>
        /// Charge les données du module.
        /// </summary>
        /// <returns>True si succès</returns>
        public bool LoadData()
        {
            BusinessResult result;

            // Each step writes into result. When the computed right load runs, it replaces the
            // document kinds result rather than merging with it.
            this.InstanceFor(LookupDocumentKindDataProvider.Description).GetEntities(new LookupDocumentKindFilter(), out result);

            if (FunctionManager.Instance.GetFunction("13") != null
                && FunctionManager.Instance.GetFunction("13").RightType == RightType.Edit)
            {
                // Computed rights are loaded only when function "13" has Edit right, the same
                // check the delete rule uses.
                this.InstanceFor(LookupComputedRightDataProvider.Description).GetEntities(new LookupComputedRightFilter { LoadingLevel = LoadingLevel.FASFA }, out result);
            }

            // Each later step runs only when the previous ones succeeded, so loading stops at the
            // first failure and that failure is what gets reported.
            if (result.IsSuccess)
            {
                this.InstanceFor(LookupReportDataProvider.Description).GetEntities(new LookupReportFilter(), out result);
                if (result.IsSuccess)
                {
                    // Documents load last, after the report lookup. LoadDocuments is called with
                    // false and its result is merged in.
                    BusinessResult<DocumentCollection> resultDocs = ServiceProviderHelper<IInputDocumentService>.Instance.LoadDocuments(false);
                    result.Merge(resultDocs);
                    if (result.IsSuccess)
                    {
                        // The list content is replaced and the first document made current, so
                        // handlers that rely on CurrentItem have a document to work on.
                        this.CurrentEntities.LoadFrom(resultDocs.Value);
                        this.CurrentItems.MoveCurrentToFirst();
                    }
                }
            }

            this.CheckBusinessResult(result);
            // The import command uses this return value; it is false when any step failed.
            return result.IsSuccess;
        }
        #endregion // Methodes

        #region Commands

        /// <summary>
        /// Déplace l'élément courant vers le haut.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Common.Printing.Document.Document>>.ViewCommandProperty<InputDocumentModule> DecreaseReportOrderCommandProperty =
            new ViewBase<ListOfEntities<Common.Printing.Document.Document>>.ViewCommandProperty<InputDocumentModule>(
                "DecreaseReportOrderCommand", DecreaseReportOrderCommandProperty_Execute, DecreaseReportOrderCommandProperty_CanExecute);

        /// <summary>
        /// Permet de récupérer la commande.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.Reports[AnyItems].IsSelected")]
        public ViewCommand DecreaseReportOrderCommand
        {
            get { return this.GetValue(DecreaseReportOrderCommandProperty); }
        }

        /// <summary>
        /// Indique si l'exécution de la commande est autorisée.
        /// </summary>
        /// <param name="sender">Déclencheur de l'événement.</param>
        /// <param name="e">Argument de l'événement.</param>
        private static void DecreaseReportOrderCommandProperty_CanExecute(Object sender, ViewCommandCanExecuteEventArgs<InputDocumentModule> e)
        {
            // Moving down needs a current document with at least two reports, and no selected
            // report may already be last, meaning its Order equals the count. With 4 reports, a
            // selection holding Order 4 disables the command.
            if (e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.Reports.Count > 1)
            {
                if (e.EntityView.CurrentItems.CurrentItem.Reports.SelectedItems.FirstOrDefault(item => item.Order == e.EntityView.CurrentItems.CurrentItem.Reports.Count) != null)
                {
                    e.CanExecute = false;
                }
                else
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
        /// Exécute la commande.
        /// </summary>
        /// <param name="sender">Déclencheur de l'événement.</param>
        /// <param name="e">Argument de l'événement.</param>
        private static void DecreaseReportOrderCommandProperty_Execute(Object sender, ViewCommandExecutedEventArgs<InputDocumentModule> e)
        {
            ListView<ReportView> reports = e.EntityView.CurrentItems.CurrentItem.Reports;

            // A row still being edited is validated with the UI culture and committed first; if it
            // fails validation, the move is abandoned.
            if (reports.CurrentItem.IsEditing)
            {
                if(reports.CurrentItem.Validate(Thread.CurrentThread.CurrentUICulture))
                    reports.CurrentItem.EndEdit();
                else 
                    return;
            }

            //Recupère une copie des items
            List<ReportView> items = reports.SelectedItems.OrderByDescending(item => item.Order).ToList();

            // With no selection, the current row alone is moved.
            if (e.EntityView.CurrentItems.CurrentItem.Reports.SelectedItems.Count == 0 && e.EntityView.CurrentItems.CurrentItem.Reports.CurrentItem != null)
                items = new List<ReportView> { e.EntityView.CurrentItems.CurrentItem.Reports.CurrentItem };

            // Rows are processed from the highest Order down. Selecting orders 2 and 3 of 4: row 3
            // goes to 4 and the old row 4 to 3, then row 2 goes to 3 and that row to 2. The old
            // rows 4, 2 and 3 end up at positions 2, 3 and 4.
            foreach (ReportView currentReport in items)
            {
                // A row already at the last position, or one with a null Order, ends the whole
                // loop, not just this row.
                if (!(currentReport.Order < e.EntityView.CurrentItems.CurrentItem.Reports.Count))
                {
                    break;
                }

                currentReport.BeginEdit();
                int? order = currentReport.Order + 1;
                currentReport.Order = order;
                currentReport.EndEdit();

                // The row that already held the new position, matched by Order and a different Id,
                // moves back by one to complete the swap. If zero or several rows match, none is
                // moved.
                IEnumerable<ReportView> oldReport = (from item in e.EntityView.CurrentItems.CurrentItem.Reports where item.Order == order && item.Id != currentReport.Id select item);
                if (oldReport.Count() == 1)
                {
                    ReportView report = oldReport.First();
                    report.BeginEdit();
                    order = report.Order;
                    report.Order = order - 1;
                    report.EndEdit();
                }
            }
            // An ascending Order sort is added once and the view refreshed so the rows appear in
            // their new positions.
            SortDescription s = new SortDescription("Order", ListSortDirection.Ascending);
            if (!e.EntityView.CurrentItems.CurrentItem.Reports.SortDescriptions.Contains(s))
            {
                e.EntityView.CurrentItems.CurrentItem.Reports.SortDescriptions.Add(s);
            }
            e.EntityView.CurrentItems.CurrentItem.Reports.Refresh();
   
        }

        /// <summary>
        /// Déplace l'élément courant vers le bas.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Common.Printing.Document.Document>>.ViewCommandProperty<InputDocumentModule> IncreaseReportOrderCommandProperty =
            new ViewBase<ListOfEntities<Common.Printing.Document.Document>>.ViewCommandProperty<InputDocumentModule>(
                "IncreaseReportOrderCommand", IncreaseReportOrderCommandProperty_Execute, IncreaseReportOrderCommandProperty_CanExecute);

        /// <summary>
        /// Permet de récupérer la commande.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.Reports[AnyItems].IsSelected")]
        public ViewCommand IncreaseReportOrderCommand
        {
            get { return this.GetValue(IncreaseReportOrderCommandProperty); }
        }

        /// <summary>
        /// Indique si l'exécution de la commande est autorisée.
        /// </summary>
        /// <param name="sender">Déclencheur de l'événement.</param>
        /// <param name="e">Argument de l'événement.</param>
        private static void IncreaseReportOrderCommandProperty_CanExecute(Object sender, ViewCommandCanExecuteEventArgs<InputDocumentModule> e)
        {
            // Moving up is disabled when any selected report has Order 1. A null Order counts as 0
            // here and so does not block the command.
            if (e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.Reports.Count > 1)
            {
                if (e.EntityView.CurrentItems.CurrentItem.Reports.SelectedItems.FirstOrDefault(item => item.Order.GetValueOrDefault() == 1) != null)
                {
                    e.CanExecute = false;
                }
                else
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
        /// Exécute la commande.
        /// </summary>
        /// <param name="sender">Déclencheur de l'événement.</param>
        /// <param name="e">Argument de l'événement.</param>
        private static void IncreaseReportOrderCommandProperty_Execute(Object sender, ViewCommandExecutedEventArgs<InputDocumentModule> e)
        {
            ListView<ReportView> reports = e.EntityView.CurrentItems.CurrentItem.Reports;

            // An invalid row that is still being edited cancels the move, as in the downward move.
            if (reports.CurrentItem.IsEditing)
            {
                if(reports.CurrentItem.Validate(Thread.CurrentThread.CurrentUICulture))
                    reports.CurrentItem.EndEdit();
                else return;
            }

            //Recupère une copie des items
            List<ReportView> items = reports.SelectedItems.OrderBy(item => item.Order).ToList();

            if (e.EntityView.CurrentItems.CurrentItem.Reports.SelectedItems.Count == 0 && e.EntityView.CurrentItems.CurrentItem.Reports.CurrentItem != null)
                items = new List<ReportView> { e.EntityView.CurrentItems.CurrentItem.Reports.CurrentItem };

            // Ascending processing mirrors the downward move. With rows A, B and C at 1, 2 and 3
            // and B and C selected: B goes to 1 and A to 2, then C goes to 2 and A to 3, giving B,
            // C, A.
            foreach (ReportView currentReport in items)
            {
                // A row at position 1 or with a null Order ends the loop.
                if (!(currentReport.Order - 1 > 0))
                {
                    break;
                }

                currentReport.BeginEdit();
                int? order = currentReport.Order - 1;
                currentReport.Order = order;
                currentReport.EndEdit();

                // The displaced row moves one position down to take the freed place.
                IEnumerable<ReportView> oldReport = (from item in e.EntityView.CurrentItems.CurrentItem.Reports where item.Order == order && item.Id != currentReport.Id select item);
                if (oldReport.Count() == 1)
                {
                    ReportView report = oldReport.First();
                    report.BeginEdit();
                    order = report.Order;
                    report.Order = order + 1;
                    report.EndEdit();
                }
            }
            // The Order sort is added only if it is missing, then the view is refreshed to show
            // the swaps.
            SortDescription s = new SortDescription("Order", ListSortDirection.Ascending);
            if (!e.EntityView.CurrentItems.CurrentItem.Reports.SortDescriptions.Contains(s))
            {
                e.EntityView.CurrentItems.CurrentItem.Reports.SortDescriptions.Add(s);
            }
            e.EntityView.CurrentItems.CurrentItem.Reports.Refresh();

        }

        /// <summary>
        /// Importer los documentos
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Common.Printing.Document.Document>>.ViewCommandProperty<InputDocumentModule> DocumentImportCommandProperty =
            new ViewBase<ListOfEntities<Common.Printing.Document.Document>>.ViewCommandProperty<InputDocumentModule>(
            "DocumentImportCommand", DocumentImportCommandProperty_Execute, DocumentImportCommandProperty_CanExecute);

        /// <summary>
        /// Permet de récupérer la commande.
        /// </summary>

        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.IsEditing")]
        [DependOn("CurrentItems.CurrentItem.IsModified")]
        [DependOn("CurrentItems.CurrentItem.IsAdded")]
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        public ViewCommand DocumentImportCommand
        {
            get { return this.GetValue(DocumentImportCommandProperty); }
        }

        /// <summary>
        /// Indique si l'exécution de la commande est autorisée.
        /// </summary>
        /// <param name="sender">Déclencheur de l'événement.</param>
        /// <param name="e">Argument de l'événement.</param>
        private static void DocumentImportCommandProperty_CanExecute(Object sender, ViewCommandCanExecuteEventArgs<InputDocumentModule> e)
        {
            // Import needs at least one selected document, and only the first selected item is
            // checked for editing or modifying.
            e.CanExecute = e.EntityView.CurrentItems != null
                            && e.EntityView.CurrentItems.SelectedItems != null
                            && e.EntityView.CurrentItems.SelectedItems.Count >= 1
                            && !e.EntityView.CurrentItems.SelectedItems[0].IsEditing
                            && !e.EntityView.CurrentItems.SelectedItems[0].IsModifying;
        }

        /// <summary>
        /// Exécute la commande.
        /// </summary>
        /// <param name="sender">Déclencheur de l'événement.</param>
        /// <param name="e">Argument de l'événement.</param>
        private static void DocumentImportCommandProperty_Execute(Object sender, ViewCommandExecutedEventArgs<InputDocumentModule> e)
        {
            // When ImportDocuments returns true, every lookup and document is reloaded through
            // LoadData, which replaces the list content.
            if (DocumentIEManager.ImportDocuments())
            {
                e.EntityView.LoadData();
            }
        }

        /// <summary>
        /// Exporter los documentos
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Common.Printing.Document.Document>>.ViewCommandProperty<InputDocumentModule> DocumentExportCommandProperty =
            new ViewBase<ListOfEntities<Common.Printing.Document.Document>>.ViewCommandProperty<InputDocumentModule>(
            "DocumentExportCommand", DocumentExportCommandProperty_Execute, DocumentExportCommandProperty_CanExecute);

        /// <summary>
        /// Permet de récupérer la commande.
        /// </summary>

        [DependOn("CurrentItems.IsEmpty")]
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.IsEditing")]
        [DependOn("CurrentItems.CurrentItem.IsModified")]
        [DependOn("CurrentItems.CurrentItem.IsAdded")]
        [DependOn("CurrentItems[AnyItems].IsSelected")]
        public ViewCommand DocumentExportCommand
        {
            get { return this.GetValue(DocumentExportCommandProperty); }
        }

        /// <summary>
        /// Indique si l'exécution de la commande est autorisée.
        /// </summary>
        /// <param name="sender">Déclencheur de l'événement.</param>
        /// <param name="e">Argument de l'événement.</param>
        private static void DocumentExportCommandProperty_CanExecute(Object sender, ViewCommandCanExecuteEventArgs<InputDocumentModule> e)
        {
            // Export accepts exactly one selected document, and only if it is neither editing nor
            // modifying.
            e.CanExecute = e.EntityView.CurrentItems != null
                            && e.EntityView.CurrentItems.SelectedItems != null
                            && e.EntityView.CurrentItems.SelectedItems.Count == 1
                            && !e.EntityView.CurrentItems.SelectedItems[0].IsEditing
                            && !e.EntityView.CurrentItems.SelectedItems[0].IsModifying;
        }

        /// <summary>
        /// Exécute la commande.
        /// </summary>
        /// <param name="sender">Déclencheur de l'événement.</param>
        /// <param name="e">Argument de l'événement.</param>
        private static void DocumentExportCommandProperty_Execute(Object sender, ViewCommandExecutedEventArgs<InputDocumentModule> e)
        {
            // Nothing is exported when there is no current document, even if one is selected.
            if (e.EntityView.CurrentItems.CurrentItem != null)
            {
                ReportCollection reports;
                // The selection is copied so the loop works on a fixed list.
                List<DocumentView> documents = new List<DocumentView>(e.EntityView.CurrentItems.SelectedItems.ToList());

                foreach (DocumentView document in documents)
                {
                    List<Guid> reportsId = new List<Guid>();
                    foreach (ReportView report in document.Reports)
                    {
                        reportsId.Add(report.Id);
                    }
                    // The rows' report ids are used to fetch the full reports through the
                    // streaming service at Data level, which are then deserialized from the
                    // returned stream.
                    reports = ReportSerializer.Deserialize(ServiceProviderHelper<IInputReportStreamingService>.Instance.LoadReports(new RequestReportParameters { Filter = new ReportFilter { IdsToLoad = reportsId }, InfoLevel = ReportInfoLevel.Data }).Stream);
                    // Each loaded report takes the order stored on the document's own entity,
                    // matched by Id; a report with no match keeps the order it was loaded with.
                    foreach (Common.Printing.Report.Report reportS in reports)
                    {
                        Common.Printing.Report.Report reportD = document.Entity.Reports.Find(rpt => rpt.Id == reportS.Id);
                        if (reportD != null)
                        {
                            reportS.Order = reportD.Order;
                        }
                    }
                    // Sorting by Order puts the reports in document order; a null entry compares
                    // as equal to anything.
                    reports.Sort((Common.Printing.Report.Report x, Common.Printing.Report.Report y) =>
                    {
                        if (x == null || y == null)
                        {
                            return 0;
                        }
                        else
                        {
                            return x.Order.CompareTo(y.Order);
                        }
                    });
                    // The loaded collection replaces the report list on the document's entity
                    // itself, so the shown document holds the full report data from this point on.
                    document.Entity.Reports = reports;
                }
                // Every document in the copied list is exported in a single call.
                DocumentIEManager.ExportDocuments(documents);
            }
        }
        #endregion // Commands
    }
}
