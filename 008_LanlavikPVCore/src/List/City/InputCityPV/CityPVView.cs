using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Location;
using Lanlavik.Rights;
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Burrying;
using System.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.List.City.InputCityPV
{
    /// <summary>
    /// EntityView pour les données accessibles en saisie : CityPV
    /// </summary>
    public class CityPVView : EntityViewBase<CityPV>
    {
        public static readonly EntityInstanceProperty<CityPV, CityPVView> CityPVViewInstance = new EntityInstanceProperty<CityPV, CityPVView>();

        #region Descriptors

        /// <summary>
        /// Id de l'emplacement
        /// </summary>
        public static readonly EntityValueProperty<CityPV, CityPVView, Guid> IdProperty = new EntityValueProperty<CityPV, CityPVView, Guid>("Id");

        /// <summary>
        /// Nom de la commune
        /// </summary>
        public static readonly EntityValueProperty<CityPV, CityPVView, string> NameProperty = new EntityValueProperty<CityPV, CityPVView, string>("Name");

        /// <summary>
        /// Code de la commune
        /// </summary>
        public static readonly EntityValueProperty<CityPV, CityPVView, string> CodeProperty = new EntityValueProperty<CityPV, CityPVView, string>("Code");

        /// <summary>
        /// Code postal de la commune
        /// </summary>
        public static readonly EntityValueProperty<CityPV, CityPVView, string> PostalCodeProperty = new EntityValueProperty<CityPV, CityPVView, string>("PostalCode");

        /// <summary>
        /// Niveau 2 de la localisation de la commune
        /// </summary>
        public static readonly EntityValueProperty<CityPV, CityPVView, string> RegionLevel2LocationCodeProperty = new EntityValueProperty<CityPV, CityPVView, string>("RegionLevel2LocationCode");

        /// <summary>
        /// Niveau 1 de la localisation de la commune
        /// </summary>
        public static readonly EntityValueProperty<CityPV, CityPVView, string> RegionLevel1LocationCodeProperty = new EntityValueProperty<CityPV, CityPVView, string>("RegionLevel1LocationCode");

        /// <summary>
        /// Code pays de la commune
        /// </summary>
        public static readonly EntityValueProperty<CityPV, CityPVView, string> CountryCodeProperty = new EntityValueProperty<CityPV, CityPVView, string>("CountryCode");

        /// <summary>
        /// Code de la commune nationale de référence
        /// </summary>
        public static readonly EntityValueProperty<CityPV, CityPVView, string> NationalCityCodeProperty = new EntityValueProperty<CityPV, CityPVView, string>("NationalCityCode");

        /// <summary>
        /// Id de la commune nationale de référence
        /// </summary>
        public static readonly EntityValueProperty<CityPV, CityPVView, string> NationalCityIdProperty = new EntityValueProperty<CityPV, CityPVView, string>("NationalCityId");

        /// <summary>
        /// Indique si la commune est visible
        /// </summary>
        public static readonly EntityValueProperty<CityPV, CityPVView, short> IsVisibleProperty = new EntityValueProperty<CityPV, CityPVView, short>("IsVisible");

        #endregion

        #region LifeCycle

        /// <summary>
        /// Handlers hooked here are shared by every view; the region and reference handlers are
        /// hooked once and run on the view carried by the event.
        /// </summary>
        static CityPVView()
        {
            CityPVViewInstance.Validating += CityPVViewInstance_Validating;
            CountryCodeProperty.Changed += CountryCodeProperty_Changed;
            NationalCityIdProperty.Changed += (s, e) => e.EntityView.NationalCityIdProperty_Changed(s, e);
            RegionLevel2LocationCodeProperty.Changed += (s, e) => e.EntityView.RegionLevel2LocationCodeProperty_Changed(s, e);
            RegionLevel1LocationCodeProperty.Changed += (s, e) => e.EntityView.RegionLevel1LocationCodeProperty_Changed(s, e);
            // Country and both region levels are marked non-nullable.
            CountryCodeProperty.IsNullable = false;

            RegionLevel1LocationCodeProperty.IsNullable = false;
            
            RegionLevel2LocationCodeProperty.IsNullable = false;
        }

        /// <summary>
        /// Changing the second-level region clears the national reference, so a reference picked
        /// earlier can't stay attached to a different region.
        /// </summary>
        private void RegionLevel2LocationCodeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CityPV, CityPVView, string> e)
        {
            e.EntityView.NationalCityId = string.Empty;

            BusinessResult businessResult;

            //Si la région de premier niveau n'a pas été remplie par la référence national ville 
			// en cas de sélection enregistrée dans l'historique (pour les pays sans région de premier niveau comme la France)
            if (string.IsNullOrEmpty(e.EntityView.RegionLevel1LocationCode))
            {
                //On récupère la région de premier niveau par rapport à la région niveau inférieur et le pays courant
                LocationFilter filter = new LocationFilter()
                {
                    CountryCodeISO = e.EntityView.CountryCode,
                    RegionLevel2Code = e.CurrentValue
                };

                // Only a region found for this country and second-level code fills the first
                // level; when none is found, the first level stays empty.
                RegionLevel2 region = Module.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetRegionLevel2(filter, out businessResult);

                if (region != null)
                {
                    //On met à jour la région de premier niveau de la ville à décrire
                    e.EntityView.RegionLevel1LocationCode = region.RegionLevel1Code;
                }
            }
            else
            {
                // No lookup was made, so an empty result is used and the change is not marked
                // handled.
                businessResult = new BusinessResult();
            }

            // The change counts as handled only when the lookup reported violations; those
            // violations are then raised.
            e.Handled = businessResult.HasViolations();
            ThrowBusinessResult(businessResult);
        }

        /// <summary>
        /// Keeps the two levels consistent: a second-level region whose parent differs from the new
        /// first level is cleared.
        /// </summary>
        private void RegionLevel1LocationCodeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CityPV, CityPVView, string> e)
        {
            BusinessResult businessResult;

            if (!string.IsNullOrEmpty(e.EntityView.RegionLevel2LocationCode))
            {
                LocationFilter filter = new LocationFilter()
                {
                    CountryCodeISO = e.EntityView.CountryCode,
                    RegionLevel2Code = e.EntityView.RegionLevel2LocationCode
                };

                // A second-level code unknown for the country is cleared as well.
                if (Module.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetRegionLevel2(filter, out businessResult)?.RegionLevel1Code != e.CurrentValue)
                {
                    e.EntityView.RegionLevel2LocationCode = "";
                }
            }
            else
            {
                businessResult = new BusinessResult();
            }

            e.Handled = businessResult.HasViolations();
            ThrowBusinessResult(businessResult);
        }

        /// <summary>
        /// A new country invalidates the first-level region; the change handlers on the region
        /// properties then take it from there.
        /// </summary>
        private static void CountryCodeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CityPV, CityPVView, string> e)
        {
            e.EntityView.RegionLevel1LocationCode = "";
        }

        /// <summary>
        /// Appelée lorsque la référence nationale de la ville à décrire est modifié
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NationalCityIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<CityPV, CityPVView, string> e)
        {
            BusinessResult businessResult;

            //Si on saisi une référence nationale
            if (!string.IsNullOrEmpty(e.CurrentValue))
            {
                //On récupère cette commune de référence
                string cityId = e.CurrentValue;

                LocationFilter filter = new LocationFilter()
                {
                    CityId = e.EntityView.NationalCityId,
                    CityCode = e.EntityView.NationalCityCode,
                    CountryCodeISO = e.EntityView.CountryCode,
                    CustomFilter = new LocationPVFilter() 
                    {
                        DataKinds = DataKinds.COMMON_REFERENTIAL
                    }
                };

                // The lookup is limited to the common referential, by reference id, code and
                // country.
                Lanlavik.Progiciel.Data.PostalAddress.City city = Module.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(filter, out businessResult);

                if (!businessResult.HasViolations())
                {
                    //On prépare un filtre sur le niveau 2 associé
                    filter.RegionLevel2Code = city.RegionLevel2Code;

                    //S'il n'a pas déjà été crée
                    if (Module.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetRegionLevel2(filter, out businessResult) == null)
                    {
                        // The second-level region is created locally only when it is not found
                        // yet, so selecting the same reference twice creates nothing new.
                        Module.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).InitializeRegionsLevel2(new List<string>() { city.RegionLevel2Code }, e.EntityView.CountryCode , out businessResult);
                    }

                    if (!businessResult.HasViolations())
                    {
                        //On prépare un filtre sur le niveau 1 associé
                        string regionLevel1Code = e.EntityView.RegionLevel1LocationCode;

                        // A first-level region already set on the view is kept; only an empty one
                        // is taken from the parent of the second-level region.
                        if (string.IsNullOrEmpty(regionLevel1Code))
                            regionLevel1Code = Module.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetRegionLevel2(filter, out businessResult).RegionLevel1Code;

                        if (!businessResult.HasViolations())
                        {
                            filter.RegionLevel1Code = regionLevel1Code;

                            //S'il n'a pas déjà été crée
                            if (Module.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetRegionLevel1(filter, out businessResult) == null)
                            {
                                // As for the second level, the first-level region is created only
                                // when it is missing.
                                Module.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).InitializeRegionsLevel1(new List<string>() { regionLevel1Code }, e.EntityView.CountryCode, out businessResult);
                            }

                            //On met à jour la région de premier niveau de la ville à décrire
                            e.EntityView.RegionLevel1LocationCode = regionLevel1Code;

                            if (!businessResult.HasViolations())
                            {
                                //On met à jour le niveau 2 de la ville à décrire 
                                if (string.IsNullOrEmpty(e.EntityView.RegionLevel2LocationCode))
                                {
                                    // Setting the second level here raises its change handler,
                                    // which clears NationalCityId; the saved id is written back
                                    // below for that reason.
                                    e.EntityView.RegionLevel2LocationCode = city.RegionLevel2Code;
                                }

                                if (city != null)
                                {
                                    //S'il n'y a pas de code postal
                                    if (string.IsNullOrEmpty(e.EntityView.PostalCode))
                                    {
                                        e.EntityView.PostalCode = city.PostalCode;
                                    }

                                    //On met à jour le code si il est vide
                                    if (string.IsNullOrEmpty(e.EntityView.Code))
                                    {
                                        e.EntityView.Code = city.Code;
                                    }

                                    //On met à jour le nom si il est vide
                                    if (string.IsNullOrEmpty(e.EntityView.Name))
                                    {
                                        e.EntityView.Name = city.Name;
                                    }
                                }

                                //on met à jour la référence pour plus tard
                                e.EntityView.NationalCityId = cityId;
                            }
                        }
                    }
                }
            }
            else
            {
                businessResult = new BusinessResult();
            }

            // Whichever step failed last leaves its violations in businessResult; they are raised
            // here and stop the remaining steps.
            e.Handled = businessResult.HasViolations();
            ThrowBusinessResult(businessResult);
        }

        /// <summary>
        /// Lors de la validation de la vue
        /// </summary>
        static void CityPVViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<CityPV, CityPVView> e)
        {
            //Récupération du CityPV courant
            BusinessResult businessResult = new BusinessResult();

            // Only required fields are checked; their violations are merged into the validation
            // result.
            new CityPVRule().CheckRequiredFields(e.EntityView.UpdatingEntity, businessResult);

            if (businessResult.HasViolations())
            {
                e.BusinessResult.Merge(businessResult);
            }
        }

        #endregion

        #region Visibilities

        /// <summary>
        /// Visibilité du champ RegionLevel2LocationCodeProperty
        /// </summary>
        [DependOn("CountryCode")]
        public RightType RegionLevel2Visibility
        {
            get
            {
                // France hides the second level, and France, Belgium and Greece hide the first
                // level; every other country shows them.
                switch (EnumHelper.GetValueOfEnum<TargetCountries>(CountryCode))
                {
                    case TargetCountries.FR:
                        return RightType.Hidden;

                    default:
                        return RightType.Visible;
                }

            }
        }

        /// <summary>
        /// Visibilité du champ RegionLevel1LocationCodeProperty
        /// </summary>
        [DependOn("CountryCode")]
        public RightType RegionLevel1Visibility
        {
            get
            {
                switch (EnumHelper.GetValueOfEnum<TargetCountries>(CountryCode))
                {
                    case TargetCountries.FR:
                    case TargetCountries.BE:
                    case TargetCountries.GR:
                        return RightType.Hidden;

                    default:
                        return RightType.Visible;
                }

            }
        }

        /// <summary>
        /// Visibilité du champ NationalCityIdProperty
        /// </summary>
        [DependOn("CountryCode")]
        public RightType NationalCityIdVisibility
        {
            get
            {
                // The reference can only be picked for cities in the solution's own country.
                if (FunctionManagerClientHelper.GetSolutionCountryCode() == CountryCode)
                    return RightType.Visible;

                return RightType.Hidden;
            }
        }

        /// <summary>
        /// Retourne une couleur personnalisée en fonction de si la ville est une ville générale 
        /// </summary>
        [DependOn("NationalCityId")]
        public System.Windows.Media.SolidColorBrush NationalCityForeground
        {
            // Each read loads the reference city from the referential; red means that city has
            // IsVisible at 0, black otherwise.
            get
            {
                BusinessResult<List<CityPV>> citiesPvBR = null;

                if (!string.IsNullOrEmpty(NationalCityId))
                {

                    CityPVFilter cityPVFilter = new CityPVFilter()
                    {
                        Ids = new HashSet<Guid>() { new Guid(NationalCityId) },
                        LoadingLevel = LoadingLevel.DATA,
                        LoadFromReferential = true
                    };
                    
                    citiesPvBR = ServiceProviderHelper<IInputCityPVService>.Instance.Load(cityPVFilter);
                }

                // Value[0] is read without a count check, so this assumes a successful load
                // returns at least one city.
                if (citiesPvBR != null && CheckBusinessResult(citiesPvBR) && citiesPvBR.Value[0]?.IsVisible == 0)
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);


                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            }
        }

        #endregion

        #region UpdatableProperties

       /// <summary>
       /// Id de l'emplacement
       /// </summary>
        public Guid Id
        {
            get
            {
                return GetValue(IdProperty);
            }
            set
            {
                SetValue(IdProperty, value);
            }
        }

        /// <summary>
        /// Nom de la commune
        /// </summary>
        public string Name
        {
            get
            {
                return GetValue(NameProperty);
            }
            set
            {
                SetValue(NameProperty, value);
            }
        }

        /// <summary>
        /// Code de la commune
        /// </summary>
        public string Code
        {
            get
            {
                return GetValue(CodeProperty);
            }
            set
            {
                SetValue(CodeProperty, value);
            }
        }

        /// <summary>
        /// Code postal de la commune
        /// </summary>
        public string PostalCode
        {
            get
            {
                return GetValue(PostalCodeProperty);
            }
            set
            {
                SetValue(PostalCodeProperty, value);
            }
        }

        /// <summary>
        /// Niveau 2 de la localisation de la commune
        /// </summary>
        public string RegionLevel2LocationCode
        {
            get
            {
                return GetValue(RegionLevel2LocationCodeProperty);
            }
            set
            {
                SetValue(RegionLevel2LocationCodeProperty, value);
            }
        }

        /// <summary>
        /// Niveau 1 de la localisation de la commune
        /// </summary>
        public string RegionLevel1LocationCode
        {
            get
            {
                return GetValue(RegionLevel1LocationCodeProperty);
            }
            set
            {
                SetValue(RegionLevel1LocationCodeProperty, value);
            }
        }

        /// <summary>
        /// Code pays de la commune
        /// </summary>
        public string CountryCode
        {
            get
            {
                return GetValue(CountryCodeProperty);
            }
            set
            {
                SetValue(CountryCodeProperty, value);
            }
        }

        /// <summary>
        /// Code de la commune nationale de référence
        /// </summary>
        public string NationalCityCode
        {
            get
            {
                return GetValue(NationalCityCodeProperty);
            }
            set
            {
                SetValue(NationalCityCodeProperty, value);
            }
        }

        /// <summary>
        /// Id de la commune nationale de référence
        /// </summary>
        public string NationalCityId
        {
            get
            {
                return GetValue(NationalCityIdProperty);
            }
            set
            {
                SetValue(NationalCityIdProperty, value);
            }
        }

        /// <summary>
        /// Indique si la commune est visible
        /// </summary>
        public short IsVisible
        {
            get
            {
                return GetValue(IsVisibleProperty);
            }
            set
            {
                SetValue(IsVisibleProperty, value);
            }
        }

        #endregion
    }
}
