/*
 * Exercises the farm labor input module in two ways: entering new labor records and loading
 * existing ones. The AddFarmLabor test calls a reusable overload with no provider, no farm group
 * and an undefined labor kind, so that overload picks a random kind and farm group itself. The
 * overload adds three records one after another. For each one it fills the names, kind, contract
 * dates, farm group and contact details, keeps the view and saves it. It returns the views, or
 * null if anything throws. LoadFarmLabor only loads the records and analyses errors.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.ComponentModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Third.FarmLabor;
using Lanlavik.PV.Core.Third.FarmLabor.InputFarmLabor;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Core.UnitTest.Third.Farm;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.UnitTest.Third.FarmLabor
{
    [TestClass()]
    public class InputFarmLaborModuleTest : UnitTestPVBase
    {

        #region Champs privés

        /// <summary>
        /// Temps de réflexion par défaut.
        /// </summary>
        private int _thinkTime = 500;

        /// <summary>
        /// Nombre de salariés à ajouter par test d'ajout.
        /// </summary>
        private int _farmLaborNumber = 3;
        #endregion
        public InputFarmLaborModuleTest()
        {
        }

        #region Test Ajout FarmLabor
        /// <summary>
        /// Ajoute des salariés.
        /// </summary>
        [TestMethod()]
        public void AddFarmLabor()
        {
            // Null comes back only when the overload caught an exception, so this assertion fails
            // on any error raised while adding or saving.
            Assert.IsNotNull(AddFarmLabor(null, Guid.Empty, FarmLaborKinds.Undefined, UILoadTestHelper.UseThinkTime, _thinkTime));
        }

        /// <summary>
        /// Ajoute des salariés.
        /// </summary>
        public List<FarmLaborView> AddFarmLabor(Lanlavik.Windows.Data.Internal.IUIModule provider,
            Guid farmGroupId, FarmLaborKinds farmLaborKind, Boolean useThinkTime, int thinkTime)
        {
            // Stays null if the exception happens before the list is created; the catch returns
            // null in every case anyway.
            List<FarmLaborView> newFarms = null;
            try
            {
                newFarms = new List<FarmLaborView>();
                Random rnd = new Random();
                BusinessResult result = new BusinessResult();

                InputFarmLaborModule module = new InputFarmLaborModule();
                module.Filter = new DefaultFilterSettings();
                module.Filter.Copy(PVContextManager.DefaultFilterSettings);

                // Without a caller-supplied provider, the module itself is used to look up farm
                // groups and contact choices.
                if (provider == null)
                {
                    provider = module;
                }
                // Ajout des salariés
                for (int farmLaborCpt = 0; farmLaborCpt < _farmLaborNumber; farmLaborCpt++)
                {
                    // Ajout d'un nouvel élément.
                    module.CurrentItems.Add();
                    // Relies on Add making the new record the current item.
                    FarmLaborView view = module.CurrentItems.CurrentItem;

                    // Saisie de la description
                    view.ThirdDescription.BeginEdit();
                    UILoadTestHelper.ApplyThinkTime(thinkTime);
                    view.ThirdDescription.FirstName = "Mon prénom";
                    UILoadTestHelper.ApplyThinkTime(thinkTime);
                    view.ThirdDescription.Name = "Mon nom";
                    view.Description.BeginEdit();
                    UILoadTestHelper.ApplyThinkTime(thinkTime);

                    // S'il n'est pas désigné, changement de la catégorie de salarié.
                    if (farmLaborKind == FarmLaborKinds.Undefined)
                    {
                        // Type de salarié
                        farmLaborKind = FarmLaborTestHelper.GetRandomFarmLaborKind();
                        // The randomly picked kind is stored back into the parameter, so later
                        // iterations reuse it unless the pick was Undefined itself.
                        UILoadTestHelper.AnalyzeErrors(view);
                    }
                    // Catégorie de salarié
                    view.Description.FarmLaborKind = farmLaborKind;
                    UILoadTestHelper.ApplyThinkTime(thinkTime);

                    // Date de début du contrat
                    view.Description.StartingDate = DateTime.Now;
                    UILoadTestHelper.ApplyThinkTime(thinkTime);

                    // Date du fin du contrat
                    view.Description.EndingDate = DateTime.Now;
                    UILoadTestHelper.ApplyThinkTime(thinkTime);

                    // Identifiant
                    view.Description.Identification = "";

                    // Exploitation
                    if (farmGroupId == Guid.Empty)
                    {
                        // Same pattern as the labor kind: a random farm group found through the
                        // provider is stored in farmGroupId, so all three records usually share
                        // the group chosen for the first one.
                        farmGroupId = Farm.FarmTestHelper.GetRandomFarmGroupId(provider, FarmLaborDescriptionView.FarmGroupIdProperty, view.Description);
                        UILoadTestHelper.AnalyzeErrors(view);
                    }
                    UILoadTestHelper.ApplyThinkTime(thinkTime);
                    view.Description.FarmGroupId = farmGroupId;

                    // Moyens de contact
                    ThirdTestHelper.InputContactInformations(view.ThirdDescription, provider, false, useThinkTime, thinkTime);

                    // Ajout dans la liste des salariés ajoutés
                    newFarms.Add(view);

                    // Sauvegarde du salarié
                    if (!module.Manager.SaveExecutedDefault(module))
                    {
                        // The view was already added to newFarms, so it is returned even when this
                        // save reports failure.
                        UILoadTestHelper.AnalyzeErrors(module);
                    }
                }
            }
            catch
            {
                // Every exception is swallowed here and null is returned, which the AddFarmLabor
                // test asserts against.
                return null;
            }
            // On success the list holds one view per iteration, three in all.
            return newFarms;
        }

        #region LoadFarmLabor

        /// <summary>
        /// Test du chargement des salariés.
        /// </summary>
         [TestMethod()]
        public void LoadFarmLabor()
        {
            InputFarmLaborModule target = new InputFarmLaborModule();
            target.Filter = new DefaultFilterSettings();
            target.Filter.Copy(PVContextManager.DefaultFilterSettings);
            // Loads at the AllLabor level of FarmLaborInfoLevels, using the copied default filter
            // settings set just above.
            target.LoadDataExecutedDefault(FarmLaborInfoLevels.AllLabor);
            // The test has no assertion of its own: it passes unless the load or AnalyzeErrors
            // throws.
            UILoadTestHelper.AnalyzeErrors(target);
        }
        #endregion
        #endregion
    }
}
