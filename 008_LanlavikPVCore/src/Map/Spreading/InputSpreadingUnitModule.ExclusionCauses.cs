/*
 * Builds, for each spreading unit shown by the module, one readable text per spreading kind
 * listing the causes that exclude part of its surface. LoadSpeCause loads the excluded areas of
 * the given units from the excluded-area service and fixes one order for every cause kind found
 * across all of them. It then groups each current item's areas by SPE kind and hands the groups to
 * ExclusionsCausesConcatenate. That method flattens, deduplicates and sorts the causes with
 * ExclusionCausesComparer, then turns them into kind names, adding a distance where one is known.
 * The texts are written into the first three slots of the item's SPESpreadingSurfaces, one slot
 * per kind.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Data = System.Data;
using System.Windows.Controls.Primitives;
using Lanlavik.IO;
using Lanlavik.PV.Core.Map.Spreading.InputSpreadingUnit;

namespace Lanlavik.PV.Core.Map.Spreading
{
    /// <summary>
    /// Saisie des DTI fertilisation.
    /// </summary>
    public partial class InputSpreadingUnitModule : PVModule<Common.Map.Spreading.SpreadingUnit, SpreadingUnitView>
    {
        /// <summary>
        /// Description de l'objet.
        /// </summary>
        internal static readonly ObjectDescription<InputSpreadingUnitModule> MapDescription = new ObjectDescription<InputSpreadingUnitModule>(ObjectScope.Global);
      

        #region Properties

        #region InputRightType property
         /// <summary>
        /// Décription de la propriété InputRightType.
        /// </summary>
        public static readonly ViewValueProperty<InputSpreadingUnitModule, Lanlavik.Rights.RightType> InputRightTypeProperty
            = new ViewValueProperty<InputSpreadingUnitModule, Lanlavik.Rights.RightType>("InputRightType");

        #endregion

        #region TotalSPEManure property

        /// <summary>
        /// Description de la propriété TotalSPEManure.
        /// </summary>
        public static readonly ViewValueProperty<InputSpreadingUnitModule, Nullable<decimal>> TotalSPEManureProperty
            = new ViewValueProperty<InputSpreadingUnitModule, Nullable<decimal>>("TotalSPEManure");

        #endregion TotalSPEManure property

        #region TotalExcludedSPEManure property

        /// <summary>
        /// Description de la propriété TotalExcludedSPEManure.
        /// </summary>
        public static readonly ViewValueProperty<InputSpreadingUnitModule, Nullable<decimal>> TotalExcludedSPEManureProperty
            = new ViewValueProperty<InputSpreadingUnitModule, Nullable<decimal>>("TotalExcludedSPEManure");

        #endregion TotalExcludedSPEManure property
              
        #region TotalSPELiquidManure property

        /// <summary>
        /// Description de la propriété TotalSPELiquidManure.
        /// </summary>
        public static readonly ViewValueProperty<InputSpreadingUnitModule, Nullable<decimal>> TotalSPELiquidManureProperty
            = new ViewValueProperty<InputSpreadingUnitModule, Nullable<decimal>>("TotalSPELiquidManure");

        #endregion TotalSPELiquidManure property

        #region TotalExcludedSPELiquidManure property

        /// <summary>
        /// Description de la propriété TotalExcludedSPELiquidManure.
        /// </summary>
        public static readonly ViewValueProperty<InputSpreadingUnitModule, Nullable<decimal>> TotalExcludedSPELiquidManureProperty
            = new ViewValueProperty<InputSpreadingUnitModule, Nullable<decimal>>("TotalExcludedSPELiquidManure");

        #endregion TotalExcludedSPELiquidManure property

        #region TotalSPEOther property

        /// <summary>
        /// Description de la propriété TotalSPEOther.
        /// </summary>
        public static readonly ViewValueProperty<InputSpreadingUnitModule, Nullable<decimal>> TotalSPEOtherProperty
            = new ViewValueProperty<InputSpreadingUnitModule, Nullable<decimal>>("TotalSPEOther");

        #endregion TotalSPEOther property

        #region TotalExcludedSPEOther property

        /// <summary>
        /// Description de la propriété TotalExcludedSPEOther.
        /// </summary>
        public static readonly ViewValueProperty<InputSpreadingUnitModule, Nullable<decimal>> TotalExcludedSPEOtherProperty
            = new ViewValueProperty<InputSpreadingUnitModule, Nullable<decimal>>("TotalExcludedSPEOther");

        #endregion TotalExcludedSPEOther property


        #region TotalSNE property

        /// <summary>
        /// Description de la propriété TotalSNE.
        /// </summary>
        public static readonly ViewValueProperty<InputSpreadingUnitModule, decimal> TotalSNEProperty
            = new ViewValueProperty<InputSpreadingUnitModule, decimal>("TotalSNE");

        #endregion TotalSNE property

        #region CloseAdviceRightType property
        /// <summary>
        /// Décription de la propriété CloseAdviceRightType.
        /// </summary>
        public static readonly ViewValueProperty<InputSpreadingUnitModule, Lanlavik.Rights.RightType> CloseAdviceRightTypeProperty
            = new ViewValueProperty<InputSpreadingUnitModule, Lanlavik.Rights.RightType>("CloseAdviceRightType");
        #endregion 

        #region UncloseAdviceRightType property
        /// <summary>
        /// Description de la propriété UncloseAdviceRightType.
        /// </summary>
        public static readonly ViewValueProperty<InputSpreadingUnitModule, Lanlavik.Rights.RightType> UncloseAdviceRightTypeProperty
            = new ViewValueProperty<InputSpreadingUnitModule, Lanlavik.Rights.RightType>("UncloseAdviceRightType");
        #endregion

        #region CloseUncloseAdviceRightType property
        /// <summary>
        /// Description de la propriété CloseUncloseAdviceRightType.
        /// </summary>
        public static readonly ViewValueProperty<InputSpreadingUnitModule, Lanlavik.Rights.RightType> CloseUncloseAdviceRightTypeProperty
            = new ViewValueProperty<InputSpreadingUnitModule, Lanlavik.Rights.RightType>("CloseUncloseAdviceRightType");
        #endregion

        #endregion Properties
              

        #region Commands

        #region CloseAdviceCommand command

        /// <summary>
        /// Description de la commande CloseAdvice.
        /// </summary>
        public static readonly ViewCommandProperty<InputSpreadingUnitModule> CloseAdviceCommandProperty
            = new ViewCommandProperty<InputSpreadingUnitModule>("CloseAdviceCommand", CloseAdviceCommandProperty_Execute);

        #endregion

        #region UncloseAdviceCommand command

        /// <summary>
        /// Description de la commande UncloseAdvice.
        /// </summary>
        public static readonly ViewCommandProperty<InputSpreadingUnitModule> UncloseAdviceCommandProperty
            = new ViewCommandProperty<InputSpreadingUnitModule>("UncloseAdviceCommand", UncloseAdviceCommandProperty_Execute);

        #endregion

        #region CloseUncloseAdviceCommand command

        /// <summary>
        /// Description de la commande CloseUncloseAdviceCommand.
        /// </summary>
        public static readonly ViewCommandProperty<InputSpreadingUnitModule> CloseUncloseAdviceCommandProperty
            = new ViewCommandProperty<InputSpreadingUnitModule>("CloseUncloseAdviceCommand", CloseUncloseAdviceCommandProperty_Execute);

        #endregion

        #region GroupedInputCommand command

        /// <summary>
        /// Description de la commande GroupedInput.
        /// </summary>
        public static readonly ViewCommandProperty<InputSpreadingUnitModule> GroupedInputCommandProperty
            = new ViewCommandProperty<InputSpreadingUnitModule>("GroupedInputCommand", GroupedInputCommandProperty_Execute);

        #endregion
        #endregion Commands



        #region Methods

        /// <summary>
        /// Fills CauseOriginal on the manure, liquid manure and other surfaces of the current
        /// items. When the load fails or returns no area, no text is touched and earlier values
        /// stay as they were.
        /// </summary>
        public void LoadSpeCause(IEnumerable<SpreadingUnitView> spreadingUnits)
        {
            ExcludedSPAreaFilter filter = new ExcludedSPAreaFilter();

            // Only the ids of the given units go into the filter, so the service result holds
            // areas of those units alone.
            filter.SpreadingUnitIds = spreadingUnits.Select(item => item.Id).ToList();
            // The threshold flag is cleared before the call, so the request does not ask the
            // service to apply a threshold to the areas it returns.
            filter.RespectThreshold = false;

            BusinessResult<List<ExcludedSPArea>> resultExcludedSPArea
                    = ServiceProviderHelper<IInputExcludedSPAreaService>.Instance.Load(filter);

            // The result goes to CheckBusinessResult first. The IsSuccess test below still guards
            // the update, so a failed load never reaches the items.
            CheckBusinessResult(resultExcludedSPArea);

            if (resultExcludedSPArea.IsSuccess && resultExcludedSPArea.Value.Count > 0)
            {
                var excludedSPArea = resultExcludedSPArea.Value;

                SpreadingUnitView su = new SpreadingUnitView();

                // One ordering is shared by every item. All causes of all loaded areas are
                // flattened, sorted by ObjectKindId with ObjectKindIdComparer over the business
                // kind provider, and reduced to distinct ids. Distinct keeps first occurrences, so
                // the sorted order survives. Because the list is built from every area, each cause
                // id met later is found in it by ExclusionCausesComparer.
                var exclusionCausesOrdonneur
                    = excludedSPArea.SelectMany(item => item.ExclusionCauses).OrderBy(item => item.ObjectKindId, new ObjectKindIdComparer(InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description))).Select(item => item.ObjectKindId).Distinct()
                    .ToList();

                // Each entry of CurrentItems is matched to the loaded areas by Id. An item with no
                // matching area gets no group, so all three of its texts are left unchanged.
                for (int i = 0; i < CurrentItems.Count; i++)
                {
                    su = CurrentItems[i];

                    // Areas are grouped by SPEKindId. The Kind of each key is then read from
                    // SpeKindDataProvider to decide which surface slot the group feeds.
                    var causesGroupBySPE
                        = excludedSPArea.Where(item => item.SpreadingUnitId == su.Id).GroupBy(item => item.SPEKindId)
                        .ToList();

                    // The three tests write fixed slots: index 0 for Fumier, 1 for Liquide and 2
                    // for Autre, so SPESpreadingSurfaces must hold at least three entries in that
                    // order. A slot is written only when a group of that kind exists, which is
                    // also what lets ExclusionsCausesConcatenate find a group.
                    if (causesGroupBySPE.Any(item => InstanceFor<SpeKindDataProvider>(SpeKindDataProvider.Description).Content[item.Key].Kind == Common.Parcels.Plot.SPEKinds.Fumier))
                    {
                        su.SPESpreadingSurfaces[0].CauseOriginal = ExclusionsCausesConcatenate(exclusionCausesOrdonneur, causesGroupBySPE, Common.Parcels.Plot.SPEKinds.Fumier);
                    }

                    // Same test as above for liquid manure, feeding slot 1; a kind with no area
                    // leaves its slot's earlier text in place.
                    if (causesGroupBySPE.Any(item => InstanceFor<SpeKindDataProvider>(SpeKindDataProvider.Description).Content[item.Key].Kind == Common.Parcels.Plot.SPEKinds.Liquide))
                    {
                        su.SPESpreadingSurfaces[1].CauseOriginal = ExclusionsCausesConcatenate(exclusionCausesOrdonneur, causesGroupBySPE, Common.Parcels.Plot.SPEKinds.Liquide);
                    }

                    // Same test for the other kind, feeding slot 2.
                    if (causesGroupBySPE.Any(item => InstanceFor<SpeKindDataProvider>(SpeKindDataProvider.Description).Content[item.Key].Kind == Common.Parcels.Plot.SPEKinds.Autre))
                    {
                        su.SPESpreadingSurfaces[2].CauseOriginal = ExclusionsCausesConcatenate(exclusionCausesOrdonneur, causesGroupBySPE, Common.Parcels.Plot.SPEKinds.Autre);
                    }
                }               
            }
        }
   
        /// <summary>
        /// Joindre les causes d'exclusion afin d'avoir une seule chaine de caractère dans l'interface.
        /// </summary>
        /// <param name="exclusionCausesOrdonneur">Ordonné la saisie des diférentes exclusions.</param>
        /// <param name="causesGroupBySPE">Saisie saisie liée a le SPE de surfaces.</param>
        /// <param name="speKinds">Kind de SPE.</param>
        /// <returns>Chaine de catactère pour l'exclusion.</returns>
        private string ExclusionsCausesConcatenate(List<Guid> exclusionCausesOrdonneur
            , List<IGrouping<Guid, ExcludedSPArea>> causesGroupBySPE
            , SPEKinds speKinds)
        {
            List<string> causes = new List<string>();

            // Takes the first group whose SPE kind equals speKinds, so when several SPE kind ids
            // share that kind, only the first group's causes are used. Its causes are flattened,
            // duplicates are removed with ExcludedSPAreaCauseEqualityComparer, and the rest are
            // ordered by the position of their ObjectKindId in exclusionCausesOrdonneur.
            // FirstOrDefault yields null when no group matches, which is why callers only call
            // after checking that one exists.
            var speCauses =
                                causesGroupBySPE.Where(item => InstanceFor<SpeKindDataProvider>(SpeKindDataProvider.Description).Content[item.Key].Kind == speKinds).Select(
                                values => values.SelectMany(item => item.ExclusionCauses).Distinct(new ExcludedSPAreaCauseEqualityComparer()).OrderBy(item => item.ObjectKindId,
                                      new ExclusionCausesComparer(exclusionCausesOrdonneur)).ToList()).FirstOrDefault();

            // The order set above is kept, so the text follows the shared order and reads alike
            // for every unit.
            for (int i = 0; i < speCauses.Count; i++)
            {
                var cause = speCauses[i];

                // A cause with a distance is shown through the ExclusionCausesWithDistance
                // resource, with the kind name and the distance as arguments. A cause without one
                // shows only the kind name. Example: causes of kind A at distance 35 and kind B
                // with no distance, in that order, give the formatted A text followed by ", B".
                if (cause.Distance.HasValue)
                {
                    // The kind name comes from the business kind provider, keyed by the cause's
                    // ObjectKindId.
                    string speName = InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content[cause.ObjectKindId].Name;
                    // Distance is a nullable value known to be set here, so ToString gives the
                    // number formatted for the current culture.
                    causes.Add(ApplicationResources.Instance.GetString("Core.Map.Spreading.SpreadingUnit.ExclusionCausesWithDistance", speName, cause.Distance.ToString()));
                }
                else
                {
                    string speName = InstanceFor<ObjectBusinessKindDataProvider>(ObjectBusinessKindDataProvider.Description).Content[cause.ObjectKindId].Name;
                    causes.Add(speName);
                }
            }

            // With no cause, the join of an empty list returns an empty string.
            return string.Join(", ", causes);
        }

        #endregion Methods

        /// <summary>
        /// Permet de comparer l'ordonnée des causes d'exclusion.
        /// </summary>
        private class ExclusionCausesComparer : Comparer<Guid>
        {
            /// <summary>
            /// Liste des causes d'exclusion.
            /// </summary>
            private readonly List<Guid> _exclusionCauses;

            /// <summary>
            /// Constructeur.
            /// </summary>
            /// <param name="exclusionCauses">Liste des causes d'exclusions.</param>
            public ExclusionCausesComparer(List<Guid> exclusionCauses)
            {
                // The list is kept by reference, so the order used while sorting is whatever the
                // caller's list holds at that time.
                _exclusionCauses = exclusionCauses;
            }

            /// <summary>
            /// Comparer.
            /// </summary>
            /// <param name="x">Objet x.</param>
            /// <param name="y">Objet y.</param>
            /// <returns>-1,0,1.</returns>
            public override int Compare(Guid x, Guid y)
            {
                // IndexOf scans the list linearly. An id not in the list gives -1 and so sorts
                // before every listed id.
                var idxX = _exclusionCauses.IndexOf(x);
                var idxY = _exclusionCauses.IndexOf(y);

                // Math.Sign limits the result to -1, 0 or 1. Example: with the list [A, B, C],
                // Compare(C, A) is Sign(2 - 0) = 1, so C sorts after A, and two equal ids give 0.
                return Math.Sign(idxX - idxY);
            }
        }
    }
}
