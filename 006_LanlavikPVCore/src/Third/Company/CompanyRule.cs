using Lanlavik.Data;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Resources;
using Lanlavik.PV.Common.Third.Company;

namespace Lanlavik.PV.Core.Third.Company
{
  /// <summary>
  /// Défini les règles métier du prestataire / fournisseur
  /// </summary>
  public class CompanyRule : ThirdRule
  {
    /// <summary>
    /// Valide les propriétés obligatoires d'une entreprise
    /// </summary>
    /// <param name="company">Entreprise à valider</param>
    /// <param name="businessResult">Conteneur d'erreurs métier</param>
    public void CheckFieldsRequired(Common.Third.Company.Company company, BusinessResult businessResult)
    {
      // Only the name is checked for a company; no organisation or farm attachment is required,
      // unlike an external party.
      ParameterHelper.CheckNullParameter(company, "company");

      // Le raison sociale et l'identifiant national sont réquis
      CheckNameRequired(company, "Core.Third.Company.Message", businessResult);
    }
  }
}
