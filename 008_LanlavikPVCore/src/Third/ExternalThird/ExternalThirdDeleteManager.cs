/*
 * Handles deletion of external third parties for a list module. It sends the ids to the input
 * service with an identity-level filter, labels each item by its names and marks the view's
 * description hidden. Read-only views are removed from the candidate list before deletion.
 */
using System;

using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.Third.ExternalThird.InputExternalThird;
using System.Collections.Generic;
using Lanlavik.ServiceModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Third.ExternalThird
{
    /// <summary>
    /// Classe de gestion des suppressions de tiers externes
    /// </summary>
    public class ExternalThirdDeleteManager : EntityDeleteManager<Common.Third.ExternalThird.ExternalThird, ExternalThirdView, Guid>
    {
        #region Constructeur

        public ExternalThirdDeleteManager(UIListModule<Common.Third.ExternalThird.ExternalThird, ExternalThirdView> module) : base(module)
        {
            this.DeleteMessagesPath = "Core.Third.ExternalThird";
        }

        #endregion

        #region EntityBaseDeleteManager<ExternalThirdView,ExternalThird,Guid> Membres

        protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
        {
            // The filter is built with a null first argument, ExternalThirdMode.Undefined and the
            // Identity info level. The service receives it together with the ids and fills
            // businessResult.
            ExternalThirdFilter _externalThirdFilter = new ExternalThirdRule().InitializeExternalThirdFilter(null, ExternalThirdMode.Undefined, Common.BusinessFilter.FilterInfoLevels.Identity);
            ServiceProviderHelper<IInputExternalThirdService>.Instance.DeleteExternalThirds(ids, _externalThirdFilter, out businessResult);
        }

        /// <summary>
        /// Retourne le libellé
        /// </summary>
        protected override string GetName(ExternalThirdView view)
        {
            // First name comes first here: FirstName "B" and Name "A" give "B A". With a null or
            // empty first name, only Name is returned.
            if (!string.IsNullOrEmpty(view.ThirdDescription.FirstName))
                return view.ThirdDescription.FirstName + " " + view.ThirdDescription.Name;
            return view.ThirdDescription.Name;
        }

        protected override void UpdateEntityView(ExternalThirdView view)
        {
            if (view != null)
            {
                // Hides the entity's description by setting IsVisible to Off, skipping the write
                // if it is already Off.
                if (view.Entity.Description.IsVisible != FlagConstants.Off)
                    view.Entity.Description.IsVisible = FlagConstants.Off;
                // Raises the IsVisible change on the description view even when no write happened.
                // The value was set on the entity, not through the view.
                ExternalThirdDescriptionView.IsVisibleProperty.RaiseProperty(view.Description);
            }
        }

        protected override List<ExternalThirdView> FilterItemsToDelete(List<ExternalThirdView> deletedItems)
        {
            // Keeps only views whose IsReadOnly is false.
            return deletedItems.FindAll(externalThird => externalThird.IsReadOnly == false);
        }

        #endregion
    }
}
