/*
 * Loads a supply price computation for one supply, farm and harvest year through a service and
 * exposes derived values for its view. LoadData must run first: it sets CurrentEntity, then puts
 * CurrentItem into edit mode, and every property reads CurrentItem. The two totals feed the
 * weighted average price text, and the RightType properties show or hide info panels from the
 * loaded movements and flags.
 */
using System;
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;

using Lanlavik.PV.Core.Economic.Supply.InputComputeSupplyPrice;

using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Economic.Supply
{
	public class InputComputeSupplyPriceModule : UIItemModule<DisplayComputeSupplyPrice, DisplayComputeSupplyPriceView>
	{
		#region Properties
		public Guid SupplyId { get; set; }
		
		public Guid FarmId { get; set; }
		
		public Guid HarvestYearId { get; set; }
		
		/// <summary>
		/// Filled on the first read of TotalOutputQuantity and reused afterwards, so later reads
		/// skip the loop.
		/// </summary>
		private decimal? _totalOutputQuantity;
		public decimal TotalOutputQuantity
		{
			get
			{
				if (_totalOutputQuantity == null)
				{
					decimal tmp = 0;
					foreach (ItemDisplayComputeSupplyPriceView item in CurrentItem.Movements)
					{
						// Movements of kind EntryOutput are left out of the quantity, and null
						// quantities add nothing.
						if (item.OutputKind != ItemKind.EntryOutput)
						{
							if (item.OutputQuantityConverted != null) tmp = tmp + item.OutputQuantityConverted.Value;
						}
					}
					_totalOutputQuantity = tmp;
				}
				return _totalOutputQuantity.Value;
			}
		}
		
		/// <summary>
		/// Sums every non-null InputCost, EntryOutput movements included, and is cached the same
		/// way as the quantity total.
		/// </summary>
		private decimal? _totalInputCost;
		public decimal TotalInputCost
		{
			get
			{
				if (_totalInputCost == null)
				{
					decimal tmp = 0;
					foreach (ItemDisplayComputeSupplyPriceView item in CurrentItem.Movements)
					{
						if (item.InputCost != null) tmp = tmp + item.InputCost.Value;
					}
					_totalInputCost = tmp;
				}
				return _totalInputCost.Value;
			}
		}
		
		public string WAPInfo
		{
			get
			{
				// The average divides cost by quantity, using 1 when quantity is zero: 300 over
				// 150 gives 2.00, while 300 over 0 shows 300.00.
				string info = ApplicationResources.Instance.GetString("Core.Economic.Supply.DisplayComputeSupplyPriceDetailControl.WeightedAveragePriceInfo",
					$"{TotalInputCost:###,##0.00}",
				                                                          $"{TotalOutputQuantity:###,##0.00}",
				                                                          $"{TotalInputCost / (TotalOutputQuantity == 0 ? 1 : TotalOutputQuantity):###,##0.00}");
				// A null flag adds no marker; only an explicit false appends the asterisks.
				if (CurrentItem.HasEnoughtEntriesToCompute != null)
				{
					if (!CurrentItem.HasEnoughtEntriesToCompute.Value) info += " **";
				}
				return info;
			}
		}
		
		public string NoInfo
		{
			get
			{
				if (CurrentItem.HasEntry.Value)
				{
					return ApplicationResources.Instance.GetString("Core.Economic.Supply.DisplayComputeSupplyPriceDetailControl.NoActionInfo");
				}
				return ApplicationResources.Instance.GetString("Core.Economic.Supply.DisplayComputeSupplyPriceDetailControl.NoEntryInfo");
			}
		}
		
		public RightType HasMovementRightType
		{
			get
			{
				if (CurrentItem.Movements.Any())
				{
					return RightType.Visible;
				}
				return RightType.Invisible;
			}
		}
		
		public RightType HasEnoughtEntriesToComputeInfoRightType
		{
			get
			{
				// Reading Value needs the flag set, since a null flag throws
				// InvalidOperationException.
				if (CurrentItem.HasEnoughtEntriesToCompute.Value)
				{
					return RightType.Invisible;
				}
				return RightType.Visible;
			}
		}
		
		public RightType NoInfoRightType
		{
			get
			{
				// Hidden only when movements exist and an entry exists, visible otherwise.
				if (CurrentItem.Movements.Any())
				{
					if (CurrentItem.HasEntry.Value)
					{
						return RightType.Invisible;
					}
				}
				return RightType.Visible;
			}
		}
		
		public RightType HasRecoveriesInfoRightType
		{
			get
			{
				if (CurrentItem.HasRecoveries.Value)
				{
					return RightType.Visible;
				}
				return RightType.Invisible;
			}
		}
		#endregion
		
		
		
		public void LoadData()
		{
			BusinessResult<DisplayComputeSupplyPrice> result = ServiceProviderHelper<IInputStockPriceSupplyService>
				.Instance.LoadDisplayComputeSupplyPrice(
					SupplyId,
					FarmId,
					HarvestYearId);
			
			// After CheckBusinessResult handles a failure, the code still goes on to assign the
			// result's Value.
			if (!result.IsSuccess)
			{
				CheckBusinessResult(result);
			}
			CurrentEntity = result.Value;
			CurrentItem.BeginEdit();
		}
	}
}
