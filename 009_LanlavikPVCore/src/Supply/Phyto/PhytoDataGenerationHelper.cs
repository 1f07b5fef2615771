/*
 * Adapts a generic data-generation helper to phyto supplies. LoadEntities creates the module when
 * it is missing, then loads the phyto list. InitializeAddingView adds a view and binds it to the
 * first candidate id from the parameters that no current item uses yet. InitializeUpdatingView
 * opens a view for edit and changes its comment. InitializeFilters attaches a fresh filter with
 * default settings to the module.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.Supply.Phyto;
using Lanlavik.PV.Core.Supply.Phyto.InputPhyto;
using Lanlavik.PV.Core.TestUtils;
using Lanlavik.PV.Core.Supply;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Supply.Phyto
    {
    public class PhytoDataGenerationParameters : DataGenerationParameters<InputPhytoModule, Lanlavik.PV.Common.Supply.Phyto.Phyto, PhytoView>
        {
        public List<string> PhytoNames { get; set; }
        /// <summary>
        /// Candidate referential supply ids, tried in list order by InitializeAddingView.
        /// </summary>
        public List<Guid> PhytoIds { get; set; }
        }

    public class PhytoDataGenerationHelper : DataGenerationHelper<InputPhytoModule, Lanlavik.PV.Common.Supply.Phyto.Phyto, PhytoView, PhytoDataGenerationParameters>
        {
        public override PhytoView InitializeAddingView(PhytoDataGenerationParameters dataGenerationParameters)
            {
            InputPhytoModule lModule = dataGenerationParameters.Module;
            // Add can return null. In that case the method falls back to the module's current
            // item.
            PhytoView lView = (PhytoView)lModule.CurrentItems.Add();
            if (lView != null)
                {
                // The view and its SupplyDescription are both put into edit mode before
                // ReferentialSupplyId is assigned.
                lView.BeginEdit();
                lView.SupplyDescription.BeginEdit();

                    // For ids [A, B] where A is already used by a current item, B is assigned. If
                    // every id is used, no id is assigned here.
                    foreach(Guid phytoId in dataGenerationParameters.PhytoIds)
                       {
                        // Each candidate id triggers a linear scan of CurrentItems.
                        bool currentIdExists = lModule.CurrentItems.FirstOrDefault(item => item.SupplyDescription.ReferentialSupplyId == phytoId) != null;
                        if (!currentIdExists)
                            {
                            lView.SupplyDescription.ReferentialSupplyId = phytoId;
                            break; //<- Un seul produit par test
                            }
                        }

                }
            else
                {
                // The fallback item is returned without BeginEdit being called on it.
                lView = lModule.CurrentItems.CurrentItem;
                }

            return lView;
            }

        public override PhytoView InitializeUpdatingView(PhytoDataGenerationParameters dataGenerationParameters, PhytoView entityView)
            {
            entityView.BeginEdit();
            entityView.SupplyDescription.BeginEdit();
            // The comment is set to a fixed value, so each updated view carries the same
            // detectable change.
            entityView.SupplyDescription.Comment = "Phyto Modifié";

            return entityView;
            }

        public override void InitializeFilters(PhytoDataGenerationParameters dataGenerationParameters)
            {
            PhytoFilter lPhytoFilter = new PhytoFilter();
            // The filter is attached to the module first, so the default settings below fill the
            // instance the module holds.
            dataGenerationParameters.Module.PhytoFilter = lPhytoFilter;

            lPhytoFilter.DefaultFilterSettings = new DefaultFilterSettings();
            InitializeDefaultFilterSettings(lPhytoFilter.DefaultFilterSettings, dataGenerationParameters);

            UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[InitializeDefaultFilterSettings] - Initialisation des filtres OK");
            }

        public override void LoadEntities(PhytoDataGenerationParameters dataGenerationParameters)
            {
            if (dataGenerationParameters.Module == null)
                {
                // The module is created lazily, so LoadData below has a target.
                InitializeModule(dataGenerationParameters);
                }

            // The null is cast so the LoadData overload taking a PhytoFilter is chosen.
            dataGenerationParameters.Module.LoadData(PhytoInfoLevels.PhytoList, (PhytoFilter)null);

            UILoadTestHelper.WriteTraceInUnitTestCode(dataGenerationParameters.UnitTestBase, "[LoadEntities] - Après chargement des phytos");
            }
        }
    }
