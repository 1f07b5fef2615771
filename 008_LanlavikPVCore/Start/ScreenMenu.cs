/*
 * Wraps the module host's presenter in a layout with a Screens menu built from a static table of
 * form types, grouped by the first namespace segment under the core namespace. Clicking an item
 * creates a new form by its parameterless constructor, applies the table's parameter if there is
 * one, and shows the form in the host. A command binding on the same panel opens settings screens
 * through their proxy singletons in the same way. Around must be given the host whose presenter it
 * wraps, because every Open call shows forms in that host.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lanlavik.Progiciel.Windows.Controls;
using Lanlavik.Progiciel.Windows.Host;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Spreading.Filter;
using Lanlavik.PV.Core.Migration;
using Lanlavik.Windows;
using UIForm = Lanlavik.Progiciel.Windows.UIForm;

namespace Lanlavik.PV.Client
{
    /// <summary>
    /// The start's menu of the screens that nothing else in the client opens (in the product, the framework's navigation
    /// shell opens them; it is not in the tree). Each is made by its constructor (none has a proxy), given the parameter
    /// its form reads (PrepareParamChanged) where it reads one, and shown in the module host. The settings command of the
    /// screens (ApplicationControl.ShowSettingsCommand, with the proxy of the settings screen a screen names in
    /// UIEntityForm.ShowSettingOn) opens that screen by its proxy in the module host too. The excluded spreading areas'
    /// filter form, whose screen is not in the tree (the map's filter shows its control in a tab), is shown as the screens
    /// show their filter forms, as a dialog, on a filter module made as the map's filter makes it (MapModeFilterModule).
    /// </summary>
    internal static class ScreenMenu
    {
        /// <summary>The screens, with what makes the parameter each is opened with (null: none).</summary>
        internal static readonly (Type Screen, Func<object> Param)[] Screens =
        {
            (typeof(Core.Analysis.IrrigationWater.InputIrrigationWaterAnalysisForm), null),
            (typeof(Core.Analysis.Leaf.InputLeafAnalysisForm), null),
            (typeof(Core.Characteristic.InputCharacteristicForm), () => Concept.ProductDestination),
            (typeof(Core.Characteristic.InputCharacteristicForm), () => Concept.Parcel),
            (typeof(Core.Characteristic.InputCharacteristicForm), () => Concept.CropZone),
            (typeof(Core.Characteristic.InputCharacteristicForm), () => Concept.Machinery),
            (typeof(Core.Economic.Harvest.InputHarvestInvoicePickingAutoConsumptionForm), null),
            (typeof(Core.Economic.Harvest.InputHarvestInvoiceStockedAndDeliveredForm), null),
            (typeof(Core.Economic.Operation.InputOperationPriceForm), null),
            (typeof(Core.Economic.OtherCreditCost.InputOtherCostForm), null),
            (typeof(Core.Economic.OtherCreditCost.InputOtherCreditForm), null),
            (typeof(Core.Economic.Supply.InputSupplyInvoiceForm), null),
            (typeof(Core.Economic.Supply.Inventory.InputSupplyInventoryForm), null),
            (typeof(Core.Economic.Supply.TransferInvoice.InputTransferInvoiceForm), null),
            (typeof(Core.Economic.UpdateSAVForm), () => "Stock"),
            (typeof(Core.Economic.UpdateSAVForm), () => "EconomicItem"),
            (typeof(Core.Equipment.InputCompanyEquipmentForm), null),
            (typeof(Core.Export.InputBOExportForm), null),
            (typeof(Core.Fertilizing.FertiParser), null),
            (typeof(Core.Fertilizing.FertiToolsTest), null),
            (typeof(Core.Fertilizing.InputAdvice.InputAdviceForm), null),
            (typeof(Core.Fertilizing.InputFertiDefaultValuesForm), null),
            (typeof(Core.Harvest.InputHarvestForm), null),
            (typeof(Core.Import.InputBOImportForm), null),
            (typeof(Core.List.AnimalCategory.InputAnimalCategoryForm), null),
            (typeof(Core.List.Burrying.InputBurryingDelayForm), null),
            (typeof(Core.List.Burrying.InputBurryingModeForm), null),
            (typeof(Core.List.City.InputCityPVForm), null),
            (typeof(Core.List.Claim.InputClaimForm), null),
            (typeof(Core.List.Crop.InputCropForm), null),
            (typeof(Core.List.HarvestYear.InputHarvestYearForm), null),
            (typeof(Core.List.Motivation.InputMotivationForm), null),
            (typeof(Core.List.Naming.InputNamingForm), null),
            (typeof(Core.List.Operation.InputOperationForm), null),
            (typeof(Core.List.Rootstock.InputRootstockForm), null),
            (typeof(Core.List.SoilKind.InputSoilKindForm), null),
            (typeof(Core.List.SupplyBatchNumber.DeleteSupplyBatchNumberForm), null),
            (typeof(Core.List.Target.InputTargetForm), null),
            (typeof(Core.List.Unit.InputPlotKindSurfaceUnitForm), null),
            (typeof(Core.List.Unit.InputUnit.InputUnitForm), null),
            (typeof(Core.List.Unit.InputUnitForm), null),
            (typeof(Core.List.ZNT.InputZNTKindForm), null),
            (typeof(Core.LoadTest.LoadTestLauncherForm), null),
            (typeof(Core.Map.Config.Sheet.InputSheetForm), null),
            (typeof(Core.Map.Config.SheetBusinessKind.InputSheetBusinessKindForm), null),
            (typeof(Core.Map.Config.SheetDataSource.InputSheetDataSourceForm), null),
            (typeof(Core.Map.InputSheetCategoryForm), null),
            (typeof(Core.Migration.WizardCustomerMigrationForm), () => new CustomerMigrationFormParameters
            {
                IEVisualCommunication = new IEVisualCommunication(),
                CustomerMigrationVisualCommunication = new CustomerMigrationVisualCommunication()
            }),
            (typeof(Core.Mobility.InputDeviceSyncForm), null),
            (typeof(Core.Mobility.SyncDeviceHistoryInfoForm), null),
            (typeof(Core.Mobility.Test.SynchronizationTestForm), null),
            (typeof(Core.Parcels.Plot.InputSpecification.InputFertiCeilingForm), null),
            (typeof(Core.Parcels.Plot.InputSpecification.InputSpecificationForm), null),
            (typeof(Core.Printing.Document.InputDocumentCategoryForm), null),
            (typeof(Core.Printing.Document.InputDocumentForm), null),
            (typeof(Core.Printing.Group.GrpPrintingForm), null),
            (typeof(Core.Printing.LicenceAndVolumetry.LicenceAndVolumetryPrintingForm), null),
            (typeof(Core.Printing.PrinterSettingsForm), null),
            (typeof(Core.Printing.Report.InputReportForm), null),
            (typeof(Core.Right.APISecret.APISecretGenerationForm), null),
            (typeof(Core.Right.InputRoleForm), null),
            (typeof(Core.Settings.DebugParamsSettingsForm), null),
            (typeof(Core.Settings.InputActionSettingsForm), null),
            (typeof(Core.Settings.InputAttractionSettingsForm), null),
            (typeof(Core.Settings.InputDefaultFilterSettingsForm), null),
            (typeof(Core.Settings.InputDiagnosisSettingsForm), null),
            (typeof(Core.Settings.InputEconomicSettingsForm), null),
            (typeof(Core.Settings.InputExchangeExportSettingsForm), null),
            (typeof(Core.Settings.InputFertiSettingsForm), null),
            (typeof(Core.Settings.InputGroupPrintingSettingsForm), null),
            (typeof(Core.Settings.InputImperialUnitSettingsForm), null),
            (typeof(Core.Settings.InputMapSettingsForm), null),
            (typeof(Core.Settings.InputPrintingSettingsForm), null),
            (typeof(Core.Settings.InputSpeSettingsSpeForm), null),
            (typeof(Core.Settings.InputSpeSettingsSpreadingPlanForm), null),
            (typeof(Core.Settings.InputSyncSettingsForm), null),
            (typeof(Core.Settings.InputUnitSettingsForm), null),
            (typeof(Core.Settings.InputUpdatesSettingsForm), null),
            (typeof(Core.SIEX.SiexDiagnosisInitForm), null),
            (typeof(Core.SpecificationDiagnosis.SpecificationDiagnosisResultUrlForm), null),
            (typeof(Core.Supply.ActiveSubstance.InputActiveSubstanceForm), null),
            (typeof(Core.Supply.Fertilizer.InputFertilizerForm), null),
            (typeof(Core.Supply.OtherSupply.InputOtherSupplyForm), null),
            (typeof(Core.Supply.Phyto.InputPhytoForm), null),
            (typeof(Core.Supply.Seed.InputSeedForm), null),
            (typeof(Core.Third.Company.InputCompanyForm), null),
            (typeof(Core.Third.CompanyLabor.InputCompanyLaborForm), null),
            (typeof(Core.Third.ExternalThird.InputCompanyExternalThirdForm), null),
            (typeof(Core.Third.ExternalThird.InputFarmExternalThirdForm), null),
            (typeof(Core.Third.Farm.DeleteFarmDataForm), null),
            (typeof(Core.Third.FarmLaborTeam.InputFarmLaborTeamForm), null),
            (typeof(Core.Wanaka.InputWanakaOfferForm), null),
            (typeof(Core.Wanaka.InputWanakaOrderForm), null)
        };

        /// <summary>The window's content: the menu above the module host's presenter.</summary>
        internal static FrameworkElement Around(ContentPresenter presenter, UIContentPresenter host)
        {
            var screens = new MenuItem { Header = "Screens" };
            // The group key is the first segment after the core prefix:
            // Core.List.Crop.InputCropForm gives List.Crop.InputCropForm and the group List.
            // GroupBy keeps first-appearance order, so groups and items follow the table's order.
            foreach (var group in Screens.GroupBy(s => Name(s.Screen).Split('.')[0]))
            {
                var groupItem = new MenuItem { Header = group.Key };
                foreach ((Type screen, Func<object> param) in group)
                {
                    // The parameter factory is invoked here only to label the item. Strings and
                    // other IConvertible values are added in brackets, so UpdateSAVForm with
                    // "Stock" reads Economic.UpdateSAVForm (Stock). An object such as the
                    // migration parameters adds no suffix. The factory runs again at click time.
                    var item = new MenuItem { Header = Name(screen) + (param?.Invoke() is IConvertible value ? " (" + value + ")" : "") };
                    // Each click creates a new form and a fresh parameter. A type without a public
                    // parameterless constructor throws only when clicked. The deconstructed loop
                    // variables are new on each iteration, so each handler keeps its own screen
                    // and factory.
                    item.Click += (sender, e) => Open(host, (UIForm)Activator.CreateInstance(screen), param?.Invoke());
                    groupItem.Items.Add(item);
                }
                screens.Items.Add(groupItem);
            }
            // This filter form is outside the table because it needs a module built first, and it
            // is shown modally instead of in the host.
            var excludedSPAreaFilter = new MenuItem { Header = Name(typeof(ExcludedSPAreaBusinessFilterForm)) };
            excludedSPAreaFilter.Click += (sender, e) => ExcludedSPAreaFilterForm().ShowDialog();
            screens.Items.Add(excludedSPAreaFilter);
            var menu = new Menu();
            menu.Items.Add(screens);
            DockPanel.SetDock(menu, Dock.Top);
            // The menu is docked top before it is added; the presenter, added last, fills the
            // rest.
            var panel = new DockPanel { Children = { menu, presenter } };
            // The binding is placed on the panel so the routed settings command, raised from a
            // form inside the presenter, bubbles up to it. It is enabled only when its parameter
            // is a Type, which is then read as the proxy type whose singleton supplies the form.
            panel.CommandBindings.Add(new CommandBinding(ApplicationControl.ShowSettingsCommand,
                (sender, e) => Open(host, (UIForm)ProxyOf((Type)e.Parameter).GetInstance(), null),
                (sender, e) => e.CanExecute = e.Parameter is Type));
            return panel;
        }

        private static void Open(UIContentPresenter host, UIForm form, object param)
        {
            // A null parameter skips SetParam entirely, so screens with no factory are shown
            // without any parameter call.
            if (param != null)
                form.SetParam(param);
            host.Show(form);
        }

        private static UIForm ExcludedSPAreaFilterForm()
        {
            // Order matters here. The filter module is built from the host's default filter module
            // and the host, then loads its filter, and is assigned back to the host before the
            // form is created on it.
            var host = new InputExcludedSPAreaModule();
            var filterModule = new ExcludedSPAreaBusinessFilterModule(host.DefaultFilterModule, host);
            filterModule.LoadFilter();
            host.BusinessFilterModule = filterModule;
            return new ExcludedSPAreaBusinessFilterForm(filterModule);
        }

        /// <summary>The proxy of a screen (XFormProxy : UIFormProxy&lt;XFormProxy&gt;): the one instance the code uses.</summary>
        private static UIFormProxy ProxyOf(Type proxy)
        {
            // FlattenHierarchy lets a public static Instance declared on the generic base be found
            // from the derived proxy type. GetValue takes null because the property is static. If
            // there is no such property, GetProperty returns null and the call throws.
            return (UIFormProxy)proxy.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
        }

        private static string Name(Type screen)
        {
            // Removes as many leading characters as the core prefix has, without checking that
            // prefix. For example, Lanlavik.PV.Core.Harvest.InputHarvestForm becomes
            // Harvest.InputHarvestForm.
            return screen.FullName.Substring("Lanlavik.PV.Core.".Length);
        }
    }
}
