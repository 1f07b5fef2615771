using System;
using Lanlavik.Runtime.InteropServices;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.Export;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.Progiciel.Windows;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List;

namespace Lanlavik.PV.Core.Import
{
    public partial class WizardImportForm : UIForm
    {
        private bool _needHarvestYearConfirm;
        private bool _needHarvestYearFarmConfirm;
        private bool _needSiretInfos;

        public new WizardImportModule Module
        {
            // The module is stored in the base InternalModule, so this cast fails if another
            // module type was assigned there.
            get { return (WizardImportModule)base.InternalModule; }
            set { base.InternalModule = value; }
        }

         /// <summary>
         ///     Constructeur surchargé.
         /// </summary>
         /// <param name="visualCommunication">Communication modale.</param>
         /// <param name="conceptId">Concept sélectionné.</param>
         /// <param name="filter">Filtre courant.</param>
         /// <param name="activeSheet">Tableau (optionnel).</param>
        public WizardImportForm(IEVisualCommunication visualCommunication, Common.Concept conceptId, DefaultFilterSettings filter, Common.Map.Config.Sheet.LookupSheet activeSheet)
        {
            Module = new WizardImportModule(visualCommunication, conceptId, filter, activeSheet);
            InitializeComponent();

            xWizard.Finished += Wizard_Finished;
            Loaded += WizardImportForm_Loaded;
            Module.NeedWizardStart += Module_NeedWizardStart;
            Module.ReportClosed += Module_ReportClosed;
        }

        private void Module_ReportClosed(object sender, EventArgs e)
        {
            // Quand on ferme le rapport (d'import par exemple), on s'assure de bien remettre le FocusKeyboard à "null" (Sinon, on peut avoir problème pour récupérer le clavier) [IC2-PV : 90212/90237]
            FocusHelper.DelayedFocus(this);
        }

        private void Wizard_Finished(object sender, WizardFinishedRoutedEventArgs e)
        {
            // The form closes when the wizard finishes; the handler is then detached so it runs
            // only once.
            Close();
            xWizard.Finished -= Wizard_Finished;
        }

        private void WizardImportForm_Loaded(object sender, RoutedEventArgs e)
        {
            Module.NextStep();
            // The wizard step is started once, on the first Loaded, so reloading the window does
            // not advance it again.
            Loaded -= WizardImportForm_Loaded;
        }

        /// <summary>
        ///     Event NeedWizardStart d'import.
        ///     Ouvre la fenêtre.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Module_NeedWizardStart(object sender, EventArgs e)
        {
            // The prompt is shown only when a confirmation was requested through the parameterised
            // constructor path; the other constructor leaves both flags false.
            if (_needHarvestYearConfirm || _needHarvestYearFarmConfirm)
            {
                string harvestYear = string.Empty;
                BusinessResult businessResult;
                LookupHarvestYearCollection lookupHarvestYearCollection;
                var filter = new LookupHarvestYearFilter();

                filter.LoadingLevel = LoadingLevel.Base;
                filter.IdsToLoad = new System.Collections.Generic.HashSet<Guid> { PVContextManager.DefaultFilterSettings.HarvestYearId };
                lookupHarvestYearCollection = ServiceProviderHelper<ILoadListService>.Instance.LoadHarvestYears(filter, out businessResult);

                // Exactly one harvest year is expected for the single id loaded; otherwise
                // harvestYear stays empty and the messages are formatted with an empty year.
                if (lookupHarvestYearCollection != null && lookupHarvestYearCollection.Count == 1)
                {
                    harvestYear = lookupHarvestYearCollection[0].YearId.ToString(System.Globalization.CultureInfo.CurrentCulture);
                }
                
                string messConfirmationHarvestYearFarm = string.Empty;

                if (_needHarvestYearFarmConfirm)
                {
                    var farmWithPacageInfoCollection = ServiceProviderHelper<IImportService>.Instance.GetFarmWithPacageOrSiretInfos(PVContextManager.DefaultFilterSettings.FarmIds, _needSiretInfos).Value;
                    // S'il y a 3 dossiers et moins, on indique leur nom.
                    if (farmWithPacageInfoCollection.Count <= 3 && farmWithPacageInfoCollection.Count > 0)
                    {
                        string farms = string.Empty;
                        foreach (FarmInfoExport farm in farmWithPacageInfoCollection)
                        {
                            // Each farm goes on its own line, e.g. two farms give "- A\n- B\n".
                            farms = farms + "- " + farm.Name + '\n';
                        }
                        messConfirmationHarvestYearFarm = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ConfirmHarvestYearFarm", harvestYear, farms);
                    }
                    else
                    {
                        // Singular and plural wordings differ, so the text depends on how many
                        // farms were selected, not on how many the service returned.
                        if (PVContextManager.DefaultFilterSettings.FarmIds.Count == 1)
                        {
                            messConfirmationHarvestYearFarm = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ConfirmHarvestYearFarm3", harvestYear, PVContextManager.DefaultFilterSettings.FarmIds.Count);
                        }
                        else
                        {
                            messConfirmationHarvestYearFarm = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ConfirmHarvestYearFarm2", harvestYear, PVContextManager.DefaultFilterSettings.FarmIds.Count);
                        }
                    }

                    // The service returns only farms that have the requested number, so a shorter
                    // list than the selected farm ids means some farms lack it and the warning is
                    // appended.
                    if (farmWithPacageInfoCollection.Count < PVContextManager.DefaultFilterSettings.FarmIds.Count)
                    {
                        // _needSiretInfos picks which registration number is checked, both in the
                        // service call and in the warning text chosen here.
                        if (_needSiretInfos)
                        {
                            if (PVContextManager.DefaultFilterSettings.FarmIds.Count == 1)
                            {
                                messConfirmationHarvestYearFarm = messConfirmationHarvestYearFarm + ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ConfirmHarvestYearFarmNoSiret2");
                            }
                            else
                            {
                                messConfirmationHarvestYearFarm = messConfirmationHarvestYearFarm + ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ConfirmHarvestYearFarmNoSiret");
                            }

                        }
                        else
                        {
                            if (PVContextManager.DefaultFilterSettings.FarmIds.Count == 1)
                            {
                                messConfirmationHarvestYearFarm = messConfirmationHarvestYearFarm + ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ConfirmHarvestYearFarmNoPacage2");
                            }
                            else
                            {
                                messConfirmationHarvestYearFarm = messConfirmationHarvestYearFarm + ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ConfirmHarvestYearFarmNoPacage");
                            }
                            
                        }
                    }

                    // The continue question always ends the message, since the dialog offers Yes
                    // or No.
                    messConfirmationHarvestYearFarm = messConfirmationHarvestYearFarm + ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ConfirmContinue");
                }
                else
                {
                    // Only the harvest year confirmation is needed here, so no farm lookup is
                    // made.
                    messConfirmationHarvestYearFarm = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.ConfirmIsletPAC", harvestYear);
                }

                if (DialogBox.Warning(messConfirmationHarvestYearFarm, MessageBoxButton.YesNo, MessageBoxResult.Yes) == MessageBoxResult.No)
                {
                    // Declining the confirmation stops the wizard without ever showing the window;
                    // the handler is detached first so a later start request cannot reopen the
                    // prompt.
                    Module.NeedWizardStart -= Module_NeedWizardStart;

                    Module.WizardManager.Stop();
                    return;
                }
            }

            ShowDialog();
            // ShowDialog blocks until the window closes, so this unsubscribe runs only after the
            // wizard has ended; the handler is raised once per form.
            Module.NeedWizardStart -= Module_NeedWizardStart;

            // RM-54552 : [Avec modale] Message d'avertissement à l'ouverture, suivi d'un "Bonjour ^w" dans le titre de l'assistant
            if (xWizard.Manager != null)
            {
                // xWizard.Manager est un WizardManager, qui hérite de EditableObject<T>. Comme c'est une propriété du module, le WorkspaceManager appelle les
                // méthode BeginEdit/EndEdit sur le WizardManager sans faire de CancelEdit. Si le IWindow est fermé par le WorkspaceManager (ex : RM-54552), on a 
                // Module.IsDirty qui est à True, ce qui nous fait aboutir au problème référencé dans la RM. Le code suivant saute quand on fait xWizard.Manager.Stop()
                // en fermant (Module.OnClosing, qui appelle Stop()), parce que ça déclenche this.Module.CancelEdit.
                Module.CancelEdit();
                // Comme on ne fait pas d'EndEdit, l'objet n'est pas dirty, on peut du coup fermer le IWindow. xWizard.Manager.Stop() provoque un InvalidOperationException
                // quand on repasse par là, parce que la fenêtre est déjà fermée. On peut donc l'ignorer.
                try
                {
                    Close();
                }
                catch (InvalidOperationException)
                {

                }

                xWizard.Finished -= Wizard_Finished;
            }
        }

        /// <summary>
        ///     Constructeur à usage d'IC.
        /// </summary>
        /// <remarks>
        ///     Doit être public. Activation du handler PrepareParamChanged.
        /// </remarks>
        public WizardImportForm()
        {
            // This constructor builds nothing itself; the module, component and handlers are
            // created when parameters arrive.
            PrepareParamChanged += UIFormBase_PrepareParamChanged;
            Loaded += WizardImportForm_Loaded;
        }

        private void UIFormBase_PrepareParamChanged(object sender, ParamChangeEventArgs e)
        {
            if (e.Param is IEFormParameters)
            {
                var pm = (IEFormParameters)e.Param;
                // The module must exist before InitializeComponent and before handlers are
                // attached, since those handlers reference Module.
                Module = new WizardImportModule(pm.VisualCommunication, pm.Concept, pm.Selection.Filter.DefaultFilterSettings, pm.LookupActiveSheet);
                InitializeComponent();
                _needHarvestYearConfirm = pm.NeedHarvestYearConfirm;
                _needHarvestYearFarmConfirm = pm.NeedHarvestYearFarmConfirm;
                _needSiretInfos = pm.NeedSiretInfos;

                Module.NeedWizardStart += Module_NeedWizardStart;
                xWizard.Finished += Wizard_Finished;
                Module.ReportClosed += Module_ReportClosed;
                if (!string.IsNullOrEmpty(pm.FilePath))
                {
                    // The file path is set between BeginEdit and EndEdit so the change is
                    // committed as one edit on the transport parameters.
                    Module.CurrentItem.IESettings.FileTransportParameters.BeginEdit();
                    Module.CurrentItem.IESettings.FileTransportParameters.FilePath = pm.FilePath;
                    Module.CurrentItem.IESettings.FileTransportParameters.EndEdit();
                }
            }

            // Parameters are applied only once; later parameter changes are ignored.
            PrepareParamChanged -= UIFormBase_PrepareParamChanged;
        }
    }
}
