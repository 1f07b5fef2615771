/*
 * Counts the farms available to the user and chooses how the farm is picked: as a plain read-only
 * lookup or through a custom form control. The constructor loads the farms through the farm lookup
 * data provider, storing the count and whether the lookup hit its item limit. The two calculated
 * rights derive from those two values. It also hooks the farm lookup's Initialize event for the
 * FarmId property to set that lookup's loading level. DeleteFarmData runs when the form's Ok
 * button is clicked: it sends the selected farm to the farm service as a closure deletion and
 * reports success or failure in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.DeleteFarmData;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// UIModule for <see cref="DeleteFarmDataForm"/>
    /// </summary>
    public class DeleteFarmDataModule : UIItemModule<Common.Third.Farm.DeleteFarmData, Lanlavik.PV.Core.Third.Farm.DeleteFarmData.DeleteFarmDataView>
    {
        #region Protected Properties

        /// <summary>
        /// Number of farms
        /// </summary>
        public int FarmsCount { get; set; }

        /// <summary>
        /// Indicates if the maximum number of farms has been reached in the lookup
        /// </summary>
        public bool LimitFarmsReached { get; set; }

        #endregion Protected Properties

        #region Calculated Properties

		/// <summary>
		/// Right of <see cref="DeleteFarmData.DeleteFarmDataView.Farm"/>
		/// </summary>
		[DependOn("FarmsCount")]
        [DependOn("LimitFarmsReached")]
		public RightType LookupFarmRightType
		{
			get
			{
				// Example: FarmsCount 1 with no limit reached gives ReadOnly, while FarmsCount 3,
				// or any count with LimitFarmsReached true, gives Hidden.
				if (this.FarmsCount > 1 || LimitFarmsReached)
					return RightType.Hidden;

				return RightType.ReadOnly;
			}
		}

		/// <summary>
		/// Right of <see cref="DeleteFarmData.DeleteFarmDataView.FarmCustomFormControl"/>
		/// </summary>
		[DependOn("FarmsCount")]
        [DependOn("LimitFarmsReached")]
		public RightType LookupFarmModaleRightType
		{
			get
			{
				// This uses the same condition as LookupFarmRightType but with the results
				// swapped, so exactly one of the two farm controls is shown at a time.
				if (this.FarmsCount > 1 || LimitFarmsReached)
					return RightType.ReadOnly;
				else
					return RightType.Hidden;
			}
		}

		#endregion Calculated Properties

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public DeleteFarmDataModule()
		{
			// LoadData must run first, because it sets CurrentEntity and the two values the rights
			// depend on before the form binds to them.
			this.LoadData();

			// The handler is static, so the subscription does not keep a reference to this module
			// instance.
			LookupFarmModule.LookupEvents[DeleteFarmDataView.FarmIdProperty].Initialize += LookupEventsManager_Initialize;
		}

		#endregion Constructor

		/// <summary>
		/// <see cref="UILookupModuleEvents{TEntity,TFilter}.Initialize"/>
		/// </summary>
		private static void LookupEventsManager_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<Common.Third.Farm.LookupFarmFilter> e)
		{
			// When the lookup is opened with filter params, the farms are loaded at
			// FarmAndIsDataFarm level and filtered by the criteria text.
			if (e.FilterParams != null)
			{
				e.Params.LoadingLevel = LoadingLevel.FarmAndIsDataFarm;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
			}
			else
			{
				// Without filter params the lookup loads at High level, the same level LoadData
				// uses for its count.
				e.Params.LoadingLevel = LoadingLevel.High;
			}
		}

		#region Public Methods

		/// <summary>
		/// Delete data in <see cref="Common.Third.Farm.DeleteFarmData"/> current instance
		/// </summary>
		public void DeleteFarmData()
		{
			// If no farm is selected, nothing is sent and no message is shown.
			if (!this.CurrentItem.Entity.FarmId.IsNullOrEmpty())
			{
				// The service takes a list, so the single selected id is wrapped in a one-element
				// list. IsSuccess alone chooses between the OK and NOK message keys.
				if(ServiceProviderHelper<IInputFarmService>.Instance.DeleteFarms(new List<Guid>() { this.CurrentItem.Entity.FarmId.Value }, FarmDeleteKind.ClosureFarm).IsSuccess)
					DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Third.Farm.DeleteFarmDataForm.MessageOK"), MessageBoxButton.OK);
				else
					DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Third.Farm.DeleteFarmDataForm.MessageNOK"), MessageBoxButton.OK);
			}
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Load data into <see cref="Common.Third.Farm.DeleteFarmData"/> instance
		/// </summary>
		private void LoadData()
		{
			// A new empty entity is created each time the module is constructed, so no farm is
			// preselected.
			this.CurrentEntity = new Common.Third.Farm.DeleteFarmData();

			LookupFarmDataProvider farmDataProvider = this.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description);
			
			Common.Third.Farm.LookupFarmFilter lookupFarmFilter = new Common.Third.Farm.LookupFarmFilter();
			lookupFarmFilter.LoadingLevel = LoadingLevel.High;
			BusinessResult businessResult;

			var entities = farmDataProvider.GetEntities(lookupFarmFilter, out businessResult);

			// If the provider returns null, the count falls back to 0, which selects the read-only
			// lookup unless the limit flag is set.
			this.FarmsCount = entities != null ? entities.Count() : 0;
			if (businessResult.HasViolations())
			{
				// LimitFarmsReached is set only when the result has violations and otherwise keeps
				// its default false. A too-many-items violation selects the custom control even
				// when FarmsCount alone would not.
				this.LimitFarmsReached = businessResult.Violations.Any(x => x.ErrorKind == BusinessErrorKinds.Lookup.HasTooManyItems);
			}
		}

		#endregion Private Methods
	}
}
