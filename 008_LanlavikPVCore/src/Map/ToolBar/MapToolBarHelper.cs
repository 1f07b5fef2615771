/*
 * Chooses the toolbar loader for a map sheet and builds the set of map tools a sheet offers, based
 * on the map kind, the sheet's business kind and the current user's rights. GetToolBarLoader
 * dispatches on the map kind to one selector per kind. Each selector returns a WfsToolBarLoader
 * for sheets whose business kind type is WFS_Object; otherwise it switches on the business kind,
 * returning a loader, null for kinds that get no toolbar, or throwing NotSupportedException. The
 * AddCommon methods add tool kinds to a caller-owned HashSet, so adding a tool twice does nothing.
 * Rights come from FunctionManager.Instance, and CheckCopyToCompatibility decides whether Export
 * is offered through another sheet.
 */
#region References

using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Right;

using Lanlavik.PV.Core.Map.ToolBar.CadastralPlotMap;

using Lanlavik.PV.Core.Map.ToolBar.FertiPlotMap;

using Lanlavik.PV.Core.Map.ToolBar.FieldMap;

using Lanlavik.PV.Core.Map.ToolBar.IsletMap;
using Lanlavik.PV.Core.Map.ToolBar.IsletBar;

using Lanlavik.PV.Core.Map.ToolBar.SoilAnalysisMap;
using Lanlavik.PV.Core.Map.UIMapForm;

using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.Map.ToolBar.SpreadingMap;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Mobility;

#endregion

namespace Lanlavik.PV.Core.Map.ToolBar
{
	/// <summary>
	/// Classe de création des outils possibles
	/// </summary>
	public static class MapToolBarHelper
	{
		#region Methods

		/// <summary>
		/// Méthode d'initialisation du chargeur de barre d'outil
		/// </summary>
		/// <param name="mapKind">Id du type de carte</param>
		/// <param name="sheet">Feuille de carte</param>
		public static ToolBarLoader GetToolBarLoader( MapKind mapKind, LookupSheet sheet )
		{
			// Each map kind has its own selector, which then looks at the sheet's business kind.
			// For example, MapKind.Islet with a sheet of kind Plot goes to GetIsletToolBarLoader
			// and returns a PlotIsletMapToolBarLoader. A map kind with no case here throws
			// NotSupportedException.
			switch ( mapKind )
			{
				// Unknwon is rejected explicitly, with the same exception as the default branch,
				// so no selector is ever reached for it.
				case MapKind.Unknwon : throw new NotSupportedException();
				case MapKind.Plot : return GetPlotToolBarLoader( sheet );
				case MapKind.Islet : return GetIsletToolBarLoader( sheet );
				case MapKind.SoilAnalysis : return GetSoilAnalysisToolBarLoader( sheet );
				case MapKind.CadastralPlot : return GetCadastralPlotToolBarLoader( sheet );
				case MapKind.Spreading : return GetSpreadingToolBarLoader( sheet );
				case MapKind.FertiPlot : return GetFertiPlotToolBarLoader( sheet );
				default : throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Méthode d'initialisation des outils de carte parcellaire
		/// </summary>
		/// <param name="sheet">Feuille de carte</param>
		private static ToolBarLoader GetCadastralPlotToolBarLoader( LookupSheet sheet )
		{
			// This type test runs before the switch on the kind. A WFS_Object sheet therefore gets
			// a WfsToolBarLoader whatever its SheetBusinessKindKind is.
			if ( sheet.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.WFS_Object )
			{
				return new WfsToolBarLoader();
			}

			// Several kinds share one loader through fall-through cases. Exclusion, SIE, SNa, ZDH,
			// CropRemove, PlantedGrape and ZNT kinds reuse the same plot-map loaders as the other
			// map kinds.
			switch ( sheet.SheetBusinessKind.SheetBusinessKindKind )
			{
				case SheetBusinessKindKind.Plot : return new PlotCadastralPlotMapToolBarLoader();
				case SheetBusinessKindKind.Islet : return new IsletCadastralPlotMapToolBarLoader();
				case SheetBusinessKindKind.ALRARIXIslet : return new ALRARIXIsletCadastralPlotMapToolBarLoader();
				case SheetBusinessKindKind.BingRaster :
				case SheetBusinessKindKind.ExternalRaster :
				case SheetBusinessKindKind.Raster : return new RasterCadastralPlotMapToolBarLoader();
				case SheetBusinessKindKind.WFS :
				// On a cadastral plot map, WFS and WMTS sheets get no toolbar and the method
				// returns null. On plot, ferti-plot and spreading maps the same kinds get a
				// RasterPlotMapToolBarLoader, so callers of GetToolBarLoader must handle a null
				// result.
				case SheetBusinessKindKind.WMTS : return null ;
				case SheetBusinessKindKind.Administrative :
				case SheetBusinessKindKind.AdministrativeBuilding :
				case SheetBusinessKindKind.AdministrativeOffice :
				case SheetBusinessKindKind.AdministrativeStock : return new AdministrativeCadastralPlotMapToolBarLoader();
				case SheetBusinessKindKind.MatForCheck :
				case SheetBusinessKindKind.MatRecord :
				// The three Mat kinds yield null here, as they do in the plot, spreading, islet
				// and soil-analysis selectors.
				case SheetBusinessKindKind.MatTravel : return null;
				case SheetBusinessKindKind.SoilAnalysis : return new SoilAnalysisCadastralPlotMapToolBarLoader();
				case SheetBusinessKindKind.Draw :
				case SheetBusinessKindKind.Spraying :
				case SheetBusinessKindKind.PlantHealthMap : return new DrawCadastralPlotMapToolBarLoader();
				case SheetBusinessKindKind.CadastralPlot : return new CadastralPlotCadastralPlotMapToolBarLoader();
				case SheetBusinessKindKind.ExclusionCause : return new ExclusionCausePlotMapToolBarLoader();
				case SheetBusinessKindKind.ExclusionZones : return new ExclusionZonePlotMapToolBarLoader();
				case SheetBusinessKindKind.Excluded: return new ExcludedAreaPlotMapToolBarLoader();
				case SheetBusinessKindKind.SIE: return new SIEPlotMapToolBarLoader();
				case SheetBusinessKindKind.SNa: return new SnaPlotMapToolBarLoader();
				case SheetBusinessKindKind.ZDH: return new ZDHPlotMapToolBarLoader();
				case SheetBusinessKindKind.CropRemove: return new PrintingZonePlotMapToolBarLoader();
				case SheetBusinessKindKind.PlantedGrape: return new PlantedGrapeFieldMapToolBarLoader();
                case SheetBusinessKindKind.ExclusionZoneZnt: return new ExclusionZntZonePlotMapToolBarLoader();
                case SheetBusinessKindKind.ExcludedZnt: return new ExcludedZntAreaMapToolBarLoader();
                // Any kind not listed throws, for example FertiPlot, SpreadingUnit,
                // ExcludedSpreadingUnit or ExclusionSpreadingUnit.
                default : throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Méthode d'initialisation des outils de cartes parcellaires
		/// </summary>
		/// <param name="sheet">Feuille de carte</param>
		private static ToolBarLoader GetPlotToolBarLoader( LookupSheet sheet )
		{
			// This is the same WFS_Object short-cut as in the other selectors; it must stay ahead
			// of the switch for such sheets to get the WFS loader.
			if ( sheet.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.WFS_Object )
			{
				return new WfsToolBarLoader();
			}
			// This mapping differs from the cadastral one: WFS and WMTS join the raster kinds and
			// get a loader instead of null.
			switch ( sheet.SheetBusinessKind.SheetBusinessKindKind )
			{
				case SheetBusinessKindKind.Plot : return new PlotPlotMapToolBarLoader();
				case SheetBusinessKindKind.Islet : return new IsletPlotMapToolBarLoader();
				case SheetBusinessKindKind.ALRARIXIslet : return new ALRARIXIsletPlotMapToolBarLoader();
				case SheetBusinessKindKind.BingRaster :
				case SheetBusinessKindKind.ExternalRaster :
				case SheetBusinessKindKind.Raster :
				case SheetBusinessKindKind.WFS :
				// BingRaster, ExternalRaster, Raster, WFS and WMTS all share one raster loader on
				// plot maps.
				case SheetBusinessKindKind.WMTS : return new RasterPlotMapToolBarLoader();
				case SheetBusinessKindKind.Administrative :
				case SheetBusinessKindKind.AdministrativeBuilding :
				case SheetBusinessKindKind.AdministrativeOffice :
				case SheetBusinessKindKind.AdministrativeStock : return new AdministrativePlotMapToolBarLoader();
				case SheetBusinessKindKind.MatForCheck :
				case SheetBusinessKindKind.MatRecord :
				// Mat sheets get no toolbar on plot maps; the caller receives null.
				case SheetBusinessKindKind.MatTravel : return null;
				case SheetBusinessKindKind.SoilAnalysis : return new SoilAnalysisPlotMapToolBarLoader();
				case SheetBusinessKindKind.Draw :
				case SheetBusinessKindKind.Spraying :
				case SheetBusinessKindKind.PlantHealthMap : return new DrawPlotMapToolBarLoader();
				case SheetBusinessKindKind.CadastralPlot : return new CadastralPlotPlotMapToolBarLoader();
				case SheetBusinessKindKind.ExclusionCause : return new ExclusionCausePlotMapToolBarLoader();
				case SheetBusinessKindKind.ExclusionZones : return new ExclusionZonePlotMapToolBarLoader();
				case SheetBusinessKindKind.Excluded : return new ExcludedAreaPlotMapToolBarLoader();
				case SheetBusinessKindKind.SIE: return new SIEPlotMapToolBarLoader();
				case SheetBusinessKindKind.SNa: return new SnaPlotMapToolBarLoader();
				case SheetBusinessKindKind.ZDH: return new ZDHPlotMapToolBarLoader();
				case SheetBusinessKindKind.CropRemove: return new PrintingZonePlotMapToolBarLoader();
				case SheetBusinessKindKind.PlantedGrape: return new PlantedGrapeFieldMapToolBarLoader();
                case SheetBusinessKindKind.ExclusionZoneZnt: return new ExclusionZntZonePlotMapToolBarLoader();
                case SheetBusinessKindKind.ExcludedZnt: return new ExcludedZntAreaMapToolBarLoader();
                default : throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Méthode d'initialisation des outils des cartes d'unité culturale
		/// </summary>
		/// <param name="sheet">Feuille de carte</param>
		private static ToolBarLoader GetFertiPlotToolBarLoader(LookupSheet sheet)
		{
		    // A WFS_Object sheet is handled here first, like in every other selector.
		    if (sheet.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.WFS_Object)
		    {
		        return new WfsToolBarLoader();
		    }
		    // This switch has no Plot case and no Mat cases, so on a ferti-plot map those kinds
		    // reach the default branch and throw. In the other selectors, Mat kinds return null.
		    switch (sheet.SheetBusinessKind.SheetBusinessKindKind)
		    {
		        // Only the FertiPlot kind has its own loader in this selector; every other case
		        // reuses a loader used for plot maps.
		        case SheetBusinessKindKind.FertiPlot : return new FertiPlotFertiPlotMapToolBarLoader();
		        case SheetBusinessKindKind.Islet : return new IsletPlotMapToolBarLoader();
		        case SheetBusinessKindKind.ALRARIXIslet : return new ALRARIXIsletPlotMapToolBarLoader();
		        case SheetBusinessKindKind.BingRaster :
		        case SheetBusinessKindKind.ExternalRaster :
		        case SheetBusinessKindKind.Raster :
		        case SheetBusinessKindKind.WFS :
		        // As on plot maps, WFS and WMTS share the raster loader with the raster kinds.
		        case SheetBusinessKindKind.WMTS : return new RasterPlotMapToolBarLoader();
		        case SheetBusinessKindKind.Administrative :
		        case SheetBusinessKindKind.AdministrativeBuilding :
		        case SheetBusinessKindKind.AdministrativeOffice :
		        case SheetBusinessKindKind.AdministrativeStock : return new AdministrativePlotMapToolBarLoader();
		        case SheetBusinessKindKind.SoilAnalysis : return new SoilAnalysisPlotMapToolBarLoader();
		        case SheetBusinessKindKind.CadastralPlot : return new CadastralPlotPlotMapToolBarLoader();
		        case SheetBusinessKindKind.ExclusionCause : return new ExclusionCausePlotMapToolBarLoader();
		        case SheetBusinessKindKind.ExclusionZones : return new ExclusionZonePlotMapToolBarLoader();
		        case SheetBusinessKindKind.Excluded : return new ExcludedAreaPlotMapToolBarLoader();
		        case SheetBusinessKindKind.SIE: return new SIEPlotMapToolBarLoader();
		        case SheetBusinessKindKind.SNa: return new SnaPlotMapToolBarLoader();
		        case SheetBusinessKindKind.ZDH: return new ZDHPlotMapToolBarLoader();
		        case SheetBusinessKindKind.PlantedGrape: return new PlantedGrapeFieldMapToolBarLoader();
		        case SheetBusinessKindKind.ExclusionZoneZnt: return new ExclusionZntZonePlotMapToolBarLoader();
		        case SheetBusinessKindKind.ExcludedZnt: return new ExcludedZntAreaMapToolBarLoader();
                case SheetBusinessKindKind.Draw :
		        case SheetBusinessKindKind.Spraying :
		        case SheetBusinessKindKind.PlantHealthMap : return new DrawPlotMapToolBarLoader();
		        case SheetBusinessKindKind.CropRemove: return new PrintingZonePlotMapToolBarLoader();
		        // The default branch also covers Plot, the Mat kinds and the spreading-unit kinds,
		        // all of which throw here.
		        default : throw new NotSupportedException();
		    }
		}

		/// <summary>
		/// Méthode d'initialisation des outils de cartes d'unités d'épandage
		/// </summary>
		/// <param name="sheet">Feuille de carte</param>
		private static ToolBarLoader GetSpreadingToolBarLoader( LookupSheet sheet )
		{
			// This is the same WFS_Object short-cut, tested before the kind switch.
			if ( sheet.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.WFS_Object )
			{
				return new WfsToolBarLoader();
			}
			// Plot sheets get a spreading-specific loader; most other kinds reuse the loaders from
			// the plot-map selector.
			switch ( sheet.SheetBusinessKind.SheetBusinessKindKind )
			{
				// On a spreading map, a Plot sheet uses PlotSpreadingUnitMapToolBarLoader rather
				// than the plot-map loader.
				case SheetBusinessKindKind.Plot : return new PlotSpreadingUnitMapToolBarLoader();
				case SheetBusinessKindKind.Islet : return new IsletPlotMapToolBarLoader();
				case SheetBusinessKindKind.ALRARIXIslet : return new ALRARIXIsletPlotMapToolBarLoader();
				case SheetBusinessKindKind.BingRaster :
				case SheetBusinessKindKind.ExternalRaster :
				case SheetBusinessKindKind.Raster :
				case SheetBusinessKindKind.WFS :
				case SheetBusinessKindKind.WMTS : return new RasterPlotMapToolBarLoader();
				case SheetBusinessKindKind.Administrative :
				case SheetBusinessKindKind.AdministrativeBuilding :
				case SheetBusinessKindKind.AdministrativeOffice :
				case SheetBusinessKindKind.AdministrativeStock : return new AdministrativePlotMapToolBarLoader();
				case SheetBusinessKindKind.MatForCheck :
				case SheetBusinessKindKind.MatRecord :
				// Mat sheets yield null here as well.
				case SheetBusinessKindKind.MatTravel : return null;
				case SheetBusinessKindKind.SoilAnalysis : return new SoilAnalysisPlotMapToolBarLoader();
				case SheetBusinessKindKind.Draw :
				case SheetBusinessKindKind.Spraying :
				case SheetBusinessKindKind.PlantHealthMap : return new DrawPlotMapToolBarLoader();
				case SheetBusinessKindKind.CadastralPlot : return new CadastralPlotPlotMapToolBarLoader();
				case SheetBusinessKindKind.ExclusionCause : return new ExclusionCausePlotMapToolBarLoader();
				case SheetBusinessKindKind.ExclusionZones : return new ExclusionZonePlotMapToolBarLoader();
				case SheetBusinessKindKind.Excluded : return new ExcludedAreaPlotMapToolBarLoader();
				case SheetBusinessKindKind.SIE: return new SIEPlotMapToolBarLoader();
				case SheetBusinessKindKind.SNa: return new SnaPlotMapToolBarLoader();
				case SheetBusinessKindKind.ZDH: return new ZDHPlotMapToolBarLoader();
				// SpreadingUnit, ExcludedSpreadingUnit and ExclusionSpreadingUnit are handled only
				// in this selector; every other selector throws for them.
				case SheetBusinessKindKind.SpreadingUnit: return new SpreadingUnitMapToolBarLoader();
				case SheetBusinessKindKind.PlantedGrape: return new PlantedGrapeFieldMapToolBarLoader();
				case SheetBusinessKindKind.ExcludedSpreadingUnit: return new ExcludedSPAreaMapToolBarLoader();
				case SheetBusinessKindKind.ExclusionSpreadingUnit: return new ExclusionSPZoneMapToolBarLoader();
				case SheetBusinessKindKind.CropRemove : return new PrintingZonePlotMapToolBarLoader();
                case SheetBusinessKindKind.ExclusionZoneZnt: return new ExclusionZntZonePlotMapToolBarLoader();
                case SheetBusinessKindKind.ExcludedZnt: return new ExcludedZntAreaMapToolBarLoader();
                default : throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Méthode d'initialisation des outils de cartes de parcelle d'îlot
		/// </summary>
		/// <param name="sheet">Feuille de carte</param>
		private static ToolBarLoader GetIsletToolBarLoader( LookupSheet sheet )
		{
			// This is the same WFS_Object short-cut, tested before the kind switch.
			if ( sheet.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.WFS_Object )
			{
				return new WfsToolBarLoader();
			}
			// The first block of cases has islet-specific loaders; the exclusion, SIE, SNa, ZDH,
			// PlantedGrape, CropRemove and ZNT cases reuse the shared plot-map loaders.
			switch ( sheet.SheetBusinessKind.SheetBusinessKindKind )
			{
				case SheetBusinessKindKind.Plot : return new PlotIsletMapToolBarLoader();
				case SheetBusinessKindKind.Islet : return new IsletIsletMapToolBarLoader();
				case SheetBusinessKindKind.ALRARIXIslet : return new ALRARIXIsletIsletMapToolBarLoader();
				case SheetBusinessKindKind.BingRaster :
				case SheetBusinessKindKind.ExternalRaster :
				case SheetBusinessKindKind.Raster : return new RasterIsletMapToolBarLoader();
				case SheetBusinessKindKind.WFS :
				// As on cadastral maps, WFS and WMTS sheets get no toolbar on islet maps and null
				// is returned.
				case SheetBusinessKindKind.WMTS : return null;
				case SheetBusinessKindKind.Administrative :
				case SheetBusinessKindKind.AdministrativeBuilding :
				case SheetBusinessKindKind.AdministrativeOffice :
				case SheetBusinessKindKind.AdministrativeStock : return new AdministrativeIsletMapToolBarLoader();
				case SheetBusinessKindKind.MatForCheck :
				case SheetBusinessKindKind.MatRecord :
				case SheetBusinessKindKind.MatTravel : return null;
				case SheetBusinessKindKind.SoilAnalysis : return new SoilAnalysisIsletMapToolBarLoader();
				case SheetBusinessKindKind.Draw :
				case SheetBusinessKindKind.Spraying :
				case SheetBusinessKindKind.PlantHealthMap : return new DrawIsletMapToolBarLoader();
				case SheetBusinessKindKind.CadastralPlot : return new CadastralPlotIsletMapToolBarLoader();
				case SheetBusinessKindKind.ExclusionCause : return new ExclusionCausePlotMapToolBarLoader();
				case SheetBusinessKindKind.ExclusionZones : return new ExclusionZonePlotMapToolBarLoader();
				case SheetBusinessKindKind.Excluded : return new ExcludedAreaPlotMapToolBarLoader();
				case SheetBusinessKindKind.SIE: return new SIEPlotMapToolBarLoader();
				case SheetBusinessKindKind.SNa: return new SnaPlotMapToolBarLoader();
				case SheetBusinessKindKind.ZDH: return new ZDHPlotMapToolBarLoader();
				case SheetBusinessKindKind.PlantedGrape: return new PlantedGrapeFieldMapToolBarLoader();
				case SheetBusinessKindKind.CropRemove: return new PrintingZonePlotMapToolBarLoader();
                case SheetBusinessKindKind.ExclusionZoneZnt: return new ExclusionZntZonePlotMapToolBarLoader();
                case SheetBusinessKindKind.ExcludedZnt: return new ExcludedZntAreaMapToolBarLoader();
                // Unlisted kinds, such as FertiPlot or the spreading-unit kinds, throw.
                default : throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Méthode d'initialisation des outils de cartes d'analyse de terre
		/// </summary>
		/// <param name="sheet">Feuille de carte</param>
		internal static ToolBarLoader GetSoilAnalysisToolBarLoader( LookupSheet sheet )
		{
			// This selector is internal rather than private, so it can also be called directly,
			// without going through GetToolBarLoader. The WFS_Object test still comes first.
			if ( sheet.SheetBusinessKind.SheetBusinessKindType == SheetBusinessKindType.WFS_Object )
			{
				return new WfsToolBarLoader();
			}
			switch ( sheet.SheetBusinessKind.SheetBusinessKindKind )
			{
				case SheetBusinessKindKind.Plot : return new PlotSoilAnalysisMapToolBarLoader();
				case SheetBusinessKindKind.Islet : return new IsletSoilAnalysisMapToolBarLoader();
				case SheetBusinessKindKind.ALRARIXIslet : return new ALRARIXIsletSoilAnalysisMapToolBarLoader();
				case SheetBusinessKindKind.BingRaster :
				case SheetBusinessKindKind.ExternalRaster :
				case SheetBusinessKindKind.Raster : return new RasterSoilAnalysisMapToolBarLoader();
				case SheetBusinessKindKind.WFS :
				// WFS and WMTS return null on soil-analysis maps.
				case SheetBusinessKindKind.WMTS : return null;
				case SheetBusinessKindKind.Administrative :
				case SheetBusinessKindKind.AdministrativeBuilding :
				case SheetBusinessKindKind.AdministrativeOffice :
				case SheetBusinessKindKind.AdministrativeStock : return new AdministrativeSoilAnalysisMapToolBarLoader();
				case SheetBusinessKindKind.MatForCheck :
				case SheetBusinessKindKind.MatRecord :
				case SheetBusinessKindKind.MatTravel : return null;
				// A SoilAnalysis sheet on a soil-analysis map gets
				// SoilAnlaysisSoilAnalysisMapToolBarLoader, spelled as in the referenced type
				// name.
				case SheetBusinessKindKind.SoilAnalysis : return new SoilAnlaysisSoilAnalysisMapToolBarLoader();
				case SheetBusinessKindKind.Draw :
				case SheetBusinessKindKind.Spraying :
				case SheetBusinessKindKind.PlantHealthMap : return new DrawSoilAnalysisMapToolBarLoader();
				case SheetBusinessKindKind.CadastralPlot : return new CadastralPlotSoilAnalysisMapToolBarLoader();
				case SheetBusinessKindKind.ExclusionCause : return new ExclusionCausePlotMapToolBarLoader();
				case SheetBusinessKindKind.ExclusionZones : return new ExclusionZonePlotMapToolBarLoader();
				case SheetBusinessKindKind.Excluded : return new ExcludedAreaPlotMapToolBarLoader();
				case SheetBusinessKindKind.SIE: return new SIEPlotMapToolBarLoader();
				case SheetBusinessKindKind.SNa: return new SnaPlotMapToolBarLoader();
				case SheetBusinessKindKind.ZDH: return new ZDHPlotMapToolBarLoader();
				case SheetBusinessKindKind.PlantedGrape: return new PlantedGrapeFieldMapToolBarLoader();
				case SheetBusinessKindKind.CropRemove: return new PrintingZonePlotMapToolBarLoader();
                case SheetBusinessKindKind.ExclusionZoneZnt: return new ExclusionZntZonePlotMapToolBarLoader();
                case SheetBusinessKindKind.ExcludedZnt: return new ExcludedZntAreaMapToolBarLoader();
                // Unlisted kinds throw NotSupportedException, as in the other selectors.
                default : throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Méthode d'ajout des outils communs "unités culturales"
		/// </summary>
		/// <param name="result">Liste des outils</param>
		/// <param name="sheet">Feuille de carte</param>
		/// <param name="sheets">Collection de toutes les feuilles de carte</param>
		public static void AddCommonPlotTools( HashSet< MapToolKind > result, LookupSheet sheet, LookupSheetCollection sheets )
		{
			// The function id derived from the sheet is the key for both rights checks below.
			string functionId = UIMapHelper.GetFunctionId( sheet );

			// Both rights are read once and reused by every condition below, so a rights change
			// during the call has no effect on the set built.
			bool isCreationTool = FunctionManagerClientHelper.IsRightTypeCreation( FunctionManager.Instance, functionId );
			bool isModificationTool = FunctionManagerClientHelper.IsRightTypeModification( FunctionManager.Instance, functionId );
			// Object management, geometry split, sharing and automatic naming tools need the
			// creation right on this sheet's function.
			if ( isCreationTool )
			{
				result.Add( MapToolKind.ObjectManagement );
				result.Add( MapToolKind.FeatureGeometrySplitModify );
				result.Add( MapToolKind.ObjectSharing );
				result.Add( MapToolKind.ObjectAutomaticNaming );
				result.Add( MapToolKind.ObjectAutomaticNamingSettings );
			}
			// Export is offered if the user can create on this sheet, or on another sheet that
			// shares a geometry type with it. The Exists scan is skipped when isCreationTool is
			// already true. For example, with a sheet holding polygon objects that is read-only,
			// and another sheet that has the creation right and also holds polygon objects, Export
			// is added.
			if ( isCreationTool || sheets.Exists( otherSheet => otherSheet != sheet && FunctionManagerClientHelper.IsRightTypeCreation( FunctionManager.Instance, UIMapHelper.GetFunctionId( otherSheet ) ) && MapToolBarHelper.CheckCopyToCompatibility( sheet, otherSheet ) ) )
			{
				result.Add( MapToolKind.Export );
			}
			// Editing properties, copying from an object and crop selection need either the
			// modification or the creation right.
			if ( isModificationTool || isCreationTool )
			{
				result.Add( MapToolKind.ObjectProperties );
				result.Add( MapToolKind.CopyFromObject );
				result.Add( MapToolKind.CopyFromObjectWithoutDepth);
				result.Add( MapToolKind.CropSelect );
			}
			// SPU and ZNT drawing depend only on SpeToolHelper, not on the rights for this sheet.
			if ( SpeToolHelper.IsSpeToolAvailable() )
			{
				result.Add( MapToolKind.SPUDrawing );
			}
			if ( SpeToolHelper.IsZntToolAvailable() )
			{
				result.Add( MapToolKind.ZNTDrawing ); 
			}
			// The tools from here on are added whatever the rights.
			result.Add( MapToolKind.SpatialDivision );
			result.Add( MapToolKind.Zoom );
            result.Add( MapToolKind.ObjectFind );
			result.Add( MapToolKind.Exclusion);
			result.Add( MapToolKind.ExclusionZone );
			result.Add( MapToolKind.ExclusionZntZone );
			result.Add( MapToolKind.ExndSectorisationMap );
        }

        /// <summary>
		/// Méthode d'ajout des outils communs "unités culturales Ferti"
		/// </summary>
		/// <param name="result">Liste des outils</param>
		public static void AddCommonFertiPlotTools(HashSet<MapToolKind> result)
        {
            // No rights are checked here: only the fixed tools are added. They match the
            // unconditional tail of AddCommonPlotTools.
            result.Add(MapToolKind.SpatialDivision);
            result.Add(MapToolKind.Zoom);
            result.Add(MapToolKind.ObjectFind);
            result.Add(MapToolKind.Exclusion);
            result.Add(MapToolKind.ExclusionZone);
            result.Add(MapToolKind.ExclusionZntZone);
            result.Add(MapToolKind.ExndSectorisationMap);
        }

        /// <summary>
        /// Méthode d'ajout des outils communs de cartes administratives
        /// </summary>
        /// <param name="result">Liste des outils</param>
        public static void AddCommonAdministrativeTools(HashSet<MapToolKind> result)
		{
			// Administrative maps get only object search and the ZNT exclusion zone, with no
			// rights check.
			result.Add( MapToolKind.ObjectFind );
			result.Add( MapToolKind.ExclusionZntZone );
		}

		/// <summary>
		/// Méthode d'ajout des outils communs de carte parcellaire
		/// </summary>
		/// <param name="result">Liste des outils</param>
		/// <param name="sheet">Feuille de carte</param>
		/// <param name="sheets">Collection de toutes les feuilles de carte</param>
		public static void AddCommonCadastralTools( HashSet< MapToolKind > result, LookupSheet sheet, LookupSheetCollection sheets )
		{
			// The rights logic matches AddCommonPlotTools, but the creation block has no automatic
			// naming, and the modification block has no CropSelect. SPU and ZNT drawing are not
			// added here.
			string functionId = UIMapHelper.GetFunctionId( sheet );

			bool isCreationTool = FunctionManagerClientHelper.IsRightTypeCreation( FunctionManager.Instance, functionId );
			bool isModificationTool = FunctionManagerClientHelper.IsRightTypeModification( FunctionManager.Instance, functionId );
			if ( isCreationTool )
			{
				result.Add( MapToolKind.ObjectManagement );
				result.Add( MapToolKind.FeatureGeometrySplitModify );
				result.Add( MapToolKind.ObjectSharing );
			}
			// The Export condition is the same as for plot tools: the creation right on this
			// sheet, or another sheet with the creation right that shares a geometry type.
			if ( isCreationTool || sheets.Exists( otherSheet => otherSheet != sheet && FunctionManagerClientHelper.IsRightTypeCreation( FunctionManager.Instance, UIMapHelper.GetFunctionId( otherSheet ) ) && MapToolBarHelper.CheckCopyToCompatibility( sheet, otherSheet ) ) )
			{
				result.Add( MapToolKind.Export );
			}
			if ( isModificationTool || isCreationTool )
			{
				result.Add( MapToolKind.ObjectProperties );
				result.Add( MapToolKind.CopyFromObject );
				result.Add( MapToolKind.CopyFromObjectWithoutDepth );
			}
			// These tools are added whatever the rights.
			result.Add( MapToolKind.SpatialDivision );
			result.Add( MapToolKind.Exclusion);
			result.Add(MapToolKind.ExclusionZone);
			result.Add( MapToolKind.Zoom );
			result.Add( MapToolKind.ObjectFind );
			result.Add( MapToolKind.ExndSectorisationMap );
			result.Add( MapToolKind.ExclusionZntZone );
		}

		/// <summary>
		/// Méthode d'ajout des outils calques
		/// </summary>
		/// <param name="result">Liste des outils</param>
		/// <param name="sheet">Feuille de carte</param>
		/// <param name="sheets">Collection de toutes les feuilles de carte</param>
		public static void AddCommonDrawTools( HashSet< MapToolKind > result, LookupSheet sheet, LookupSheetCollection sheets )
		{
			// Draw sheets follow the same rights pattern and add square and freehand drawing when
			// the creation right is granted.
			string functionId = UIMapHelper.GetFunctionId( sheet );

			bool isCreationTool = FunctionManagerClientHelper.IsRightTypeCreation( FunctionManager.Instance, functionId );
			bool isModificationTool = FunctionManagerClientHelper.IsRightTypeModification( FunctionManager.Instance, functionId );
			if ( isCreationTool )
			{
				result.Add( MapToolKind.ObjectManagement );
				result.Add( MapToolKind.SquareDrawing );
				result.Add( MapToolKind.FreehandDrawing );
				result.Add( MapToolKind.FeatureGeometrySplitModify );
				result.Add( MapToolKind.ObjectAutomaticNaming );
				result.Add( MapToolKind.ObjectAutomaticNamingSettings );
			}
			// Export uses the same cross-sheet compatibility test as the other AddCommon methods.
			if ( isCreationTool || sheets.Exists( otherSheet => otherSheet != sheet && FunctionManagerClientHelper.IsRightTypeCreation( FunctionManager.Instance, UIMapHelper.GetFunctionId( otherSheet ) ) && MapToolBarHelper.CheckCopyToCompatibility( sheet, otherSheet ) ) )
			{
				result.Add( MapToolKind.Export );
			}
			if ( isModificationTool || isCreationTool )
			{
				result.Add( MapToolKind.ObjectProperties );
				result.Add( MapToolKind.CopyFromObject );
				result.Add( MapToolKind.CopyFromObjectWithoutDepth);
			}
			// Zoom is added only when IsZoomable equals 1; any other value, such as 0, leaves it
			// out of the set.
			if ( sheet.SheetBusinessKind.IsZoomable == 1 )
			{
				result.Add( MapToolKind.Zoom );
			}
			// These tools are added whatever the rights.
			result.Add( MapToolKind.SpatialDivision );
			result.Add( MapToolKind.ObjectFind );
			result.Add( MapToolKind.ExndSectorisationMap );
			result.Add( MapToolKind.Exclusion );
			result.Add( MapToolKind.ExclusionZone );
			result.Add( MapToolKind.ExclusionZntZone );
		}

		/// <summary>
		/// Méthode d'ajout des outils communs de carte de parcelle d'îlot
		/// </summary>
		/// <param name="result">Liste des outils</param>
		/// <param name="sheet">Feuille de carte</param>
		/// <param name="sheets">Collection de toutes les feuilles de carte</param>
		public static void AddCommonIsletTools( HashSet< MapToolKind > result, LookupSheet sheet, LookupSheetCollection sheets )
		{
			// Islet tools use the same rights pattern as plot tools, with extra merge and split
			// tools in the modification block.
			string functionId = UIMapHelper.GetFunctionId( sheet );

			bool isCreationTool = FunctionManagerClientHelper.IsRightTypeCreation( FunctionManager.Instance, functionId );
			bool isModificationTool = FunctionManagerClientHelper.IsRightTypeModification( FunctionManager.Instance, functionId );
			if ( isCreationTool )
			{
				result.Add( MapToolKind.ObjectManagement );
				result.Add( MapToolKind.FeatureGeometrySplitModify );
				result.Add( MapToolKind.ObjectAutomaticNaming );
				result.Add( MapToolKind.ObjectAutomaticNamingSettings );
				result.Add( MapToolKind.ObjectSharing );
			}
			// The Export condition is the same as for plot tools.
			if ( isCreationTool || sheets.Exists( otherSheet => otherSheet != sheet && FunctionManagerClientHelper.IsRightTypeCreation( FunctionManager.Instance, UIMapHelper.GetFunctionId( otherSheet ) ) && MapToolBarHelper.CheckCopyToCompatibility( sheet, otherSheet ) ) )
			{
				result.Add( MapToolKind.Export );
			}
			// MergeGeometries needs only the modification or creation right on this sheet.
			if ( isModificationTool || isCreationTool )
			{
				result.Add( MapToolKind.ObjectProperties );
				result.Add( MapToolKind.CopyFromObject );
				result.Add( MapToolKind.CopyFromObjectWithoutDepth );
				result.Add( MapToolKind.MergeGeometries );
				// SplitReferencedParcels needs the modification or creation right on this sheet.
				// In addition, neither function "190" nor function "191" may have right type None;
				// one of them at None is enough to leave the tool out.
				if ( !FunctionManagerClientHelper.IsRightTypeNone( FunctionManager.Instance, "190" )
				     && !FunctionManagerClientHelper.IsRightTypeNone( FunctionManager.Instance, "191" ) )
				{
					result.Add( MapToolKind.SplitReferencedParcels );
				}
			}
			// These tools are added whatever the rights.
			result.Add( MapToolKind.SpatialDivision );
			result.Add( MapToolKind.Zoom );
			result.Add( MapToolKind.ObjectFind );
			result.Add( MapToolKind.Exclusion );
			result.Add( MapToolKind.ExclusionZone );
			result.Add( MapToolKind.ExclusionZntZone );
			result.Add( MapToolKind.ExndSectorisationMap );
		}

		/// <summary>
		/// Méthode d'ajout des outils communs de carte raster
		/// </summary>
		/// <param name="result">Liste des outils</param>
		/// <param name="sheet">Feuille de carte</param>
		public static void AddCommonRasterTools( HashSet< MapToolKind > result, LookupSheet sheet )
		{
			// Raster sheets offer little beyond the background map change tool.
			string functionId = UIMapHelper.GetFunctionId( sheet );

			bool isCreationTool = FunctionManagerClientHelper.IsRightTypeCreation( FunctionManager.Instance, functionId );
			bool isModificationTool = FunctionManagerClientHelper.IsRightTypeModification( FunctionManager.Instance, functionId );
			// BackgroundMapModification needs either the creation or the modification right on the
			// sheet's function.
			if ( isCreationTool || isModificationTool )
			{
				result.Add( MapToolKind.BackgroundMapModification );
			}
            // The ZNT exclusion zone tool is always added.
            result.Add(MapToolKind.ExclusionZntZone);
        }

		/// <summary>
		/// Méthode d'ajout des outils communs de carte d'îlot ALRARIX
		/// </summary>
		/// <param name="result">Liste des outils</param>
		/// <param name="sheet">Feuille de carte</param>
		public static void AddCommonALRARIXIsletTools( HashSet< MapToolKind > result, LookupSheet sheet )
		{
			// Only the creation right is read here; the modification right plays no part for
			// ALRARIX islets.
			string functionId = UIMapHelper.GetFunctionId( sheet );

			bool isCreationTool = FunctionManagerClientHelper.IsRightTypeCreation( FunctionManager.Instance, functionId );
			// Geometry split needs the creation right, and the organism mobility mode must not be
			// CuttingLine. In that mode, the tool is left out even for a user with the creation
			// right.
			if ( isCreationTool && OrganismMobilityModeManager.CurrentMode != OrganismMobilityMode.CuttingLine )
			{
				result.Add( MapToolKind.FeatureGeometrySplitModify );
			}
			// SPUMapDrawing depends on the creation right for function "24", not on the rights for
			// this sheet.
			if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "24"))
            {
				result.Add(MapToolKind.SPUMapDrawing);
            }
			// These tools are added whatever the rights.
			result.Add( MapToolKind.Zoom );
			result.Add( MapToolKind.ObjectFind );
			result.Add( MapToolKind.Exclusion );
			result.Add( MapToolKind.ExclusionZone );
			result.Add( MapToolKind.ExclusionZntZone );
			result.Add(MapToolKind.SpatialDivision);
            result.Add( MapToolKind.ExndSectorisationMap);
        }

		/// <summary>
		/// Ajout des outils communs de carte d'analyse de terre
		/// </summary>
		/// <param name="result">Liste des outils</param>
		/// <param name="sheet">Feuille de carte</param>
		/// <param name="sheets">Collection de toutes les feuilles de carte</param>
		public static void AddCommonSoilAnalysisTools( HashSet< MapToolKind > result, LookupSheet sheet, LookupSheetCollection sheets )
		{
			// Soil-analysis sheets use freehand drawing and border change instead of object
			// management and properties.
			string functionId = UIMapHelper.GetFunctionId( sheet );

			bool isCreationTool = FunctionManagerClientHelper.IsRightTypeCreation( FunctionManager.Instance, functionId );
			bool isModificationTool = FunctionManagerClientHelper.IsRightTypeModification( FunctionManager.Instance, functionId );
			// Freehand drawing and geometry split need the creation right.
			if ( isCreationTool )
			{
				result.Add( MapToolKind.FreehandDrawing );
				result.Add( MapToolKind.FeatureGeometrySplitModify );
			}
			// CopyFromObject and FeatureBorderChange need the modification or creation right.
			if ( isModificationTool || isCreationTool )
			{
				result.Add( MapToolKind.CopyFromObject );
				result.Add( MapToolKind.FeatureBorderChange );
			}
			// These tools are added whatever the rights.
			result.Add( MapToolKind.SpatialDivision );
			result.Add( MapToolKind.Zoom );
			result.Add( MapToolKind.ObjectFind );
			result.Add( MapToolKind.Exclusion );
			result.Add( MapToolKind.ExclusionZone );
			// This Export test comes after the fixed tools, unlike in the other methods. Since
			// result is a HashSet, the order of additions does not change the final set.
			if ( isCreationTool || sheets.Exists( otherSheet => otherSheet != sheet && FunctionManagerClientHelper.IsRightTypeCreation( FunctionManager.Instance, UIMapHelper.GetFunctionId( otherSheet ) ) && MapToolBarHelper.CheckCopyToCompatibility( sheet, otherSheet ) ) )
			{
				result.Add( MapToolKind.Export );
			}
			result.Add( MapToolKind.ExclusionZntZone );
			result.Add( MapToolKind.ExndSectorisationMap );
		}

		/// <summary>
		/// Méthode de vérification de la compatibilité de donnée d'une feuille de carte à l'autre
		/// </summary>
		/// <param name="firstSheet">Feuille de carte 1</param>
		/// <param name="secondSheet">Feuille de carte 2</param>
		public static bool CheckCopyToCompatibility( LookupSheet firstSheet, LookupSheet secondSheet )
		{
			// Each side is projected to the geometry types of its object business kinds, and the
			// result is true if any type appears on both sides. Intersect uses the default
			// equality for the geometry type. For example, {Polygon, Point} against {Line,
			// Polygon} gives true. An empty ObjectBusinessKinds on either sheet gives false, so
			// such a sheet never enables Export through another sheet.
			return firstSheet.SheetBusinessKind.ObjectBusinessKinds.Select( o => o.GeometryType ).Intersect( secondSheet.SheetBusinessKind.ObjectBusinessKinds.Select( o => o.GeometryType ) ).Any();

		}
		#endregion
	}
}
