/*
 * Presents a company labor as a third-party view, adding a description sub-view, a recompute flag,
 * and rights and display values derived from the description and third data. A static constructor
 * subscribes a validation handler once for the type, so validation of every instance runs the
 * required-field rule. The rights getter makes a labor whose description has no company read-only.
 * The image title joins name and first name.
 */
using System;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Rights;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Third.CompanyLabor.InputCompanyLabor
{
    public class CompanyLaborView : ThirdView<Common.Third.CompanyLabor.CompanyLabor>
    {

        #region Statiques

        /// <summary>
        /// Flag descriptor created with true as its second argument.
        /// </summary>
        public static ViewValueProperty<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor, CompanyLaborView, bool> NeedRecomputePartnerSecretDataProperty = new ViewValueProperty<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor, CompanyLaborView, bool>("NeedRecomputePartnerSecretData", true);

        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor, CompanyLaborView> CompanyLaborViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor, CompanyLaborView>();


        /// <summary>
        /// Reference descriptor linking this view to a CompanyLaborDescriptionView. The Description
        /// property only reads it and has no setter.
        /// </summary>
        public static readonly EntityReferenceProperty<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor, CompanyLaborView, Lanlavik.PV.Common.Third.CompanyLabor.CompanyLaborDescription, CompanyLaborDescriptionView> DescriptionProperty =
            new EntityReferenceProperty<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor, CompanyLaborView, Lanlavik.PV.Common.Third.CompanyLabor.CompanyLaborDescription, CompanyLaborDescriptionView>("Description");


        #endregion

        #region Constructeur

        static CompanyLaborView()
        {
            // Subscribing in the static constructor runs once, before the type is first used, so
            // the handler is not attached again for each instance.
            CompanyLaborViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor, CompanyLaborView>>(CompanyLaborViewInstance_Validating);
        }



        #endregion

        #region Validation

        private static void CompanyLaborViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Third.CompanyLabor.CompanyLabor, CompanyLaborView> e)
        {
            BusinessResult businessResult = new BusinessResult();
            CompanyLaborRule companyLaborRule = new CompanyLaborRule();
            // Checks the entity being edited (UpdatingEntity). Violations are collected into a
            // local result first.
            companyLaborRule.CheckRequiredFields(e.EntityView.UpdatingEntity, businessResult);
            // Merges into the event's result only when violations exist, leaving it untouched for
            // a valid entity.
            if (businessResult.HasViolations())
                e.BusinessResult.Merge(businessResult);
        }
        #endregion


        #region Propriétés  
        [DependOn("Description.CompanyId")]
        [DependOn("ThirdDescription.Name")]
        [DependOn("ThirdDescription.FirstName")]
        public override RightType IsUserRight
        {
            get
            {
                // Example: a description whose CompanyId is Guid.Empty yields Read even when the
                // base rights would allow Write. Any non-empty id defers to the base class.
                if (Description.CompanyId != Guid.Empty)
                    return base.IsUserRight;
                else
                    return RightType.Read;                      
            }
        }

        public bool NeedRecomputePartnerSecretData
        {
            get { return GetValue(NeedRecomputePartnerSecretDataProperty); }
            set { SetValue(NeedRecomputePartnerSecretDataProperty, value); }
        }

        public CompanyLaborDescriptionView Description
        {
            get
            {
                return this.GetValue(DescriptionProperty);
            }
        }

        [DependOn("ThirdDescription.Name")]
        [DependOn("ThirdDescription.FirstName")]
        public string TitleImage
        {
            get
            {
                // Joins Name, then FirstName, with one space: Name "A" and FirstName "B" give "A
                // B". An empty or null first name leaves a trailing space.
                return this.ThirdDescription.Name + " " + this.ThirdDescription.FirstName;
            }
        }

        protected override string DefaultPathImage
        {
            get
            {
                return "IconeSaisieCollaborateurs";
            }
        }

        public override RightType UrlAddressOverrideRightType
        {
            get { return RightType.None; }
        }

        [DependOn("IsUser")]
        public RightType LoginRightType { get { return IsUser ? RightType.Write : RightType.Read; } }
        #endregion
    }
}
