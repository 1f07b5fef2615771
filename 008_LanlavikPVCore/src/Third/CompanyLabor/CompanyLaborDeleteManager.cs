using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Third.CompanyLabor
{
    /// <summary>
    /// Classe de gestion de la suppression de personnes liées
    /// </summary>
    public class CompanyLaborDeleteManager : EntityDeleteManager<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor, InputCompanyLabor.CompanyLaborView, Guid>
    {
        /// <summary>
        /// Initialisation d'un CompanyLaborDeleteManager
        /// </summary>
        /// <param name="module"></param>
        public CompanyLaborDeleteManager(UIListModule<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor, InputCompanyLabor.CompanyLaborView> module)
            : base(module)
        {
            // Prefix used to look up the confirmation and error message resources for this delete.
            DeleteMessagesPath = "Core.Third.CompanyLabor";
        }

        /// <summary>
        /// Méthode surchargée pour lancer la suppression des CompanyLabor, hors tiers propriétaire de l'utilisateur
        /// </summary>
        /// <param name="ids">Liste des ids des entités à supprimer</param>
        /// <param name="businessResult">Résultat de la suppression</param>
        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            // If any selected person is attached to an API user, the whole delete is refused and
            // nothing is removed, not even the other selected rows.
            if (Module.CurrentItems.Any(item => ids.Contains(item.Id) && item.AttachedUser != null && item.AttachedUser.IsAPIUser))
            {
                businessResult = new BusinessResult();
                businessResult.AddError(BusinessErrorKindsPV.FieldRef.Consistency, ApplicationResources.Instance.GetString("Core.Third.CompanyLabor.InputCompanyLaborForm.DeleteUserAttachedWithOwnerPartnerError"));
                return;
            }

            // The current user's own linked person is silently dropped from the batch instead of
            // failing the delete.
            UserInfoFunction userInfos = PVContextManager.GetUserInfoFunction();
            // Guid.Empty means the user has no linked third, so there is nothing to protect.
            if (userInfos.ThirdId != Guid.Empty && ids.Contains(userInfos.ThirdId))
            {
                ids.Remove(userInfos.ThirdId);
                // Also drops it from the pending deleted views so the row stays on screen; First
                // throws if that id is not among DeletedViews.
                RemoveEntityFromDeletedEntities(DeletedViews.First(item => item.Id == userInfos.ThirdId).Entity);
            }

            // When only the user's own record was selected, the list is empty and no service call
            // is made, yet an empty successful result is still returned.
            if (ids != null && ids.Count > 0)
            {
                ServiceProviderHelper<IInputCompanyLaborService>.Instance.DeleteCompanyLabors(ids, out businessResult);
            }
            else
            {
                businessResult = new BusinessResult();
            }
        }

        /// <summary>
        /// Mise à jour de la vue après suppression dans le cas d'un tiers contenant des personnes liées.
        /// Permet de réafficher les personnes liées dans le LookupCompanyLabor.
        /// </summary>
        /// <param name="view"></param>
        protected override void UpdateEntityView(InputCompanyLabor.CompanyLaborView view)
        {
            if (view != null)
            {
                // A deleted person is hidden rather than kept visible, so the lookup can offer it
                // again.
                if (view.Entity.Description.IsVisible != 0)
                {
                    view.Entity.Description.IsVisible = (Int16)0;                   
                }
                // The event is raised even when the value was already 0, so the lookup refreshes
                // either way.
                InputCompanyLabor.CompanyLaborDescriptionView.IsVisibleProperty.RaiseProperty((InputCompanyLabor.CompanyLaborDescriptionView)view.Description);
            }
        }

        /// <summary>
        /// Méthode pour indiquer ce qui doit apparaître dans la confirmation de suppression
        /// Ainsi que le message d'avertissement si il n'y a aucune ligne sélectionnée
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        protected override string GetName(InputCompanyLabor.CompanyLaborView view)
        {
            // The display order is first name then name, the reverse of the lookup's ViewToText;
            // an empty first name leaves a leading space.
            return view.ThirdDescription.FirstName + " " + view.ThirdDescription.Name;
        }
    }
}
