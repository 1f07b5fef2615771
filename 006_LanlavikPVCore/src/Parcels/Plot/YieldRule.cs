using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
  /// <summary>
  /// Définit les méthodes statiques permettant de contrôler le respect des règles de gestion
  /// des historiques de rendements des parcelles pour les fonctions viticoles.
  /// </summary>
  public static class YieldRule
  {
    /// <summary>
    /// Détermine si l'historique de rendement de la parcelle viticole est complet.
    /// </summary>
    /// <param name="plotYieldHistory">L'historique des rendements.</param>
    public static bool IsYieldHistoryEnough(PlotYieldHistory plotYieldHistory)
    {
      ParameterHelper.CheckNullParameter(plotYieldHistory, "Plot.PloCrop.YieldHistory");

      var minus5Count = YieldHelper.GetNumberOfInitializedYieldsFromLastFiveYears(plotYieldHistory);

      // Five filled recent years are enough without year minus six.
      if (minus5Count == 5)
      {
        return true;
      }

      if (minus5Count == 4)
      {
        // With one recent year missing, year minus six must fill the gap for the history to count
        // as complete.
        return (plotYieldHistory.YieldMinusSix != null);
      }

      return false;
    }

    /// <summary>
    /// Détermine si la n-6 de l'historique est utilisée dans le calcul.
    /// </summary>
    /// <param name="plotYieldHistory">L'historique des rendements.</param>
    public static bool IsYieldMinusSixUsedForCalcul(PlotYieldHistory plotYieldHistory)
    {
      ParameterHelper.CheckNullParameter(plotYieldHistory, "Plot.PloCrop.YieldHistory");

      // True whenever any recent year is missing, including when the history is incomplete and the
      // plain mean over six years applies.
      return (YieldHelper.GetNumberOfInitializedYieldsFromLastFiveYears(plotYieldHistory) < 5);
    }
  }
}
