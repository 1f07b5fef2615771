using System.Collections.Generic;
using System.Linq;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Third.FarmLabor.InputFarmLabor;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third.FarmLabor
{
  /// <summary>
  /// Classe <see cref="FarmLaborDeleteManager"/>
  /// 
  /// </summary>
  public class FarmLaborDeleteManager : EntityDeleteManager<Common.Third.FarmLabor.FarmLabor, FarmLaborView, System.Guid>
  {
    #region Constructeurs de classe

    /// <summary>
    /// Initialise une nouvelle instance de la classe 
    /// <see cref="FarmLaborDeleteManager"/>.
    /// </summary>
    /// <param name="module"> Module de gestion </param>
    public FarmLaborDeleteManager(UIListModule<Common.Third.FarmLabor.FarmLabor, FarmLaborView> module) : base(module)
    {
      // Prefix used to look up the deletion messages for this module.
      DeleteMessagesPath = "Core.Third.FarmLabor";
    }
    #endregion

    #region Méthodes surchargées
    /// <summary>
    /// Méthode permettant de supprimer la main d'oeuvre
    /// </summary>
    /// <param name="ids"> la liste des ids à supprimer </param>
    /// <param name="businessResult"> Résultat de la suppression </param>
    protected override void DeleteEntities(List<System.Guid> ids, out BusinessResult businessResult)
    {
      // The third-party relation is kept in every mobility mode except ArchiveFromSite.
      bool keepThirdRelation = OrganismMobilityModeManager.CurrentMode != OrganismMobilityMode.ArchiveFromSite;

      UserInfoFunction oUserInfoFunction = PVContextManager.GetUserInfoFunction();

      // Le tiers de l'utilisateur courant ne doit pas être supprimé :
      // on le retire de la liste des ids passés en parametre
      if (oUserInfoFunction.ThirdId != System.Guid.Empty && ids.Contains(oUserInfoFunction.ThirdId))
      {
        // Changes the caller's list in place, so the caller sees the shorter list.
        ids.Remove(oUserInfoFunction.ThirdId);

        // First() throws if no deleted view has this Id; ids and DeletedViews are expected to
        // match.
        RemoveEntityFromDeletedEntities(DeletedViews.First(item => item.Id == oUserInfoFunction.ThirdId).Entity);
      }

      // If the current user was the only id, there is no service call and an empty result is
      // returned.
      if (ids.Count > 0)
      {
        ServiceProviderHelper<IInputFarmLaborService>.Instance.DeleteFarmLabors(ids, keepThirdRelation, out businessResult);
      }
      else
      {
        businessResult = new BusinessResult();
      }
    }

    /// <summary>
    /// Mise à jour la vue passé en parametre
    /// </summary>
    /// <param name="view"> la vuer a mettre a jour </param>
    protected override void UpdateEntityView(FarmLaborView view)
    {
      // Visibility is only written when it differs, which avoids marking an unchanged entity as
      // modified.
      if (view.Entity.Description.IsVisible != (short)Common.Third.FarmLabor.FarmLaborVisibleAtTechnicalSite.NotVisible)
      {
        view.Entity.Description.IsVisible = (short)Common.Third.FarmLabor.FarmLaborVisibleAtTechnicalSite.NotVisible;
      }
      // Raised every time, even with no change, so the binding always refreshes.
      FarmLaborDescriptionView.IsVisibleProperty.RaiseProperty(view.Description);
    }

    /// <summary>
    /// Permet de retourner une vue en nom pour l'affichage dans les message d'erreur de suppression
    /// </summary>
    /// <param name="view"> Vue du tiers contenue dans le module </param>
    /// <returns> Name de la vue </returns>
    protected override string GetName(FarmLaborView view)
    {
      // First name comes before name here, while the external-third title puts name first.
      return view.ThirdDescription.FirstName + " " + view.ThirdDescription.Name;
    }
    #endregion
  }
}
