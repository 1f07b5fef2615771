/*
 * Backs a lookup of external thirds: entities come from the LookupExternalThirdDataProvider
 * instance, keys are resolved through it, and each view is shown as its name, followed by its
 * first name when it has one. The add command first asks the footer notifier for context, then
 * opens a modal entry form for a new third in a mode chosen from that context. After a save it
 * invalidates the provider and notifies again with the new id. The creation-right property and the
 * add command use the same notifier description at different notifier levels. The constructor
 * hooks format-state loading so saved sort settings fill the sort column list.
 */
namespace Lanlavik.PV.Core.Third.ExternalThird {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Lanlavik.Windows;
    using Lanlavik.Windows.Lookups;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Right;
    using Lanlavik.PV.Common.Third;
    using Lanlavik.PV.Common.Third.ExternalThird;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data.FormatState;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Core.Rules;
    using Lanlavik.Windows.Input;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows.Rights;
    using Lanlavik.Rights;
    using Lanlavik.Data;
    using Lanlavik.Data.Query;
    using FunctionManager = global::Lanlavik.Windows.Rights.FunctionManager;

    /// <summary>
    /// Module de recherche d'un tiers non partenaire.
    /// </summary>
    public class LookupExternalThirdModule : UICustomLookupModule<LookupExternalThirdModule, LookupExternalThird, System.Guid, LookupExternalThirdFilter> {

        #region Variables privées

        /// <summary>
        /// Filled from the main format state when the manager loads one; passed by ref so the
        /// helper can replace the list itself.
        /// </summary>
        private List<SortedColumn> _sortColumns;

        #endregion

        /// <summary>
        /// Constructeur.
        /// </summary>
        public LookupExternalThirdModule() {
            // Subscribed once per module instance, so every format state the manager loads goes
            // through the sort step below.
            Manager.LoadFormatState += Manager_LoadFormatState;
        }

        #region BO-operations

        /// <summary>
        /// Commande d'ajout d'un tiers externe à la saisie directe.
        /// </summary>
        public ViewCommand AddExternalThirdCommand {
            get {
                return GetValue(AddExternalThirdCommandProperty);
            }
        }

        /// <summary>
        /// Représente la description de la commande 'AddExternalThirdCommand'.
        /// </summary>
        public static readonly ViewCommandProperty<LookupExternalThirdModule> AddExternalThirdCommandProperty = new ViewCommandProperty<LookupExternalThirdModule>("AddExternalThirdCommand", AddExternalThirdCommandProperty_Execute);

        /// <summary>
        /// Opérations executées quand la <see cref="AddExternalThirdCommandProperty"/> est activée.
        /// </summary>
        private static void AddExternalThirdCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupExternalThirdModule> e) {
            // Vérifie si l'éxécution de commande est possible
            ExternalThirdFooterNotifierEventArgs args = new ExternalThirdFooterNotifierEventArgs();
            args.NotifierLevel = FooterNotifierLevel.Commands;
            // At Commands level the listener fills args (farm group, company-only flag, third
            // kind), which decide whether a modal opens and how it is set up.
            e.EntityView.InstanceFor(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notify(args);

            // Reduces to: a non-empty FarmGroupId or IsOnlyCompanyThird; when neither holds, the
            // command does nothing.
            if ((!GuidHelper.IsNullOrEmpty(args.FarmGroupId) && !args.IsOnlyCompanyThird) || args.IsOnlyCompanyThird) {
                InputExternalThirdModule module = new InputExternalThirdModule();
                // IsOnlyCompanyThird takes priority over the farm group: with both set, the mode
                // is CompanyExternalThird.
                if (args.IsOnlyCompanyThird) {
                    module.Mode = ExternalThirdMode.CompanyExternalThird;
                } else {
                    module.Mode = ExternalThirdMode.LookupExternalThird;
                }

                // The new item is created from the notifier args before the control is bound, so
                // the form opens with those values already in place.
                module.NewExternalThird(args);

                InputExternalThirdDetailControl control = new InputExternalThirdDetailControl();
                control.DataContext = module.CurrentItems;

                // The title depends on args.ThirdKind; see BuildModalTitle for how several kinds
                // combine.
                UIModalForm form = new UIModalForm(module, control, BuildModalTitle(args.ThirdKind));
                if (form.ShowDialog(false) == DialogResult.Ok) {
                    // An OK result alone is not enough: the new item must also have been given a
                    // non-empty Id before anything is reported back.
                    if (module.CurrentItems.CurrentItem.Id != Guid.Empty) {
                        args.NotifierLevel = FooterNotifierLevel.Save;
                        args.AddedEntityId = module.CurrentItems.CurrentItem.Id;

                        // Si le paramètre de la commande vaut "Producer", le tiers ajouté est un producteur.
                        if (e.Parameter != null && string.Equals("Producer", e.Parameter.ToString())) {
                            // The match is exact and case-sensitive, so "producer" leaves
                            // IsProducer false.
                            args.IsProducer = true;
                        }

                        // The provider is invalidated before the Save notification, so the new
                        // third can appear in the lookup's entities.
                        e.EntityView.InstanceFor(LookupExternalThirdDataProvider.Description).Invalidate();
                        e.EntityView.InstanceFor(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notify(args);
                    }
                }
            }
        }
        #endregion

        #region BO-events

        /// <summary>
        /// Construit le texte du titre pour l'interface modale de saisie d'un nouveau tiers.
        /// </summary>
        /// <param name="thirdKind">Nature du tiers.</param>
        /// <returns>Le titre de la modale de saisie.</returns>
        private static string BuildModalTitle(ThirdKind thirdKind) {
            // The generic "new third" title is the fallback for a null kind, for a kind with no
            // flag set, and for any kind with two or more flags set.
            string title = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NewExternalThirdTitle");

            // The first true flag, in this fixed order, sets a kind-specific title; any later true
            // flag replaces it with the generic title, and it stays generic from then on. Example:
            // IsLaboratory alone gives the laboratory title; IsClient with IsSupplier gives the
            // generic title.
            if (thirdKind != null) {
                string kindTitle = string.Empty;

                if (thirdKind.IsClient) {
                    kindTitle = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NewClientTitle");
                }

                if (thirdKind.IsEquipmentSupplier) {
                    if (string.IsNullOrEmpty(kindTitle)) {
                        kindTitle = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NewEquipmentSupplierTitle");
                    } else {
                        kindTitle = title;
                    }
                }

                if (thirdKind.IsLaboratory) {
                    if (string.IsNullOrEmpty(kindTitle)) {
                        kindTitle = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NewLaboratoryTitle");
                    } else {
                        kindTitle = title;
                    }
                }

                if (thirdKind.IsOwner) {
                    if (string.IsNullOrEmpty(kindTitle)) {
                        kindTitle = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NewOwnerTitle");
                    } else {
                        kindTitle = title;
                    }
                }

                if (thirdKind.IsServiceProvider) {
                    if (string.IsNullOrEmpty(kindTitle)) {
                        kindTitle = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NewServiceProviderTitle");
                    } else {
                        kindTitle = title;
                    }
                }

                if (thirdKind.IsSupplier) {
                    if (string.IsNullOrEmpty(kindTitle)) {
                        kindTitle = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NewSupplierTitle");
                    } else {
                        kindTitle = title;
                    }
                }

                if (thirdKind.IsWorkProvider) {
                    if (string.IsNullOrEmpty(kindTitle)) {
                        kindTitle = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NewWorkProviderTitle");
                    } else {
                        kindTitle = title;
                    }
                }

                if (thirdKind.IsEffluentProducerReceiver) {
                    if (string.IsNullOrEmpty(kindTitle)) {
                        kindTitle = ApplicationResources.Instance.GetString("Core.Third.ExternalThird.InputExternalThirdForm.NewEffluentProducerReceiverTitle");
                    } else {
                        kindTitle = title;
                    }
                }

                // An empty kindTitle means no flag was set, so the generic title is kept.
                if (!string.IsNullOrEmpty(kindTitle)) {
                    title = kindTitle;
                }
            }
            return title;
        }

        /// <summary>
        /// Le Droit de Création ou du Tiers Readonly.
        /// </summary>
        public RightType CanAddOverrideRightType {
            get {
                // Asks the notifier at CanCommand level whether adding is allowed right now,
                // separately from the user's rights.
                ExternalThirdFooterNotifierEventArgs args = new ExternalThirdFooterNotifierEventArgs();
                args.NotifierLevel = FooterNotifierLevel.CanCommand;
                InstanceFor(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notify(args);

                // Both conditions must hold; otherwise the override is None. The function code is
                // passed as it stands.
                if (args.CanExecute && Lanlavik.PV.Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "23")) {
                    return RightType.Modification;
                }
                return RightType.None;
            }
        }

        #region Chargement format d'état

        /// <summary>
        /// Evènement appelé lors du chargement d'un état d'affichage.
        /// </summary>
        private void Manager_LoadFormatState(object sender, FormatStateEventArgs e) {
            // Starts as the default value and is filled by the helper through ref; any violations
            // stop the format-state load with an error.
            BusinessResult businessResult = default(BusinessResult);
            FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref businessResult);
            if (businessResult.HasViolations()) {
                this.ThrowBusinessResult(businessResult);
            }
        }

        #endregion

        #endregion

        #region BO-methods

        /// <summary>
        /// Converti la vue en texte.
        /// </summary>
        protected override string ViewToText(EntityViewBase<LookupExternalThird> view) {
            // Name and first name are joined by a single space; a null or empty first name gives
            // the name alone, with no trailing space.
            if (!string.IsNullOrEmpty(view.Entity.FirstName)) {
                return view.Entity.Name + " " + view.Entity.FirstName;
            }
            return view.Entity.Name;
        }

        /// <summary>
        /// Converti la clé en entité.
        /// </summary>
        protected override LookupExternalThird KeyToEntity(Guid key) {
            // Resolution goes through the same provider instance that LoadEntities reads and that
            // the add command invalidates.
            return this.InstanceFor(LookupExternalThirdDataProvider.Description).GetEntity(key);
        }

        /// <summary>
        /// Charge les lignes qui pourront être recherchées.
        /// </summary>
        protected override IEnumerable<LookupExternalThird> LoadEntities() {
            BusinessResult businessResult;
            // Params.Entity carries the lookup parameters to the provider; the provider also
            // reports any business violations through the out result.
            var entities = this.InstanceFor(LookupExternalThirdDataProvider.Description).GetEntities(Params.Entity, out businessResult);
            // Violations are thrown before the entities are returned, so a failed load never hands
            // back a partial list.
            if (businessResult.HasViolations()) {
                this.ThrowBusinessResult(businessResult);
            }
            return entities;
        }

        /// <summary>
        /// Fonction de filtre appelée après une action de filtre.
        /// </summary>
        protected override IEnumerable<EntityViewBase<LookupExternalThird>> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion) {
            // The error message is shown only once the criteria text reaches the minimum length;
            // with a minimum of 3, "ab" gives false and "abc" gives true.
            options.WithErrorMessage = param.Criteria.ToString().Length >= Params.Entity.FilterValueMinLength;
            // Filtering itself is left to the base class; only the error-message option is set
            // here.
            return base.Filter(param, options, out autocompletion);
        }

        #endregion

    }
}
