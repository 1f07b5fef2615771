/*
 * Builds the set of map tools for several field-map layer kinds, one ToolBarLoader subclass per
 * kind. Each Execute reads MapMode, Sheet and Sheets from the base class and adds MapToolKind
 * values to its Result set. Every loader here except the administrative one adds nothing unless
 * the mode is Direct. Some loaders resolve the sheet's function id through UIMapHelper and ask
 * FunctionManager.Instance for creation or modification rights, which unlock editing tools.
 * CopyToAnotherMap can also be offered when another sheet in Sheets grants creation right and
 * passes MapToolBarHelper.CheckCopyToCompatibility.
 */
using System;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Map.ToolBar.FieldMap
{
    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.ExcludedZntArea"/> map.
    /// </summary>
    public class ExcludedZntAreaMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // In any mode other than Direct this loader adds nothing to Result.
            if (this.MapMode != MapMode.Direct)
                return;

            // Result is a HashSet, so adding a tool that is already present does nothing, and the
            // order of these calls does not decide the order in which the set enumerates its
            // contents.
            this.Result.Add( MapToolKind.Move );
            this.Result.Add( MapToolKind.DeselectionPoint );
            this.Result.Add( MapToolKind.SelectionZone );
            this.Result.Add( MapToolKind.CreateNewArea );
            this.Result.Add( MapToolKind.AnalysisCzDelimitation );
            this.Result.Add( MapToolKind.CreatePolygon);
            this.Result.Add( MapToolKind.CreateRectangle );
        }

        #endregion
    }

    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.ExclusionZntZone"/> map.
    /// </summary>
    internal class ExclusionZntZonePlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Same mode gate and the same seven tools as ExcludedZntAreaMapToolBarLoader; no
            // rights are consulted, so every user gets the same set.
            if (this.MapMode != MapMode.Direct)
                return;

            this.Result.Add( MapToolKind.Move );
            this.Result.Add( MapToolKind.DeselectionPoint );
            this.Result.Add( MapToolKind.SelectionZone );
            this.Result.Add( MapToolKind.CreateNewArea );
            this.Result.Add( MapToolKind.AnalysisCzDelimitation );
            this.Result.Add( MapToolKind.CreatePolygon );
            this.Result.Add( MapToolKind.CreateRectangle );
        }

        #endregion
    }

    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.Administrative"/> map.
    /// </summary>
    internal class AdministrativePlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // There is no MapMode check here, so the administrative tools are added in every mode.
            MapToolBarHelper.AddCommonAdministrativeTools(this.Result);
        }

        #endregion
    }

    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.ExcludedArea"/> map.
    /// </summary>
    public class ExcludedAreaPlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Same mode gate and the same fixed seven tools as the two exclusion loaders above.
            if (this.MapMode != MapMode.Direct)
                return;

            this.Result.Add( MapToolKind.Move );
            this.Result.Add( MapToolKind.DeselectionPoint );
            this.Result.Add( MapToolKind.SelectionZone );
            this.Result.Add( MapToolKind.CreateNewArea );
            this.Result.Add( MapToolKind.AnalysisCzDelimitation );
            this.Result.Add( MapToolKind.CreatePolygon );
            this.Result.Add( MapToolKind.CreateRectangle );
        }

        #endregion
    }

    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.ExclusionCause"/> map.
    /// </summary>
    internal class ExclusionCausePlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Droits
            String idFonction = UIMapForm.UIMapHelper.GetFunctionId(this.Sheet);
            // The rights are read before the mode check, so both FunctionManager lookups run even
            // when the method then returns without adding any tool.
            bool creationRight = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, idFonction);
            // Modification right alone does not unlock the creation tools below; its only effect
            // is adding MergeAreas.
            bool modificationRight = FunctionManagerClientHelper.IsRightTypeModification( FunctionManager.Instance, idFonction);

            if (this.MapMode != MapMode.Direct)
                return;

            ///////// EDITION (Creation|Modification)
            if (creationRight)
            {
                // Creation right gives four tools, CopyToAnotherMap among them, so the scan of the
                // other sheets in the else branch is not needed.
                this.Result.Add(MapToolKind.ProductLayer);
                this.Result.Add(MapToolKind.CutChild);

                this.Result.Add( MapToolKind.CopyToAnotherMap );
                this.Result.Add( MapToolKind.DeleteArea );
            }
            else
            {
                //Il faut qu'il existe au moins un autre plan partagée avec l'exclusion contrôle sur laquelle on aurais le droit d'écrire.
                foreach (LookupSheet otherSheet in Sheets)
                {
                    // A sheet qualifies when it is not this Sheet, the user holds creation right
                    // on its function, and CheckCopyToCompatibility accepts the pair. For example,
                    // with Sheets = {Sheet, A, B} where only B qualifies, the loop skips Sheet and
                    // A and adds CopyToAnotherMap for B.
                    if (otherSheet != Sheet &&
                        FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, UIMapHelper.GetFunctionId(otherSheet)) &&
                        MapToolBarHelper.CheckCopyToCompatibility(Sheet, otherSheet))
                    {
                        this.Result.Add( MapToolKind.CopyToAnotherMap);
                        // One qualifying sheet is enough, and break avoids further rights lookups.
                        break;
                    }
                }
            }

            // Example: creation false, modification true and one qualifying other sheet give
            // CopyToAnotherMap, MergeAreas and the seven tools below, nine in all. With creation
            // true the total is twelve.
            if (creationRight|| modificationRight)
            {
                this.Result.Add( MapToolKind.MergeAreas );
            }

            ///////// CONSULTATION
            this.Result.Add( MapToolKind.Move );
            // Once the mode is Direct, these tools are added whatever the user's rights.
            this.Result.Add( MapToolKind.DeselectionPoint );
            this.Result.Add( MapToolKind.SelectionZone );
            this.Result.Add( MapToolKind.CreateNewArea );
            this.Result.Add( MapToolKind.AnalysisCzDelimitation );
            this.Result.Add( MapToolKind.CreatePolygon );
            this.Result.Add( MapToolKind.CreateRectangle );
        }

        #endregion
    }

    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.PlantedGrapeField"/> map.
    /// </summary>
    public class PlantedGrapeFieldMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Here the mode gate comes before the rights lookups, so no rights are queried outside
            // Direct mode.
            if (this.MapMode != MapMode.Direct)
                return;

            // Droits
            String idFonction = UIMapForm.UIMapHelper.GetFunctionId(this.Sheet);
            // Rights are checked with HasRight and a RightKind, not with the IsRightTypeCreation
            // and IsRightTypeModification calls that the other loaders here use for this sheet.
            bool modificationRight = FunctionManagerClientHelper.HasRight(FunctionManager.Instance, idFonction, Lanlavik.Rights.RightKind.Modification);
            bool creationRight = FunctionManagerClientHelper.HasRight(FunctionManager.Instance, idFonction, Lanlavik.Rights.RightKind.Creation);

            // These four tools are added regardless of rights. SelectionZone is not among them;
            // for this layer it appears only with modification right.
            this.Result.Add( MapToolKind.DeselectionPoint );
            this.Result.Add( MapToolKind.CreateNewArea );
            this.Result.Add( MapToolKind.AnalysisCzDelimitation );
            this.Result.Add( MapToolKind.Move );

            // Modification right unlocks nine editing tools; creation right alone adds none of
            // them.
            if (modificationRight)
            {
                this.Result.Add( MapToolKind.AgriculturalPractice );
                this.Result.Add( MapToolKind.MergeAreas );
                this.Result.Add( MapToolKind.Products );
                this.Result.Add( MapToolKind.SteepSlope );
                this.Result.Add( MapToolKind.CheckModificationZpEsa );
                this.Result.Add( MapToolKind.CheckModificationAgenda );
                this.Result.Add( MapToolKind.RenameZone );
                this.Result.Add( MapToolKind.EditProperties );
                this.Result.Add( MapToolKind.SelectionZone );
            }
            // CopyToAnotherMap needs creation right on this sheet, or one other sheet that passes
            // the same test as in ExclusionCausePlotMapToolBarLoader. The || skips the Exists scan
            // when creationRight is true, and Exists stops at the first match.
            if (creationRight ||
                Sheets.Exists(otherSheet => otherSheet != Sheet &&
                FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, UIMapHelper.GetFunctionId(otherSheet)) &&
                MapToolBarHelper.CheckCopyToCompatibility(Sheet, otherSheet)))
            {
                this.Result.Add( MapToolKind.CopyToAnotherMap );
            }

            // Polygon and rectangle creation are added regardless of rights.
            this.Result.Add( MapToolKind.CreatePolygon );
            this.Result.Add( MapToolKind.CreateRectangle );
        }

        #endregion
    }

    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.SIEPlot"/> map.
    /// </summary>
    public class SIEPlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Droits
            String idFonction = UIMapForm.UIMapHelper.GetFunctionId(this.Sheet);
            // As in ExclusionCausePlotMapToolBarLoader, these lookups run before the mode gate.
            bool creationRight = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, idFonction);
            bool modificationRight = FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, idFonction);

            if (this.MapMode != MapMode.Direct)
                return;

            // EDITION (Creation|Modification)
            if (creationRight)
            {
                // Creation alone adds these two. Because creation also satisfies the next test, a
                // user with creation right gets all five editing tools.
                this.Result.Add( MapToolKind.ProductLayer);
                this.Result.Add( MapToolKind.CutChild );
            }
            if (creationRight ||
                 modificationRight)
            {
                // Either right adds these three. For example, modification only yields MergeAreas,
                // AgriculturalPractice and RenameZone, plus the tools every user gets.
                this.Result.Add( MapToolKind.MergeAreas );
                this.Result.Add( MapToolKind.AgriculturalPractice);
                this.Result.Add( MapToolKind.RenameZone );
            }

            // CONSULTATION
            this.Result.Add( MapToolKind.Move );
            // These five tools are added in Direct mode whatever the rights.
            this.Result.Add( MapToolKind.DeselectionPoint );
            this.Result.Add( MapToolKind.SelectionZone );
            this.Result.Add( MapToolKind.CreateNewArea );
            this.Result.Add( MapToolKind.AnalysisCzDelimitation );

            // The rule for CopyToAnotherMap is the same as in PlantedGrapeFieldMapToolBarLoader:
            // creation right here, or the first compatible other sheet with creation right.
            if (creationRight ||
                Sheets.Exists(otherSheet=> otherSheet != Sheet &&
                FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, UIMapHelper.GetFunctionId(otherSheet))&&
                MapToolBarHelper.CheckCopyToCompatibility(Sheet, otherSheet)))
            {
                this.Result.Add( MapToolKind.CopyToAnotherMap );
            }

            this.Result.Add( MapToolKind.CreatePolygon );
            this.Result.Add( MapToolKind.CreateRectangle );
        }

        #endregion
    }

    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.PrintingZonePlot"/> map.
    /// </summary>
    public class PrintingZonePlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Droits
            String idFonction = UIMapForm.UIMapHelper.GetFunctionId(this.Sheet);
            // The rights are read before the mode gate.
            bool creationRight = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, idFonction);
            bool modificationRight = FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, idFonction);

            if (this.MapMode != MapMode.Direct)
                return;

            // EDITION (Creation|Modification)
            if (creationRight)
            {
                // Creation right adds SplitLimit here, where the similar loaders add ProductLayer,
                // together with CutChild.
                this.Result.Add( MapToolKind.SplitLimit);
                this.Result.Add( MapToolKind.CutChild);
            }
            if (creationRight ||
                 modificationRight)
            {
                // AgriculturalPractice is the only tool that either right adds for this layer;
                // MergeAreas and RenameZone are never offered here.
                this.Result.Add( MapToolKind.AgriculturalPractice);
            }

            // CONSULTATION
            this.Result.Add( MapToolKind.Move );
            // Only three tools are added without conditions here; CreateNewArea and
            // AnalysisCzDelimitation are not part of this toolbar.
            this.Result.Add( MapToolKind.DeselectionPoint );
            this.Result.Add( MapToolKind.SelectionZone );

            // The rule for CopyToAnotherMap is the same as in SIEPlotMapToolBarLoader.
            if (creationRight ||
                Sheets.Exists(otherSheet => otherSheet != Sheet &&
                FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, UIMapHelper.GetFunctionId(otherSheet)) &&
                MapToolBarHelper.CheckCopyToCompatibility(Sheet, otherSheet)))
            {
                this.Result.Add( MapToolKind.CopyToAnotherMap );
            }

            this.Result.Add( MapToolKind.CreatePolygon );
            this.Result.Add( MapToolKind.CreateRectangle );
        }

        #endregion
    }

    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.SnaPlot"/> map.
    /// </summary>
    public class SnaPlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // This loader reads no rights on its own sheet, so its own tools do not depend on what
            // the user may do on it.
            if (this.MapMode != MapMode.Direct)
                return;

            // CONSULTATION
            this.Result.Add( MapToolKind.Move );
            this.Result.Add( MapToolKind.DeselectionPoint );
            this.Result.Add( MapToolKind.SelectionZone );
            this.Result.Add( MapToolKind.CreateNewArea );
            this.Result.Add( MapToolKind.AnalysisCzDelimitation );

            // CopyToAnotherMap appears only when some other sheet in Sheets grants creation right
            // and passes CheckCopyToCompatibility. If Sheets holds only Sheet, it is never added.
            if (Sheets.Exists(otherSheet => otherSheet != Sheet &&
                FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, UIMapHelper.GetFunctionId(otherSheet)) &&
                MapToolBarHelper.CheckCopyToCompatibility(Sheet, otherSheet)))
            {
                this.Result.Add( MapToolKind.CopyToAnotherMap );
            }

            // These two are added in Direct mode without any condition.
            this.Result.Add( MapToolKind.CreatePolygon );
            this.Result.Add( MapToolKind.CreateRectangle );
        }

        #endregion
    }

    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.ZDHPlot"/> map.
    /// </summary>
    public class ZDHPlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // This method has the same body as SnaPlotMapToolBarLoader: the fixed tools, plus
            // CopyToAnotherMap only through another qualifying sheet.
            if (this.MapMode != MapMode.Direct)
                return;

            this.Result.Add( MapToolKind.Move );
            this.Result.Add( MapToolKind.DeselectionPoint );
            this.Result.Add( MapToolKind.SelectionZone );
            this.Result.Add( MapToolKind.CreateNewArea );
            this.Result.Add( MapToolKind.AnalysisCzDelimitation );

            // Exists checks each other sheet's creation right until one compatible sheet is found.
            if (Sheets.Exists(otherSheet => otherSheet != Sheet &&
                FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, UIMapHelper.GetFunctionId(otherSheet)) &&
                MapToolBarHelper.CheckCopyToCompatibility(Sheet, otherSheet)))
            {
                this.Result.Add( MapToolKind.CopyToAnotherMap );
            }

            this.Result.Add( MapToolKind.CreatePolygon );
            this.Result.Add( MapToolKind.CreateRectangle );
        }

        #endregion
    }

    /// <summary>
    /// <see cref="ToolBarLoader"/> for the <see cref="MapKind.ALRARIXIslet"/> map.
    /// </summary>
    internal class ALRARIXIsletPlotMapToolBarLoader : ToolBarLoader
    {
        #region Public Members

        /// <summary>
        /// <see cref="ToolBarLoader.Execute"/>.
        /// </summary>
        public override void Execute()
        {
            // Outside Direct mode no ALRARIX islet tools are added.
            if (this.MapMode != MapMode.Direct)
                return;

            // The helper receives Sheet but not Sheets.
            MapToolBarHelper.AddCommonALRARIXIsletTools(this.Result, this.Sheet);
        }

        #endregion
    }
}
