/*
 * Form for entering average livestock. It creates an InputAverageLivestockModule at construction
 * and reloads it with the form's current filter whenever the base asks for data. Two lazily
 * created static commands handle printing. One opens the average livestock printing form for the
 * farms of either the module's filter or the context's default filter. The other opens the PER
 * printing dialog. Swiss solutions show three decimals in the quantity field, and all others show
 * two.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;
using System;
using System.Windows;
namespace Lanlavik.PV.Core.Fertilizing.AverageLivestock;

public partial class InputAverageLivestockForm : UIEntityForm.UIEntityForm
{
    #region Static properties

    private static DelegateCommand _averageLivestockPrintingCommand;

    public static DelegateCommand AverageLivestockPrintingCommand
    {
        get
        {
            // The command is created on first access and then reused, so every binding shares one
            // instance.
            _averageLivestockPrintingCommand ??= new DelegateCommand("AverageLivestockPrintingCommand", typeof(InputAverageLivestockForm), AverageLivestockPrintingCommand_Execute, []);
            return _averageLivestockPrintingCommand;
        }
    }

    private static DelegateCommand _PERPrintingCommand;

    public static DelegateCommand PERPrintingCommand
    {
        get
        {
            // Same lazy, shared creation as the average livestock printing command.
            _PERPrintingCommand ??= new DelegateCommand("PERPrintingCommand", typeof(InputAverageLivestockForm), PERPrintingCommand_Execute, []);
            return _PERPrintingCommand;
        }
    }

    #endregion

    #region Private properties

    /// <summary>
    /// The module
    /// </summary>
    /// <value>The module.</value>
    private void InitializeModule()
    {
        Module = new InputAverageLivestockModule();
    }

    /// <summary>
    /// Module
    /// </summary>
    /// <value>The module.</value>
    public InputAverageLivestockModule Module
    {
        // The setter stores the same instance in both base properties, so this cast holds as long
        // as nothing else replaces InternalModule.
        get { return (InputAverageLivestockModule)InternalModule; }
        set
        {
            // The PV-specific and the generic module slots must point to the same module.
            InternalPVModule = value;
            InternalModule = value;
        }
    }
    #endregion

    #region Constructor

    /// <summary>
    /// Constructeur
    /// </summary>
    public InputAverageLivestockForm()
    {
        // Instanciation d'un module
        InitializeComponent();
        InitializeModule();

        Loaded += InputAverageLivestockForm_Loaded;
        // Commands raised by the import control are routed to this form.
        xAverageLivestockImport.CommandTarget = this;

        // With comma grouping, 1234.5678 shows as 1,234.568 for CH and as 1,234.57 elsewhere.
        if (Lanlavik.PV.Common.Right.FunctionManagerClientHelper.GetSolutionCountryCode() == "CH")
        {
            xInputQuantity.FormatText = "#,###,##0.###";
        }
        else
        {
            xInputQuantity.FormatText = "#,###,##0.##";
        }
    }

    /// <summary>
    /// Each time the form loads, index 1 makes the second tab of the detail control's tab control
    /// the default.
    /// </summary>
    private void InputAverageLivestockForm_Loaded(object sender, RoutedEventArgs e)
    {
        // Default tab
        xInputAverageLivestockDetailControl.xInputAverageLivestockExtendedTabControl.SelectedIndex = 1;
    }
    #endregion

    #region Protected methods

    protected override bool LoadData()
    {
        // The module's filter is refreshed from the form before loading. The method reports
        // success whatever the load finds.
        Module.AverageLivestockDefaultFilterSettings = GetCurrentFilter();
        Module.LoadData();
        return true;
    }

    /// <summary>
    /// Lance l'impression des effectifs moyens.
    /// </summary>
    private static void LaunchPrinting(FilterBase filter, System.Collections.Generic.List<Guid> selectedFarmIds, InputKinds inputKind)
    {
        // The printing form gets the same default filter settings that are passed below as
        // InputFilter.
        var printingForm = new Core.Printing.AverageLivestock.AverageLivestockPrintingForm(filter.DefaultFilterSettings);

        printingForm.ShowDialog(new DocumentPrintingParameters
        {
            InputFilter = filter,
            SelectedIds = selectedFarmIds,
            InputKind = inputKind,
            DetailPrintingParameters = new FarmSelectionPrintingParameters
            {
                FarmPrinting = FarmPrintings.Farm,
            },
        });
    }

    /// <summary>
    /// Nettoie le cache
    /// </summary>
    protected override void ClearCache()
    {
        Module.ClearCache();
    }

    /// <summary>
    /// Exécute la commande Imprimer
    /// </summary>
    private static void AverageLivestockPrintingCommand_Execute(object parameter)
    {
        InputAverageLivestockModule module;
        var filter = new FilterBase();

        // Dans le cas ou la commande s'execute à partir du formulaire, alors le parametre contient le module
        if (parameter is InputAverageLivestockModule)
        {
            // When launched from the form, the parameter is the module, and its own default filter
            // is used.
            module = (InputAverageLivestockModule)parameter;
            filter.DefaultFilterSettings = module.DefaultFilter;
        }
        else
        {
            // Otherwise a new module is built only to carry the context-wide default filter, so
            // both branches end with module.DefaultFilter set.
            module = new InputAverageLivestockModule();
            filter.DefaultFilterSettings = PVContextManager.DefaultFilterSettings;
            module.DefaultFilter = filter.DefaultFilterSettings;
        }

        // The farms to print are the FarmIds of whichever default filter was chosen above.
        LaunchPrinting(filter, module.DefaultFilter.FarmIds, InputKinds.AverageLivestockPrinting);
    }

    /// <summary>
    /// Exécute la commande PER Impression
    /// </summary>
    private static void PERPrintingCommand_Execute(object parameter)
    {
        // Unlike the average livestock command, this one ignores its parameter and sets no filter
        // or farm ids. The PER dialog receives only the farm input kind and the PER printing mode.
        var perPrintingParameters = new DocumentPrintingParameters
        {
            InputKind = Lanlavik.PV.Common.Lookup.InputKinds.Farm,
            DetailPrintingParameters = new FarmSelectionPrintingParameters
            {
                FarmPrinting = FarmPrintings.PERPrinting,
            },
        };

        // The dialog is shown modally through the proxy's shared instance.
        UIFormProxy<Core.Printing.PER.PERPrintingFormProxy>.Instance.ShowDialog(perPrintingParameters);
    }

    #endregion
}
