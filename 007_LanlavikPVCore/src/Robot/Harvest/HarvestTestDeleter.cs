using Lanlavik.Data;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Robot.Log;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Robot.Harvest
{
    /// <summary>
    /// Util pour supprimer des collectes contenant des cultures récoltées. Méthode pas ultra propre pour l'instant.
    /// </summary>
    public sealed class HarvestTestDeleter
    {
        /// <inheritdoc />
        public BusinessResult BR { get; set; }

        /// <inheritdoc />
        public ILogger Logger { get; set; }

        /// <summary>
        /// Ids à exclure lors de la suppression.
        /// </summary>
        public List<Guid> ExcludedIds { get; } = new List<Guid>();

        /// <summary>
        /// Nombre d'entités à supprimer. Doit être strictement positif.
        /// </summary>
        public int Count { get; set; } = -1;

        /// <summary>
        /// Liste des ids supprimés.
        /// </summary>
        public List<Guid> DeletedIds { get; } = new List<Guid>();

        /// <summary>
        /// Lance la suppression.
        /// </summary>
        /// <exception cref="InvalidOperationException">Si le nb d'entité à supprimer est strictement négatif.</exception>
        public void Execute()
        {
            if (Count <= 0) throw new InvalidOperationException("Count should be stricly positive.");

            HarvestFilter filter = new HarvestFilter();
            BusinessResult<HarvestCollection> br = HarvestDalService.LoadHarvests(filter, null);

            BR.Merge(br);
            if (BR.IsSuccess && br.Value.Count > 0)
            {
                // The exclusion is by harvest Id, the same ids that the copier and updater record.
                br.Value.RemoveAll(item => ExcludedIds.Contains(item.Id));

                // Taking the first Count keeps load order, since no sort is applied here.
                if (br.Value.Count > 0 && br.Value.Count > Count) br.Value = new HarvestCollection(br.Value.GetRange(0, Count));

                List<Guid> ids = br.Value.Select(item => item.Id).ToList();

                CropFilter cropFilter = new CropFilter();
                cropFilter.DefaultFilterSettings = new DefaultFilterSettings();
                // The harvest ids are passed to the crop deletion, so the harvests are removed as
                // crops.
                BR.Merge(CropDalService.DeleteCrops(ids, cropFilter));

                if (BR.IsSuccess) DeletedIds.AddRange(ids);
            }
            // Usage errors are cleared even if the delete failed for that reason; DeletedIds then
            // stays empty for this call.
            BR.Clear(BusinessErrorKindsPV.EntityRef.UsingError); // Il peut y avoir des cultures utilisées qui ne sont pas récoltées.

            Logger.Log(string.Format(CultureInfo.CurrentCulture, "DataManipulator - Harvest - Delete : {0}/{1}", DeletedIds.Count, Count));
        }
    }
}
