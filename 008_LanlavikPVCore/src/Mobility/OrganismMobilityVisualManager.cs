/*
 * Holds two parts: a task manager that runs the organism mobility manager behind a wizard form,
 * and a test helper that makes several clients meet at a rendezvous. The helper reads this
 * client's section of tests.config, drops a marker file in a shared folder, then polls until that
 * folder holds enough files or a timeout passes, optionally padding it with extra files so waiting
 * clients are released.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Sync;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Rights;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using System.Xml;

namespace Lanlavik.PV.Core.Mobility
{
    public class OrganismeMobilityVisualManager : ITaskPVManager
    {
        /// <summary>
        /// Does nothing unless local mobility is initialised and function "154" exists with a right
        /// other than None. The wizard receives the manager's visual communication object and warns
        /// at finish when merged farm groups were selected; the manager runs only if businessResult
        /// has no violations on entry, and the form is disposed when the using block ends.
        /// </summary>
        public void Execute(TaskPVInstance taskPVInstance, object parameters, BusinessResult businessResult)
        {
            if (OrganismMobilityModeManager.IsLocalInitialized && FunctionManager.Instance.GetFunction("154") != null &&
                                                            FunctionManager.Instance.GetFunction("154").RightType != RightType.None)
            {
                var organismMobilityManager = new OrganismMobilityManager(true);

                using (var view = new WizardOrganismMobilityForm(organismMobilityManager.OrganismMobilityVisualCommunication))
                {
                    view.FinishAction = () =>
                                        {
                                            if (organismMobilityManager.HasSelectedMergedFarmGroups)
                                            {
                                                DialogBoxService.Warning("Core.Mobility.WizardOrganismMobilityForm.MergeFarmGroupsWarning");
                                            }
                                        };
                    if (!businessResult.HasViolations())
                    {
                        organismMobilityManager.Execute(taskPVInstance, parameters, businessResult);
                    }
                }
            }
        }
    }

    internal static class TestSync
    {
        /// <summary>
        /// Attendre les autres clients jusqu'à ce que les conditions soient vérifée ou atteindre la durée maximale
        /// </summary>
        /// <param name="configid">l'id du client</param>
        public static void WaitForOtherClients(string configid)
        {
            // Reading the config also creates this client's marker file; with no usable config
            // SynchroRdv is null and the method returns at once.
            var config = ReadConfigAndCreateFile(configid);
            if (config.SynchroRdv == null || config.SynchroRdv.Id.IsNullOrEmpty())
            {
                return;
            }

            Stopwatch watch = Stopwatch.StartNew();

            // Polls every 100 ms; the count includes this client's own marker, so with a threshold
            // of 3 and one other client present (2 files) it keeps waiting. Without a timeout
            // element the limit is TimeSpan.MaxValue.
            while (watch.Elapsed < config?.SynchroRdv?.Timeout)
            {
                if (Directory.EnumerateFiles(config.SynchroRdv.SharedFolder).Count() >= config.SynchroRdv.ReleaseThreshold)
                {
                    break;
                }

                Thread.Sleep(100);
            }
        }

        /// <summary> 
        /// Attendre les autres clients jusqu'à ce que les conditions soient vérifiée ou atteindre la durée maximale.<br/>
        /// Avec une valeur de <see cref="SynchroRdv.ForceRelease"/> à 1, après l'attente, si le nombre de clients n'est pas atteint
        /// alors on force la complétude du dossier en ajoutant nombreDeClients veulu - nombre Actuel
        /// </summary>
        /// <param name="configid">L'id du client </param>
        public static void WaitForOtherClientsWithForce(string configid)
        {
            var config = ReadConfigAndCreateFile(configid);
            if (config.SynchroRdv == null || config.SynchroRdv.Id.IsNullOrEmpty())
            {
                return;
            }

            bool done = false;
            Stopwatch watch = Stopwatch.StartNew();

            // Same poll as WaitForOtherClients, but records whether the threshold was reached.
            while (watch.Elapsed < config?.SynchroRdv?.Timeout)
            {
                if (Directory.EnumerateFiles(config.SynchroRdv.SharedFolder).Count() >= config.SynchroRdv.ReleaseThreshold)
                {
                    done = true;
                    break;
                }

                Thread.Sleep(100);
            }
            // Padding happens only when force_release is exactly 1 and the wait ended by timeout.
            if (config?.SynchroRdv?.ForceRelease == 1 && !done)
            {
                CreateAdditionalFiles(config.SynchroRdv);
            }
        }

        private static void CreateAdditionalFiles(SynchroRdv synchroRdv)
        {
            // Creates threshold minus current count files named Id_0, Id_1 and so on; for example
            // threshold 5 with 3 files present adds two. A count at or above the threshold gives
            // zero or less and creates nothing.
            var missingFileNb = synchroRdv.ReleaseThreshold - Directory.EnumerateFiles(synchroRdv.SharedFolder).Count();
            for (int i = 0; i < missingFileNb; ++i)
            {
                using (File.Create(Path.Combine(synchroRdv.SharedFolder, synchroRdv.Id + "_" + i.ToString(System.Globalization.CultureInfo.InvariantCulture)))) { }
            }
        }

        private static Tests ReadConfigAndCreateFile(string configId)
        {
            // tests.config is looked up in the application base directory; a missing or blank file
            // means no rendezvous.
            var tests_config_file_name = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tests.config");
            if (!File.Exists(tests_config_file_name) || string.IsNullOrWhiteSpace(File.ReadAllText(tests_config_file_name)))
            {
                return new Tests();
            }
            var config = ReadConfiguration(tests_config_file_name, configId);
            if (config == null)
            {
                return new Tests();
            }

            // The id is filled in before the marker is created, since the marker file is named
            // after it.
            UseUserName(config);
            if (config.SynchroRdv != null)
            {
                using (File.Create(Path.Combine(config.SynchroRdv.SharedFolder, config.SynchroRdv.Id))) { }
            }
            return config;
        }

        #region reading config

        /// <summary>
        /// Skips an optional XML declaration and expects the root element to be tests; any other
        /// root gives null.
        /// </summary>
        private static Tests ReadConfiguration(string file, string configid)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;

            using (XmlReader r = XmlReader.Create(file, settings))
            {
                r.Read();
                if (r.NodeType == XmlNodeType.XmlDeclaration)
                {
                    r.Read();
                }
                if (r.NodeType == XmlNodeType.Element && r.Name == "tests")
                {
                    return ReadTests(r, configid);
                }
            }

            return null;
        }

        private static void UseUserName(Tests config)
        {
            // An empty or missing id falls back to the current user name.
            if (config != null && config.SynchroRdv != null && string.IsNullOrEmpty(config.SynchroRdv.Id))
            {
                config.SynchroRdv.Id = Environment.UserName;
            }
        }

        private static Tests ReadTests(XmlReader r, string configid)
        {
            Tests res = new Tests();
            XmlReaderHelper.ReadChildren(r, () =>
            {
                // Only the child element named after configid is parsed; if several match, the
                // last one wins.
                if (r.LocalName == configid)
                {
                    res.SynchroRdv = ReadSynchroRdv(r);
                }
                else
                {
                    XmlReaderHelper.SkipElement(r);
                }
            });
            return res;
        }

        /// <summary>
        /// Reads id, release_threshold, shared_folder, timeout in seconds and force_release;
        /// unknown children are skipped, and a non-integer value in an integer field makes the
        /// XmlReader throw.
        /// </summary>
        private static SynchroRdv ReadSynchroRdv(XmlReader r)
        {
            SynchroRdv res = new SynchroRdv();
            XmlReaderHelper.ReadChildren(r, () =>
            {
                if (r.LocalName == "id")
                {
                    res.Id = r.ReadElementContentAsString();
                }
                else if (r.LocalName == "release_threshold")
                {
                    res.ReleaseThreshold = r.ReadElementContentAsInt();
                }
                else if (r.LocalName == "shared_folder")
                {
                    res.SharedFolder = r.ReadElementContentAsString();
                }
                else if (r.LocalName == "timeout")
                {
                    res.Timeout = TimeSpan.FromSeconds(r.ReadElementContentAsInt());
                }
                else if (r.LocalName == "force_release")
                {
                    res.ForceRelease = r.ReadElementContentAsInt();
                }
                else
                {
                    XmlReaderHelper.SkipElement(r);
                }
            });
            return res;
        }

        #endregion reading config

        private class Tests
        {
            public SynchroRdv SynchroRdv { get; set; }
        }

        private class SynchroRdv
        {
            public string Id { get; set; }
            public int ReleaseThreshold { get; set; }
            public string SharedFolder { get; set; }
            public TimeSpan Timeout { get; set; }
            public int ForceRelease { get; set; }

            public SynchroRdv()
            {
                // A missing timeout element therefore means waiting until the threshold is
                // reached, with no practical limit.
                this.Timeout = TimeSpan.MaxValue;
            }
        }
    }
}
