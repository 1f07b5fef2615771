/*
 * Presents a postal address entity as a bindable view: each address field is declared once as a
 * static value description and is read or written through the base class's GetValue and SetValue.
 * A static constructor subscribes to the instance description's SetDefaultValues event, so a newly
 * created entity is initialised by PostalAddressRule using the solution's country code.
 * CityLookupDisplayMode is derived from CountryCodeISO by asking the location data provider
 * whether city lookups for that country are text-only.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third
{
	/// <summary>
	/// Every public property maps to exactly one description below and none has a backing field, so
	/// values are kept wherever GetValue and SetValue store them, not in this class.
	/// </summary>
	public class PostalAddressView : EntityViewBase<PostalAddress>
	{
		#region Property descriptions

		/// <summary>
		/// Instance-level description whose SetDefaultValues event is the hook the static
		/// constructor uses to initialise new entities.
		/// </summary>
		public static readonly EntityInstanceProperty<PostalAddress, PostalAddressView> PostalAddressViewInstance = new EntityInstanceProperty<PostalAddress, PostalAddressView>();

		/// <summary>
		/// Each value description is named by the same string as the property that wraps it below,
		/// e.g. "CountryCodeISO" for CountryCodeISO, and the DependOn attribute on
		/// CityLookupDisplayMode refers to that same name.
		/// </summary>
		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> CountryCodeISOProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("CountryCodeISO");

		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> AddressProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("Address");

		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> AddressComplementProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("AddressComplement");

		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> PostalCodeProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("PostalCode");

		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> PostalCodeCityIdProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("PostalCodeCityId");

		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> CityCodeProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("CityCode");

		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> CityIdProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("CityId");

		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> CityProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("City");

		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> RegionProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("Region");

		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> RegionCodeProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("RegionCode");

		/// <summary>
		/// The PostOffice descriptions form a second set that mirrors the main postal code and city
		/// fields, plus PostOfficeNumber and PostOfficeCedex, which have no counterpart in the main
		/// set.
		/// </summary>
		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> PostOfficeNumberProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("PostOfficeNumber");

		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> PostOfficePostalCodeProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("PostOfficePostalCode");

		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> PostOfficePostalCodeCityIdProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("PostOfficePostalCodeCityId");

		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> PostOfficeCityIdProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("PostOfficeCityId");

		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> PostOfficeCityProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("PostOfficeCity");

		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> PostOfficeCityCodeProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("PostOfficeCityCode");

		public static readonly EntityValueProperty<PostalAddress, PostalAddressView, String> PostOfficeCedexProperty = new EntityValueProperty<PostalAddress, PostalAddressView, String>("PostOfficeCedex");

		/// <summary>
		/// Computed, read-only value with no description of its own; DependOn ties it to
		/// CountryCodeISO, which it reads on every get.
		/// </summary>
		[DependOn("CountryCodeISO")]
		public LookupDisplayMode CityLookupDisplayMode
		{
			get
			{
				// The provider is resolved from the module on each read and decides per country:
				// for a code it reports as text-only the city lookup shows Text, and for any other
				// code it shows Mixed.
				if (Module.InstanceFor<Location.LocationDataProvider>(Location.LocationDataProvider.AppDescription).IsCityLookupDisplayModeTextOnly(CountryCodeISO))
					return LookupDisplayMode.Text;
				else
					return LookupDisplayMode.Mixed;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// The handler is attached once, in the static constructor, to the static description it
		/// belongs to.
		/// </summary>
		static PostalAddressView()
		{
			PostalAddressViewInstance.SetDefaultValues += PostalAddressViewInstance_SetDefaultValues;
		}

		/// <summary>
		/// Runs when the instance description raises SetDefaultValues and passes the new entity
		/// together with the solution's country code to PostalAddressRule.InitializeDefaultValues,
		/// so the default values are set by the rule class rather than by the view.
		/// </summary>
		static void PostalAddressViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<PostalAddress, PostalAddressView> e)
		{
			PostalAddressRule.InitializeDefaultValues(
				e.NewEntity,
				FunctionManagerClientHelper.GetSolutionCountryCode());
		}

		#endregion

		#region public properties

		/// <summary>
		/// Changing this value changes the result of CityLookupDisplayMode, which is declared as
		/// depending on it.
		/// </summary>
		public String CountryCodeISO
		{
			get
			{
				return GetValue(CountryCodeISOProperty);
			}
			set
			{
				SetValue(CountryCodeISOProperty, value);
			}
		}

		public String Address
		{
			get
			{
				return GetValue(AddressProperty);
			}
			set
			{
				SetValue(AddressProperty, value);
			}
		}

		public String AddressComplement
		{
			get
			{
				return GetValue(AddressComplementProperty);
			}
			set
			{
				SetValue(AddressComplementProperty, value);
			}
		}

		public String PostalCode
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
		/// PostalCodeCityId, CityId, CityCode and City are separate string fields; each setter
		/// writes only its own value, and the view does not keep them consistent with one another.
		/// </summary>
		public String PostalCodeCityId
		{
			get
			{
				return GetValue(PostalCodeCityIdProperty);
			}
			set
			{
				SetValue(PostalCodeCityIdProperty, value);
			}
		}
		public String CityCode
		{
			get
			{
				return GetValue(CityCodeProperty);
			}
			set
			{
				SetValue(CityCodeProperty, value);
			}
		}

		public String CityId
		{
			get
			{
				return GetValue(CityIdProperty);
			}
			set
			{
				SetValue(CityIdProperty, value);
			}
		}

		public String City
		{
			get
			{
				return GetValue(CityProperty);
			}
			set
			{
				SetValue(CityProperty, value);
			}
		}

		public String Region
		{
			get
			{
				return GetValue(RegionProperty);
			}
			set
			{
				SetValue(RegionProperty, value);
			}
		}

		public String RegionCode
		{
			get
			{
				return GetValue(RegionCodeProperty);
			}
			set
			{
				SetValue(RegionCodeProperty, value);
			}
		}

		public String PostOfficeNumber
		{
			get
			{
				return GetValue(PostOfficeNumberProperty);
			}
			set
			{
				SetValue(PostOfficeNumberProperty, value);
			}
		}

		public String PostOfficePostalCode
		{
			get
			{
				return GetValue(PostOfficePostalCodeProperty);
			}
			set
			{
				SetValue(PostOfficePostalCodeProperty, value);
			}
		}

		public String PostOfficePostalCodeCityId
		{
			get
			{
				return GetValue(PostOfficePostalCodeCityIdProperty);
			}
			set
			{
				SetValue(PostOfficePostalCodeCityIdProperty, value);
			}
		}

		public String PostOfficeCityId
		{
			get
			{
				return GetValue(PostOfficeCityIdProperty);
			}
			set
			{
				SetValue(PostOfficeCityIdProperty, value);
			}
		}

		public String PostOfficeCity
		{
			get
			{
				return GetValue(PostOfficeCityProperty);
			}
			set
			{
				SetValue(PostOfficeCityProperty, value);
			}
		}

		public String PostOfficeCityCode
		{
			get
			{
				return GetValue(PostOfficeCityCodeProperty);
			}
			set
			{
				SetValue(PostOfficeCityCodeProperty, value);
			}
		}

		public String PostOfficeCedex
		{
			get
			{
				return GetValue(PostOfficeCedexProperty);
			}
			set
			{
				SetValue(PostOfficeCedexProperty, value);
			}
		}
		#endregion
	}
}
