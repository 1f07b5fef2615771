/*
 * Drives the SIEX diagnosis start screen. It seeds a SiexDiagnosisParam from the default filter's
 * farms and exposes the period choice as two linked booleans for the UI. After successful
 * validation it turns the parameters into URL arguments and opens the diagnosis page externally.
 * Validation runs SiexDiagnosisRule.Check through the instance descriptor's Validating event, and
 * the Validated event then calls ShowPageExternal. The harvest year is never stored on the
 * parameter and is looked up from the default filter each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.SIEX;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.SIEX.SiexDiagnosisInit;
using Lanlavik.PV.Core.List.HarvestYear;

namespace Lanlavik.PV.Core.SIEX {
	public class SiexDiagnosisInitModule : UIItemModule<SiexDiagnosisParam, SiexDiagnosisParamView> {
		/// <summary>
		/// Null when the default filter's HarvestYearId matches no entity, because of the
		/// null-conditional access.
		/// </summary>
		public Int32? YearId
		{
			get
			{
				return InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(PVContextManager.DefaultFilterSettings.HarvestYearId)?.YearId;
			}
		}

    
		public string HarvestLabel
		{
			get
			{
				return ApplicationResources.Instance.GetString("Core.SIEX.SiexDiagnosisInitForm.HarvestLabel", this.YearId);
			}
		}

		[DependOn("CurrentItem.PeriodKindId")]
    public Boolean IsDateToDate {
      get
      {
        var v = this.CurrentItem;
        if (v == null)
        {
          return false;
        }
        return v.PeriodKindId == (int)PeriodKind.DateToDate;
      }
      // Setting false selects Harvest, so while PeriodKindId holds one of the two kinds,
      // IsDateToDate and IsHarvest report opposite values.
      set { this.CurrentItem.PeriodKindId = (value ? (int)PeriodKind.DateToDate : (int?)PeriodKind.Harvest); }
    }

    [DependOn("CurrentItem.PeriodKindId")]
    public Boolean IsHarvest {
      get
      {
        var v = this.CurrentItem;
        if (v == null)
        {
          return false;
        }
        return v.PeriodKindId == (int)PeriodKind.Harvest;
      }
      set { this.CurrentItem.PeriodKindId = (value ? (int)PeriodKind.Harvest : (int?)PeriodKind.DateToDate); }
    }
    [DependOn("CurrentItem.PeriodKindId")]
    public RightType DateRightType {
      // Date fields get Read rights only for DateToDate and are hidden for any other period kind;
      // DependOn re-evaluates this whenever PeriodKindId changes.
      get { return this.CurrentItem.PeriodKindId == (int)PeriodKind.DateToDate ? RightType.Read : RightType.Hidden; }
    }
    public SiexDiagnosisInitModule() {
      SiexDiagnosisParamView.SiexDiagnosisParamViewInstance.Validating += OnValidating;
      SiexDiagnosisParamView.SiexDiagnosisParamViewInstance.Validated += OnValidated;
    }
    public override void OnInitialized() {
    
      base.OnInitialized();
      SiexDiagnosisParamView.FarmIdsProperty.GetLookupEvents(InstanceFor<LookupFarmModule>()).Initialize +=
        OnInitializeLookupFarm;
    }

    #region LookupFarm
    private static void OnInitializeLookupFarm(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e) {
      // With filter parameters the lookup loads third data and filters by the criteria text;
      // without them it loads only basic data.
      if (e.FilterParams != null) {
        e.Params.LoadingLevel = LoadingLevel.ThirdData;
        e.Params.FilterValue = e.FilterParams.Criteria.ToString();
      }
      else {
        e.Params.LoadingLevel = LoadingLevel.Basic;
      }
    }
    #endregion
    public void InitializeData() {
      CurrentEntity = SiexDiagnosisRule.InitializeParam(PVContextManager.DefaultFilterSettings.FarmIds);
      // Opens an edit on the freshly built item and marks it changed.
      CurrentItem.SimulateModification();
    }
    public Dictionary<string, string> CreateUrlParams(SiexDiagnosisParam siexDiagnosisParam)
    {
      var aUrlParameter = new Dictionary<string, string>();

      // farmIds is added only for a non-null, non-empty list; each Guid is turned into its string
      // form before the helper joins the list.
      if (siexDiagnosisParam.FarmIds != null && siexDiagnosisParam.FarmIds.Any()) {
        aUrlParameter.Add("farmIds", PVWebPageHelper.CreateUrlListParam(siexDiagnosisParam.FarmIds.Select(item => item.ToString())));
      }

      // Dates are sent only for DateToDate, written as four-digit year, two-digit month and
      // two-digit day joined by hyphens; a missing date is left out.
      if (siexDiagnosisParam.PeriodKindId == (int)PeriodKind.DateToDate)
      {
        if (siexDiagnosisParam.StartingDate != null) {
          aUrlParameter.Add("startingDate", siexDiagnosisParam.StartingDate.Value.ToString("yyyy-MM-dd"));
        }
        if (siexDiagnosisParam.EndingDate != null) {
          aUrlParameter.Add("endingDate", siexDiagnosisParam.EndingDate.Value.ToString("yyyy-MM-dd"));
        }
      }
      if (siexDiagnosisParam.PeriodKindId == (int)PeriodKind.Harvest)
      {
        // The year comes from the default filter, not from the parameter. If YearId is null,
        // ToString on the empty nullable yields an empty string.
        aUrlParameter.Add("harvestYear", this.YearId.ToString());
      }

      return aUrlParameter;
    }

    private void ShowPageExternal()
    {
      var aUrlParameter = this.CreateUrlParams(this.CurrentItem.UpdatingEntity);

      // An access token is passed only when the runtime environment reports DEBUG; otherwise null
      // is sent.
      var isDebug = PVWebPageHelper.GetRuntimeEnvironment(false).Equals("DEBUG");

      var aPVWebPageHelper = new PVWebPageHelper(null);

      aPVWebPageHelper.ShowSiexPageExternal("diagnosis", aUrlParameter, isDebug, isDebug ? PVContextManager.ReadAccessToken(this) : null);
     
    }



    private void OnValidating(object sender, EntityInstancePropertyValidatingEventArgs<SiexDiagnosisParam, SiexDiagnosisParamView> e) {
      var aBusinessResult = SiexDiagnosisRule.Check(e.EntityView.UpdatingEntity);
      e.BusinessResult.Merge(aBusinessResult);
    }
    private void OnValidated(object sender, EntityInstancePropertyValidatedEventArgs<SiexDiagnosisParam, SiexDiagnosisParamView> e)
    {
      ShowPageExternal();
    }
  }
}
