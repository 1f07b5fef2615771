using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing
{
	/// <summary>
	/// Class FertiParcelsToUpdateService.
	/// </summary>
	public class FertiParcelsToUpdateService : ServiceBase, IFertiParcelsToUpdateService
	{
		#region IFertiParcelsToUpdateService implementation

		#region ServerSession methods
        /// <summary>
        /// Supprime les millésimes à recalculer pour une exploitation
        /// </summary>
        public BusinessResult Delete(Guid farmId, List<Guid> harvestYearIds)
        {
            if (farmId.IsNullOrEmpty() || harvestYearIds.IsNullOrEmpty())
            {
                return new BusinessResult();
            }

			// Pairs are built as (year, farm) to match the order the DAL join expects.
			return FertiParcelsToUpdateDalService.Delete(new List<Tuple<Guid, Guid>>(harvestYearIds.Select(i => Tuple.Create(i, farmId))));
        }


        /// <summary>
        /// Charge toutes les exploitations et millésimes dont les parcellaires doivent être recalculés
        /// </summary>
        public BusinessResult<List<FertiParcelsToUpdate>> Load()
		{
			return FertiParcelsToUpdateDalService.Load();
		}

		/// <summary>
		/// Marque chaque millésime courant de chaque exploitation
		/// comme à recalculer par rapport aux dernières modifications
		/// dans les parcellaires (on repart de null pour les fertilisants).
		/// Nettoie aussi la liste des parcellaires à refaire.
		/// </summary>
		public static BusinessResult MarkFertiParcelsToUpdate()
		{
			return FertiParcelsToUpdateDalService.MarkFertiParcelsToUpdate();
		}

		#endregion

		#endregion

	}
}
