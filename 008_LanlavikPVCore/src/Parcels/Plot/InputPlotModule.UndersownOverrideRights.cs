using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Farm;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Contracts;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, Action.IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>
	{
		#region Inputs

		#region Properties

		#region NextGroupBoxOverrideRightType

		/// <summary>
		/// Gets the right of the group box for the override of the following culture choices
		/// </summary>
		[DependOn( "CurrentItems.CurrentItem.PlotCrop.NextCropOverrideRightType" )]
		[DependOn( "NextUndersownCropOverrideRightType" )]
		public RightType NextGroupBoxOverrideRightType
		{
			get
			{
				// Disabled only when both the undersown override and the next-crop override are
				// Disabled; if either one is enabled, the whole group box is enabled, so editing
				// one of them never hides the other.
				if( NextUndersownCropOverrideRightType == RightType.Disabled
				    && CurrentItems.CurrentItem.PlotCrop.NextCropOverrideRightType == RightType.Disabled )
				{
					return RightType.Disabled;
				}

				return RightType.Enabled_Request;
			}
		}

		#endregion

		#region NextUndersownPlotCropOverrideRightType

		/// <summary>
		/// Gets the right of the override of the undersown culture group box for the following season
		/// </summary>
		[DependOn( "CurrentItems.CurrentItem.PlotCrop.MainPlotId" )]
		public RightType NextUndersownPlotCropOverrideRightType
		{
			get
			{
				// If it's not creation right or if there is no undersow following crop (and therefore no plot)
				if( ( !FunctionManagerClientHelper.IsRightTypeCreation( FunctionManager.Instance, "4" ) && ( CurrentNextUndersownPlot == null
				                                                                                            || CurrentNextUndersownPlot.PlotCrop.CropId.IsNullOrEmpty() ) ) ||
				    ( CurrentItems.CurrentItem != null &&
				      CurrentItems.CurrentItem.HasPropertiesViolation( BusinessViolationLevel.HardError ) ) )
				{
					return RightType.Enabled_Read_Only;
				}
				else
				{
					// Reached when the creation right is granted or a next undersown plot with a
					// crop exists, and the current item has no hard-error violation.
					return RightType.Enabled_Request;
				}
			}
		}

		#endregion

		#region NextUndersownPlotOverrideRightType

		/// <summary>
		/// Gets the right of the override of the undersown culture label for the following season
		/// </summary>
		[DependOn( "CurrentNextUndersownPlot.Id" )]
		public RightType NextUndersownPlotOverrideRightType
		{
			get
			{
				if( CurrentNextUndersownPlot != null )
				{
					return RightType.Enabled_Request;
				}
				else
				{
					return RightType.Disabled;
				}
			}
		}

		#endregion

		#region NextUndersownPlotVarietyOverrideRightType

		/// <summary>
		/// Gets the right of the override of the next undersown plot variety
		/// </summary>
		[DependOn( "CurrentItems.CurrentItem.PlotCrop.CropId" )]
		[DependOn( "CurrentNextUndersownPlot.Id" )]
		public RightType NextUndersownPlotVarietyOverrideRightType
		{
			get
			{
				// The list is rebuilt from CurrentPlots on every read; only the first
				// Unique_Next_Undersow plot is inspected, so any duplicates after it have no
				// effect.
				var checkNextUndersownPlotTmp =
					CurrentPlots.Cast<PlotView>()
					            .Where( plot => plot.PlotCrop != null && plot.PlotCrop.PVPlotKind == PVPlotKinds.Unique_Next_Undersow )
					            .ToList();

				if( checkNextUndersownPlotTmp.Any() )
				{
					// Both null and Guid.Empty count as "no crop"; an existing undersown plot
					// without a crop stays visible but read-only.
					return checkNextUndersownPlotTmp.First().PlotCrop.CropId != null &&
					       checkNextUndersownPlotTmp.First().PlotCrop.CropId != Guid.Empty
						       ? RightType.Enabled_Request
						       : RightType.Enabled_Read_Only;
				}

				return RightType.Disabled;
			}
		}

		#endregion

		#region NextUndersownCropOverrideRightType

		/// <summary>
		/// Gets the right of the following intermediate crop groupbox for the current season
		/// </summary>
		[DependOn( "CurrentNextUndersownPlot.Id" )]
		[DependOn( "CurrentItems.CurrentItem.PlotDescription.Name" )]
		[DependOn( "CurrentItems.CurrentItem.PlotCrop.AttachmentKind" )]
		public RightType NextUndersownCropOverrideRightType
		{
			get
			{
				ListView<PlotView> undersownCrop = CurrentItems;
				// The null-conditional chain makes a missing current item or PlotCrop fall through
				// to the checks below instead of throwing; only NotInLastTechnicalYear forces
				// Disabled here.
				if( undersownCrop?.CurrentItem?.PlotCrop?.AttachmentKind is AttachmentKind.NotInLastTechnicalYear )
				{
					return RightType.Disabled;
				}

				// Unlike the other undersown lookups, only owned plots count here, so a non-owned
				// next undersown plot does not enable the group box by itself.
				bool checkPlots = CurrentPlots.Cast<PlotView>()
				                              .Where( plot => plot.IsOwned && plot.PlotCrop != null
				                                                           && plot.PlotCrop.PVPlotKind == PVPlotKinds.Unique_Next_Undersow )
				                              .ToList()
				                              .Any();
				// IsUndersownCropsManaged is compared with 1, so any other value, not only 0,
				// counts as not managed.
				if( checkPlots
				    || PlotSettings.IsUndersownCropsManaged == 1 )
				{
					// An item still being added, and not yet being modified, only shows the group
					// box read-only, so that the undersown crop is not edited before the main plot
					// exists.
					if( CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IsAdding && !CurrentItems.CurrentItem.IsModifying )
					{
						return RightType.Enabled_Read_Only;
					}
					else
					{
						return RightType.Enabled_Request;
					}
				}
				else
				{
					return RightType.Disabled;
				}
			}
		}

		#endregion

		#region PreviousUndersownPlotOverrideRightType

		/// <summary>
		/// Gets the right of the override of the previous undersown culture label for the current season
		/// </summary>
		[DependOn( "CurrentPreviousUndersownPlot.Id" )]
		[DependOn( "CurrentItems.CurrentItem.PlotCrop.CropId" )]
		public RightType PreviousUndersownPlotOverrideRightType
		{
			get
			{
				// Same first-match rule as the next-undersown lookups; the plot kind
				// Unique_Previous_Undersow is expected at most once in CurrentPlots.
				List<InputPlot.PlotView> checkPreviousUndersownPlotTmp =
					CurrentPlots.Cast<PlotView>()
					            .Where( plot => plot.PlotCrop != null && plot.PlotCrop.PVPlotKind == PVPlotKinds.Unique_Previous_Undersow )
					            .ToList();

				if( checkPreviousUndersownPlotTmp.Any() )
				{
					//Check if we have a previous undersowing in the plot
					if( !checkPreviousUndersownPlotTmp.First().PlotCrop.CropId.IsNullOrEmpty() )
					{
						return RightType.Enabled_Request;
					}
					else
					{
						return RightType.Enabled_Read_Only;
					}
				}

				return RightType.Disabled;
			}
		}

		#endregion

		#region PreviousUndersownPlotSowingDateOverrideRightType

		/// <summary>
		/// Gets the right of the override of the previous undersown plot sowing date
		/// </summary>
		[DependOn( "CurrentPreviousUndersownPlot.Id" )]
		[DependOn( "CurrentItems.CurrentItem.PlotCrop.CropId" )]
		[DependOn( "CurrentItems.CurrentItem.PlotCrop.IsSowingDateLocked" )]
		public RightType PreviousUndersownPlotSowingDateOverrideRightType
		{
			get
			{
				var checkPreviousUndersownPlotTmp =
					CurrentPlots.Cast<PlotView>()
					            .Where( plot => plot.PlotCrop != null && plot.PlotCrop.PVPlotKind == PVPlotKinds.Unique_Previous_Undersow )
					            .ToList();

				if( checkPreviousUndersownPlotTmp.Any() )
				{
					// Editable only when the sowing date is not locked (IsSowingDateLocked == 0)
					// and a crop is set; any other lock value, or a missing crop, gives read-only.
					return checkPreviousUndersownPlotTmp.First().PlotCrop.IsSowingDateLocked == 0 &&
					       !checkPreviousUndersownPlotTmp.First().PlotCrop.CropId.IsNullOrEmpty()
						       ? RightType.Enabled_Request
						       : RightType.Enabled_Read_Only;
				}

				return RightType.Disabled;
			}
		}

		#endregion

		#region PreviousUndersownPlotVarietyOverrideRightType

		/// <summary>
		/// Gets the right of the override of the the previous undersown plot variety
		/// </summary>
		[DependOn( "CurrentPreviousUndersownPlot.Id" )]
		[DependOn( "CurrentItems.CurrentItem.PlotCrop.CropId" )]
		public RightType PreviousUndersownPlotVarietyOverrideRightType
		{
			get
			{
				var checkPreviousUndersownPlotTmp =
					CurrentPlots.Cast<PlotView>()
					            .Where( plot => plot.PlotCrop != null && plot.PlotCrop.PVPlotKind == PVPlotKinds.Unique_Previous_Undersow )
					            .ToList();

				if( checkPreviousUndersownPlotTmp.Any() )
				{
					// Null and Guid.Empty are both treated as no crop, in the same way as
					// IsNullOrEmpty in the label check above.
					return checkPreviousUndersownPlotTmp.First().PlotCrop.CropId != null &&
					       checkPreviousUndersownPlotTmp.First().PlotCrop.CropId != Guid.Empty
						       ? RightType.Enabled_Request
						       : RightType.Enabled_Read_Only;
				}

				return RightType.Disabled;
			}
		}

		#endregion

		#region PVPlotKindOverrideRightType

		/// <summary>
		/// Gets the PVPlotKind right type
		/// </summary>
		public RightType PVPlotKindOverrideRightType
		{
			get
			{
				// Both flags must be exactly 0 to disable; any other value for either flag enables
				// choosing the plot kind.
				if( PlotSettings.IsSecondaryCropsManaged == 0 && PlotSettings.IsUndersownCropsManaged == 0 )
				{
					return RightType.Disabled;
				}
				else
				{
					return RightType.Enabled_Request;
				}
			}
		}

		#endregion

		#region DeleteSecondaryPlotRightType

		/// <summary>
		/// Gets or sets the delete secondary plot right type
		/// </summary>
		public RightType DeleteSecondaryPlotRightType
		{
			get { return GetValue( DeleteSecondaryPlotRightTypeProperty ); }
			set { SetValue( DeleteSecondaryPlotRightTypeProperty, value ); }
		}

		#endregion

		#region AddPreviousUndersownPlotRightType

		/// <summary>
		/// Gets or sets the add previous undersown plot right type
		/// </summary>
		public RightType AddPreviousUndersownPlotRightType
		{
			get { return GetValue( AddPreviousUndersownPlotRightTypeProperty ); }
			set { SetValue( AddPreviousUndersownPlotRightTypeProperty, value ); }
		}

		#endregion

		#region AddPreviousUndersownPlotVisibility

		/// <summary>
		/// Gets the add previous undersown plot visibility
		/// </summary>
		[DependOn( "AddPreviousUndersownPlotRightType" )]
		public Visibility AddPreviousUndersownPlotVisibility
		{
			get
			{
				switch( AddPreviousUndersownPlotRightType )
				{
					case RightType.Disabled:
						// Only Disabled hides the button; read-only, request and any unknown right
						// type leave it visible.
						return Visibility.Collapsed;
					case RightType.Enabled_Read_Only:
						return Visibility.Visible;
					case RightType.Enabled_Request:
						return Visibility.Visible;
					default:
						return Visibility.Visible;
				}
			}
		}

		#endregion

		#region DestructionDateOverrideRightType

		/// <summary>
		/// Gets the destruction date override right type
		/// </summary>
		[DependOn( "CurrentItems.CurrentItem.PlotCrop.CropId" )]
		public RightType DestructionDateOverrideRightType
		{
			get
			{
				// we check if we are creating a perennial culture
				PlotView currentMainPlot                       = null;
				// The lookup uses _currentMainPlotId against CurrentItems, not CurrentPlots. If no
				// item has that id, the right falls back to Disabled.
				List<InputPlot.PlotView> currentMainPlotTmpItr = CurrentItems.Where( plot => plot.Id == _currentMainPlotId )
				                                                             .ToList();
				if( currentMainPlotTmpItr.Any() )
				{
					currentMainPlot = currentMainPlotTmpItr.First();
				}

				if( currentMainPlot != null )
				{
					int? isCropPerennial = currentMainPlot.PlotCrop.IsCropPerennial;

					// The nullable int must equal 1; null or any other value keeps the destruction
					// date disabled, so it is only offered for perennial crops.
					if( isCropPerennial == 1 )
					{
						return RightType.Enabled_Request;
					}
				}

				return RightType.Disabled;
			}
		}

		#endregion

		#region SpecificationNamesRightType

		/// <summary>
		/// Gets the specification names right type
		/// </summary>
		public RightType SpecificationNamesRightType
		{
			get
			{
				Function specificationNamerFunction = FunctionManager.Instance.GetFunction( "223" );
				// Function "223" missing and function "223" disabled are handled the same way: no
				// specification names. Otherwise they are shown read-only.
				if( specificationNamerFunction != null && specificationNamerFunction.RightType != RightType.Disabled )
				{
					return RightType.Enabled_Read_Only;
				}

				return RightType.Disabled;
			}
		}

		#endregion

		#region SpecificationRightType

		/// <summary>The column headers of the specifications grid: shown while the specifications may be seen.</summary>
		public Microsoft.Windows.Controls.DataGridHeadersVisibility SpecificationHeadersVisibility
			=> SpecificationRightType == RightType.None ? Microsoft.Windows.Controls.DataGridHeadersVisibility.None : Microsoft.Windows.Controls.DataGridHeadersVisibility.Column;

		/// <summary>The column headers of the spreading plans (SPE) grid: shown while the SPE may be seen.</summary>
		public Microsoft.Windows.Controls.DataGridHeadersVisibility SpeHeadersVisibility
			=> SPERightType == RightType.None ? Microsoft.Windows.Controls.DataGridHeadersVisibility.None : Microsoft.Windows.Controls.DataGridHeadersVisibility.Column;

		/// <summary>
		/// Gets the specification right type
		/// </summary>
		[DependOn( "CurrentItems.CurrentPosition" )]
		public RightType SpecificationRightType
		{
			get
			{
				// If function 223 is accessible specification element else fallback 
				Function specificationNamerFunction = FunctionManager.Instance.GetFunction( "223" );
				// Specifications are editable only for Main and Secondary plots; undersown kinds
				// and a missing current item or PlotCrop give Disabled even when "223" is granted.
				if( specificationNamerFunction != null &&
				    specificationNamerFunction.RightType != RightType.Disabled )
				{
					if( CurrentItems != null && CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.PlotCrop != null )
					{
						if( CurrentItems.CurrentItem.PlotCrop.PVPlotKind == PVPlotKinds.Main ||
						    CurrentItems.CurrentItem.PlotCrop.PVPlotKind == PVPlotKinds.Secondary )
						{
							return RightType.Enabled_Request;
						}
					}
					// Else, disable the input
					return RightType.Disabled;
				}

				return RightType.Disabled;
			}
		}

		#endregion

		#region SpecificationInformationRightType

		/// <summary>
		/// Gets the specification information groupe box right type
		/// </summary>
		[DependOn( "CurrentItems.CurrentItem.PlotSpecifications[AnyItems].SpecificationId" )]
		[DependOn( "CurrentItems[AnyItems].IsSelected" )]
		[DependOn( "CurrentItems.CurrentItem.IsAdded" )]
		public RightType SpecificationInformationRightType
		{
			get
			{
				// In Merge Mode, the element should be disabled
				// when we add an element or if many elements are selected
				if( _isInMergeMode ||
				    ( CurrentItems.CurrentItem != null &&
				      ( CurrentItems.CurrentItem.IsAdding ||
				        CurrentItems.CurrentItem.IsAdded ) ) )
				{
					return RightType.Enabled_Read_Only;
				}
				if( CurrentItems != null &&
				    CurrentItems.SelectedItems != null &&
				    CurrentItems.SelectedItems.Count > 1 )
				{
					return RightType.Enabled_Read_Only;
				}

				// SpecificationRightType is passed in, so this property also depends on function
				// "223" and on the plot kind.
				return EnvironmentUIHelper.GetSpecificationInformationRightType<Common.Parcels.Plot.Plot, PlotView>( CurrentItems, SpecificationRightType );
			}
		}

		#endregion

		#region GrazedByDairyCowsRightType

		/// <summary>
		/// Gets the grazed by dairy cows  right type
		/// </summary>
		public RightType GrazedByDairyCowsRightType
		{
			get
			{
				// GetFunction("10486") is dereferenced without a null check, unlike the other
				// function lookups, so this code requires that function to be registered.
				if( FunctionManager.Instance.GetFunction( "10486" ).RightType == RightType.Disabled )
				{
					return RightType.Disabled;
				}

				if( !PlotSettings.IsDairyCowsGrazingPressureManaged )
				{
					return RightType.Disabled;
				}

				return RightType.Enabled_Request;
			}
		}

		#endregion

		#region FertiMethodRightType

		/// <summary>
		/// Gets the ferti method right type
		/// </summary>
		public static RightType FertiMethodRightType
		{
			get
			{
				// The France-specific right is checked first; without it the ferti method is
				// hidden whatever right "129" grants.
				if( FranceSpecificRightType == RightType.Disabled )
				{
					return RightType.Disabled;
				}

				Function sendExpertFunction = FunctionManager.Instance.GetFunction( "129" );
				// Only Enabled_Request on "129" shows the method, and even then it is shown
				// read-only; Enabled_Read_Only on "129" hides it.
				if( sendExpertFunction != null && sendExpertFunction.RightType == RightType.Enabled_Request )
				{
					return RightType.Enabled_Read_Only;
				}

				return RightType.Disabled;
			}
		}

		#endregion

		#region FranceSpecificRightType

		/// <summary>
		/// Gets the France Specific right type
		/// </summary>
		public static RightType FranceSpecificRightType
		{
			get
			{
				// The result is at most read-only; this right only gates visibility of
				// France-specific fields.
				Function franceSpecificFunction = FunctionManager.Instance.GetFunction( "241" );
				if( franceSpecificFunction != null && franceSpecificFunction.RightType != RightType.Disabled )
				{
					return RightType.Enabled_Read_Only;
				}

				return RightType.Disabled;
			}
		}

		#endregion

		#endregion

		#endregion

		#region Properties

		#region CurrentPlots

		/// <summary>
		/// Gets or sets the current parcels deffered query on Current Plants.
		/// </summary>
		public ExtendedListCollectionView CurrentPlots
		{
			get { return GetValue( CurrentPlotsProperty ); }
			set { SetValue( CurrentPlotsProperty, value ); }
		}

		#endregion

		#region CurrentMainAndSecondaryPlots

		/// <summary>
		/// Gets or sets the current parcels deffered query on Current Main and Secondary Plants.
		/// </summary>
		public ExtendedListCollectionView CurrentMainAndSecondaryPlots
		{
			get { return GetValue( CurrentMainAndSecondaryPlotsProperty ); }
			set { SetValue( CurrentMainAndSecondaryPlotsProperty, value ); }
		}

		#endregion

		#region CurrentPVPlotKind 

		/// <summary>
		/// Gets or sets the current PV Plot kind
		/// </summary>
		public PVPlotKinds CurrentPVPlotKind { get; set; }

		#endregion

		#region Main

		/// <summary>
		/// Gets the Main Plot currently selected in the grid
		/// </summary>
		[DependOn( "CurrentItems.CurrentItem.PlotCrop.MainPlotId" )]
		public InputPlot.PlotView CurrentMainPlot
		{
			get
			{
				PlotView mainPlot = null;

				// The CurrentItem check only gates the search; the returned plot is the first Main
				// plot, whatever row is selected.
				if( CurrentPlots.Count > 0 && CurrentPlots.CurrentItem != null )
				{
					mainPlot = ( from PlotView plot in CurrentPlots
					             where plot.PlotCrop.PVPlotKind == PVPlotKinds.Main
					             select plot ).FirstOrDefault();
				}

				return mainPlot;
			}
		}

		#endregion

		#region MainOrSecondary

		/// <summary>
		/// Gets the main or secondary plot currently selected in the grid
		/// </summary>
		[DependOn("CurrentItems.CurrentItem.PlotCrop.MainPlotId")]
		public InputPlot.PlotView CurrentMainOrSecondaryPlot
		{
			get
			{
				List<InputPlot.PlotView> dtTableMainOrSecondaryPlot = null;
				if( CurrentPlots.Count > 0 && CurrentPlots.CurrentItem != null )
				{
					// A selected Secondary plot is returned itself; any other selection, undersown
					// kinds included, falls back to the first Main plot.
					if( ( CurrentPlots.CurrentItem as InputPlot.PlotView ).PlotCrop != null &&
					    ( CurrentPlots.CurrentItem as InputPlot.PlotView ).PlotCrop.PVPlotKind == PVPlotKinds.Secondary )
					{
						dtTableMainOrSecondaryPlot =
							( from InputPlot.PlotView plot in CurrentPlots
							  where plot.Id == ( CurrentPlots.CurrentItem as InputPlot.PlotView ).Id
							  select plot ).ToList();
					}
					else
					{
						// This query reads plot.PlotCrop without a null check, unlike the
						// Secondary branch above, so every plot in CurrentPlots must have a
						// PlotCrop here.
						dtTableMainOrSecondaryPlot = ( from InputPlot.PlotView plot in CurrentPlots
						                               where plot.PlotCrop.PVPlotKind == PVPlotKinds.Main
						                               select plot ).ToList();
					}

					if( dtTableMainOrSecondaryPlot.Any() )
					{
						// The getter also refreshes the cached _currentMainOrSecondaryPlot field,
						// so that field is only current after this property has been read.
						_currentMainOrSecondaryPlot = dtTableMainOrSecondaryPlot.First();
					}
					else
					{
						_currentMainOrSecondaryPlot = null;
					}
				}
				else
				{
					_currentMainOrSecondaryPlot = null;
				}

				return _currentMainOrSecondaryPlot;
			}
		}

		#endregion

		#region PreviousUndersown

		/// <summary>
		/// Gets the previous undersown plot
		/// </summary>
		[DependOn("CurrentItems.CurrentItem.PlotCrop.MainPlotId")]
		public InputPlot.PlotView CurrentPreviousUndersownPlot
		{
			get
			{
				List<InputPlot.PlotView> dtTablePreviousUndersownPlot = null;
				// Unlike the main-plot getters, this one does not require a current item; a
				// previous undersown plot is found even with nothing selected.
				if( CurrentPlots.Count > 0 )
				{
					dtTablePreviousUndersownPlot = ( from InputPlot.PlotView plot in CurrentPlots
					                                 where plot.PlotCrop != null
					                                       && plot.PlotCrop.PVPlotKind == PVPlotKinds.Unique_Previous_Undersow
					                                 select plot ).ToList();

					if( dtTablePreviousUndersownPlot.Any() )
					{
						// The getter also overwrites the cached _currentPreviousUndersownPlot
						// field; it is reset to null whenever there are no plots or no plot of
						// that kind.
						_currentPreviousUndersownPlot = dtTablePreviousUndersownPlot.First();
					}
					else
					{
						_currentPreviousUndersownPlot = null;
					}
				}
				else
				{
					_currentPreviousUndersownPlot = null;
				}

				return _currentPreviousUndersownPlot;
			}
		}

		#endregion

		#endregion
	}
}
