using System;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Supply.Fertilizer;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    /// <summary>
    ///  Règle métier des Lot de composants.
    /// </summary>
    public class FertilizerComponentDataSetRule
    {
        /// <summary>
        /// Initialisation des <b>valeurs par défaut</b> d'un FertilizerComponentDataSet.
        /// </summary>
        /// <param name="newFertilizerComponentDataSet">Le lot de composants à initialiser</param>
        public void InitializeDefaultValues(FertilizerComponentDataSet newFertilizerComponentDataSet)
        {
            ParameterHelper.CheckNullParameter(newFertilizerComponentDataSet, "newFertilizerComponentDataSet");
            // A new component set starts without a harvest year and always gets a fresh
            // identifier, so this must not run on a saved set.
            newFertilizerComponentDataSet.HarvestYearId = null;
            newFertilizerComponentDataSet.Id = Guid.NewGuid();
        }
    }
}
