using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.Windows;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Third
{
	/// <summary>
	/// Interaction logic for ContactInformationControl.xaml
	/// </summary>
	public partial class ContactInformationControl : UIControl
	{
		#region Propriétés de dépendance
		/// <summary>
		/// Identifie la propriété de dépendance de téléphone des coordonnées de contact.
		/// </summary>
		public static readonly DependencyProperty TelephoneProperty =
			DependencyProperty.Register(
				"Telephone",
				typeof(string),
				typeof(ContactInformationControl),
				new FrameworkPropertyMetadata(
					"",
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Identifie la propriété de dépendance de téléphone portable des coordonnées de contact.
		/// </summary>
		public static readonly DependencyProperty MobilePhoneProperty =
			DependencyProperty.Register(
				"MobilePhone",
				typeof(string),
				typeof(ContactInformationControl),
				new FrameworkPropertyMetadata(
					"",
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Identifie la propriété de dépendance de fax des coordonnées de contact.
		/// </summary>
		public static readonly DependencyProperty FaxProperty =
			DependencyProperty.Register(
				"Fax",
				typeof(string),
				typeof(ContactInformationControl),
				new FrameworkPropertyMetadata(
					"",
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Identifie la propriété de dépendance d'email des coordonnées de contact.
		/// </summary>
		public static readonly DependencyProperty EmailProperty =
			DependencyProperty.Register(
				"Email",
				typeof(string),
				typeof(ContactInformationControl),
				new FrameworkPropertyMetadata(
					"",
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		/// <summary>
		/// Identifie la propriété de dépendance d'adresse URL des coordonnées de contact.
		/// </summary>
		public static readonly DependencyProperty UrlAddressProperty =
			DependencyProperty.Register(
				"UrlAddress",
				typeof(string),
				typeof(ContactInformationControl),
				new FrameworkPropertyMetadata(
					"",
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		
		/// <summary>
		/// Identifie la propriété de dépendance du type de droit du controle de l'URL des coordonnées de contact.
		/// </summary>
		public static readonly DependencyProperty UrlAddressOverrideRightTypeProperty =
			DependencyProperty.Register(
				"UrlAddressOverrideRightType",
				typeof(RightType),
				typeof(ContactInformationControl),
				new FrameworkPropertyMetadata(
					RightType.ReadOnly));
		#endregion

		#region Constructeurs
		/// <summary>
		/// Instancie une nouvelle instance de la vue XAML des coordonnées de contact.
		/// </summary>
		public ContactInformationControl()
		{
			// InitializeComponent must run first so the named text boxes exist before they are
			// linked.
			InitializeComponent();
			// The panel binds to the control itself, so the field links below target its own
			// dependency properties.
			xContactInformation.DataContext = this;
			
			// Each text box is linked to the matching property; the properties bind two-way by
			// default so edits flow back to the bound third.
			CreateDataLink(xTelephone, System.Windows.Controls.TextBox.TextProperty, "Telephone");
			CreateDataLink(xMobilePhone, System.Windows.Controls.TextBox.TextProperty, "MobilePhone");
			CreateDataLink(xFax, System.Windows.Controls.TextBox.TextProperty, "Fax");
			CreateDataLink(xEmail, System.Windows.Controls.TextBox.TextProperty, "Email");
			CreateDataLink(xUrlAddress, System.Windows.Controls.TextBox.TextProperty, "UrlAddress");
		}
		#endregion

		#region Accesseurs
		/// <summary>
		/// Obtient et spécifie le téléphone du tiers.
		/// </summary>
		public string Telephone
		{
			get
			{
				return (string)GetValue(TelephoneProperty);
			}

			set
			{
				SetValue(TelephoneProperty, value);
			}
		}
		
		/// <summary>
		/// Obtient et spécifie le téléphone portable du tiers
		/// </summary>
		public string MobilePhone
		{
			get
			{
				return (string)GetValue(MobilePhoneProperty);
			}

			set
			{
				SetValue(MobilePhoneProperty, value);
			}
		}
		
		/// <summary>
		/// Obtient et spécifie le fax du tiers.
		/// </summary>
		public string Fax
		{
			get
			{
				return (string)GetValue(FaxProperty);
			}

			set
			{
				SetValue(FaxProperty, value);
			}
		}

		/// <summary>
		/// Obtient et spécifie l'email du tiers
		/// </summary>
		public string Email
		{
			get
			{
				return (string)GetValue(EmailProperty);
			}

			set
			{
				SetValue(EmailProperty, value);
			}
		}

		/// <summary>
		/// Obtient et spécifie l'URL du tiers.
		/// </summary>
		public string UrlAddress
		{
			get
			{
				return (string)GetValue(UrlAddressProperty);
			}

			set
			{
				SetValue(UrlAddressProperty, value);
			}
		}
		
		/// <summary>
		/// Valeur que doit prendre le droit "Autorisation controle outil" sur l'URL.
		/// </summary>
		public Lanlavik.Rights.RightType UrlAddressOverrideRightType
		{
			// Defaults to ReadOnly, so the URL field is not editable unless a container sets a
			// wider right.
			get
			{
				return (Lanlavik.Rights.RightType)GetValue(UrlAddressOverrideRightTypeProperty);
			}
			
			set
			{
				SetValue(UrlAddressOverrideRightTypeProperty, value);
			}
		}
		#endregion
	}
}
