#region Using Directives

using System.Globalization;
using System.Text;

#endregion

namespace Lanlavik.PV.Common.Tfi
{
	/// <summary>
	/// Classe permettant de construire des chaînes de requetes permettant des interroger le serveur Ecophyto Bilan
	/// Elle contient les fonctions de construction des query strings pour les TFI signés et pour les années de récolte
	/// </summary>
	public static class MinistryWebQueryBuilder
	{
		/// <summary>
		/// Construit la query string permettant d'éméttre une requête signée pour le calcul de TFI
		/// </summary>
		/// <param name="param">Tfi param.</param>
		/// <returns>Returns the query.</returns>
		public static string BuildSignedTfiQuery(MinistryWebTfiParam param)
		{
			// The parameters are appended in a fixed order with '?' only on the base and '&'
			// before each later one, so campaign must stay the first parameter.
			StringBuilder query = new StringBuilder();
      query.Append("https://ecoagri.api.agriculture.gouv.fr/ift/v5/api/ift/traitement/certifie?");

      // Invariant culture keeps numbers such as the dose written with a dot, e.g. 1.5 rather than
      // 1,5 on a French locale, which the service would not parse as the same value.
      query.AppendFormat(CultureInfo.InvariantCulture, "campagneIdMetier={0}", param.YearId);
			query.AppendFormat(CultureInfo.InvariantCulture, "&cultureIdMetier={0}", param.CropCode);

			// Seed treatment wins over the supply kind: a seed treatment with SupplyKindId 19
			// still sends T1. Kinds 20 and 1 share T22, and any kind not listed falls back to T24.
			if (param.IsForSeedTreatment)
			{
				query.AppendFormat(CultureInfo.InvariantCulture, "&typeTraitementIdMetier={0}", "T1");
			}
			else if (param.SupplyKindId == 19)
			{
				query.AppendFormat(CultureInfo.InvariantCulture, "&typeTraitementIdMetier={0}", "T21");
			}
			else if (param.SupplyKindId == 20 || param.SupplyKindId == 1)
			{
				query.AppendFormat(CultureInfo.InvariantCulture, "&typeTraitementIdMetier={0}", "T22");
			}
			else if (param.SupplyKindId == 17)
			{
				query.AppendFormat(CultureInfo.InvariantCulture, "&typeTraitementIdMetier={0}", "T23");
			}
			else
			{
				query.AppendFormat(CultureInfo.InvariantCulture, "&typeTraitementIdMetier={0}", "T24");
			}

			// Values are inserted as they are, with no URL encoding, so codes holding '&', '=' or
			// spaces would change the query.
			query.AppendFormat(CultureInfo.InvariantCulture, "&numeroAmmIdMetier={0}", param.SupplyCode);
			query.AppendFormat(CultureInfo.InvariantCulture, "&cibleIdMetier={0}", param.TargetCode);
			query.AppendFormat(CultureInfo.InvariantCulture, "&dose={0}", param.Dose);
			query.AppendFormat(CultureInfo.InvariantCulture, "&volumeDeBouillie={0}", param.DrenchVolume);
			query.AppendFormat(CultureInfo.InvariantCulture, "&facteurDeCorrection={0}", param.CorrectionFactor);

			// An unknown or null unit kind adds no uniteIdMetier parameter at all, rather than a
			// default unit.
			switch (param.PhytoUnitKindCode)
			{
				case "WEIGHT":
					query.AppendFormat(CultureInfo.InvariantCulture, "&uniteIdMetier={0}", "U1");
					break;
				case "VOLUME":
					query.AppendFormat(CultureInfo.InvariantCulture, "&uniteIdMetier={0}", "U3");
					break;
				case "UNIT":
					query.AppendFormat(CultureInfo.InvariantCulture, "&uniteIdMetier={0}", "U5");
					break;
				default:
					break;
			}

			return query.ToString();
		}

    /// <summary>
    /// Construit la query string permettant de récupérer la liste des campagnes
    /// </summary>
    /// <returns>Returns the query.</returns>
    public static string BuildHarvestYearQuery()
    {
      StringBuilder query = new StringBuilder();
      // Same service and version as the signed TFI query, so the campaign ids returned here fit
      // campagneIdMetier.
      query.Append("https://ecoagri.api.agriculture.gouv.fr/ift/v5/api/campagnes");
      return query.ToString();
    }

	}
}
