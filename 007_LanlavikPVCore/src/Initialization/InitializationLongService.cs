using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Diagnostics;
using System.Diagnostics;
using System;
using System.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using System.IO;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common;
using System.Linq;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.Data.FormatState;
using Lanlavik.Configuration;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.Data.SqlClient;
using Trace = Lanlavik.Diagnostics.Trace;
using TraceLevel = Lanlavik.Diagnostics.TraceLevel;

namespace Lanlavik.PV.Core.Initialization
{
    /// <summary>
    /// Service exposant les méthodes long du composant Initialisation
    /// </summary>
    public class InitializationLongService : ServiceBase, IInitializationLongService
    {
        #region IInitializationLongService

        /// <summary>
        /// Suppression de documents
        /// </summary>
        /// <param name="deleteDomainTableData">true : on supprime les documents du domain, false : on ne supprime pas les documents du domaine</param>
        /// <param name="businessResult">le résultat</param>
        public void DeleteDomainInitialization(bool deleteDomainTableData, out BusinessResult businessResult)
        {
            new InitializationService().DeleteDomainInitialization(deleteDomainTableData, out businessResult);
        }
        #endregion

        #region IInitializationLongService

        /// <summary>
        /// Migration des données de la base en fonction des instances
        /// </summary>
        /// <param name="applicationInfo"></param>
        /// <param name="oldInstances"></param>
        /// <param name="newInstance"></param>
        /// <returns></returns>
        public BusinessResult BeforeDomainInitialization(Data.ApplicationDescription applicationInfo, string[] oldInstances, string newInstance)
        {
            // The client context copies the current language and application into the service
            // context before any work runs.
            using (ClientContext clientContext = new ClientContext())
            {
                clientContext.Language = ServiceContext.Current.Language;
                clientContext.RadicalApplication = ServiceContext.Current.RadicalApplication.ToString();
                ServiceContext.Current.CopyFrom<ClientContext>(clientContext);
            }

            ParameterHelper.CheckNullParameter(applicationInfo, "applicationInfo");
            BusinessResult businessResult;

            // Si l'ensemble des instances n'est pas précisé  
            // Récupère les instances depuis le fichier de paramétrage
            if (oldInstances == null
                && SetupParameters.Default != null && SetupParameters.Default.Service != null
                && !string.IsNullOrEmpty(SetupParameters.Default.Service.OldSqlServerInstances))
            {
                string[] allInstances = (SetupParameters.Default.Service.OldSqlServerInstances).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                if (EnumerableHelper.IsNotNullOrEmpty(allInstances))
                {
                    oldInstances = allInstances;
                }
            }
            
            // With no old instances there is nothing to migrate, and an empty result is returned.
            if (oldInstances == null || !oldInstances.Any()) { return new BusinessResult(); }
            // si l'ensemble des instances n'est pas précisé et qu'il n'y en a pas dans le fichier de configuration

            businessResult = new BusinessResult();

            if (string.IsNullOrEmpty(newInstance))// Si le nouveau serveur n'est pas défini
            {
                // Définit le nouveau serveur par le défaut
                string[] sources = SqlHelper.GetDataSources();

                if (EnumerableHelper.IsNotNullOrEmpty(sources)) // S'il y a au moins une instance, là prend par défaut
                {
                    newInstance = sources.First();
                }
            }

            // If the target is also one of the old instances, the migration is skipped, since it
            // would detach and reattach databases on the same server.
            if (!string.IsNullOrEmpty(newInstance) && !oldInstances.Contains(newInstance)) // on vérifie que la nouvelle instance n'est pas dans les ancienne pour ne pas faire la migration
            {
                SqlHelper sqlHelperNewInstance = new SqlHelper(newInstance);// On récupère le sql helper de la nouvelle instance

                Trace.WriteLine("Début de la migration vers " + newInstance, TraceLevel.Info);

                // On fait une boucle sur chaque ancien serveur et chaque sql helper associé
                Stopwatch watch = new Stopwatch();
                watch.Start();
                string filePath;
                foreach (string instance in oldInstances)
                {
                    // On récupère la liste des bases pour chaque ancienne instance 
                    // elle contient les bases issues de defaultInstance et de defaultInstance\DEV 
                    IEnumerable<string> mainNames = DomainSqlHelper.GetApplicationDomains(new[] { instance }, applicationInfo.ApplicationName).Select(e => e.DataBaseName).Distinct();
                    SqlHelper sqlHelper = new SqlHelper(instance);

                    foreach (string name in mainNames)
                    {
                        // Migration de chaque base vers la nouvelle instance
                        businessResult.Merge(MigrateDatabase(sqlHelper, sqlHelperNewInstance,name));
                        //la base geo peut avoir un suffixe différent (ex: BASE_DOM_TST -> BASE_DOM_TST_Geo et BASE_DOM_Geo)
                        filePath = new InitializationRule().GetDbGeoName(name);

                        // The geo database name from the rule is tried first, then the name with
                        // "_Geo" appended. A geo database is only migrated if one of these names
                        // exists.
                        if (!sqlHelper.ExistBase(filePath))
                        {
                            filePath = name + "_Geo";
                        }

                        if (sqlHelper.ExistBase(filePath))
                        {
                            businessResult.Merge(MigrateDatabase(sqlHelper, sqlHelperNewInstance, filePath));
                        }
                    }
                }

                watch.Stop();
                Trace.WriteLine("Fin de la migration vers " + newInstance + " - " + watch.Elapsed.TotalMilliseconds.ToString(), TraceLevel.Info);
            }

            return businessResult;
        }

        private static BusinessResult MigrateDatabase(SqlHelper oldInstanceSqlHelper, SqlHelper newInstanceSqlHelper, string databaseName)
        {
            BusinessResult businessResult = new BusinessResult();
            string serverLocations = string.Empty;
            try
            {
                // A backup is attempted before detaching. An IO failure is only traced and the
                // migration goes on.
                string backupPath = GetMigrationBackupPath(oldInstanceSqlHelper, newInstanceSqlHelper, databaseName);
                oldInstanceSqlHelper.BackupDatabase(databaseName, backupPath);
            }
            catch (IOException exc)
            {
                Trace.WriteLine("Erreur lors de la sauvegarde de la base " + databaseName + " vers " + serverLocations + " : " + exc.Message, TraceLevel.Info);
            }

            try
            {
                string fileName, fileDir, logFileName, logFileDir, logFilePath;
                string databaseFileName = oldInstanceSqlHelper.GetDatabaseFile(databaseName);
                fileName = Path.GetFileName(databaseFileName);
                fileDir = Path.GetDirectoryName(databaseFileName);
                // The log file is assumed to be the data file name plus "_log.ldf". For example,
                // "BASE.mdf" gives "BASE_log.ldf" in the same folder, or else in the instance's
                // log folder.
                logFileName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}_log.ldf", Path.GetFileNameWithoutExtension(fileName));
                logFileDir = fileDir;
                logFilePath = Path.Combine(fileDir, logFileName);
                if (!File.Exists(logFilePath))
                {
                    logFileDir = oldInstanceSqlHelper.DatabaseDirectoryLogPath;
                    logFilePath = Path.Combine(logFileDir, logFileName);
                }

                // On vérifie que la base n'existe pas déjà dans la nouvelle instance. When it
                // does, the old database stays attached to its old instance.
                if (!newInstanceSqlHelper.ExistBase(databaseName)) 
                {
                    // On décroche la base
                    oldInstanceSqlHelper.DetachDataBase(databaseName, true);
                    void AttachBase(SqlHelper instanceSqlHelper)
                    {
                        // Without a log file, the database is attached from the data file alone.
                        if (File.Exists(logFilePath))
                        {
                            // On attache la base dans l'instance à partir des fichiers de l'ancienne instance
                            instanceSqlHelper.AttachBase(databaseName, Path.GetFileNameWithoutExtension(databaseFileName), fileDir, logFileDir, Path.GetFileNameWithoutExtension(logFileName), null);
                        }
                        else
                        {
                            instanceSqlHelper.AttachBase(databaseName, Path.GetFileNameWithoutExtension(databaseFileName), fileDir);
                        }
                    }
                    try
                    {
                        AttachBase(newInstanceSqlHelper);
                    }
                    catch (SqlException)
                    {
                        // A failed attach puts the database back on the old instance from the same
                        // files, and the error is then reported below.
                        AttachBase(oldInstanceSqlHelper);
                        throw;
                    }
                }
                
            }
            catch (SqlException exc)
            {
                // gestion des erreurs
                var sqlErrorAnalyser = new SqlDataExceptionHandler<MainFormatState>();
                // Only SQL errors become business errors; other exceptions reach the caller.
                sqlErrorAnalyser.Analyze(exc, businessResult);
            }

            return businessResult;
        }

        private static string GetMigrationBackupPath(SqlHelper oldInstanceSqlHelper, SqlHelper newInstanceSqlHelper, string databaseName)
        {
            string path = "";

            Dictionary<string, string> paths = new Dictionary<string, string>();
            // Candidate folders are tried in order: old instance backup folder, new instance
            // backup folder, then My Documents. The first one that exists or can be created wins.
            paths.Add("OldInstances", oldInstanceSqlHelper?.DatabaseDirectoryBackupPath);
            paths.Add("NewInstances", newInstanceSqlHelper?.DatabaseDirectoryBackupPath);
            paths.Add("MyDocuments", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));

            Trace.WriteLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Sauvegarde la base [{0}] en cours de migration", databaseName), TraceLevel.Info);
            foreach (var roleToSynonymMap in paths)
            {
                Trace.WriteLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Emplacement [{0}] : [{1}]", roleToSynonymMap.Key, roleToSynonymMap.Value), TraceLevel.Info);
                // Once a path is chosen, later entries are only traced. If none works, an empty
                // string is returned.
                if (string.IsNullOrEmpty(path)
                    && !string.IsNullOrEmpty(roleToSynonymMap.Value)
                    && (Directory.Exists(roleToSynonymMap.Value) || TryToCreateDirectory(roleToSynonymMap.Value)))
                {
                    path = roleToSynonymMap.Value;
                }
            }

            return path;
        }

        private static bool TryToCreateDirectory(string path)
        {
            bool result = false;
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (IOException)
            {
                // Le dossier n'a pas pu être créé : on passe à l'emplacement suivant
            }
            catch (UnauthorizedAccessException)
            {
                // Le dossier n'a pas pu être créé : on passe à l'emplacement suivant
            }
            finally
            {
                // Success is decided by whether the folder exists afterwards, so a folder created
                // by someone else also counts.
                if (Directory.Exists(path))
                {
                    result = true;
                }
            }

            Trace.WriteLine(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Création du dossier [{0}] : [{1}]", path, result), TraceLevel.Info);
            return result;
        }
        #endregion
    }
}
