/*
 * Runs the PAC and OAD diagnoses of the plot input module and shows their results for the current
 * plot. The two PAC command handlers send the request to the islet module when an islet module is
 * shown in map mode, and otherwise to DiagnosisPACCommand, which saves and then runs the
 * diagnosis. Diagnosis results are kept in dictionaries keyed by plot Id, and CurrentItemCheckBR
 * shows the current plot's entry, either at once or queued on the dispatcher. The OAD validation
 * command opens a modal form; when it closes with Cancel, the OAD diagnosis runs again, which
 * sets, saves and acts on the farm's validated flag.
 */
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Mobility;
using System.Collections.Generic;
using System;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.PAC;
using Lanlavik.PV.Core.Parcels.Plot.OAD;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Engine.Contracts;
using Lanlavik.PV.Engine.Entities;
using Lanlavik.PV.Core.Export;
using Lanlavik.Progiciel.Windows.Input;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Common;
using Lanlavik.Windows;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Diagnostics.Tracing;

namespace Lanlavik.PV.Core.Parcels.Plot
{
		/// <summary>
		/// Classe InputPlotModule.
		/// </summary>
		public partial class InputPlotModule
		{
			#region Commands

			/// <summary>
			/// Accepts only the Text and Map display modes passed as the parameter and shows a
			/// message for any other mode. In map mode, when the current module is an islet module,
			/// it runs the islet geometry diagnosis; otherwise it runs the plot geometry diagnosis.
			/// </summary>
			private static void DiagnosisPACGeometryCommandProperty_Execute(object sender, Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<Lanlavik.PV.Core.Parcels.Plot.InputPlotModule> e)
			{
				if (e.Parameter == DisplayDataModesAvailables.Text || e.Parameter == DisplayDataModesAvailables.Map)
				{
					if (e.EntityView.IsMapMode && e.EntityView.CurrentModule is InputIsletModule)
					{
						InputIsletModule.DiagnosisPACCommand(sender, e.Parameter, e.EntityView.CurrentModule as InputIsletModule, DiagnosisKind.IsletPACDiagnosticWithPACGeometry);
					}
					else
					{
						InputPlotModule.DiagnosisPACCommand(sender, e.Parameter, e.EntityView, DiagnosisKind.PACDiagnosticWithPACGeometry);
					}
				}
				else
				{
					DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagnosisPACOnlyAvailableText"), MessageBoxButton.OK);
				}
			}

			/// <summary>
			/// Same routing as the geometry handler, but it requests the PAC data diagnosis kinds
			/// for the islet or the plot.
			/// </summary>
			private static void DiagnosisPACDataCommandProperty_Execute(object sender, Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<Lanlavik.PV.Core.Parcels.Plot.InputPlotModule> e)
			{
				if (e.Parameter == DisplayDataModesAvailables.Text || e.Parameter == DisplayDataModesAvailables.Map)
				{
					if (e.EntityView.IsMapMode && e.EntityView.CurrentModule is InputIsletModule)
					{
						InputIsletModule.DiagnosisPACCommand(sender, e.Parameter, e.EntityView.CurrentModule as InputIsletModule, DiagnosisKind.IsletPACDiagnosticWithPACData);
					}
					else
					{
						InputPlotModule.DiagnosisPACCommand(sender, e.Parameter, e.EntityView, DiagnosisKind.PACDiagnosticWithPACData);
					}
				}
				else
				{
					DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagnosisPACOnlyAvailableText"), MessageBoxButton.OK);
				}
			}

			/// <summary>
			/// Commande qui déclenche le diagnostic PAC
			/// </summary>
			public static void DiagnosisPACCommand(object sender, object parameter, InputPlotModule inputPlotModule, DiagnosisKind diagnoses)
			{
				// Nothing runs unless the pending save succeeds, so the diagnosis never sees
				// unsaved edits.
				if (inputPlotModule.Manager.SaveExecutedDefault(sender))
				{
					inputPlotModule.CurrentDiagnosisCategory = DiagnosisCategory.Regulatory;
					// The category is set and the group totals are reset before the tab change and
					// the run, so the run starts from these values.
					inputPlotModule.InitGroupDataTotals();

					// The sort flag is true only while RunDiagnosis executes and is cleared right
					// after it.
					inputPlotModule.SortByDiagnosisColumn = true;
					inputPlotModule.CurrentTabControlIndex = 10;
					inputPlotModule.RunDiagnosis(DiagnosisContext.Plot, diagnoses);
					inputPlotModule.SortByDiagnosisColumn = false;

					// Labels are switched on only when the command came from Map mode; a Text
					// request leaves them as they are.
					if (parameter == DisplayDataModesAvailables.Map)
					{
						inputPlotModule.SetLabelVisible(true);
					}
				}
			}			

			/// <summary>
			/// Set only around the RunDiagnosis call in DiagnosisPACCommand.
			/// </summary>
			private bool SortByDiagnosisColumn
			{
				get;
				set;
			}

			public DiagnosisCategory CurrentDiagnosisCategory
			{
				get;
				set;
			}

			#endregion Commands
			
			/// <summary>
			/// Méthode permettant de récupérer les erreurs des données PAC
			/// </summary>
			private static BusinessResult GeneratePACDataDiagnosisBR(InputPlot.PlotView view, EntityRef entityRef, BusinessResult businessResult)
			{
                // Walks each property, child entity and child property of entityRef and copies the
                // chosen violations under the current plot in businessResult. Violations on
                // top-level properties without child refs are not copied. For example, with MAEC1
                // "X", MAEC2 "X" and MAEC3 empty, the MAEC1 and MAEC2 violations are kept. With
                // MAEC1 "X", MAEC2 "Y" and MAEC3 empty, none of them is kept.
                var currentPlot = view.Entity;

                // A null result starts a new one, so a caller can pass a previous result to add to
                // it.
                if (businessResult == null)
				{
					businessResult = new BusinessResult();
				}
				foreach (var propertyRef in entityRef.PropertiesRef)
				{
					var propertyName = propertyRef.PropertyName;
					if (propertyRef.EntityChildRef != null)
					{
						foreach (var childRef in propertyRef.EntityChildRef)
						{
							if (childRef.PropertiesRef != null)
							{
								foreach (var childPropertyRef in childRef.PropertiesRef)
								{
									var childPropertyName = childPropertyRef.PropertyName;
									if (childPropertyRef.Violations != null)
									{
										foreach (var violation in childPropertyRef.Violations)
										{
											// A MAEC violation is kept only when its value is not
											// empty and is the same as one of the other two MAEC
											// values.
											if (childPropertyName == "MAEC1")
											{
												if (!view.PlotPAC.MAEC1.IsNullOrEmpty() && (view.PlotPAC.MAEC1 == view.PlotPAC.MAEC2 || view.PlotPAC.MAEC1 == view.PlotPAC.MAEC3))
												{
													businessResult.EntitiesRef[currentPlot].PropertiesRef[propertyName].EntityChildRef[currentPlot.PlotPAC].PropertiesRef["MAEC1"].Violations.Add(violation);
												}
											}
											else if (childPropertyName == "MAEC2")
											{
												if (!view.PlotPAC.MAEC2.IsNullOrEmpty() && (view.PlotPAC.MAEC2 == view.PlotPAC.MAEC1 || view.PlotPAC.MAEC2 == view.PlotPAC.MAEC3))
												{
													businessResult.EntitiesRef[currentPlot].PropertiesRef[propertyName].EntityChildRef[currentPlot.PlotPAC].PropertiesRef["MAEC2"].Violations.Add(violation);
												}
											}
											else if (childPropertyName == "MAEC3")
											{
												if (!view.PlotPAC.MAEC3.IsNullOrEmpty() && (view.PlotPAC.MAEC3 == view.PlotPAC.MAEC2 || view.PlotPAC.MAEC3 == view.PlotPAC.MAEC1))
												{
													businessResult.EntitiesRef[currentPlot].PropertiesRef[propertyName].EntityChildRef[currentPlot.PlotPAC].PropertiesRef["MAEC3"].Violations.Add(violation);
												}
											}
											else if (childPropertyName == "InterplantingPACCrop1Id")
											{
												// An interplanting crop violation is kept only when
												// that crop Id has no value.
												if (!view.PlotPAC.InterplantingPACCrop1Id.HasValue)
												{
													businessResult.EntitiesRef[currentPlot].PropertiesRef[propertyName].EntityChildRef[currentPlot.PlotPAC].PropertiesRef["InterplantingPACCrop1Id"].Violations.Add(violation);
												}
											}
											else if (childPropertyName == "InterplantingPACCrop2Id")
											{
												if (!view.PlotPAC.InterplantingPACCrop2Id.HasValue)
												{
													businessResult.EntitiesRef[currentPlot].PropertiesRef[propertyName].EntityChildRef[currentPlot.PlotPAC].PropertiesRef["InterplantingPACCrop2Id"].Violations.Add(violation);
												}
											}
											else if (childPropertyName == "InterplantingPACCrop3Id")
											{
												if (!view.PlotPAC.InterplantingPACCrop3Id.HasValue)
												{
													businessResult.EntitiesRef[currentPlot].PropertiesRef[propertyName].EntityChildRef[currentPlot.PlotPAC].PropertiesRef["InterplantingPACCrop3Id"].Violations.Add(violation);
												}
											}
											else
											{
												// Any other child violation is copied under the same
												// child name for PlotPAC or PlotDescription.
												// Violations under any other parent property are
												// dropped.
												switch (propertyName)
												{
													case "PlotPAC":
														businessResult.EntitiesRef[currentPlot].PropertiesRef[propertyName].EntityChildRef[currentPlot.PlotPAC].PropertiesRef[childPropertyName].Violations.Add(violation);
														break;
													case "PlotDescription":
														businessResult.EntitiesRef[currentPlot].PropertiesRef[propertyName].EntityChildRef[currentPlot.PlotDescription].PropertiesRef[childPropertyName].Violations.Add(violation);
														break;
													case "PlotSurfaces":
														// A PlotSurfaces violation is copied to both
														// converted surface properties, whatever the child
														// property that raised it.
														businessResult.EntitiesRef[currentPlot].PropertiesRef[propertyName].EntityChildRef[currentPlot.PlotSurfaces].PropertiesRef["ConvertedRoundedPlanSurface"].Violations.Add(violation);
														businessResult.EntitiesRef[currentPlot].PropertiesRef["PlotSurfaces"].EntityChildRef[currentPlot.PlotSurfaces].PropertiesRef["ConvertedPlanSurface"].Violations.Add(violation);
														break;
												}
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



			/// <summary>
			/// Méthode permettant de paramétrer le curseur sur le parcellaire visualisé
			/// </summary>
			private void CurrentItemCheckDiagnosisBR(Guid id, DiagnosisKind diagnosisKind)
			{
				// Runs the check at once, without the dispatcher.
				CurrentItemCheckDiagnosisBR(id, false, diagnosisKind);
			}

			private void CurrentItemCheckDiagnosisBR(Guid id, bool needsDispatcher, DiagnosisKind diagnosisKind)
			{		
				// The results tab is selected only when the diagnosis kind includes a Mileos flag.
				CurrentItemCheckBR(_dicDiagnosticBRByPlot, id, needsDispatcher, (diagnosisKind.HasFlag(DiagnosisKind.MileosDiagnosticWithPACData) || diagnosisKind.HasFlag(DiagnosisKind.MileosDiagnosticWithPACGeometry)));
			}
			
			private void CurrentItemCheckMileosBR()
			{
				// The null-conditional chain gives null when there is no item list or no current
				// item, and the check stops there.
				if (CurrentItems?.CurrentItem?.Id == null)
				{
					return;
				}

				// In map mode the check needs a selection. In list mode it is skipped while
				// _isCurrentItemChange is true.
				if (IsMapMode)
				{
					if (!CurrentItems.SelectedItems.IsNullOrEmpty())
					{
						CurrentItemCheckMileosBR(CurrentItems.CurrentItem.Id, true);
					}
				}
				else
				{
					if (!_isCurrentItemChange)
						CurrentItemCheckMileosBR(CurrentItems.CurrentItem.Id, true);
				}
			}

			void CurrentItemCheckMileosBR(Guid id, bool needsDispatcher)
			{
				CurrentItemCheckBR(_dicMileosBRByPlot, id, needsDispatcher, true);
			}

			/// <summary>
			/// Looks up the plot's result. A plot with no entry does nothing and leaves
			/// _isCurrentItemChange unchanged. When the result has violations and a tab switch is
			/// asked for, tab 4 is selected and the check is forced through the dispatcher.
			/// </summary>
			void CurrentItemCheckBR(Dictionary<Guid, BusinessResult> dicBrByPlot, Guid id, bool needsDispatcher, bool changeTabControlToMileos)
			{
				BusinessResult businessResult;
				dicBrByPlot.TryGetValue(id, out businessResult);
				if (businessResult != null)
				{
					if (businessResult.HasViolations() && changeTabControlToMileos)
					{
						CurrentTabControlIndex = 4;
						needsDispatcher = true;
					}
					if (needsDispatcher)
					{
						// CurrentDispatcher is the dispatcher of the calling thread. At Loaded
						// priority the check runs after pending layout work, for example the tab
						// change made above.
						Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() => CheckBusinessResult(businessResult)), DispatcherPriority.Loaded);
					}
					else
					{
						CheckBusinessResult(businessResult);
					}
					// Reset only after a result was found and checked.
					_isCurrentItemChange = false;
				}
			}

			void InitBRByPlot(BusinessResult businessResult)
			{
				// Replaced on each call, so results from an earlier diagnosis are dropped. Each
				// entity gets its own BusinessResult keyed by the Guid in IdEntity["Id"].
				// Dictionary.Add throws on a duplicate Id, and the unboxing cast throws when the
				// value is not a Guid.
				_dicDiagnosticBRByPlot = new Dictionary<Guid, BusinessResult>();

				foreach (var entry in businessResult.EntitiesRef)
				{
					var newBR = new BusinessResult();
					newBR.EntitiesRef.Add(entry);
					_dicDiagnosticBRByPlot.Add((Guid)entry.IdEntity["Id"], newBR);
				}
			}

			/// <summary>
			/// Declared as depending on the current position of the item list.
			/// </summary>
			[DependOn("CurrentItems.CurrentPosition")]
			public Lanlavik.Windows.Input.ViewCommand ValidOADCommand
			{
				get
				{
					return GetValue(ValidOADCommandProperty);
				}
			}

			/// <summary>
			/// validation de l'OAD
			/// </summary>
			private static void ValidOADCommandProperty_CanExecute(object sender, Windows.Data.PropertyDescription.ViewCommandCanExecuteEventArgs<InputPlotModule> e)
			{
				e.CanExecute = e.EntityView.CanValidOADCommand();
			}

			/// <summary>
			/// Needs at least one farm in the filter and at least one loaded item.
			/// </summary>
			private bool CanValidOADCommand()
			{
				if (DefaultFilter.FarmIds.Count < 1)
				{
					return false;
				}
				if (CurrentItems.Count == 0)
				{
					return false;
				}
				return true;
			}

			private static void ValidOADCommandProperty_Execute(object sender, Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputPlotModule> e)
			{
				// The mode check uses the module's current display mode, not the command
				// parameter, which carries the OAD kind.
				var displayModeAvailable = (e.EntityView.CurrentDisplayDataMode == DisplayDataModesAvailables.Text||e.EntityView.CurrentDisplayDataMode == DisplayDataModesAvailables.Map);
				e.EntityView.ValidOAD((OADPhytoKind)e.Parameter, displayModeAvailable);
			}
			
			#region METHODS

			internal void ValidOAD(OADPhytoKind parameter, bool isDiagnosisOADAvailable)
			{
				// Any mode other than Text or Map shows a message and opens no form.
				if (!isDiagnosisOADAvailable)
				{
					DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagnosisOADOnlyAvailableText"), MessageBoxButton.OK);
					return;
				}

				// The kind and the filter are assigned before LoadData is called.
				var module = InstanceFor<InputOADPhytoValidatingModule>(InputOADPhytoValidatingModule.Description);
				module.OADPhytoKind = parameter;
				module.DefaultFilter = DefaultFilter;
				module.LoadData();
				using (var window = new InputOADPhytoValidatingForm(module))
				{
					// The diagnosis is run again only when the form closes with Cancel. EndEdit
					// below runs for any result.
					if (window.ShowDialog() == DialogResult.Cancel)
					{
						CurrentDiagnosisCategory = DiagnosisCategory.OAD;
						OADPhytoDiagnosis(OrganismMobilityModeManager.CurrentMode);
						if (module.OADPhytoKind == OADPhytoKind.Mileos)
						{
							_mileosUIHelper?.ClearPlotIds();
							// The tracking event is sent only for Mileos when the harvest year
							// equals the current calendar year.
							if (CurrentHarvestYear == DateTime.Now.Year)
							{
								TraceEventParameters eventParameters = new TraceEventParameters();
								Diagnostics.Trace.TrackEvent("Assolement_Validation_OADMileos", eventParameters);
							}
						}
					}
				}
				module.EndEdit();
			}

			internal void OADPhytoDiagnosis(OrganismMobilityMode organismMobilityMode, bool? isProdEnvironment = null)
			{
				// The validating module is fetched again; its current item carries the farm and
				// the validated flag.
				var module = InstanceFor<InputOADPhytoValidatingModule>(InputOADPhytoValidatingModule.Description);

				if (!OkToRunOADPhytoDiagnosis(module))
				{
					return;
				}

				// Filled before RunDiagnosis and read right after it to decide the validated flag.
				_oadDiagPlots = GetOADPhytoPlots(module.OADPhytoKind, module.CurrentItem.FarmId);
				
				RunDiagnosis(DiagnosisContext.Plot, module.DiagnosisKind(), isProdEnvironment);

				module.CurrentItem.BeginEdit();

				var existOADToValidate = _oadDiagPlots.Exists(item => item.PlotDescription.OADPhytoKindIds.Contains((int)module.OADPhytoKind));
				// A non-Mileos kind is left unvalidated when the diagnosis has violations, when no
				// plots were found, or when no plot lists this OAD kind. Mileos is always marked
				// validated. For example, Mileos with violations gives true and today's date,
				// while another kind with zero plots gives false.
				if ((_diagnosisBusinessResult.HasViolations() || !_oadDiagPlots.Any() || (!existOADToValidate)) && module.OADPhytoKind != OADPhytoKind.Mileos)
				{
					module.CurrentItem.IsOADValidated = false;
				}
				else
				{
					module.CurrentItem.IsOADValidated = true;
					module.CurrentItem.ValidationDate = DateTime.Today;
				}

				// The flag is saved before the scheduled-task and URL updates that follow.
				module.Manager.SaveExecutedDefault(module);

				// The flag is read here after both branches above set it.
				if (module.CurrentItem.IsOADValidated)
				{
					// The scheduled task is updated for any mobility mode other than Online.
					if (organismMobilityMode != OrganismMobilityMode.Online)
						ServiceProviderHelper<IInputOADPhytoValidatingService>.Instance.UpdateScheduledTask(new List<OADPhytoKind>() { module.OADPhytoKind }, true);
					var lookupFarm = LookupFarmDataProvider.GetEntity(module.CurrentItem.FarmId);
					var businessResultGetOADPhytoUrls = this.InstanceOf<IInputOADPhytoValidatingService>().LoadOADPhytoUrl(new List<Guid> { module.CurrentItem.FarmId });
					// The farm's URLs are replaced only when the call succeeds and its result has
					// an entry for this farm.
					if (CheckBusinessResult(businessResultGetOADPhytoUrls) && businessResultGetOADPhytoUrls.Value.ContainsKey(lookupFarm.Id))
					{
						lookupFarm.OADPhytoUrls = businessResultGetOADPhytoUrls.Value[lookupFarm.Id];
					}
					// Refreshed so the consult command picks up the farm's new URLs.
					ConsultOADCommand.Refresh();
				}
			}

			private bool OkToRunOADPhytoDiagnosis(InputOADPhytoValidatingModule module)
			{
				// Mileos is allowed only when the filter's harvest year Id equals the current
				// calendar year; otherwise a message showing that year is displayed and false is
				// returned.
				if(module.OADPhytoKind == OADPhytoKind.Mileos)
                {
                    var yearId = LookupHarvestYearDataProvider.GetEntity(module.DefaultFilter.HarvestYearId).YearId;
                    if (!yearId.Equals(DateTime.Now.Year))
                    {
                        DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DiagnosisOADMileosOnlyAvailableForCurrentHarvestYear", DateTime.Now.Year), MessageBoxButton.OK);
                        return false;
                    }
                }
				return true;
			}
			#endregion METHODS

			#region PROPERTY DESCRIPTION

			/// <summary>
			/// Exposes the PAC data diagnosis command from the property store.
			/// </summary>
			public Lanlavik.Windows.Input.ViewCommand DiagnosisPACDataCommand
			{
				get
				{
					return GetValue(DiagnosisPACDataCommandProperty);
				}
			}

			#endregion PROPERTY DESCRIPTION
		}
}
