/*
 * Provides a harvest-year lookup whose rows come from the lookup data provider and display as the
 * year number, plus a command that adds a year. The add command first sends a shared event-args
 * object to the footer notifier at the Add level and reads CanExecute back. If allowed, it opens
 * the add dialog, resolves the returned year to an existing lookup entity, may copy that entity's
 * hidden state, calls the input service, and re-notifies with the created year.
 * CanAddOverrideRightType asks the same notifier at the Right level and combines the answer with a
 * creation right check. The static HarvestYearsChanged event fires after every dialog that returns
 * a year.
 */
namespace Lanlavik.PV.Core.List.HarvestYear
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Lanlavik.ComponentModel;
    using Lanlavik.Windows.Lookups;
    using Lanlavik.Windows.Input;
    using Lanlavik.Data;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using Lanlavik.Windows;
    using Lanlavik.Rights;
    using Lanlavik.PV.Common.List.HarvestYear;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Core.Contracts.List.HarvestYear;

    /// <summary>
    /// Module Lookup LookupHarvestYear
    /// </summary>
    public class LookupHarvestYearModule : UICustomLookupModule<LookupHarvestYearModule, LookupHarvestYear, Guid, LookupHarvestYearFilter>
    {
        /// <summary>
        /// Commande d'ajout des annuaires
        /// </summary>
        public static readonly ViewCommandProperty<LookupHarvestYearModule> AddHarvestYearCommandProperty = new ViewCommandProperty<LookupHarvestYearModule>(
           "AddHarvestYearCommand",
           AddHarvestYearCommandProperty_Execute);

        /// <summary>
        /// Commande d'ajout d'un annuaire
        /// </summary>
        public ViewCommand AddHarvestYearCommand
        {
            get { return GetValue(AddHarvestYearCommandProperty); }
        }

        private static void AddHarvestYearCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupHarvestYearModule> e)
        {
            // One args object serves both notifications: CanExecute is read back from it after the
            // first Notify, and it is sent again later with a different level and the new year
            // attached.
            Core.List.HarvestYearFooterNotifierEventArgs notifierEventArgs = new Core.List.HarvestYearFooterNotifierEventArgs();
            notifierEventArgs.NotifierLevel = Common.FooterNotifierLevel.Add;
            e.EntityView.InstanceFor<UINotifier<Core.List.HarvestYearFooterNotifierEventArgs>>(Core.List.ListFooterNotifierDescriptions.HarvestYearFooterNotifierDescription).Notify(notifierEventArgs);

            if (notifierEventArgs.CanExecute)
            {
                AddHarvestYearForm frm = new AddHarvestYearForm();

                // Only an OK result goes on; any other result leaves the lookup unchanged and
                // raises no event.
                if (frm.ShowDialog(false) == DialogResult.OK)
                {
                    Common.List.HarvestYear.HarvestYear harvestYear = frm.Module.AddingHarvestYear;

                    if (harvestYear != null)
                    {
                        // The provider maps the new year's Id to a lookup key, which is then
                        // resolved to an entity; if that gives null, the service is never called,
                        // but HarvestYearsChanged still fires.
                        Guid harvestYearId = e.EntityView.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetHarvestYear(harvestYear.Id);
                        LookupHarvestYear hy = e.EntityView.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestYearId);

                        if (hy != null)
                        {
                            // An earlier new year inherits a hidden state: new YearId 5 against a
                            // found YearId 6 with IsVisible 0 gives IsVisible 0; an equal or later
                            // year, or a visible found entity, leaves the new year's value as it
                            // came from the dialog.
                            if (harvestYear.YearId < hy.YearId && hy.IsVisible == 0)
                            {
                                harvestYear.IsVisible = 0;
                            }

                            // Only a result without violations leads to the SpecificTreatment
                            // notification carrying the added Id and year; violations are not
                            // shown here.
                            if (!ServiceProviderHelper<IInputHarvestYearService>.Instance.AddHarvestYear(harvestYear).HasViolations())
                            {
                                notifierEventArgs.NotifierLevel = Common.FooterNotifierLevel.SpecificTreatment;
                                notifierEventArgs.AddedEntityId = harvestYear.Id;
                                notifierEventArgs.CreatedHarvestYear = harvestYear;
                                e.EntityView.InstanceFor<UINotifier<Core.List.HarvestYearFooterNotifierEventArgs>>(Core.List.ListFooterNotifierDescriptions.HarvestYearFooterNotifierDescription).Notify(notifierEventArgs);
                            }
                        }

                        // Raised for every returned year whether or not the add succeeded, so
                        // subscribers refresh even after a skipped or failed add.
                        OnHarvestYearsChanged(sender);
                    }
                }
            }
        }

        /// <summary>
        /// Occure lorsque les annuaires sont modifiés
        /// </summary>
        public static event EventHandler<EventArgs> HarvestYearsChanged;

        /// <summary>
        /// Occure lorsque les annuaires sont modifiés
        /// </summary>
        /// <param name="sender">Objet appelant</param>
        public static void OnHarvestYearsChanged(object sender)
        {
            // The event is static, so every subscriber is told no matter which module instance
            // raised it; with no subscribers nothing happens.
            if (HarvestYearsChanged != null)
            {
                HarvestYearsChanged(sender, new EventArgs());
            }
        }

        /// <summary>
        /// Va permettre de définir les droits de cété du form pour affecter
        /// les bouttons d'ajout.
        /// </summary>
        public RightType CanAddOverrideRightType
        {
            get
            {
                // Creation is returned only when the notifier sets CanExecute at the Right level
                // and the creation right check for "25" passes; in every other case the result is
                // None.
                Core.List.HarvestYearFooterNotifierEventArgs notifierEventArgs = new Core.List.HarvestYearFooterNotifierEventArgs();
                notifierEventArgs.NotifierLevel = Common.FooterNotifierLevel.Right;
                this.InstanceFor<UINotifier<Core.List.HarvestYearFooterNotifierEventArgs>>(Core.List.ListFooterNotifierDescriptions.HarvestYearFooterNotifierDescription).Notify(notifierEventArgs);
                if (notifierEventArgs.CanExecute && Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(Lanlavik.Windows.Rights.FunctionManager.Instance, "25"))
                {
                    return RightType.Creation;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Charge le contenu du lookup
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<LookupHarvestYear> LoadEntities()
        {
            BusinessResult businessResult;
            // Params.Entity is the filter sent to the provider; any violation is passed to
            // ThrowBusinessResult before the list is returned.
            IEnumerable<LookupHarvestYear> returnValue = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntities(Params.Entity, out businessResult);

            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }

            return returnValue;
        }

        /// <summary>
        /// Obtient le texte d'une entité du lookup à partir de la valeur de touche Clé
        /// </summary>
        /// <param name="view">Vue de la ligne sélectionnée</param>
        /// <returns>Représentation sous forme de chaîne de la ligne actuellement sélectionnée dans le lookup</returns>
        protected override string ViewToText(EntityViewBase<LookupHarvestYear> view)
        {
            // The lookup text is the YearId alone, formatted with the invariant culture so it does
            // not vary with the user's locale.
            return view.Entity.YearId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Retourne la chaîne de l'objet associé à la clé d'un lookup
        /// </summary>
        /// <param name="key">Clé de la ligne du lookup</param>
        /// <returns>Entité associée à la clé de la ligne</returns>
        protected override LookupHarvestYear KeyToEntity(Guid key)
        {
            // Uses the same provider that the add command uses to resolve keys.
            return InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(key);
        }
    }
}
