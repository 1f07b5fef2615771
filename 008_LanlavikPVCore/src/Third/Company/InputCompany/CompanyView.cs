/*
 * Presents a Company entity as a ThirdView whose description part is a nested
 * CompanyDescriptionView, reached through the Description reference descriptor. The bitmap-name
 * properties and IsOrganization read straight through to that nested view. Their DependOn
 * attributes name the nested paths they read, so a change under Description can be traced to them.
 * The class also supplies the access right for the URL-override screen from function "16" and a
 * default image resource name for the ThirdView base.
 */
using System;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.Data.Common;
using Lanlavik.Windows.Rights;
using Lanlavik.Rights;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using System.Globalization;
using Lanlavik.PV.Common.Rules;

namespace Lanlavik.PV.Core.Third.Company.InputCompany
{
    //-----------------------------------------------------------------------
    // CompanyView : ThirdView<Company>
    //-----------------------------------------------------------------------

    //--------------Class Implementation--------------
    // Class CompanyView
    public class CompanyView : ThirdView<Lanlavik.PV.Common.Third.Company.Company>
    {
        #region Instances

        /// <summary>
        /// Defines an instance to store the current context instance of type CompanyView.
        /// </summary>
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Third.Company.Company, CompanyView> CompanyViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Third.Company.Company, CompanyView>();

        #endregion

        #region Properties

        /// <summary>
        /// Defines the MemberInfo of the property Description.
        /// </summary>
        public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Third.Company.Company, CompanyView, Lanlavik.PV.Common.Third.Company.CompanyDescription, CompanyDescriptionView> DescriptionProperty = new EntityReferenceProperty<Lanlavik.PV.Common.Third.Company.Company, CompanyView, Lanlavik.PV.Common.Third.Company.CompanyDescription, CompanyDescriptionView>("Description");

        #endregion
        #region Override

        /// <summary>
        /// Droit d'accès à l'écran de modification de l'URL des parcelles
        /// </summary>
        public override RightType UrlAddressOverrideRightType
        {
            // The same lookup is done twice; if function "16" is not registered, the right falls
            // back to None.
            get 
            {
                // The null check guards the second call, which dereferences RightType.
                if (FunctionManager.Instance.GetFunction("16") != null)
                    return FunctionManager.Instance.GetFunction("16").RightType;

                return RightType.None;
            }
        }

        /// <summary>
        /// Nom par défaut de l'image de tiers
        /// </summary>
        protected override string DefaultPathImage
        {
            get
            {
                // Returned as-is to the ThirdView base as the image name used when no other image
                // applies.
                return "IconeEntrepriseAgricole";
            }
            
        }
        #endregion

        #region Properties implementation
        /// <summary>
        /// Titre de l'image correspondant au tiers concerné
        /// </summary>
        [DependOn("ThirdDescription.Name")]
        [DependOn("ThirdDescription.FirstName")]
        public string TitleImage
        {
            get
            {
                // The text comes from the ThirdDescription provided by the ThirdView base, and
                // only its Name is used.
                return ThirdDescription.Name;
            }
        }
        /// <summary>
        /// Indique si l'entreprise est un organisme
        /// </summary>
        [DependOn("Description.CompanyKindId")]
        public bool IsOrganization
        {
            get
            {
                // A new company defaults to Society through CompanyDescriptionView, so this is
                // false until the kind id is set to the parsed Organization value.
                return Description.CompanyKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(CompanyKind.Organization), CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// TitlePageBitmapName
        /// </summary>
        [DependOn("Description.TitlePageBitmapName")]
        public String TitlePageBitmapName
        {
            get
            {
                // The read goes through the nested description view, with no null check on
                // Description.
                return Description.TitlePageBitmapName;
            }
            set
            {
                // The write lands in the nested CompanyDescriptionView, and therefore in the
                // CompanyDescription entity, not in the Company itself.
                Description.TitlePageBitmapName = value;
            }
        }
        /// <summary>
        /// HeaderPageBitmapName
        /// </summary>
        [DependOn("Description.HeaderPageBitmapName")]
        public String HeaderPageBitmapName
        {
            get
            {
                // Forwarded read; its DependOn names Description.HeaderPageBitmapName, the path
                // where the value actually changes.
                return Description.HeaderPageBitmapName;
            }
            set
            {
                // Goes through the nested view's setter, so both views expose the same value.
                Description.HeaderPageBitmapName = value;
            }
        }
        /// <summary>
        /// Description
        /// </summary>
        public CompanyDescriptionView Description
        {
            // Read-only: the nested view is obtained from the base class via DescriptionProperty
            // and cannot be replaced through this property.
            get
            {
                // Every forwarding property above dereferences this result directly, so a null
                // here would make them throw NullReferenceException.
                return GetValue<CompanyDescriptionView>(DescriptionProperty);
            }
        }
        #endregion
    }
}
