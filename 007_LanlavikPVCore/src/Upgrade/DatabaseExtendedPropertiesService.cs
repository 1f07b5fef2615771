namespace Lanlavik.PV.Core.Upgrade
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;

	using Lanlavik.Data;
	using Lanlavik.PV.Common.Referential;

	/// <summary>
	/// Service qui fournit les propriétés de base de données
	/// </summary>
	public class DatabaseExtendedPropertiesService : IDatabaseExtendedPropertiesProvider
	{
		/// <summary>
		/// Détermine les propriétés d'application de base de données
		/// </summary>
		/// <param name="databaseDescriptions">les descriptions des bases concernées par l'import</param>
		/// <returns>Résultat de l'opération de preparation</returns>
		public BusinessResult<IEnumerable<DatabaseDescription>> DefineApplicationDatabaseExtendedProperties(IEnumerable<DatabaseDescription> databaseDescriptions)
		{
			BusinessResult<IEnumerable<DatabaseDescription>> businessResult = new BusinessResult<IEnumerable<DatabaseDescription>>();
			List<DatabaseDescription> databaseDescriptionList = databaseDescriptions.ToList();

			// Le référentielle est dans une base SQL dédiée donc ne passe pas par les tenants client
			foreach (DatabaseDescription databaseDescription in databaseDescriptionList.Where(x => x.DatabaseName.Contains("PV_")))
			{
				using (ConnectBase connect = new ConnectBase(databaseDescription.DataSource, databaseDescription.DatabaseName, ConnectionType.Common))
				{
					BusinessResult<Referential> referentialResult = Lanlavik.PV.Core.Referential.ReferentialService.LoadReferential(connect);
					businessResult.Merge(referentialResult);

					// The properties are reset on every matching database, so a missing
					// referential version leaves an empty dictionary.
					databaseDescription.ApplicationDatabaseExtendedProperties = new Dictionary<string, string>();

					// Value is checked for null, so a failed load that returns no
					// referential leaves the properties empty.
					if (referentialResult.Value != null && !string.IsNullOrWhiteSpace(referentialResult.Value.ReferentialVersion))
					{
						databaseDescription.ApplicationDatabaseExtendedProperties["ReferentialVersion"] = referentialResult.Value.ReferentialVersion;
						// IsUpdateComplete is stored as a number; only 1 becomes "True", and any
						// other value becomes "False".
						databaseDescription.ApplicationDatabaseExtendedProperties["IsReferentialUpdateComplete"] = referentialResult.Value.IsUpdateComplete == 1 ? "True" : "False";
						// Uses the current culture with a fixed pattern; for example, 5 March 2024
						// 14:07 gives "03/05/2024 14:07".
						databaseDescription.ApplicationDatabaseExtendedProperties["LastReferentialUpdateDate"] = string.Format(CultureInfo.CurrentCulture, "{0:MM/dd/yyyy HH:mm}", referentialResult.Value.UpdateDate);

						businessResult.Merge(referentialResult);
					}
				}
			}

			// Returns the list built here, which holds the same description objects that were
			// passed in.
			businessResult.Value = databaseDescriptionList;

			return businessResult;
		}
	}
}
