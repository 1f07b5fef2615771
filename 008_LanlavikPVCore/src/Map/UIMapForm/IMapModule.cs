/*
 * Contracts for a map module hosted in the UI. IMapModule combines the module, editable adapter,
 * distance and surface roles, and exposes the map engine, tools, sheets, legend, selection and
 * trace operations. Its events ask the host to show modals, filters, settings or refreshed data.
 * IMapObjectView is the per-object view the module hands out by id, with selection, trace and
 * measure state, and SetSurface and SetLength take an UpdateInputMode. ITraceView extends that
 * view with association state. IDistanceProvider and ISurfaceProvider each supply a lookup unit
 * and a format string for showing lengths and areas.
 */
using System;
using Lanlavik.Data;
using Lanlavik.IC.Core;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Core.Map.Sheet;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Data.FormatState;

namespace Lanlavik.PV.Core.Map.UIMapForm
{

    /// <summary>
    /// Lengths are shown with the lookup unit and format string given here; IMapModule inherits
    /// this, so every map module supplies them.
    /// </summary>
    public interface IDistanceProvider
    {
        Common.List.Unit.LookupUnit DistanceLookupUnit { get; }
        string DistanceFormat { get; }
    }

    /// <summary>
    /// The same pair as IDistanceProvider, for surfaces.
    /// </summary>
    public interface ISurfaceProvider
    {
        Common.List.Unit.LookupUnit SurfaceLookupUnit { get; }
        string SurfaceFormat { get; }
    }

    public interface IMapModule : IUIModule, IEditableAdapter, IDistanceProvider, ISurfaceProvider
    {
        bool IsAlive { get; }

        /// <summary>Takes back the edits of the current items (a map tool cancelled).</summary>
        void CancelEdit();

        /// <summary>Shows the result's violations; true when it holds no error.</summary>
        bool CheckBusinessResult(BusinessResult businessResult);

		bool Save( bool suppressValidateMap );

        /// <summary>
        /// Resolves views for a set of map object ids; GetCurrentMapObjectView returns only the
        /// current one.
        /// </summary>
        IEnumerable<IMapObjectView> GetIMapObjectViews( IEnumerable<Guid> mapObjectIds );
        IMapObjectView GetCurrentMapObjectView();

        event EventHandler<ShowModaleEventArgs> ShowModale;
        event EventHandler<EventArgs> MapFocus;

        void RefreshMap( IEnumerable<LookupSheet> sheets );
		void RefreshMapAspects( List<Guid> mapObjectIds );
        void InitializeMapPosition( bool repositioning );
		void InitializeMap( PVMapEngine mapEngine );
        
        MapKind MapKind { get; }
        MapMode MapMode { get; set; }
		MapEngine MapEngine { get; }
        PVMapEngine PVMapEngine { get; }
        ToolManager ToolManager { get; }

		HashSet<MapToolKind> MapToolsBarCollection { get; }

        bool DeleteSelectedItems();
        void InitSelection();
		/// <summary>
		/// Moves the current item by map object id, by position, or (MoveCurrentTo) by view; each
		/// returns a bool.
		/// </summary>
		bool MoveCurrentToMapObjectId( Guid mapObjectId );
		bool MoveCurrentToPosition( int pos );

        LookupSheet LookupActiveSheet { get; set; }
        SheetManagerModule SheetModule { get; }

        void Closed();

        event EventHandler<CutEventArgs> ShowCutModale;

        bool IsMapMode { get; set; }

        event EventHandler<EventArgs> ShowImportRasterWizard;

        string TitleAddId { get; }
        string TitleModificationId { get; }

        /// <summary>
        /// Both are typed IMapModule, so a module can name another module, or itself, as main or
        /// current.
        /// </summary>
        IMapModule MainModule { get; }
        IMapModule CurrentModule { get; }

        event EventHandler<InputMapSettingsNotifierEventArgs> UpdateMapSettings;
        event EventHandler<InputAttractionSettingsNotifierEventArgs> UpdateAttractionSettings;

        void MapSelectionChanged( SelectEventArgs e );
        void MapClicked( Lanlavik.IC.Core.Tools.ToolSelect.ClickEventArgs e, bool isDblClick );

        bool SuppressValidateMap { get; set; }
        void AssociateTrace( EntityKey key );
        void SeparateTrace();
        void CreateObjectFromTrace();
        bool IsMerging { get; set; }

        SidebarControlFormatState MapSidebarControlFormat();
        event EventHandler<CopyToEventArgs> ShowCopyToModale;
        
        /// <summary>
        /// Reloads from a default filter and a sheet list; the three flags independently choose
        /// refreshing the module, resetting the map position and resetting the selection.
        /// </summary>
        void RefreshData( DefaultFilterSettings defaultFilter, List<LookupSheet> sheets, bool refreshModule, bool resetMapPosition, bool resetSelection );
        event EventHandler<NeedDataRefreshedEventArgs> NeedDataRefreshed;

        bool IsMainSheetActive { get; }

        void RefreshLegend();
        void ComputeLegend();
        void ThemeVariableChanged();
        Representation.Legends Legend { get; }
        AspectDataProvider AspectDataProvider { get; }
        void AspectUpdated();

		void ValidateCancelableSelection();

        LookupSheet LookupModuleSheet { get; set; }
        event EventHandler<ShowMapFilterEventArgs> ShowMapFilter;

        bool SelectItemFromLegendOccurs { get; set; }

		void WasCurrentModule();
		void BecomeCurrentModule();

		bool CanOpenModale { get; }

		IEnumerable<IMapObjectView> CurrentIMapObjectViews { get; }
		bool MoveCurrentTo( Lanlavik.PV.Core.Map.UIMapForm.IMapObjectView view );
		void MapObjectCreated( Guid sheetId, List<Guid> mapObjectIds );
		void ApplyMapObjectModifications( List<Guid> modifiedMapObjectIds, UpdateInputMode updateInputMode );
		/// <summary>
		/// Tool calls come in pairs: CanExecuteTool with ExecuteTool, whose param defaults to null;
		/// CanValidateTool with ValidateTool; CancelTool, whose flag asks for confirmation; and
		/// CanCancelLastAction with CancelLastAction.
		/// </summary>
		bool CanExecuteTool( MapToolKind tool );
		void ExecuteTool( MapToolKind tool, object param = null );
		void ValidateTool();
		void CancelTool( bool askConfirmation );
		bool CanValidateTool();
		bool CanCancelLastAction();
		void CancelLastAction();
		string ComputeTitleMapToolsSideBar();

		/// <summary>
		/// Builds the filter for loading a sheet's map objects; the data source format is nullable,
		/// so null may be passed.
		/// </summary>
		FilterBase GetBusinessFilterForMapLoading(Guid sheetId, SheetBusinessKindKind sheetbusinessKindKind, Common.Right.RightLinkLevel rightLinkLevel, DataSourceFormat? dataSourceFormat);
		ImageDataProvider ImageDataProvider { get; }

		ViewCommand GetAddCommand( Common.Map.ObjectKind objectKind );
		ViewCommand DeleteCommand { get; }

		void Localize( EntityKey key );
		void SetMapEngine( PVMapEngine mapEngine );

		void OpenCopyToModale();
		void RefreshCommand();
		void RefreshCurrentModuleCommand();


		event EventHandler<ThemeSettingsEventArgs> ShowThemeSettings;

		bool IsSlaveExpanded { get; set; }
		LookupTheme CurrentTheme { get; }
    }

    /// <summary>
    /// Id, MapObjectId and MapObjectIdOnEntity are three distinct settable Guids.
    /// </summary>
    public interface IMapObjectView
    {
        Guid Id { get; set; }
        Guid MapObjectId { get; set; }
        Guid MapObjectIdOnEntity { get; set; }

        /// <summary>
        /// Surface and length are nullable doubles here, while SurfaceForLegend and Length read
        /// back as decimals.
        /// </summary>
        void SetSurface( double? surface, UpdateInputMode updateMode );
        void SetLength( double? length, UpdateInputMode updateMode );

        bool IsSelected { get; set; }
        /// <summary>
        /// Nullable, so beside true and false it can hold null.
        /// </summary>
        bool? MapEditer { get; set; }

        /// <summary>
        /// Gets a string corresponding to library name and label to use for Titre (libellé libre) image.
        /// </summary>
        string TitleImage { get; }

        /// <summary>
        /// libellé d'un objet affiché dans la barre d'état
        /// </summary>
        string StatusBarLabel { get; }

        decimal SurfaceForLegend { get; }

        decimal Length { get; }
        bool IsTrace { get; set; }
        bool IsVisibleInMaster { get; set; }

        ObjectBusinessKind ObjectBusinessKind { get; }

        string LabelObjectKind { get; }
        bool IsCancelableSelected { get; set; }

        /// <summary>
        /// Commits the edit open on the object (the view's own EndEdit), with the result of its checks.
        /// </summary>
        BusinessResult EndEdit();
    }

    /// <summary>
    /// Redeclares IsTrace, hiding the inherited member of the same signature, so callers holding an
    /// ITraceView use this declaration.
    /// </summary>
    public interface ITraceView : IMapObjectView
    {
        bool IsTrace { get; set; }
        bool IsDisassociable { get; }
        bool IsAssociable { get; }

        /// <summary>
        /// Sets the trace up from another object view.
        /// </summary>
        void InitTrace( IMapObjectView objet );
    }

	/// <summary>
	/// type of update
	/// </summary>
	public enum UpdateInputMode
	{
		/// <summary>
		/// never input update
		/// </summary>
		Never,
		UpdateIfEqual,
		UpdateAlways
	}
}
