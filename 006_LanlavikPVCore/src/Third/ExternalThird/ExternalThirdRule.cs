using System;

using Lanlavik.Data;
using Lanlavik.Resources;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;


namespace Lanlavik.PV.Core.Third.ExternalThird
{
  /// <summary>
  /// Défini les règles métier du tiers externe
  /// </summary>
  public class ExternalThirdRule : ThirdRule
  {
    /// <summary>
    /// Contrôle si externalThird est bien renseigné 
    /// </summary>
    /// <param name="externalThird">Tiers externe</param>
    /// <param name="mode">Mode d'utilisation du tiers externe : copropriétaire, tiers</param>
    /// <param name="farmGroupResourceKind">Type de groupe d'exploitation</param>
    /// <param name="businessResult">Résultat métier</param>
    public void CheckRequiredFields(Common.Third.ExternalThird.ExternalThird externalThird, ExternalThirdMode mode, FarmGroupResourceKind farmGroupResourceKind, BusinessResult businessResult)
    {
      // Both checks write into the same business result, so a caller sees a missing name and a
      // missing attachment together rather than stopping at the first one.
      ParameterHelper.CheckNullParameter(externalThird, "externalThird");

      // Le raison sociale et l'identifiant national sont réquis
      CheckNameRequired(externalThird, "Core.Third.ExternalThird.Message", businessResult);

      CheckAttachedThirdRequired(externalThird, mode, farmGroupResourceKind, businessResult);
    }

    /// <summary>
    /// CheckAttachedThirdRequired
    /// </summary>
    /// <param name="externalThird">Le tiers externe</param>
    /// <param name="mode">Mode</param>
    /// <param name="farmGroupResourceKind">Type du groupe d'exploitation</param>
    /// <param name="businessResult">Résultat métier</param>
    public void CheckAttachedThirdRequired(Common.Third.ExternalThird.ExternalThird externalThird, ExternalThirdMode mode, FarmGroupResourceKind farmGroupResourceKind, BusinessResult businessResult)
    {
      ParameterHelper.CheckNullParameter(externalThird, "externalThird");

      // Each mode requires a different link: an organisation for a provider or supplier, a farm or
      // farm group for a co-owner.
      switch (mode)
      {
        // Prestataire ou fournisseur
        case ExternalThirdMode.CompanyExternalThird:
          // An empty Guid counts as missing here, the same as null.
          if (GuidHelper.IsNullOrEmpty(externalThird.Description.CompanyId))
            businessResult.EntitiesRef[externalThird].PropertiesRef["Description"].EntityChildRef[externalThird.Description].PropertiesRef["CompanyId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Third.ExternalThird.Message.ExternalThirdCompanyRequired");
          break;

        // Copropriétaire
        case ExternalThirdMode.FarmGroupExternalThird:
          // Only the message key depends on the resource kind; both cases flag the same
          // FarmGroupId property.
          if (GuidHelper.IsNullOrEmpty(externalThird.Description.FarmGroupId))
            switch (farmGroupResourceKind)
            {
              // Any other resource kind adds no violation, so a missing FarmGroupId then passes
              // unreported.
              case FarmGroupResourceKind.Farm:    // Exploitation
                businessResult.EntitiesRef[externalThird].PropertiesRef["Description"].EntityChildRef[externalThird.Description].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Third.ExternalThird.Message.ExternalThirdFarmRequired");
                break;

              case FarmGroupResourceKind.FarmGroup:   // Groupe d'exploitation
                businessResult.EntitiesRef[externalThird].PropertiesRef["Description"].EntityChildRef[externalThird.Description].PropertiesRef["FarmGroupId"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Third.ExternalThird.Message.ExternalThirdFarmGroupRequired");
                break;
            }
          break;

        // A mode outside the two handled values is a caller error, so it throws instead of being
        // reported as a business violation.
        default:
          throw new Exception("ExternalThirdMode must be informed!");
      }
    }

    /// <summary>
    /// InitializeDefaultValues du nouveau tiers externe
    /// </summary>
    /// <param name="newExternalThird">Le nouveau tiers</param>
    /// <param name="mode">Mode d'utilisation du tiers externe : copropriétaire, tiers</param>
    /// <param name="userInfos">Infos user utile pour init countryCode</param>
    /// <param name="countryCode">Code du pays</param>
    /// <param name="farmGroupId">Pour le § 27.12.2 l'id de l'exploitation en cours est renseigné dans farmGroupId</param>
    /// <param name="companyId">Id de l'organisation en cours</param>
    /// <param name="thirdKind">Typologie des tiers</param>
    public static void InitializeDefaultValues(Common.Third.ExternalThird.ExternalThird newExternalThird, ExternalThirdMode mode, UserInfoFunction userInfos, String countryCode, Guid farmGroupId, Guid companyId, ThirdKind thirdKind)
    {
      // Null checks run before any assignment, so a rejected call leaves the new party untouched.
      ParameterHelper.CheckNullParameter(newExternalThird, "newExternalThird");
      ParameterHelper.CheckNullParameter(userInfos, "userInfos");
      ParameterHelper.CheckNullParameter(countryCode, "countryCode");
      ParameterHelper.CheckNullParameter(thirdKind, "thirdKind");

      // A new party starts out visible.
      newExternalThird.Description.IsVisible = (short)1;
      newExternalThird.ThirdDescription.PostalAddress.CountryCodeISO = countryCode;

      // Typologie
      newExternalThird.ThirdDescription.ThirdKind.IsClient = thirdKind.IsClient;
      // Each party-type flag is copied one by one, so a flag added to ThirdKind stays unset here
      // until it is copied as well.
      newExternalThird.ThirdDescription.ThirdKind.IsEquipmentSupplier = thirdKind.IsEquipmentSupplier;
      newExternalThird.ThirdDescription.ThirdKind.IsLaboratory = thirdKind.IsLaboratory;
      newExternalThird.ThirdDescription.ThirdKind.IsOwner = thirdKind.IsOwner;
      newExternalThird.ThirdDescription.ThirdKind.IsServiceProvider = thirdKind.IsServiceProvider;
      newExternalThird.ThirdDescription.ThirdKind.IsSupplier = thirdKind.IsSupplier;
      newExternalThird.ThirdDescription.ThirdKind.IsWorkProvider = thirdKind.IsWorkProvider;
      newExternalThird.ThirdDescription.ThirdKind.IsEffluentProducerReceiver = thirdKind.IsEffluentProducerReceiver;

      // ExtranjeroId is only meaningful for FR: it becomes false when the country code equals
      // CountryCode.FR's name and null for every other country.
      if (countryCode != CountryCode.FR.ToString())
        newExternalThird.Description.ExtranjeroId = null;
      else
        newExternalThird.Description.ExtranjeroId = false;

      // Only the id matching the mode is set; the other keeps whatever the new party already had.
      // An unknown mode sets neither id nor Kind and does not throw, unlike the required-field
      // check.
      switch (mode)
      {
        case ExternalThirdMode.CompanyExternalThird:
          newExternalThird.Description.CompanyId = companyId;
          newExternalThird.Description.Kind = ExternalThirdKind.CompanyThird;
          break;

        case ExternalThirdMode.FarmGroupExternalThird:
          // The farmGroupId argument may hold the id of the current farm instead of a farm group,
          // as its parameter comment says.
          newExternalThird.Description.FarmGroupId = farmGroupId;
          newExternalThird.Description.Kind = ExternalThirdKind.FarmGroupThird;
          break;
      }
    }

    /// <summary>
    /// Instancie le filtre des tiers externes
    /// </summary>
    /// <param name="defaultFilterSettings">Filtre par défaut utilisateur</param>
    /// <param name="mode">Mode d'utilisation du tiers externe : copropriétaire, tiers</param>
    /// <param name="filterInfoLevel">Les infos utiles à l'ExternalThirdFilter</param>
    /// <returns>Une instance de ExternalThirdFilter</returns>
    public ExternalThirdFilter InitializeExternalThirdFilter(DefaultFilterSettings defaultFilterSettings, ExternalThirdMode mode, FilterInfoLevels filterInfoLevel)
    {
      // Settings, info levels and mode are stored as given, with no null checks, so the filter may
      // carry null settings.
      ExternalThirdFilter externalThirdFilter = new ExternalThirdFilter();
      externalThirdFilter.DefaultFilterSettings = defaultFilterSettings;
      externalThirdFilter.FilterInfoLevels = filterInfoLevel;
      externalThirdFilter.Mode = mode;

      return externalThirdFilter;
    }
  }
}
