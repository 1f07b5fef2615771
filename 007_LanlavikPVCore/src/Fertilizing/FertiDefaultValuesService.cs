using Lanlavik.Data;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;


namespace Lanlavik.PV.Core.Fertilizing
{
	/// <summary>
	/// Thin facade over the data-access service; it holds no state of its own.
	/// </summary>
	public class FertiDefaultValuesService : ServiceBase, IFertiDefaultValuesService
	{
		/// <summary>
		/// Charger les valeurs par défaut pour le conceil en fertilisation.
		/// </summary>
		/// <param name="filter">Les paramètres du filtre.</param>
		public BusinessResult<FertiDefaultValuesCollection> Load(FertiDefaultValuesFilter filter)
		{
			return FertiDefaultValuesDalService.Load(filter);
		}

		/// <summary>
		/// Ajoute des nouvelles valeurs par défaut.
		/// </summary>
		/// <param name="fertiDefaultValues">Informations aux valeurs par défaut</param>
		public BusinessResult Add(FertiDefaultValuesCollection fertiDefaultValues)
		{
			return FertiDefaultValuesDalService.Add(fertiDefaultValues, GetFertiDefaultValuesFilter());
		}

		/// <summary>
		/// Mettre à jour les valeurs par défaut
		/// </summary>
		/// <param name="fertiDefaultValues">Les valeurs par défaut à mettre à jour.</param>
		public BusinessResult Update(FertiDefaultValuesCollection fertiDefaultValues)
		{
			return FertiDefaultValuesDalService.Update(fertiDefaultValues, GetFertiDefaultValuesFilter());
		}

		/// <summary>
		/// Supprime les valeurs par défaut.
		/// </summary>
		/// <param name="fertiDefaultValuesIds">Liste d'id des valeurs par défaut à supprimer.</param>
		public BusinessResult Delete(List<Guid> fertiDefaultValuesIds)
		{
			return FertiDefaultValuesDalService.Delete(fertiDefaultValuesIds, GetFertiDefaultValuesFilter());
		}

		/// <summary>
		/// Charge les valeurs par défaut
		/// </summary>
		/// <param name="departmentCode">Code departement.</param>
		public BusinessResult<FertiPlotPluvio> GetReferenceWeatherDatas(string departmentCode)
		{
			var br = FertiDefaultValuesDalService.GetDefaultPluviosByDprt(departmentCode);
			// The yearly total is computed only on a successful, non-null result; a failed result
			// is returned unchanged, and PluvioYear is overwritten on each call.
			if (br.IsSuccess && br.Value != null)
                br.Value.PluvioYear = FertilizingRule.GetYearPluviometry(br.Value);
			return br;
		}

		#region methode privee

		/// <summary>
		/// Every add, update and delete passes this same filter, so writes are always made at
		/// city-info level whatever the caller supplies; Load instead uses the caller's filter as
		/// given.
		/// </summary>
		private static FertiDefaultValuesFilter GetFertiDefaultValuesFilter()
		{
			return new FertiDefaultValuesFilter()
			{
				FilterInfoLevels = FilterInfoLevels.CityInfo
            };
		}

		#endregion
	}
}
