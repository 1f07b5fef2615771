/*
 * Runs the fertilization and specification diagnoses for the fertilization plot module and turns
 * their results into warnings on the plot views. Both public entry points hand off to a
 * three-argument RunDiagnosis, with or without a visual run. Fertilization diagnosis asks the
 * diagnosis manager service for results, then loads action data for the flagged plots that have
 * none. Specification diagnosis sends the distinct plot ids to the same service and times the
 * call. On an Unauthorized result it stores the manager result, writes each matched result URL
 * onto its plot specification view and adds warnings; the alert command later opens that URL.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Diagnosis;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputSpecification;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Engine.Diagnosis.Fertilizing;
using Lanlavik.PV.Engine.SpecificationDiagnosis.APIJsonEntities;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing
{
	public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, Lanlavik.PV.Core.Action.IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
	{
		/// <summary>
		/// Builds a filter limited to plotIds and takes the service's result as the method's
		/// result. FarmstarDiagnosisOnly is true only when the current validation kind is
		/// Irrigation. When the requested kind carries the FertiDiagnosisKind flag, action data is
		/// loaded into that same result for the plots it reports.
		/// </summary>
		private Data.BusinessResult RunFertiDiagnosis(DiagnosisKind diagnosisKind, IEnumerable<FertiPlotView> fertiPlots, List<Guid> plotIds)
		{
			FertiDiagnosisFilter filter = new()
			{
				FarmstarDiagnosisOnly = CurrentOADValidateFertilizingKind == OADValidateFertilizingKind.Irrigation,
				PlotIds = plotIds
			};

			BusinessResult businessResult = this.InstanceOf<IDiagnosisManagerService>().FertiPlotsDiagnosis(diagnosisKind, filter);

			if (diagnosisKind.HasFlag(FertiDiagnosisKind))
			{
				// Each entity reference names its plot view through the "Id" key. The unboxing
				// cast throws if that key holds anything other than a Guid.
				IEnumerable<Guid> errorPlotIds = businessResult.EntitiesRef.Select(er => (Guid)er.IdEntity["Id"]);
				// Plots are matched on the view Id but collected by PlotId. Only plots whose
				// Actions are still null are included, so actions that are already loaded are not
				// fetched again. The HashSet drops a PlotId that appears more than once.
				LoadActionData(new HashSet<Guid>(fertiPlots.Where(fp => fp.Actions is null && errorPlotIds.Contains(fp.Id)).Select(fp => fp.PlotId)), businessResult);
			}

			return businessResult;
		}

		/// <summary>
		/// The interactive entry point. It passes true to the three-argument RunDiagnosis and keeps
		/// the caller's launch source.
		/// </summary>
		public void RunDiagnosis(DiagnosisKind diagnosisKind, DiagnosisLaunchSource diagnosisLaunchSource)
		{
			RunDiagnosis(diagnosisKind, true, diagnosisLaunchSource);
		}

		/// <summary>
		/// The non-interactive entry point. It always reports the launch source as Automatic and
		/// returns the result to the caller instead of showing it.
		/// </summary>
		public Data.BusinessResult RunDiagnosisNotVisual(DiagnosisKind diagnosisKind)
		{
			return RunDiagnosis(diagnosisKind, false, DiagnosisLaunchSource.Automatic);
		}

		/// <summary>
		/// Resets every diagnosis marker on the given plots to the no-problem state: an empty
		/// Diagnosis, no ceiling warning, no action warning level and no previous-input warning.
		/// Plots whose Actions or PreviousInputDescription are null are skipped for those parts
		/// only.
		/// </summary>
		private static void SetDiagnosisOk(IEnumerable<FertiPlotView> fertiPlots)
		{
			foreach (FertiPlotView fertiPlot in fertiPlots)
			{
				fertiPlot.Diagnosis = new Parcels.Diagnosis(Enumerable.Empty<DiagnosisItem>());
				fertiPlot.HasFertiCeilingWarning = false;
				if (fertiPlot.Actions is not null)
				{
					foreach (ActionView fertiPlanning in fertiPlot.Actions)
					{
						fertiPlanning.HasWarning = DiagnosisInfoLevel.None;
					}
				}
				if (fertiPlot.PreviousInputDescription is not null)
				{
					if (fertiPlot.PreviousInputDescription.PreviousInputFertilizers.IsNotNullOrEmpty())
					{
						foreach (PreviousInputFertilizerView prevInFerti in fertiPlot.PreviousInputDescription.PreviousInputFertilizers)
						{
							prevInFerti.HasWarning = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Set to true once a specification diagnosis actually calls the service. Nothing here sets
		/// it back to false.
		/// </summary>
		public bool IsSpecificationDiagnosisActive { get; set; } = false;

		/// <summary>
		/// Keeps the "no plot has a specification" warning to a single showing for each module
		/// instance.
		/// </summary>
		public bool IsSpecificationWarningEverShown { get; set; } = false;

		/// <summary>
		/// Holds the last manager result. CreateBusinessResultFromSpecificationDiagnosisBR assigns
		/// it only when the API result is Unauthorized.
		/// </summary>
		public SpecificationDiagnosisManagerResult SpecificationDiagnosisManagerResult { get; set; }

		public RightType SpecificationDiagnosisCommandRightType
		{
			get
			{
				RightType rightType = RightType.None;

				// Execute is granted only when all three checks pass: the function right is not
				// None, CommonRule.IsFahOrDebug holds, and the diagnosis domain setting
				// IsSpecificationDiagInPlot is on. Otherwise the command right stays None.
				if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "300") && CommonRule.IsFahOrDebug() && SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings.IsSpecificationDiagInPlot)
				{
					rightType = RightType.Execute;
				}

				return rightType;
			}
		}

		/// <summary>
		/// A null list gives false. Otherwise the result is true as soon as one plot has at least
		/// one specification.
		/// </summary>
		private static bool IsSpecificationDiagnosisNeeded(List<FertiPlotView> fertiPlots) => fertiPlots is not null && fertiPlots.Any(p => p.PlotSpecifications is not null && p.PlotSpecifications.Count > 0);

		/// <summary>
		/// Acts only when diagnosisKind equals Specification exactly, unlike the HasFlag test used
		/// for fertilization, so a combined kind is skipped. In every other case it returns a new,
		/// empty result.
		/// </summary>
		private BusinessResult RunSpecificationDiagnosis(DiagnosisKind diagnosisKind, List<FertiPlotView> fertiPlots)
		{
			BusinessResult businessResult = new();

			if (diagnosisKind.Equals(DiagnosisKind.Specification))
			{
				if (IsSpecificationDiagnosisNeeded(fertiPlots))
				{
					IsSpecificationDiagnosisActive = true;
					Stopwatch stopwatch = Stopwatch.StartNew();
					var values = SettingsManager.GetSettings<DiagnosisSettings>().DiagnosisDomainSettings;
					// Each plot id is sent once, together with the diagnosis domain settings and
					// the FromParcelleDiag origin.
					BusinessResult<SpecificationDiagnosisManagerResult> resultSpecification = this.InstanceOf<IDiagnosisManagerService>().Specification(fertiPlots.Select(p => p.PlotId).Distinct().ToList(), SpecificationDiagnosisOriginKinds.FromParcelleDiag, values);
					stopwatch.Stop();
					// The service result is merged before the switch, so its messages reach the
					// caller in every case except Unauthorized, which replaces businessResult
					// below.
					businessResult.Merge(resultSpecification);
					TraceMetricParameters metric = new();
					// The elapsed time in seconds is recorded whether or not the call succeeded.
					Lanlavik.Diagnostics.Trace.TrackMetric("PV_SpecificationPlotDiagnosisAPIComputedTime", stopwatch.Elapsed.TotalSeconds, metric);

					if (resultSpecification.IsSuccess)
					{
						switch (resultSpecification.Value.APIResult)
						{
							// For OK and TooManyRequests nothing is added beyond the merged
							// service result.
							case SpecificationAPIResult.OK:
							case SpecificationAPIResult.TooManyRequests:
								break;
							case SpecificationAPIResult.Unauthorized:
								// The returned result becomes the one built from the per-plot API
								// results.
								businessResult = CreateBusinessResultFromSpecificationDiagnosisBR(fertiPlots, resultSpecification);
								break;
							case SpecificationAPIResult.Error:
								DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagnosisSpecificationAPINotAvailable"));
								break;
							case SpecificationAPIResult.NoSettings:
								// The NoSettings message is picked in order: first when the
								// function right is None, then for an external organisation, and
								// otherwise the general message.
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
								break;
							default:
								break;
						}
					}
					else
					{
						// A failed service result shows the same not-available warning as the
						// Error case.
						DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagnosisSpecificationAPINotAvailable"));
					}
				}
				else if (!IsSpecificationWarningEverShown)
				{
					// Shown only the first time. The flag set on the next line keeps later runs
					// silent.
					DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagnosisSpecificationPlotsWithNoSpecification"));
					IsSpecificationWarningEverShown = true;
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Converti les résultats de l'API de diag de cahier des charges en BusinessResult
		/// </summary>
		internal BusinessResult CreateBusinessResultFromSpecificationDiagnosisBR(List<FertiPlotView> fertiPlots, BusinessResult<SpecificationDiagnosisManagerResult> result)
		{
			// This one error kind tags both the plot-level warning and the nested SpecificationId
			// violation.
			int diagnosisApiID = BusinessErrorKindsPV.SpecificationDiagnosis.DiagnosisError;
			BusinessResult businessResult = new();
			SpecificationDiagnosisManagerResult resultValue = result.Value;

			// For any other API result, no state is changed and an empty result is returned.
			if (resultValue.APIResult == SpecificationAPIResult.Unauthorized)
			{
				SpecificationDiagnosisManagerResult = resultValue;

				BusinessResult loadBusinessResult = new();

				// Actions are loaded for plots that have none before the warnings are built. Load
				// errors are merged into the returned result and passed to CheckBusinessResult.
				LoadActionData(new HashSet<Guid>(fertiPlots.Where(p => p.Actions == null).Select(p => p.PlotId)), loadBusinessResult);

				businessResult.Merge(loadBusinessResult);
				CheckBusinessResult(loadBusinessResult);

				// The keys are copied to a list before the loop walks them. Plot ids that have no
				// view in fertiPlots are skipped.
				foreach (Guid plotId in resultValue.PlotResults.Keys.ToList())
				{
					var currentFertiPlot = fertiPlots.FirstOrDefault(fp => fp.PlotId.Equals(plotId));

					if (currentFertiPlot is not null)
					{
						var plotAPIResults = resultValue.PlotResults.FirstOrDefault(p => p.Key.Equals(currentFertiPlot.PlotId)).Value;

						foreach (Guid specificationId in currentFertiPlot.PlotSpecifications.Select(s => s.SpecificationId).ToList())
						{
							// The specification entity's Name serves as the code matched against
							// the API results. If the name is null or empty, the view's stored URL
							// is left as it was.
							var code = LookupSpecificationDataProvider.GetEntity(specificationId).Name;
							if (code.IsNotNullOrEmpty())
							{
								// Takes the first API entry whose SpecificationCode equals the
								// code through string Equals, which is case-sensitive.
								var resultUrl = plotAPIResults.FirstOrDefault(u => u.SpecificationCode.Equals(code));
								if (resultUrl is not null)
								{
									// The entry is stored even when its Url is empty or its code
									// is unknown. The alert command checks both conditions again
									// before opening anything.
									currentFertiPlot.PlotSpecifications.First(ps => ps.SpecificationId.Equals(specificationId)).SpecificationDiagnosisManagerResultUrl = resultUrl;
									if (resultUrl.Url.IsNotNullOrEmpty() && resultUrl.IsSpecificationCodeKnown)
									{
										// One plot warning is added for each matching
										// specification, so a plot with two flagged specifications
										// gets two plot warnings.
										businessResult.AddWarning(() => currentFertiPlot, diagnosisApiID, ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.PlotDiagonsisSpecificationMessage"));
										var plotSpecificationView = currentFertiPlot.PlotSpecifications.FirstOrDefault(ps => ps.SpecificationId.Equals(specificationId));
										if (plotSpecificationView is not null)
										{
											// The violation goes on the SpecificationId property
											// of the specification's child entity under the
											// PlotSpecifications property. That nested shape is
											// what GenerateSpecificationDiagnosisBR walks when it
											// reads violations back.
											businessResult.EntitiesRef[currentFertiPlot.Entity].PropertiesRef["PlotSpecifications"].EntityChildRef[plotSpecificationView.Entity].PropertiesRef["SpecificationId"].Violations.Add(diagnosisApiID, BusinessViolationLevel.Warning, "Core.Parcels.Plot.InputPlotForm.PlotDiagonsisSpecificationIdMessage");
										}
									}
								}
								else
								{
									// Without a matching API entry the stored URL is cleared, so
									// the alert command has nothing to open for this
									// specification.
									currentFertiPlot.PlotSpecifications.First(ps => ps.SpecificationId.Equals(specificationId)).SpecificationDiagnosisManagerResultUrl = null;
								}
							}
						}
					}
				}
			}
			return businessResult;
		}

		/// <summary>
		/// Génère un message activité pour chaque duplicata du cahier des charges
		/// </summary>
		/// <param name="businessResult">Résultats du diag précédent</param>
		/// <returns>Résultat du diag avec nouveau message activité</returns>
		private static BusinessResult GenerateSpecificationDiagnosisBR(DiagnosisKind diagnosisKind, FertiPlotView fertiPlotView, EntityRef entityRef, BusinessResult businessResult)
		{
			// A null input result is replaced by a new one, so the method never returns null.
			businessResult ??= new();

			// Like RunSpecificationDiagnosis, this acts only for the exact Specification kind.
			if (!diagnosisKind.Equals(DiagnosisKind.Specification))
			{
				return businessResult;
			}

			// On commence par récupérer les caractéristiques du duplicata
			foreach (PropertyRef propertyRef in entityRef.PropertiesRef)
			{
				if (propertyRef.EntityChildRef is not null)
				{
					foreach (EntityRef planItemRef in propertyRef.EntityChildRef)
					{
						// A child entity whose Violations is null is skipped entirely, even if its
						// properties carry violations.
						if (planItemRef.Violations is not null)
						{
							foreach (PropertyRef propertyRefActions in planItemRef.PropertiesRef)
							{
								if (propertyRefActions.Violations is not null)
								{
									foreach (BusinessViolation businessViolation in propertyRefActions.Violations)
									{
										// Each violation must carry a Guid under the
										// SpecificationId key. Any other value makes the unboxing
										// cast throw.
										Guid specificationId = (Guid)businessViolation.EntityRefKey["SpecificationId"];
										// On récupère la planif concernée
										var specificationViewForThisAction = fertiPlotView.PlotSpecifications.FirstOrDefault(sv => sv.SpecificationId.Equals(specificationId));
										// Générer un message activité
										if (specificationViewForThisAction is not null)
										{
											// The index is captured so the warning's expression
											// points at the SpecificationId of the item at that
											// position. The warning reuses the violation's
											// ErrorKind and Message.
											var index = fertiPlotView.PlotSpecifications.IndexOf(specificationViewForThisAction);
											businessResult.AddWarning<Guid>(() => fertiPlotView.PlotSpecifications[index].SpecificationId, businessViolation.ErrorKind, businessViolation.Message);
										}
									}
								}
							}
						}
					}
				}
			}

			return businessResult;
		}

		public ViewCommand SpecificationDiagnosisAlertCommand
		{
			get
			{
				// The command object comes from the module's property store under
				// SpecificationDiagnosisAlertCommandProperty.
				return GetValue<ViewCommand>(SpecificationDiagnosisAlertCommandProperty);
			}
		}

		/// <summary>
		/// Opens the result URL of the current specification of the current plot. It does nothing
		/// when the plot has no specifications or the stored result is missing, has an empty Url or
		/// has an unknown code.
		/// </summary>
		private static void SpecificationDiagnosisAlertCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
		{
			if (e.EntityView.CurrentItems.CurrentItem.PlotSpecifications.Count > 0)
			{
				PlotSpecificationView plotSpecificationView = e.EntityView.CurrentItems.CurrentItem.PlotSpecifications.CurrentItem;
				if (plotSpecificationView.SpecificationDiagnosisManagerResultUrl is not null && plotSpecificationView.SpecificationDiagnosisManagerResultUrl.Url.IsNotNullOrEmpty() && plotSpecificationView.SpecificationDiagnosisManagerResultUrl.IsSpecificationCodeKnown)
				{
					e.EntityView.ProcessHelper.Start(plotSpecificationView.SpecificationDiagnosisManagerResultUrl.Url);
				}
			}
		}

		/// <summary>
		/// Rebuilds the advice dependencies first and clears both labels, so a null advice or an
		/// unknown harvest year leaves both labels cleared.
		/// </summary>
		private void CurrentAdviceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ListOfEntities<FertiPlot>, InputFertiModule, Lanlavik.PV.Common.Advice.Advice> e)
		{
			InitializeAdviceDependencies();

			AdviceClosingDateLabel = "";
			UnclosePreviousAdvice = "";
			if (e.CurrentValue is not null)
			{
				Lanlavik.PV.Common.List.HarvestYear.LookupHarvestYear harvestYearEntity = null;
				if (e.CurrentValue.HarvestYearId.HasValue)
				{
					harvestYearEntity = LookupHarvestYearDataProvider.GetEntity(e.CurrentValue.HarvestYearId.Value);
				}
				if (harvestYearEntity is not null)
				{
					// Conseil cloturé
					if (CurrentAdvice.IsClosed == (int)IsClosedEnum.Closed)
					{
						// The closing date is formatted with the short date pattern of the current
						// culture.
						AdviceClosingDateLabel = ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.AdviceClosingDateLabel", String.Format(CultureInfo.CurrentCulture, "{0:d}", e.CurrentValue.ClosingDate));
					}
					// Conseil précédent non cloture
					if (_previousAdvice is not null && _previousAdvice.IsClosed == (int)IsClosedEnum.NotClosed)
					{
						// The previous year shown is the harvest year's YearId minus one, so a
						// YearId of 25 gives 24.
						UnclosePreviousAdvice = ApplicationResources.Instance.GetString("Core.Fertilizing.%Activity%.InputFertiForm.UnclosedPreviousAdvice", harvestYearEntity.YearId - 1);
					}
				}
			}
		}
	}
}
