namespace Lanlavik.PV.Core.Supply.Fertilizer
{
   #region usings

   using System;
   using System.Collections.Generic;
   using System.Linq;
   using Lanlavik.Data;
   using Lanlavik.PV.Common;
   using Lanlavik.PV.Core.UIEntityForm;
   using Lanlavik.PV.Common.Fertilizing;
   using Lanlavik.PV.Common.Lookup;
   using Lanlavik.PV.Common.Supply;
   using Lanlavik.PV.Common.Supply.Fertilizer;
   using Lanlavik.PV.Core.Supply.Fertilizer.InputFertilizer;
   using Lanlavik.PV.Common.Weather;
   using Lanlavik.Windows.Controls;
   using Lanlavik.Windows.Data.PropertyDescription;
   using Lanlavik.Windows.Lookups;
   using Lanlavik.Windows;
   #endregion

   public partial class InputFertilizerModule : PVModule<Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer, FertilizerView>
   {
      #region Events management

      #region Electronic label properties events management
      private void SafetyPhraseIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SafetyPhrase, SafetyPhraseView, int?> e)
      {
         if (!e.CurrentValue.HasValue)
         {
            return;
         }

         //Read name of SafetyPhrase formerly modified through lookup to display it
         LookupSafetyPhrase lookupSafetyPhrase = this.InstanceFor<LookupSafetyPhraseDataProvider>(LookupSafetyPhraseDataProvider.ContextDescription).GetEntity(e.CurrentValue.Value);
         // The phrase may not be cached yet when it was picked through a filtered lookup, so it is
         // loaded by id at full level and then read again.
         if (lookupSafetyPhrase == null)
         {
            LookupSafetyPhraseFilter lookupSafetyPhraseFilter = new LookupSafetyPhraseFilter();
            lookupSafetyPhraseFilter.IdsToLoad = new HashSet<int>() { e.CurrentValue.Value };
            lookupSafetyPhraseFilter.LoadingLevel = Common.LoadingLevel.Full;
            BusinessResult result;
            this.InstanceFor<LookupSafetyPhraseDataProvider>(LookupSafetyPhraseDataProvider.ContextDescription).InitEntities(lookupSafetyPhraseFilter, out result);
            // A failed load is reported here before the second read; if the phrase is still
            // missing after that, the lines below throw on null.
            this.CheckBusinessResult(result);

            lookupSafetyPhrase = this.InstanceFor<LookupSafetyPhraseDataProvider>(LookupSafetyPhraseDataProvider.ContextDescription).GetEntity(e.CurrentValue.Value);
         }
         // Code and text are copied onto the view so the grid shows the chosen phrase without
         // another lookup.
         e.EntityView.Code = lookupSafetyPhrase.Code;
         e.EntityView.Phrase = lookupSafetyPhrase.Phrase;
      }

      private void RiskPhraseIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<RiskPhrase, RiskPhraseView, int?> e)
      {
         if (!e.CurrentValue.HasValue)
         {
            return;
         }

         //Read name of RiskPhrase formerly modified through lookup to display it
         LookupRiskPhrase lookupRiskPhrase = this.InstanceFor<LookupRiskPhraseDataProvider>(LookupRiskPhraseDataProvider.ContextDescription).GetEntity(e.CurrentValue.Value);
         // The phrase may not be cached yet when it was picked through a filtered lookup, so it is
         // loaded by id at full level and then read again.
         if (lookupRiskPhrase == null)
         {
            LookupRiskPhraseFilter lookupRiskPhraseFilter = new LookupRiskPhraseFilter();
            lookupRiskPhraseFilter.IdsToLoad = new HashSet<int>() { e.CurrentValue.Value };
            lookupRiskPhraseFilter.LoadingLevel = Common.LoadingLevel.Full;
            BusinessResult result;
            this.InstanceFor<LookupRiskPhraseDataProvider>(LookupRiskPhraseDataProvider.ContextDescription).InitEntities(lookupRiskPhraseFilter, out result);
            // A failed load is reported here before the second read; if the phrase is still
            // missing after that, the lines below throw on null.
            this.CheckBusinessResult(result);

            lookupRiskPhrase = this.InstanceFor<LookupRiskPhraseDataProvider>(LookupRiskPhraseDataProvider.ContextDescription).GetEntity(e.CurrentValue.Value);
         }
         e.EntityView.Code = lookupRiskPhrase.Code;
         e.EntityView.Phrase = lookupRiskPhrase.Phrase;
      }

      private void LookupSafetyPhrase_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSafetyPhraseFilter> e)
      {
         // Custom is the default level; it is replaced below when filter text is given.
         e.Params.LoadingLevel = Common.LoadingLevel.Custom;

         if (this.CurrentItems.CurrentItem != null)
         {
            // Despite its name, this list holds the ids already used by the other safety phrases
            // of the current supply; it is passed as the ids to exclude.
            List<int> safetyPhrasesIdsNotEverUsed = new List<int>();

            foreach (SafetyPhraseView safetyPhraseView in this.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.SafetyPhrases)
            {
               // The phrase whose lookup is opening (the sender) is left out, so its own current
               // value stays selectable while every other phrase already on the supply is excluded
               // from the results.
               if (((SafetyPhraseView)sender).Id != safetyPhraseView.Id)
               {
                  safetyPhrasesIdsNotEverUsed.Add((int)safetyPhraseView.Id);
               }
            }

            e.Params.SafetyPhrasesEverUsedIds = safetyPhrasesIdsNotEverUsed;
            // The phrase version of the supply limits the lookup to phrases of that version.
            e.Params.Version = this.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskAndSafetyPhrasesVersion;
         }

         // Typed filter text switches to the extended level and searches by the criteria; a plain
         // first opening keeps the custom level set above.
         if (e.FilterParams != null)
         {
            e.Params.LoadingLevel = Common.LoadingLevel.Extended;
            e.Params.FilterValue = e.FilterParams.Criteria.ToString();
         }
         else if (e.CurrentTrigger == InitializeTrigger.Init) // We want init data
         {
            e.Params.LoadingLevel = Common.LoadingLevel.Custom;
         }
      }

      private void LookupRiskPhrase_Initialize(object sender, InitializeLookupModuleEventArgs<LookupRiskPhraseFilter> e)
      {
         if (this.CurrentItems.CurrentItem != null)
         {
            // Despite its name, this list holds the ids already used by the other risk phrases of
            // the current supply; it is passed as the ids to exclude.
            List<int> riskPhrasesIdsNotEverUsed = new List<int>();

            foreach (RiskPhraseView riskPhraseView in this.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskPhrases)
            {
               // The risk phrase being edited (the sender) is skipped so it can still find its own
               // current value; all other risk phrases already on the supply are excluded.
               if (((RiskPhraseView)sender).Id != riskPhraseView.Id)
               {
                  riskPhrasesIdsNotEverUsed.Add((int)riskPhraseView.Id);
               }
            }

            e.Params.RiskPhrasesEverUsedIds = riskPhrasesIdsNotEverUsed;
            e.Params.Version = this.CurrentItems.CurrentItem.RiskAndSafetyPhrasesDescription.RiskAndSafetyPhrasesVersion;
         }

         // Typed filter text switches to the extended level and searches by the criteria; a plain
         // first opening keeps whatever level the lookup already had.
         if (e.FilterParams != null)
         {
            e.Params.LoadingLevel = Common.LoadingLevel.Extended;
            e.Params.FilterValue = e.FilterParams.Criteria.ToString();
         }
         else if (e.CurrentTrigger == InitializeTrigger.Init) // We want init data
         {
            e.Params.LoadingLevel = Common.LoadingLevel.Custom;
         }
      }
      #endregion

		/// <summary>
		/// LivestockOriginProperty value management
		/// </summary>
		/// <param name="sender">Event's sender</param>
		/// <param name="e">Event's args</param>
		private void LivestockOriginProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> e)
		{
         // The livestock-origin value is passed on to the component data of each harvest year, null
         // included.
         this.SetReportComponentLivestockOrigin(e.CurrentValue);
		}

		/// <summary>
		/// C_NProperty value management
		/// </summary>
		/// <param name="sender">Event's sender</param>
		/// <param name="e">Event's args</param>
		private void C_NProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> e)
		{
         // Each nutrient handler passes its element and the new value on to the harvest-year
         // component data, null included.
         this.SetReportComponentFertiElementValue(AllFertiElements.C_N, e.CurrentValue);
		}

		/// <summary>
		/// OrganicMatterProperty value management
		/// </summary>
		/// <param name="sender">Event's sender</param>
		/// <param name="e">Event's args</param>
		private void OrganicMatterProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> e)
		{
         this.SetReportComponentFertiElementValue(AllFertiElements.OrganicMatter, e.CurrentValue);
		}

		/// <summary>
		/// CoProperty value management
		/// </summary>
		/// <param name="sender">Event's sender</param>
		/// <param name="e">Event's args</param>
		private void CoProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> e)
		{
         this.SetReportComponentFertiElementValue(AllFertiElements.Co, e.CurrentValue);
		}

		/// <summary>
		/// MoProperty value management
		/// </summary>
		/// <param name="sender">Event's sender</param>
		/// <param name="e">Event's args</param>
		private void MoProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> e)
		{
         this.SetReportComponentFertiElementValue(AllFertiElements.Mo, e.CurrentValue);
		}

		/// <summary>
		/// FeProperty value management
		/// </summary>
		/// <param name="sender">Event's sender</param>
		/// <param name="e">Event's args</param>
		private void FeProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> e)
		{
         this.SetReportComponentFertiElementValue(AllFertiElements.Fe, e.CurrentValue);
		}

		/// <summary>
		/// MnProperty value management
		/// </summary>
		/// <param name="sender">Event's sender</param>
		/// <param name="e">Event's args</param>
		private void MnProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> e)
		{
         this.SetReportComponentFertiElementValue(AllFertiElements.Mn, e.CurrentValue);
		}

		/// <summary>
		/// ZnProperty value management
		/// </summary>
		/// <param name="sender">Event's sender</param>
		/// <param name="e">Event's args</param>
		private void ZnProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> e)
		{
         this.SetReportComponentFertiElementValue(AllFertiElements.Zn, e.CurrentValue);
		}

		/// <summary>
		/// CuProperty value management
		/// </summary>
		/// <param name="sender">Event's sender</param>
		/// <param name="e">Event's args</param>
		private void CuProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> e)
		{
         this.SetReportComponentFertiElementValue(AllFertiElements.Cu, e.CurrentValue);
		}

		/// <summary>
		/// BProperty value management
		/// </summary>
		/// <param name="sender">Event's sender</param>
		/// <param name="e">Event's args</param>
		private void BProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> e)
		{
         this.SetReportComponentFertiElementValue(AllFertiElements.B, e.CurrentValue);
		}

		/// <summary>
		/// Na2OProperty value management
		/// </summary>
		/// <param name="sender">Event's sender</param>
		/// <param name="e">Event's args</param>
		private void Na2OProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> e)
		{
         this.SetReportComponentFertiElementValue(AllFertiElements.Na2O, e.CurrentValue);
		}

		/// <summary>
		/// CaOProperty value management
		/// </summary>
		/// <param name="sender">Event's sender</param>
		/// <param name="e">Event's args</param>
		private void CaOProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertilizerComponentDataSetDescription, FertilizerComponentDataSetDescriptionView, decimal?> e)
		{
			// Fertilizer data is updated before the CaO value is passed on, so the passing step
			// works on the updated data.
			this.ManageUpdateFertiData();
         this.SetReportComponentFertiElementValue(AllFertiElements.CaO, e.CurrentValue);
		}

		/// <summary>
		/// NameProperty value management
		/// </summary>
		/// <param name="sender">Event's sender</param>
		/// <param name="e">Event's args</param>
		private void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Supply.SupplyDescription, SupplyDescriptionView, string> e)
		{
			// Check if not created from referential
			if (!(e.EntityView.UpdatingEntity.ReferentialSupplyId != null && e.EntityView.UpdatingEntity.ReferentialSupplyId != Guid.Empty) && !string.IsNullOrEmpty(e.CurrentValue))
			{
				// Retrieve if exists a referential supply of the same name
				LookupSupply referencialSupply = this.InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).GetEntity(new LookupSupplyFilter() { LoadingLevel = Common.LoadingLevel.SimpleData, FilterValue = e.CurrentValue });

				// Reference data is only copied when the supply was not already created from a
				// reference and the typed name is not empty; a name with no matching reference
				// changes nothing.
				if (referencialSupply != null)
				{
					// copy referential supply in user supply
					this.CopyReferentialDataToUserData(this.CurrentItems.CurrentItem, referencialSupply, false);
				}
			}
		}

		/// <summary>
		///   PreviewHarvestYearIdProperty value management
		/// </summary>
		/// <param name="sender">Event's sender</param>
		/// <param name="e">Event's args</param>
		private void PreviewHarvestYearIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer, FertilizerView, Guid> e)
		{
			// Changing the previewed harvest year passes the component data sets along again.
			this.ReportComponentDataSets();
		}

		/// <summary>
		///   CurrentHarvestYearIdProperty value management
		/// </summary>
		/// <param name="sender">Event's sender</param>
		/// <param name="e">Event's args</param>
		private void CurrentHarvestYearIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Supply.Fertilizer.Fertilizer, FertilizerView, Guid> e)
		{
			// If harvest year is set
			if (e.CurrentValue != Guid.Empty)
			{
				// The component data set is copied for the new year first, so the search below can
				// find a set for that year.
				this.CopyFertilizerComponentDataSet(e.EntityView);

            // Select the new component to display
            FertilizerComponentDataSetView fertilizerComponentDataSetNew = e.EntityView.ComponentDataSets.SingleOrDefault(item => item.HarvestYearId == e.CurrentValue);
            // SingleOrDefault throws if two sets share the same harvest year; with no match, the
            // first set is shown instead.
            if (fertilizerComponentDataSetNew != null)
            {
               e.EntityView.ComponentDataSets.MoveCurrentTo(fertilizerComponentDataSetNew);
            }
            else
            {
               // The first set is a fallback so some component data stays displayed.
               e.EntityView.ComponentDataSets.MoveCurrentToFirst();
            }
			}
		}

		/// <summary>
		///   UnitIdProperty property changing event management
		/// </summary>
		/// <param name="sender"> Event's emitter </param>
		/// <param name="e"> Event's args </param>
		private void UnitIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<SupplyDescription, SupplyDescriptionView, Guid> e)
		{
			// Clear referential supply violations when unit changes
			SupplyDescriptionView.ReferentialSupplyIdProperty.ClearViolations(e.EntityView);
		}
		#endregion
	}
}
