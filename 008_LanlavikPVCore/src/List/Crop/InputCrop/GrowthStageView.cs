/*
 * Wraps a GrowthStage entity for editing and keeps its Name, NationalId and Order in step with a
 * lookup list of growth stages. The static constructor attaches three handlers once for the type.
 * Entering a name while NationalId is empty looks up a matching stage and copies its Id and Order,
 * and setting a NationalId while Name is empty copies that stage's Name and Order. Both lookups
 * run only when the function keyed "C_Reversed_13" exists and its RightType is not None.
 * Validation runs the crop rule's required-field check and adds any violations to the event's
 * result.
 */
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common;
using Lanlavik.Data;
using Lanlavik;
using Lanlavik.ComponentModel;
namespace Lanlavik.PV.Core.List.Crop.InputCrop
{
	public class GrowthStageView : EntityViewBase<GrowthStage>
	{
		public static readonly EntityInstanceProperty<GrowthStage, GrowthStageView> GrowthStageViewInstance =
			new EntityInstanceProperty<GrowthStage, GrowthStageView>(); // not mandatory

		public static readonly EntityValueProperty<GrowthStage, GrowthStageView, System.Guid>
			IdProperty = new EntityValueProperty<GrowthStage, GrowthStageView, System.Guid>("Id"); // not mandatory
		public static readonly EntityValueProperty<GrowthStage, GrowthStageView, int>
			BotanicalSpeciesIdProperty = new EntityValueProperty<GrowthStage, GrowthStageView, int>("BotanicalSpeciesId"); // not mandatory
		public static readonly EntityValueProperty<GrowthStage, GrowthStageView, string>
			CodeProperty = new EntityValueProperty<GrowthStage, GrowthStageView, string>("Code"); // not mandatory
		public static readonly EntityValueProperty<GrowthStage, GrowthStageView, string>
			NameProperty = new EntityValueProperty<GrowthStage, GrowthStageView, string>("Name"); // not mandatory
		public static readonly EntityValueProperty<GrowthStage, GrowthStageView, System.Guid?>
			NationalIdProperty = new EntityValueProperty<GrowthStage, GrowthStageView, System.Guid?>("NationalId"); // not mandatory
		public static readonly EntityValueProperty<GrowthStage, GrowthStageView, short>
			OrderProperty = new EntityValueProperty<GrowthStage, GrowthStageView, short>("Order"); // not mandatory

		public static readonly EntityReferenceProperty<GrowthStage, GrowthStageView, GrowthStageCuadernoInfo, GrowthStageCuadernoInfoView>
			CuadernoInfoProperty = new EntityReferenceProperty<GrowthStage, GrowthStageView, GrowthStageCuadernoInfo, GrowthStageCuadernoInfoView>("CuadernoInfo"); // not mandatory

		/// <summary>
		/// Runs once per type, so each handler is attached a single time and serves every
		/// GrowthStageView; the handlers reach the edited view through e.EntityView.
		/// </summary>
		static GrowthStageView()
		{
			GrowthStageViewInstance.Validating +=
				GrowthStageViewInstance_Validating;
			NameProperty.Changed +=
				NameProperty_Changed;
			NationalIdProperty.Changed +=
				NationalIdProperty_Changed;
		}

		private static void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<GrowthStage, GrowthStageView, string> e)
		{
			// All four conditions must hold; GetFunction is called twice, the first call only
			// guarding against null before RightType is read. An empty new name skips the lookup,
			// so clearing Name leaves NationalId and Order unchanged.
			if (GuidHelper.IsNullOrEmpty(e.EntityView.NationalId) && FunctionManager.Instance.GetFunction("C_Reversed_13") != null
				&& FunctionManager.Instance.GetFunction("C_Reversed_13").RightType != RightType.None
				&& !string.IsNullOrEmpty(e.CurrentValue))
			{
				// The filter combines the typed text with the view's BotanicalSpeciesId, so a name
				// entered on a stage with species id 5 is searched only among stages of species 5,
				// at the VisibleProperties loading level.
				LookupGrowthStage temp = e.EntityView.Module.InstanceFor<LookupGrowthStageDataProvider>().GetEntity(new PV.Common.List.Crop.LookupGrowthStageFilter()
				{
					LoadingLevel = LoadingLevel.VisibleProperties,
					FilterValue = e.CurrentValue,
					BotanicalSpeciesId = e.EntityView.BotanicalSpeciesId,
				});
				// When no stage matches, nothing is changed and the typed name stays as entered.
				if (temp != null)
				{
					// Setting NationalId here can raise NationalIdProperty_Changed; that handler
					// performs a lookup only while Name reads as empty.
					e.EntityView.NationalId = temp.Id;
					e.EntityView.Order = temp.Order;
				}
			}
		}

		private static void NationalIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<GrowthStage, GrowthStageView, System.Guid?> e)
		{
			// Mirror of the Name handler: it acts only for a non-null, non-empty id and a blank
			// Name, so an existing name is never overwritten.
			if (!GuidHelper.IsNullOrEmpty(e.CurrentValue) && string.IsNullOrEmpty(e.EntityView.Name)
				&& FunctionManager.Instance.GetFunction("C_Reversed_13") != null
				&& FunctionManager.Instance.GetFunction("C_Reversed_13").RightType != RightType.None
				)
			{
				// CurrentValue.Value cannot throw here because the guard above rejected a null id.
				LookupGrowthStage temp = e.EntityView.Module.InstanceFor<LookupGrowthStageDataProvider>().GetEntity(e.CurrentValue.Value);
				if (temp != null)
				{
					// Setting Name can raise NameProperty_Changed, which performs a lookup only
					// while NationalId reads as empty.
					e.EntityView.Name = temp.Name;
					e.EntityView.Order = temp.Order;
				}
			}
		}

		#region Methods

		private static void GrowthStageViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<GrowthStage, GrowthStageView> e)
		{
            // Vérifications sur les champs obligatoires
            BusinessResult result = new BusinessResult();
            // Violations are gathered in a local result first and merged into e.BusinessResult
            // only when there is at least one, so a check with no violations leaves the event's
            // result untouched.
            CropRule cropRule = new CropRule();
            cropRule.CheckRequiredGrowthStageFields(e.EntityView.UpdatingEntity, result);
            if (result.HasViolations())
            {
                e.BusinessResult.Merge(result);
            }
        }
        #endregion Methods

        #region Public Properties

        /// <summary>
        /// Gets or sets the value of the Id property.
        /// </summary>
        public System.Guid Id
        {
            get { return this.GetValue(IdProperty); }
            set { this.SetValue(IdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value of the BotanicalSpeciesId property.
        /// </summary>
        public int BotanicalSpeciesId
        {
            get { return this.GetValue(BotanicalSpeciesIdProperty); }
            set { this.SetValue(BotanicalSpeciesIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value of the Code property.
        /// </summary>
        public string Code
        {
            get { return this.GetValue(CodeProperty); }
            set { this.SetValue(CodeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value of the Name property.
        /// </summary>
        public string Name
        {
            get { return this.GetValue(NameProperty); }
            set { this.SetValue(NameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value of the NationalId property.
        /// </summary>
        public System.Guid? NationalId
        {
            get { return this.GetValue(NationalIdProperty); }
            set { this.SetValue(NationalIdProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value of the Order property.
        /// </summary>
        public short Order
        {
            get { return this.GetValue(OrderProperty); }
            set { this.SetValue(OrderProperty, value); }
        }

        /// <summary>
        /// Gets the value of the CuadernoInfo property.
        /// </summary>
        public GrowthStageCuadernoInfoView CuadernoInfo
        {
            // Read-only reference: CuadernoInfo comes back as a GrowthStageCuadernoInfoView and
            // cannot be replaced through this view.
            get { return this.GetValue(CuadernoInfoProperty); }
        }

        #endregion Public Properties
    }
}
