/*
 * Wraps a CompanyDescription entity as a view exposing a company-kind id plus a name and a Stream
 * for each of two page images. Each property has no backing field: it reads and writes through the
 * base class's GetValue/SetValue, keyed by a static descriptor built from the member's name as a
 * string, so that string must match the member name. A static constructor hooks the instance
 * descriptor's SetDefaultValues event, so a freshly created entity starts with the Society company
 * kind instead of the int default 0.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Data.Common;
using System.IO;
using Lanlavik.PV.Common.Third.Company;
using System.Globalization;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Third.Company.InputCompany
{
    //-----------------------------------------------------------------------
    // CompanyDescriptionView : EntityViewBase<CompanyDescription>
    //-----------------------------------------------------------------------

    // Class CompanyDescriptionView
    public class CompanyDescriptionView : EntityViewBase<CompanyDescription>
    {
        #region Instances
        /// <summary>
        /// Defines an instance to store the current context instance of type CompanyDescriptionView.
        /// </summary>
        public static readonly EntityInstanceProperty<CompanyDescription, CompanyDescriptionView> CompanyDescriptionViewInstance = new EntityInstanceProperty<CompanyDescription, CompanyDescriptionView>();
        #endregion

        #region Properties

        /// <summary>
        /// Defines the MemberInfo of the property CompanyKindId.
        /// </summary> 
        public static readonly EntityValueProperty<CompanyDescription, CompanyDescriptionView, Int32> CompanyKindIdProperty = new EntityValueProperty<CompanyDescription, CompanyDescriptionView, Int32>("CompanyKindId");
        /// <summary>
        /// Defines the MemberInfo of the property HeaderPageBitmapName.
        /// </summary>
        public static readonly EntityValueProperty<CompanyDescription, CompanyDescriptionView, String> HeaderPageBitmapNameProperty = new EntityValueProperty<CompanyDescription, CompanyDescriptionView, String>("HeaderPageBitmapName");
        /// <summary>
        /// Defines the MemberInfo of the property TitlePageBitmapName.
        /// </summary>
        public static readonly EntityValueProperty<CompanyDescription, CompanyDescriptionView, String> TitlePageBitmapNameProperty = new EntityValueProperty<CompanyDescription, CompanyDescriptionView, String>("TitlePageBitmapName");
        /// <summary>
        /// Defines the MemberInfo of the property TitlePageBitmap.
        /// </summary>
        public static readonly EntityValueProperty<CompanyDescription, CompanyDescriptionView, System.IO.Stream> TitlePageBitmapProperty = new EntityValueProperty<CompanyDescription, CompanyDescriptionView, System.IO.Stream>("TitlePageBitmap");
        /// <summary>
        /// Defines the MemberInfo of the property HeaderPageBitmap.
        /// </summary>
        public static readonly EntityValueProperty<CompanyDescription, CompanyDescriptionView, System.IO.Stream> HeaderPageBitmapProperty = new EntityValueProperty<CompanyDescription, CompanyDescriptionView, System.IO.Stream>("HeaderPageBitmap");
        #endregion
        #region Constructors

        /// <summary>
        /// Runs once per application domain before the type is first used, so the default-value
        /// handler is attached exactly once rather than once per view instance.
        /// </summary>
        static CompanyDescriptionView()
        {
            // Without this subscription, new CompanyDescription entities would keep CompanyKindId
            // at 0, and CompanyView.IsOrganization would compare against that.
            CompanyDescriptionViewInstance.SetDefaultValues += CompanyDescriptionViewInstance_SetDefaultValues;
        }

        /// <summary>
        /// Static handler; it only touches e.NewEntity, the entity being initialised, and keeps no
        /// per-view state.
        /// </summary>
        static void CompanyDescriptionViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<CompanyDescription, CompanyDescriptionView> e)
        {
            // The enum's string value is parsed as an integer with the invariant culture, so it
            // must be plain numeric text. Otherwise Convert.ToInt32 throws FormatException when
            // the defaults are applied. CompanyView.IsOrganization parses Organization the same
            // way, so both ids come from the same mapping.
            e.NewEntity.CompanyKindId = Convert.ToInt32(EnumHelperPV.StringValueOf(CompanyKind.Society), CultureInfo.InvariantCulture);
        }

        #endregion

        #region Properties implementation
        /// <summary>
        /// CompanyKindId
        /// </summary>
        public Int32 CompanyKindId
        {
            get
            {
                // The type argument must match the descriptor's declared Int32 type.
                return GetValue<Int32>(CompanyKindIdProperty);
            }
            set
            {
                // The write goes to the base class under CompanyKindIdProperty.
                // CompanyView.IsOrganization declares a dependency on Description.CompanyKindId,
                // so its value follows this property.
                SetValue<Int32>(CompanyKindIdProperty, value);
            }
        }
        /// <summary>
        /// HeaderPageBitmapName
        /// </summary>
        public String HeaderPageBitmapName
        {
            get
            {
                // Read through the base class by descriptor; this class holds no field for it.
                return GetValue<String>(HeaderPageBitmapNameProperty);
            }
            set
            {
                // CompanyView.HeaderPageBitmapName forwards its setter here, so both views write
                // the same value.
                SetValue<String>(HeaderPageBitmapNameProperty, value);
            }
        }
        /// <summary>
        /// TitlePageBitmapName
        /// </summary>
        public String TitlePageBitmapName
        {
            get
            {
                // Same descriptor-based read as the other properties; nothing checks the value for
                // null or empty here.
                return GetValue<String>(TitlePageBitmapNameProperty);
            }
            set
            {
                // CompanyView.TitlePageBitmapName forwards its setter to this property.
                SetValue<String>(TitlePageBitmapNameProperty, value);
            }
        }
        /// <summary>
        /// TitlePageBitmap
        /// </summary>
        /// <remarks>L'image de l'onglet</remarks>
        public System.IO.Stream TitlePageBitmap
        {
            get
            {
                // Returns whatever Stream reference was stored; this class never opens, rewinds or
                // disposes it.
                return GetValue<System.IO.Stream>(TitlePageBitmapProperty);
            }
            set
            {
                // Stores the caller's Stream as given; the caller keeps responsibility for its
                // position and lifetime.
                SetValue<System.IO.Stream>(TitlePageBitmapProperty, value);
            }
        }
        /// <summary>
        /// HeaderPageBitmap
        /// </summary>
        /// <remarks>L'image du contenu de page</remarks>
        public System.IO.Stream HeaderPageBitmap
        {
            get
            {
                // Image content for the header; its name is held separately in
                // HeaderPageBitmapName and nothing here keeps the two in step.
                return GetValue<System.IO.Stream>(HeaderPageBitmapProperty);
            }
            set
            {
                // Assigning a new stream replaces the reference only; the previous stream is not
                // disposed by this class.
                SetValue<System.IO.Stream>(HeaderPageBitmapProperty, value);
            }
        }
        #endregion
    }
}
