using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Lanlavik.Data;
using Lanlavik.Diagnostics;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Settings;
using System.Runtime.CompilerServices;
using Lanlavik;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;

namespace Lanlavik.PV.Common
{
    using Lanlavik.Data.Internal;

    /// <summary>
    /// The Common Rule.
    /// </summary>
    public class CommonRule
    {
        /// <summary>
        /// Check the mail address.
        /// </summary>
        /// <param name="email">The email of the customer or of the offer.</param>
        /// <param name="businessResult">The result to add the violations.</param>
        public void RearrangeOrder(string email, BusinessResult businessResult)
        {
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (!string.IsNullOrEmpty(email) && !Regex.IsMatch(email, @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$", RegexOptions.None, TimeSpan.FromMilliseconds(100)))
            {
                businessResult.Violations.Add(BusinessErrorKindsPV.FieldRef.InputFormat, BusinessViolationLevel.Error, string.Empty);
            }
        }

        /// <summary>
        /// Method served to find a name in a given list.
        /// </summary>
        /// <param name="proposedName">The proposed name.</param>
        /// <param name="names">The value of the list of names.</param>
        /// <returns>An available name with addition of an index.</returns>
        public string FindAvailableName(string proposedName, IEnumerable<string> names)
        {
            ParameterHelper.CheckNullParameter(proposedName, "proposedName");
            ParameterHelper.CheckNullParameter(names, "Names");

            int i = 0;
            string tmpNewName = proposedName;

            while (names.Contains(tmpNewName, StringComparer.OrdinalIgnoreCase))
            {
                i++;
                tmpNewName = string.Format("{0} {1}", proposedName, i.ToString());
            }

            return tmpNewName;
        }

        /// <summary>
        /// Gets the string of the minutes in hours.
        /// </summary>
        /// <param name="value">The integer value to transform.</param>
        /// <returns>The value in a string.</returns>
        public string ConvertIntInHoursMinutesString(int value)
        {
            string valueInHoursMinutes;
            if (value == 0)
            {
                valueInHoursMinutes = "000:00 ";
            }
            else
            {
                if (value / 60 > 99)
                {
                    valueInHoursMinutes = (value / 60).ToString()
                                          + ":"
                                          + (value % 60 > 9 ? (value % 60).ToString() : "0" + (value % 60))
                                          + " ";
                }
                else
                {
                    valueInHoursMinutes = "0"
                                          + (value / 60 > 9
                                                 ? (value / 60).ToString()
                                                 : "0" + (value / 60))
                                          + ":"
                                          + (value % 60 > 9
                                                 ? (value % 60).ToString()
                                                 : "0" + (value % 60))
                                          + " ";
                }
            }

            return valueInHoursMinutes;
        }

        /// <summary>
        /// Method served to remove accent chars from a string.
        /// </summary>
        /// <param name="myString">the string to convert.</param>
        /// <returns>a string without accent chars.</returns>
        public string RemoveAccents(string myString)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); // code page 1251 is not built into .NET: its provider brings it
            Encoding encod = Encoding.GetEncoding(1251); // convert to encoded

            byte[] convert = encod.GetBytes(myString); // convert to byte
            return Encoding.ASCII.GetString(convert); // Convert ascii
        }

        /// <summary>
        /// Replace the 29 february with the 28 february.
        /// </summary>
        /// <param name="dateToTest">The test date.</param>
        /// <returns>the new date.</returns>
        public DateTime? Replace29February(DateTime? dateToTest)
        {
            if (dateToTest != null
                 && dateToTest.Value.Day == 29
                 && dateToTest.Value.Month == 2)
            {
               dateToTest = dateToTest.Value.AddDays(-1);
            }

            return dateToTest;
        }

        /// <summary>
        /// Compare the version of a datacontract.
        /// </summary>
        /// <param name="version1">The current version of the data contract.</param>
        /// <param name="version2">The version of the data contract to compare.</param>
        /// <returns>true if version1 >= versiondata2 otherwise false.</returns>
        public bool CompareVersions(string version1, string version2)
        {
            ParameterHelper.CheckNullParameter(version1, "version1");
            ParameterHelper.CheckNullParameter(version2, "version2");

            var version = new Version(version1);
            var versionData = new Version(version2);

            return VersionUtils.Compare(version, versionData) >= 0;
        }

        /// <summary>
        /// Get list of entities by block
        /// </summary>
        /// <typeparam name="TCollection">List of <typeparamref name="TEntity"/> collection.</typeparam>
        /// <typeparam name="TEntity">Entity</typeparam>
        /// <param name="entities">TEntity items</param>
        /// <param name="entitiesByBlock">number of entities by block.</param>
        /// <returns>List of TEntity</returns>
        public List<TCollection> GetListOfEntitiesByBlock<TEntity, TCollection>(TCollection entities, int entitiesByBlock)
            where TCollection : List<TEntity>, new()
        {
            List<TCollection> block = new List<TCollection>();
            if (entities.Any())
            {
                int nbElem = (int)Lanlavik.Math.Round(Lanlavik.Math.RoundKind.Up, entities.Count / Convert.ToDecimal(entitiesByBlock), 0);
                TCollection tmpEntityCollection;
                List<TEntity> tmpList;

                for (int j = 0; j < nbElem; j++)
                {
                    tmpEntityCollection = new TCollection();
                    tmpList = entities.GetRange(j * entitiesByBlock, (j * entitiesByBlock) + entitiesByBlock <= entities.Count() ? entitiesByBlock : entities.Count() - (j * entitiesByBlock));

                    tmpEntityCollection.AddRange(tmpList);
                    block.Add(tmpEntityCollection);
                }
            }

            return block;
        }

        /// <summary>
        /// Méthode utilitaire de création d'un chrono
        /// </summary>
        /// <param name="chronoId">identifiant du chrono</param>
        /// <returns>le chrono</returns>
        public Chrono StartChrono(string chronoId)
        {
            Chrono chrono = new Chrono(chronoId);

            chrono.Start();

            return chrono;
        }

        /// <summary>
        /// Méthode utilitaire utilisée pour stopper un chrono et récupérer l'équivalent en string
        /// </summary>
        /// <param name="chrono">le chronomètre</param>
        /// <returns>le chrono convertit en string</returns>
        public string StopChrono(Chrono chrono)
        {
            chrono.Stop();
            if (!string.IsNullOrEmpty(chrono.Id))
            {
                return string.Format("{0} : {1}", chrono.Id, TimeSpan.FromMilliseconds(chrono.MilliSeconds));
            }
            else
            {
                return TimeSpan.FromMilliseconds(chrono.MilliSeconds).ToString();
            }
        }

        public TimeSpan GetTimeSpanChrono(Chrono chrono)
        {
            return TimeSpan.FromMilliseconds(chrono.MilliSeconds);
        }

        /// <summary>
        /// Method served to return all string violations of FieldRefKey field in businessResult with a given Error Kind.
        /// </summary>
        /// <param name="businessResult">The business result which contains all violations.</param>
        /// <param name="errorKinds">Kind of errors.</param>
        /// <returns>The string message</returns>
        public BusinessViolationCollection GetViolations(BusinessResult businessResult, params int[] errorKinds)
        {
            ParameterHelper.CheckNullParameter(businessResult, "businessResult");

            BusinessViolationCollection returnCollection = new BusinessViolationCollection();

            foreach (int errorKind in errorKinds)
            {
                if (businessResult.AllViolations(errorKind) != null)
                {
                    foreach (BusinessViolation item in businessResult.AllViolations(errorKind))
                    {
                        returnCollection.Add(item);
                    }
                }
            }

            return returnCollection;
        }

        /// <summary>
        /// Refines the violations by ID.
        /// </summary>
        /// <param name="businessResult">The business result.</param>
        /// <param name="keyId">The key identifier.</param>
        /// <param name="errorKinds">The error kinds.</param>
        /// <returns>List of ids</returns>
        public List<Guid> GetViolatedEntityIds(BusinessResult businessResult, string keyId, params int[] errorKinds)
        {
            List<Guid> returnCollection = new List<Guid>();
            Guid id;

            foreach (BusinessViolation item in this.GetViolations(businessResult, errorKinds))
            {
                id = (Guid)item.EntityRefKey[keyId];
                if (!returnCollection.Contains(id))
                {
                    returnCollection.Add(id);
                }
            }

            return returnCollection;
        }

        /// <summary>
        /// get date time from DateTime
        /// </summary>
        /// <param name="date">DateTime</param>
        public static string GetStringDate(DateTime? date)
        {
            string datestr;
            if (date != null)
            {
                datestr = date.Value.ToShortDateString();
            }
            else
            {
                datestr = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
                datestr = datestr.Replace('d', '-');
                datestr = datestr.Replace('M', '-');
                datestr = datestr.Replace('y', '-');
            }

            return datestr;
        }

        /// <summary>
        /// Gets the date in the short date pattern of the current culture
        /// </summary>
        public static string GetLocalizedStringDate(DateTime? date)
        {
            if (!date.HasValue)
            {
                return string.Empty;
            }

            return date.Value.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
        }

        /// <summary>
        /// Gets class key dictionaries.
        /// </summary>
        /// <typeparam name="TEntity">the type of reference entity.</typeparam>
        /// <param name="classKeyDictionaries">The source dictionaries objects.</param>
        /// <returns>Dictionary[Guid, T]</returns>
        public Dictionary<Guid, TEntity> GetClassKeyDictionary<TEntity>(Dictionary<string, object> classKeyDictionaries) where TEntity : class
        {
            ParameterHelper.CheckNullParameter(classKeyDictionaries, "classKeyDictionaries");

            String type = typeof(TEntity).ToString();
            object result;
            classKeyDictionaries.TryGetValue(type, out result);
            if (result == null)
            {
                result = new Dictionary<Guid, TEntity>();
                classKeyDictionaries.Add(type, result);
            }

            return result as Dictionary<Guid, TEntity>;
        }

        /// <summary>
        /// Merge 2 Dictionary class on value.
        /// </summary>
        /// <typeparam name="T">Struct generic type</typeparam>
        /// <param name="firstDictionary">First dictionary where result has been processed first</param>
        /// <param name="secondDictionary">Second dictionary to merge with</param>
        /// <returns>Dictionary</returns>
        public Dictionary<T, T> MergeDictionary<T>(Dictionary<T, T> firstDictionary, Dictionary<T, T> secondDictionary) where T : struct
        {
            ParameterHelper.CheckNullParameter(firstDictionary, "firstDictionary");
            ParameterHelper.CheckNullParameter(secondDictionary, "secondDictionary");

            Dictionary<T, T> result = new Dictionary<T, T>();
            T tempResult;

            foreach (KeyValuePair<T, T> item in firstDictionary)
            {
                secondDictionary.TryGetValue(item.Value, out tempResult);
                result.Add(item.Key, tempResult);
            }

            return result;
        }

        public string GetCurrentSourcePath()
        {
            string sourcePath = null;
            string sourceDirName = "Sources";
            string currentPath = Directory.GetCurrentDirectory();

            if (currentPath.Contains(sourceDirName))
            {
                sourcePath = currentPath.Substring(0, currentPath.IndexOf(sourceDirName, StringComparison.Ordinal) + sourceDirName.Length);
            }

            return sourcePath;
        }

        public object ConvertStringTo(string type, string value, Type enumType)
        {
            object result = null;
            char[] delimiters = { ',', '.' };

            if (!string.IsNullOrEmpty(value))
            {
                switch (type.ToUpperInvariant())
                {
                    case "SHORT":
                    case "INT16":
                        if (value == bool.TrueString)
                        {
                            result = (short)1;
                        }
                        else if (value == bool.FalseString)
                        {
                            result = (short)0;
                        }
                        else
                        {
                            result = short.Parse(value, CultureInfo.InvariantCulture);
                        }

                        break;

                    case "INT32":
                    case "INT":
                        foreach (char item in delimiters)
                        {
                            value = value.Split(item)[0];
                        }

                        result = int.Parse(value, CultureInfo.InvariantCulture);
                        break;

                    case "INT64":
                    case "LONG":
                        result = long.Parse(value, CultureInfo.InvariantCulture);
                        break;

                    case "DOUBLE":
                        result = double.Parse(value, CultureInfo.InvariantCulture);
                        break;

                    case "FLOAT":
                    case "SINGLE":
                        result = float.Parse(value, CultureInfo.InvariantCulture);
                        break;

                    case "DECIMAL":
                        value = value.Replace(',', '.');
                        result = decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
                        break;

                    case "STRING":
                        result = value;
                        break;

                    case "BOOLEAN":
                        switch (value.ToUpperInvariant())
                        {
                            case "TRUE":
                                return true;
                            case "1":
                                return true;
                            case "0":
                                return false;
                            case "FALSE":
                                return false;
                            default:
                                throw new InvalidCastException("You can't cast that value to a bool!");
                        }

                    case "GUID":
                        result = new Guid(value);
                        break;

                    case "DATETIME":
                        result = DateTime.Parse(value, CultureInfo.InvariantCulture);
                        break;

                    case "ENUM":
                        var EnumStr = EnumHelperPV.GetValueOfEnum(enumType, value);

                        if (EnumStr != null && (int)EnumStr > 0)
                        {
                            // colonne est une enum : recherche l'équivalent enum de la string
                            result = EnumStr;
                        }
                        else
                        {
                            // récupération de l'enum à partir de son équivalent en int
                            // (pour être compatible avec les anciens fichiers csv non internationalisés)
                            result = EnumHelperPV.GetValueOfEnum(enumType, int.Parse(value, CultureInfo.InvariantCulture));
                        }

                        break;
                    case "COLOR":
                        result = value;
                        break;
                }
            }

            return result;
        }

        public object ConvertStringTo(CSharpType type, string value)
        {
            return this.ConvertStringTo(type, value, null);
        }

        public object ConvertStringTo(CSharpType type, string value, Type enumType)
        {
            return this.ConvertStringTo(EnumHelper.GetDataValue(type), value, enumType);
        }

        public TType ConvertStringTo<TType>(string value) where TType: struct
        {
            return (TType)this.ConvertStringTo<TType>(value, null);
        }
        public object ConvertStringTo<TType>(string value, Type enumType) where TType : struct
        {
            return this.ConvertStringTo(typeof(TType).Name, value, enumType);
        }

        public bool TryParseStringTo<TType>(string value, out TType result) where TType: struct
        {
            bool bResult = false;
            object objectResult = null;

            if (typeof(TType) == typeof(Guid))
            {
                Guid guidResult;
                bResult = Guid.TryParse(value, out guidResult);
                objectResult = guidResult;
            }
            else if (typeof(TType) == typeof(int))
            {
                int intResult = 0;
                bResult = int.TryParse(value, out intResult);
                objectResult = intResult;
            }
            else if (typeof(TType) == typeof(short))
            {
                short shortResult = 0;
                bResult = short.TryParse(value, out shortResult);
                objectResult = shortResult;
            }
            else if (typeof(TType) == typeof(DateTime))
            {
                DateTime dateResult;
                bResult = DateTime.TryParse(value, out dateResult);
                objectResult = dateResult;
            }
            else if (typeof(TType) == typeof(decimal))
            {
                decimal decimalResult;
                bResult = decimal.TryParse(value, out decimalResult);
                objectResult = decimalResult;
            }

            result = (TType) objectResult;
            return bResult;
        }

        /// <summary>
        /// Permet de caster une entité vers le type souhaité
        /// </summary>
        /// <typeparam name="TType">Type souhaité</typeparam>
        /// <param name="entity">Entité à caster</param>
        /// <param name="convertedEntity">Entité caster</param>
        /// <returns>Booléen pour le résultat de l'opération</returns>
        public static bool TryParseEntity<TType>(object entity, out TType convertedEntity) where TType : class
        {
            bool func = false;

            convertedEntity = default(TType);

            TType temp = entity as TType;

            if (temp != null)
            {
                convertedEntity = temp;
                func = true;
            }

            return func;
        }

        /// <summary>
        /// Get userId from the login.
        /// The user id is the last number found in the login.
        /// </summary>
        /// <param name="login">the user</param>
        /// <returns>the Id of the login</returns>
        public int GetUserIdByLogin(string login)
        {
            int userId = 0;
            int userIdResult = 0;

            if (!string.IsNullOrEmpty(login))
            {
                MatchCollection allMatchResults = Regex.Matches(login, @"\d+", RegexOptions.None, TimeSpan.FromMilliseconds(100));
                if (allMatchResults != null && allMatchResults.Count > 0)
                {
                    this.TryParseStringTo(allMatchResults[allMatchResults.Count - 1].Value, out userIdResult);
                    userId = userIdResult;
                }
            }

            return userId;
        }

        public void WriteChronoInFile(string filePath, Chrono chrono)
        {
            WriteInFile(filePath, this.StopChrono(chrono));
        }

        /// <summary>
        /// Write a line in a specific file
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="line">The line to write.</param>
        public static void WriteInFile(string filePath, string line)
        {
            FileInfo myFile = new FileInfo(filePath);

            // Create the folder if not exists.
            Directory.CreateDirectory(myFile.DirectoryName);

            using (StreamWriter w = new System.IO.StreamWriter(filePath, true))
            {
                w.WriteLine(line);
            }
        }

        /// <summary>
        /// Méthode permettant de copier le FilterBase dans un autre FilterBase: utile par exemple pour les filtres enfants des filtres multi-entités
        /// </summary>
        /// <typeparam name="TFilterBase">Le type du filterbase de destination</typeparam>
        /// <param name="sourceFilterBase">Le filterbase source à copier</param>
        /// <param name="destinationFilterBase">Le filterbase de destination</param>
        /// <returns>Le filterbase de destination</returns>
        public static TFilterBase CopyFilterBase<TFilterBase>(FilterBase sourceFilterBase, TFilterBase destinationFilterBase)
            where TFilterBase : FilterBase
        {
            destinationFilterBase.DefaultFilterSettings = sourceFilterBase.DefaultFilterSettings;
            destinationFilterBase.FilterInfoLevels = sourceFilterBase.FilterInfoLevels;
            destinationFilterBase.SyncFilter = sourceFilterBase.SyncFilter;
            return destinationFilterBase;
        }

        /// <summary>
        /// Returns true if called in a module running in debug mode
        /// </summary>
        public static bool IsDebug()
        {
            #if DEBUG
            return true;
            #else
            return false;
            #endif
        }

        public static bool IsFahOrDebug()
        {
            return ServiceProvider.Instance.CurrentConfigurationType == ConfigurationType.Fah;
        }

        /// <summary>
        /// Remplace par un espace les caractères de contrôle interdits (de 0x0001 à 0x001F, hors tabulation,
        /// nouvelle ligne et retour de chariot) et trace les caractères remplacés.
        /// </summary>
        public static string RemoveForbiddenCharacters(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }

            // Caractères conservés :
            // 0x0009 : Tabulation Horizontale
            // 0X000A : Nouvelle Ligne
            // 0x000D : Retour de chariot

            string tmp = s;

            #region suppression api C#
            List<char> incorrectChar = new List<char>();

            incorrectChar.Add('\u0001');
            incorrectChar.Add('\u0002');
            incorrectChar.Add('\u0003');
            incorrectChar.Add('\u0004');
            incorrectChar.Add('\u0005');
            incorrectChar.Add('\u0006');
            incorrectChar.Add('\u0007');
            incorrectChar.Add('\u0008');
            incorrectChar.Add('\u000B');
            incorrectChar.Add('\u000C');
            incorrectChar.Add('\u000E');
            incorrectChar.Add('\u000F');
            incorrectChar.Add('\u0010');
            incorrectChar.Add('\u0011');
            incorrectChar.Add('\u0012');
            incorrectChar.Add('\u0013');
            incorrectChar.Add('\u0014');
            incorrectChar.Add('\u0015');
            incorrectChar.Add('\u0016');
            incorrectChar.Add('\u0017');
            incorrectChar.Add('\u0018');
            incorrectChar.Add('\u0019');
            incorrectChar.Add('\u001A');
            incorrectChar.Add('\u001B');
            incorrectChar.Add('\u001C');
            incorrectChar.Add('\u001D');
            incorrectChar.Add('\u001E');
            incorrectChar.Add('\u001F');

            List<string> charsReplaced = new List<string>();

            foreach (char item in incorrectChar)
            {
                if (tmp.Contains(item))
                {
                    tmp = tmp.Replace(char.Parse(item.ToString()), ' ');
                    charsReplaced.Add(string.Concat(item.ToString(), " [= (char)", Convert.ToInt32(item), "]"));
                }
            }

            #endregion

            if (charsReplaced.IsEmpty())
            {
                return tmp;
            }

            // affiche le charactère avec son code
            TraceEventParameters myTraceMsg = new TraceEventParameters();

            myTraceMsg.SetProperty("ForbiddenChars", string.Join("  -  ", charsReplaced.ToArray()));
            myTraceMsg.SetProperty("CallStack", GetPVCallStack());

            Trace.TrackEvent("Caractères spéciaux", myTraceMsg);

            return tmp;
        }

        /// <summary>
        /// Récupère la liste de services à l'origine des traitements en cours
        /// </summary>
        /// <returns>Liste des méthodes (Traitements en cours) | a -> b -> c avec a méthode la plus éloignée</returns>
        public static string GetPVCallStack()
        {
            string callStack = string.Empty;

            System.Diagnostics.StackFrame[] frames = new System.Diagnostics.StackTrace().GetFrames();

            foreach (System.Diagnostics.StackFrame frame in frames)
            {
                MethodBase method = frame.GetMethod();
                if (method.DeclaringType == null)
                {
                    break;
                }

                callStack += "-> " + method.DeclaringType.FullName + @"." + method.Name + "\n";
            }

            return callStack;
        }

        /// <summary>
        /// Returns wether the sftp setting are compplete and coherent or not
        /// </summary>
        public static bool IsSFTPSettingsComplete(GroupPrintingSFTPSettings settings)
        {
            if (settings != null &&
                !string.IsNullOrWhiteSpace(settings.Host) &&
                !string.IsNullOrWhiteSpace(settings.Login) &&
                !string.IsNullOrWhiteSpace(settings.Password) &&
                !string.IsNullOrWhiteSpace(settings.UploadDirectory) &&
                settings.Port != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the numeric format, if there is an exemple: #,##0.000
        /// </summary>
        public static string GetNumericFormat(short? integerNumber, short? decimalNumber)
        {
            string format = string.Empty;
            if (integerNumber == null)
            {
                return format;
            }

            for (int i = 0; i < integerNumber; i++)
            {
                if (i == 0)
                {
                    format = "0";
                }
                else if (i % 3 == 0)
                {
                    format = "#," + format;
                }
                else
                {
                    format = "#" + format;
                }
            }

            if (decimalNumber == null)
            {
                return format;
            }

            for (var i = 0; i < decimalNumber; i++)
            {
                if (i == 0)
                {
                    format += ".0";
                }
                else if (i % 3 == 0)
                {
                    format += ",0";
                }
                else
                {
                    format += "0";
                }
            }

            return format;
        }

        /// <summary>
        /// Convertit une chaine en decimal, quelle que soit la culture du thread courant
        ///
        /// La méthode consiste à redéfinir la demande de locale du thread en cours afin d'assurer le parite correcte du numérique
        /// </summary>
        public static decimal ParseDecimal(string decimalString)
        {
            var format = (NumberFormatInfo)NumberFormatInfo.CurrentInfo.Clone();

            if (decimalString.Contains('.'))
            {
                format.NumberDecimalSeparator = ".";
            }
            else
            {
                format.NumberDecimalSeparator = ",";
            }

            return decimal.Parse(decimalString, NumberStyles.Any, format);
        }

        public static bool AreDecimalsEqual(decimal? currentValue, decimal? newValue, decimal tolerance = 0.0000001m)

        {
            if (!currentValue.HasValue && !newValue.HasValue)
            {
                return true;
            }

            if (!currentValue.HasValue || !newValue.HasValue)
            {
                return !newValue.HasValue && currentValue.HasValue;
            }

            if (tolerance == 0)
            {
                return currentValue.Value == newValue.Value;
            }

            return System.Math.Abs(currentValue.Value - newValue.Value) <= tolerance;
        }
    }
}
