/*
 * Presents a farm export entity as a view with typed properties for its identifiers, name, Pacage
 * and Siret codes, and ISO country code, each read and written through a static
 * EntityValueProperty descriptor via GetValue and SetValue. The static constructor attaches one
 * handler to the Changing event of SiretProperty. When Siret is about to change, that handler
 * checks the proposed value against the identification format for the view's current
 * CountryCodeISO. If the check fails, it records an input-format error on Siret in the event's
 * BusinessResult. Only Siret has such a handler in this class; the other descriptors get none
 * here.
 */
namespace Lanlavik.PV.Core.Export.WizardExport {

	using Lanlavik.Data;
	using Lanlavik.Windows.Data;
	using Lanlavik.Windows.Data.PropertyDescription;
	using Lanlavik.PV.Common;

	/// <summary>
	/// Farm view
	/// </summary>
	public class FarmInfoExportView : EntityViewBase<Lanlavik.PV.Common.Export.FarmInfoExport> {

		#region Properties descriptions

		/// <summary>Type descriptor for the FarmInfoExportViewInstance property of the FarmInfoExportView type</summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView> FarmInfoExportViewInstance =
    		new EntityInstanceProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView>();

		/// <summary>Type descriptor for the Id property of the FarmInfoExportView type</summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView, System.Guid> IdProperty =
    		new EntityValueProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView, System.Guid>("Id");

		/// <summary>Id property value</summary>
    	[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    	public System.Guid Id {

    		// Id is a non-nullable Guid, read and written like every other property through its
    		// own descriptor.
    		get
			{
				return GetValue<System.Guid>(IdProperty);
			}
			set
			{
				SetValue<System.Guid>(IdProperty, value);
			}
		}

		/// <summary>Type descriptor for the Name property of the FarmInfoExportView type</summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView, string> NameProperty =
    		new EntityValueProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView, string>("Name");

		/// <summary>Name property value</summary>
    	[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    	public string Name {

    		get
			{
				return GetValue<string>(NameProperty);
			}
			set
			{
				SetValue<string>(NameProperty, value);
			}
		}

		/// <summary>Type descriptor for the Pacage property of the FarmInfoExportView type</summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView, string> PacageProperty =
    		new EntityValueProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView, string>("Pacage");

		/// <summary>Pacage property value</summary>
    	[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    	public string Pacage {

    		// Pacage is held as a string with no format check in this class, unlike Siret.
    		get
			{
				return GetValue<string>(PacageProperty);
			}
			set
			{
				SetValue<string>(PacageProperty, value);
			}
		}

		/// <summary>Type descriptor for the Siret property of the FarmInfoExportView type</summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView, string> SiretProperty =
    		new EntityValueProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView, string>("Siret");

		/// <summary>Siret property value</summary>
    	[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    	public string Siret {

    		get
			{
				return GetValue<string>(SiretProperty);
			}
			set
			{
				// Writes through SiretProperty, the descriptor whose Changing event the static
				// handler subscribes to, which is what ties the format check to this property.
				SetValue<string>(SiretProperty, value);
			}
		}

		/// <summary>Type descriptor for the FarmGroupId property of the FarmInfoExportView type</summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView, System.Guid> FarmGroupIdProperty =
    		new EntityValueProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView, System.Guid>("FarmGroupId");

		/// <summary>FarmGroupId property value</summary>
    	[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    	public System.Guid FarmGroupId {

    		// FarmGroupId and CompanyId are both non-nullable Guids held through separate
    		// descriptors; nothing here relates one to the other.
    		get
			{
				return GetValue<System.Guid>(FarmGroupIdProperty);
			}
			set
			{
				SetValue<System.Guid>(FarmGroupIdProperty, value);
			}
		}

		/// <summary>Type descriptor for the CompanyId property of the FarmInfoExportView type</summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView, System.Guid> CompanyIdProperty =
    		new EntityValueProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView, System.Guid>("CompanyId");

		/// <summary>CompanyId property value</summary>
    	[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    	public System.Guid CompanyId {

    		get
			{
				return GetValue<System.Guid>(CompanyIdProperty);
			}
			set
			{
				SetValue<System.Guid>(CompanyIdProperty, value);
			}
		}

		/// <summary>Type descriptor for the CountryCodeISO property of the FarmInfoExportView type</summary>
		[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView, string> CountryCodeISOProperty =
    		new EntityValueProperty<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView, string>("CountryCodeISO");

		/// <summary>CountryCodeISO property value</summary>
    	[global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
    	public string CountryCodeISO {

    		get
			{
				return GetValue<string>(CountryCodeISOProperty);
			}
			set
			{
				// The Siret check reads this value at the moment Siret changes, so set the country
				// before the Siret; changing the country afterwards does not rerun the check,
				// since no handler is attached to CountryCodeISOProperty.
				SetValue<string>(CountryCodeISOProperty, value);
			}
		}
		#endregion

		#region Constructors/Destructor

		/// <summary>
		/// SiretProperty is a static descriptor shared by every FarmInfoExportView, so its handler
		/// is attached once, for the type; it works on e.EntityView.
		/// </summary>
		static FarmInfoExportView() {
			// Subscribed once in the static constructor, so the handler is added a single time
			// however many views are created, and it stays attached for the life of the type.
			SiretProperty.Changing += SiretProperty_Changing;
		}

		/// <summary>
		/// Receives the proposed Siret and the view being changed; it reports a problem only
		/// through e.BusinessResult and itself neither alters the value nor throws.
		/// </summary>
		private static void SiretProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Export.FarmInfoExport, FarmInfoExportView, string> e)
		//Traitement du changement de la property Siret
		{
			// A local result collects the rule's own findings, so they are not copied into
			// e.BusinessResult; only the single summary error below reaches it.
			BusinessResult businessResult = new BusinessResult();
			// The rule gets both the proposed value and the view's current CountryCodeISO, so the
			// check is made for that country; null for either is passed on as is.
			new FormatRule().CheckIdentificationFormat(e.ProposedValue, e.EntityView.CountryCodeISO, businessResult);
			// Any violation, whatever its detail, yields one error below; with none, the change
			// leaves e.BusinessResult untouched.
			if (businessResult.HasViolations())
			{
				// The lambda names Siret as the field in error, the kind is InputFormat, and the
				// last argument is the message identifier, passed as given.
				e.BusinessResult.AddError<string>(() => e.EntityView.Siret, Lanlavik.Data.BusinessErrorKindsPV.FieldRef.InputFormat, "Common.Message.NationalIdentificationFormatError");
			}
		}
		#endregion
	}
}
