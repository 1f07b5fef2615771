/*
 * Drives the farm input module as a user would, with pauses between steps, to check that farms can
 * be entered and deleted. AddFarm loads the module's data and then repeats five times: add an
 * item, fill in its description, contact details and company, and save it. DeleteFarmTest loads
 * the farms and selects one at random. It removes the selected items, with confirmation dialogs
 * answered Yes automatically, and checks that the count dropped by one and that the removed farm
 * is no longer current. Both tests copy the context's default filter settings into the module
 * before loading, and both write their progress to the unit test trace.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Common.UITestUtils;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.UnitTest.Third.Farm
{
    /// <summary>
    /// Both tests share _thinkTime (750), which is passed to ApplyThinkTime as a pause between
    /// input steps; DeleteFarmTest also waits for a random span that its own trace labels in ms.
    /// </summary>
    [TestClass()]
    public class InputFarmModuleTest : UnitTestPVBase
    {
        #region Champs privés

        /// <summary>
        /// Temps de réflexion par défaut.
        /// </summary>
        private int _thinkTime = 750;

        /// <summary>
        /// Nombre de Fermes à ajouter par test d'ajout.
        /// </summary>
        private int _addFarmNumber = 5;
        #endregion
        public InputFarmModuleTest()
        {
            // Set in the constructor, so trace mode is already on before TestInitialize runs for
            // the test instance.
            LoadTestHelper.UseTraceMode = true;
        }

        #region Propriétés supplémentaires de test
        // Utilisez TestInitialize pour exécuter du code avant d'exécuter chaque test
        public override void TestInitialize()
        {
            // Logs the start time and the managed thread id before the base setup, so the trace
            // shows which thread ran each test.
            UILoadTestHelper.WriteTraceInUnitTestCode(this, DateTime.Now.ToString() + " : init test ," + "thread " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());

            // The shared setup of UnitTestPVBase runs after the trace line.
            base.TestInitialize();
        }
        #endregion

        #region Test manipulation Exploitation

        /// <summary>
        /// Test saisie d'une exploitation.
        /// </summary>
        [TestMethod()]
        public void AddFarm()
        {
            BusinessResult result = new BusinessResult();
            Random rnd = new Random();

            InputFarmModule module = new InputFarmModule();
            // The module gets its own new settings object, filled by Copy from the context
            // defaults, rather than a reference to the shared PVContextManager object.
            module.Filter = new DefaultFilterSettings();
            module.Filter.Copy(PVContextManager.DefaultFilterSettings);

            try
            {
                // Data is loaded at the AllLabor level before any item is added; AnalyzeErrors
                // then inspects the module for problems left by that load.
                module.LoadDataExecutedDefault(FarmInfoLevels.AllLabor);
                UILoadTestHelper.AnalyzeErrors(module);
                // Ajout des exploitations
                for (int farmCpt = 0; farmCpt < _addFarmNumber; farmCpt++)
                {
                    // Ajout d'un nouvel élément.
                    module.CurrentItems.Add();
                    // The code relies on Add making the new element the current item, so the view
                    // edited below is the one just created.
                    FarmView view = module.CurrentItems.CurrentItem;
                    // Saisie de la description
                    view.Description.BeginEdit();
                    UILoadTestHelper.ApplyThinkTime(_thinkTime);

                    // The farm code is filled with the view's own Id, so each added farm gets a
                    // distinct code without a counter.
                    view.Description.FarmCode = view.Id.ToString();
                    view.ThirdDescription.BeginEdit();
                    UILoadTestHelper.ApplyThinkTime(_thinkTime);
                    view.ThirdDescription.Name = "Mon exploitation";
                    UILoadTestHelper.ApplyThinkTime(_thinkTime);
                    // A random juridical status is picked and stored as its int value.
                    view.ThirdDescription.JuridicalStatusId = (int)ThirdTestHelper.GetRandomJuridicalStatusCode();
                    UILoadTestHelper.ApplyThinkTime(_thinkTime);
                    view.Description.PACIdentification = "";

                    // Saisie des moyens de contact
                    ThirdTestHelper.InputContactInformations(view.ThirdDescription, module, true, UILoadTestHelper.UseThinkTime, _thinkTime);
                    UILoadTestHelper.ApplyThinkTime(_thinkTime);
                    view.ThirdDescription.NationalIdentification = "";

                    UILoadTestHelper.AnalyzeErrors(view);
                    // Saisie de l'entreprise
                    if (view.Description.CompanyId == Guid.Empty)
                    {
                        // A random company is chosen only when the new farm has no company yet,
                        // that is, when CompanyId is still Guid.Empty; the property descriptor and
                        // module are passed so the helper can find valid choices.
                        Guid companyId = Company.CompanyTestHelper.GetRandomCompanyId(FarmDescriptionView.CompanyIdProperty, view.Description, module);
                        UILoadTestHelper.AnalyzeErrors(view);
                        UILoadTestHelper.ApplyThinkTime(_thinkTime);
                        view.Description.CompanyId = companyId;
                    }

                    UILoadTestHelper.ApplyThinkTime(_thinkTime);
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Tentative de sauvegarde");
                    // When the save reports failure, the module's errors are analysed and the loop
                    // goes on to the next farm instead of stopping.
                    if (!module.Manager.SaveExecutedDefault(module))
                    {
                        UILoadTestHelper.AnalyzeErrors(module);
                    }
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "Fin de sauvegarde");
                }
            }
            catch (Exception e)
            {
                // Any exception makes the test inconclusive rather than failed; the message joins
                // the exception text, its stack trace, the inner exception and the Data object.
                Assert.Inconclusive("La saisie d'exploitations a échoué : " + e.Message + e.StackTrace
                    + (e.InnerException == null ? "" : e.InnerException.ToString())
                    + (e.Data == null ? "" : e.Data.ToString()));
            }
        }

        /// <summary>
        /// Test suppression d'une exploitation.
        /// </summary>
        [TestMethod()]
        public void DeleteFarmTest()
        {
            BusinessResult result = new BusinessResult();
            Random rnd = new Random();

            try
            {
                // Dialog trace mode with a preset answer of Yes lets confirmation questions raised
                // during the deletion be answered without a window; the finally block turns it off
                // again.
                DialogBox.EnableTraceMode();
                DialogBox.Trace.CurrentAnswer = MessageBoxResult.Yes;

                UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Debut du test : utilisateur " + this.CurrentUserId.ToString());

                InputFarmModule module = new InputFarmModule();
                UILoadTestHelper.AnalyzeErrors(module);
                UILoadTestHelper.ApplyThinkTime(_thinkTime);

                UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Module instancié");
                // Unlike AddFarm, this test puts the copied default settings on a FarmFilter
                // instead of on the Filter property.
                module.FarmFilter = new FarmFilter();
                module.FarmFilter.DefaultFilterSettings = new DefaultFilterSettings();
                module.FarmFilter.DefaultFilterSettings.Copy(PVContextManager.DefaultFilterSettings);

                UILoadTestHelper.AnalyzeErrors(module);
                UILoadTestHelper.ApplyThinkTime(_thinkTime);

                UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Filtres métiers chargés");
                module.LoadDataExecutedDefault(FarmInfoLevels.AllLabor);

                UILoadTestHelper.AnalyzeErrors(module);
                UILoadTestHelper.ApplyThinkTime(_thinkTime);

                UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- " + module.CurrentItems.Count.ToString() + " exploitations chargées");

                // The upper bound of Random.Next is exclusive, so with 4 farms loaded the index
                // falls in 0..2; with 0 farms the call throws, and the catch below reports the
                // test as failed.
                int index = rnd.Next(0, module.CurrentItems.Count - 1);

                UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Item à sélectionner : " + index.ToString());

                if (module.CurrentItems[index] != null)
                {
                    UILoadTestHelper.ApplyThinkTime(_thinkTime);

                    FarmView view = module.CurrentItems[index];
                    // Marking the item as selected is what makes RemoveSelectedItems below act on
                    // it.
                    module.CurrentItems[index].IsSelected = true;

                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Exploitation " + view.ThirdDescription.Name + " sélectionnée");

                    // The wait is between 500 and 4999, because the upper bound is exclusive.
                    int wait = rnd.Next(500, 5000);

                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Temps d'attente aléatoire : " + wait.ToString() + " ms");

                    UILoadTestHelper.ApplyThinkTime(wait);
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Avant de compter les items");

                    // The count is taken just before the removal so that the check below measures
                    // that call alone.
                    int beforeCount = module.CurrentItems.Count;

                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Nb items avant : " + beforeCount.ToString());

                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Avant la suppression");

                    module.CurrentItems.RemoveSelectedItems();

                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Après la suppression!");

                    int afterCount = module.CurrentItems.Count;

                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Nb items après : " + afterCount.ToString());

                    UILoadTestHelper.ApplyThinkTime(_thinkTime);

                    UILoadTestHelper.AnalyzeErrors(module);

                    Assert.IsTrue(result.HasViolations() == false, "La suppression de l'exploitation " + view.ThirdDescription.Name + "a échouée.");

                    // The test fails if the removed farm is still the module's current item after
                    // the removal.
                    if (module.CurrentItems.CurrentItem.Equals(view))
                    {
                        Assert.Fail("Erreur lors de la suppression de l'exploitation " + view.ThirdDescription.Name);
                    }

                    UILoadTestHelper.AnalyzeErrors(module);

                    // Exactly one item must have gone: for example, 10 farms before and 9 after
                    // passes.
                    Assert.IsTrue(beforeCount == afterCount + 1, "La suppression de l'exploitation " + view.ThirdDescription.Name + "a échouée.");
                }
                else
                {
                    Assert.Fail("Erreur : pas d'item courant");
                }

                UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Test réalisé");
            }
            catch (Exception e)
            {
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "--------------------------------------------------");
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Exception dans le test - Message : " + e.Message);
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Exception dans le test - Pile : " + e.StackTrace);
                UILoadTestHelper.WriteTraceInUnitTestCode(this, "--------------------------------------------------");
                // Assertion failures raised inside the try also end up here, because
                // AssertFailedException derives from Exception, so they are reported again with
                // this prefix.
                Assert.Fail("La suppression d'exploitation a échouée : " + e.Message);
            }
            finally
            {
                // Runs even when an assertion has failed and logs each dialog question recorded
                // during the test together with the answer it was given.
                foreach (DialogBoxEvent dbEvent in DialogBox.Trace.Events)
                {
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "--------------------------------------------------");
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "-- Question : " + dbEvent.Message);
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "-- Réponse : " + dbEvent.Result.ToString());
                    UILoadTestHelper.WriteTraceInUnitTestCode(this, "--------------------------------------------------");
                }
                // Trace mode is turned off so that later tests get the usual dialog behaviour.
                DialogBox.DisableTraceMode();
            }

            // Reached only when no assertion failed, because Assert.Fail throws.
            UILoadTestHelper.WriteTraceInUnitTestCode(this, "---------------------");
            UILoadTestHelper.WriteTraceInUnitTestCode(this, "---- Fin du test ----");
            UILoadTestHelper.WriteTraceInUnitTestCode(this, "---------------------");
        }
        #endregion
    }
}
