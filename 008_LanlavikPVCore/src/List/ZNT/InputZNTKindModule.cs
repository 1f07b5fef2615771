using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

using Lanlavik.ServiceModel;

using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.List.ZNT.InputZNTKind;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.ZNT;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Common.List;

namespace Lanlavik.PV.Core.List.ZNT
{
	/// <summary>
	/// Module the management of the list of ZNT kinds.
	/// </summary>
	public class InputZNTKindModule : PVModule<ZNTKind, ZNTKindView>, IUpAndDownArrowModule
	{		
		#region Constructor

		/// <summary>
		/// Constructor, setting the different useful events.
		/// </summary>
		public InputZNTKindModule() : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
		{
			//Manage Save
			Manager.SaveExecuted += new System.EventHandler<Lanlavik.Windows.Data.ExecutedEventArgs>(Manager_SaveExecuted);
			//Manage ZNTKind view's instance properties
			ZNTKindView.ZNTKindViewInstance.SetDefaultValues += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<ZNTKind, ZNTKindView>>(ZNTKindViewInstance_SetDefaultValues);
			//Manage deleting confirmation message
			CurrentItemsProperty.DeleteRequestMessage += new System.EventHandler<DeleteRequestMessageEventArgs<ZNTKindView>>(CurrentItemsProperty_DeleteRequestMessage);
			CurrentItemsProperty.DeleteItems += new EventHandler<DeleteItemsEventArgs<ZNTKindView>>(CurrentItemsProperty_DeleteItems);
			Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
		}
		#endregion
		#region Event Management
		/// <summary>
		/// Allows to manage the button delete on the user interface.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
		{
			// Only the non-MO customer kinds change the delete command's state here; for MO
			// the base module's decision stands untouched.
			CustomerKind solutionCustomerKind = PV.Common.Right.FunctionManagerClientHelper.GetSolutionCustomerKind();
			if (solutionCustomerKind != CustomerKind.MO && e.Command.Equals(UIModuleManager.DeleteCommand))
			{
				// Outside MO the delete button is enabled as soon as at least one selected item is not
				// a reference entry, and disabled when every selected item is one or nothing is
				// selected.
				if (CurrentItems.SelectedItems.FirstOrDefault(item => item.Entity.IsReferential == 0) != null)
				{
					e.CanExecute = true;
				}
				else
				{
					e.CanExecute = false;
				}
			}
		}

		private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<ZNTKindView> e)
		{
			CustomerKind solutionCustomerKind = PV.Common.Right.FunctionManagerClientHelper.GetSolutionCustomerKind();
			if (solutionCustomerKind != CustomerKind.MO)
			{
				// Outside MO the message differs when the selection contains at least one
				// reference entry, since those entries are filtered out of the deletion.
				e.Message = new ZNTKindDeleteManager(this).GetDeleteRequestMessage(CurrentItems.SelectedItems.FirstOrDefault(item => item.Entity.IsReferential == 1) != null);
			}
			else
			{
				// MO customers may delete reference entries, so the message never mentions them.
				e.Message = new ZNTKindDeleteManager(this).GetDeleteRequestMessage(false);
			}
		}

		private void CurrentItemsProperty_DeleteItems(object sender, DeleteItemsEventArgs<ZNTKindView> e)
		{
			int order = 0;
			// The lowest order among the deleted items is where renumbering starts; with no
			// deleted items it starts at 0 and the whole list is renumbered.
			ZNTKindView deletedItem = e.DeleteItems.OrderBy(item => item.Order).FirstOrDefault();
			if (deletedItem != null)
			{
				order = deletedItem.Order;
			}

			// Items from that order upward are renumbered consecutively, so deleting orders 2 and
			// 4 from 0..5 turns the remaining 3 and 5 into 2 and 3.
			List<ZNTKindView> zNTKindViews = CurrentItems.OrderBy(item => item.Order).ToList().Where(item => item.Order >= order).ToList();

			ZNTKindCollection zNTKindCollection = new ZNTKindCollection();

			foreach (ZNTKindView zNTKindView in zNTKindViews)
			{
				// Each change goes through BeginEdit/EndEdit so the view records it on its entity
				// before the entity is collected for the batch update.
				zNTKindView.BeginEdit();
				zNTKindView.Order = order;
				zNTKindView.EndEdit();
				zNTKindCollection.Add(zNTKindView.Entity);
				order++;
			}

			// The batch update result is not checked here, so a failed renumbering raises nothing
			// in this handler.
			ServiceProviderHelper<IInputZNTKindService>.Instance.UpdateZNTKinds(zNTKindCollection, out BusinessResult businessResult);
		}

		/// <summary>
		/// Manage default values on opening creation form.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ZNTKindViewInstance_SetDefaultValues(object sender, Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<ZNTKind, ZNTKindView> e)
		{
			int order = e.NewEntity.Order;
			// An order of 0 is taken as unset and replaced by the next free order; a new entity
			// that already carries a non-zero order keeps it.
			if (order == 0)
			{
				order = GetLatestZNTKindOrder();
			}
			ZNTKindRule.InitializeZNTKindDefaultValues(e.NewEntity, order);
		}

		/// <summary>
		/// Calculates the order of the new zntKind.
		/// </summary>
		/// <returns>
		/// An integer corresponding to the highest order + 1
		/// </returns>
		private int GetLatestZNTKindOrder()
		{
			// On récupère la collection et on extrait les zntKind dans une liste ordonnée par décroissant
			ZNTKindCollection zntKinds = new ZNTKindCollection(CurrentEntities.OrderByDescending(zntKind => zntKind.Order).ToList());
			// With an empty list the first kind gets order 0; otherwise it gets the highest order
			// plus one, for example 7 when the highest is 6.
			if (zntKinds.Count > 0)
			{
				// On retourne le premier élément de la liste + 1
				return zntKinds.First().Order + 1;
			}
			return 0;
		}

		/// <summary>
		/// Manage action of Save Button UI.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Manager_SaveExecuted(object sender, Windows.Data.ExecutedEventArgs e)
		{
			BusinessResult businessResult = new BusinessResult();

			// Deletions are sent before the add or update, and their result is carried into the
			// same business result, so later calls add to the earlier violations.
			if(base.DeletedEntities.Count > 0)
			{
				new ZNTKindDeleteManager(this).TryDeleteEntities(out businessResult);
			}

			// Only the current item is added or updated; other modified items are not saved by
			// this handler.
			if (CurrentItems.CurrentItem != null)
			{
				if (CurrentItems.CurrentItem.IsAdded)
				{
					ServiceProviderHelper<IInputZNTKindService>.Instance.AddZNTKind(CurrentItems.CurrentItem.Entity, out BusinessResult addResult);
					businessResult.Merge(addResult);
				}
				else if (CurrentItems.CurrentItem.IsModified)
				{
					ServiceProviderHelper<IInputZNTKindService>.Instance.UpdateZNTKind(CurrentItems.CurrentItem.Entity, out BusinessResult updateResult);
					businessResult.Merge(updateResult);
				}
			}

			// On violations the result is raised and the save is marked failed so the framework
			// does not treat the edit as committed.
			if (!businessResult.HasViolations())
			{
				return;
			}

			ThrowBusinessResult(businessResult);
			e.Success = false;
		}
		#endregion

		/// <summary>
		/// Loads the data for this module, and put it in the module data.
		/// </summary>
		public void LoadData()
		{
			ZNTKindCollection zNTKind = ServiceProviderHelper<IInputZNTKindService>.Instance.LoadZNTKinds(PVContextManager.DefaultFilterSettings.DisplayOnlyVisibleInList, out BusinessResult businessResult);

			if (!businessResult.HasViolations())
			{
				// Entities are sorted by order client-side, so the list shows in order whatever
				// the service returns.
				CurrentEntities.LoadFrom(zNTKind.OrderBy(item => item.Order).ToList());
				return;
			}

			ThrowBusinessResult(businessResult);
		}

		bool IUpAndDownArrowModule.Validate()
		{
			// Validates only the current item before an up or down move; it assumes a current item
			// exists.
			return this.CurrentItems.CurrentItem.Validate(System.Globalization.CultureInfo.CurrentCulture);
		}

		public void Save(IUpAndDownArrowItem currenItem, IUpAndDownArrowItem switchItem)
		{
			BusinessResult businessResult;
			// The two swapped items are sent in one call so both new orders are stored together.
			ZNTKindCollection zNTKindCollection = new ZNTKindCollection
			{
				currenItem as ZNTKind,
				switchItem as ZNTKind
			};

			ServiceProviderHelper<IInputZNTKindService>.Instance.UpdateZNTKinds(zNTKindCollection, out businessResult);

			if (businessResult.HasViolations())
			{
				this.ThrowBusinessResult(businessResult);
			}
		}

		public void Refresh()
		{
			this.CurrentItems.Refresh();
		}
	}
}
