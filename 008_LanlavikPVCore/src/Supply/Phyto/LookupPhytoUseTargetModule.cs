/*
 * Drives the lookup of phyto use targets, which mixes referential entries with user entries.
 * Entities come from the service-scoped phyto use target data provider, sorted by columns built
 * once from a default kind column plus the base lookup format. The add command opens a modal
 * target input form and reports the outcome to footer listeners through a notifier, and the same
 * notifier gates the add right. When a referential user-code entry is chosen, AddUserDataEntity
 * copies it into a new user target through the input target service and swaps the lookup entry for
 * the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.List.Target.InputTarget;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    public class LookupPhytoUseTargetModule : LookupReferentialModule<LookupPhytoUseTargetModule, LookupPhytoUseTarget, LookupPhytoUseTargetView, Guid, LookupPhytoUseTargetFilter>
    {
        /// <summary>
        /// Registers the add command for the view, and its execution is handled by the static
        /// AddTargetCommandProperty_Execute.
        /// </summary>
        public static readonly ViewCommandProperty<LookupPhytoUseTargetModule> AddTargetCommandProperty = new ViewCommandProperty<LookupPhytoUseTargetModule>(
            "AddTargetCommand",
            AddTargetCommandProperty_Execute );

        /// <summary>
        /// Sort columns are built on the first format load and reused afterwards, and null means
        /// they are not built yet.
        /// </summary>
        private List<SortedColumn> _sortColumns;

        public LookupPhytoUseTargetModule()
        {
            // Subscribing in the constructor makes the sort format apply every time the manager
            // loads a format state.
            Manager.LoadFormatState += new EventHandler<Lanlavik.Windows.Data.FormatStateEventArgs>(Manager_LoadFormatState);
        }

        private void Manager_LoadFormatState(object sender, Lanlavik.Windows.Data.FormatStateEventArgs e)
        {
            BusinessResult businessResult = null;
            // This list is built only once: the kind column sorts first, and the base lookup
            // format columns for the current setting mode and form are appended after it.
            if (_sortColumns == null)
            {
                // colonnes Sort par Defaut
                _sortColumns = new List<SortedColumn>();
                _sortColumns.Add(new SortedColumn { Direction = SortDirection.Ascending, Name = "xPhytoUseTargetKind" });
                //format Base
                _sortColumns = _sortColumns.Concat(ServiceProviderHelper<IFormatService>.Instance.GetSortLookupFormat(PVContextManager.CurrentSettingMode, e.MainFormatState.IdForm, out businessResult)).ToList();
                // SortOrder is renumbered by position so the default column stays first; with two
                // base columns the orders become 0, 1 and 2.
                for (int i = 0; i < _sortColumns.Count; i++)
                {
                    _sortColumns[i].SortOrder = i;
                }
            }
            // This runs on every format load, with the cached list passed by reference so the
            // helper can update or replace it for later loads.
            FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref businessResult);

            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
        }
        public ViewCommand AddTargetCommand
        {
            get { return GetValue(AddTargetCommandProperty); }
        }

        static void AddTargetCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupPhytoUseTargetModule> e)
        {
            // The same args object serves the list-level check and, after a saved input, the add
            // notification.
            TargetFooterNotifierEventArgs e1 = new TargetFooterNotifierEventArgs();
            e1.NotifierLevel = FooterNotifierLevel.ListOfEntities;
            e.EntityView.InstanceFor<UINotifier<TargetFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.TargetFooterNotifierDescription).Notify(e1);
            // A listener answering the ListOfEntities notification can set CancelAdd to stop
            // before any form is built.
            if (!e1.CancelAdd)
            {
                InputTargetModule module = new InputTargetModule();
                // A blank item is added so the detail control, bound to CurrentItems, edits a new
                // target.
                module.CurrentItems.Add();
                InputTargetDetailControl view = new InputTargetDetailControl();
                view.DataContext = module.CurrentItems;
                UIModalForm form = new UIModalForm(module, view, Lanlavik.ApplicationResources.Instance.GetString("Core.List.Target.InputTargetForm.NewTargetTitle"));
                List<TargetKinds> targetKinds = new List<TargetKinds>(((TargetKinds[])Enum.GetValues(typeof(TargetKinds))));
                BusinessResult bresult;
                HashSet<int> targetKindsIds = new HashSet<int>();
                // Every TargetKinds value except None is collected, so the new module's target
                // kind provider is filled with exactly those kinds.
                foreach (TargetKinds line in targetKinds)
                {
                    if (line != TargetKinds.None)
                    {
                        targetKindsIds.Add((int)line);
                    }
                }
                var dataProvider = module.InstanceFor<LookupTargetKindDataProvider>(LookupTargetKindDataProvider.ContextDescription);
                LookupTargetKindFilter filter = new LookupTargetKindFilter();
                filter.LoadingLevel = LoadingLevel.FillForThisUI;
                filter.IdsToLoad = targetKindsIds;
                // The provider is filled at FillForThisUI level before the dialog opens, and its
                // business result goes through ThrowBusinessResult before the form is shown.
                dataProvider.InitEntities(filter, out bresult);
                e.EntityView.ThrowBusinessResult(bresult);
                if (form.ShowDialog(false) == Lanlavik.Windows.DialogResult.OK)
                {
                    // An empty Id means no target was saved, so listeners only get the second
                    // notification, carrying AddEntity and the new id, when the item got one.
                    if (module.CurrentItems.CurrentItem.Id != Guid.Empty)
                    {
                        e1.NotifierLevel = FooterNotifierLevel.AddEntity;
                        e1.AddedEntityId = module.CurrentItems.CurrentItem.Id;
                        e.EntityView.InstanceFor<UINotifier<TargetFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.TargetFooterNotifierDescription).Notify(e1);
                    }
                }
            }
        }

        public Lanlavik.Rights.RightType CanAddOverrideRightType
        {
            get
            {
                // Footer listeners answer the AccessRights query by setting CanExecute.
                TargetFooterNotifierEventArgs e = new TargetFooterNotifierEventArgs();
                e.NotifierLevel = FooterNotifierLevel.AccessRights;
                this.InstanceFor<UINotifier<TargetFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.TargetFooterNotifierDescription).Notify(e);
                if (e.CanExecute)

                {
                    // Full is returned only when a listener allows it and the rights function with
                    // code "83" exists with Full rights; every other case gives None.
                    Lanlavik.Rights.Function function = Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("83");
                    if (function != null && function.RightType == Lanlavik.Rights.RightType.Full)
                    {
                        return Lanlavik.Rights.RightType.Full;
                    }
                }
                return Lanlavik.Rights.RightType.None;
            }
        }

        protected override IEnumerable<LookupPhytoUseTarget> LoadEntities()
        {
            BusinessResult businessResult;
            // The lookup's current filter entity is passed unchanged, and violations are raised
            // instead of returning what was loaded.
            IEnumerable<LookupPhytoUseTarget> lookupExpenseUseTarget = this.InstanceFor<LookupPhytoUseTargetDataProvider>(LookupPhytoUseTargetDataProvider.ContextDescription).GetEntities(Params.Entity, out businessResult);
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
            return lookupExpenseUseTarget;
        }

        protected override string ViewToText(LookupPhytoUseTargetView view)
        {
            return view.Entity.Name;
        }

        protected override LookupPhytoUseTarget KeyToEntity(Guid key)
        {
            return this.InstanceFor<LookupPhytoUseTargetDataProvider>(LookupPhytoUseTargetDataProvider.ContextDescription).GetEntity(key);
        }

        protected override LookupPhytoUseTarget AddUserDataEntity(LookupPhytoUseTarget referentialEntity, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            LookupPhytoUseTarget lookupPhytoUseTarget = null;
            // Only user-code entries are copied; for any other kind the method returns null with
            // an empty business result.
            if (referentialEntity.PhytoUseTargetKind == PhytoUseTargetKinds.UserCode)
            {
                HashSet<Guid> ids = new HashSet<Guid>();
                ids.Add(referentialEntity.Id);

                LookupTargetFilter filter;
                filter = new LookupTargetFilter();
                filter.LoadingLevel = LoadingLevel.FillForThisUI;
                filter.DataKinds = DataKinds.OnlyCoopDefinition;
                filter.IdsToLoad = ids;

                // This loads the referential target into the target data provider with
                // DataKinds.OnlyCoopDefinition. The returned list is discarded, and GetEntity then
                // reads the entry from that provider. This load's business result replaces the one
                // created above and collects the checks that follow.
                this.InstanceFor<LookupTargetDataProvider>().GetEntities(filter, out businessResult);
                LookupTarget lookupTarget = this.InstanceFor<LookupTargetDataProvider>().GetEntity(referentialEntity.Id);

                //Remplissage de la Target à partir du LookupTarget récupéré du ReferentialDb
                Target target = new Target();
                TargetRule targetRule = new TargetRule();
                // Defaults are set first so the copied fields below override them; NationalId
                // keeps the link to the referential id.
                targetRule.InitializeTargetDefaultValues(target, businessResult);
                target.Name = lookupTarget.Name;
                target.TargetKindId = lookupTarget.TargetKindId;
                target.IsVisible = (short)1;
                target.NationalId = referentialEntity.Id;
                target.EDICode = lookupTarget.EDICode;

                // Required fields are checked against the rights function with code "13". Any
                // violation stops the copy, and null is returned with that result.
                targetRule.CheckRequiredTargetFields(target, Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("13"), businessResult);

                if (!businessResult.HasViolations())
                {
                    BusinessResult bresultLocal = null;
                    // target.Id is read after this call to give the new lookup entry its id.
                    ServiceProviderHelper<IInputTargetService>.Instance.AddTarget(target, out bresultLocal);
                    if (!bresultLocal.HasViolations())
                    {
                        //Ajout de la cible dans le ApplicationDb
                        lookupPhytoUseTarget = new LookupPhytoUseTarget();
                        lookupPhytoUseTarget.Id = target.Id;
                        lookupPhytoUseTarget.IsReferential = (short)0;
                        lookupPhytoUseTarget.Name = target.Name;
                        lookupPhytoUseTarget.PhytoUseTargetKind = PhytoUseTargetKinds.UserCode;
                        lookupPhytoUseTarget.PhytoUseTargetKindLabel = referentialEntity.PhytoUseTargetKindLabel;

                        // The referential entry is removed before the user copy is added, so the
                        // lookup shows the new user target in its place.
                        this.InstanceFor<LookupPhytoUseTargetDataProvider>(LookupPhytoUseTargetDataProvider.ContextDescription).RemoveEntity(referentialEntity.Id);
                        this.InstanceFor<LookupPhytoUseTargetDataProvider>(LookupPhytoUseTargetDataProvider.ContextDescription).AddEntity(lookupPhytoUseTarget);
                    }
                    else
                    {
                        // Service violations are merged into the returned result, null is returned
                        // and the lookup is left unchanged.
                        businessResult.Merge(bresultLocal);
                    }
                }

            }
            return lookupPhytoUseTarget;
        }

        protected override bool IsReferentialEntity(LookupPhytoUseTarget entity)
        {
            // Only the value 1 marks a referential entry; 0, as set on user copies above, and any
            // other value count as user data.
            return (entity.IsReferential == 1);
        }
    }
}
