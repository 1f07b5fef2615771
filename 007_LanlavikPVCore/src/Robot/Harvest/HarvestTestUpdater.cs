using Lanlavik.Data;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Robot.Log;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Robot.Harvest
{
    /// <summary>
    /// Util pour modifier des collectes contenant des cultures récoltées. Méthode pas ultra propre pour l'instant.
    /// </summary>
    public sealed class HarvestTestUpdater
    {
        /// <inheritdoc />
        public BusinessResult BR { get; set; }

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <summary>
        /// Ids à exclure lors de la modification.
        /// </summary>
        public List<Guid> ExcludedIds { get; } = new List<Guid>();

        /// <summary>
        /// Nombre d'entités à modifier. Doit être strictement positif.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// Liste des ids modifiés.
        /// </summary>
        public List<Guid> UpdatedIds { get; } = new List<Guid>();

        /// <summary>
        /// Lance la modification.
        /// </summary>
        /// <exception cref="InvalidOperationException">Si le nb d'entité à modifier est strictement négatif.</exception>
        public void Execute()
        {
            if (Count <= 0) throw new InvalidOperationException("Count should be stricly positive.");

            HarvestFilter filter = new HarvestFilter();
            BusinessResult<HarvestCollection> br = HarvestDalService.LoadHarvests(filter, null);
            BR.Merge(br);
            if (BR.IsSuccess && br.Value.Count > 0)
            {
                br.Value.RemoveAll(item => ExcludedIds.Contains(item.Id));

                // When fewer than Count remain after exclusion, all of them are updated.
                if (br.Value.Count > 0 && br.Value.Count > Count) br.Value = new HarvestCollection(br.Value.GetRange(0, Count));

                // The harvests are saved again as loaded, without any field being changed first.
                BR.Merge(HarvestDalService.UpdateHarvests(br.Value, filter, null));
                if (BR.IsSuccess) UpdatedIds.AddRange(br.Value.Select(item => item.Id));
            }

            Logger.Log(string.Format(CultureInfo.CurrentCulture, "DataManipulator - Harvest - Update : {0}/{1}", UpdatedIds.Count, Count));
        }
    }
}
