using System;
using System.Collections.Generic;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.Data;
using Lanlavik.ComponentModel;

namespace Lanlavik.PV.Core.Import
{
	/// <summary>
	/// Lookup of the columns of a source file, keyed by column name.
	/// </summary>
	public class LookupDBFColumnsDataProvider : DataProviderBase<string, LookupDBFColumns,LookupDBFColumnsFilter>
	{
		public static readonly BusinessDataProviderDescription<LookupDBFColumnsDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupDBFColumnsDataProvider>(ObjectScope.MultiInstanceBySessionAndUIContext);

		/// <summary>
		/// Charge les éléments et renvoie le résultat métier séparément.
		/// </summary>
		/// <param name="parameters">Les arguments.</param>
		/// <param name="businessResult">Le résultat de la méthode.</param>
		/// <returns>Un élément.</returns>
		protected override IEnumerable<LookupDBFColumns> LoadEntities(LookupDBFColumnsFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
		{
			// Delegates to the overload below and moves its result into the out parameter, so both
			// overloads return the same list.
			var result = LoadEntities(parameters, loadingKind);
			businessResult = new BusinessResult();
			businessResult.Merge(result);
			return result.Value;
		}

		/// <summary>
		/// Construit la liste des colonnes à partir des paramètres.
		/// </summary>
		/// <param name="parameters">Les arguments.</param>
		/// <returns>Un élément.</returns>
		protected override BusinessResult<IEnumerable<LookupDBFColumns>> LoadEntities(LookupDBFColumnsFilter parameters, LoadingKind loadingKind)
		{
			BusinessResult<IEnumerable<LookupDBFColumns>> result = new BusinessResult<IEnumerable<LookupDBFColumns>>();
			var values = new List<LookupDBFColumns>() ;

			// One entry per name in DBFColumns, in that order; duplicate names give duplicate
			// entries, and a null DBFColumns throws.
			foreach (var column in parameters.DBFColumns)
			{
				values.Add(new LookupDBFColumns { ColumnName = column });
			}

			result.Value = values;
			return result;
		}

		/// <summary>
		/// Transforme la liste des valeurs du lookup.
		/// </summary>
		/// <param name="values">Les valeurs du lookup.</param>
		/// <param name="parameters">Les paramètres du lookup.</param>
		/// <returns>La liste des valeurs du lookup.</returns>
		protected override IEnumerable<LookupDBFColumns> GetDisplayableEntities(IEnumerable<LookupDBFColumns> values, LookupDBFColumnsFilter parameters)
		{
			//Si le paramètre ElementsAffected est renseigné, je retire les éléments non souhaités.
			if (parameters.ElementsAffected != null && parameters.ElementsAffected.Count > 0)
			{
				List<LookupDBFColumns> valuesToReturn = new List<LookupDBFColumns>();
				foreach (LookupDBFColumns value in values)
				{
					// Hides columns already assigned to a field, so a column cannot be picked
					// twice; matching is by exact name.
					if (!parameters.ElementsAffected.Contains(value.ColumnName))
					{
						valuesToReturn.Add(value);
					}
				}
				return valuesToReturn;
			}
			// With no assigned columns, the base behaviour applies unchanged.
			return base.GetDisplayableEntities(values, parameters);
		}
	}
}
