/*
 * Loads harvest invoices into view items after batch-loading the lookups they refer to, and lets
 * the user edit the characteristics of stock movements in a modal form. LoadFromEntities fills the
 * lookup providers through InitializeLookups before it builds any item. Movements are loaded
 * before harvests because the harvest ids are read from the loaded movements. The characteristic
 * command picks its source by invoice kind and argument type, opens an editor, and writes the
 * edited values back by position. Static helpers turn a characteristic list into multi-line text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Common.Economic.Harvest;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Harvest.Characteristic;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Economic.Harvest.Characteristic;
using Lanlavik.PV.Core.Economic.Harvest.InputHarvestInvoice;
using Lanlavik.PV.Core.Harvest.Characteristic.InputCharacteristic;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Input;

namespace Lanlavik.PV.Core.Economic.Harvest
{
	/// <title>
	/// InputHarvestInvoiceModule
	/// </title>
	/// <description>
	/// Handles the InputHarvestInvoice
	/// </description>
	public partial class InputHarvestInvoiceModule : PVModule<HarvestInvoiceV, HarvestInvoiceVView>
	{

		#region Chargement et affichage de la liste
		/// <summary>
		/// CustomMethod LoadFromEntities
		/// </summary>
		/// <param name="invoices"></param>
		public void LoadFromEntities(HarvestInvoiceCollection invoices)
		{
			// Errors from lookup loading are merged into this result and checked only after the
			// list has been filled.
			var result = new BusinessResult();
			// Lookups are loaded first, so the providers are filled before any invoice item is
			// created.
			InitializeLookups(invoices, result);
			var items = invoices.Select(item => CreateHarvestInvoiceV(item)).ToList();
			AddMissingCharacteristics(items);
			CurrentEntities.LoadFrom(items);
			CheckBusinessResult(result);
		}

		#region Method Override
		/// <summary>
		/// Override of HasBussinessFilterApplied,
		/// Not display the VContractsFilter.
		/// </summary>
		public override bool HasBusinessFilterApplied 
		{
			// The getter always returns false whatever was set, while the setter still stores the
			// value in the base.
			get { return false; }
			set { base.HasBusinessFilterApplied = value; }
		}
		#endregion

		#endregion

		#region Chargement des description
		/// <summary>
		/// Initialize lookups for deliveries
		/// </summary>
		///<param name="businessResult"></param> 
		private void InitializeLookups(List<HarvestInvoice> invoices, BusinessResult businessResult)
		{

			var loadingListManager = new LoadingListManager(this);

			// Farm ids equal to Guid.Empty are skipped, and the HashSet removes ids shared by
			// several invoices.
			var farmIds = new HashSet<Guid>(invoices.Where(item => item.Description.FarmId != Guid.Empty).Select(item => item.Description.FarmId));
			var thirdIds = new HashSet<Guid>(invoices.Where(item => item.Description.ThirdId.HasValue).Select(item => item.Description.ThirdId.Value));
			// Invoices with null Lines are skipped, and only lines that pass IsArticleStock give a
			// supply id.
			var supplyIds = new HashSet<Guid>(invoices.Where(item => item.Lines != null).SelectMany(item => item.Lines).Where(InputHarvestInvoiceHelper.IsArticleStock).Select(line => line.Destination.SupplyId));
			// Movement ids are taken from every line, not only stock lines.
			var movementIds = new HashSet<Guid>(invoices.Where(item => item.Lines != null).SelectMany(item => item.Lines).Select(item => item.HarvestMovementId));

			// Supply, farm and third requests are queued only when they have ids; the movement and
			// unit requests below are always queued.
			if (supplyIds.Any())
			{
				loadingListManager.GetEntities(new LookupSupplyFilter()
				{
					IdsToLoad = supplyIds,
					DataKinds = DataKinds.Description,
					LoadingLevel = LoadingLevel.Simple,
					SupplyCategories = SupplyCategories.Agricultural | SupplyCategories.Pharmaceutical | SupplyCategories.Disinfectant | SupplyCategories.Fertilizer
				});
			}

			if (farmIds.Any())
			{
				loadingListManager.GetEntities(new LookupFarmFilter()
				{
					IdsToLoad = farmIds,
					LoadingLevel = LoadingLevel.Simple
				});
			}

			if (thirdIds.Any())
			{
				loadingListManager.GetEntities(new LookupExternalThirdFilter()
				{
					IdsToLoad = thirdIds,
					LoadingLevel = LoadingLevel.Simple
				});
			}

			loadingListManager.GetEntities(new LookupHarvestMovementFilter()
			{
				IdsToLoad = movementIds,
			});

			loadingListManager.GetEntities(new LookupUnitFilter
			{
				LoadingLevel = LoadingLevel.Totem
			});

			// Every queued request is loaded in this one call.
			var res = loadingListManager.LoadEntities();
			businessResult.Merge(res);
			// Clearing the queued requests makes the second LoadEntities load only the harvests.
			loadingListManager.Clear();

			//load HarvestMovements then Harvest
			LookupHarvestMovementDataProvider mvtProvider = InstanceFor<LookupHarvestMovementDataProvider>(LookupHarvestMovementDataProvider.Description);
			// Harvest ids come from the movements loaded in the first pass; a movement the
			// provider does not return is skipped.
			var harvestIds = new HashSet<Guid>(movementIds.Select(id => mvtProvider.GetEntity(id)).Where(item => item != null).Select(item => item.HarvestId));
			loadingListManager.GetEntities(new LookupHarvestFilter()
			{
				LoadingLevel = LoadingLevel.Simple,
				IdsToLoad = harvestIds
			});
			res = loadingListManager.LoadEntities();
			businessResult.Merge(res);

		}

		/// <summary>
		/// Load Farm Information
		/// </summary>
		/// <returns></returns>
		private LookupFarm GetLookupFarm(Guid farmId)
		{
			return InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(farmId);
		}

		/// <summary>
		/// Get the Farm's Company Id
		/// </summary>
		/// <returns></returns>
		protected Guid GetCurrentCompanyId()
		{
			// Returns Guid.Empty when there is no current item or description, or when its farm is
			// not in the lookup.
			var result = Guid.Empty;
			LookupFarm lookupFarm = null;
			if (CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.Description != null)
			{
				lookupFarm = this.GetLookupFarm(CurrentItems.CurrentItem.Description.FarmId);
			}
			if (lookupFarm != null)
			{
				result = lookupFarm.CompanyId;
			}
			return result;
		}

		protected Guid GetFarmGroupId(Guid farmId)
		{
			// Returns Guid.Empty when the farm is not in the lookup provider.
			var result = Guid.Empty;
			LookupFarm lookupFarm = null;
			lookupFarm = this.GetLookupFarm(farmId);
			if (lookupFarm != null)
			{
				result = lookupFarm.FarmGroupId;
			}
			return result;
		}
		#endregion

		#region Publics attributes
		#region Ids to print

		/// <summary>
		/// Gets the ids for printing
		/// </summary>
		/// <returns>The selected ids</returns>
		public List<Guid> PrintingSelectedIds()
		{
			// The selected invoice ids are sent to the service, which answers with harvest ids; on
			// failure or an empty answer an empty list is returned.
			var currentIds = CurrentItems.SelectedItems.Select(item => item.Id).ToList();

			var res = ServiceModel.ServiceProviderHelper<IInputHarvestInvoiceService>.Instance.GetHarvestIds(currentIds);

			CheckBusinessResult(res);

			if (res.IsSuccess && res.Value.IsNotNullOrEmpty())
			{
				return res.Value;
			}
			else
			{
				return new List<Guid>();
			}
		}
		#endregion
		#endregion

		#region Open Movements Caracts
		/// <summary>
		/// Created on first access to the property and reused afterwards.
		/// </summary>
		private DelegateCommand _openMovementCaractsCommand;
		/// <summary>
		/// OpenMovementCaracts
		/// </summary>
		public DelegateCommand OpenMovementCaractsCommand
		{
			get
			{
				if (_openMovementCaractsCommand == null)
				{
					_openMovementCaractsCommand = new DelegateCommand("OpenMovementCaracts", typeof(InputHarvestInvoiceModule), OpenMovementCaracts_Execute, OpenMovementCaracts_CanExecute);
				}
				return _openMovementCaractsCommand;
			}
		}

		/// <summary>
		/// OpenMovementCaracts_CanExecute
		/// </summary>
		/// <param name="arg"></param>
		/// <returns></returns>
		private bool OpenMovementCaracts_CanExecute(object arg)
		{
			// The command needs a current invoice and a non-null argument.
			var invoice = CurrentItems.CurrentItem;

			if (invoice == null)
			{
				return false;
			}
			if (arg == null)
			{
				return false;
			}

			// For monthly delivery reports only a delivery line with characteristics is accepted;
			// for other kinds a movement view or a stock line is accepted.
			if (invoice.Description.HarvestInvoiceKindId == HarvestInvoiceKind.MonthlyReport_Delivery)
			{
#pragma warning disable S3626 // Jump statements should not be redundant
				DeliveryHarvestInvoiceLineView deliveryLine = arg as DeliveryHarvestInvoiceLineView;
				if (deliveryLine == null)
					return false;

				if (deliveryLine.Characteristics.IsNullOrEmpty())
					return false;

#pragma warning restore S3626 // Jump statements should not be redundant
				return true;
			}
			else if (arg is MovementStockView)
			{
#pragma warning disable S3626 // Jump statements should not be redundant
				if ((arg as MovementStockView).Characteristics.IsNullOrEmpty())
					return false;

#pragma warning restore S3626 // Jump statements should not be redundant
				return true;
			}
			else if (arg is StockHarvestInvoiceLineView)
			{
				// For a stock line only the first movement with a non-zero quantity is checked.
				var stockLine = (arg as StockHarvestInvoiceLineView).Movements.FirstOrDefault(item => item.Quantity != decimal.Zero);
				if (stockLine == null)
					return false;
				
				if (stockLine.Characteristics.IsNullOrEmpty())
					return false;
				
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// OpenMovementCaracts_Execute
		/// </summary>
		/// <param name="obj"></param>
		private void OpenMovementCaracts_Execute(object obj)
		{
			var control = new InputMovementCharacteristicControl();
			var module = new InputMovementCharacteristicModule();

			List<MovementCharacteristic> characteristics = new List<MovementCharacteristic>();

			var currentItem = CurrentItems.CurrentItem;

			// The branches follow the same order as OpenMovementCaracts_CanExecute, so the casts
			// depend on that check having returned true.
			if (currentItem.Description.HarvestInvoiceKindId == HarvestInvoiceKind.MonthlyReport_Delivery)
			{
				characteristics.AddRange((obj as DeliveryHarvestInvoiceLineView).Characteristics.Select(item => item.UpdatingEntity));
			}
			else if (obj is MovementStockView)
			{
				characteristics.AddRange((obj as MovementStockView).Characteristics.Select(item => item.UpdatingEntity));
			}
			else if (obj is StockHarvestInvoiceLineView)
			{
				// A warning is shown because the edits are written to every movement of the stock
				// line.
				control.AllCharacteristicsUpdateWarningVisibility = Visibility.Visible;
				var stockLine = obj as StockHarvestInvoiceLineView;
				// The editor gets characteristics built by the stock line rather than those of a
				// single movement.
				characteristics.AddRange(stockLine.CreateMovementsCharacteristics());
			}

			control.DataContext = module;
			module.LoadData(characteristics);

			using (var form = new UIModalForm(module, control, ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.CharacteristicFormTitle")))
			{
				// If the dialog is not confirmed, nothing is written back.
				if (form.ShowDialog(false) != DialogResult.OK)
				{
					return;
				}
				// The edited values are read from the editor module's items, in the same order as
				// they were loaded.
				characteristics = module.CurrentItems.Select(item => item.UpdatingEntity).ToList();
				if (currentItem.Description.HarvestInvoiceKindId == HarvestInvoiceKind.MonthlyReport_Delivery)
				{
					SetValues((obj as DeliveryHarvestInvoiceLineView).Characteristics, characteristics, false);
				}
				else if (obj is MovementStockView)
				{
					SetValues((obj as MovementStockView).Characteristics, characteristics, false);
				}
				else if (obj is StockHarvestInvoiceLineView)
				{
					var stockLine = obj as StockHarvestInvoiceLineView;
					// Every movement with a non-zero quantity receives the values. Because
					// onlyNotNull is true, a field left empty keeps each movement's own value.
					foreach (var movement in stockLine.Movements.Where(item => item.Quantity != decimal.Zero))
					{
						SetValues(movement.Characteristics, characteristics, true);
					}
					// Ends the edit on the movement list once all movements have been updated.
					stockLine.Movements.EndEdit();
				}
			}
		}

		/// <summary>
		/// Copies values by index, so dst[i] takes src[i]; dst must have at least as many items as
		/// src, in the same order. Example: with onlyNotNull true and src values [5, null], only
		/// dst[0] changes, to 5.
		/// </summary>
		private static void SetValues(ListView<MovementCharacteristicView> dst, IList<MovementCharacteristic> src, bool onlyNotNull)
		{
			for (int i = 0; i < src.Count; i++)
			{
				if (!onlyNotNull || src[i].Value != null)
				{
					dst[i].BeginEdit();
					dst[i].Value = src[i].Value;
					dst[i].EndEdit();
				}
			}
		}
		#endregion

		/// <summary>
		/// Returns null for a null or empty list. Otherwise the first line is the form title and
		/// each characteristic follows on its own line with no trailing newline, for example the
		/// title, then "Weight : 12 kg", then "Color : Red".
		/// </summary>
		public static string CharacteristicsSummary(IList<MovementCharacteristicView> characteristics)
		{
			if (characteristics == null || characteristics.Count == 0)
			{
				return null;
			}

			StringBuilder sb = new StringBuilder();
			sb.AppendLine(ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.CharacteristicFormTitle"));

			for (int i = 0; i < characteristics.Count; i++)
			{
				if (i != 0)
				{
					sb.AppendLine();
				}

				var harvestCaract = characteristics[i];

				List<ItemListVariable> itemLists = null;
				if (harvestCaract.Kind == CharacteristicKind.ItemList)
				{
					// Item lists are read from the entity only for ItemList characteristics; other
					// kinds pass null.
					itemLists = harvestCaract.Entity.ItemLists;
				}
				AddCharacteristicsSummaryLine(sb, harvestCaract.Name, harvestCaract.Kind, harvestCaract.Value, harvestCaract.UnitName, itemLists);
			}

			return sb.ToString();
		}


		/// <summary>
		/// Entity variant of the summary; it passes each characteristic's ItemLists directly,
		/// whatever its kind.
		/// </summary>
		public static string CharacteristicsSummary(IList<MovementCharacteristic> characteristics)
		{
			if (characteristics == null || characteristics.Count == 0)
			{
				return null;
			}

			StringBuilder sb = new StringBuilder();
			sb.AppendLine(ApplicationResources.Instance.GetString("Core.Economic.Harvest.InputHarvestInvoiceForm.CharacteristicFormTitle"));

			for (int i = 0; i < characteristics.Count; i++)
			{
				if (i != 0)
				{
					sb.AppendLine();
				}

				var harvestCaract = characteristics[i];
				AddCharacteristicsSummaryLine(sb, harvestCaract.Name, harvestCaract.Kind, harvestCaract.Value, harvestCaract.UnitName, harvestCaract.ItemLists);
			}

			return sb.ToString();
		}

		private static void AddCharacteristicsSummaryLine(StringBuilder sb, string name, CharacteristicKind kind, object value, string unitName, List<ItemListVariable> itemLists)
		{
			// The name and separator are always written, so a null value gives "Name : " with no
			// unit.
			sb.Append(name);
			sb.Append(" : ");
			if (value == null)
			{
				return;
			}
			switch (kind)
			{
				case CharacteristicKind.String:
					sb.Append(value.ToString());
					break;
				case CharacteristicKind.Number:
					// Numbers are written from the text of their ToString result.
					sb.Append(string.Format(value.ToString()));
					break;
				case CharacteristicKind.ItemList:
					// An ItemList value holds the Guid text of the chosen item. Its name is looked
					// up in itemLists, and nothing is appended if no match or no name is found.
					var id = new Guid(value.ToString());
					var itemList = itemLists.FirstOrDefault(item => item.Id == id);
					if (itemList != null && itemList.Name != null)
					{
						sb.Append(itemList.Name);
					}
					break;
			}
			// The unit is appended whenever it is set and the value's text is not empty, even when
			// no item-list name was written.
			if (!unitName.IsNullOrEmpty() && value.ToString().IsNotNullOrEmpty())
			{
				sb.Append(" ");
				sb.Append(unitName);
			}
		}
	}
}
