/*
 * Runs the specification diagnosis for a set of plot views and turns its answer into warnings and
 * per-specification result URLs that the plot grid can show and open. RunSpecificationDiagnosis
 * checks that some plot has specifications, calls the diagnosis service and reports failures in
 * dialogs. On success it hands off to CreateBusinessResultFromSpecificationDiagnosisBR, which
 * stores the result, loads missing actions and writes URLs onto the plot specification views. The
 * right-type properties decide whether the diagnosis commands are available, and the alert command
 * later opens the stored URL for the selected specification.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Diagnosis;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Referential;
using Lanlavik.PV.Core.Right;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, Action.IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, Parcels.Plot.InputPlot.PlotView>
	{
		/// <summary>
		/// A PlotSpecifications property with violations only raises the view's ferti ceiling flag.
		/// For a PlotCrop property, the violations of every child entity's properties are copied
		/// into businessResult. Properties with any other name are skipped. The action diagnosis is
		/// merged afterwards even when entityRef has no properties, and the same businessResult
		/// instance is returned.
		/// </summary>
		private static BusinessResult GenerateFertiDiagnosisBR(InputPlot.PlotView view, EntityRef entityRef, BusinessResult businessResult)
		{
			if (entityRef.PropertiesRef != null)
			{
				foreach (PropertyRef property in entityRef.PropertiesRef)
				{
					if (property.PropertyName == "PlotSpecifications" && property.Violations.Any())
					{
						view.HasFertiCeilingWarning = true;
					}
					else
					{
						if (!(property.PropertyName == "PlotCrop") || property.EntityChildRef == null)
						{
							continue;
						}
						foreach (EntityRef item in from e in property.EntityChildRef
							where e.PropertiesRef != null
							select e)
						{
							foreach (PropertyRef item2 in from p in item.PropertiesRef
								where p.Violations != null
								select p)
							{
								foreach (BusinessViolation violation3 in item2.Violations)
								{
									// Violations from every child entity are filed under the
									// single child key view.Entity.PlotCrop, keeping only the
									// child property's name, whichever child entity they came
									// from.
									businessResult.EntitiesRef[view.Entity].PropertiesRef[property.PropertyName].EntityChildRef[view.Entity.PlotCrop].PropertiesRef[item2.PropertyName].Violations.Add(violation3);
								}
							}
						}
					}
				}
			}
			businessResult.Merge(GenerateActionDiagnosisBR(view, entityRef));
			return businessResult;
		}

		/// <summary>
		/// RunSpecificationDiagnosis sets this to true just before calling the service; this code
		/// never sets it back to false.
		/// </summary>
		public bool IsSpecificationDiagnosisActive { get; set; }

		/// <summary>
		/// Once the "no specification" warning has been shown, this flag makes
		/// RunSpecificationDiagnosis skip that warning on later calls.
		/// </summary>
		public bool IsSpecificationWarningEverShown { get; set; }

		/// <summary>
		/// Assigned only when the service answered Success, so it holds the latest successful
		/// result.
		/// </summary>
		public SpecificationDiagnosisManagerResult SpecificationDiagnosisManagerResult { get; set; }

		public RightType SpecificationDiagnosisCommandRightType
		{
			get
			{
				RightType result = RightType.None;
				// All three conditions must hold: function right "300" is not None,
				// CommonRule.IsFahOrDebug() is true and the IsSpecificationDiagInPlot setting is
				// on. The value is recomputed on every read.
				if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "300") && CommonRule.IsFahOrDebug() && SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsSpecificationDiagInPlot)
				{
					result = RightType.Authorized;
				}
				return result;
			}
		}

		public ServiceProvider ServiceProvider
		{
			get
			{
				// With nothing injected, the first read falls back to ServiceProvider.Instance.
				// Setting null through the internal setter makes the next read fall back again.
				if (_serviceProvider == null)
				{
					_serviceProvider = ServiceProvider.Instance;
				}
				return _serviceProvider;
			}
			internal set
			{
				_serviceProvider = value;
			}
		}

		public RightType DisplaySpecificationDiagnosisColumn
		{
			get
			{
				return base.GetValue(InputPlotModule.DisplaySpecificationDiagnosisColumnProperty);
			}
			set
			{
				SetValue(InputPlotModule.DisplaySpecificationDiagnosisColumnProperty, value);
			}
		}

		private static bool IsSpecificationDiagnosisNeeded(List<InputPlot.PlotView> plots)
		{
			if (plots != null)
			{
				// Example: specification counts of 0, null and 2 give true, and all empty or null
				// give false, so no service call is made.
				return plots.Any((InputPlot.PlotView p) => p.PlotSpecifications != null && p.PlotSpecifications.Count > 0);
			}
			return false;
		}

		/// <summary>
		/// Returns false only when the service call fails or reports an unavailable API or missing
		/// parameters. When no diagnosis is needed, it returns true with an empty businessResult,
		/// which is never null.
		/// </summary>
		public bool RunSpecificationDiagnosis(List<InputPlot.PlotView> plots, out BusinessResult businessResult)
		{
			bool result = true;
			businessResult = new BusinessResult();
			if (IsSpecificationDiagnosisNeeded(plots))
			{
				IsSpecificationDiagnosisActive = true;
				Stopwatch stopwatch = Stopwatch.StartNew();
				DiagnosisDomainSettings diagnosisDomainSettings = SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings;
				// Duplicate plot ids are removed before the call, so plots A, A and B send [A, B].
				BusinessResult<SpecificationDiagnosisManagerResult> businessResult2 = this.InstanceOf<IDiagnosisManagerService>().Specification(plots.Select((InputPlot.PlotView p) => p.Id).Distinct().ToList(), SpecificationDiagnosisOriginKinds.EverywhereInPazel, diagnosisDomainSettings);
				stopwatch.Stop();
				TraceMetricParameters properties = new TraceMetricParameters();
				// The metric covers only the service call in seconds and is recorded whether or
				// not the call succeeded.
				Lanlavik.Diagnostics.Trace.TrackMetric("PV_SpecificationPlotDiagnosisAPIComputedTime", stopwatch.Elapsed.TotalSeconds, properties);
				if (businessResult2.IsSuccess)
				{
					// Any APIResult other than the three handled below leaves result true and
					// businessResult empty.
					switch (businessResult2.Value.APIResult)
					{
					case SpecificationAPIResult.Success:
						businessResult = CreateBusinessResultFromSpecificationDiagnosisBR(plots, businessResult2);
						break;
					case SpecificationAPIResult.ApiUnavailable:
						DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagnosisSpecificationAPINotAvailable"));
						result = false;
						break;
					case SpecificationAPIResult.NullParameter:
						// The missing-settings message depends on the user's rights. With right
						// "118" at None, the mono-user text is shown. Otherwise an external
						// organisme gets the AMP text, and everyone else gets the general text.
						if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "118"))
						{
							DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagnosisSpecificationAPINoSettingsMonoUser"));
						}
						else if (FunctionManagerClientHelper.IsExternalOrganisme(FunctionManager.Instance))
						{
							DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagnosisSpecificationAPINoSettingsAMP"));
						}
						else
						{
							DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagnosisSpecificationAPINoSettings"));
						}
						result = false;
						break;
					}
				}
				else
				{
					DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagnosisSpecificationAPINotAvailable"));
					result = false;
				}
			}
			else if (!IsSpecificationWarningEverShown)
			{
				DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagnosisSpecificationPlotsWithNoSpecification"));
				IsSpecificationWarningEverShown = true;
			}
			return result;
		}

		/// <summary>
		/// When APIResult is not Success, this returns an empty result and stores nothing.
		/// Otherwise it matches each plot's specifications to the service's URL entries through the
		/// specification's lookup Name.
		/// </summary>
		internal BusinessResult CreateBusinessResultFromSpecificationDiagnosisBR(List<InputPlot.PlotView> plots, BusinessResult<SpecificationDiagnosisManagerResult> result)
		{
			int diagnosisError = BusinessErrorKindsPV.SpecificationDiagnosis.DiagnosisError;
			BusinessResult businessResult = new BusinessResult();
			SpecificationDiagnosisManagerResult value = result.Value;
			if (value.APIResult == SpecificationAPIResult.Success)
			{
				SpecificationDiagnosisManagerResult = value;
				BusinessResult businessResult2 = new BusinessResult();
				// Actions are loaded only for plots whose Actions are still null, so plots that
				// already have actions are not reloaded before the results are applied.
				LoadActionData(new HashSet<Guid>(from p in plots
					where p.Actions == null
					select p into p
					select p.Id), businessResult2, true);
				businessResult.Merge(businessResult2);
				CheckBusinessResult(businessResult2);
				// The keys are copied to a list first. Result ids that match no plot in the given
				// list are ignored.
				foreach (Guid plotId in value.PlotResults.Keys.ToList())
				{
					InputPlot.PlotView item;
					if ((item = plots.FirstOrDefault((InputPlot.PlotView p) => p.Id.Equals(plotId))) == null)
					{
						continue;
					}
					List<SpecificationDiagnosisManagerResultUrl> value2 = value.PlotResults.FirstOrDefault((KeyValuePair<Guid, List<SpecificationDiagnosisManagerResultUrl>> p) => p.Key.Equals(item.Id)).Value;
					{
						foreach (Guid item2 in item.PlotSpecifications.Select((InputSpecification.PlotSpecificationView s) => s.SpecificationId).ToList())
						{
							// The lookup Name serves as the code matched against
							// SpecificationCode. A null or empty name skips the specification and
							// leaves its earlier URL as it was.
							string code = LookupSpecificationDataProvider.GetEntity(item2).Name;
							if (!code.IsNotNullOrEmpty())
							{
								continue;
							}
							SpecificationDiagnosisManagerResultUrl specificationDiagnosisManagerResultUrl = value2.FirstOrDefault((SpecificationDiagnosisManagerResultUrl u) => u.SpecificationCode.Equals(code));
							if (specificationDiagnosisManagerResultUrl != null)
							{
								item.PlotSpecifications.First((InputSpecification.PlotSpecificationView ps) => ps.SpecificationId.Equals(item2)).SpecificationDiagnosisManagerResultUrl = specificationDiagnosisManagerResultUrl;
								// The URL entry is stored even when its Url is empty or its code
								// is unknown. Warnings are added only when the Url is set and the
								// code is known, which is the same test the alert command applies
								// before opening it.
								if (!specificationDiagnosisManagerResultUrl.Url.IsNotNullOrEmpty() || !specificationDiagnosisManagerResultUrl.IsSpecificationCodeKnown)
								{
									continue;
								}
								// One plot-level warning is added for each qualifying
								// specification, so a plot with two qualifying specifications gets
								// two. A second warning is then attached to that specification's
								// SpecificationId.
								businessResult.AddWarning(() => item, diagnosisError, ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotDiagonsisSpecificationMessage"));
								InputSpecification.PlotSpecificationView plotSpecificationView = item.PlotSpecifications.FirstOrDefault((InputSpecification.PlotSpecificationView ps) => ps.SpecificationId.Equals(item2));
								if (plotSpecificationView != null)
								{
									businessResult.EntitiesRef[item.Entity].PropertiesRef["PlotSpecifications"].EntityChildRef[plotSpecificationView.Entity].PropertiesRef["SpecificationId"].Violations.Add(diagnosisError, BusinessViolationLevel.Warning, "Core.Parcels.Plot.InputPlotForm.PlotDiagonsisSpecificationIdMessage");
								}
							}
							else
							{
								// When the service returns no entry for this code, the URL from an
								// earlier run is cleared so it cannot be opened anymore.
								item.PlotSpecifications.First((InputSpecification.PlotSpecificationView ps) => ps.SpecificationId.Equals(item2)).SpecificationDiagnosisManagerResultUrl = null;
							}
						}
						continue;
					}
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Turns child-entity violations into warnings on the matching specification of plotView,
		/// creating a result when null is passed. entityRef.PropertiesRef is iterated without a
		/// null check.
		/// </summary>
		private static BusinessResult GenerateSpecificationDiagnosisBR(InputPlot.PlotView plotView, EntityRef entityRef, BusinessResult businessResult)
		{
			if (businessResult == null)
			{
				businessResult = new BusinessResult();
			}
			foreach (PropertyRef property in entityRef.PropertiesRef)
			{
				if (property.EntityChildRef == null)
				{
					continue;
				}
				foreach (EntityRef item in property.EntityChildRef)
				{
					// A child entity is examined only when its own Violations collection is
					// non-null, even though the violations read below belong to its properties.
					if (item.Violations == null)
					{
						continue;
					}
					foreach (PropertyRef item2 in item.PropertiesRef)
					{
						if (item2.Violations == null)
						{
							continue;
						}
						foreach (BusinessViolation violation in item2.Violations)
						{
							// Unboxing requires the violation's EntityRefKey to hold a Guid under
							// "SpecificationId".
							Guid specificationId = (Guid)violation.EntityRefKey["SpecificationId"];
							InputSpecification.PlotSpecificationView psv = plotView.PlotSpecifications.FirstOrDefault((InputSpecification.PlotSpecificationView ps) => ps.SpecificationId.Equals(specificationId));
							if (psv != null)
							{
								// The list position is captured so the warning targets an indexed
								// path. Example: a match at position 2 yields
								// plotView.PlotSpecifications[2].SpecificationId.
								int index = plotView.PlotSpecifications.IndexOf(psv);
								businessResult.AddWarning(() => plotView.PlotSpecifications[index].SpecificationId, violation.ErrorKind, violation.Message);
							}
						}
					}
				}
			}
			return businessResult;
		}

		public ViewCommand SpecificationDiagnosisCommand
		{
			get
			{
				return base.GetValue(InputPlotModule.SpecificationDiagnosisCommandProperty);
			}
		}

		private static void SpecificationDiagnosisCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
		{
			// Delegates to the shared DiagnosisExecute with the specification category, the
			// SpecificationPlot kind and the resource key of the availability text.
			DiagnosisExecute(sender, e, DiagnosisCategory.Specification, DiagnosisKind.SpecificationPlot, 6, "Core.Parcels.Plot.InputPlotForm.DiagnosisSpecificationOnlyAvailableText", true);
		}

		public ViewCommand SpecificationDiagnosisAlertCommand
		{
			get
			{
				return base.GetValue(InputPlotModule.SpecificationDiagnosisAlertCommandProperty);
			}
		}

		private static void SpecificationDiagnosisAlertCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
		{
			// Nothing happens when the current plot has no specifications. Otherwise the URL opens
			// only if the current specification's result has a non-empty Url and a known code.
			if (e.EntityView.CurrentItems.CurrentItem.PlotSpecifications.Count > 0)
			{
				InputSpecification.PlotSpecificationView currentItem = e.EntityView.CurrentItems.CurrentItem.PlotSpecifications.CurrentItem;
				if (currentItem.SpecificationDiagnosisManagerResultUrl != null && currentItem.SpecificationDiagnosisManagerResultUrl.Url.IsNotNullOrEmpty() && currentItem.SpecificationDiagnosisManagerResultUrl.IsSpecificationCodeKnown)
				{
					e.EntityView.ProcessHelper.Start(currentItem.SpecificationDiagnosisManagerResultUrl.Url);
				}
			}
		}

		public ViewCommand CloseCurrentDiagnosisCommand
		{
			get
			{
				return base.GetValue(InputPlotModule.CloseCurrentDiagnosisCommandProperty);
			}
		}

		/// <summary>
		/// The static command handler forwards to the module instance, which clears the diagnosis
		/// column.
		/// </summary>
		private static void CloseCurrentDiagnosisExecute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
		{
			e.EntityView.CloseCurrentDiagnosisExecute();
		}

		private void CloseCurrentDiagnosisExecute()
		{
			ClearDiagnosisColumn();
		}

		public DiagnosisKind CurrentDiagnosis
		{
			get
			{
				return base.GetValue(InputPlotModule.CurrentDiagnosisProperty);
			}
			set
			{
				SetValue(InputPlotModule.CurrentDiagnosisProperty, value);
			}
		}

		public string HeaderDiagnosisColumn
		{
			get
			{
				return base.GetValue(InputPlotModule.HeaderDiagnosisColumnProperty);
			}
			set
			{
				SetValue(InputPlotModule.HeaderDiagnosisColumnProperty, value);
			}
		}

		public RightType DiagnosisPACCommandRightType
		{
			get
			{
				// The backing field is overwritten on every read. The value is Authorized only
				// when neither right "138" nor right "114" is None.
				_diagnosisPACCommandRightType = RightType.None;
				if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "138") && !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "114"))
				{
					_diagnosisPACCommandRightType = RightType.Authorized;
				}
				return _diagnosisPACCommandRightType;
			}
		}

		/// <summary>
		/// The DependOn attributes tie recomputation to changes of ActiveSheetId and IsMapMode.
		/// Outside map mode this always returns None. In map mode it needs an active Zone-kind
		/// sheet plus the PAC right.
		/// </summary>
		[DependOn("ActiveSheetId")]
		[DependOn("IsMapMode")]
		public RightType DiagnosisIsletPACCommandRightType
		{
			get
			{
				if (IsMapMode)
				{
					if (LookupActiveSheet != null && LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Zone && DiagnosisPACCommandRightType == RightType.Authorized)
					{
						return RightType.Authorized;
					}
					return RightType.None;
				}
				return RightType.None;
			}
		}

		/// <summary>
		/// In map mode this needs an active Plot-kind sheet plus the PAC right. Unlike the islet
		/// variant, outside map mode it returns the PAC right unchanged.
		/// </summary>
		[DependOn("ActiveSheetId")]
		[DependOn("IsMapMode")]
		public RightType DiagnosisPlotPACCommandRightType
		{
			get
			{
				if (IsMapMode)
				{
					if (LookupActiveSheet != null && LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Plot && DiagnosisPACCommandRightType == RightType.Authorized)
					{
						return RightType.Authorized;
					}
					return RightType.None;
				}
				return DiagnosisPACCommandRightType;
			}
		}

		public ViewCommand DiagnosisPACGeometryCommand
		{
			get
			{
				return base.GetValue(InputPlotModule.DiagnosisPACGeometryCommandProperty);
			}
		}
	}
}
