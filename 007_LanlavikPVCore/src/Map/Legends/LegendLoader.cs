/*
 * Builds map legend blocs. LoadSheets reads sheet descriptions for the current domain. Run takes
 * one sheet, theme variable, filter and settings and turns them into a Bloc of legend lines with
 * counts, measures and ratios. Run stores the sheet and variable in fields and rewrites the
 * variable's aspect expressions. It then picks a loader by sheet kind; most loaders build a
 * filtered SQL query, wrap it to group rows per aspect, and read it through DbExtract or
 * DbExtractNumeric. Connect, Br and ThirdId must be set first. The static Collapse and SortLines
 * later merge blocs of one theme and order, deduplicate and relabel their lines.
 */
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core.Representation;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Map.SIE;
using Lanlavik.PV.Common.Map.SNA;
using Lanlavik.PV.Common.Map.Secondary;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Map.ZDH;
using Lanlavik.PV.Common.Map.Znt;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.SqlParsing;
using Lanlavik.PV.Core.Map.Representation;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data.SqlClient;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Map.Legends
{
   /// <summary>
   /// One instance keeps the connection, business result and third id used by every query. It also
   /// keeps the sheet and variable of the current Run call, which every private loader reads
   /// instead of taking them as arguments.
   /// </summary>
   public class LegendLoader
   {
      /// <summary>
      /// Handed to every DataAccessSession and to each helper service created here (numeric legend
      /// lookup, function substitution, runtime parameters, ALRARIX extractor), so it must be set
      /// before LoadSheets or Run.
      /// </summary>
      public Progiciel.Data.Connect Connect { get; set; }

      /// <summary>
      /// Each session records its failures in this result and is completed only if Br.IsSuccess is
      /// true when the session's reads end.
      /// </summary>
      public BusinessResult Br { get; set; }

      /// <summary>
      /// Forwarded to the numeric legend lookup, to AspectPvFctSubstitute and to the economic
      /// runtime parameters, so numeric schemes and substituted functions depend on it.
      /// </summary>
      public Guid ThirdId { get; set; }

      /// <summary>
      /// Returns one Sheet per requested id that has a row for the current domain. Ids with no such
      /// row are silently absent. The list is empty when sheetIds is empty or nothing matches.
      /// </summary>
      public List<Sheet> LoadSheets(IEnumerable<Guid> sheetIds)
      {
         var result = new List<Sheet>();

         // The sheet and its business kind may belong to either of the two domain ids, but the
         // Sheet_Domain row must belong to the current domain. SysName is a resource string built
         // by SqlQueryService from NameResourceId.
         string QUERY_KIND =
@"
SELECT 
    SD.SheetId, 
    SD.Name AS UserName, " +
    SqlQueryService.GetResourceStringFromTarget("SD.NameResourceId", "SysName") +@", 
    S.SheetBusinessKindId, 
    SBK.SheetBusinessKindKindId,
    SD.RightsLinkLevelId
FROM PV.Sheet_Domain SD
    INNER JOIN PV.Sheet S ON SD.SheetId = S.Id AND S.DomainId IN (@LanlavikDomainId, @DomainId)
        INNER JOIN PV.SheetBusinessKind SBK ON SBK.DomainId IN (@LanlavikDomainId, @DomainId) AND S.SheetBusinessKindId = SBK.Id
WHERE SD.DomainId = @DomainId AND SD.SheetId IN (SELECT Id FROM @SheetIds)
";

         using (var session = new DataAccessSession<DataAccessExceptionHandler>(Connect, Br))
         {
            using (var cmd = session.CreateSqlCommand(QUERY_KIND))
            {
               cmd.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
               cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
               // The ids are sent as a table-valued parameter and matched with IN, so a duplicated
               // id still yields a single row.
               cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SheetIds", sheetIds));

               using (var r = cmd.ExecuteReader())
               {
                  // The query has no ORDER BY, so the order of the returned sheets follows
                  // whatever the server returns, not the order of sheetIds.
                  while (r.Read())
                  {
                     var sheet = new Sheet();

                     sheet.Id = r.GetValue<Guid>("SheetId");
                     sheet.SheetBusinessKindId = r.GetValue<Guid>("SheetBusinessKindId");
                     // A user-given name wins; only when UserName is NULL does the resource-based
                     // SysName fill in. Both NULL leaves Name null.
                     sheet.Name = r.GetValue("UserName", (string)null);
                     if (sheet.Name == null)
                     {
                        sheet.Name = r.GetValue("SysName", (string)null);
                     }

                     // Both values are plain integer casts. A kind value outside the known enum
                     // members is stored as is and later reaches the default branch of Run, which
                     // throws.
                     sheet.Kind = (SheetBusinessKindKind)r.GetValue<int>("SheetBusinessKindKindId");
                     sheet.RightLinkLevel = (RightLinkLevel)r.GetValue<int>("RightsLinkLevelId");

                     result.Add(sheet);
                  }
               }
            }

            // On failure the session is disposed without Complete, but the sheets already read are
            // still returned.
            if (Br.IsSuccess)
            {
               session.Complete();
            }
         }

         return result;
      }

      /// <summary>
      /// Set at the start of Run. The loaders read its Theme, ThemeKind, Id, DefaultAspectId and
      /// both aspect path ASTs from here.
      /// </summary>
      private Representation.LegendVariable _variable;

      /// <summary>
      /// Set at the start of Run. SubstituteFct reads its Kind, and the switch in Run dispatches on
      /// it.
      /// </summary>
      private Sheet _sheet;

      /// <summary>
      /// Produces the legend for one sheet and variable. The filter must be of the concrete filter
      /// type matching sheet.Kind, because each case casts it, and a mismatched type throws
      /// InvalidCastException. Kinds with no loader throw NotImplementedException. The returned
      /// Bloc carries the inputs, one title, one sheet and the loaded lines, with display kind and
      /// ratios already set.
      /// </summary>
      public Bloc Run(Sheet sheet, Representation.LegendVariable variable, FilterBase filter, Common.Map.Config.MapSheetSettings sheetSettings)
      {
         // _sheet must be assigned before SubstituteFct runs, because the substitute object is
         // given _sheet.Kind; with the lines swapped it would see the previous call's sheet or a
         // null reference.
         _sheet = sheet;
         _variable = variable;

         // Substitue AspectPv functions in state of every variables
         SubstituteFct(_variable.Yield());
         // Sheet, settings, variable and filter are kept on the bloc because Collapse later
         // compares Variable.Theme and Sheet.SheetBusinessKindId, and merges MapSheetSettings.
         var result = new Bloc();

         result.Sheet = sheet;
         result.MapSheetSettings = sheetSettings;
         result.Variable = variable;
         result.Filter = filter;

         result.Titles = new List<string>();
         if (variable.Theme == Theme.ObjectKind)
            result.Titles.Add(sheet.Name); // Sheet sur une variable vide alors on prend le title de la sheet pour les individualiser
         else
            result.Titles.Add(variable.Name); // Sinon on prend le nom de la variable du thème

         // Sheets starts with this one sheet; Collapse appends the sheets of every bloc merged
         // into it.
         result.Sheets = new List<Sheet>();
         result.Sheets.Add(sheet);

         #region select bloc

         // Each branch hands either a plain line list or a SortedLines to result.Assign. The
         // raster, numeric and some exclusion loaders return SortedLines, which also carries
         // whether the lines are already in display order.
         switch (_sheet.Kind)
         {
            case SheetBusinessKindKind.Lots:
               result.Assign(LoadBlocPlot((PlotFilter)filter));
               break;

            case SheetBusinessKindKind.PlantedGrapes:
               result.Assign(LoadBlocPlantedGrape((PlantedGrapeFilter)filter));
               break;

            case SheetBusinessKindKind.Islets:
               result.Assign(LoadBlocIslet((IsletFilter)filter));
               break;

            case SheetBusinessKindKind.IsletsALRARIX:
               // The ALRARIX comparison theme identifies aspects by an integer kind instead of a guid,
               // so it has its own loader.
               if (_variable.Theme == Theme.ALRARIXComparisonKind) // Cas spéciale car un int est utilisé pour l'aspect au lieu d'une guid
                  result.Assign(LoadBlocAlrarixComparisonKind((IsletFilter)filter));
               else
                  result.Assign(LoadBlocIslet((IsletFilter)filter));
               break;

            case SheetBusinessKindKind.SpreadingUnit:
               result.Assign(LoadBlocSpreadingUnit((SpreadingUnitFilter)filter));
               break;

            case SheetBusinessKindKind.ExclusionCause:
               result.Assign(LoadBlocExclusionCause((ExclusionCauseFilter)filter));
               break;

            case SheetBusinessKindKind.ExclusionZone:
               result.Assign(LoadBlocExclusionZone((ExclusionZoneFilter)filter));
               break;

            case SheetBusinessKindKind.ExcludedArea:
               result.Assign(LoadBlocExcludedArea((ExcludedAreaFilter)filter));
               break;

            case SheetBusinessKindKind.ExclusionSPZone:
               result.Assign(LoadBlocExclusionSPZone((ExclusionSPZoneFilter)filter));
               break;

            case SheetBusinessKindKind.ExcludedSPArea:
               result.Assign(LoadBlocExcludedSPArea((ExcludedSPAreaFilter)filter));
               break;

            case SheetBusinessKindKind.ExcludedZntArea:
               result.Assign(LoadBlocExcludedZntArea((ExcludedZntAreaFilter)filter));
               break;

            case SheetBusinessKindKind.ExclusionZntZone:
               result.Assign(LoadBlocExclusionZntZone((ExclusionZntZoneFilter)filter));
               break;

            case SheetBusinessKindKind.Sie:
               result.Assign(LoadBlocSie((SIEFilter)filter));
               break;

            case SheetBusinessKindKind.Sna:
               result.Assign(LoadBlocSna((SnaFilter)filter));
               break;

            case SheetBusinessKindKind.Zdh:
               result.Assign(LoadBlocZdh(filter));
               break;

            case SheetBusinessKindKind.PlantedSeed:  // usage également pour les autres cultures et élevage (meme requete)
            case SheetBusinessKindKind.PlantedOakTreeSpecies:  // usage également pour les autres cultures et élevage (meme requete)
            case SheetBusinessKindKind.Breeding:     // usage également pour les autres cultures et élevage (meme requete)
               // With rights-level linking only the object kinds linked to this sheet's business
               // kind are listed, without counts or areas. Any other link level runs the filtered
               // secondary-object query, whose lines do carry counts and areas.
               if (sheet.RightLinkLevel == RightLinkLevel.Right) // meme requete mais en cas d'empathage des droits d'exploit on ne prend que les droits
                  result.Assign(LoadBlocObjectKind(sheet.SheetBusinessKindId));

               else
                  result.Assign(LoadBlocSecondaryObject((SecondaryObjectFilter)filter));
               break;

            case SheetBusinessKindKind.CadastralPlot:
               result.Assign(LoadBlocCadastralPlot((CadastralPlotFilter)filter));
               break;

            case SheetBusinessKindKind.SoilAnalysis:
               result.Assign(LoadBlocSoilAnalysis((SoilAnalysisFilter)filter));
               break;

            case SheetBusinessKindKind.Ground:
            case SheetBusinessKindKind.Equipment:
            case SheetBusinessKindKind.Organization:
            case SheetBusinessKindKind.Staff:
            case SheetBusinessKindKind.MaterialInventory:
            case SheetBusinessKindKind.OperatingCenter:
            case SheetBusinessKindKind.Material:
               // These kinds list the object business kinds linked to the sheet kind; the filter
               // is not used, and the lines carry no Count or Measure.
               result.Assign(LoadBlocObjectKind(_sheet.SheetBusinessKindId));
               break;

            case SheetBusinessKindKind.FertiPlot:
               result.Assign(LoadBlocFertiPlot((FertiPlotFilter)filter));
               break;

            case SheetBusinessKindKind.SentinelNdvi:
               // NB : cette sheet est toujours accompagnée d'un thème vide
               result.Assign(LoadBlocSentinelNdvi());
               break;

            case SheetBusinessKindKind.Geworks:
            case SheetBusinessKindKind.HierarchicalMap:
            case SheetBusinessKindKind.IsletOnMapService:
            case SheetBusinessKindKind.PlotOnMapService:
               // An empty list, so MakePercents returns at once and the bloc adds no lines when
               // merged.
               result.Items = new List<MapLegendLine>();
               // L'aspect est géré côté sheet
               break;

            case SheetBusinessKindKind.Individual:
               // Thrown for Individual sheets and, through default, for any kind not listed above.
               throw new NotImplementedException();  // Ne pas utiliser ce service pour la sheet Individual

            default:
               throw new NotImplementedException();
         }

         #endregion select bloc

         // Les sheets ont des domaines d'affectations différents
         // Dans le cas des shéma numériques il faut toujours utiliser la légende du schéma
         // Dans le cas des shéma centile il faut la légende de la sheet si elle existe
         if (sheetSettings == null || _variable.ThemeKind == ThemeKind.Raster || _variable.ThemeKind == ThemeKind.Numeric || _sheet.Kind == SheetBusinessKindKind.SentinelNdvi)
         {
            // Numeric, raster and Sentinel legends, or a sheet without settings, always show area
            // percentages. Every other case takes the display kind configured on the sheet
            // settings.
            SetAspectDisplayKind(result.Items, AspectDisplayKind.AreaPercent);
         }
         else
         {
            SetAspectDisplayKind(result.Items, sheetSettings.AspectDisplayKind);
         }

         // Computed last, after every line has been loaded, so ratios are shares of this bloc's
         // own total.
         MakePercents(result);

         return result;
      }

      /// <summary>
      /// Sets each line's Ratio to its Measure divided by the sum of all present measures. Example:
      /// measures 30, 10 and none give ratios 0.75, 0.25 and null. When all measures are zero,
      /// every line with a measure gets ratio 0 instead of dividing by zero.
      /// </summary>
      private static void MakePercents(Bloc bloc) 
      {
         if (bloc.Items.Count == 0)
            return;

         // Réinitialisation rations
         foreach (var item in bloc.Items)
         {
            // Ratios are reset first so that a line without a Measure never keeps a ratio from an
            // earlier computation.
            item.Ratio = null;
         }

         if (bloc.Items.All(item => !item.Measure.HasValue))
         {
            return; // Aucun mesure
         }

         // The filtered sequence is lazy and is enumerated twice, once for the sum and once for
         // the assignment; both passes see the same lines because nothing changes Measure in
         // between.
         var items = bloc.Items.Where(item => item.Measure.HasValue);
         double sum = items.Sum(item => (double)item.Measure.Value);
         foreach (var item in items)
         {
            item.Ratio = (float)(sum != 0 ? (double)item.Measure.Value / sum : 0);
         }
      }

      /// <summary>
      /// Merges every later bloc into the first earlier bloc of the same theme, in list order. For
      /// the ObjectKind theme the sheets must also share a business kind. Example: blocs A, B, C
      /// with themes X, Y, X leave A holding A's and C's lines, followed by B. The list is changed
      /// in place and merged blocs are removed from it.
      /// </summary>
      public static void Collapse(List<Bloc> blocs)
      {
         for (int i = 0; i < blocs.Count; i++)
         {
            var a = blocs[i];

            // A slot set to null was already merged into an earlier bloc and must not be used as a
            // target.
            if (a == null)
               continue; // Dans le cas ou la valeur a déjà était collapse

            for (int j = i + 1; j < blocs.Count; j++)
            {
               var b = blocs[j];

               if (b == null)
                  continue;

               if (a.Variable.Theme != b.Variable.Theme)
                  continue; // Collapse impossible entre différents thèmes

               // Si le thème de la variable est l'objectkind il n'y a pas de collapse (sauf pour ses variables particulières lots, gr, let.. mais c'est mieux actuellement que de ne jamais collapser l'objectkind)
               if (a.Variable.Theme == Theme.ObjectKind && a.Sheet.SheetBusinessKindId != b.Sheet.SheetBusinessKindId)
               {
                  // Same ObjectKind theme but different sheet business kinds: these blocs stay
                  // separate.
                  continue;
               }

               // Merged lines are appended unsorted. Sorted is cleared so that SortLines later
               // sorts and deduplicates the combined list.
               a.Items.AddRange(b.Items);
               a.Sorted = false;
               // The slot is nulled rather than removed so that the indexes i and j stay valid
               // during the loops; RemoveAll drops the nulls at the end.
               blocs[j] = null;

               a.Sheets.AddRange(b.Sheets);
               // Only ObjectKind blocs gather the titles of merged blocs, since their titles are
               // sheet names; other themes keep the first bloc's title.
               if (a.Variable.Theme == Theme.ObjectKind)
               {
                  a.Titles.AddRange(b.Titles);
               }

               // Display kind is recomputed from a's own settings and b's settings. Measures and
               // ratios are cleared, so merged lines show no count-based share anymore.
               SetAspectDisplayKind(a.Items, GetAspectDisplayKind(a.MapSheetSettings, b.MapSheetSettings));
               ClearMeasures(a.Items);
            }
         }

         // Removes the blocs that were merged, leaving one bloc per group in the order of the
         // first member.
         blocs.RemoveAll(item => item == null);
      }

      /// <summary>
      /// Blocs already flagged Sorted are left as is, which keeps the interval order of numeric and
      /// raster legends and the SQL ordering of sorted exclusion legends.
      /// </summary>
      public static void SortLines(IEnumerable<Bloc> blocs)
      {
         foreach (var bloc in blocs)
         {
            if (!bloc.Sorted)
            {
               // Sorting by aspect id and geometry type puts lines that LineAspectIdComparer
               // treats as equal next to each other, which the following Unique call relies on.
               bloc.Items.Sort(new LineAspectIdComparer());

               // Suppression de l'aspect inexploité
               int index = IC.Common.Std.Unique(bloc.Items, new LineAspectIdComparer());
               // Everything from the index returned by IC.Common.Std.Unique onward is removed, so
               // the list shrinks to the entries kept by that call.
               bloc.Items.RemoveRange(index, bloc.Items.Count - index);
               // Display order is by label, case-insensitive in the current culture, with ties
               // ordered by geometry type from highest to lowest.
               bloc.Items.Sort(new LineLabelComparer());
               // After the label sort, lines for one aspect that differ only by geometry type sit
               // together; all but the first get a blank label.
               RemoveConsecutiveSameLabels(bloc.Items);
            }
         }
      }
      
      /// <summary>
      /// Overwrites the display kind of every given line with the same value.
      /// </summary>
      private static void SetAspectDisplayKind(IEnumerable<MapLegendLine> items, Common.Map.AspectDisplayKind value)
      {
         foreach (var item in items)
         {
            item.AspectDisplayKind = value;
         }
      }

      /// <summary>
      /// Chooses a display kind from two optional settings. When only one is set, its kind wins.
      /// When neither is set, AreaPercent is used. When both are set, their common kind is used if
      /// they agree, otherwise AreaPercent. Example: Count and Count give Count, Count and
      /// AreaPercent give AreaPercent.
      /// </summary>
      private static Common.Map.AspectDisplayKind GetAspectDisplayKind(Common.Map.Config.MapSheetSettings a, Common.Map.Config.MapSheetSettings b)
      {
         if (a == null != (b == null))
         {
            return a == null ? b.AspectDisplayKind : a.AspectDisplayKind;
         }
         if (a == null)
         {
            return Common.Map.AspectDisplayKind.AreaPercent;
         }
         return a.AspectDisplayKind == b.AspectDisplayKind
            ? a.AspectDisplayKind
            : Common.Map.AspectDisplayKind.AreaPercent;
      }

      /// <summary>
      /// Used after a merge: lines lose both Measure and Ratio, and MakePercents is not called
      /// again by Collapse.
      /// </summary>
      private static void ClearMeasures(IEnumerable<MapLegendLine> items)
      {
         foreach (var item in items)
         {
            item.Measure = null;
            item.Ratio = null;
         }
      }

      /// <summary>
      /// Walks the lines in their current order and replaces with a single space the label of any
      /// line whose aspect id equals the last non-empty aspect id seen. Example: ids G, G, H, H get
      /// labels kept, blank, kept, blank. Lines with an empty aspect id are skipped and do not
      /// reset the comparison.
      /// </summary>
      private static void RemoveConsecutiveSameLabels(IList<MapLegendLine> items)
      {
         if (items.Count == 0)
         {
            return;
         }
         // The first line is always kept and its id seeds the comparison even when it is
         // Guid.Empty.
         var lastAspectId = items[0].Aspect.Id;
         for (int i = 1; i < items.Count; i++)
         {
            var itemAspectId = items[i].Aspect.Id;
            // Lines with an empty aspect id, such as those built from the default aspect, are
            // never blanked.
            if (itemAspectId == Guid.Empty)
            {
               continue;
            }
            if (itemAspectId != lastAspectId)
            {
               lastAspectId = itemAspectId;
               continue;
            }
            // A space rather than an empty string is written, so the label stays non-empty while
            // showing nothing.
            items[i].Label = " ";
         }
      }

      /// <summary>
      /// Rewrites the aspect label and aspect id ASTs of each variable produced by Yield(), using
      /// one AspectPvFctSubstitute configured with this loader's connection, result, third id and
      /// sheet kind. Variables whose ASTs are null are left untouched.
      /// </summary>
      private void SubstituteFct(IEnumerable<Representation.LegendVariable> variables)
      {
         // The same substitute object is reused for every variable, so only ThemeVariableId is
         // assigned inside the loop.
         var c = new AspectPvFctSubstitute();
         c.Connect = Connect;
         c.Br = Br;
         c.ThirdId = ThirdId;
         c.SheetBusinessKind = _sheet.Kind;
         foreach (var v in variables)
         {
            // ThemeVariableId is always the id of the variable passed to Run, not that of the
            // yielded variable v.
            c.ThemeVariableId = _variable.Id;
            if (v.AspectLabelPathAst != null)
               v.AspectLabelPathAst = c.Run(v.AspectLabelPathAst);
            if (v.AspectIdPathAst != null)
               v.AspectIdPathAst = c.Run(v.AspectIdPathAst);
         }
      }

      #region Plot

      /// <summary>
      /// Picks the plot loader for the variable's theme kind. Percentile is refused with
      /// NotSupportedException, and unknown kinds throw NotImplementedException.
      /// </summary>
      private SortedLines LoadBlocPlot(PlotFilter filter)
      {
         var result = new SortedLines();
         switch (_variable.ThemeKind)
         {
            case ThemeKind.List:
               result.Items = LoadBlocListPlot(filter);
               break;
            case ThemeKind.Numeric:
               result.Items = LoadBlocNumericPlot(filter);
               break;
            case ThemeKind.Raster:
               result.Items = LoadBlocRaster();
               break;
            case ThemeKind.Percentile:
               throw new NotSupportedException();
            default:
               throw new NotImplementedException();
         }
         // Numeric and raster lines come back from SQL ordered by interval bounds. Marking them
         // sorted makes SortLines keep that order instead of re-sorting by label.
         result.Sorted = _variable.ThemeKind == ThemeKind.Raster || _variable.ThemeKind == ThemeKind.Numeric ;
         return result;
      }

      /// <summary>
      /// Builds the filtered plot query with the columns GroupByAspectQuery expects: AspectId,
      /// Label, a constant GeometryType of 2 and the plot surface as Area. Only plots with geometry
      /// are counted.
      /// </summary>
      private List<MapLegendLine> LoadBlocListPlot(PlotFilter filter)
      {
         var queryBuilder = new PlotQueryBuilder();
         queryBuilder.Indent = 1;
         PlotFilterHelper.SetFilterNoSync(queryBuilder, filter);
         queryBuilder.OnlyWithGeometry = true;
         // The aspect id and label come from the variable's ASTs after SubstituteFct has rewritten
         // them, so Run must have replaced them before this point.
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("2 AS GeometryType");
         queryBuilder.Fields.Add("PV.Plot.Surface AS Area");
         queryBuilder.Build();

         // Groups the plot rows per aspect id, label and geometry type, giving one row per legend
         // entry with its plot count and summed surface.
         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : true, haveSort : false);
         // Plots whose aspect expression yields NULL are folded into one line with the variable's
         // default aspect id and the theme's default label.
         return DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));
      }

      /// <summary>
      /// Counts the filtered plots per interval of the numeric scheme found for the variable and
      /// third id. Every interval gets a line, even when it contains no plot.
      /// </summary>
      private List<MapLegendLine> LoadBlocNumericPlot(PlotFilter filter)
      {
         var result = new List<MapLegendLine>();

         // Lecture du schéma numérique
         var numericLegendId = new NumericLegendDalService { Connect = Connect, Br = Br }.GetNumericLegendId(_variable.Id, ThirdId).Item1;

         // Extraction MapObjectIds
         List<Guid> mapObjectIds = GetMapObjectIds(filter);

         // The filter is applied once through GetMapObjectIds; this second query is restricted to
         // those map object ids, and the same id list also feeds the runtime parameters.
         var queryBuilder = new PlotQueryBuilder();
         queryBuilder.MapObjectIds = mapObjectIds;
         queryBuilder.OnlyWithGeometry = true;
         queryBuilder.Indent = 1;
         // The aspect id AST yields the numeric value that is compared with the interval bounds,
         // here exposed as Value rather than as an aspect id.
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "Value");
         queryBuilder.Fields.Add("PV.Plot.Surface AS Surface");
         queryBuilder.Build();

         // The right outer join keeps every interval. A plot falls into an interval when Min <=
         // Value < Max, and a NULL bound is replaced by the large constant shown. Example:
         // intervals (none, 10), [10, 20) and [20, none) with plot values 5, 12 and 15 of areas 1,
         // 2 and 3 give Qty 1, 2 and 0 with areas 1, 5 and 0. A plot with a NULL value matches no
         // interval and is not counted.
         const string EXPRESSION = @"
SELECT NLI.AspectId, COUNT(Surface) AS Qty, ISNULL(CAST(SUM(Surface) AS float), 0) AS TotalArea, 2 AS GeometryType, NLI.Min, NLI.Max
FROM (
{0}
) V
RIGHT OUTER JOIN (
   SELECT AspectId, Min, Max
   FROM PV.NumericLegendInterval
   WHERE DomainId IN (@LanlavikDomainId, @DomainId) AND NumericLegendId = @NumericLegendId
   ) NLI ON V.Value >= ISNULL(NLI.Min, -99999999999) AND V.Value < ISNULL(NLI.Max, +99999999999) 
GROUP BY NLI.AspectId, NLI.Min, NLI.Max
ORDER BY NLI.Min, NLI.Max
";

         // Only the inner query is placed into {0}; parameters stay as SQL parameters.
         string query = string.Format(CultureInfo.InvariantCulture, EXPRESSION, queryBuilder.Query);
         // The scheme id and the first domain id are added here. The runtime parameters are added
         // next, after the builder's own parameters.
         queryBuilder.Params.Add(SqlQueryService.CreateGuidParameter("@NumericLegendId", numericLegendId));
         queryBuilder.Params.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
         AddRuntimeSqlParameters(mapObjectIds, queryBuilder.Params);

         // Rows are read with interval labels; an interval whose aspect id is NULL becomes the
         // default aspect with the theme's default label.
         result = DbExtractNumeric(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));

         return result;
      }

      #endregion

      #region FertiPlot

      /// <summary>
      /// Same dispatch as for plots, but returns the plain list; Sorted is therefore not set here,
      /// even for numeric and raster kinds.
      /// </summary>
      private List<MapLegendLine> LoadBlocFertiPlot(FertiPlotFilter filter)
      {
         switch (_variable.ThemeKind)
         {
            case ThemeKind.List:
               return LoadBlocListFertiPlot(filter);

            case ThemeKind.Numeric:
               return LoadBlocNumericFertiPlot(filter);

            case ThemeKind.Raster:
               return LoadBlocRaster();

            case ThemeKind.Percentile:
               throw new NotSupportedException();

            default:
               throw new NotImplementedException();
         }
      }

      /// <summary>
      /// Same column contract as the plot list loader, but built on the FertiPlot query builder and
      /// its filter helper.
      /// </summary>
      private List<MapLegendLine> LoadBlocListFertiPlot(FertiPlotFilter filter)
      {
         var queryBuilder = new FertiPlotQueryBuilder();
         FertiPlotFilterHelper.SetFilterNoSync(queryBuilder, filter);
         queryBuilder.OnlyWithGeometry = true;
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("2 AS GeometryType");
         queryBuilder.Fields.Add("PV.Plot.Surface AS Area");
         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea: true, haveSort: false);
         return DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));
      }

      /// <summary>
      /// Same as the numeric plot loader on the FertiPlot builder. Here SUM is not wrapped in
      /// ISNULL, so an interval with no plot returns a NULL TotalArea, and its line gets no Measure
      /// rather than 0.
      /// </summary>
      private List<MapLegendLine> LoadBlocNumericFertiPlot(FertiPlotFilter filter)
      {
         var result = new List<MapLegendLine>();

         // Lecture du schéma numérique
         var numericLegendId = new NumericLegendDalService
         {
            Connect = Connect,
            Br = Br
         }.GetNumericLegendId(_variable.Id, ThirdId).Item1;

         // Extraction MapObjectIds
         List<Guid> mapObjectIds = GetMapObjectIds(filter);

         var queryBuilder = new FertiPlotQueryBuilder();
         queryBuilder.MapObjectIds = mapObjectIds;
         queryBuilder.OnlyWithGeometry = true;
         queryBuilder.Indent = 1;
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "Value");
         queryBuilder.Fields.Add("PV.Plot.Surface AS Surface");
         queryBuilder.Build();

         const string EXPRESSION = @"
SELECT NLI.AspectId, COUNT(Surface) AS Qty, CAST(SUM(Surface) AS float) AS TotalArea, 2 AS GeometryType, NLI.Min, NLI.Max
FROM (
{0}
) V
RIGHT OUTER JOIN (
   SELECT AspectId, Min, Max
   FROM PV.NumericLegendInterval
   WHERE DomainId IN (@LanlavikDomainId, @DomainId) AND NumericLegendId = @NumericLegendId
   ) NLI ON V.Value >= ISNULL(NLI.Min, -99999999999) AND V.Value < ISNULL(NLI.Max, +99999999999) 
GROUP BY NLI.AspectId, NLI.Min, NLI.Max
ORDER BY NLI.Min, NLI.Max
";

         string query = string.Format(CultureInfo.InvariantCulture, EXPRESSION, queryBuilder.Query);
         queryBuilder.Params.Add(SqlQueryService.CreateGuidParameter("@NumericLegendId", numericLegendId));
         queryBuilder.Params.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
         AddRuntimeSqlParameters(mapObjectIds, queryBuilder.Params);

         result = DbExtractNumeric(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));

         return result;
      }

      #endregion

      /// <summary>
      /// Planted grapes use the map object surface as Area rather than a plot surface, and only
      /// rows with geometry are counted.
      /// </summary>
      private List<MapLegendLine> LoadBlocPlantedGrape(PlantedGrapeFilter filter)
      {
         var queryBuilder = new PlantedGrapeQueryBuilder();
         PlantedGrapeFilterHelper.SetFilter(queryBuilder, filter);
         queryBuilder.OnlyWithGeometry = true;
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("2 AS GeometryType");
         queryBuilder.Fields.Add("PV.MapObject.MapSurface AS Area");  
         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : true, haveSort : false);
         return DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));
      }

      #region Islet

      /// <summary>
      /// Islets are filtered to those with geometry, and the map object surface is summed per
      /// aspect.
      /// </summary>
      private List<MapLegendLine> LoadBlocIslet(IsletFilter filter)
      {
         var queryBuilder = new IsletQueryBuilder();
         IsletFilterHelper.SetFilter(queryBuilder, filter);
         queryBuilder.GeometryFilter = GeometryFilter.WithGeometry;
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("2 AS GeometryType");
         queryBuilder.Fields.Add("PV.MapObject.MapSurface AS Area");
         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : true, haveSort : false);
         return DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));
      }
      /// <summary>
      /// Maps each ALRARIX comparison kind to the resource key of its legend label; any other value
      /// throws NotSupportedException.
      /// </summary>
      private static string GetAlrarixComparisonKindResourceId(ALRARIXComparisonKind kind)
      {
         switch (kind)
         {
            case ALRARIXComparisonKind.None:
               return "Core.Parcels.Islet.InputIsletForm.WithoutALRARIXComparison";
            case ALRARIXComparisonKind.Missing:
               return "Core.Parcels.Islet.InputIsletForm.ALRARIXComparisonMissing";
            case ALRARIXComparisonKind.DifferentGeometry:
               return "Core.Parcels.Islet.InputIsletForm.ALRARIXComparisonDifferentGeometry";
            case ALRARIXComparisonKind.DifferentCode:
               return "Core.Parcels.Islet.InputIsletForm.ALRARIXComparisonDifferentCode";
            case ALRARIXComparisonKind.Equal:
               return "Core.Parcels.Islet.InputIsletForm.ALRARIXComparisonEqual";
         }
         throw new NotSupportedException();
      }

      /// <summary>
      /// Holds only what the ALRARIX legend needs per islet: its map object id and its area.
      /// </summary>
      private class Islet
      {
         public Guid MapObjectId { get; set; }
         public double Area { get; set; }
      }

      /// <summary>
      /// Runs the islet query with the given filter, keeping only islets with geometry, and returns
      /// map object id and area for each row.
      /// </summary>
      private List<Islet> LoadIslets(IsletFilter filter)
      {
         var queryBuilder = new IsletQueryBuilder();
         IsletFilterHelper.SetFilter(queryBuilder, filter);
         queryBuilder.GeometryFilter = GeometryFilter.WithGeometry;
         queryBuilder.Fields.Add("PV.Islet.MapObjectId");
         queryBuilder.Fields.Add("PV.MapObject.MapSurface AS Area");
         queryBuilder.Build();

         var islets = new List<Islet>();
         using (var session = new DataAccessSession<DataAccessExceptionHandler>(Connect, Br))
         {
            using (var cmd = session.CreateSqlCommand(queryBuilder.Query))
            {
               queryBuilder.CopyParams(cmd.Parameters);

               using (var r = cmd.ExecuteReader())
               {
                  while (r.Read())
                  {
                     var islet = new Islet();
                     // Columns are read by position, so the field order added above (id first,
                     // then area) must stay unchanged.
                     islet.MapObjectId = r.GetGuid(0);
                     islet.Area = r.GetDouble(1);
                     islets.Add(islet);
                  }
               }
            }

            if (Br.IsSuccess)
            {
               session.Complete();
            }
         }
         return islets;
      }

      /// <summary>
      /// Builds one legend line per ALRARIX comparison aspect by counting islets and summing their
      /// areas in memory, instead of grouping in SQL. Example: islets of area 1.5 and 2.0 mapped to
      /// the same aspect give one line with Count 2 and Measure 3.5.
      /// </summary>
      private List<MapLegendLine> LoadBlocAlrarixComparisonKind(IsletFilter filter)
      {
         // Mapping MapObjectId -> Islet
         var islets = LoadIslets(filter).ToDictionary(item => item.MapObjectId);

         using (var extractor = new AlrarixComparisonAspectExtractor(Connect, Br))
         {
            // The extractor gives, for each islet map object id it handles, the aspect id of its
            // comparison kind.
            var aspectIds = extractor.Extract(islets.Keys.ToList());

            // Mapping AspectId -> ALRARIXComparisonKind
            var aspects = extractor.AspectIds.ToDictionary(item => item.Value, item => item.Key);

            var dico = new Dictionary<Guid, MapLegendLine>();
            foreach (var item in aspectIds)
            {
               Guid objectId = item.Key;
               Guid aspectId = item.Value;

               // Each key returned by the extractor is looked up in the islet dictionary, which
               // throws if the extractor returns an id that was not passed in.
               var islet = islets[objectId];

               MapLegendLine line;
               // A line is created the first time an aspect id is seen and then reused, so each
               // aspect appears once whatever the number of islets.
               if (!dico.TryGetValue(aspectId, out line))
               {
                  var kind = aspects[aspectId];

                  line = new MapLegendLine();
                  line.Aspect = new Aspect();
                  line.Aspect.Id = aspectId;
                  line.Count = 0;
                  line.Measure = 0;
                  // The label comes from the resource key of the kind; these lines get no
                  // AspectGeometryType.
                  line.Label = ApplicationResources.Instance.GetString(GetAlrarixComparisonKindResourceId(kind));

                  dico.Add(aspectId, line);
               }

               line.Count = line.Count + 1;
               // The islet area, read as a double, is converted to decimal and accumulated in
               // Measure.
               line.Measure = line.Measure + (decimal)islet.Area;
            }

            // Join Islets based on ALRARIX Comparison Kind
            return dico.Values.ToList();
         }
      }

      #endregion

      #region SpreadingUnit

      /// <summary>
      /// Spreading units are grouped per aspect with the map object surface as Area; SetFilter
      /// receives null as its third argument.
      /// </summary>
      private List<MapLegendLine> LoadBlocSpreadingUnit(SpreadingUnitFilter filter)
      {
         var queryBuilder = new SpreadingUnitQueryBuilder();
         SpreadingUnitFilterHelper.SetFilter(queryBuilder, filter, null);
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("2 AS GeometryType");
         queryBuilder.Fields.Add("PV.MapObject.MapSurface AS Area");
         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : true, haveSort : false);

         // En fonction  des valeurs des thèmes, la légende aspect peut contenir des valeurs inexploitées (ex Pas d'urgence) afin de pouvoir
         // Distinguer visuellement les valeurs d'un thème.
         // La fonction DbExtrac ne retourne que les valeurs exploitées.
         return DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));
      }

      #endregion SPeadingUnit

      #region ExclusionCause

      /// <summary>
      /// Exclusion causes take their GeometryType from the object business kind instead of a
      /// constant, so one aspect may yield several lines, one per geometry type.
      /// </summary>
      private List<MapLegendLine> LoadBlocExclusionCause(ExclusionCauseFilter filter)
      {
         var queryBuilder = new ExclusionCauseQueryBuilder();

         ExclusionCauseFilterHelper.SetFilterNoSync(queryBuilder, filter);

         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         // ExclusionCauseKind = Quoi
         queryBuilder.Fields.Add("CASE PV.ObjectBusinessKind.MapObjectKindId WHEN 0 THEN 0 WHEN 1 THEN 1 ELSE 2 END AS GeometryType");
         queryBuilder.Fields.Add("PV.MapObject.MapSurface AS Area");
         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : true, haveSort : false);
         return DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));
      }

      #endregion

      #region ExclusionZone

      /// <summary>
      /// Exclusion zones use the same column layout as the other area-based loaders, with a
      /// constant GeometryType of 2.
      /// </summary>
      private List<MapLegendLine> LoadBlocExclusionZone(ExclusionZoneFilter filter)
      {
         var queryBuilder = new ExclusionZoneQueryBuilder();

         ExclusionZoneFilterHelper.SetFilter(queryBuilder, filter, null);

         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("2 AS GeometryType");
         queryBuilder.Fields.Add("PV.MapObject.MapSurface AS Area");
         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : true, haveSort : false);
         return DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));
      }

      #endregion

      #region ExcludedArea

      /// <summary>
      /// For the ObjectKind theme the object kind id is added as Sort, the grouped query orders by
      /// it, and haveSort travels with the lines into SortedLines. For other themes no Sort column
      /// is added.
      /// </summary>
      private SortedLines LoadBlocExcludedArea(ExcludedAreaFilter filter)
      {
         var queryBuilder = new ExcludedAreaQueryBuilder();

         ExcludedAreaFilterHelper.SetFilter(queryBuilder, filter, null);
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("2 AS GeometryType");
         queryBuilder.Fields.Add("PV.MapObject.MapSurface AS Area");
         // The Sort column is added only when GroupByAspectQuery is told to group and order by it;
         // the two must agree or the outer query refers to a missing column.
         var haveSort = _variable.Theme == Theme.ObjectKind;
         if (haveSort)
         {
            queryBuilder.Fields.Add("PV.ObjectBusinessKind.ObjectKindId AS Sort");
         }

         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : true, haveSort : haveSort);
         // The ordering set by ORDER BY Sort is only useful if the lines are not re-sorted by
         // label, which is why haveSort is passed along with them.
         return new SortedLines(DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme)), haveSort);
      }

      #endregion

      #region ExclusionSPZone

      /// <summary>
      /// Same layout as the exclusion zone loader, built on the SP-zone query builder and filter
      /// helper.
      /// </summary>
      private List<MapLegendLine> LoadBlocExclusionSPZone(ExclusionSPZoneFilter filter)
      {
         var queryBuilder = new ExclusionSPZoneQueryBuilder();

         ExclusionSPZoneFilterHelper.SetFilter(queryBuilder, filter, null);

         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("2 AS GeometryType");
         queryBuilder.Fields.Add("PV.MapObject.MapSurface AS Area");
         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : true, haveSort : false);
         return DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));
      }

      #endregion

      #region ExcludedSPArea

      /// <summary>
      /// Same as LoadBlocExcludedArea on the SP-area builder: an optional Sort column for the
      /// ObjectKind theme, with matching ordering.
      /// </summary>
      private SortedLines LoadBlocExcludedSPArea(ExcludedSPAreaFilter filter)
      {
         var queryBuilder = new ExcludedSPAreaQueryBuilder();

         ExcludedSPAreaFilterHelper.SetFilter(queryBuilder, filter, null);
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("2 AS GeometryType");
         queryBuilder.Fields.Add("PV.MapObject.MapSurface AS Area");
         var haveSort = _variable.Theme == Theme.ObjectKind;
         if (haveSort)
         {
            queryBuilder.Fields.Add("PV.ObjectBusinessKind.ObjectKindId AS Sort");
         }

         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : true, haveSort : haveSort);
         return new SortedLines(DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme)), haveSort);
      }

      #endregion

      #region ExcludedZnt

      /// <summary>
      /// Same pattern as the other excluded-area loaders; the Sort column is added only for the
      /// ObjectKind theme.
      /// </summary>
      private SortedLines LoadBlocExcludedZntArea(ExcludedZntAreaFilter filter)
      {
         var queryBuilder = new ExcludedZntAreaQueryBuilder();

         ExcludedZntAreaFilterHelper.SetFilter(queryBuilder, filter);
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("2 AS GeometryType");
         queryBuilder.Fields.Add("MapObject.MapSurface AS Area");
         var haveSort = _variable.Theme == Theme.ObjectKind;
         if (haveSort)
         {
            queryBuilder.Fields.Add("PV.ObjectBusinessKind.ObjectKindId AS Sort");
         }

         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : true, haveSort : haveSort);
         return new SortedLines(DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme)), haveSort);
      }

      /// <summary>
      /// Same layout as the other exclusion zone loaders, built on the Znt builder and filter
      /// helper.
      /// </summary>
      private List<MapLegendLine> LoadBlocExclusionZntZone(ExclusionZntZoneFilter filter)
      {
         var queryBuilder = new ExclusionZntZoneQueryBuilder();

         ExclusionZntZoneFilterHelper.SetFilter(queryBuilder, filter);

         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("2 AS GeometryType");
         queryBuilder.Fields.Add("MapObject.MapSurface AS Area");
         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : true, haveSort : false);
         return DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));
      }

      #endregion

      #region Sie

      /// <summary>
      /// SIE lines use the geometry type from the object business kind and a weighted Area instead
      /// of a raw surface.
      /// </summary>
      private List<MapLegendLine> LoadBlocSie(SIEFilter filter)
      {
         var queryBuilder = new SIEQueryBuilder();

         SieFilterHelper.SetFilter(queryBuilder, filter, null);
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("CASE PV.ObjectBusinessKind.MapObjectKindId WHEN 0 THEN 0 WHEN 1 THEN 1 ELSE 2 END AS GeometryType");
         // Area is the SIE kind coefficient times a quantity picked by object kind id: the
         // constant 10000 for one id, the Sie surface for two ids, and otherwise the Sie length
         // times 10000.
         queryBuilder.Fields.Add("PV_System.SIEKind.Coefficient * CASE PV.ObjectBusinessKind.ObjectKindId WHEN 44 THEN 10000 WHEN 51 THEN PV.Sie.Surface WHEN 53 THEN PV.Sie.Surface ELSE PV.Sie.Length * 10000 END AS Area");
         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : true, haveSort : false);
         return DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));
      }

      #endregion

      #region Sna

      /// <summary>
      /// SNA lines take their GeometryType from the object business kind and their Area from the
      /// map object surface.
      /// </summary>
      private List<MapLegendLine> LoadBlocSna(SnaFilter filter)
      {
         var queryBuilder = new SnaQueryBuilder();

         SnaFilterHelper.SetFilter(queryBuilder, filter, null);
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("CASE PV.ObjectBusinessKind.MapObjectKindId WHEN 0 THEN 0 WHEN 1 THEN 1 ELSE 2 END AS GeometryType");
         queryBuilder.Fields.Add("PV.MapObject.MapSurface AS Area");
         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : true, haveSort : false);
         return DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));
      }

      #endregion

      #region Zdh

      /// <summary>
      /// This loader takes the base filter type directly, so no cast can fail here.
      /// </summary>
      private List<MapLegendLine> LoadBlocZdh(FilterBase filter)
      {
         var queryBuilder = new ZDHQueryBuilder();
         ZdhFilterHelper.SetFilter(queryBuilder, filter, null);
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("2 AS GeometryType");
         queryBuilder.Fields.Add("PV.MapObject.MapSurface AS Area");
         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : true, haveSort : false);
         return DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));
      }

      #endregion

      #region SecondaryObject

      /// <summary>
      /// Used for planted seed, oak species and breeding sheets when they are not linked at rights
      /// level, with geometry type taken from the object business kind.
      /// </summary>
      private List<MapLegendLine> LoadBlocSecondaryObject(SecondaryObjectFilter filter)
      {
         var queryBuilder = new SecondaryObjectQueryBuilder();

         SecondaryObjectFilterHelper.SetFilter(queryBuilder, filter);
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("CASE PV.ObjectBusinessKind.MapObjectKindId WHEN 0 THEN 0 WHEN 1 THEN 1 ELSE 2 END AS GeometryType");
         queryBuilder.Fields.Add("MapObject.MapSurface AS Area");
         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : true, haveSort : false);
         return DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));
      }

      #endregion

      #region CadastralPlot

      /// <summary>
      /// Cadastral plots with geometry are grouped per aspect, with the cadastral surface as Area.
      /// </summary>
      private List<MapLegendLine> LoadBlocCadastralPlot(CadastralPlotFilter filter)
      {
         var queryBuilder = new CadastralPlotQueryBuilder();

         CadastralPlotFilterHelper.SetFilter(queryBuilder, filter, null);
         queryBuilder.GeometryFilter = GeometryFilter.WithGeometry;
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("2 AS GeometryType");
         queryBuilder.Fields.Add("PV.CadastralPlot.Surface AS Area");
         queryBuilder.Build();

         // The grouped query is built from the select, from, where and order-by parts instead of
         // the full Query, so that the builder's declarations stay outside the derived table.
         var query = GroupByAspectQuery(queryBuilder.Select + queryBuilder.From + queryBuilder.Where + queryBuilder.OrderBy, haveArea : true, haveSort : false);

         // The declarations are placed in front of the grouping query, because SQL declarations
         // cannot appear inside a derived table.
         return DbExtract(queryBuilder.Declarations + query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));
      }

      #endregion

      #region SoilAnalysis

      /// <summary>
      /// Soil analyses have no area: GeometryType is 0 and TotalArea is NULL, so lines get counts
      /// but no Measure, and MakePercents leaves their ratios null.
      /// </summary>
      private List<MapLegendLine> LoadBlocSoilAnalysis(SoilAnalysisFilter filter)
      {
         var queryBuilder = new SoilAnalysisQueryBuilder();

         SoilAnalysisFilterHelper.SetFilter(queryBuilder, filter, null);
         queryBuilder.Fields.Add(_variable.AspectIdPathAst, "AspectId");
         queryBuilder.Fields.Add(_variable.AspectLabelPathAst, "Label");
         queryBuilder.Fields.Add("0 AS GeometryType");
         queryBuilder.Build();

         var query = GroupByAspectQuery(queryBuilder.Query, haveArea : false, haveSort : false);
         return DbExtract(query, queryBuilder.Params, _variable.DefaultAspectId, GetDefaultLabel(_variable.Theme));
      }

      #endregion

      #region Raster

      /// <summary>
      /// Lists the intervals of the numeric scheme for the variable and third id without reading
      /// any object: Qty is 0 and TotalArea is NULL for each line.
      /// </summary>
      private List<MapLegendLine> LoadBlocRaster()
      {
         // Lecture du schéma numérique
         Guid numericLegendId = new NumericLegendDalService { Connect = Connect, Br = Br }.GetNumericLegendId(_variable.Id, ThirdId).Item1;

         const string QUERY = @"
SELECT NLI.AspectId, 0 AS Qty, NULL AS TotalArea, 2 AS GeometryType, NLI.Min, NLI.Max
FROM PV.NumericLegendInterval NLI
WHERE NLI.DomainId IN (@LanlavikDomainId, @DomainId) AND NLI.NumericLegendId = @NumericLegendId
ORDER BY NLI.Min
";

         var queryParameters = new List<SqlParameter>();
         queryParameters.Add(SqlQueryService.CreateGuidParameter("@NumericLegendId", numericLegendId));
         queryParameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
         queryParameters.Add(SqlQueryService.CreateDomainIdParameter("@DomainId"));

         // Guid.Empty and an empty label are used for rows without an aspect id, and for intervals
         // with neither bound.
         return DbExtractNumeric(QUERY, queryParameters, Guid.Empty, string.Empty);
      }

      #endregion

      #region ObjectKind

      /// <summary>
      /// Lists the object business kinds linked to the sheet business kind in the current domain.
      /// Each row gives an aspect, a label and a geometry type, but no count or area.
      /// </summary>
      private List<MapLegendLine> LoadBlocObjectKind(Guid sheetBusinessKindId)
      {
         // The label is the object kind's own name, or a resource string built from its ResourceId
         // when the name is NULL.
         string QUERY = @"
SELECT
    OBK.AspectId AS AspectId, 
    ISNULL(OBK.Name, " + SqlQueryService.GetResourceString("OBK.ResourceId") + @") AS Label,
    CASE OBK.MapObjectKindId WHEN 0 THEN 0 WHEN 1 THEN 1 ELSE 2 END AS GeometryType,
    NULL AS Qty,
    NULL AS TotalArea
FROM PV.SheetBusinessKind SBK
   INNER JOIN PV.ObjectBusKind_SheetBusKind OBK_SBK ON SBK.Id = OBK_SBK.SheetBusinessKindId AND OBK_SBK.DomainId = @DomainId
      INNER JOIN PV.ObjectBusinessKind OBK ON OBK_SBK.DomainId = OBK.DomainId AND OBK_SBK.ObjectBusinessKindId = OBK.Id
WHERE 
    SBK.DomainId IN (@LanlavikDomainId, @DomainId)
    AND SBK.Id = @SheetBusinessKindId
";

         var queryParameters = new List<SqlParameter>();
         queryParameters.Add(new SqlParameter("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId()));
         queryParameters.Add(new SqlParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));
         queryParameters.Add(new SqlParameter("@SheetBusinessKindId", sheetBusinessKindId));

         // Since Qty and TotalArea are NULL, the lines get neither Count nor Measure, and no ratio
         // is computed later.
         return DbExtract(QUERY, queryParameters, Guid.Empty, string.Empty);
      }

      #endregion ObjectKind

      #region et d'autres

      /// <summary>
      /// Sentinel Ndvi
      /// </summary>
      /// <returns></returns>
      private static SortedLines LoadBlocSentinelNdvi()
      {
         // Flagged as sorted so that SortLines keeps the order of MapHelper's items.
         var result = new SortedLines();
         result.Sorted = true;
         result.Items = new List<MapLegendLine>();
         foreach (var item in MapHelper.GetSentinelLegendItems())
         {
            var line = new MapLegendLine();
            line.Aspect = new Aspect();
            // A fresh random aspect id is generated for each line on each call, so these ids never
            // match those of another call.
            line.Aspect.Id = Guid.NewGuid();
            line.Aspect.AspectSurface = new AspectSurface();
            line.Aspect.AspectSurface.LineStyle = LineStyle.Solid;
            // Each helper item provides a fill colour and a resource key for the label; the
            // outline is always solid.
            line.Aspect.AspectSurface.FillColor = item.Item1;
            line.Label = ApplicationResources.Instance.GetString(item.Item2);
            result.Items.Add(line);
         }

         return result;
      }

      #endregion

      #region Utils

      /// <summary>
      /// Runs the plot filter alone, keeping plots with geometry, to get the map object ids used by
      /// the numeric plot query and its runtime parameters.
      /// </summary>
      private List<Guid> GetMapObjectIds(PlotFilter filter)
      {
         PlotQueryBuilder builder = new();
         PlotFilterHelper.SetFilterNoSync(builder, filter);
         builder.OnlyWithGeometry = true;
         builder.Fields.Add("PV.Plot.MapObjectId");
         builder.Build();
         return GetMapObjectIds(builder.Query, builder.Params);
      }

      /// <summary>
      /// FertiPlot counterpart of the plot overload, with the same geometry restriction.
      /// </summary>
      private List<Guid> GetMapObjectIds(FertiPlotFilter filter)
      {
         var builder = new FertiPlotQueryBuilder();
         FertiPlotFilterHelper.SetFilterNoSync(builder, filter);
         builder.OnlyWithGeometry = true;
         builder.Fields.Add("PV.Plot.MapObjectId");
         builder.Build();
         return GetMapObjectIds(builder.Query, builder.Params);
      }

      /// <summary>
      /// Executes the query and reads the first column of each row as a Guid. An empty result gives
      /// an empty list.
      /// </summary>
      private List<Guid> GetMapObjectIds(string query, IList<SqlParameter> parameters)
      {
         List<Guid> result = new List<Guid>();
         using (var session = new DataAccessSession<DataAccessExceptionHandler>(Connect, Br))
         {
            using (var cmd = session.CreateSqlCommand(query))
            {
               // The builder's own parameter objects are attached to this command.
               foreach (var item in parameters)
               {
                  cmd.Parameters.Add(item);
               }

               using (var r = cmd.ExecuteReader())
               {
                  while (r.Read())
                  {
                     result.Add(r.GetGuid(0));
                  }
               }
            }

            if (Br.IsSuccess)
            {
               session.Complete();
            }
         }

         return result;
      }

      /// <summary>
      /// Collects the names of the table variables referenced in the aspect id AST; the second
      /// argument of FindVariables.Execute is passed as null.
      /// </summary>
      private static List<string> GetTableVariables(AstNode aspectIdPath)
      {
         List<string> res = new(); 
         FindVariables.Execute(
            aspectIdPath, 
            null, 
            tbl => res.Add(tbl.Name)
         );
         return res;
      }

      /// <summary>
      /// Appends, to the parameter list of the numeric query, the runtime parameters needed by the
      /// aspect id expression. Economic parameters are chosen from the table variable names used in
      /// that expression, TFI parameters from the theme, and each one builds its SqlParameters from
      /// the map object ids.
      /// </summary>
      private void AddRuntimeSqlParameters(IList<Guid> mapObjectIds, IList<SqlParameter> dst)
      {
         var usedParameters = GetTableVariables(_variable.AspectIdPathAst);

         var allParameters = new List<RuntimeSqlParameter>();
         EconomicRuntimeParameters.Add(Connect, Br, ThirdId, usedParameters, allParameters);
         TfiRuntimeParameters.Add(Connect, Br, _variable.Theme, allParameters);
         // The order in which parameters are appended follows the two Add calls: economic
         // parameters first, then TFI ones.
         foreach (var par in allParameters)
         {
            foreach (var p in par.GetParameters(mapObjectIds))
            {
               dst.Add(p);
            }
         }
      }
      
      /// <summary>
      /// Returns the index of the first column whose name matches exactly, with case sensitivity,
      /// or -1 when no column matches, so a missing column is not an error here.
      /// </summary>
      private static int GetOrdinalSafe(IDataReader r, string colName)
      {
         for (int i = 0; i < r.FieldCount; i++)
         {
            var name = r.GetName(i);
            if (name == colName)
            {
               return i;
            }
         }
         return -1;
      }

      /// <summary>
      /// Wraps an inner query as the derived table T and returns one row per AspectId, Label and
      /// GeometryType, with a row count as Qty and the summed Area as TotalArea. The inner query
      /// must expose those columns, plus Area when haveArea is true and Sort when haveSort is true.
      /// Example: rows (A, Vine, 2, 1.5), (A, Vine, 2, 2.0) and (B, Wheat, 2, 3.0) give (A, Vine,
      /// 2, 2, 3.5) and (B, Wheat, 2, 1, 3.0).
      /// </summary>
      private static string GroupByAspectQuery(string query, bool haveArea, bool haveSort)
      {
         string result =
             string.Format(
@"
SELECT
    AspectId, 
    Label, 
    GeometryType, 
    COUNT(*) AS Qty, 
    {1} AS TotalArea
FROM (
{0}
) T
GROUP BY AspectId, Label, GeometryType", query, haveArea ? "CAST(SUM(Area) AS float)" : "NULL");
         // Sort is appended to the GROUP BY list and also used for ordering, which requires a
         // single Sort value per group for the order to be stable.
         if (haveSort)
         {
            result += @", Sort
ORDER BY Sort";
         }
         // A trailing newline keeps the query separate from anything appended after it.
         result += "\n";
         return result;
      }

      /// <summary>
      /// Orders and compares lines by aspect id first and then by geometry type. SortLines uses it
      /// both to sort and to find duplicates.
      /// </summary>
      private class LineAspectIdComparer : IComparer<MapLegendLine>, IEqualityComparer<MapLegendLine>
      {
         public int Compare(MapLegendLine x, MapLegendLine y)
         {
            int result = x.Aspect.Id.CompareTo(y.Aspect.Id);
            if (result != 0)
            {
               return result;
            }
            // A missing geometry type counts as None, so a line without it sorts like one whose
            // type is None.
            result = ((int)x.AspectGeometryType.GetValueOrDefault(ObjectBusinessKindGeometryType.None))
                   - ((int)y.AspectGeometryType.GetValueOrDefault(ObjectBusinessKindGeometryType.None));
            return result;
         }

         public bool Equals(MapLegendLine x, MapLegendLine y)
         {
            if (x.Aspect.Id == y.Aspect.Id)
            {
               var a = x.AspectGeometryType;
               var b = y.AspectGeometryType;
               // Unlike Compare, Equals tells a missing geometry type apart from one whose value
               // equals the default.
               return a.GetValueOrDefault() == b.GetValueOrDefault() && a.HasValue == b.HasValue;
            }

            return false;
         }

         public int GetHashCode(MapLegendLine obj)
         {
            // The hash mixes the aspect id hash with the nullable geometry type hash, which is 0
            // when the type is missing.
            return (obj.Aspect.Id.GetHashCode()*29) + obj.AspectGeometryType.GetHashCode();
         }
      }

      /// <summary>
      /// Orders lines by label, case-insensitive in the current culture, and then by geometry type
      /// from highest to lowest. For example, two lines labelled Vine with types 2 and 1 come out
      /// in that order.
      /// </summary>
      private class LineLabelComparer : IComparer<MapLegendLine>
      {
         public int Compare(MapLegendLine x, MapLegendLine y)
         {
            int result = string.Compare(x.Label, y.Label, true, CultureInfo.CurrentCulture);
            if (result != 0)
            {
               return result;
            }
            // The difference is negated, so the higher numeric geometry type comes first on equal
            // labels.
            result = -(((int)x.AspectGeometryType.GetValueOrDefault(ObjectBusinessKindGeometryType.None))
                   - ((int)y.AspectGeometryType.GetValueOrDefault(ObjectBusinessKindGeometryType.None)));
            return result;
         }
      }

      /// <summary>
      /// Runs a grouped legend query and builds one line per row. It needs the AspectId, Label,
      /// TotalArea and Qty columns, while GeometryType is optional. A NULL AspectId row becomes the
      /// given default aspect and label. A row with an aspect id but a NULL label is dropped
      /// entirely.
      /// </summary>
      private List<MapLegendLine> DbExtract(string query, IList<SqlParameter> queryParameters, Guid defaultAspectId, string defaultLabel)
      {
         var result = new List<MapLegendLine>();
         using (var session = new DataAccessSession<DataAccessExceptionHandler>(Connect, Br))
         {
            using (var cmd = session.CreateSqlCommand(query))
            {
               foreach (var item in queryParameters)
               {
                  cmd.Parameters.Add(item);
               }

               using (var r = cmd.ExecuteReader())
               {
                  int iAspectId = r.GetOrdinal("AspectId");
                  int iLabel = r.GetOrdinal("Label");
                  int iTotalArea = r.GetOrdinal("TotalArea");
                  int iQty = r.GetOrdinal("Qty");
                  // GetOrdinal would throw for a missing column, so GeometryType is looked up
                  // through GetOrdinalSafe, and -1 marks it as absent.
                  int iGeometryType = GetOrdinalSafe(r, "GeometryType"); // Peut être manquant parfois

                  while (r.Read())
                  {
                     var line = new MapLegendLine();

                     // NULL Qty or TotalArea leave Count or Measure unset, as with the object kind
                     // and soil analysis queries.
                     if (!r.IsDBNull(iQty))
                     {
                        line.Count = r.GetInt32(iQty);
                     }

                     if (!r.IsDBNull(iTotalArea))
                     {
                        line.Measure = (decimal) r.GetDouble(iTotalArea);
                     }

                     line.Aspect = new Aspect();
                     // SQL groups every NULL aspect id together, so at most one such row per label
                     // and geometry type reaches this branch and is relabelled as the default.
                     if (r.IsDBNull(iAspectId))
                     {
                        // La paire [count, surface] non affectée à un aspect
                        line.Aspect.Id = defaultAspectId;
                        line.Label = defaultLabel;
                     }
                     else
                     {
                        line.Aspect.Id = r.GetGuid(iAspectId);
                        if (r.IsDBNull(iLabel))
                        {
                           // Skipping here means an aspect with a NULL label never appears in the
                           // legend, although its objects were counted in the query.
                           continue;
                        }
                        line.Label = r.GetString(iLabel);
                     }

                     // Without a GeometryType column the line keeps a null AspectGeometryType,
                     // which the comparers treat as None.
                     if (iGeometryType >= 0)
                     {
                        line.AspectGeometryType = (ObjectBusinessKindGeometryType)r.GetInt32(iGeometryType);
                     }

                     result.Add(line);
                  }
               }
            }

            if (Br.IsSuccess)
            {
               session.Complete();
            }
         }

         return result;
      }

      /// <summary>
      /// Reads interval rows with AspectId, Min, Max, TotalArea and Qty columns and labels each
      /// line from its interval bounds. Every line is given the TwoDimensions geometry type.
      /// </summary>
      private List<MapLegendLine> DbExtractNumeric(string query, IList<SqlParameter> queryParameters, Guid defaultAspectId, string defaultLabel)
      {
         var result = new List<MapLegendLine>();
         using (var session = new DataAccessSession<DataAccessExceptionHandler>(Connect, Br))
         {
            using (var cmd = session.CreateSqlCommand(query))
            {
               foreach (var item in queryParameters)
               {
                  cmd.Parameters.Add(item);
               }

               using (var r = cmd.ExecuteReader())
               {
                  int iAspectId   = r.GetOrdinal("AspectId");
                  int iMin        = r.GetOrdinal("Min");
                  int iMax        = r.GetOrdinal("Max");
                  int iTotalArea  = r.GetOrdinal("TotalArea");
                  int iQty        = r.GetOrdinal("Qty");

                  while (r.Read())
                  {
                     var line = new MapLegendLine();
                     // Qty is read without a NULL check; the numeric and raster queries in this
                     // class always return it, either from COUNT or as the constant 0.
                     line.Count = r.GetInt32(iQty);

                     if (!r.IsDBNull(iTotalArea))
                     {
                        line.Measure = (decimal)r.GetDouble(iTotalArea);
                     }

                     line.Aspect = new Aspect();

                     if (r.IsDBNull(iAspectId))
                     {
                        // La paire [count, surface] non affectée à un aspect
                        line.Aspect.Id = defaultAspectId;
                        line.Label = defaultLabel;
                     }
                     else
                     {
                        line.Aspect.Id = r.GetGuid(iAspectId);
                        bool haveMin = !r.IsDBNull(iMin);
                        bool haveMax = !r.IsDBNull(iMax);
                        if (haveMin && haveMax)
                        {
                           // Each bound is right-aligned in six characters with at most one
                           // decimal in the current culture, for example 12.34 and 20 print as
                           // 12.3 and 20 around a tab and a dash.
                           line.Label = string.Format(CultureInfo.CurrentCulture, "{0,6:0.#}  \t -   {1,6:0.#}", r.GetDecimal(iMin), r.GetDecimal(iMax));
                        }
                        else if (haveMin)
                        {
                           // An interval with only a lower bound is shown as a tab, a greater-than
                           // sign and that bound; one with only an upper bound uses a less-than
                           // sign.
                           line.Label = string.Format(CultureInfo.CurrentCulture, "\t>{0,6:0.#}", r.GetDecimal(iMin));
                        }
                        else if (haveMax)
                        {
                           line.Label = string.Format(CultureInfo.CurrentCulture, "\t<{0,6:0.#}", r.GetDecimal(iMax));
                        }
                        else
                        {
                           // An interval with neither bound falls back to the default label, which
                           // is an empty string for raster legends.
                           line.Label = defaultLabel;
                        }
                     }
                     // All numeric and raster lines are marked TwoDimensions, so no later step
                     // ever sorts or deduplicates them by geometry type.
                     line.AspectGeometryType = ObjectBusinessKindGeometryType.TwoDimensions;
                     result.Add(line);
                  }
               }
            }

            if (Br.IsSuccess)
            {
               session.Complete();
            }
         }

         return result;
      }

      /// <summary>
      /// Gives the label of the line that collects objects with no aspect for a theme, read from
      /// application resources. Themes not listed, including Action and AggregatedProtectionAction,
      /// get a plain dash.
      /// </summary>
      private static string GetDefaultLabel(Theme theme)
      {
         switch (theme)
         {
            case Theme.City:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutCity");
            case Theme.Crop:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutCrop");
            case Theme.Farm:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutFarm");
            case Theme.Islet:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutIslet");
            case Theme.OADFertilizing:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutOADFertilizing");
            case Theme.ObjectKind:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutObjectKind");
            case Theme.PACCrop:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutPACCrop");
            case Theme.PreviousCrop:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutPreviousCrop");
            case Theme.LongPreviousCrop:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutLongPreviousUndersownCrop");
            case Theme.SoilKind:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutSoilKind");
            case Theme.VarietyPlanted:
               // This theme alone reads its key through Common.ResourcesString, and its key
               // contains the %Activity% placeholder.
               return Common.ResourcesString.GetString("Engine.DataAccess.%Activity%.Legend.WithoutVariety");
            case Theme.SensitiveAreaAdviceMode:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutAdviceMode");
            case Theme.SensitiveArea:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutSensitiveArea");
            case Theme.IrrigationMedia:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutIrrigationKind");
            case Theme.ProtectionData:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutProtectionKind");
            case Theme.SpecificArea:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutSpecificAreaKind");
            case Theme.LandLender:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutLandLender");
            case Theme.CulturalPractice:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutCulturalPractice");
            case Theme.Enrolment:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutClaim");
            case Theme.Nomenclature:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutNaming");
            case Theme.Rootstock:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutRootstock");
            case Theme.Grassing:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutGrassingKind");
            case Theme.Farming:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutFarmingKind");
            case Theme.Owner:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutOwner");
            case Theme.LastActionRealized:
               return ApplicationResources.Instance.GetString("Engine.DataAccess.Legend.WithoutLastActionRealized");
            case Theme.Action:
            case Theme.AggregatedProtectionAction:
            default:
               return "-";
         }
      }

      #endregion
   }
}
