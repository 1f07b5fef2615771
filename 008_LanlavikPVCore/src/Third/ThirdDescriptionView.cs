using System;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Third;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.Map.Representation.ConfigAspect;
using Lanlavik.Windows.Rights;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Third
{
    /// <summary>
    /// Third representation
    /// </summary>
    public class ThirdDescriptionView : EntityViewBase<ThirdDescription>
    {
        #region Instance

        /// <summary>
        /// Property descriptor of ThirdDescriptionView
        /// </summary>
        public static readonly EntityInstanceProperty<ThirdDescription, ThirdDescriptionView> ThirdDescriptionViewInstance = new EntityInstanceProperty<ThirdDescription, ThirdDescriptionView>();

        /// <summary>
        /// Sets the maximum length of the national identification according to the user's rights.
        /// </summary>
        static ThirdDescriptionView()
        {
            // The descriptors are static, so the handlers below are hooked once into validation
            // that is shared by the whole type; they act on e.EntityView.
            NationalIdentificationProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<ThirdDescription, ThirdDescriptionView, string>>(NationalIdentificationProperty_Changing);

            ThirdDescriptionViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<ThirdDescription, ThirdDescriptionView>>(ThirdDescriptionViewInstance_Validating);
            // The defaults are filled in on the new entity by the shared ThirdRule, so the rule
            // lives in Common rather than in this view.
            ThirdDescriptionViewInstance.SetDefaultValues += new EventHandler<EntityInstancePropertySetDefaultValuesEventArgs<ThirdDescription, ThirdDescriptionView>>(ThirdDescriptionViewInstance_SetDefaultValues);

            // Runs once per AppDomain, after the static field initializers, so
            // NationalIdentificationProperty already exists here. The limit it sets is shared by
            // every instance and is not re-read if the user's rights change later in the session.
            if (FunctionManager.Instance.GetFunction("239").RightType != RightType.None)
            {
                // Any right other than None on function "239" gives the shorter limit of 9
                // characters.
                NationalIdentificationProperty.MaxLength = 9;
            }
            else
            {
                // Users with no right on function "239" get the longer limit of 20 characters.
                NationalIdentificationProperty.MaxLength = 20;
            }
        }

        #endregion

        #region Properties descriptors

        /// <summary>
        /// Property descriptor of UserId.
        /// </summary>
        public static readonly EntityValueProperty<ThirdDescription, ThirdDescriptionView, Guid?> UserIdProperty = new EntityValueProperty<ThirdDescription, ThirdDescriptionView, Guid?>("UserId");

        /// <summary>
        /// Property descriptor of FirstName.
        /// </summary>
        public static readonly EntityValueProperty<ThirdDescription, ThirdDescriptionView, string> FirstNameProperty = new EntityValueProperty<ThirdDescription, ThirdDescriptionView, string>("FirstName");

        /// <summary>
        /// Property descriptor of Name.
        /// </summary>
        public static readonly EntityValueProperty<ThirdDescription, ThirdDescriptionView, string> NameProperty = new EntityValueProperty<ThirdDescription, ThirdDescriptionView, string>("Name");

        /// <summary>
        /// Property descriptor of Telephone.
        /// </summary>
        public static readonly EntityValueProperty<ThirdDescription, ThirdDescriptionView, string> TelephoneProperty = new EntityValueProperty<ThirdDescription, ThirdDescriptionView, string>("Telephone");

        /// <summary>
        /// Property descriptor of MobilePhone.
        /// </summary>
        public static readonly EntityValueProperty<ThirdDescription, ThirdDescriptionView, string> MobilePhoneProperty = new EntityValueProperty<ThirdDescription, ThirdDescriptionView, string>("MobilePhone");

        /// <summary>
        /// Property descriptor of Fax.
        /// </summary>
        public static readonly EntityValueProperty<ThirdDescription, ThirdDescriptionView, string> FaxProperty = new EntityValueProperty<ThirdDescription, ThirdDescriptionView, string>("Fax");

        /// <summary>
        /// Property descriptor of Email.
        /// </summary>
        public static readonly EntityValueProperty<ThirdDescription, ThirdDescriptionView, string> EmailProperty = new EntityValueProperty<ThirdDescription, ThirdDescriptionView, string>("Email");

        /// <summary>
        /// Property descriptor of UrlAddress.
        /// </summary>
        public static readonly EntityValueProperty<ThirdDescription, ThirdDescriptionView, string> UrlAddressProperty = new EntityValueProperty<ThirdDescription, ThirdDescriptionView, string>("UrlAddress");

        /// <summary>
        /// Property descriptor of Comment.
        /// </summary>
        public static readonly EntityValueProperty<ThirdDescription, ThirdDescriptionView, string> CommentProperty = new EntityValueProperty<ThirdDescription, ThirdDescriptionView, string>("Comment");

        /// <summary>
        /// Property descriptor of PostalAddress.
        /// </summary>
        public static readonly EntityReferenceProperty<ThirdDescription, ThirdDescriptionView, PostalAddress, PostalAddressView> PostalAddressProperty = new EntityReferenceProperty<ThirdDescription, ThirdDescriptionView, PostalAddress, PostalAddressView>("PostalAddress");

        /// <summary>
        /// Property descriptor of ThirdKind.
        /// </summary>
        public static readonly EntityReferenceProperty<ThirdDescription, ThirdDescriptionView, ThirdKind, ThirdKindView> ThirdKindProperty = new EntityReferenceProperty<ThirdDescription, ThirdDescriptionView, ThirdKind, ThirdKindView>("ThirdKind");

        /// <summary>
        /// Property descriptor of JuridicalStatusId.
        /// </summary>
        public static readonly EntityValueProperty<ThirdDescription, ThirdDescriptionView, int> JuridicalStatusIdroperty = new EntityValueProperty<ThirdDescription, ThirdDescriptionView, int>("JuridicalStatusId");

        /// <summary>
        /// Property descriptor of NationalIdentification.
        /// </summary>
        public static readonly EntityValueProperty<ThirdDescription, ThirdDescriptionView, string> NationalIdentificationProperty = new EntityValueProperty<ThirdDescription, ThirdDescriptionView, string>("NationalIdentification");

        /// <summary>
        /// Property descriptor of ImageId.
        /// </summary>
        public static readonly EntityValueProperty<ThirdDescription, ThirdDescriptionView, Guid?> ImageIdProperty = new EntityValueProperty<ThirdDescription, ThirdDescriptionView, Guid?>("ImageId");

        /// <summary>
        /// Property descriptor of HasAllFarmGroupRights.
        /// </summary>
        public static readonly EntityValueProperty<ThirdDescription, ThirdDescriptionView, short> HasAllFarmGroupRightsProperty = new EntityValueProperty<ThirdDescription, ThirdDescriptionView, short>("HasAllFarmGroupRights");

        /// <summary>
        /// Property descriptor of Code.
        /// </summary>
        public static readonly EntityValueProperty<ThirdDescription, ThirdDescriptionView, string> CodeProperty = new EntityValueProperty<ThirdDescription, ThirdDescriptionView, string>("Code");

        /// <summary>
        /// Property descriptor of Aspect.
        /// </summary>
        public static readonly EntityReferenceProperty<ThirdDescription, ThirdDescriptionView, Aspect, AspectView> AspectProperty = new EntityReferenceProperty<ThirdDescription, ThirdDescriptionView, Aspect, AspectView>("Aspect");

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets UserId
        /// </summary>
        public Guid? UserId
        {
            get { return GetValue<Guid?>(UserIdProperty); }
            set { SetValue<Guid?>(UserIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets FirstName
        /// </summary>
        public string FirstName
        {
            get { return GetValue<string>(FirstNameProperty); }
            set { SetValue<string>(FirstNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets Name
        /// </summary>
        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue<string>(NameProperty, value); }
        }

        /// <summary>
        /// Gets or sets Telephone
        /// </summary>
        public string Telephone
        {
            get { return GetValue<string>(TelephoneProperty); }
            set { SetValue<string>(TelephoneProperty, value); }
        }

        /// <summary>
        /// Gets or sets MobilePhone
        /// </summary>
        public string MobilePhone
        {
            get { return GetValue<string>(MobilePhoneProperty); }
            set { SetValue<string>(MobilePhoneProperty, value); }
        }

        /// <summary>
        /// Gets or sets Fax
        /// </summary>
        public string Fax
        {
            get { return GetValue<string>(FaxProperty); }
            set { SetValue<string>(FaxProperty, value); }
        }

        /// <summary>
        /// Gets or sets Email
        /// </summary>
        public string Email
        {
            get { return GetValue<string>(EmailProperty); }
            set { SetValue<string>(EmailProperty, value); }
        }

        /// <summary>
        /// Gets or sets UrlAddress
        /// </summary>
        public string UrlAddress
        {
            get { return GetValue<string>(UrlAddressProperty); }
            set { SetValue<string>(UrlAddressProperty, value); }
        }

        /// <summary>
        /// Gets or sets Comment
        /// </summary>
        public string Comment
        {
            get { return GetValue<string>(CommentProperty); }
            set { SetValue<string>(CommentProperty, value); }
        }

        /// <summary>
        /// Gets PostalAddress
        /// </summary>
        public PostalAddressView PostalAddress
        {
            get { return GetValue<PostalAddressView>(PostalAddressProperty); }
        }

        /// <summary>
        /// Gets ThirdKind
        /// </summary>
        public ThirdKindView ThirdKind
        {
            get { return GetValue<ThirdKindView>(ThirdKindProperty); }
        }

        /// <summary>
        /// Gets or sets JuridicalStatusId
        /// </summary>
        public int JuridicalStatusId
        {
            get { return GetValue<int>(JuridicalStatusIdroperty); }
            set { SetValue<int>(JuridicalStatusIdroperty, value); }
        }

        /// <summary>
        /// Gets or sets NationalIdentification
        /// </summary>
        public string NationalIdentification
        {
            get { return GetValue<string>(NationalIdentificationProperty); }
            set { SetValue<string>(NationalIdentificationProperty, value); }
        }

        /// <summary>
        /// Gets or sets ImageId
        /// </summary>
        public Guid? ImageId
        {
            get { return GetValue<Guid?>(ImageIdProperty); }
            set { SetValue<Guid?>(ImageIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets HasAllFarmGroupRights
        /// </summary>
        public short HasAllFarmGroupRights
        {
            get { return GetValue<short>(HasAllFarmGroupRightsProperty); }
            set { SetValue<short>(HasAllFarmGroupRightsProperty, value); }
        }

        /// <summary>
        /// Gets or sets Code
        /// </summary>
        public string Code
        {
            get { return GetValue<string>(CodeProperty); }
            set { SetValue<string>(CodeProperty, value); }
        }

        /// <summary>
        /// Gets Aspect
        /// </summary>
        public AspectView Aspect
        {
            get { return GetValue<AspectView>(AspectProperty); }
        }

        #endregion

        #region Business rights

        #region Third Right

        /// <summary>
        /// Gets Farm Group right
        /// </summary>
        [DependOn("HasAllFarmGroupRights")]
        public RightType FarmGroupRightsRight
        {
            get
            {
                // The right is looked up on every read. A missing function is handled below rather
                // than assumed to exist.
                Function function = FunctionManager.Instance.GetFunction("1");

                // This test comes before the function right. A third holding all farm-group rights
                // (value 1) always yields None, whatever the user's right on function "1". Any
                // other value, including 0 or 2, falls through to the function.
                if (HasAllFarmGroupRights == 1)
                {
                    return RightType.None;
                }
                else if (function != null)
                {
                    // This passes on the user's own right on function "1". The DependOn attribute
                    // above makes binding refresh this value when HasAllFarmGroupRights changes.
                    return function.RightType;
                }
                else
                {
                    // With no function "1" registered, the user gets no right rather than an
                    // exception.
                    return RightType.None;
                }
            }
        }

        #endregion

        #endregion
        
        #region Events

        /// <summary>
        /// Handles the SetDefaultValues event of the ThirdDescriptionViewInstance control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs&lt;Lanlavik.PV.Common.Third.ThirdDescription, Lanlavik.PV.Core.Third.ThirdDescriptionView&gt;"/> instance containing the event data.</param>
        private static void ThirdDescriptionViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<ThirdDescription, ThirdDescriptionView> e)
        {
            Lanlavik.PV.Core.Third.ThirdRule.InitializeDefaultValues(e.NewEntity);
        }        

        /// <summary>
        /// Handles the Validating event of the ThirdDescriptionViewInstance control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs&lt;Lanlavik.PV.Common.Third.ThirdDescription, Lanlavik.PV.Core.Third.ThirdDescriptionView&gt;"/> instance containing the event data.</param>
        static void ThirdDescriptionViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<ThirdDescription, ThirdDescriptionView> e)
        {
            // A fresh result collects only this rule's output, so violations already in
            // e.BusinessResult do not affect the decision.
            BusinessResult bR = new BusinessResult();

            Lanlavik.PV.Common.FormatRule rule = new Common.FormatRule();
            // This repeats the format check at whole-entity validation. A later change of postal
            // country can invalidate an identification that was accepted when it was typed. As in
            // the Changing handler, PostalAddress must not be null.
            rule.CheckIdentificationFormat(e.EntityView.UpdatingEntity.NationalIdentification, e.EntityView.UpdatingEntity.PostalAddress.CountryCodeISO, bR);
            // Here the outcome is decided by CheckBusinessResult, not by HasViolations as in the
            // Changing handler, so the two paths may not reject the same results.
            if(!e.EntityView.CheckBusinessResult(bR))
            {
                // Only a single message key is attached, whatever violations the format rule
                // reported. Its details do not reach the user.
                e.BusinessResult.EntitiesRef[e.EntityView.UpdatingEntity]
                                .PropertiesRef[NationalIdentificationProperty.Name].Violations.Add(BusinessErrorKindsPV.FieldRef.InputFormat, 
                                                                                                                                BusinessViolationLevel.Error,
                                                                                                                                "Common.Message.NationalIdentificationFormatError");
            }
        }        

        /// <summary>
        /// Handles the Changing event of the NationalIdentificationProperty control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangingEventArgs&lt;Lanlavik.PV.Common.Third.ThirdDescription, Lanlavik.PV.Core.Third.ThirdDescriptionView, System.String&gt;"/> instance containing the event data.</param>
        static void NationalIdentificationProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ThirdDescription, ThirdDescriptionView, string> e)
        {
            // A fresh result isolates this check from the violations already held in
            // e.BusinessResult.
            BusinessResult bR = new BusinessResult();

            Lanlavik.PV.Common.FormatRule rule = new Common.FormatRule();
            // The proposed value is checked before it is stored, so the format is judged against
            // the country of the postal address being edited. PostalAddress must be set on the
            // updating entity, or this line throws.
            rule.CheckIdentificationFormat(e.ProposedValue, e.EntityView.UpdatingEntity.PostalAddress.CountryCodeISO, bR);
            // Any violation from the format rule, at any level, raises a single generic error on
            // the field.
            if (bR.HasViolations())
            { 
                // Here the violation is recorded against e.EntityView.Entity, whereas the
                // Validating handler records it against UpdatingEntity.
                e.BusinessResult.EntitiesRef[e.EntityView.Entity]
                                .PropertiesRef[NationalIdentificationProperty.Name].Violations.Add(BusinessErrorKindsPV.FieldRef.InputFormat, 
                                                                                                                                BusinessViolationLevel.Error,
                                                                                                                                "Common.Message.NationalIdentificationFormatError");
            }
        }

        #endregion
    }
}
