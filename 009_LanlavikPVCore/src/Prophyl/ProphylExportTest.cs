/*
 * Exports Prophyl treatment data as JSON, one file per loaded item, then opens the output folder
 * in Explorer. It reads the saisieFinie parameter and requires exactly one farm in the default
 * filter settings. It loads that farm's plot ids for the harvest year, then the treatment data for
 * those plots. Each item is serialized with null values omitted and properties sorted by
 * AlphabeticalOrderContractResolver into a Prophyl subfolder of the parameters directory. CheckBr
 * fails the test through Assert.Fail whenever a service result is unsuccessful.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Lanlavik.Configuration;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Prophyl;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.UITestUtils;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json;
using System.Windows;
using System.Collections;
using Newtonsoft.Json.Serialization;

namespace Lanlavik.PV.Core.Prophyl
{
    /// <summary>
    /// Test class exporting Prophyl data to JSON files.
    /// </summary>
    [TestClass]
    public class ProphylExportTest : UnitTestPVBase
    {
        #region Constants

        /// <summary>
        /// Key of the test parameter that decides whether the load asks for finished entries.
        /// </summary>
        private const string saisieFinieParameter = "saisieFinie";

        #endregion

        #region Constructors

        public ProphylExportTest()
        {
            // Default parameters set saisieFinie to "1", which ExecuteProphylExportTest turns into
            // true.
            Parameters = new Dictionary<string, string>
            {
                {saisieFinieParameter, "1"}
            };
        }

        #endregion

        #region Methods

        /// <summary>
        /// Execution du test pour la liste des plans.
        /// </summary>
        [TestMethod]
        public void ExecuteProphylExportTest()
        {
            Informations.Add("[Début] ------- ExecuteProphylExportTest");

            // With Parameters null the value falls back to 1; otherwise it is read as an int
            // through GetParameter.
            int saisieFinieValue = Parameters != null ? GetParameter<int>(saisieFinieParameter) : 1;

            DefaultFilterSettings defaultFilterSettings = PVContextManager.DefaultFilterSettings;
            // With zero or several farms selected, only a message is added and nothing is
            // exported, yet the test still passes.
            if (defaultFilterSettings.FarmIds.Count != 1)
            {
                Informations.Add("Veuillez sélectionner une seule exploitation dans les filtres généraux.");
            }
            else
            {
                Informations.Add("Chargement des données");
                // Plot ids come from the single selected farm and the default harvest year.
                BusinessResult<List<Guid>> businessResultFarmPlotIds = ServiceProviderHelper<IProphylService>.Instance.GetPlotIds(defaultFilterSettings.FarmIds[0], defaultFilterSettings.HarvestYearId);
                // CheckBr must run before Value is read, so a failed result stops the test instead
                // of passing bad data on.
                CheckBr(businessResultFarmPlotIds);

                // Only a saisieFinie value of 1 gives true; any other number gives false.
                BusinessResult<List<ProphylOutputTreatmentData>> businessResultProphylOutputTreatmentDataList = ServiceProviderHelper<IProphylService>.Instance.Load(businessResultFarmPlotIds.Value, saisieFinieValue == 1);
                CheckBr(businessResultProphylOutputTreatmentDataList);

                // The output folder is resolved and created before any file is written.
                string directoryPath = GetDirectoryPath();
                // One timestamp is taken for the whole run, so all files of the run share the same
                // time segment in their names.
                DateTime now = DateTime.Now;
                foreach (ProphylOutputTreatmentData prophylOutputTreatmentData in businessResultProphylOutputTreatmentDataList.Value)
                {
                    string fileName = GetFileName(now, prophylOutputTreatmentData);
                    string filePath = Path.Combine(directoryPath, fileName);
                    Informations.Add(string.Format("Sérialisation vers le fichier {0}", filePath));
                    // FileMode.Create overwrites a file of the same name.
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        // Null properties are left out of the JSON, and the remaining ones are
                        // written in alphabetical order.
                        JSONHelper.Serialize(prophylOutputTreatmentData, fileStream, true, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore, ContractResolver = new AlphabeticalOrderContractResolver() });
                    }
                }

                // Explorer opens only after every file has been written.
                StartExplorerAtFolder(directoryPath);
            }

            Informations.Add("[Fin] ------- ExecuteProphylExportTest");
        }

        /// <summary>
        /// Uses the configured parameters directory when it exists, else "..\Param" under the
        /// current directory, created if needed. It throws if that folder still does not exist,
        /// then returns a "Prophyl" subfolder, creating it if absent.
        /// </summary>
        private static string GetDirectoryPath()
        {
            string directoryPath = SetupParameters.Default.Client.ApplicationParamsDirectoryPath;

            if (!Directory.Exists(directoryPath))
            {
                directoryPath = Path.Combine(Directory.GetCurrentDirectory(), "..\\Param");
                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }
                // Checked again after the create call; a still missing folder raises
                // DirectoryNotFoundException.
                if (!Directory.Exists(directoryPath))
                {
                    throw new DirectoryNotFoundException(directoryPath);
                }
            }
            // The files always go to a "Prophyl" subfolder of whichever base folder was chosen.
            directoryPath = Path.Combine(directoryPath, "Prophyl");
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            return directoryPath;
        }

        private static string GetFileName(DateTime dateTimeNow, ProphylOutputTreatmentData prophylOutputTreatmentData)
        {
            // The name joins the timestamp in yyyyMMdd_HHmmss form, the plot id, the islet code
            // and the PAC plot code; a null code gives an empty segment between underscores.
            return $"test_prophyl_{dateTimeNow.ToString("yyyyMMdd_HHmmss")}_{prophylOutputTreatmentData.PlotId}_{prophylOutputTreatmentData.IsletCode}_{prophylOutputTreatmentData.PlotPacCode}.json";
        }

        /// <summary>
        /// On failure, it walks the stack to the first frame whose method is not declared in this
        /// class. That is a frame above ExecuteProphylExportTest. The test then fails with that
        /// method's name and all violation messages.
        /// </summary>
        private static void CheckBr(BusinessResult<List<ProphylOutputTreatmentData>> businessResult)
        {
            if (!businessResult.IsSuccess)
            {
                Type currentType = MethodBase.GetCurrentMethod().DeclaringType;
                MethodBase previousMethod = new StackTrace().GetFrames().First(item => item.GetMethod().DeclaringType != currentType).GetMethod();
                Assert.Fail("Erreur rencontrée dans un BusinessResult de la méthode {0}.{1} : {2}", previousMethod.DeclaringType.Name, previousMethod.Name, businessResult.GetAllViolationMessages());
            }
        }

        /// <summary>
        /// Same check for the plot-id result; the two overloads differ only in the result type.
        /// </summary>
        private static void CheckBr(BusinessResult<List<Guid>> businessResult)
        {
            if (!businessResult.IsSuccess)
            {
                Type currentType = MethodBase.GetCurrentMethod().DeclaringType;
                MethodBase previousMethod = new StackTrace().GetFrames().First(item => item.GetMethod().DeclaringType != currentType).GetMethod();
                Assert.Fail("Erreur rencontrée dans un BusinessResult de la méthode {0}.{1} : {2}", previousMethod.DeclaringType.Name, previousMethod.Name, businessResult.GetAllViolationMessages());
            }
        }

        /// <summary>
        /// Starts explorer.exe on the folder when it exists; otherwise a dialog names the missing
        /// folder.
        /// </summary>
        private static void StartExplorerAtFolder(string folderPath)
        {
            if (Directory.Exists(folderPath))
            {
                Process.Start(new ProcessStartInfo
                {
                    Arguments = folderPath,
                    FileName = "explorer.exe",
                });
            }
            else
            {
                // The folder path fills the {0} placeholder of the message.
                DialogBox.ShowMessage("Explorateur de fichiers non lancé car le dossier suivant est inexistant : {0}", MessageBoxButton.OK, folderPath);
            }
        }

        #endregion
    }

    /// <summary>
    /// Contract resolver that makes Json.NET write an object's properties sorted by name.
    /// </summary>
    public class AlphabeticalOrderContractResolver : DefaultContractResolver
    {
        protected override IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            List<Newtonsoft.Json.Serialization.JsonProperty> properties = new List<Newtonsoft.Json.Serialization.JsonProperty>();

            // The base resolver builds the properties, which are then ordered by PropertyName with
            // the default string comparer.
            properties.AddRange(base.CreateProperties(type, memberSerialization).OrderBy(p => p.PropertyName));

            return properties;
        }
    }
}
