using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.SoilKind
{
    /// <summary>
    /// Description du module de filtre des LookupSoilKind
    /// </summary>
    public class LookupSoilKindModule : UICustomLookupModule<LookupSoilKindModule, Common.List.SoilKind.LookupSoilKind, System.Guid, Common.List.SoilKind.LookupSoilKindFilter>
    {
        /// <summary>
        /// Commande sur le formulaire de recherche permettant d'ajouter un TypeSol.
        /// Déclenche l'ouverture d'une fenêtre permettant la saisie d'un TypeSol.
        /// </summary>
        public static readonly ViewCommandProperty<LookupSoilKindModule> AddSoilKindCommandProperty = new ViewCommandProperty<LookupSoilKindModule>(nameof(AddSoilKindCommand), AddSoilKindCommandProperty_Execute);

        /// <summary>
        /// Commande sur le formulaire de recherche permettant d'ajouter un TypeSol.
        /// Déclenche l'ouverture d'une fenêtre permettant la saisie d'un TypeSol.
        /// </summary>
        public ViewCommand AddSoilKindCommand
        {
            get { return (ViewCommand)this.GetValue(AddSoilKindCommandProperty); }
        }

        /// <summary>
        /// Gestionnaire de l'évènement Execute de la commande AddSoilKindCommand.
        /// </summary>
        /// <param name="sender">Objet qui a déclenché l'évènement d'exécution de la commande.</param>
        /// <param name="e">Paramètres de l'évènement d'exécution de la commande.</param>
        private static void AddSoilKindCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupSoilKindModule> e)
        {
            Core.List.SoilKindFooterNotifierEventArgs footerNotifierEntryEventArgs = new Core.List.SoilKindFooterNotifierEventArgs();
            // The first notification uses AddCancel so that listeners can veto the add through
            // CancelAdd before any dialog opens.
            footerNotifierEntryEventArgs.NotifierLevel = Common.FooterNotifierLevel.AddCancel;

            e.EntityView.InstanceFor<Lanlavik.ComponentModel.UINotifier<Core.List.SoilKindFooterNotifierEventArgs>>(Core.List.ListFooterNotifierDescriptions.SoilKindFooterNotifierDescription).Notify(footerNotifierEntryEventArgs);

            if (footerNotifierEntryEventArgs.CancelAdd == false)
            {
                // A fresh module is created for each add, so the dialog never shares state with
                // the list module.
                InputSoilKindModule inputSoilKindModule = new InputSoilKindModule();

                // Adding the row before binding makes it the current item that the detail control
                // edits.
                inputSoilKindModule.CurrentItems.Add();

                InputSoilKindDetailControl inputSoilKindDetailControl = new InputSoilKindDetailControl() { DataContext = inputSoilKindModule.CurrentItems };

                var window = new Common.UIModalForm(inputSoilKindModule, inputSoilKindDetailControl, Lanlavik.ApplicationResources.Instance.GetString("Core.List.SoilKind.InputSoilKindForm.NewSoilKindTitle"));

                if (window.ShowDialog(false) == Lanlavik.Windows.DialogResult.Ok)
                {
                    // An empty Id after Ok means nothing was created, so no second notification is
                    // sent.
                    if (inputSoilKindModule.CurrentItems.CurrentItem.Id != Guid.Empty)
                    {
                        // The second notification uses NoCancel and carries the new Id, so
                        // listeners can select the added soil type.
                        footerNotifierEntryEventArgs.NotifierLevel = Common.FooterNotifierLevel.NoCancel;
                        footerNotifierEntryEventArgs.AddedEntityId = inputSoilKindModule.CurrentItems.CurrentItem.Id;

                        e.EntityView.InstanceFor<Lanlavik.ComponentModel.UINotifier<Core.List.SoilKindFooterNotifierEventArgs>>(Core.List.ListFooterNotifierDescriptions.SoilKindFooterNotifierDescription).Notify(footerNotifierEntryEventArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Droit d'accès au type de sol EDI pour le client courant
        /// </summary>
        public RightType EDISoilKindRightType { get; set; }

        #region Ligne 1

        ///<summary>
        ///Retourne le texte verbalisant l'entité associée à la ligne.
        ///</summary>
        protected override string ViewToText(EntityViewBase<Common.List.SoilKind.LookupSoilKind> view) 
        { 
            return view.Entity.Name;
        }
        #endregion

        #region Trame du LookupModule

        /// <summary>
        /// Obtention de TypeSol
        /// </summary>
        protected override IEnumerable<Common.List.SoilKind.LookupSoilKind> LoadEntities()
        {
            // The right is copied from the filter before loading, so views bound to this module
            // read the value given by the caller.
            this.EDISoilKindRightType = Params.Entity.EDISoilKindRightType;

            Lanlavik.Data.BusinessResult businessResult;
            IEnumerable<Common.List.SoilKind.LookupSoilKind> lookupSoilKinds = this.InstanceFor<LookupSoilKindDataProvider>().GetEntities(Params.Entity, out businessResult);

            // Violations are raised to the user, but the entities the provider returned are still
            // passed back.
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }

            return lookupSoilKinds;
        }

        /// <summary>
        /// Obtention du TypeSol ayant pour id celui en paramètres
        /// </summary>
        /// <param name="key">Id du TypeSol</param>
        /// <returns></returns>
        protected override Common.List.SoilKind.LookupSoilKind KeyToEntity(System.Guid key)
        {
            Common.List.SoilKind.LookupSoilKind lookupSoilKind = this.InstanceFor<LookupSoilKindDataProvider>().GetEntity(key);
            return lookupSoilKind;
        }
        #endregion
    }
}
