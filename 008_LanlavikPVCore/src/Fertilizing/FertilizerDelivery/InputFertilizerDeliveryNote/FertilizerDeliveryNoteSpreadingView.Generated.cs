/*
 * Declares the data half of the spreading-line view over the FertilizerDeliveryNoteSpreading
 * entity: a shared instance description for the view's lifecycle, one static value description per
 * entity field, and a typed property for each that reads and writes through the base GetValue and
 * SetValue with its description. The descriptions are static, so every line shares them, and the
 * other half of this partial class attaches its Changed and Initialized handlers to them once. As
 * a result, a write through several of these setters sets off recalculation of dose, quantity,
 * surface kind or the parent note's total. The two main ids are plain Guid values; plot, crop and
 * surface-kind ids, date, surface and quantity are nullable.
 */
namespace Lanlavik.PV.Core.Fertilizing.FertilizerDelivery.InputFertilizerDeliveryNote
{
    using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
    using Lanlavik.PV.Core.Parcels.Plot;    // Requis par la représentation
    using System;              // Requis par la représentation
    using Lanlavik.Windows.Data; // Requis par la représentation
    
    /// <summary>
    /// Représente la vue FertilizerDeliveryNoteSpreading
    /// </summary>
    public partial class FertilizerDeliveryNoteSpreadingView : Lanlavik.Windows.Data.EntityViewBase<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading>
    {
        
        #region Propriétés statiques
		
		/// <summary>
		/// Propriété de type 'FertilizerDeliveryNoteSpreadingViewInstance' utilisée pour la gestion du cycle de vie de la vue.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView> FertilizerDeliveryNoteSpreadingViewInstance 
			= new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView>();
		
		/// <summary>
		/// Propriété de type 'Id'
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, System.Guid> IdProperty 
			= new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, System.Guid>("Id");
		
		/// <summary>
		/// Propriété de type 'FertilizerDeliveryNoteId'
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, System.Guid> FertilizerDeliveryNoteIdProperty 
			= new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, System.Guid>("FertilizerDeliveryNoteId");
		
		/// <summary>
		/// Propriété de type 'Date'
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, Nullable<System.DateTime>> DateProperty 
			= new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, Nullable<System.DateTime>>("Date");
		
		/// <summary>
		/// Propriété de type 'PlotId'
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, Nullable<System.Guid>> PlotIdProperty 
			= new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, Nullable<System.Guid>>("PlotId");
		
		/// <summary>
		/// Propriété de type 'CropId'
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, Nullable<System.Guid>> CropIdProperty 
			= new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, Nullable<System.Guid>>("CropId");
		
		/// <summary>
		/// Propriété de type 'SPEKindId'
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, Nullable<System.Guid>> SPEKindIdProperty 
			= new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, Nullable<System.Guid>>("SPEKindId");
		
		/// <summary>
		/// Propriété de type 'ZNTKindId'
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, Nullable<System.Guid>> ZNTKindIdProperty 
			= new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, Nullable<System.Guid>>("ZNTKindId");
		
		/// <summary>
		/// Propriété de type 'WorkedSurface'
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, Nullable<decimal>> WorkedSurfaceProperty 
			= new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, Nullable<decimal>>("WorkedSurface");
		
		/// <summary>
		/// Propriété de type 'Quantity'
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, Nullable<decimal>> QuantityProperty 
			= new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, Nullable<decimal>>("Quantity");
		
		/// <summary>
		/// Propriété de type 'PlotName'
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, string> PlotNameProperty 
			= new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, string>("PlotName");
		
		/// <summary>
		/// Propriété de type 'IsletName'
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, string> IsletNameProperty 
			= new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Fertilizing.FertilizerDelivery.FertilizerDeliveryNoteSpreading, FertilizerDeliveryNoteSpreadingView, string>("IsletName");
		
		#endregion
        
        #region Propriétés
		
		/// <summary>
		/// Récupère ou définit la valeur de la propriété 'Id'.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id
		{
			// Id is a non-nullable Guid, so unlike the plot and surface-kind ids it has no null
			// state to mean "not set"; the view's own logic never reads it.
			get
			{
				return base.GetValue(IdProperty);
            }
			set
			{
				// No handler is attached to IdProperty, so writing the id only stores it and
				// starts no recalculation.
				base.SetValue(IdProperty, value);
            }
		}
		
		/// <summary>
		/// Récupère ou définit la valeur de la propriété 'FertilizerDeliveryNoteId'.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid FertilizerDeliveryNoteId
		{
			// FertilizerDeliveryNoteId is also a non-nullable Guid; the view's logic reaches the
			// owning note through ParentView rather than through this id.
			get
			{
				return base.GetValue(FertilizerDeliveryNoteIdProperty);
            }
			set
			{
				// Nothing in this view reacts to a change of this value, so writing it does not
				// refresh the note's totals.
				base.SetValue(FertilizerDeliveryNoteIdProperty, value);
            }
		}
		
		/// <summary>
		/// Récupère ou définit la valeur de la propriété 'Date'.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<System.DateTime> Date
		{
			// Date is nullable; SpreadingName puts the short date in front of the label only when
			// HasValue is true, and with no date and no plot the label is empty.
			get
			{
				return base.GetValue(DateProperty);
            }
			set
			{
				// Writing the date starts no handler here, but SpreadingName is computed on each
				// read, so the next read shows the new date.
				base.SetValue(DateProperty, value);
            }
		}
		
		/// <summary>
		/// Récupère ou définit la valeur de la propriété 'PlotId'.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<System.Guid> PlotId
		{
			// PlotId drives the plot-name lookup in SpreadingName and, together with
			// SurfaceKindId, the SurfaceKindKey built when a line is initialized; a null or empty
			// Guid skips both.
			get
			{
				return base.GetValue(PlotIdProperty);
            }
			set
			{
				// The key pairing surface kind and plot is built only during initialization, so
				// changing PlotId later does not rebuild SurfaceKindKey by itself.
				base.SetValue(PlotIdProperty, value);
            }
		}
		
		/// <summary>
		/// Récupère ou définit la valeur de la propriété 'CropId'.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<System.Guid> CropId
		{
			get
			{
				return base.GetValue(CropIdProperty);
            }
			set
			{
				base.SetValue(CropIdProperty, value);
            }
		}
		
		/// <summary>
		/// Récupère ou définit la valeur de la propriété 'SPEKindId'.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<System.Guid> SPEKindId
		{
			// SPEKindId is one of two slots for the chosen surface kind; SurfaceKindId returns it
			// whenever it holds a non-empty Guid, ahead of ZNTKindId.
			get
			{
				return base.GetValue(SPEKindIdProperty);
            }
			set
			{
				// SurfaceKindKeyProperty_Changed writes it: the kind's id for spreading or
				// total-plot kinds (clearing ZNTKindId), null for Vergee kinds, and Guid.Empty
				// when the key is cleared.
				base.SetValue(SPEKindIdProperty, value);
            }
		}
		
		/// <summary>
		/// Récupère ou définit la valeur de la propriété 'ZNTKindId'.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<System.Guid> ZNTKindId
		{
			get
			{
				// ZNTKindId counts for SurfaceKindId only when SPEKindId is null or Guid.Empty;
				// both unset gives a null SurfaceKindId.
				return base.GetValue(ZNTKindIdProperty);
            }
			set
			{
				// It is filled for kinds flagged Vergee but not spreading or total plot, and set
				// to Guid.Empty alongside SPEKindId when the surface-kind key is cleared.
				base.SetValue(ZNTKindIdProperty, value);
            }
		}
		
		/// <summary>
		/// Récupère ou définit la valeur de la propriété 'WorkedSurface'.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> WorkedSurface
		{
			get
			{
				// WorkedSurface is nullable; the handlers treat null like zero, since comparisons
				// such as "> 0" are false for a null decimal?.
				return base.GetValue(WorkedSurfaceProperty);
            }
			set
			{
				// A new value reaches WorkedSurfaceProperty_Changed, which, depending on
				// IsSupplyYieldKept, rescales Quantity from Dose or recomputes Dose from Quantity;
				// the surface-kind handler also writes here, setting 0 or the kind's surface.
				base.SetValue(WorkedSurfaceProperty, value);
            }
		}
		
		/// <summary>
		/// Récupère ou définit la valeur de la propriété 'Quantity'.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<decimal> Quantity
		{
			get
			{
				// Quantity is nullable; dose is derived from it only when both it and
				// WorkedSurface are strictly positive, so no division by zero occurs.
				return base.GetValue(QuantityProperty);
            }
			set
			{
				// A changed value reaches QuantityProperty_Changed, which refreshes the parent
				// note's total quantity and, with a positive surface, sets Dose to quantity
				// divided by surface.
				base.SetValue(QuantityProperty, value);
            }
		}
		
		/// <summary>
		/// Récupère ou définit la valeur de la propriété 'PlotName'.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string PlotName
		{
			get
			{
				// PlotName is the fallback label in SpreadingName when PlotId is unset or the plot
				// lookup returns nothing; a blank PlotName then leaves only the date.
				return base.GetValue(PlotNameProperty);
            }
			set
			{
				// Writing PlotName starts no handler; SpreadingName reads it again on each access.
				base.SetValue(PlotNameProperty, value);
            }
		}
		
		/// <summary>
		/// Récupère ou définit la valeur de la propriété 'IsletName'.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string IsletName
		{
			get
			{
				return base.GetValue(IsletNameProperty);
            }
			set
			{
				base.SetValue(IsletNameProperty, value);
            }
		}
		#endregion
		
    }
}
