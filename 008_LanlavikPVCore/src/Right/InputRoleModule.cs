/*
 * Drives an editing screen for roles and the users attached to each role, loading roles through a
 * service and saving the current role item by item. The constructor attaches handlers to role and
 * user views, lookup events and the module manager. These handlers check names, copy user details
 * from the lookup provider, build lookup filters from the current role, and block deletions or
 * saves that would break the screen's rules. A flag set when the role kind changes and cleared
 * after save carries state between handlers. A multi-select lookup command replaces a role's
 * attached users in one step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Right.InputRole;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Right
{
	public class InputRoleModule : PVModule<Role, RoleView>
	{
		#region Fields
		/// <summary>
		/// Registered statically, so the command is shared by every module instance; the executing
		/// module reaches the handler as e.EntityView.
		/// </summary>
		public static readonly ViewCommandProperty<InputRoleModule> ShowThirdUserLookupCommandProperty = new ViewCommandProperty<InputRoleModule>("ShowThirdUserLookupCommand", new EventHandler<ViewCommandExecutedEventArgs<InputRoleModule>>(ShowThirdUserLookupCommandProperty_Execute));
		/// <summary>
		/// Set by UserRoleKindCodeProperty_Changed and read and cleared by Manager_SaveExecuted, so
		/// a kind change triggers the technical-role rights update once, on the next save of a
		/// modified role.
		/// </summary>
		private bool _roleKindModified = false;
		/// <summary>
		/// Starts at None and is overwritten on every read of RoleKindOverrideRightType, so it
		/// holds no state between reads.
		/// </summary>
		private RightType _roleKindOverrideRightType = RightType.None;
		#endregion

		#region Properties
		public ViewCommand ShowThirdUserLookupCommand
		{
			get
			{
				return base.GetValue(ShowThirdUserLookupCommandProperty);
			}
		}

		/// <summary>
		/// Opens a multi-select user lookup preset with the role's current users, then turns the
		/// difference between old and new selection into row additions and removals on the current
		/// role.
		/// </summary>
		private static void ShowThirdUserLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputRoleModule> e)
		{
			if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.ThirdUsers != null)
			{
				// The lookup is not opened while any attached user row carries an error-level
				// violation.
				if (e.EntityView.CurrentItems.CurrentItem.ThirdUsers.Any(item => item.HasPropertiesViolation(BusinessViolationLevel.Error)))
				{
					return;
				}
				// Rows with an empty ThirdId are left out; this list both preselects the lookup
				// and serves as the baseline for the diff after it closes.
				List<Guid> previousThirdUsersIds = e.EntityView.CurrentItems.CurrentItem.ThirdUsers.Where(thirdUser => !GuidHelper.IsNullOrEmpty(thirdUser.ThirdId)).Select(thirdUser => thirdUser.ThirdId).ToList();
				LookupHelper lookupHelper = LookupHelper.CreateHelper(e.EntityView);
				lookupHelper.KindId = "ThirdUserModalLookupKind";
				lookupHelper.IsMultiSelection = true;
				lookupHelper.SelectedKeys = previousThirdUsersIds;
				// Routes the lookup's Initialize to LookupThirdUser_Initialize, which fills the
				// role id, role kind and full loading level.
				UILookupModuleBase<LookupThirdUserModule, LookupThirdUser, LookupThirdUserView, Guid, LookupThirdUserFilter, LookupThirdUserFilterView>.LookupEvents[lookupHelper].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupThirdUserFilter>>(e.EntityView.LookupThirdUser_Initialize);
				// A row still being added is resolved first: a blank one is cancelled so it never
				// enters the diff, and a filled one must pass validation or the lookup stays
				// closed.
				if (e.EntityView.CurrentItems.CurrentItem.ThirdUsers.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.ThirdUsers.CurrentItem.IsAdding)
				{
					if (GuidHelper.IsNullOrEmpty(e.EntityView.CurrentItems.CurrentItem.ThirdUsers.CurrentItem.ThirdId))
					{
						e.EntityView.CurrentItems.CurrentItem.ThirdUsers.CurrentItem.CancelEdit();
					}
					else if (!e.EntityView.CurrentItems.CurrentItem.ThirdUsers.CurrentItem.Validate(System.Globalization.CultureInfo.CurrentCulture))
					{
						return;
					}
				}
				// SelectedKeys is read after Show returns and is taken as the user's final choice.
				lookupHelper.Show();
				// A system role (IsSystem == 1) must keep at least one user; an empty selection
				// raises an error and leaves the rows as they were.
				if (e.EntityView.CurrentItems.CurrentItem.IsSystem == 1)
				{
					if (lookupHelper.SelectedKeys.Count == 0)
					{
						var businessResult = new BusinessResult();
						// With exactly one attached user the message names that user's login;
						// otherwise a general plural message is used.
						if (e.EntityView.CurrentItems.CurrentItem.ThirdUsers.Count == 1)
						{
							businessResult.Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Right.Message.UserAdminRoleRequiredError", new object[]
							{
								e.EntityView.InstanceFor<LookupThirdUserDataProvider>(LookupThirdUserDataProvider.Description).GetEntity(e.EntityView.CurrentItems.CurrentItem.ThirdUsers.CurrentItem.ThirdId).Login
							});
						}
						else
						{
							businessResult.Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Right.Message.UsersAdminRoleRequiredError");
						}
						e.EntityView.ThrowBusinessResult(businessResult);
						return;
					}
				}
				// SequenceEqual is order-sensitive, so the same ids in another order still run the
				// diff, which then adds and removes nothing. Example: previous [A, B], selected
				// [B, C] adds a row for C and removes the row for A.
				if (!previousThirdUsersIds.SequenceEqual((List<Guid>)lookupHelper.SelectedKeys))
				{
					foreach (Guid thirdId in ((List<Guid>)lookupHelper.SelectedKeys).Except(previousThirdUsersIds))
					{
						// Add makes the new row current, so the next line sets its ThirdId, which
						// in turn fires ThirdIdProperty_Changed to fill its name and login.
						e.EntityView.CurrentItems.CurrentItem.ThirdUsers.Add();
						e.EntityView.CurrentItems.CurrentItem.ThirdUsers.CurrentItem.ThirdId = thirdId;
					}
					if (e.EntityView.CurrentItems.CurrentItem.ThirdUsers.CurrentItem != null)
					{
						// Only the last added row is still current, so one EndEdit commits it.
						e.EntityView.CurrentItems.CurrentItem.ThirdUsers.CurrentItem.EndEdit();
					}
					// ToList snapshots the rows to remove before Remove changes the collection
					// being enumerated.
					foreach (var thirdUser in e.EntityView.CurrentItems.CurrentItem.ThirdUsers.Where(user => previousThirdUsersIds.Except((List<Guid>)lookupHelper.SelectedKeys).Contains(user.ThirdId)).ToList())
					{
						e.EntityView.CurrentItems.CurrentItem.ThirdUsers.Remove(thirdUser);
					}
				}
			}
		}

		/// <summary>
		/// With more than one role selected the detail area is limited to Read; a single or empty
		/// selection gives Write.
		/// </summary>
		[DependOn("CurrentItems.CurrentItem.IsSelected")]
		public RightType DetailOverrideRightType
		{
			get
			{
				if (CurrentItems.SelectedItems.Count > 1)
				{
					return RightType.Read;
				}
				else
				{
					return RightType.Write;
				}
			}
		}

		/// <summary>
		/// Adding users is denied (None) when several roles are selected.
		/// </summary>
		[DependOn("CurrentItems[AnyItems].IsSelected")]
		public RightType AddThirdUserOverrideRightType
		{
			get
			{
				if (CurrentItems.SelectedItems.Count > 1)
				{
					return RightType.None;
				}
				else
				{
					return RightType.Write;
				}
			}
		}

		/// <summary>
		/// Computed on every read: for a RunHost customer kind it takes the right type of function
		/// "139" from FunctionManager, otherwise None.
		/// </summary>
		public RightType RoleKindOverrideRightType
		{
			get
			{
				// recup customer kind de la solution, qui gere la restriction sur le choix des roles
				if (PV.Common.Right.FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.RunHost)
				{
					// si solution, on cherche le rightType du role technique "roleType_Customer", pour gerer la possibilité de ne pas avoir le box pour choisir un et rôle technique, ce qui entraine une restriction de choix du role MetierPpile à un role incluant le role tech client 
					_roleKindOverrideRightType = FunctionManager.Instance.GetFunction("139").RightType;
				}
				else
				{
					_roleKindOverrideRightType = RightType.None;
				}
				return _roleKindOverrideRightType;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Item save mode makes Manager_SaveExecuted handle one role at a time.
		/// </summary>
		public InputRoleModule() : base(new UIModuleOption[]
		{
			UIListModuleOptions.ItemSaveMode,
			UIModuleBaseOptions.ValidationScopeStable
		})
		{
			// All behaviour of the screen hangs on these subscriptions; each handler below reads
			// CurrentItems to find the role being worked on.
			RoleView.RoleViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<Role, RoleView>>(RoleViewInstance_Validating);
			RoleView.UserRoleKindCodeProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Role, RoleView, UserRoleKinds>>(UserRoleKindCodeProperty_Changed);
			ThirdUserView.ThirdIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<ThirdUser, ThirdUserView, Guid>>(ThirdIdProperty_Changed);
			UIListModule<Role, RoleView, UIListModuleManager>.CurrentItemsProperty.DeleteRequestMessage += new EventHandler<DeleteRequestMessageEventArgs<RoleView>>(CurrentItemsProperty_DeleteRequestMessage);
			UILookupModuleBase<LookupThirdUserModule, LookupThirdUser, LookupThirdUserView, Guid, LookupThirdUserFilter, LookupThirdUserFilterView>.LookupEvents[ThirdUserView.ThirdIdProperty].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupThirdUserFilter>>(InputRoleModule_Initialize);
			RoleView.ThirdUsersProperty.PreviewDeleteItems += new EventHandler<PreviewDeleteItemsEventArgs<ThirdUserView>>(ThirdUsersProperty_PreviewDeleteItems);
			RoleView.ThirdUsersProperty.DeleteRequestMessage += new EventHandler<DeleteRequestMessageEventArgs<ThirdUserView>>(ThirdUsersProperty_DeleteRequestMessage);
			Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
			Manager.PreviewCommandCanExecute += new EventHandler<PreviewCommandEventArgs>(Manager_PreviewCommandCanExecute);
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// Only a role under edit is checked for a required name; violations are merged into the
		/// event's result rather than thrown.
		/// </summary>
		private void RoleViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Role, RoleView> e)
		{
			BusinessResult businessResult = new BusinessResult();
			if (e.EntityView.IsEditing)
			{
				new RoleRule().CheckNameRequired(CurrentItems.CurrentItem.UpdatingEntity, businessResult);
			}
			if (businessResult.HasViolations())
			{
				e.BusinessResult.Merge(businessResult);
			}
		}

		private void ThirdUsersProperty_PreviewDeleteItems(object sender, PreviewDeleteItemsEventArgs<ThirdUserView> e)
		{
			BusinessResult businessResult = new BusinessResult();
			// SelectedItems.Count - Count == 0 means every attached user is selected for deletion,
			// which a system role may not allow.
			if (CurrentItems.CurrentItem.IsSystem == 1 && CurrentItems.CurrentItem.ThirdUsers != null && CurrentItems.CurrentItem.ThirdUsers.SelectedItems.Count - CurrentItems.CurrentItem.ThirdUsers.Count == 0)
			{
				if (CurrentItems.CurrentItem.ThirdUsers.SelectedItems.Count == 1)
				{
					// Names the login of the current row, which is the selected one when only one
					// row is selected.
					businessResult.Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Right.Message.UserAdminRoleRequiredError", new object[] { InstanceFor<LookupThirdUserDataProvider>(LookupThirdUserDataProvider.Description).GetEntity(CurrentItems.CurrentItem.ThirdUsers.CurrentItem.ThirdId).Login });
				}
				else
				{
					businessResult.Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Right.Message.UsersAdminRoleRequiredError");
				}
				ThrowBusinessResult(businessResult);
				// Marking the event handled stops the deletion after the error is shown.
				e.Handled = true;
			}
		}

		/// <summary>
		/// Handles the Initialize event of the InputRoleModule control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="InitializeLookupModuleEventArgs{LookupThirdUserFilter}"/> instance containing the event data.</param>
		private void InputRoleModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupThirdUserFilter> e)
		{
			// Filters the single-row user lookup. Users already on the role are excluded, except
			// the row being edited so its own value stays selectable. Example: attached A, B, C
			// while editing B gives AttachedThirdIds [A, C].
			List<Guid> attachedThirdIds = new List<Guid>();
			if (CurrentItems != null && CurrentItems.CurrentItem != null)
			{
				e.Params.UserRoleId = CurrentItems.CurrentItem.Id;
				e.Params.UserRoleKind = CurrentItems.CurrentItem.UserRoleKindCode.StringValueOf().EnumValueOf<UserRoleKinds>();
				foreach (ThirdUserView thirdUser in CurrentItems.CurrentItem.ThirdUsers)
				{
					attachedThirdIds.Add(thirdUser.ThirdId);
				}
				if (CurrentItems.CurrentItem.ThirdUsers.CurrentItem != null)
				{
					Guid editedEntity = CurrentItems.CurrentItem.ThirdUsers.CurrentItem.ThirdId;
					if (editedEntity != Guid.Empty)
					{
						attachedThirdIds.Remove(editedEntity);
					}
				}
				e.Params.AttachedThirdIds = attachedThirdIds;
				// Typed filter text asks for a reduced description with a one-character minimum; a
				// LoadData trigger asks for full description; any other trigger leaves the loading
				// level unchanged.
				if (e.FilterParams != null)
				{
					e.Params.LoadingLevel = LoadingLevel.ReducedDescription;
					e.Params.FilterValue = Convert.ToString(e.FilterParams.Criteria, System.Globalization.CultureInfo.CurrentCulture);
					e.Params.FilterValueMinLength = 1;
				}
				else if (e.CurrentTrigger == InitializeTrigger.LoadData)
				{
					e.Params.LoadingLevel = LoadingLevel.FullDescription;
				}
			}
		}

		/// <summary>
		/// Reached only from the lookup command, which has already checked that a current role
		/// exists.
		/// </summary>
		private void LookupThirdUser_Initialize(object sender, InitializeLookupModuleEventArgs<LookupThirdUserFilter> e)
		{
			e.Params.UserRoleId = CurrentItems.CurrentItem.Id;
			e.Params.UserRoleKind = CurrentItems.CurrentItem.UserRoleKindCode.StringValueOf().EnumValueOf<UserRoleKinds>();
			e.Params.LoadingLevel = LoadingLevel.FullDescription;
		}

		private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<RoleView> e)
		{
			// If any selected role is a system role, the delete prompt uses the variant for system
			// roles.
			if (CurrentItems.SelectedItems.FirstOrDefault((Func<RoleView, bool>)((RoleView item) => item.IsSystem == 1)) != null)
			{
				e.Message = new RoleDeleteManager(this).GetDeleteRequestMessage(true);
			}
			else
			{
				e.Message = new RoleDeleteManager(this).GetDeleteRequestMessage(false);
			}
		}

		private void ThirdUsersProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<ThirdUserView> e)
		{
			e.Message = new ThirdUserDeleteManager(e.DeleteItems).GetDeleteRequestMessage(false);
		}

		/// <summary>
		/// Only the role-level Delete command is gated; deleting user rows passes its list as the
		/// parameter and is skipped.
		/// </summary>
		private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
		{
			bool canExecute = false;
			if (e.Command.Equals(UIModuleManager.DeleteCommand) && !(e.Parameter is ListView<ThirdUserView>))
			{
				// Get current third id
				Guid currentThirdId = PVContextManager.GetCurrentThirdUserId();
				// Delete stays enabled if at least one selected role is non-system and lacks the
				// current user. Example: a system role plus a role containing the current user
				// disables it; adding a non-system role without that user enables it.
				foreach (RoleView roleview in CurrentItems.SelectedItems)
				{
					if (roleview.IsSystem == 0)
					{
						if (!roleview.ThirdUsers.Select(a => a.ThirdId).Contains(currentThirdId))
						{
							canExecute = true;
							break;
						}
					}
				}
				// This handler only ever sets CanExecute to false, leaving other checks to decide
				// when it is enabled.
				if (!canExecute)
				{
					e.CanExecute = false;
				}
			}
		}

		/// <summary>
		/// Handles the Changed event of the ThirdIdProperty control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="UpdatablePropertyChangedEventArgs{ThirdUser, ThirdUserView, Guid}"/> instance containing the event data.</param>
		private void ThirdIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ThirdUser, ThirdUserView, Guid> e)
		{
			// Copies first name and login from the lookup provider into the current user row; an
			// unknown id leaves the row unchanged.
			LookupThirdUser lookupThirdUser = InstanceFor<LookupThirdUserDataProvider>(LookupThirdUserDataProvider.Description).GetEntity(e.CurrentValue);
			if (lookupThirdUser != null)
			{
				CurrentItems.CurrentItem.ThirdUsers.CurrentItem.FirstName = lookupThirdUser.FirstName;
				CurrentItems.CurrentItem.ThirdUsers.CurrentItem.Login = lookupThirdUser.Login;
			}
		}

		/// <summary>
		/// Handles the Changed event of the UserRoleKindCodeProperty control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="UpdatablePropertyChangedEventArgs{Role, RoleView, UserRoleKinds}"/> instance containing the event data.</param>
		private void UserRoleKindCodeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Role, RoleView, UserRoleKinds> e)
		{
			_roleKindModified = true;
		}

		/// <summary>
		/// Loads all roles, collects the distinct ids of their users, then asks the lookup provider
		/// for exactly those users across all role kinds with the threshold ignored.
		/// </summary>
		public void LoadData()
		{
			BusinessResult businessResult;
			HashSet<Guid> thirdUserIds = new HashSet<Guid>();
			RoleCollection roles = ServiceProviderHelper<IInputRoleService>.Instance.LoadRoles(out businessResult);
			if (businessResult.HasViolations() == false)
			{
				CurrentEntities.LoadFrom(roles);
				foreach (Role role in roles)
				{
					if (role.ThirdUsers != null)
					{
						foreach (ThirdUser thirdUser in role.ThirdUsers)
						{
							if (!thirdUserIds.Contains(thirdUser.ThirdId))
							{
								thirdUserIds.Add(thirdUser.ThirdId);
							}
						}
					}
				}

				LookupThirdUserFilter lookupThirdUserFilter = new LookupThirdUserFilter();
				lookupThirdUserFilter.IdsToLoad = thirdUserIds;
				lookupThirdUserFilter.UserRoleKind = UserRoleKinds.AllRoleKinds;
				lookupThirdUserFilter.LoadingLevel = LoadingLevel.ReducedClassName;
				lookupThirdUserFilter.RespectThreshold = false;
				// The returned users are not kept here; only the business result of this call is
				// checked below.
				InstanceFor<LookupThirdUserDataProvider>(LookupThirdUserDataProvider.Description).GetEntities(lookupThirdUserFilter, out businessResult);
			}
			// Violations from either the role load or the user request are thrown.
			if (businessResult.HasViolations() == true)
			{
				ThrowBusinessResult(businessResult);
			}
		}

		/// <summary>
		/// A save either deletes the roles marked deleted, or adds and/or updates the current role.
		/// </summary>
		private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
		{
			BusinessResult businessResult = new BusinessResult();
			if (DeletedEntities.Count > 0)
			{
				new RoleDeleteManager(this).TryDeleteEntities(out businessResult);
			}
			else
			{
				if (CurrentItems.CurrentItem != null)
				{
					// ThirdUser must not contains empty guid value
					if (CurrentItems.CurrentItem.ThirdUsers == null || CurrentItems.CurrentItem.ThirdUsers.CurrentItem == null || !(CurrentItems.CurrentItem.ThirdUsers.CurrentItem.ThirdId == Guid.Empty))
					{
						// Added and modified states are checked separately, so a role in both
						// states is both added and updated.
						if (CurrentItems.CurrentItem.IsAdded)
						{
							ServiceProviderHelper<IInputRoleService>.Instance.AddRole(CurrentItems.CurrentItem.UpdatingEntity, out businessResult);
						}
						if (CurrentItems.CurrentItem.IsModified)
						{
							ServiceProviderHelper<IInputRoleService>.Instance.UpdateRole(CurrentItems.CurrentItem.UpdatingEntity, out businessResult);
							// After an update with a changed role kind, technical-role rights are
							// recalculated from the role's id, kind code and system flag.
							if (_roleKindModified)
							{
								var filter = new RightFilter();
								filter.RoleKind = UserRoleKinds.Admin;
								ServiceProviderHelper<IRightRuleService>.Instance.UpdateTechnicalRoleRightsForRole(CurrentItems.CurrentItem.UpdatingEntity.Id, CurrentItems.CurrentItem.UpdatingEntity.UserRoleKindCode.StringValueOf(), CurrentItems.CurrentItem.UpdatingEntity.IsSystem == 1, out businessResult);
								_roleKindModified = false;
							}
						}
					}
					else
					{
						// A user row with an empty ThirdId is not saved; its validation errors are shown instead.
						CurrentItems.CurrentItem.ThirdUsers.CurrentItem.Validate(System.Globalization.CultureInfo.CurrentCulture);
						e.Success = false;
						return;
					}
				}
			}
			// Success reflects the last business result obtained; any violations are then thrown
			// to the user.
			e.Success = businessResult.HasViolations() == false;
			if (businessResult.HasViolations())
			{
				ThrowBusinessResult(businessResult);
			}
		}
		#endregion
	}
}
