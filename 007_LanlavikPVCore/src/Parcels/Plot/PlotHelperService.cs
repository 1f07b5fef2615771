using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Third;

using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class PlotHelperService
    {
        //Lors de la copie des parcelles, les droits ont été calculés alors qu'il ne sont pas nécessaires. L'objet ci-dessous est donc là pour ne pas
        //impacter le code pour toutes les méthodes d'import. Les méthodes qui ont besoin des droits positionnent le FunctionManager du PlotHelperService.
        /// <summary>
        /// Le FunctionManager pour éviter qu'il soit calculé à plusieurs fois
        /// </summary>
        private Lanlavik.Rights.FunctionManager _functionManager;

        /// <summary>
        /// Devient la fonction qui doit être utilisée pour calculer le FunctionManager
        /// </summary>
        /// <param name="connect"></param>
        /// <param name="br"></param>
        /// <returns></returns>
        public Lanlavik.Rights.FunctionManager GetFunctionManager(ConnectBase connect, BusinessResult br)
        {
            // The rights are computed once per instance and then reused, so later calls ignore the
            // connection and business result passed in.
            if (_functionManager == null)
            {
                _functionManager = Lanlavik.PV.Common.Right.ComputeRightDalService.GetFunctions(connect, br, false);
            }
            return _functionManager;
        }

        /// <summary>
        /// Devient la fonction qui doit être utilisée pour mettre le FunctionManager
        /// </summary>
        /// <param name="value"></param>
        public void SetFunctionManager(Lanlavik.Rights.FunctionManager value)
        {
            // Passing null clears the cache, so the next GetFunctionManager call computes the
            // rights again.
            _functionManager = value;
        }

        #region Préparation des données

        /// <summary>
        /// Récupère les id de groupe de ferme pour les parcelles. Log dans le BR associé si les parcelles sont erronée
        /// </summary>
        /// <param name="plots">les parcelles à tester</param>
        /// <param name="businessResult">Business Result</param>
        /// <returns>le dictionnaire [PreviousPlotId][FarmGroupId]</returns>
    public static Dictionary<Guid, Guid> GetPreviousFarmGroupIds(PlotCollection plots, BusinessResult businessResult)
    {
      // A local result is created when none is given, so the lookups can log errors even though
      // the caller never sees them.
      if (businessResult == null)
        businessResult = new BusinessResult();
      // The first lookup maps each distinct previous plot id straight to a farm group; ids it
      // cannot resolve are handled by the farm fallback below.
      Dictionary<Guid, Guid> previousWithFarmGroupIds = Lanlavik.PV.Core.Third.ThirdDalService.GetFarmGroupIds(plots.Where(item => !item.PlotDescription.PreviousPlotId.IsNullOrEmpty()).Select(item => item.PlotDescription.PreviousPlotId.Value).Distinct().ToList<Guid>(), "PV.Plot", "Id", true, null, businessResult);

      //Si la parcelle n'a pas été associée pour savoir si sa parcelle précédente appartient à une ferme mais que la parcelle a bien une parcelle précédente, alors 
      //   ajouter à la liste PreviousWithFarmGroupIds la parcelle précédente avant de récupérer le farmGroupId avec comme référence l'Id de la parcelle précédente
      PlotCollection previousPlotCollection = new PlotCollection();
      // Only previous plots left unresolved by the direct lookup are gathered, so each plot id is
      // mapped at most once.
      foreach (Guid plotId in plots.Where(item => !item.PlotDescription.PreviousPlotId.IsNullOrEmpty()).Select(item => item.PlotDescription.PreviousPlotId.Value).Distinct())
      {
        if (!previousWithFarmGroupIds.ContainsKey(plotId))
        {
          // A previous plot id that gets no group from the first lookup is resolved through its farm
          // only when it is also a plot in the same collection; otherwise it is skipped.
          Lanlavik.PV.Common.Parcels.Plot.Plot plot = plots.FirstOrDefault(item => item.Id == plotId);
          if (plot != null)
            previousPlotCollection.Add(plot);
        }
      }

      //Si on a des parcelles qui n'ont pas été traitées (aucune farmId/FarmGroupId trouvées)
      Dictionary<Guid, Guid> farmIds_FarmGroupIds = null;
      if (previousPlotCollection != null && previousPlotCollection.Any())
      {
        //On va récupérer tous les FarmGroupIds correspondant aux FarmIds des parcelles
        farmIds_FarmGroupIds = Lanlavik.PV.Core.Third.ThirdDalService.GetFarmGroupIds(previousPlotCollection.Select(item => item.PlotDescription.FarmId).Distinct().ToList<Guid>(), "PV.Farm", "FarmId", false, null, businessResult);
        // The farm-level fallback is applied only when the business result is still a success, so
        // after any logged error the unresolved previous plots stay absent from the result.
        if (businessResult.IsSuccess)
        {
          //Pour chaque parcelle du PlotCollecion, associer le FarmGroupId correspondant au FarmId de la parcelle
          foreach (Lanlavik.PV.Common.Parcels.Plot.Plot plot in previousPlotCollection)
          {
            if (!previousWithFarmGroupIds.ContainsKey(plot.Id))
            {
              // Each fallback farm must have a group in the returned map, because the indexer
              // throws KeyNotFoundException for a missing FarmId.
              previousWithFarmGroupIds.Add(plot.Id, farmIds_FarmGroupIds[plot.PlotDescription.FarmId]);
            }
          }
        }
      }

          //On initialise deux dictionnaires
          Dictionary<Guid, Guid> farmGroupIdsForPlots = new Dictionary<Guid, Guid>();
          Dictionary<Guid, Guid> previousfarmIdsFarmGroupIds = new Dictionary<Guid, Guid>();

          //Si on a des PlotIds + FarmGroupIds
          if ((previousWithFarmGroupIds != null && previousWithFarmGroupIds.Any()) || (previousfarmIdsFarmGroupIds != null && previousfarmIdsFarmGroupIds.Any()))
          {
             //Si on a des PlotIds + FarmGroupIds et des FarmIds + FarmGroupIds, fusionner les 2 en comportant les doublons
             if ((previousWithFarmGroupIds != null && previousWithFarmGroupIds.Any()) && (previousfarmIdsFarmGroupIds != null && previousfarmIdsFarmGroupIds.Any()))
             {
                //Merge les dictionnaires en comportant les doublons ids <=> farmgroupids
                farmGroupIdsForPlots = new CommonRule().MergeDictionary(previousWithFarmGroupIds, previousfarmIdsFarmGroupIds);
             }
             //Sinon forcer le dictionnaire vers PlotIds + FarmGroupIds
             else if (previousWithFarmGroupIds.Any())
             {
                farmGroupIdsForPlots = previousWithFarmGroupIds;
             }
             //Sinon forcer le dictionnaire vers FarmIds + FarmGroupIds
             else if (previousfarmIdsFarmGroupIds.Any())
             {
                farmGroupIdsForPlots = previousfarmIdsFarmGroupIds; 
             }
          }

      // The result is empty when no plot has a previous plot, and otherwise is keyed by previous
      // plot id, not by the plot itself.
      return farmGroupIdsForPlots;
    }


    /// <summary>
    /// Récupère les Ids des parcelles à générer depuis les Businessviolations
    /// </summary>
    /// <param name="businessErrorKindsPVToSearch">Type de businessErrorKindsPVToSearch à rechercher depuis le coding</param>
    /// <param name="businessResultToSearch">BusinessResult dans lequel il faut rechercher le businessErrorKindsPVToSearch en paramètre</param>
    /// <returns>La liste des Ids pour lesquels la génération est en erreur</returns>
    public static List<Guid> GetWarningPlotIds(int businessErrorKindsPVToSearch, BusinessResult businessResultToSearch)
    {
      ParameterHelper.CheckNullParameter(businessErrorKindsPVToSearch, "businessErrorKindsPVToSearch");
      List<Guid> warningList = new List<Guid>();
      // A null result or one with no violations of this kind yields an empty list rather than
      // null.
      if (businessResultToSearch != null && businessResultToSearch.HasViolations(businessErrorKindsPVToSearch))
      {
        foreach (Lanlavik.Data.Internal.BusinessViolation businessViolationPlots in businessResultToSearch.AllViolations(businessErrorKindsPVToSearch))
        {
          // Each matching violation must carry an "Id" entry holding a Guid, since the unboxing
          // cast throws otherwise.
          warningList.Add((Guid)businessViolationPlots.EntityRefKey["Id"]);
        }
      }
      return warningList;
    }
    #endregion
  }
}
