using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Wanaka;

namespace Lanlavik.PV.Core.Wanaka.InputWanakaOffer
{
  /// <summary>
  /// Implémentation du contrat de suppression des offres Wanaka
  /// </summary>
  public class WanakaOfferDeleteManager : EntityDeleteManager<WanakaOffer, WanakaOfferView, Guid>
  {
    /// <summary>
    /// Constructeur
    /// </summary>
    public WanakaOfferDeleteManager(UIListModule<WanakaOffer, WanakaOfferView> module) : base(module)
    {
      DeleteMessagesPath = "Core.Wanaka";
    }

    protected override string GetName(WanakaOfferView view)
    {
      return view.Name;
    }

    /// <summary>
    /// Suppression des offres via le service
    /// </summary>
    protected override void DeleteEntities(List<Guid> ids, out BusinessResult businessResult)
    {
      // All selected ids go to the service in one call; its BusinessResult is handed back to the
      // base manager.
      businessResult = ServiceProviderHelper<IInputWanakaOfferService>.Instance.DeleteOffers(ids);
    }

    /// <summary>
    /// Mise à jour de l'offre après suppression
    /// </summary>
    protected override void UpdateEntityView(WanakaOfferView view)
    {
      if (view != null)
      {
        // Deleted offers are hidden rather than removed from the list.
        if (view.Entity.IsVisible == true)
        {
          view.Entity.IsVisible = false;
        }
        // Raised even when the offer was already hidden, so the list always refreshes its
        // visibility.
        WanakaOfferView.IsVisibleProperty.RaiseProperty(view);
      }
    }
  }
}
