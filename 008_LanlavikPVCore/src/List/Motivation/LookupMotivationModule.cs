using System;
using Lanlavik.Windows;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using Lanlavik.Rights;
using System.Linq;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Windows.Data.Internal;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Core.List.Motivation.InputMotivation;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.List.Motivation
{
    /// <summary>
    /// Lookup des motifs
    /// </summary>
    public class LookupMotivationModule : LookupReferentialModule<LookupMotivationModule,LookupMotivation, LookupMotivationView, System.Guid, LookupMotivationFilter>
    {
        #region Commands

        /// <summary>
        /// Commande d'ajout d'un motif
        /// </summary>
        public ViewCommand AddMotivationCommand { get { return GetValue(AddMotivationCommandProperty); } }

        /// <summary>
        /// IMPORTANT ! si on ajoute une commande, il faut ajouter l'équivalent dans LookupViewUiModule
        /// </summary>
        public static readonly ViewCommandProperty<LookupMotivationModule> AddMotivationCommandProperty = new ViewCommandProperty<LookupMotivationModule>
            (nameof(AddMotivationCommand), AddMotivationCommandProperty_Execute);


        /// <summary>
        /// used to add a motivation
        /// </summary>
        static void AddMotivationCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupMotivationModule> e)
        {
            //Ajouter un motif depuis le lookupmotivation

            // vérifie s'il y a le droit d'ajouter une ligne
            MotivationFooterNotifierEventArgs eventArgs = new MotivationFooterNotifierEventArgs()
            {
                NotifierLevel = FooterNotifierLevel.CanAdd
            };
            // First notification asks the footer listener whether adding is allowed. The listener
            // answers by setting CancelAdd on this same args object, so the flag is read only
            // after Notify returns.
            e.EntityView.InstanceFor<UINotifier<MotivationFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.MotivationFooterNotifierDescription)
                    .Notify(eventArgs);

            // si l'édition d'une nouvelle ligne est OK, le contrôle des rights permet de déterminer les actions possibles (ici Ajout)
            if (!eventArgs.CancelAdd)
            {
                // A new input module with one blank item becomes the edit target of the modal
                // form. The detail control binds to its CurrentItems.
                InputMotivationModule inputMotivationModule = new InputMotivationModule();
                inputMotivationModule.CurrentItems.Add();

                var motivationDetailControl = new InputMotivationDetailControl();
                motivationDetailControl.DataContext = inputMotivationModule.CurrentItems;
                UIModalForm form = new UIModalForm(inputMotivationModule, motivationDetailControl, ApplicationResources.Instance.GetString("Core.List.Motivation.InputMotivationForm.NewMotivationTitle"));

                if (form.ShowDialog(false) == DialogResult.OK)
                {
                    // An OK result alone does not prove a reason was saved. Only a non-empty Id
                    // shows one was created, so the footer is told "Added" only in that case.
                    if (inputMotivationModule.CurrentItems.CurrentItem.Id != Guid.Empty)
                    {
                        //BUG1013398 - N'indiquer sur la ligne de footer ajoutée que si on a bien créé un motif
                        eventArgs.NotifierLevel = FooterNotifierLevel.Added;
                        // The same args object is reused with its level switched to Added, so it
                        // carries the new Id to the listener.
                        eventArgs.AddedEntityId = inputMotivationModule.CurrentItems.CurrentItem.Id;

                        e.EntityView.InstanceFor<UINotifier<MotivationFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.MotivationFooterNotifierDescription)
                                        .Notify(eventArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Droit d'accès automatique pour ajouter un élément
        /// </summary>
        /// <value>The automatic add right access.</value>
        public RightType CanAddOverrideRightType
        {
            // Adding is granted only when both hold: the footer enables it and the function's
            // right is Authorized. A function that is not found counts as not accessible.
            get
            {
                // 1/ controle si l'ajout d'un element lookup est activé
                MotivationFooterNotifierEventArgs e = new MotivationFooterNotifierEventArgs()
                {
                    NotifierLevel = FooterNotifierLevel.Enable
                };

                InstanceFor<UINotifier<MotivationFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.MotivationFooterNotifierDescription)
                    .Notify(e);
                if (e.CanExecute)
                {
                    // 2/ Si oui, renvoi le droit associé au référentiel
                    var function = FunctionManager.Instance.GetFunction("38");
                    if (function is object && function.RightType == RightType.Authorized)
                    {
                        return RightType.Authorized;
                    }
                    else
                    {
                        return RightType.NotAccessible;
                    }
                }
                else
                {
                    return RightType.NotAccessible;
                }
            }
        }
        #endregion Commands

        #region Abstract/virtual method

        /// <summary>
        /// Convertit une vue en texte
        /// </summary>
        /// <param name="view">The view.</param>
        /// <returns>System.String.</returns>
        protected override string ViewToText(LookupMotivationView view)
        {
            return view.Entity.Name;
        }

        /// <summary>
        /// Convertit une clé ID en LookupMotivation
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>LookupMotivation.</returns>
        protected override LookupMotivation KeyToEntity(Guid key)
        {
            return InstanceFor<LookupMotivationDataProvider>(LookupMotivationDataProvider.ContextDescription).GetEntity(key);
        }

        /// <summary>
        /// Détermine si une entité de référence est un référentiel
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns><c>true</c> if [is referential entity] [the specified entity]; otherwise, <c>false</c>.</returns>
        protected override bool IsReferentialEntity(LookupMotivation entity)
        {
            // IsReferential is stored as a number. Only 1 marks a referential entry, and any other
            // value is treated as user data.
            return entity.IsReferential == 1;
        }

        /// <summary>
        /// Effectue le chargement des informations de type entité en fonction des filtres en paramètre
        /// </summary>
        /// <returns>Collection d'information de type entité</returns>
        protected override IEnumerable<LookupMotivation> LoadEntities()
        {
            BusinessResult businessResult;
            var result = InstanceFor<LookupMotivationDataProvider>(LookupMotivationDataProvider.ContextDescription).GetEntities(this.Params.Entity, out businessResult);
            // Violations from loading are raised here, so a failed load is not shown as an empty
            // or partial list.
            ThrowBusinessResult(businessResult);
            return result;
        }

        /// <summary>
        /// Adds the user data entity.
        /// </summary>
        /// <param name="referentialEntity">The referential entity.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>LookupMotivation.</returns>
        protected override LookupMotivation AddUserDataEntity(LookupMotivation referentialEntity, out BusinessResult businessResult)
        {
            // Creates a user copy of a referential entry. It copies the name, code and right, and
            // links back through ReferentialId.
            businessResult = new BusinessResult();

            // Creation in service
            LookupMotivation newEntity = null;
            Lanlavik.PV.Common.List.Motivation.Motivation newMotivation = new Lanlavik.PV.Common.List.Motivation.Motivation();
            // Defaults are applied first so the explicit assignments below override them.
            new MotivationRule().InitializeDefaultValues(newMotivation, businessResult);
            newMotivation.IsVisible = 1;
            newMotivation.Name = referentialEntity.Name;
            newMotivation.ReferentialId = referentialEntity.Id;
            newMotivation.SiexCode = referentialEntity.SiexCode;
            newMotivation.FunctionnalRightId = referentialEntity.FunctionnalRightId;

            // Required fields are checked locally before any service call. If they fail, nothing
            // is sent, null is returned and the violations stay in businessResult.
            new MotivationRule().CheckRequiredMotivationFields(newMotivation, businessResult);
            // premier test des règles de base sans interrogation des services
            if (!businessResult.HasViolations())
            {
                BusinessResult entityBusinessResult = new BusinessResult();
                ServiceProviderHelper<IInputMotivationService>.Instance.AddMotivation(newMotivation, out entityBusinessResult);
                if (!entityBusinessResult.HasViolations())
                {
                    newEntity = new LookupMotivation();
                    newEntity.Id = newMotivation.Id;
                    newEntity.Name = newMotivation.Name;
                    newEntity.IsReferential = 0;
                    newEntity.IsVisible = 1;

                    // replace the entity with userdata
                    InstanceFor<LookupMotivationDataProvider>(LookupMotivationDataProvider.ContextDescription).UpdateEntities(newEntity, referentialEntity);
                }
                else
                {
                    // Service violations are passed back to the caller, and newEntity stays null.
                    businessResult.Merge(entityBusinessResult);
                }
            }

            // Null whenever either the local check or the service call fails.
            return newEntity;
        }
        #endregion Abstract/virtual method
    }
}
