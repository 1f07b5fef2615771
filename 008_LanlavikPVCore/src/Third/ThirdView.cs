using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Right;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Third
{
	/// <summary>
	/// Class that takes a view of a third, regardless of its type.
	/// </summary>
	/// <typeparam name="TThird">Type of third band.</typeparam>
	public abstract class ThirdView<TThird> : EntityViewBase<TThird> where TThird : Common.Third.Third
	{
		/// <summary>Nested view of the EntityInstance type property.</summary>
		public static readonly EntityInstanceProperty<TThird, ThirdView<TThird>> ThirdViewInstance
			= new EntityInstanceProperty<TThird, ThirdView<TThird>>();

		/// <summary>Nested view of the Guid type property.</summary>
		public static readonly EntityValueProperty<TThird, ThirdView<TThird>, Guid> IdProperty
			= new EntityValueProperty<TThird, ThirdView<TThird>, Guid>("Id");

		/// <summary>Nested view of the PVUser type reference property.</summary>
		public static readonly EntityReferenceProperty<TThird, ThirdView<TThird>, Common.Third.PVUser, UserView> AttachedUserProperty
			= new EntityReferenceProperty<TThird, ThirdView<TThird>, Common.Third.PVUser, UserView>("AttachedUser");

		/// <summary>Nested view of the ThirdDescription type reference property.</summary>
		public static readonly EntityReferenceProperty<TThird, ThirdView<TThird>, Lanlavik.PV.Common.Third.ThirdDescription, ThirdDescriptionView> ThirdDescriptionProperty
			= new EntityReferenceProperty<TThird, ThirdView<TThird>, Lanlavik.PV.Common.Third.ThirdDescription, ThirdDescriptionView>("ThirdDescription");

		/// <summary>Nested view of the ThirdFarmGroupRight type list property.</summary>
		public static readonly EntityListProperty<TThird, ThirdView<TThird>, ThirdFarmGroupRight, ThirdFarmGroupRightView> FarmGroupRightsProperty
			= new EntityListProperty<TThird, ThirdView<TThird>, ThirdFarmGroupRight, ThirdFarmGroupRightView>("FarmGroupRights");

		#region Properties

		/// <summary>Gets or defines the value of Id property.</summary>
		public Guid Id
		{
			get { return GetValue(IdProperty); }
			set { SetValue(IdProperty, value); }
		}

		/// <summary>Gets the value of AttachedUser property. This a Reference property.</summary>
		public UserView AttachedUser
		{
			get { return GetValue(AttachedUserProperty); }
		}

		/// <summary>Gets the value of ThirdDescription property. This a Reference property.</summary>
		public ThirdDescriptionView ThirdDescription
		{
			get { return GetValue(ThirdDescriptionProperty); }
		}

		/// <summary>Gets the value of FarmGroupRights property. This a List property.</summary>
		public ListView<ThirdFarmGroupRightView> FarmGroupRights
		{
			get { return GetValue(FarmGroupRightsProperty); }
		}
		/// <summary>
		/// Allows to override the right type for the url of partner owner user.
		/// Without userRight we allow to see the url, with createRight, we allow to edit.
		/// </summary>
		/// <returns>The right type.</returns>
		[DependOn("IsUser")]
		public RightType IsPartnerOwnerUserCellOverrideRightType
		{
			get
			{
				// The right is only activated with userRight.
				return IsUser ? RightType.Authorized : RightType.Denied;
			}
		}
		#endregion

		#region Private Fields

		/// <summary>
		///  Property description of IsUser regarding this view.
		/// </summary>
	    public static ViewValueProperty<TThird, ThirdView<TThird>, bool> IsUserProperty
                = new ViewValueProperty<TThird, ThirdView<TThird>, bool>(
                    "IsUser",
                    ViewPropertyOptions.IsReadOnly);
		private DirectoryKind _directory;

		#endregion

		#region Properties

		/// <summary>
		/// Gets path image for picture.
		/// Abstract, because the default image is different regarding the deriving object in the hierarchy.
		/// </summary>
		protected abstract string DefaultPathImage { get; }

		/// <summary>
		/// Allows to override the right type for the url of user.
		/// Without userRight we allow to see the url, with createRight, we allow to edit.
		/// </summary>
		/// <returns>The right type.</returns>
		public abstract RightType UrlAddressOverrideRightType { get; }

		/// <summary>
		/// Gets the url of the image to display relative to a third.
		/// </summary>
		[DependOn("ThirdDescription.ImageId")]
		public string PathImage
		{
			get
			{
				// A missing or empty ImageId, or no Module to resolve the image provider, both
				// give the default picture of the derived class.
				if (!GuidHelper.IsNullOrEmpty(ThirdDescription.ImageId) && Module != null)
				{
					return Module
					    .InstanceFor<ImageDataProvider>(
					        ImageDataProvider.ContextDescription)
					    .KeyToImage((Guid)ThirdDescription.ImageId).IdResource;
				}
				return DefaultPathImage;
			}
		}

		/// <summary>
		/// Gets the ImageId of ThirdDescription as not null.
		/// </summary>
		public Guid? ImageId
		{
			get
			{
				// Replaces a null ImageId with Guid.Empty, so bindings never see null even though
				// the type stays nullable.
				return ThirdDescription.ImageId.HasValue ? ThirdDescription.ImageId : Guid.Empty;
			}
		}

		/// <summary>Gets or defines Directory.</summary>
		public DirectoryKind Directory { get => _directory; set => _directory = value; }

		/// <summary>
		///   Gets or defines the value of IsUser.
		/// </summary>
		public bool IsUser
		{
			get => GetValue(IsUserProperty);
            set => SetValue(IsUserProperty, value);
        }

		/// <summary>
		/// Gets a value indicating whether the rights of the user associated with this view are rights for reader
		/// or employee user and we are not in the case of a new user.
		/// </summary>
		[DependOn("ThirdDescription.Name")]
		[DependOn("ThirdDescription.FirstName")]
		public virtual RightType IsUserRight
		{
			get
			{
				// The right of function "1" decides the result: no function or RightType.None
				// gives None.
				if (FunctionManager.Instance.GetFunction("1")
				    != null
				    && FunctionManager.Instance.GetFunction("1").RightType
				    != RightType.None)
				{
					// note: for an new empty user, highlight action is not activated
					if (AttachedUser != null
					    && new Guid(ClientContext.Current.UserId) == AttachedUser.Id)
					{
						// avoid to highlight current user if he has right of partner/salesman 
						return RightType.Denied;
					}
					// A third without a name, as a new empty user, gets Denied.
					if (string.IsNullOrEmpty(ThirdDescription.Name))
					{
						return RightType.Denied;
					}
					return FunctionManager.Instance.GetFunction("1").RightType;
				}
				return RightType.None;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Create an instance of the <see cref="ThirdView{TThird}"/> class.
		/// </summary>
		public ThirdView() : this(DirectoryKind.None) 
		{
		}

		/// <summary>
		/// Create an instance of the <see cref="ThirdView{TThird}"/> class.
		/// </summary>
		/// <param name="directory">Directory kind to use.</param>
		public ThirdView(DirectoryKind directory)
		{
            Directory = directory;
            IsUserProperty.Changing += IsUserProperty_Changing;
			// The property descriptors are static, so each of these subscriptions fires for
			// changes on any view of this type; handlers that need the triggering view read it
			// from e.EntityView.
			ThirdDescriptionView.HasAllFarmGroupRightsProperty.Changed += HasAllFarmGroupRightsProperty_Changed;
			ThirdDescriptionView.EmailProperty.Changed += EmailProperty_Changed;
			ThirdViewInstance.Initialized += ThirdViewInstance_Initialized;
            ThirdViewInstance.Validating += ThirdViewInstance_Validating;
            ThirdDescriptionView.NameProperty.Changed += NameProperty_Changed;
            ThirdDescriptionView.FirstNameProperty.Changed += FirstNameProperty_Changed;
			ThirdKindView.IsClientProperty.Changing += IsClientProperty_Changing;

        }

		private void IsClientProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<ThirdKind, ThirdKindView, bool> e)
		{
			if (!e.ProposedValue && ReferenceEquals(e.EntityView, ThirdDescription.ThirdKind))
			{
				// Unchecking the client kind is refused through a field error when the service
				// reports the third is still used in an action; a failing service result adds no
				// error.
				var result = ServiceProviderHelper<ILoadThirdService>.Instance.CheckThirdUseInAction(((Common.Third.Third)Entity).Id);
				if (CheckBusinessResult(result))
				{
					if (result.Value)
					{
						result.AddError(() => e.EntityView.IsClient, BusinessErrorKinds.FieldRef.FieldRefBase, ApplicationResources.Instance.GetString("Core.Third.ExternalThird.Message.ClientExternalThirdUsedError"));
					}
				}
			}
		}

		private void EmailProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ThirdDescription, ThirdDescriptionView, string> e)
		{
			// Unlike the name handlers, the e-mail is only set in the user's edit and is not sent
			// to the data provider here.
			if (AttachedUser != null && ReferenceEquals(e.EntityView, ThirdDescription))
			{
				//Notes: AttachedUser is already homonymized if HomonymService is called on CheckRule.
				AttachedUser.BeginEdit();
				AttachedUser.Email = e.CurrentValue;
			}
		}

		#endregion

		#region Event Handling

		private void ThirdViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<TThird, ThirdView<TThird>> e)
		{
			if (e.EntityView != null && e.EntityView.FarmGroupRights != null)
			{
				// If a new right has been added (Id not inited).
				var addedRights = e.EntityView.FarmGroupRights.Where(item => item.Id == Guid.Empty);
				// Rights whose Id is still Guid.Empty were added in this edit and are removed
				// before validation, so they are never validated or saved.
				if (e.EntityView.FarmGroupRights.IsModified && !addedRights.IsNullOrEmpty())
				{
					// ToList copies the pending rights first, because removing from the list while
					// enumerating the lazy Where query would break the enumeration.
					foreach (var right in addedRights.ToList())
					{
						// these additions are going to be eased.
						e.EntityView.FarmGroupRights.Remove(right);
					}
				}
			}
		}

		private void ThirdViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<TThird, ThirdView<TThird>> e)
		{
			// Initialization through SetValueWithoutEdit (as CreateUser does when attaching a
			// user) is skipped, so IsUser is not rewritten and the kinds handler is not subscribed
			// again on that path.
			if (e.Trigger == EntityInstancePropertyInitializedTrigger.SetValueWithoutEdit) return;
			// IsUser management
			if (e.EntityView.AttachedUser == null)
			{
				e.EntityView.IsUser = false;
			}
			else
			{
				e.EntityView.IsUser = true;
			}
			// Subscribed on every other initialization; the handler compares the sender with this
			// view's own ThirdKind, so events from other views are ignored.
			e.EntityView.ThirdDescription.ThirdKind.ThirdKindsChanged += ThirdKindView_ThirdKindsChanged;
		}

        private void HasAllFarmGroupRightsProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ThirdDescription, ThirdDescriptionView, short> e)
        {
            if (ReferenceEquals(e.EntityView, ThirdDescription)) CreateFarmGroupRights(this);
        }

        private void IsUserProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<TThird, ThirdView<TThird>, bool> e)
		{
			// if third becomes user, a user will be attached to this third
			// then open PVUser view
			if (e.ProposedValue)
			{
				// we desactivate link to homomymous user list from user button because the user list updating without
				// take account the current third, with this we have a list limited to partner or salesman associated with different user
				// (that the case becomes impossible after this)
				bool context = false;
				// Runs before the user is created so the homonymous-user list is not offered while
				// the third is becoming a user.
				UserView.AssociateHomonymousCommand.Execute(context, null);

				// create a new user only when the third has no user attached
				if (e.EntityView.AttachedUser == null)
				{
					// An already attached user is kept; only a third without one gets a fresh
					// user.
					CreateUser(e.EntityView, null);
				}
				// create farm group rights when the third has no right
				CreateFarmGroupRights(e.EntityView);

			}
			else
			{
				// AttachedUser is assumed non-null here, since IsUser is false only when no user
				// is attached once initialized.
				if (e.EntityView.AttachedUser.IsAPIUser)
				{
					// Cancelling keeps IsUser true and leaves the attached user and farm-group
					// rights untouched.
					e.CancelValue = true;
					DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Third.CompanyLabor.InputCompanyLaborForm.RemoveIsUserOnUserAttachedWithOwnerPartnerError"));
				}
				else if (ServiceProviderHelper<ILoadThirdService>.Instance.CheckIsUserUsed(e.EntityView.Id).Value)
				{
					e.CancelValue = true;
					DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Third.Message.OADUserInformation"));
				}
				else// reinitialize attached user and function rights
				{
					// The user is erased before the rights; EraseUser also resets
					// ThirdDescription.UserId to Guid.Empty.
					EraseUser(e.EntityView);
					EraseFarmGroupRights(e.EntityView);
				}
			}
		}

		internal static void CreateUser(ThirdView<TThird> thirdView, PVUser user)
		{
			ParameterHelper.CheckNullParameter(thirdView, "thirdView");
			UserRule userRule = new UserRule();
            userRule.CheckDirectory(thirdView.Directory);
            // retrieve roles identified as default for reader and employee user
            var dataProvider = thirdView.Module.InstanceFor<UserRoleDataProvider>(UserRoleDataProvider.Description);
			UserRoleFilter userRoleFilter = new UserRoleFilter
			{
				LoadingLevel = PV.Common.LoadingLevel.Full,
                Directory = thirdView.Directory
            };
			BusinessResult result;
			var roles = dataProvider.GetEntities(userRoleFilter, out result);
			bool isCopy = false;
			// A null user means create a new one from the default roles; role-loading violations
			// are thrown only on this path, a copied user keeps the result unchecked.
			if (user == null)
			{
				if (result.HasViolations())
				{
					thirdView.ThrowBusinessResult(result);
				}
				// create new user with default roles of current module
				user = new PVUser();
				// During an update the pending entity is used so defaults follow the values being
				// edited, not the saved ones.
				var currentThird = thirdView.EditState == EditState.Updating ? thirdView.UpdatingEntity : thirdView.Entity;
				userRule.InitializeDefaultValues(user, currentThird, string.Empty, roles.ToList(), ClientContext.Current.DomainId);
			}
			else
			{
				// Passing the user that is already attached changes nothing and returns early.
				if (thirdView.AttachedUser == null || thirdView.AttachedUser.Id != user.Id)
				{
					isCopy = true;
					// user copy of another third, new roles are applied
					userRule.InitializeRoles(user, roles.ToList());
				}
				else
				{
					// when the user is already the attached one (OnDuplicate for example)
					return;
				}
			}
            // clear current attached user
		    if (thirdView.AttachedUser != null)
            {
                thirdView.AttachedUser.ClearBusinessResult();
            }
			// initialize attached user from user
			if (thirdView.AttachedUser == null || !thirdView.AttachedUser.IsEditing)
			{
				// SetValueWithoutEdit raises initialization with that trigger, which the
				// Initialized handler ignores.
				thirdView.SetValueWithoutEdit(AttachedUserProperty, user);
			}
			else
			{
				// a employee or partner can be converted into a user
				thirdView.AttachedUser.CancelEdit();
				thirdView.SetValueWithoutEdit(AttachedUserProperty, user);
			}
			if (thirdView.AttachedUser != null)
			{
				// enable begin edit on PVUser with partner or saleman user attached
				thirdView.AttachedUser.BeginEdit();
				// If HomonymUserId is not initialized, by default HomonymUserId = SaveEntities.UserAndThird.UserId and this value indicates that
				// the current third has already questions on user to be fill in.
				// Therefore, if a copy action is performed we do not need to fill this user and we set HomonymUserId = saveEntities.UserAndThird.UserId
				// if not a new action is performed then we set HomonymUserId = Guid.Empty to force user to fill important informations
				thirdView.AttachedUser.HomonymUserId = null;
				if (isCopy)
				{
					thirdView.AttachedUser.HomonymUserId = user.Id;
				}
				else
				{
					thirdView.AttachedUser.HomonymUserId = Guid.Empty;
				}
                // enable begin edit on third description
                thirdView.ThirdDescription.BeginEdit();
			    thirdView.ThirdDescription.UserId = thirdView.AttachedUser.Id;

                // by default all salesAreas are allowed and farms must be specified 
			    thirdView.ThirdDescription.HasAllFarmGroupRights = 1; 

                // The third itself must be editing for the description and user changes to be
                // saved with it.
                thirdView.BeginEdit();

				thirdView.Module.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(
						   ThirdDataChangedNotifierDescriptions.UserDataNotifierChangedDescription)
					   .Notify(new DataChangedNotifierEventArgs());
			}
		}

        private static void CreateFarmGroupRights(ThirdView<TThird> thirdView)
        {
            ParameterHelper.CheckNullParameter(thirdView, "thirdView");
            // Start by switching the third to edit mode.
            // otherwise SetOneElementToDefaultValue would fail
            thirdView.BeginEdit();
            // The list is built from a one-element collection and then cleared, leaving an empty
            // editable list.
            FarmGroupRightsProperty.CreateViewFromEntity(thirdView, new ThirdFarmGroupRightCollection { new ThirdFarmGroupRight() });
            // sales area and farm rights are initialized with values coming from control center rights entered in the banner
            // if the selected sales area has already some rights then they are added to third farm right list
            // otherwise the user must enter farm rights manually
            // so we open farm rights group to allow the user to enter them for each sales area
            thirdView.FarmGroupRights.BeginEdit();
            // media card third doesn't allow more than a salesarea
            thirdView.FarmGroupRights.Clear();
        }
        

        private static void EraseUser(ThirdView<TThird> thirdView)
		{
			ParameterHelper.CheckNullParameter(thirdView, "thirdView");
			// Erasing requires an attached user; callers reach this only when one exists.
			ParameterHelper.CheckNullParameter(thirdView.AttachedUser, "thirdView.AttachedUser");

			// clear existing business result of attached user
			thirdView.AttachedUser.ClearBusinessResult();
			// erase attached user of third view
			AttachedUserProperty.CreateViewFromEntity(thirdView, null);
			thirdView.ThirdDescription.BeginEdit();
			thirdView.ThirdDescription.UserId = Guid.Empty;
		}
        private static void EraseFarmGroupRights(ThirdView<TThird> thirdView)
		{
			ParameterHelper.CheckNullParameter(thirdView, "thirdView");

			// A null entity leaves the third with no farm-group rights list.
			FarmGroupRightsProperty.CreateViewFromEntity(thirdView, null);
		}

		//Managment of  the display of the image
		private void ThirdKindView_ThirdKindsChanged(object sender, ThirdKindsChangedEventArgs e)
        {
            // The ThirdKindsChanged handler can be reached from other views' kinds, so only
            // changes on this view's own ThirdKind are handled.
            if (ReferenceEquals(e.EntityView, ThirdDescription.ThirdKind))
            {
				var dataProvider = Module.InstanceFor<LookupThirdKindDataProvider>(LookupThirdKindDataProvider.ContextDescription);
				var thirdKindFilter = new LookupThirdKindFilter { LoadingLevel = PV.Common.LoadingLevel.Full };
				dataProvider.GetEntities(thirdKindFilter, out BusinessResult result);
				if (!result.HasViolations())
				{
					ThirdDescription.BeginEdit();
					// A picture is taken from the kind only when exactly one kind is selected;
					// with none or several, ImageId is cleared and PathImage falls back to
					// DefaultPathImage.
					if (ThirdDescription.ThirdKind.SelectedThirdKinds.Count == 0 || ThirdDescription.ThirdKind.SelectedThirdKinds.Count > 1)
                    {
                        ThirdDescription.ImageId = null;
                    }
                    else
                    {
                        ThirdDescription.ImageId = Module.InstanceFor<LookupThirdKindDataProvider>(
                            LookupThirdKindDataProvider.ContextDescription)
                            .GetEntity(Convert.ToInt32(EnumHelperPV.StringValueOf(ThirdDescription.ThirdKind.SelectedThirdKinds[0]))).ImageId;
                    }
                }
                else
                {
                    ThrowBusinessResult(result); 
                }
            }
		}

		private void FirstNameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ThirdDescription, ThirdDescriptionView, string> e)
		{
			// Name changes are copied to the account only while the third is a user, and only by the
			// view whose description changed; the update is sent at once with the saved entity as the original.
			if (IsUser && ReferenceEquals(e.EntityView, ThirdDescription))
			{
                // Notes: AttachedUser is already homonymized if HomonymService is called on CheckRule.
                var save = AttachedUser.Entity;
                AttachedUser.BeginEdit();
				AttachedUser.FirstName = e.CurrentValue;
				// Taken after the edit so the update carries the new first name and the saved copy
				// holds the old one.
				var final = AttachedUser.UpdatingEntity;
				Module.InstanceFor<UserDataProvider>(UserDataProvider.ContextDescription).UpdateEntities(final, save);
					
			}
		}

		private void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ThirdDescription, ThirdDescriptionView, string> e)
		{
			if (IsUser && ReferenceEquals(e.EntityView, ThirdDescription))
			{
                // Notes: AttachedUser is already homonymized if HomonymService is called on CheckRule
                var save = AttachedUser.Entity;
                AttachedUser.BeginEdit();
				AttachedUser.LastName = e.CurrentValue;
                // Same order as for the first name: the saved entity is read before BeginEdit, the
                // updating one after the change.
                var final = AttachedUser.UpdatingEntity;
				Module.InstanceFor<UserDataProvider>(UserDataProvider.ContextDescription).UpdateEntities(final, save);
			}
		}
		#endregion
	}
}
