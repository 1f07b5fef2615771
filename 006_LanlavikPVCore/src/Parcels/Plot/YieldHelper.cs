using System.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
  /// <summary>
  /// Méthodes statiques pour le calcul des rendements ou historiques de rendements des parcelles suivant les règles
  /// de gestion décrites dans le document 0092_Yield_V01.
  /// </summary>
  public static class YieldHelper
  {
    /// <summary>
    /// Calcule le rendement moyen sous la forme de plafond et planché d'une parcelle à partir de
    /// l'historique des rendements des six dernières années, en prenant en compte les règles de gestion décrites
    /// dans le document 0092_Yield_V01.
    /// </summary>
    /// <param name="plotYieldHistory">L'historique des rendements.</param>
    /// <param name="minYield">Le rendement plancher .</param>
    /// <param name="maxYield">Le rendement plafond.</param>
    /// <returns> Le rendement moyen de la parcelle.</returns>
    /// <remarks> Les rendements ou historiques de rendements sont toujours exprimés en hectolitre par hectare
    /// (hl/ha) aussi bien en entrée qu'en sortie de fonction.
    /// </remarks>
    public static decimal? ComputeAverageYield(PlotYieldHistory plotYieldHistory, out decimal? minYield, out decimal? maxYield)
    {
      ParameterHelper.CheckNullParameter(plotYieldHistory, "Plot.PloCrop.YieldHistory");

      minYield = null;
      maxYield = null;

      // With no year filled in, both out values stay null and no division by zero can occur below.
      if (!HasHistory(plotYieldHistory))
      {
        return null;
      }

      decimal? sum = 0;
      var divider = 1;

      // The history counts as complete with all five recent years, or with four of them plus year
      // minus six; only then are the extremes dropped.
      if (YieldRule.IsYieldHistoryEnough(plotYieldHistory))
      {
        var minus5Count = GetNumberOfInitializedYieldsFromLastFiveYears(plotYieldHistory);
        // All five recent years are filled, so year minus six is ignored entirely. Example: 40,
        // 50, 60, 70, 80 gives (300 - 40 - 80) / 3 = 60.
        if (minus5Count > 4)
        {
          minYield = GetMinYieldFromLastFiveYears(plotYieldHistory);
          maxYield = GetMaxYieldFromLastFiveYears(plotYieldHistory);

          // Always 3 here, since the count is exactly 5.
          divider = minus5Count - 2;

          // The sum is non-null whenever a recent year is filled, and minYield and maxYield hold
          // values because the history is complete, so the .Value calls cannot throw.
          sum = GetYieldsSumFromLastFiveYears(plotYieldHistory) - minYield.Value - maxYield.Value;
        }
        else
        {
          // Four recent years plus year minus six fill this branch, so year minus six takes the
          // place of the missing recent year.
          minYield = GetMinYieldFromLastSixYears(plotYieldHistory);
          maxYield = GetMaxYieldFromLastSixYears(plotYieldHistory);

          // Always 5 - 2 = 3 here, since exactly five of the six years are filled.
          divider = GetNumberOfInitializedYieldsFromLastSixYears(plotYieldHistory) - 2;

          sum = GetYieldsSumFromLastSixYears(plotYieldHistory) - minYield.Value - maxYield.Value;
        }
      }
      else
      {
        // An incomplete history (one to four years, or four recent years without year minus six)
        // gives a plain mean with no extremes dropped; minYield and maxYield stay null. Example:
        // 50 and 70 give 60.
        sum = GetYieldsSumFromLastSixYears(plotYieldHistory);
        divider = GetNumberOfInitializedYieldsFromLastSixYears(plotYieldHistory);
      }

      // The divider is at least 1 on every path reaching here, because HasHistory guaranteed at
      // least one value.
      return (sum / divider);
    }

    /// <summary>
    /// Détermine l'existence d'un historique de rendements.
    /// </summary>
    /// <param name="plotYieldHistory">L'historique des rendements.</param>
    public static bool HasHistory(PlotYieldHistory plotYieldHistory)
    {
      ParameterHelper.CheckNullParameter(plotYieldHistory, "Plot.PlotCrop.YieldHistory");

      // Year minus six counts too, so a history holding only that year is still treated as
      // existing.
      return GetNumberOfInitializedYieldsFromLastSixYears(plotYieldHistory) != 0;
    }

    /// <summary>
    /// Retourne le nombre d'années qui renseignent le rendement au cours des cinq dernières années.
    /// </summary>
    /// <param name="plotYieldHistory">L'historique des rendements.</param>
    public static int GetNumberOfInitializedYieldsFromLastFiveYears(PlotYieldHistory plotYieldHistory)
    {
      // Year minus six is deliberately excluded; callers use this count to decide whether the
      // oldest year may stand in.
      var count = 0;

      if (plotYieldHistory.YieldMinusFive.HasValue)
      {
        count++;
      }
      if (plotYieldHistory.YieldMinusFour.HasValue)
      {
        count++;
      }
      if (plotYieldHistory.YieldMinusThree.HasValue)
      {
        count++;
      }
      if (plotYieldHistory.YieldMinusTwo.HasValue)
      {
        count++;
      }
      if (plotYieldHistory.YieldMinusOne.HasValue)
      {
        count++;
      }

      return count;
    }

    /// <summary>
    /// Retourne le nombre d'années qui renseignent le rendement au cours des six dernières années.
    /// </summary>
    /// <param name="plotYieldHistory">L'historique des rendements.</param>
    private static int GetNumberOfInitializedYieldsFromLastSixYears(PlotYieldHistory plotYieldHistory)
    {
      var count = GetNumberOfInitializedYieldsFromLastFiveYears(plotYieldHistory);

      if (plotYieldHistory.YieldMinusSix.HasValue)
      {
        count++;
      }

      return count;
    }

    /// <summary>
    /// Retourne la somme des rendements des cinq dernières années.
    /// </summary>
    /// <param name="plotYieldHistory">L'historique des rendements.</param>
    private static decimal? GetYieldsSumFromLastFiveYears(PlotYieldHistory plotYieldHistory)
    {
      // Null when no recent year is filled; otherwise missing years add zero.
      decimal? sum = null;

      if (GetNumberOfInitializedYieldsFromLastFiveYears(plotYieldHistory) > 0)
      {
        sum = plotYieldHistory.YieldMinusOne.GetValueOrDefault() +
              plotYieldHistory.YieldMinusTwo.GetValueOrDefault() +
              plotYieldHistory.YieldMinusThree.GetValueOrDefault() +
              plotYieldHistory.YieldMinusFour.GetValueOrDefault() +
              plotYieldHistory.YieldMinusFive.GetValueOrDefault();
      }

      return sum;
    }

    /// <summary>
    /// Retourne la somme des rendements des six dernières années.
    /// </summary>
    /// <param name="plotYieldHistory">L'historique des rendements.</param>
    private static decimal? GetYieldsSumFromLastSixYears(PlotYieldHistory plotYieldHistory)
    {
      decimal? sum = null;

      if (GetNumberOfInitializedYieldsFromLastSixYears(plotYieldHistory) > 0)
      {
        // GetValueOrDefault treats a null five-year sum as zero, so a history with only year minus
        // six still yields that value.
        sum = GetYieldsSumFromLastFiveYears(plotYieldHistory).GetValueOrDefault() +
              plotYieldHistory.YieldMinusSix.GetValueOrDefault();
      }

      return sum;
    }

    /// <summary>
    /// Retourne le plus petit rendement des cinq dernières années.
    /// </summary>
    /// <param name="plotYieldHistory">L'historique des rendements.</param>
    private static decimal? GetMinYieldFromLastFiveYears(PlotYieldHistory plotYieldHistory)
    {
      // Missing years become decimal.MaxValue so they can never be the minimum; this relies on no
      // real yield equalling MaxValue.
      decimal? minYield = (new decimal[5] { plotYieldHistory.YieldMinusFive.GetValueOrDefault(decimal.MaxValue),
                                            plotYieldHistory.YieldMinusFour.GetValueOrDefault(decimal.MaxValue),
                                            plotYieldHistory.YieldMinusThree.GetValueOrDefault(decimal.MaxValue),
                                            plotYieldHistory.YieldMinusTwo.GetValueOrDefault(decimal.MaxValue),
                                            plotYieldHistory.YieldMinusOne.GetValueOrDefault(decimal.MaxValue)}).Min();

      // Min renvoie decimal.Max si l'ensemble des rendements est null
      if (minYield == decimal.MaxValue) { minYield = null; }

      return minYield;
    }

    /// <summary>
    /// Retourne le plus petit rendement des six dernières années.
    /// </summary>
    /// <param name="plotYieldHistory">L'historique des rendements.</param>
    private static decimal? GetMinYieldFromLastSixYears(PlotYieldHistory plotYieldHistory)
    {
      // Combines the five-year minimum, converted back to the MaxValue sentinel, with year minus
      // six.
      decimal? minYield = (new decimal[2] { GetMinYieldFromLastFiveYears(plotYieldHistory).GetValueOrDefault(decimal.MaxValue),
                                            plotYieldHistory.YieldMinusSix.GetValueOrDefault(decimal.MaxValue) }).Min();

      // Min renvoie decimal.Max si l'ensemble des rendements est null
      if (minYield == decimal.MaxValue) { minYield = null; }

      return minYield;
    }

    /// <summary>
    /// Retourne le plus grand rendement des cinq dernières années.
    /// </summary>
    /// <param name="plotYieldHistory">L'historique des rendements.</param>
    private static decimal? GetMaxYieldFromLastFiveYears(PlotYieldHistory plotYieldHistory)
    {
      // Missing years become decimal.MinValue so they can never be the maximum; this relies on no
      // real yield equalling MinValue.
      decimal? maxYield = (new decimal[5] { plotYieldHistory.YieldMinusFive.GetValueOrDefault(decimal.MinValue),
                                            plotYieldHistory.YieldMinusFour.GetValueOrDefault(decimal.MinValue),
                                            plotYieldHistory.YieldMinusThree.GetValueOrDefault(decimal.MinValue),
                                            plotYieldHistory.YieldMinusTwo.GetValueOrDefault(decimal.MinValue),
                                            plotYieldHistory.YieldMinusOne.GetValueOrDefault(decimal.MinValue)}).Max();

      // Max renvoie decimal.Min si l'ensemble des rendements est null
      if (maxYield == decimal.MinValue) { maxYield = null; }

      return maxYield;
    }

    /// <summary>
    /// Retourne le plus grand rendement des six dernières années.
    /// </summary>
    /// <param name="plotYieldHistory">L'historique des rendements.</param>
    private static decimal? GetMaxYieldFromLastSixYears(PlotYieldHistory plotYieldHistory)
    {
      // Combines the five-year maximum, converted back to the MinValue sentinel, with year minus
      // six.
      decimal? maxYield = (new decimal[2] { GetMaxYieldFromLastFiveYears(plotYieldHistory).GetValueOrDefault(decimal.MinValue),
                                            plotYieldHistory.YieldMinusSix.GetValueOrDefault(decimal.MinValue) }).Max();

      // Max renvoie decimal.Min si l'ensemble des rendements est null
      if (maxYield == decimal.MinValue) { maxYield = null; }

      return maxYield;
    }
  }
}
