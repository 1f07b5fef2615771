/*
 * Provides a lookup of sheet data sources whose rows come from the singleton
 * LookupSheetDataSourceDataProvider, filtered by the lookup's Params.Entity and shown by name, and
 * an input form for sheets. The lookup talks to its surroundings through the footer notifier: it
 * asks it whether adding is allowed when computing its add right, and after a successful add
 * dialog it sends the new source's Id so listeners can react. InputSheetForm creates its
 * InputSheetModule on construction and vetoes the Delete command when the selection holds no
 * deletable sheet.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.SheetDataSource;
using Lanlavik.PV.Core.Map.Config.SheetDataSource.InputSheetDataSource;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
    public class LookupSheetDataSourceModule : UICustomLookupModule<LookupSheetDataSourceModule, LookupSheetDataSource, Guid, LookupSheetDataSourceFilter>
    {
        protected override IEnumerable<LookupSheetDataSource> LoadEntities()
        {
            BusinessResult br;
            // Params.Entity is the filter handed to the provider, which serves from its cache
            // after the first load; violations are turned into an exception by ThrowBusinessResult
            // rather than returned alongside the list.
            var retVal = InstanceFor<LookupSheetDataSourceDataProvider>(LookupSheetDataSourceDataProvider.Description).GetEntities(Params.Entity, out br);
            if (br.HasViolations())
                ThrowBusinessResult(br);
            return retVal;
        }

        protected override string ViewToText(EntityViewBase<LookupSheetDataSource> view)
        {
            return view.Entity.Name;
        }
        protected override LookupSheetDataSource KeyToEntity(Guid key)
        {
            // GetEntity looks the key up in the provider's cache with a fresh Id-only filter,
            // without this lookup's filter, so a key outside the filtered list still resolves.
            return InstanceFor<LookupSheetDataSourceDataProvider>(LookupSheetDataSourceDataProvider.Description).GetEntity(key);
        }

        public RightType CanAddOverrideRightType
        {
            get
            {
                // The footer notifier is asked with level Remove; handlers answer through
                // CanExecute, and a false value after Notify withdraws the add right (None instead
                // of Add).
                var un = new SheetDataSourceFooterNotifierEventArgs();
                un.NotifierLevel = FooterNotifierLevel.Remove;
                InstanceFor<UINotifier<SheetDataSourceFooterNotifierEventArgs>>(LookupSheetDataSourceFooterNotifierDescription.Description).Notify(un);
                if (!un.CanExecute)
                    return RightType.None;

                return RightType.Add;
            }
        }

        private static void AddSheetDataSourceCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupSheetDataSourceModule> e)
        {
            var un = new SheetDataSourceFooterNotifierEventArgs();
            un.NotifierLevel = FooterNotifierLevel.Refresh;

            InputSheetDataSourceModule detailModule = new InputSheetDataSourceModule();
            // Raster sheet kinds open the input form preset for RasterDatasource; every other kind
            // gets VectorWMS.
            var mapType = UIMapHelper.IsRasterSheet(e.EntityView.Params.Entity.SheetBusinessKindKind)
                        ? SheetBusinessKindType.RasterDatasource
                        : SheetBusinessKindType.VectorWMS;
            detailModule.AddSheetDataSource(mapType);

            InputSheetDataSourceDetailControl detailControl = new InputSheetDataSourceDetailControl();
            detailControl.DataContext = detailModule.CurrentItems;  // set data binding

            // Listeners hear of the new source only when the dialog returns OK and the input
            // module's current item holds a non-empty Id; the level is switched to Add before
            // sending.
            if (new UIModalForm(detailModule, detailControl, ApplicationResources.Instance.GetString("Core.Map.Config.SheetDataSource.InputSheetDataSourceForm.FormTitle")).ShowDialog(false) == DialogResult.OK
                && detailModule.CurrentItems.CurrentItem.Id != Guid.Empty)
            {
                un.NotifierLevel = FooterNotifierLevel.Add;
                un.AddedEntityId = detailModule.CurrentItems.CurrentItem.Id;

                e.EntityView.InstanceFor<UINotifier<SheetDataSourceFooterNotifierEventArgs>>(LookupSheetDataSourceFooterNotifierDescription.Description).Notify(un);
            }
        }

        /// <summary>
        /// Registers the command under the name AddSheetDataSourceCommand and binds it to the
        /// static handler above; the instance property below reads it through GetValue.
        /// </summary>
        public static readonly ViewBase<UILookupModuleEntity<LookupSheetDataSource, LookupSheetDataSourceFilter>>.ViewCommandProperty<LookupSheetDataSourceModule> AddSheetDataSourceCommandProperty = new ViewBase<UILookupModuleEntity<LookupSheetDataSource, LookupSheetDataSourceFilter>>.ViewCommandProperty<LookupSheetDataSourceModule>
            (
            "AddSheetDataSourceCommand",
            AddSheetDataSourceCommandProperty_Execute
            );

        public ViewCommand AddSheetDataSourceCommand
        {
            get { return GetValue(AddSheetDataSourceCommandProperty); }
        }
    }

    /// <summary>
    /// Logique d'affichage du Formulaire « Feuilles utilisées » de l'entité Feuilles fond de carte.
    /// </summary>
    public partial class InputSheetForm : UIEntityForm.UIEntityForm
    {
        private void InitializeModule()
        {
            Module = new InputSheetModule();
        }

        public InputSheetModule Module
        {
            get { return (InputSheetModule)InternalModule; }
            // Both module slots must hold the same instance, since the getter reads InternalModule
            // back with a cast.
            set 
            { 
                InternalPVModule = value; 
                InternalModule = value; 
            }
        }

        public InputSheetForm()
        {
            InitializeComponent();
            InitializeModule();
            // Module must already exist here, so InitializeModule has to run before this
            // subscription.
            Module.Manager.PreviewCommandCanExecute += new EventHandler<PreviewCommandEventArgs>(Manager_PreviewCommandCanExecute);
        }

        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            // pour la suppression des feuilles, si aucune ne peut être supprimée, on ne peut pas supprimer
            if (e.Command.Equals(UIModuleManager.DeleteCommand))
            {
                // Delete stays allowed only if at least one selected sheet has IsSystem equal to
                // 0; an empty selection, or one of system sheets only (for example two sheets with
                // IsSystem 1), disables it. Other commands are not touched.
                if (!Module.CurrentItems.SelectedItems.Where((selectedItem) => selectedItem.IsSystem == 0).Any())
                {
                    e.CanExecute = false;
                }
            }
        }

        protected override bool LoadData()
        {
            // Loading is delegated to the module; the form always reports success.
            Module.LoadData();

            return true;
        }
    }
}
