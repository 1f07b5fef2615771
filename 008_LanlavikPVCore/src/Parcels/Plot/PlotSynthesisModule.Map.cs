using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Tools;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Sheet;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Parcels.Plot.PlotBusinessFilter;
using Lanlavik.PV.Core.Parcels.Plot.Synthesis;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Describes the merged module view model <c>PlotSynthesisModule</c>.
	/// <para>Index in UIModuleDescriptor : <b>43</b></para>
    /// </summary>
	/// <remarks>
	/// Primitive properties in read-write :
	/// <list>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.HasBusinessFilterApplied">HasBusinessFilterApplied</see></term>
	/// <description>Indique si un filtre a ete valide</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.DetailFormatStateByMode">DetailFormatStateByMode</see></term>
	/// <description>Gets or sets Control FormatState by Mode IsEditableModeEnable true/false</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.CurrentTabControlIndex">CurrentTabControlIndex</see></term>
	/// <description>Gets or sets the current tab control index</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.MapMode">MapMode</see></term>
	/// <description>the current displayed mode</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.IsSlaveExpanded">IsSlaveExpanded</see></term>
	/// <description>propriété booléenne stockant l'état (déployée ou pas) de la vue esclave du module.</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.AppendNavigator">AppendNavigator</see></term>
	/// <description>Will allow, when assigned True, to find a given object editor factory. Will display the key of retrieved factory, on which user will be able to click</description>
	/// </item>
	/// </list>
	/// Primitive properties in read-only :
	/// <list>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.BusinessFilterModule">BusinessFilterModule</see></term>
	/// <description>Business Filter Module Base</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.MapKind">MapKind</see></term>
	/// <description>Type de Carte</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.MapEngine">MapEngine</see></term>
	/// <description>Gets the MapEngine</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.PVMapEngine">PVMapEngine</see></term>
	/// <description>Gets the <see cref="PVMapEngine">PVMapEngine</see></description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.ToolManager">ToolManager</see></term>
	/// <description>Gets the tool manager</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.MapToolsBarCollection">MapToolsBarCollection</see></term>
	/// <description>List d'outils composant la Toolbar courante</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.LookupActiveSheet">LookupActiveSheet</see></term>
	/// <description>Feuille active</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.SheetModule">SheetModule</see></term>
	/// <description>Interface du module de gestion des objets</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.IsMapMode">IsMapMode</see></term>
	/// <description>Indique si on est en mode Carte, si non on est en mode Liste.</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.TitleAddId">TitleAddId</see></term>
	/// <description>Titre d'ajout</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.TitleModificationId">TitleModificationId</see></term>
	/// <description>Titre de modification ou de création vu en Map</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.MainModule">MainModule</see></term>
	/// <description>Le main assocé</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.CurrentModule">CurrentModule</see></term>
	/// <description>Le module courant</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.SuppressValidateMap">SuppressValidateMap</see></term>
	/// <description>Suprression de la validation de la carte</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.IsMerging">IsMerging</see></term>
	/// <description>Gets or sets if a merge is in progress</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.IsMainSheetActive">IsMainSheetActive</see></term>
	/// <description>Property to know if we are on the main sheet. Use of this to activate proper context menu buttons</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.Legend">Legend</see></term>
	/// <description>VM for the legend user control</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.AspectDataProvider">AspectDataProvider</see></term>
	/// <description>ObjectProvider rattaché à la carte</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.LookupModuleSheet">LookupModuleSheet</see></term>
	/// <description>Propriété stockant la feuille associée au module. La valeur pour un module UIMapForm est toujours à null</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.SelectItemFromLegendOccurs">SelectItemFromLegendOccurs</see></term>
	/// <description>Will return true if you are in legend item selection mode (when clicking on legend for instance)</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.CanOpenModale">CanOpenModale</see></term>
	/// <description>CanOpenModale</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.CurrentIMapObjectViews">CurrentIMapObjectViews</see></term>
	/// <description>Liste des iMapObjects du sheet courant</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.ImageDataProvider">ImageDataProvider</see></term>
	/// <description>Données samples pour le provider d'image</description>
	/// </item>
	/// </list>
	/// Dependency properties are :
	/// <list>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.CopyToCommand">CopyToCommand</see></term>
	/// <description>ViewCommand CopyTo</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.DeleteCommand">DeleteCommand</see></term>
	/// <description>ViewCommand Delete</description>
	/// </item>
	/// </list>
	/// Calculated properties are :
	/// <list>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.PlotFilter">PlotFilter</see></term>
	/// <description>Plot Filter</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.IsModeMapAllowed">IsModeMapAllowed</see></term>
	/// <description>Get or Set IsModeMapAllowed - !! if false you are forced in ListMode Only</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.DistanceLookupUnit">DistanceLookupUnit</see></term>
	/// <description>Unit for distance</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.DistanceFormat">DistanceFormat</see></term>
	/// <description>Format de la distance</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.SurfaceLookupUnit">SurfaceLookupUnit</see></term>
	/// <description>Unit for surface</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.SurfaceFormat">SurfaceFormat</see></term>
	/// <description>Format de la surface</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.CurrentTheme">CurrentTheme</see></term>
	/// <description>Theme courant</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.CurrentDisplayDataMode">CurrentDisplayDataMode</see></term>
	/// <description>display in edition or read only mode</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.ActivateSoftRender">ActivateSoftRender</see></term>
	/// <description>Pour la carte active le soft rendering</description>
	/// </item>
	/// </list>
	/// Command properties are :
	/// <list>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.CopyToCommandProperty">CopyToCommandProperty</see></term>
	/// <description>This is the definition of <see cref="PlotSynthesisModule.CopyToCommand">CopyToCommand</see> dependency property</description>
	/// </item>
	/// <item>
	/// <term><see cref="PlotSynthesisModule.DeleteCommandProperty">DeleteCommandProperty</see></term>
	/// <description>This is the definition of <see cref="PlotSynthesisModule.DeleteCommand">DeleteCommand</see> dependency property</description>
	/// </item>
	/// </list>
    /// </remarks>
    public partial class PlotSynthesisModule : UIItemModule<Cockpit, CockpitView>, IPVModule, IMapModule, IDistanceProvider, ISurfaceProvider, IBusinessModule
    {
        /// <summary>
        ///  Returned the filter associated to the module
        /// </summary>
        /// <returns>Filter</returns>
        public FilterBase GetBusinessFilter()
        {
            // This returns the same object PlotFilter returns, typed as FilterBase. A caller that
            // changes it changes the CurrentEntity of the linked filter module.
            return this.PlotFilter;
        }
        
        /// <summary>
        /// Gets or sets if a filter is applied to the module
        /// </summary>
        public bool HasBusinessFilterApplied
        {
            // The flag is computed on every read from the linked filter. It is true only while
            // PlotFilter is not empty, and it throws whenever PlotFilter itself throws.
            get { return !this.PlotFilter.IsEmpty(); }
            // The setter accepts and discards the value. Writing true or false has no effect, and
            // the next read still reflects only whether PlotFilter is empty.
            set { }
        }
        
        /// <summary>
        /// Gets or Creates the filter associated to this module
        /// </summary>
        public PlotFilter PlotFilter
        {
            // PlotFilter does not store a filter of its own; it reads and writes CurrentEntity on
            // BusinessFilterModule. The "as" cast yields null when BusinessFilterModule is not a
            // PlotBusinessFilterModule, and dereferencing that null throws NullReferenceException
            // rather than an InvalidCastException. Both the getter and the setter depend on this
            // cast, so anything that reads PlotFilter (GetBusinessFilter,
            // HasBusinessFilterApplied) fails in the same way when the linked module is of another
            // type.
            get { return (BusinessFilterModule as PlotBusinessFilterModule).CurrentEntity; }
            // Assigning here replaces the CurrentEntity of the linked filter module. Any other
            // reader of that module therefore sees the new filter too, because this class keeps no
            // separate copy.
            set { (BusinessFilterModule as PlotBusinessFilterModule).CurrentEntity = value; }
        }
        
        /// <summary>
        /// Get or Set IsModeMapAllowed - !! if false you are forced in ListMode Only
        /// </summary>
        public bool IsModeMapAllowed
        {
            // The getter always returns false, so this module always reports list mode only.
            // Callers can read the value safely, but assigning it throws.
            get { return false; }
            // The value is fixed at false. The setter throws instead of silently ignoring the
            // assignment, which differs from the HasBusinessFilterApplied setter.
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets or Sets the Module selection. This method is invoked by the <see cref="Session"/>.
        /// </summary>
        public void InitSelection()
        {
            // Selection is not supported in this module, so calling InitSelection always throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Model on which the code runs
        /// </summary>
        EditableAdapterBase IPVModule.CurrentItem
        {
            // This is an explicit implementation of IPVModule. It can only be reached through an
            // IPVModule reference, and there it always throws.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets or sets Control FormatState by Mode IsEditableModeEnable true/false
        /// </summary>
        public Dictionary<string, DisplayDataControlFormatState> DetailFormatStateByMode
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets or sets the current tab control index
        /// </summary>
        public int CurrentTabControlIndex
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Concept recherché
        /// </summary>
        public Concept SearchConcept
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
 
        /// <summary>
        /// Manage the MapModeFilterModule
        /// </summary>
        public MapModeFilterModule MapModeFilterModule
        {
            get { throw new NotSupportedException(); }
        }
		
        /// <summary>
        /// Gets the value of the 'CopyTo' command
        /// </summary>
        public ViewCommand CopyToCommand
        {
            // The command is read from the CopyToCommandProperty dependency property through
            // GetValue. It is not created here, so its value comes from wherever that property is
            // registered and set.
            get { return GetValue(CopyToCommandProperty); }
        }
        
        /// <summary>
        /// 'CopyTo' command Execute
        /// </summary> 
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "VariableName-Naming", Justification = "Description of the parameters names.")]
        private static void CopyToCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PlotSynthesisModule> e)
        {
			// Execute only marks the event handled and performs no copy. Setting Handled stops the
			// command from being passed on to any other handler, so triggering CopyTo from this
			// module has no visible effect.
			e.Handled = true;
		}
        
        /// <summary>
        /// 'CopyTo' command CanExecute switch
        /// </summary> 
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "VariableName-Naming", Justification = "Description of the parameters names.")]
        private static void CopyToCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PlotSynthesisModule> e)
        {
            // CanExecute is always true, so a bound control stays enabled even though Execute does
            // nothing beyond setting Handled.
            e.CanExecute = true;
        }
        /// <summary>
		/// Returned entity associated MapKind
		/// </summary>
        public MapKind MapKind
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// the current displayed mode
        /// </summary>
        public MapMode MapMode
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the MapEngine
        /// </summary>
        public MapEngine MapEngine { 
            get{ throw new NotSupportedException(); } 
        }

        /// <summary>
        /// Gets the <see cref="PVMapEngine"/>
        /// </summary>
        public PVMapEngine PVMapEngine { 
            get{ throw new NotSupportedException(); } 
        }

        /// <summary>
        /// Gets the tool manager
        /// </summary>
        public ToolManager ToolManager 
        { 
            get{ throw new NotSupportedException(); } 
        }

        /// <summary>
        /// List d'outils composant la Toolbar courante
        /// </summary>
        public HashSet<MapToolKind> MapToolsBarCollection
        {
            get{ throw new NotSupportedException(); } 
        }

        /// <summary>
        ///  Try to cancel the last map action if possible. Does nothing if impossible.
        /// </summary>
        public static void CancelTool()
        {
			// This static method always throws, so it does not meet the "does nothing if
			// impossible" promise in its summary.
			throw new NotSupportedException();
		}

        /// <summary>
        /// Indique si l'outil courant peu être valandé 
        /// </summary>
        /// <returns>True if current tool can be validated</returns>
        public static bool CanValidateActiveTool()
        {
            // This static method always throws. It never returns a value.
            throw new NotSupportedException();
        }
        /// <summary>
        /// Indicate if
        /// </summary>
        /// <returns>True if the coming from command is "ToolManagerCommand", false in other cases</returns>
        public static bool CancelLastCommandCanExecute()
        {
            // This static method always throws. It never returns true or false.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Cancel last command
        /// </summary>
        public static void CancelLastCommandExecute()
        {
            // This static method always throws NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Feuille active
        /// </summary>
        public LookupSheet LookupActiveSheet 
        {
            get{ throw new NotSupportedException(); } 
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Interface du module de gestion des objets
        /// </summary>
        public SheetManagerModule SheetModule
        {
            get{ throw new NotSupportedException(); } 
        }

        /// <summary>
        /// Indique si on est en mode Carte, si non on est en mode Liste.
        /// </summary>
        public bool IsMapMode
        {
            // The getter always returns false, in keeping with IsModeMapAllowed being false.
            // Reading is safe, but any attempt to switch into map mode throws
            // NotSupportedException.
            get{ return false; } 
            set{ throw new NotSupportedException(); } 
        }

        /// <summary>
        /// Titre d'ajout
        /// </summary>
        public string TitleAddId
        {
            get{ throw new NotSupportedException(); } 
        }

        /// <summary>
        /// Titre de modification ou de création vu en Map
        /// </summary>
        public string TitleModificationId
        {
            get{ throw new NotSupportedException(); } 
        }

        /// <summary>
        /// Le main assocé
        /// </summary>
        public IMapModule MainModule
        {
            get{ throw new NotSupportedException(); } 
        }

        /// <summary>
        /// Le module courant
        /// </summary>
        public IMapModule CurrentModule
        {
            get{ throw new NotSupportedException(); } 
        }

        /// <summary>
        /// Suprression de la validation de la carte
        /// </summary>
        public bool SuppressValidateMap
        {
            get{ throw new NotSupportedException(); } 
            set{ throw new NotSupportedException(); } 
        }

        /// <summary>
        /// Gets or sets if a merge is in progress
        /// </summary>
        public bool IsMerging
        {
            get{ throw new NotSupportedException(); } 
            set{ throw new NotSupportedException(); }
        }

        /// <summary>
        /// Property to know if we are on the main sheet. Use of this to activate proper context menu buttons
        /// </summary>
        public bool IsMainSheetActive
        {
            get{ throw new NotSupportedException(); } 
        }

        /// <summary>
        /// VM for the legend user control
        /// </summary>
        public Legends Legend
        {
            get{ throw new NotSupportedException(); } 
        }

        /// <summary>
        /// ObjectProvider rattaché à la carte
        /// </summary>
        public AspectDataProvider AspectDataProvider
        {
            get{ throw new NotSupportedException(); } 
        }

        /// <summary>
        /// Propriété stockant la feuille associée au module. La valeur pour un module UIMapForm est toujours à null
        /// </summary>
        public LookupSheet LookupModuleSheet {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        
        /// <summary>
        /// Will return true if you are in legend item selection mode (when clicking on legend for instance)
        /// </summary>
        public bool SelectItemFromLegendOccurs
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// CanOpenModale
        /// </summary>
        public bool CanOpenModale 
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Liste des iMapObjects du sheet courant
        /// </summary>
        public IEnumerable<IMapObjectView> CurrentIMapObjectViews 
        {
            get
            {
                throw new NotSupportedException();
            }
        }
		
        /// <summary>
        /// Gets the value of the 'Delete' command
        /// </summary>
        public ViewCommand DeleteCommand
        {
            // The command is read from the DeleteCommandProperty dependency property through
            // GetValue. It is not created here.
            get { return GetValue(DeleteCommandProperty); }
        }
        
        /// <summary>
        /// 'Delete' command Execute
        /// </summary> 
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "VariableName-Naming", Justification = "Description of the parameters names.")]
        private static void DeleteCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<PlotSynthesisModule> e)
        {
			// Execute only marks the event handled and deletes nothing. Setting Handled keeps the
			// Delete command from reaching any other handler.
			e.Handled = true;
		}
        
        /// <summary>
        /// 'Delete' command CanExecute switch
        /// </summary> 
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "VariableName-Naming", Justification = "Description of the parameters names.")]
        private static void DeleteCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<PlotSynthesisModule> e)
        {
            // CanExecute is always true, so a bound Delete button is always enabled while
            // executing it has no effect on the data.
            e.CanExecute = true;
        }

        /// <summary>
        /// Propriété booléenne stockant l'état (déployée ou pas) de la vue esclave du module.
        /// </summary>
        public bool IsSlaveExpanded
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Unit for distance
        /// </summary>
        public LookupUnit DistanceLookupUnit 
        { 
            // Reading the distance unit always throws. Any IDistanceProvider consumer that reads
            // this member will fail at runtime.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Format de la distance
        /// </summary>
        public string DistanceFormat 
        { 
            // Reading the distance format always throws, even though the class implements
            // IDistanceProvider.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Unit for surface
        /// </summary>
        public LookupUnit SurfaceLookupUnit 
        { 
            // Reading the surface unit always throws, even though the class implements
            // ISurfaceProvider.
            get { throw new NotSupportedException(); }
        }
        
        /// <summary>
        /// Format de la surface
        /// </summary>
        public string SurfaceFormat 
        { 
            // Reading the surface format always throws NotSupportedException.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets or sets the AppendNavigator.
		/// Will allow, when assigned True, to find a given object editor factory. Will display the key of retrieved factory, 
		/// on which user will be able to click.
        /// </summary>
        public bool AppendNavigator
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Theme courant
        /// </summary>
        public LookupTheme CurrentTheme
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Data Mode for this form. Read or Edit?
        /// </summary>
        public DisplayDataMode CurrentDisplayDataMode
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }
        
        /// <summary>
        /// Données samples pour le provider d'image
        /// </summary>
        public ImageDataProvider ImageDataProvider
        {
            get { throw new NotSupportedException(); } 
        }
  
        /// <summary>
        /// Pour la carte active le soft rendering
        /// </summary>
        public static bool ActivateSoftRender
        {
            get
            {
                // This static getter always throws, so no code path can read a soft-render setting
                // from this type.
                throw new NotSupportedException();
            }
        }

        #region Not supported methods
        /// <summary>
        /// Gets the filter used to load the map
        /// </summary>
        public FilterBase GetBusinessFilterForMapLoading(Guid sheetId, SheetBusinessKindKind sheetbusinessKindKind, Lanlavik.PV.Common.Right.RightLinkLevel rightLinkLevel, DataSourceFormat? dataSourceFormat)
        {
            // No map is loaded through this module, so this always throws regardless of the sheet,
            // right level or data source format passed in.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Closed throws, so any close notification sent to this module ends in
        /// NotSupportedException.
        /// </summary>
        public void Closed()
        {
            // Closed always throws. The caller has to handle NotSupportedException when closing
            // this module.
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Returns the command for map object edition based on its
        /// </summary>
        /// <param name="objectKind">objet kind</param>
        /// <returns>A ViewCommand</returns>
        public ViewCommand GetAddCommand(ObjectKind objectKind)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Moves the current item to the linked entity
        /// </summary>
        /// <param name="key">the linked entity</param>
        public void Localize(EntityKey key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Associe une trace à l'objet courant
        /// </summary>
        /// <param name="key">La trace</param>
        public void AssociateTrace(EntityKey key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Try to separate all traces of the object
        /// </summary>
        public void SeparateTrace()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Create entity from trace
        /// </summary>
        public void CreateObjectFromTrace()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// No map sidebar format exists for this module, so this always throws.
        /// </summary>
        public SidebarControlFormatState MapSidebarControlFormat()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// No text sidebar format exists for this module, so this always throws.
        /// </summary>
        public SidebarControlFormatState TextSidebarControlFormat()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Called on SheetManagerModule LoadSheets, Rules changed etc...
        /// </summary>
        public void LoadFormatState()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sets the map engine
        /// </summary>
        public void SetMapEngine(PVMapEngine mapEngine)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Open the modale for copying items to another destination
        /// </summary>
        public void OpenCopyToModale()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Update Data with pending input and refresh.
        /// </summary>
        /// <param name="defaultFilter">SheetManagerModule default filter -> Today/Next 30 days</param>
        /// <param name="sheets">sheets used to refresh</param>
        /// <param name="refreshModule">force the refresh of the module (associated sheet) or only the map</param>
        /// <param name="resetMapPosition">force the reset of map position</param>
        /// <param name="resetSelection">force the reset of selection (true for new filter/ criteria search)</param>
        public void RefreshData(DefaultFilterSettings defaultFilter, List<LookupSheet> sheets, bool refreshModule, bool resetMapPosition, bool resetSelection)
        {
            // Every argument, including the sheets list, is ignored because the method always
            // throws before reading any of them.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Refresh legend
        /// </summary>
        public void RefreshLegend()
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Calcul rapide de la legende dans le LayoutControl courant à la demande
        /// </summary>
        public void ComputeLegend()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Appelé quand la variable sélectionnée dans le panneau de sélection de variables est changée.
        /// </summary>
        public void ThemeVariableChanged()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Appel quand l'action a été modifiée dans le panneau de sélection de variables est changée.
        /// </summary>
        public void AspectUpdated()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Validate the selection being done in cancelable form
        /// </summary>
        public void ValidateCancelableSelection()
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Useful to take into consideration the current tool when we leave the module. But no message box should be displayed.
        /// </summary>
        public void WasCurrentModule()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Something to do when the module becomes current
        /// </summary>
        public void BecomeCurrentModule()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Moves the current tool to the specified map object view 
        /// </summary>
        /// <param name="view">cible</param>
        /// <returns>true if move occurs (regardless of it its successful)</returns>
        public bool MoveCurrentTo(IMapObjectView view)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Moves current item with mapObjectId
        /// </summary>
        /// <param name="mapObjectId">unique mapObjectId</param>
        /// <returns>true if move is successful; otherwise, false</returns>        
        public bool MoveCurrentToMapObjectId(Guid mapObjectId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This always throws for any position value, including negative and out-of-range values.
        /// </summary>
        public bool MoveCurrentToPosition(int pos)
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Creates an object of type PlotSynthesisModule
        /// </summary>
        /// <param name="sheetId">Feuille d'objet sur lequel l'objet sera crée</param>
        /// <param name="mapObjectIds">les id de mapObject reconnu par le serveur</param>
        public void MapObjectCreated(Guid sheetId, List<Guid> mapObjectIds)
        {
            // The sheetId and mapObjectIds arguments are never read; the method always throws.
            throw new NotSupportedException();
        }
            
        /// <summary>
        /// Apply Map Object modifications
        /// </summary>
        /// <param name="modifiedMapObjectIds">modifies geometries</param>
        /// <param name="updateInputMode">mise à jour des items</param>
        public void ApplyMapObjectModifications(List<Guid> modifiedMapObjectIds, UpdateInputMode updateInputMode)
        {
            // The list of modified ids and the update mode are never read; the method always
            // throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Indicate if the module can execute a tool.
        /// </summary>
        /// <param name="tool">Tool to execute</param>
        /// <returns>True if the tool can be executed, false in other cases</returns>
        public bool CanExecuteTool(MapToolKind tool)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Indicate if the module can validate a tool.
        /// </summary>
        /// <returns>True if the tool can be validated, false in other cases</returns>
        public bool CanValidateTool()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Executes a tool
        /// </summary>
        /// <param name="param">parameter given to the tool. For now, only the point selection tool uses this parameter</param>
        public void ExecuteTool(MapToolKind tool, object param)
        {
            // This always throws for every tool and parameter value.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Validate the tool passed in parameter
        /// </summary>
        public void ValidateTool()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Cancels the tool passed in parameter
        /// </summary>
        /// <param name="askConfirmation">indicate if it's necessary to ask something to the user</param>
        public void CancelTool(bool askConfirmation)
        {
            // This instance overload always throws whatever the value of askConfirmation.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Indicate if the module can execute CancelLastAction
        /// </summary>
        /// <returns>True if can execute, false in other cases</returns>
        public bool CanCancelLastAction()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Execute Cancel of last Action
        /// </summary>
        public void CancelLastAction()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Update the title of the mapTools which have an options sidebar
        /// </summary>
        /// <returns>name of the object</returns>
        public string ComputeTitleMapToolsSideBar()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Called when the map selection changes
        /// </summary>
        public void MapSelectionChanged(SelectEventArgs e)
        {
            // Map selection events cannot be handled here, so this always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Called when the map is clicked
        /// </summary>
        public void MapClicked(Lanlavik.IC.Core.Tools.ToolSelect.ClickEventArgs e, bool isDblClick)
        {
            // Click and double-click events cannot be handled here, so this always throws.
            throw new NotSupportedException();
        } 
        
        /// <summary>
        /// Refresh current module data, xaml ressources, image, editors...
        /// </summary>
        public void RefreshCurrentModuleCommand()
        {
            // This always throws. Refreshing data, resources or editors through this module is not
            // possible.
            throw new NotSupportedException();
        } 
        
        /// <summary>
        /// Refresh module data, xaml ressources, image, editors...
        /// </summary>
        public void RefreshCommand()
        {
            // This always throws NotSupportedException.
            throw new NotSupportedException();
        }
        #endregion
    }
}
