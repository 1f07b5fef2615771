/*
 * IEnvironmentPlotInfo exposes, for a selectable entity view of one plot, its id, a surfaces view,
 * a button icon and a list view of specifications. IEnvironmentInfo gives the right types and grid
 * header visibilities for the specification sections, plus the surface as text with its unit.
 * SelectionMode tells individual from grouped selection.
 */
using System;
using Lanlavik.Windows.Data;
using Lanlavik.Rights;
using System.Windows.Media;
using Microsoft.Windows.Controls;

namespace Lanlavik.PV.Core.Parcels.Plot
{

    public interface IEnvironmentPlotInfo : IEntityViewBase, ISelectableObject
    {
		Guid PlotId { get; }       
        InputPlot.PlotSurfacesView PlotSurfaces { get; }        
        ImageSource FertiCeilingButtonIcon { get; }
        global::Lanlavik.Windows.Data.ListView<global::Lanlavik.PV.Core.Parcels.Plot.InputSpecification.PlotSpecificationView> PlotSpecifications { get; }

	}
    

	public enum SelectionMode
	{
		Individual,
		Grouped,
		/// <summary>The objective yield calculator's name of the individual selection (one plot).</summary>
		Single = Individual
	}
  
    public interface IEnvironmentInfo
	{
  		RightType SPERightType { get; }
        RightType SpecificationRightType { get; }
        string SurfaceWithUnit { get; }
        DataGridHeadersVisibility SpecificationHeadersVisibility { get; }
        DataGridHeadersVisibility SpeHeadersVisibility { get; }
    }
}
