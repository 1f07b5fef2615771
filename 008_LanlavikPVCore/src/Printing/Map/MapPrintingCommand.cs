/*
 * Opens the map printing dialog for one of five map kinds, filling it from whichever matching
 * entity input form is currently open. A command binding on the main window sends the toolbar map
 * printing command to Run, with the map kind as the command parameter. Run first saves the open
 * form's sheet defaults. It then fills the printing parameters with that form's selected ids,
 * filter and format state, and lets an id list passed by the caller replace that selection. Last,
 * it attaches the form's map module and shows the dialog. Every form lookup goes through a
 * singleton proxy and yields nothing when no matching form is open.
 */
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.UIContracts.Menus;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Lanlavik.PV.Core.Printing.Map
{
    public static class MapPrintingCommand
    {
        public static void RegisterCommands()
        {
            // Must run after the main window exists, since the binding is attached to that
            // window's CommandBindings.
            Application.Current.MainWindow.CommandBindings.Add(new CommandBinding(ToolBarAction.MapPrintingCommand, PrintingCommand_Execute, PrintingCommand_CanExecute));
        }

        private static void PrintingCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // A null parameter disables the command because Execute casts the parameter directly
            // to MapKind; any non-null value enables it.
            if (e.Parameter == null)
            {
                e.CanExecute = false;
                return;
            }

            e.CanExecute = true;
        }

        /// <summary>
        /// Returns the dialog's result. An unsupported kind already throws NotImplementedException
        /// inside SaveCurrentSheetModule, before any printing form is created.
        /// </summary>
        public static DialogResult Run(MapKind mapKind, MapGripKind? defaultGripKind, List<Guid> selectedIds)
        {
            SaveCurrentSheetModule(mapKind);

            // The using block disposes the printing form when ShowDialog returns, and also when an
            // Init method throws.
            using (var f = new PrintingForm(mapKind))
            {
                var p = new DocumentPrintingParameters();

                switch (mapKind)
                {
                    case MapKind.Plot: InitPlot(f.Module, p); break;
                    case MapKind.SpreadingUnit: InitSpreadingUnit(f.Module, p); break;
                    case MapKind.CadastralPlot: InitCadastralPlot(f.Module, p); break;
                    case MapKind.Islet: InitIslet(f.Module, p); break;
                    case MapKind.SoilAnalysis: InitSoilAnalysis(f.Module, p); break;
                    default: throw new NotImplementedException();
                }

                // Each Init method leaves SelectedIds non-null, empty when no form is open. A
                // non-null argument replaces that list even when it is empty, so Run(MapKind.Plot,
                // null, an empty list) passes no ids even while a plot form has a selection.
                if (selectedIds != null)
                    p.SelectedIds = selectedIds;

                // Stays null when no matching input form is open.
                f.Module.MainMapModule = GetCurrentMainModule(mapKind);
                f.Module.DefaultGripKind = defaultGripKind;

                return f.ShowDialog(p);
            }

        }

        private static void PrintingCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The toolbar path passes no grip kind and no ids, so the selection comes entirely
            // from the open form.
            Run((MapKind)e.Parameter, null, null);
        }

        public static void SaveCurrentSheetModule(MapKind mapKind)
        {
            IMapModule mainModule = GetCurrentMainModule(mapKind);

            // Saves the sheet manager's defaults only when a matching form is open and its module
            // has a map engine; otherwise nothing is saved.
            if (mainModule == null || mainModule.PVMapEngine == null)
                return;

            mainModule.SheetModule.Manager.SaveExecutedDefault();
            return;
        }

        /// <summary>
        /// Shared lookup: it reads the proxy singleton and returns null when no form instance
        /// exists or the instance is not a TForm. Otherwise it returns the module that getModule
        /// picks from the form.
        /// </summary>
        private static IMapModule GetCurrentMainModule<TForm, TProxy>(Func<TForm, IMapModule> getModule)
            where TForm : UIEntityForm.UIEntityForm
            where TProxy : UIFormProxy<TProxy>, new()
        {
            TProxy proxy = UIFormProxy<TProxy>.Instance;

            if (!proxy.HasInstance())
                return null;

            // The as cast makes a form of another type give null instead of throwing.
            TForm form = (proxy.GetInstance() as TForm);

            if (form == null)
                return null;

            return getModule(form);
        }

        /// <summary>
        /// Pairs each MapKind with its input form and proxy types; every selector reads the form's
        /// Module property.
        /// </summary>
        private static IMapModule GetCurrentMainModule(MapKind mapKind)
        {
            switch (mapKind)
            {
                case MapKind.Plot: return GetCurrentMainModule<InputPlotForm, InputPlotFormProxy>(f => f.Module);
                case MapKind.SpreadingUnit: return GetCurrentMainModule<InputSpreadingUnitForm, InputSpreadingUnitFormProxy>(f => f.Module);
                case MapKind.Islet: return GetCurrentMainModule<InputIsletForm, InputIsletFormProxy>(f => f.Module);
                case MapKind.SoilAnalysis: return GetCurrentMainModule<InputSoilAnalysisForm, InputSoilAnalysisFormProxy>(f => f.Module);
                case MapKind.CadastralPlot: return GetCurrentMainModule<InputCadastralPlotForm, InputCadastralPlotFormProxy>(f => f.Module);
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Starts from an empty id list so the dialog never gets a null list. When a spreading unit
        /// form is open, it copies that form's printing selection, filter and format state; unlike
        /// the other kinds, PrintingSelectedIds is called with no argument here.
        /// </summary>
        private static void InitSpreadingUnit(PrintingModule module, DocumentPrintingParameters parameters)
        {
            parameters.SelectedIds = new List<Guid>();

            if (InputSpreadingUnitFormProxy.Instance.HasInstance())
            {
                InputSpreadingUnitForm f = (InputSpreadingUnitForm)InputSpreadingUnitFormProxy.Instance.GetInstance();

                if (f != null)
                {
                    parameters.SelectedIds = f.Module.PrintingSelectedIds();
                    parameters.InputFilter = f.Module.SpreadingUnitFilter;
                    (module.SelectionModule as SelectedSpreadingUnitModule).MainFormatState = f.FormatStateManager.GetFormatState();
                }
            }
        }

        /// <summary>
        /// Same pattern for plots, passing true to PrintingSelectedIds and handing the form's
        /// format state to the dialog's plot selection module.
        /// </summary>
        private static void InitPlot(PrintingModule module, DocumentPrintingParameters parameters)
        {
            parameters.SelectedIds = new List<Guid>();

            if (InputPlotFormProxy.Instance.HasInstance())
            {
                InputPlotForm f = (InputPlotForm)InputPlotFormProxy.Instance.GetInstance();

                if (f != null)
                {
                    parameters.SelectedIds = f.Module.PrintingSelectedIds(true);
                    parameters.InputFilter = f.Module.PlotFilter;
                    (module.SelectionModule as SelectedPlotModule).MainFormatState = f.FormatStateManager.GetFormatState();
                }
            }
        }

        /// <summary>
        /// Same pattern for cadastral plots, using the cadastral plot filter and the
        /// SelectedCadastralPlotModule.
        /// </summary>
        private static void InitCadastralPlot(PrintingModule module, DocumentPrintingParameters parameters)
        {
            parameters.SelectedIds = new List<Guid>();

            if (InputCadastralPlotFormProxy.Instance.HasInstance())
            {
                InputCadastralPlotForm f = (InputCadastralPlotForm)InputCadastralPlotFormProxy.Instance.GetInstance();

                if (f != null)
                {
                    parameters.SelectedIds = f.Module.PrintingSelectedIds(true);
                    parameters.InputFilter = f.Module.CadastralPlotFilter;
                    (module.SelectionModule as SelectedCadastralPlotModule).MainFormatState = f.FormatStateManager.GetFormatState();
                }
            }
        }

        /// <summary>
        /// Same pattern for islets, using the islet filter and the SelectedIslet module.
        /// </summary>
        private static void InitIslet(PrintingModule module, DocumentPrintingParameters parameters)
        {
            parameters.SelectedIds = new List<Guid>();

            if (InputIsletFormProxy.Instance.HasInstance())
            {
                InputIsletForm f = (InputIsletForm)InputIsletFormProxy.Instance.GetInstance();

                if (f != null)
                {
                    parameters.SelectedIds = f.Module.PrintingSelectedIds(true);
                    parameters.InputFilter = f.Module.IsletFilter;
                    (module.SelectionModule as SelectedIsletModule).MainFormatState = f.FormatStateManager.GetFormatState();
                }
            }
        }

        /// <summary>
        /// Same pattern for soil analyses; the filter is cast explicitly to FilterBase before being
        /// stored in InputFilter.
        /// </summary>
        private static void InitSoilAnalysis(PrintingModule module, DocumentPrintingParameters parameters)
        {
            parameters.SelectedIds = new List<Guid>();

            if (InputSoilAnalysisFormProxy.Instance.HasInstance())
            {
                InputSoilAnalysisForm f = (InputSoilAnalysisForm)InputSoilAnalysisFormProxy.Instance.GetInstance();

                if (f != null)
                {
                    parameters.SelectedIds = f.Module.PrintingSelectedIds(true);
                    parameters.InputFilter = (FilterBase)f.Module.SoilAnalysisFilter;
                    (module.SelectionModule as SelectedSoilAnalysisModule).MainFormatState = f.FormatStateManager.GetFormatState();
                }
            }
        }
    }
}
