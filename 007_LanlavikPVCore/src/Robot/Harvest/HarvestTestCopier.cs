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
    /// Util pour copier des collectes contenant des cultures récoltées. Méthode pas ultra propre pour l'instant.
    /// </summary>
    /// <remarks>
    /// Les ids des cultures récoltées sont aussi modifiés, mais ils reste tout de même identiques pour les EntityIds et les MapDescription.CropIds.
    /// </remarks>
    public sealed class HarvestTestCopier
    {
        /// <inheritdoc />
        public BusinessResult BR { get; set; }

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <summary>
        /// Nombre d'entités à ajouter. Doit être strictement positif.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// Liste des ids copiés.
        /// </summary>
        public List<Guid> CopiedIds { get; } = new List<Guid>();

        /// <summary>
        /// Lance la copie.
        /// </summary>
        /// <exception cref="InvalidOperationException">Si le nb d'entité à ajouter est strictement négatif.</exception>
        public void Execute()
        {
            if (Count <= 0) throw new InvalidOperationException("Count should be stricly positive.");

            HarvestFilter filter = new HarvestFilter();
            BusinessResult<HarvestCollection> br = HarvestDalService.LoadHarvests(filter, null);
            BR.Merge(br);
            if (BR.IsSuccess && br.Value.Count > 0)
            {
                // Up to Count existing harvests are taken as templates and then changed in place
                // to be inserted as new records.
                HarvestCollection harvests = new HarvestCollection(DataManipulatorHelper.GetEntities(br.Value, Count));
                Random random = new Random();
                foreach (Common.Harvest.Harvest harvest in harvests)
                {
                    // A new Id makes each copy a separate record; the cultures inside keep their
                    // own ids, as the class remark notes.
                    harvest.Id = Guid.NewGuid();

                    // A random suffix from 0 to 999 is added to the name, e.g. "Blé" becomes
                    // "Blé_427"; two copies can still get the same suffix.
                    harvest.HarvestDescription.Name += "_" + random.Next(0, 1000);
                }

                HarvestDalService.AddHarvests(harvests, filter, null, BR);
                // The ids are the new Guids set above, not those of the source harvests.
                if (BR.IsSuccess) CopiedIds.AddRange(harvests.Select(item => item.Id));
            }

            Logger.Log(string.Format(CultureInfo.CurrentCulture, "DataManipulator - Harvest - Add : {0}/{1}", CopiedIds.Count, Count));
        }
    }
}
