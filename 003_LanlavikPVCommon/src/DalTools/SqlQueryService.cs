using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.Data.SqlClient.Server;
using System.Data.SqlTypes;
using System.Xml;
using System.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.IC.Common;
using Lanlavik.Data;
using Lanlavik.PV.Common.Database;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Sync;
using System.Text.Json;
using System.Diagnostics.CodeAnalysis;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Loader;
using System.Globalization;

namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>
    /// Définit la classe de service d'utilitaires dédiés aux requêtes Sql
    /// </summary>
    /// <remarks>
    /// Attention ! Cette classe ne doit pas dépendre de PV Version car utilisée par la procédure de reprise.
    /// </remarks>
    public static class SqlQueryService
    {
        /// <summary>
        /// Temps d'exécution de la requête de chargement admissible pour un traitement de longue durée
        /// </summary>
        /// <remarks>cf. PV-TT-04133</remarks>
        private const Int32 _sqlLongTreatmentTimeOut = 600;

        /// <summary>
        /// Convertit une chaine en quoted string : "Truc" -->  "'Truc'"
        /// </summary>
        /// <param name="s">chaine d'entrée</param>
        /// <returns>"'" + s + "'"</returns>
        private static string StringToQuotedString(string s)
        {
            // The ?. makes a null input give "''" rather than throwing.
            s = "'" + s?.Replace("'", "''") + "'";
            return s;
        }

        /// <summary>
        /// Convertit une clé en quoted string : V = {b4678f0e-7583-4ee6-a6cb-e8cbcb312045} --> V = '{b4678f0e-7583-4ee6-a6cb-e8cbcb312045}'
        /// </summary>
        /// <param name="uid"></param>
        /// <returns>a </returns>
        private static string GuidToQuotedString(Guid uid)
        {
            return "'" + uid.ToString() + "'";
        }

        /// <summary>
        /// Créer un paramétre SQL de type string (gestion du cas des valeurs null)
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="value"></param>
        /// <param name="replaceEmptyToNull"></param>
        /// <returns></returns>
        public static SqlParameter CreateStringParameter(string parameterName, string value, bool replaceEmptyToNull = false)
        {
            if (replaceEmptyToNull && string.IsNullOrEmpty(value))
            {
                value = null;
            }

            return SqlParameterHelper.GetParameter(parameterName, value);
        }

        /// <summary>A string parameter whose IsNullable says whether the column takes nulls.</summary>
        public static SqlParameter CreateStringParameter(string parameterName, string value, bool isNullable, bool replaceEmptyToNull = false)
        {
            SqlParameter parameter = CreateStringParameter(parameterName, value, replaceEmptyToNull);
            parameter.IsNullable = isNullable;
            return parameter;
        }

        /// <summary>A decimal parameter with no value yet (the prepared command sets it row by row).</summary>
        public static SqlParameter CreateDecimalParameter(string parameterName)
        {
            return new SqlParameter(parameterName, System.Data.SqlDbType.Decimal) { Precision = 18, Scale = 7, Value = System.DBNull.Value };
        }

        /// <summary>
        /// Permet de créer un paramètre de type string avec % devant et % derrrière pour des 'Like'
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static SqlParameter CreateContainsStringParameter(string parameterName, string value)
        {
            return SqlParameterHelper.GetParameter(parameterName, "%" + value + "%");
        }

        /// <summary>
        /// Permet de créer un paramètre de tpye string avec % derriére pour des 'Like'
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static SqlParameter CreateStartsWithStringParameter(string parameterName, string value)
        {
            return SqlParameterHelper.GetParameter(parameterName, value + "%");
        }

        #region GetResourceString

        /// <summary>
        /// Retourne la requête sql pour récupérer un nom traduit à partir du nom de colonne d'identifiant de traduction
        /// </summary>
        /// <param name="resourceIdColumnName"></param>
        /// <param name="aliasName"></param>
        /// <param name="tryGetLicenceInformations"></param>
        /// <returns></returns>
        [Obsolete]
        public static string GetResourceString(string resourceIdColumnName, string aliasName, bool tryGetLicenceInformations)
        {
            string result = string.Empty;
            if (!tryGetLicenceInformations)
                result = GetResourceStringFromTarget(resourceIdColumnName, aliasName);
            else
            {
                // When the licence has no language, the same text as the non-licence branch is
                // produced. Otherwise the context language is used.
                if (string.IsNullOrEmpty(ServiceContext.Current.InstalledLicence.Language))
                {
                    result = GetResourceStringFromTarget(resourceIdColumnName, aliasName);
                }
                else
                {
                    result = "PV.GetResourceStringFromTarget(" + resourceIdColumnName
                                + ",'" + ServiceContext.Current.Language.TwoLetterISOLanguageName
                                + "','" + ServiceContext.Current.Country
                                + "','" + InformationRuleService.GetActivity() + "') as " + aliasName;
                }
            }

            return result;
        }

        /// <summary>
        /// Retourne la requête sql pour récupérer un nom traduit à partir du nom de colonne d'identifiant de traduction
        /// </summary>
        /// <param name="resourceIdColumnName"></param>
        /// <param name="aliasName"></param>
        /// <returns></returns>
        [Obsolete]
        public static string GetResourceString(string resourceIdColumnName, string aliasName)
        {
            return "IW.GetResourceString(" + resourceIdColumnName
                    + ",'" + ServiceContext.Current.Language.TwoLetterISOLanguageName
                    + "','" + ServiceContext.Current.Country
                    + "') as " + aliasName;
        }

        /// <summary>
        /// Retourne la requête sql pour récupérer un nom traduit à partir du nom de colonne d'identifiant de traduction
        /// </summary>
        /// <param name="resourceIdColumnName"></param>
        /// <returns></returns>
        [Obsolete]
        public static string GetResourceString(string resourceIdColumnName)
        {
            return "IW.GetResourceString(" + resourceIdColumnName
                    + ",'" + ServiceContext.Current.Language.TwoLetterISOLanguageName
                    + "','" + ServiceContext.Current.Country
                    + "') ";
        }

        /// <summary>
        /// Retourne la requête sql pour récupérer un nom traduit à partir du nom de colonne du champ 'NameResourceId' par défaut
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public static string GetResourceString()
        {
            return GetResourceString("NameResourceId", "Name");
        }

        /// <summary>
        /// Retourne la requête sql pour récupérer un nom traduit à partir du nom de colonne d'identifiant de traduction
        /// </summary>
        /// <param name="resourceIdColumnName"></param>
        /// <returns></returns>
        [Obsolete]
        public static string GetFilterResourceString(string resourceIdColumnName)
        {
            return "IW.GetResourceString("
                + resourceIdColumnName + ",'"
                + ServiceContext.Current.Language.TwoLetterISOLanguageName + "','"
                + ServiceContext.Current.Country + "')";
        }

        /// <summary>
        /// Retourne la requête sql pour récupérer un nom traduit à partir du nom de colonne d'identifiant de traduction sur le champ par défaut 'NameResourceId'
        /// </summary>
        /// <returns></returns>
        [Obsolete]
        public static string GetFilterResourceString()
        {
            return GetFilterResourceString("NameResourceId");
        }

        /// <summary>
        /// Retourne la requête sql pour récupérer un nom traduit à partir du nom de colonne d'identifiant de traduction (en tenant compte de l'activité de l'exe appelant) + Alias
        /// </summary>
        /// <param name="resourceIdColumnName"></param>
        /// <param name="aliasName"></param>
        /// <returns></returns>
        public static string GetResourceStringFromTarget(string resourceIdColumnName, string aliasName)
        {
            return "PV.GetResourceStringFromTarget(" + resourceIdColumnName
                + ",'" + ServiceContext.Current.Language.TwoLetterISOLanguageName + "','" + ServiceContext.Current.Country
                + "','" + InformationRuleService.GetActivity() + "') as " + aliasName;
        }

        /// <summary>
        /// Retourne la requête sql pour récupérer un nom traduit à partir du nom de colonne d'identifiant de traduction (en tenant compte de l'activité de l'exe appelant)
        /// </summary>
        /// <param name="resourceIdColumnName"></param>
        /// <returns></returns>
        public static string GetResourceStringFromTarget(string resourceIdColumnName)
        {
            return "PV.GetResourceStringFromTarget(" + resourceIdColumnName
                    + ",'" + ServiceContext.Current.Language.TwoLetterISOLanguageName + "','" + ServiceContext.Current.Country +
                    "','" + InformationRuleService.GetActivity() + "') ";
        }


        /// <summary>
        /// Retourne la requête sql pour récupérer un nom traduit à partir du nom de colonne d'identifiant de traduction par défaut 'NameResourceId' (en tenant compte de l'activité de l'exe appelant)
        /// </summary>
        /// <returns></returns>
        public static string GetResourceStringFromTarget()
        {
            return GetResourceStringFromTarget("NameResourceId", "Name");
        }
        #endregion

        /// <summary>
        /// Prepare la requete afin de remplacer le parametre par un tableau de chaine de caractere
        /// </summary>
        /// <param name="request">La requete a tranformer</param>
        /// <param name="parameterName">Le parametre a remplacer</param>
        /// <param name="values">un tableau de valeur string</param>
        /// <returns>La requete transformee</returns>
        public static string CreateStringArrayParameter(string request, string parameterName, string[] values)
        {
            ParameterHelper.CheckNullParameter(values, "values");
            ParameterHelper.CheckNullParameter(parameterName, "parameterName");
            ParameterHelper.CheckNullParameter(request, "request");


            // Each value is wrapped in quotes, with inner quotes doubled. For example, O'Neil
            // becomes 'O''Neil'. A null value becomes the empty literal '', so the null check
            // below never sees null.
            values = Array.ConvertAll(values, StringToQuotedString);

            for (int i = 0; i < values.Count(); i++)
            {
                if (values[i] != null)
                    values[i] = values[i].Trim();
            }

            string valuesParam = String.Join(",", values);
            // Replace hits every occurrence of the name, including one that is a prefix of a
            // longer name (for example @Id inside @IdList). Names must therefore be unique in the
            // request. With an empty array, the name is replaced by nothing.
            return request.Replace(parameterName, valuesParam);
        }

        /// <summary>
        /// Retourne la requête modifiée pour appliquer des valeurs sur le paramétre de list de chaine
        /// </summary>
        /// <param name="request"></param>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static string CreateStringListParameter(string request, string parameterName, IEnumerable<string> values)
        {
            string result = "";
            // A null list returns an empty string instead of the request, so callers get no query
            // at all.
            if (values != null)
            {
                result = SqlQueryService.CreateStringArrayParameter(request, parameterName, values.ToArray());
            }
            return result;
        }

        /// <summary>
        /// Crée un paramètre de type table, pour les array de chaines de caractères
        /// </summary>
        /// <param name="parameterName">Nom du paramètre</param>
        /// <param name="codes">Les chaînes de caractères intégrées à la table</param>
        /// <returns>Le paramètre sql</returns>
        public static SqlParameter CreateStringTableParameter(string parameterName, IEnumerable<string> codes)
        {
            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, SqlDbType.Structured);
            result.Direction = ParameterDirection.Input;
            result.TypeName = "PV_System.stringlist"; // Type premettant de passer simplement une liste de strings

            // SqlClient refuses a structured parameter whose record enumeration is empty. A null
            // Value is used for an empty list instead, and this pattern is repeated in every table
            // builder below.
            if (!codes.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // On met de coté les doublons
            var uniqueCodes = new HashSet<string>(codes);

            List<SqlDataRecord> records = new List<SqlDataRecord>(uniqueCodes.Count);
            // La définition de la table est issue du type PV_System.stringlist.
            // Fonctionne également pour le le type IP.TypeTableXXX
            SqlMetaData[] tvpDefinition = { new SqlMetaData("code", SqlDbType.NVarChar, 200) };
            foreach (var code in uniqueCodes)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetSqlString(0, code);
                records.Add(rec);
            }
            result.Value = records;
            return result;
        }

        /// <summary>
        /// Prepare la requete afin de remplacer le parametre par un tableau d'entiers
        /// </summary>
        /// <param name="request">La requete a tranformer</param>
        /// <param name="parameterName">Le parametre a remplacer</param>
        /// <param name="values">un tableau de valeur int</param>
        /// <returns>La requete transformee</returns>
        public static string CreateIntArrayParameter(string request, string parameterName, int[] values)
        {
            string result = "";
            // InvariantCulture keeps every number in plain digits whatever the thread culture. For
            // example, {1, 2, 3} gives "1,2,3".
            string valuesParam = String.Join(",", values.Select<int, string>(x => x.ToString(CultureInfo.InvariantCulture)).ToArray());
            // An empty array returns an empty string instead of the request. Callers must handle a
            // blank query.
            if (string.IsNullOrEmpty(valuesParam))
            {
                result = "";
            }
            else
            {
                result = request.Replace(parameterName, valuesParam);
            }
            return result;
        }

        /// <summary>
        /// Create a byte[] parameter.
        /// </summary>
        /// <param name="parameterName">name of the parameter</param>
        /// <param name="values">value of the parameter</param>
        /// <returns>a sql parameter</returns>
        public static SqlParameter CreateByteArrayParameter(string parameterName, byte[] values)
        {
            return SqlParameterHelper.GetParameter(parameterName, values);
        }

        /// <summary>
        /// Retourne la requête modifiée pour appliquer des valeurs sur le paramétre de list d'entier
        /// </summary>
        /// <param name="request"></param>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static string CreateIntListParameter(string request, string parameterName, IEnumerable<int> values)
        {
            string result = "";
            if (values != null)
            {
                result = SqlQueryService.CreateIntArrayParameter(request, parameterName, values.ToArray());
            }
            return result;
        }

        /// <summary>
        /// Prepare la requete afin de remplacer le parametre par un tableau d'identifiants uniques
        /// </summary>
        /// <param name="request">La requete a tranformer</param>
        /// <param name="parameterName">Le parametre a remplacer</param>
        /// <param name="values">un tableau de valeur identifiants uniques</param>
        /// <returns>La requete transformee</returns>
        public static string CreateGuidArrayParameter(string request, string parameterName, Guid[] values)
        {
            // Guid.ToString() uses the hyphenated form without braces, so {x} is emitted as
            // 'xxxxxxxx-xxxx-...'.
            string[] valuesStr = Array.ConvertAll(values, GuidToQuotedString);
            string valuesParam = String.Join(",", valuesStr);
            return request.Replace(parameterName, valuesParam);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant une date
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateDateParameter(string parameterName, DateTime? value)
        {
            return SqlParameterHelper.GetParameter(parameterName, value);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant le domaine PV courant
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="tryUseCurrentSyncContext">sert à défaut de visiter ServiceContext, puis SyncContext</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateDomainIdParameter(string parameterName, bool tryUseCurrentSyncContext)
        {
            return CreateIntParameter(parameterName, GetCurrentDomainId(tryUseCurrentSyncContext));
        }

        /// <summary>
        /// Obtenir le domaine PV courant
        /// </summary>
        /// <param name="tryUseCurrentSyncContext">sert à défaut de visiter ServiceContext</param>
        public static int GetCurrentDomainId(bool tryUseCurrentSyncContext)
        {
            // -1 means "no override". Any other value, including 0, wins over both contexts for
            // every caller, because the field is static and shared process-wide.
            if (OverloadDomainId != -1)
            {
                return OverloadDomainId;
            }

            // Precedence is: the override, then the sync context's domain when allowed and
            // present, then ServiceContext. The result is 0 when none of these is available.
            if (tryUseCurrentSyncContext && SyncSqlQueryService.CurrentSyncContext != null)
                return SyncSqlQueryService.CurrentSyncContext.SyncDomainId;

            if (ServiceContext.Current != null)
            {
                return ServiceContext.Current.DomainId;
            }

            return 0;
        }

        /// <summary>
        /// Obtenir le domaine PV courant
        /// </summary>
        public static int GetCurrentDomainId()
        {
            return GetCurrentDomainId(true);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant le domaine PV courant
        /// </summary>
        /// <param name="tryUseCurrentSyncContext">sert à défaut de visiter ServiceContext</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateDomainIdParameter(bool tryUseCurrentSyncContext)
        {
            return CreateDomainIdParameter("@DomainId", tryUseCurrentSyncContext);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant le domaine PV courant
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateDomainIdParameter(string parameterName)
        {
            return CreateDomainIdParameter(parameterName, true);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant le domaine IP
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateLanlavikDomainIdParameter(string parameterName)
        {
            return CreateLanlavikDomainIdParameter(null, parameterName);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant le domaine IP
        /// </summary>
        /// <param name="connect">connexion BDD</param>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateLanlavikDomainIdParameter(ConnectBase connect, string parameterName)
        {
            return CreateIntParameter(parameterName, GetLanlavikDomainId(connect));
        }

        /// <summary>
        /// Obtenir le domaine IP courant
        /// </summary>
        public static int GetLanlavikDomainId()
        {
            return GetLanlavikDomainId(null);
        }

        /// <summary>
        /// Obtenir le domaine IP courant
        /// </summary>
        public static int GetLanlavikDomainId(ConnectBase connect)
        {
            BusinessResult br;
            SqlConnection sqlConnect = null;
            if (connect != null)
            {
                sqlConnect = connect.CurrentConnection;
            }
            var result = PVContextService.GetLanlavikDomain(sqlConnect, out br);
            // When resolving the IP domain reports violations, 101 is returned as the fallback
            // domain instead of failing.
            if (br.HasViolations())
                result = 101;
            return result;
        }

        /// <summary>
        /// Création d'un SqlParameter contenant le domaine IP
        /// </summary>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateLanlavikDomainIdParameter()
        {
            return CreateLanlavikDomainIdParameter("@DomainId");
        }

        /// <summary>
        /// Création d'un SqlParameter contenant le domaine PV courant
        /// </summary>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateDomainIdParameter()
        {
            return CreateDomainIdParameter("@DomainId", true);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant l'UserId de ServiceContext.Current
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateCurrentUserIdParameter(string parameterName)
        {
            return CreateGuidParameter(parameterName, new Guid(ServiceContext.Current.UserId));
        }

        /// <summary>
        /// Création d'un SqlParameter contenant l'UserId de ServiceContext.Current
        /// </summary>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateCurrentUserIdParameter()
        {
            return CreateCurrentUserIdParameter("@UserId");
        }

        /// <summary>
        /// Création d'un SqlParameter contenant un bool en 0/1
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateShortWithBoolParameter(string parameterName, bool value)
        {
            int valueAsInt;
            if (value)
            {
                valueAsInt = 1;
            }
            else
            {
                valueAsInt = 0;
            }
            // The parameter carries an int 1 or 0, not a short.
            return SqlParameterHelper.GetParameter(parameterName, valueAsInt);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant un bool
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateBoolParameter(string parameterName, bool value)
        {
            return SqlParameterHelper.GetParameter(parameterName, value);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant un entier
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateIntParameter(string parameterName, Int32? value)
        {
            return SqlParameterHelper.GetParameter(parameterName, value);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant un entier codé sur 16 bits
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateSmallIntParameter(string parameterName, Int16 value)
        {
            return SqlParameterHelper.GetParameter(parameterName, value);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant un décimal
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateDecimalParameter(string parameterName, decimal? value, byte precision, byte scale)
        {
            SqlParameter result = SqlParameterHelper.GetParameter(parameterName, value);

            result.Precision = precision;
            result.Scale = scale;

            return result;
        }

        /// <summary>
        /// Création d'un SqlParameter contenant un décimal avec précision et scale par defaut 18, 7
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateDecimalParameter(string parameterName, decimal? value)
        {
            return SqlParameterHelper.GetParameter(parameterName, value);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant un double
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateDoubleParameter(string parameterName, double? value)
        {
            return SqlParameterHelper.GetParameter(parameterName, value);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant un guid
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateGuidParameter(string parameterName, Guid value)
        {
            return SqlParameterHelper.GetParameter(parameterName, value);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant un guid
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateNewGuidParameter(string parameterName)
        {
            return SqlParameterHelper.GetParameter(parameterName, Guid.NewGuid());
        }

        /// <summary>
        /// Création d'un SqlParameter contenant un guid nullable
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateNullableGuidParameter(string parameterName, Guid? value = null)
        {
            return SqlParameterHelper.GetParameter(parameterName, value);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant un entier nullable
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateNullableIntParameter(string parameterName, int? value = null)
        {
            return SqlParameterHelper.GetParameter(parameterName, value);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant un large entier nullable
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateNullableLongParameter(string parameterName, long? value)
        {
            SqlParameter result = new SqlParameter(parameterName, SqlDbType.BigInt);
            result.IsNullable = true;

            // SqlInt64.Null keeps the BigInt type on a null value, so SQL Server still sees a
            // typed parameter.
            if (value == null)
            {
                result.Value = SqlInt64.Null;
            }
            else
            {
                result.Value = new SqlInt64((long)value);
            }

            return result;
        }

        public static SqlParameter CreateLongParameter(string parameterName, long value)
        {
            return new SqlParameter(parameterName, SqlDbType.BigInt)
            {
                IsNullable = false,
                Value = new SqlInt64(value)
            };
        }

        /// <summary>
        /// Création d'un SqlParameter contenant un décmial nullable
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateNullableDecimalParameter(string parameterName, decimal? value = null)
        {
            return SqlParameterHelper.GetParameter(parameterName, value);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant une date nullable
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateNullableDateParameter(string parameterName, DateTime? value)
        {
            return SqlParameterHelper.GetParameter(parameterName, value);
        }

        /// <summary>
        /// Création d'un SqlParameter contenant un entier codé sur 16 bits nullable
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateNullableSmallIntParameter(string parameterName, Int16? value = null)
        {
            // The short is lifted to int?, so the helper receives an int-typed value. A null stays
            // null.
            return SqlParameterHelper.GetParameter(parameterName, value == null ? default(int?) : value);
        }
        /// <summary>
        /// Création d'un SqlParameter contenant un bool nullable
        /// </summary>
        /// <param name="parameterName">Le nom du paramétre</param>
        /// <param name="value">La valeur</param>
        /// <returns>Le SqlParameter</returns>
        public static SqlParameter CreateNullableBoolParameter(string parameterName, bool? value = null)
        {
            return SqlParameterHelper.GetParameter(parameterName, value);
        }

        /// <summary>
        /// Create a Xml parameter.
        /// </summary>
        /// <param name="parameterName">name of the parameter</param>
        /// <param name="xmlReader">xmlReader of the parameter</param>
        /// <returns>a sql Parameter</returns>
        public static SqlParameter CreateXmlParameter(string parameterName, XmlReader xmlReader)
        {
            return new SqlParameter(parameterName, SqlDbType.Xml)
            {
                Value = xmlReader != null ? new SqlXml(xmlReader) : SqlXml.Null
            };
        }

        #region Ensemble sql par type scalaire

        private static readonly SqlMetaData[] _guidTableTvpDefinition = {
            new SqlMetaData("id", SqlDbType.UniqueIdentifier)
        };


        /// <summary>
        /// Rajoute un paramètre de type Table avec le contenu de la liste passée en paramètre, si la liste n'est pas null ou vide
        /// </summary>
        /// <param name="parameters">Le collection de paramètres</param>
        /// <param name="parameterName">Le nom du paramètre</param>
        /// <param name="ids">La collection d'ids</param>
        public static void AddGuidTableIfNotNullOrEmpty(this IDataParameterCollection parameters, string parameterName, IEnumerable<Guid> ids)
        {
            if (ids != null && ids.Any())
            {
                parameters.Add(SqlQueryService.CreateGuidTableParameter(parameterName, ids));
            }
        }

        /// <summary>
        /// Rajoute un paramètre de type contient sur le like.
        /// </summary>
        /// <param name="parameters">Le collection de paramètres</param>
        /// <param name="parameterName">Le nom du paramètre</param>
        /// <param name="value">la valeur</param>
        public static void AddContainStringIfNotNullOrEmpty(this IDataParameterCollection parameters, string parameterName, string value)
        {
            if (value.IsNotNullOrEmpty())
            {
                parameters.Add(SqlQueryService.CreateContainsStringParameter(parameterName, value));
            }
        }

        /// <summary>
        /// Création d'un paramètre de type table à partir d'une collection d'ids
        /// </summary>
        /// <param name="parameterName">Le nom du paramètre</param>
        /// <param name="ids">La collection d'ids</param>
        /// <returns>Le paramètre SQL</returns>
        public static SqlParameter CreateGuidTableParameter(string parameterName, IEnumerable<Guid> ids)
        {
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV_System.guidlist"; // Type premettant de passer simplement une liste de guids
            if (!ids.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }
            // The records are produced lazily by an iterator over a de-duplicated set, so equal
            // ids are sent once and nothing is built until SqlClient reads the parameter.
            result.Value = CreateGuidRecords(new HashSet<Guid>(ids));
            return result;
        }

        private static IEnumerable<SqlDataRecord> CreateGuidRecords(HashSet<Guid> ids)
        {
            // The single record is reused and rewritten for each id, so the consumer must send
            // each row before asking for the next one. Buffering the sequence (for example with
            // ToList) would leave every entry holding the last id.
            var rec = new SqlDataRecord(_guidTableTvpDefinition);
            foreach (var id in ids)
            {
                rec.SetGuid(0, id);
                yield return rec;
            }
        }

        /// <summary>
        /// Création d'un paramètre de type table à partir d'une collection de multi key Guid
        /// </summary>
        /// <param name="domainPerIds">La collection d'ids</param>
        /// <returns>Le paramètre SQL</returns>
        public static SqlParameter CreateGuidPerDomainTableParameter(string parameterName, IEnumerable<KeyValuePair<Guid, int>> domainPerIds)
        {
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "IP.TypeTableDomain_Guid";
            if (!domainPerIds.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type IP.TypeTableDomainXXX,
            // et ne fonctionne pas pour les paramètres acceptés du type PV_System.guidlist
            SqlMetaData[] tvpDefinition ={new SqlMetaData("domainid", SqlDbType.Int),
                                              new SqlMetaData("id", SqlDbType.UniqueIdentifier)
                                             };
            // la projection de champs ci-dessous fonctionne également pour le type PV_System.guidlist
            List<SqlDataRecord> records = new List<SqlDataRecord>(domainPerIds.Count());
            foreach (var domainPerId in domainPerIds)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                // The columns are filled out of order, id at 1 then domain at 0. Each position
                // must match IP.TypeTableDomain_Guid.
                rec.SetGuid(1, domainPerId.Key);
                rec.SetInt32(0, domainPerId.Value);
                records.Add(rec);
            }
            result.Value = records;
            return result;
        }

        /// <summary>
        /// Creates a stringPerGuid parameter.
        /// </summary>
        /// <param name="parameterName">The parameter name</param>
        /// <param name="stringPerGuids">stringPerGuid to inject in stringPerGuid parameter</param>
        /// <returns>a sql parameter</returns>
        public static SqlParameter CreateStringPerGuidTableParameter(string parameterName, Dictionary<Guid, string> stringPerGuid)
        {
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);

            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "IP.TypeTableParameterValues";

            if (!stringPerGuid.Any())
            {
                result.Value = null;
                return result;
            }

            // IP.TypeTableParameterValues always has these five columns in this order. Unused ones
            // are sent as DBNull.
            SqlMetaData[] tvpDefinition = {new SqlMetaData("DomainId", SqlDbType.Int),
                                               new SqlMetaData("PropertyId", SqlDbType.UniqueIdentifier),
                                               new SqlMetaData("ParentId", SqlDbType.UniqueIdentifier),
                                               new SqlMetaData("Key", SqlDbType.NVarChar,128),
                                               new SqlMetaData("Value", SqlDbType.NVarChar,4000)
                                              };

            List<SqlDataRecord> records = new List<SqlDataRecord>(stringPerGuid.Count);
            foreach (var stringPerGuidItem in stringPerGuid)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetDBNull(0); // "DomainId"
                rec.SetGuid(1, stringPerGuidItem.Key); // "PropertyId"
                rec.SetDBNull(2); // "ParentId"
                rec.SetDBNull(3); // "Key"
                rec.SetString(4, stringPerGuidItem.Value); // "Value"

                records.Add(rec);
            }

            result.Value = records;
            return result;
        }

        /// <summary>
        /// Création d'un paramètre de type table à partir d'une collection de multi parametres
        /// </summary>
        /// <param name="plotIdYieldIdBotanicalSpeciesIdParameters">ListTuple item1 plotId item2 yieldID item3 botanicalSpeciesID</param>
        /// <returns>Le paramètre SQL</returns>
        public static SqlParameter CreatePlotYieldBotanicalSpeciesTableParameter(string parameterName, List<Tuple<Guid, Guid, string>> plotIdYieldIdBotanicalSpeciesIdParameters)
        {
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);

            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "IP.TypeTableParameterValues";

            if (!plotIdYieldIdBotanicalSpeciesIdParameters.Any())
            {
                result.Value = null;
                return result;
            }

            SqlMetaData[] tvpDefinition = {new SqlMetaData("DomainId", SqlDbType.Int),
                                           new SqlMetaData("PropertyId", SqlDbType.UniqueIdentifier),
                                           new SqlMetaData("ParentId", SqlDbType.UniqueIdentifier),
                                           new SqlMetaData("Key", SqlDbType.NVarChar,128),
                                           new SqlMetaData("Value", SqlDbType.NVarChar,4000)
                                          };

            List<SqlDataRecord> records = new List<SqlDataRecord>(plotIdYieldIdBotanicalSpeciesIdParameters.Count);
            foreach (var stringPerGuidItem in plotIdYieldIdBotanicalSpeciesIdParameters)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetDBNull(0); // "DomainId"
                // Item2 goes into PropertyId and Item1 into ParentId, which is the reverse of the
                // tuple order.
                rec.SetGuid(1, stringPerGuidItem.Item2); // "PropertyId"
                rec.SetGuid(2, stringPerGuidItem.Item1); // "ParentId"
                rec.SetDBNull(3); // "Key"
                rec.SetString(4, stringPerGuidItem.Item3); // "Value"

                records.Add(rec);
            }

            result.Value = records;
            return result;
        }

        //message de clef: paramètre obligatoire
        //valeur: le guid utilisé comme parent.
        //message de clef: facultatif (random suffit)
        //value: le domaine

        /// <summary>
        /// Création d'un paramètre de type table à partir d'une collection de multi  parametres
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="guidGuidDomain"></param>
        /// <returns></returns>
        public static SqlParameter CreateGuidGuidDomainTableParameter(string parameterName, List<Tuple<Guid, Guid, int>> guidGuidDomain)
        {
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);

            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "IP.TypeTableParameterValues";

            if (!guidGuidDomain.Any())
            {
                result.Value = null;
                return result;
            }

            SqlMetaData[] tvpDefinition = {new SqlMetaData("DomainId", SqlDbType.Int),
                                               new SqlMetaData("PropertyId", SqlDbType.UniqueIdentifier),
                                               new SqlMetaData("ParentId", SqlDbType.UniqueIdentifier),
                                               new SqlMetaData("Key", SqlDbType.NVarChar,128),
                                               new SqlMetaData("Value", SqlDbType.NVarChar,4000)
                                              };

            List<SqlDataRecord> records = new List<SqlDataRecord>(guidGuidDomain.Count);
            foreach (var r in guidGuidDomain)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                // The domain comes from Item3. Item1 becomes PropertyId and Item2 becomes
                // ParentId.
                rec.SetInt32(0, r.Item3); // "DomainId"
                rec.SetGuid(1, r.Item1); // "PropertyId"
                rec.SetGuid(2, r.Item2); // "ParentId"
                rec.SetDBNull(3); // "Key"
                rec.SetDBNull(4); // "Value"
                records.Add(rec);
            }

            result.Value = records;
            return result;
        }

        public static SqlParameter CreateIntraPlotRasterTableParameter(string parameterName, IEnumerable<IntraPlotRaster> intraPlotRasters)
        {
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV.IntraPlotRasterTableType";
            if (!intraPlotRasters.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type PV.IntraPlotRasterTableType
            SqlMetaData[] tvpDefinition ={new SqlMetaData("IntraPlotRasterId", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("HarvestYearId", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("FarmId", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("AspectId", SqlDbType.UniqueIdentifier)
                                             };

            List<SqlDataRecord> records = new List<SqlDataRecord>(intraPlotRasters.Count());
            foreach (var rec in intraPlotRasters)
            {
                var sqlRec = new SqlDataRecord(tvpDefinition);
                sqlRec.SetGuid(0, rec.IntraPlotRasterId);
                sqlRec.SetGuid(1, rec.HarvestYearId);
                sqlRec.SetGuid(2, rec.FarmId);
                sqlRec.SetGuid(3, rec.AspectId);
                records.Add(sqlRec);
            }
            result.Value = records;
            return result;
        }

        public static SqlParameter CreateIntraPlotRasterTileTableParameter(string parameterName, IntraPlotRasterWithTiles intraPlotRasterTiles)
        {
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV.IntraPlotRasterTileTableType";
            if (!intraPlotRasterTiles.Tiles.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type PV.IntraPlotRasterTileTableType
            SqlMetaData[] tvpDefinition ={new SqlMetaData("IntraPlotRasterId", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("TileIndex", SqlDbType.NVarChar, 40),
                                              new SqlMetaData("Image", SqlDbType.VarBinary, SqlMetaData.Max)
                                             };

            List<SqlDataRecord> records = new List<SqlDataRecord>(intraPlotRasterTiles.Tiles.Count);
            foreach (var t in intraPlotRasterTiles.Tiles)
            {
                var sqlRec = new SqlDataRecord(tvpDefinition);
                sqlRec.SetGuid(0, intraPlotRasterTiles.IntraPlotRasterId);
                // The QuadKey text must fit the NVarChar(40) column.
                sqlRec.SetString(1, t.TileIndex.QuadKey);
                // Each tile's Image must be non-null, because its Length is read. The blob column
                // is varbinary(max), so there is no size limit on the client side.
                sqlRec.SetBytes(2, 0, t.Image, 0, t.Image.Length);
                records.Add(sqlRec);
            }
            result.Value = records;
            return result;
        }

        public static SqlParameter CreateStringDictionnaryTableParameter(string parameterName, Dictionary<string, string> dictionary)
        {
            SqlParameter sqlParameter = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            sqlParameter.Direction = System.Data.ParameterDirection.Input;
            sqlParameter.TypeName = "IP.TypeTableParameterValues";

            if (!dictionary.Any())
            {
                sqlParameter.Value = null;
                return sqlParameter;
            }

            SqlMetaData[] tvpDefinition = {new SqlMetaData("DomainId", SqlDbType.Int),
                                           new SqlMetaData("PropertyId", SqlDbType.UniqueIdentifier),
                                           new SqlMetaData("ParentId", SqlDbType.UniqueIdentifier),
                                           new SqlMetaData("Key", SqlDbType.NVarChar,128),
                                           new SqlMetaData("Value", SqlDbType.NVarChar,4000)
                                          };

            List<SqlDataRecord> records = new List<SqlDataRecord>(dictionary.Count);
            foreach (var dicItem in dictionary)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetDBNull(0); // "DomainId"
                rec.SetDBNull(1); // "PropertyId"
                rec.SetDBNull(2); // "ParentId"
                // Key is limited to 128 characters and Value to 4000 by the column definitions.
                rec.SetString(3, dicItem.Key); // "Key"
                rec.SetString(4, dicItem.Value); // "Value"

                records.Add(rec);
            }

            sqlParameter.Value = records;
            return sqlParameter;
        }

        public static SqlParameter CreateGuidDictionnaryTableParameter(string parameterName, Dictionary<Guid, Guid> dictionary)
        {
            SqlParameter sqlParameter = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            sqlParameter.Direction = System.Data.ParameterDirection.Input;
            sqlParameter.TypeName = "IP.TypeTableParameterValues";

            if (dictionary.Count <= 0)
            {
                sqlParameter.Value = null;
                return sqlParameter;
            }

            SqlMetaData[] tvpDefinition = {new SqlMetaData("DomainId", SqlDbType.Int),
                                           new SqlMetaData("PropertyId", SqlDbType.UniqueIdentifier),
                                           new SqlMetaData("ParentId", SqlDbType.UniqueIdentifier),
                                           new SqlMetaData("Key", SqlDbType.NVarChar,128),
                                           new SqlMetaData("Value", SqlDbType.NVarChar,4000)
                                          };

            List<SqlDataRecord> records = new List<SqlDataRecord>(dictionary.Count);
            foreach (var dicItem in dictionary)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetDBNull(0); // "DomainId"
                rec.SetGuid(1, dicItem.Key); // "PropertyId"
                rec.SetGuid(2, dicItem.Value); // "ParentId"
                rec.SetDBNull(3); // "Key"
                rec.SetDBNull(4); // "Value"

                records.Add(rec);
            }

            sqlParameter.Value = records;
            return sqlParameter;
        }

        /// <summary>
        /// Création d'un paramètre de type table à partir d'un array d'entiers
        /// </summary>
        /// <param name="parameterName">Le nom du paramètre</param>
        /// <param name="codes">Les entiers intégrées à la table</param>
        /// <returns>Le paramètre sql</returns>
        public static SqlParameter CreateIntTableParameter(string parameterName, IEnumerable<int> ids)
        {
            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV_System.intlist"; // Type premettant de passer simplement une liste de int

            if (!ids.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // On met de coté les doublons
            var uniqueIds = new HashSet<int>(ids);
            // La définition de la table est issue du type PV_System.intlist,
            // mais fonctionne également pour le le type IP.TypeTableXXX
            SqlMetaData[] tvpDefinition = { new SqlMetaData("id", SqlDbType.Int) };
            List<SqlDataRecord> records = new List<SqlDataRecord>(uniqueIds.Count);
            foreach (var id in uniqueIds)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, id);
                records.Add(rec);
            }
            result.Value = records;
            return result;
        }

        public static SqlParameter CreateIntTableParameter(string parameterName, IEnumerable<short> ids)
        {
            // Each short is widened to int, which always fits, so this reuses the
            // PV_System.intlist type.
            return CreateIntTableParameter(parameterName, ids.Select(id => (int)id));
        }

        public static SqlParameter CreateLongTableParameter(string parameterName, IEnumerable<long> ids)
        {
            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV_System.longlist"; // Type premettant de passer simplement une liste de long

            if (!ids.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // On met de coté les doublons
            var uniqueIds = new HashSet<long>(ids);
            // La définition de la table est issue du type PV_System.longlist,
            // mais fonctionne également pour le le type IP.TypeTableXXX
            SqlMetaData[] tvpDefinition = { new SqlMetaData("id", SqlDbType.BigInt) };
            List<SqlDataRecord> records = new List<SqlDataRecord>(uniqueIds.Count);
            foreach (var id in uniqueIds)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt64(0, id);
                records.Add(rec);
            }
            result.Value = records;
            return result;
        }


        #region Ensemble de create nlist

        #region SQL Guids
        /// <summary>The list parameter of the values' type, as a call naming the type argument asks it.</summary>
        public static SqlParameter CreateNListParameter<T>(string parameterName, IEnumerable<T> values)
        {
            return CreateNListParameter(parameterName, (dynamic)values);
        }

        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<Guid> values)
        {
            // Non-nullable ids are widened so they go through the nullable path, which writes the
            // same nlist_guid1 rows.
            return CreateNListParameter(parameterName, values.Select(item => (Guid?)item));
        }

        /// <summary>
        /// Création d'un paramètre de type tableau (Microsoft :User-Defined Types, pour utilisation dans les requêtes).
        /// Nécessite un type déclaré en base sous le nom nlist_guid1 (une colonne de type guid)
        /// </summary>
        /// <param name="parameterName">Le nom du paramètre</param>
        /// <param name="values">Les valeurs à insérer</param>
        /// <returns>Le paramètre</returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<Guid?> values)
        {
            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV.nlist_guid1";
            // Any() and the foreach each enumerate the source, so a lazy sequence is evaluated
            // twice.
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.UniqueIdentifier)
                                             };

            // N is the 0-based input position. It lets SQL restore the caller's order, for example
            // through ORDER BY R.N. Unlike the *list types, duplicates and nulls are kept.
            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                if (item == null)
                {
                    rec.SetDBNull(1);
                }
                else
                {
                    rec.SetGuid(1, item.Value);
                }
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<Tuple<Guid, Guid>> values)
        {
            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            // This overload shares the nlist_guid2 type with the Tuple<Guid, Guid?> overload. Only
            // the nullable one can send a null second value.
            result.TypeName = "PV.nlist_guid2";
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("Value2", SqlDbType.UniqueIdentifier)
                                             };

            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                rec.SetGuid(1, item.Item1);
                rec.SetGuid(2, item.Item2);
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<Tuple<Guid, string>> values)
        {

            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;

            result.TypeName = "PV.nlist_guid1_string1";
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("Value2", SqlDbType.NVarChar, 200)
                                             };

            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                rec.SetGuid(1, item.Item1);
                if (item.Item2 == null)
                {
                    rec.SetDBNull(2);
                }
                else
                {
                    rec.SetString(2, item.Item2);
                }
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<Tuple<Guid, Guid, string>> values)
        {
            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV.nlist_guid2_string1";
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("Value2", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("Value3", SqlDbType.NVarChar, 200)
                                             };

            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                rec.SetGuid(1, item.Item1);
                rec.SetGuid(2, item.Item2);
                if (item.Item3 == null)
                {
                    rec.SetDBNull(3);
                }
                else
                {
                    rec.SetString(3, item.Item3);
                }
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<Tuple<Guid, int>> values)
        {
            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV.nlist_guid1_int1";
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("Value2", SqlDbType.Int)
                                             };

            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                rec.SetGuid(1, item.Item1);
                rec.SetInt32(2, item.Item2);                
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<Tuple<Guid, Guid?>> values)
        {
            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV.nlist_guid2";
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("Value2", SqlDbType.UniqueIdentifier)
                                             };

            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                rec.SetGuid(1, item.Item1);
                if (item.Item2 == null)
                {
                    rec.SetDBNull(2);
                }
                else
                {
                    rec.SetGuid(2, item.Item2.Value);
                }
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<Tuple<Guid, Guid, Guid>> values)
        {
            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV.nlist_guid3";
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("Value2", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("Value3", SqlDbType.UniqueIdentifier)
                                             };

            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                rec.SetGuid(1, item.Item1);
                rec.SetGuid(2, item.Item2);
                rec.SetGuid(3, item.Item3);
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static SqlParameter CreateNListParameter(string parameterName,
            IEnumerable<Tuple<Guid?, Guid?, Guid?>> values)
        {
            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            // This overload shares the nlist_guid3 type with the non-nullable overload. Here, each
            // null component is written as DBNull.
            result.TypeName = "PV.nlist_guid3";
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("Value2", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("Value3", SqlDbType.UniqueIdentifier)
                                             };

            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                if (item.Item1 == null)
                {
                    rec.SetDBNull(1);
                }
                else
                {
                    rec.SetGuid(1, item.Item1.Value);
                }
                if (item.Item2 == null)
                {
                    rec.SetDBNull(2);
                }
                else
                {
                    rec.SetGuid(2, item.Item2.Value);
                }
                if (item.Item3 == null)
                {
                    rec.SetDBNull(3);
                }
                else
                {
                    rec.SetGuid(3, item.Item3.Value);
                }
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }

        #endregion

        #region SQL Float
        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<Rectangle2d> values)
        {
            // Rectangles are sent as Left, Bottom, Right, Top, in that column order.
            return CreateNListParameter(parameterName,
                values.Select(item => Tuple.Create(item.Left, item.Bottom, item.Right, item.Top)));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<Tuple<double, double, double, double>> values)
        {
            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV.nlist_float4";
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.Float),
                                              new SqlMetaData("Value2", SqlDbType.Float),
                                              new SqlMetaData("Value3", SqlDbType.Float),
                                              new SqlMetaData("Value4", SqlDbType.Float)
                                             };

            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                rec.SetDouble(1, item.Item1);
                rec.SetDouble(2, item.Item2);
                rec.SetDouble(3, item.Item3);
                rec.SetDouble(4, item.Item4);
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }
        #endregion

        #region SQL decimal
        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<decimal> values)
        {

            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV.nlist_decimal1";
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            // Values are sent as decimal(18,7). SetDecimal raises an error for values that do not
            // fit that precision.
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.Decimal, 18, 7)
                                             };

            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                rec.SetDecimal(1, item);
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<decimal?> values)
        {

            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV.nlist_decimal1";
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.Decimal, 18, 7)
                                             };

            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                if (item == null)
                {
                    rec.SetDBNull(1);
                }
                else
                {
                    rec.SetDecimal(1, item.Value);
                }
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }

        #endregion

        #region SQL Strings
        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<String> values)
        {
            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV.nlist_shortstring1";
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            // Strings are declared as NVarChar(200) to match nlist_shortstring1. Null entries are
            // sent as DBNull.
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.NVarChar, 200)
                                             };

            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                if (item == null)
                {
                    rec.SetDBNull(1);
                }
                else
                {
                    rec.SetString(1, item);
                }
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }
        #endregion

        #region SQL Int
        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<int> values)
        {
            return CreateNListParameter(parameterName, values.Select(item => (int?)item));
        }

        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<int?> values)
        {
            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV.nlist_int1";
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.Int)
                                             };

            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                if (item == null)
                {
                    rec.SetDBNull(1);
                }
                else
                {
                    rec.SetInt32(1, item.Value);
                }
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }
        #endregion

        #region SQL Decimal Guid
        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<Tuple<Guid, decimal>> values)
        {

            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV.nlist_guid1_decimal1";
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("Value2", SqlDbType.Decimal, 18, 7)
                                             };

            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                rec.SetGuid(1, item.Item1);
                rec.SetDecimal(2, item.Item2);
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }

        /// <summary>
        /// Création d'un paramètre de type tableau (Microsoft :User-Defined Types, pour utilisation dans les requêtes).
        /// Nécessite un type déclaré en base sous le nom nlist_guid1_decimal
        /// </summary>
        /// <param name="parameterName">Le nom du paramètre</param>
        /// <param name="values">Les valeurs à insérer</param>
        /// <returns>Le paramètre</returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<Tuple<Guid, int, decimal?>> values)
        {
            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV.nlist_guid1_int1_decimal1";
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.UniqueIdentifier),
                                              new SqlMetaData("Value2", SqlDbType.Int),
                                              new SqlMetaData("Value3", SqlDbType.Decimal, 18, 7)
                                             };

            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                rec.SetGuid(1, item.Item1);
                rec.SetInt32(2, item.Item2);
                if (item.Item3 == null)
                {
                    rec.SetDBNull(3);
                }
                else
                {
                    rec.SetDecimal(3, item.Item3.Value);
                }
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }
        #endregion

        #region SQL DateTime
        /// <summary>
        /// 
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<DateTime> values)
        {
            return CreateNListParameter(parameterName, values.Select(item => (DateTime?)item));
        }

        public static SqlParameter CreateNListParameter(string parameterName, IEnumerable<DateTime?> values)
        {
            // Création du paramètre de type Table
            SqlParameter result = new SqlParameter(parameterName, System.Data.SqlDbType.Structured);
            result.Direction = System.Data.ParameterDirection.Input;
            result.TypeName = "PV.nlist_datetime1";
            if (!values.Any())
            {
                result.Value = null; // Liste vide 
                return result;
            }

            // La définition de la table est issue du type,
            List<SqlDataRecord> records = new List<SqlDataRecord>();
            // DateTime2 keeps the full .NET range and precision, so no value is rejected for being
            // before 1753.
            SqlMetaData[] tvpDefinition ={new SqlMetaData("N", SqlDbType.Int),
                                              new SqlMetaData("Value1", SqlDbType.DateTime2)
                                             };

            int count = 0;
            foreach (var item in values)
            {
                var rec = new SqlDataRecord(tvpDefinition);
                rec.SetInt32(0, count);
                if (item == null)
                {
                    rec.SetDBNull(1);
                }
                else
                {
                    rec.SetDateTime(1, item.Value);
                }
                records.Add(rec);
                count++;
            }

            result.Value = records;
            return result;
        }
        #endregion

        #endregion


        /// <summary>
        /// Création d'un Create Sql parameter in function of the Type
        /// If you add a new Type you have to modify this method
        /// </summary>
        /// <param name="parameterName">Parameter name</param>
        /// <param name="ids">valeures</param>
        /// <returns></returns>
        public static SqlParameter CreateTableParameter<T>(string parameterName, IEnumerable<T> ids)
        {
            SqlParameter result = null;
            // The type checks use IEnumerable<T> covariance, so any sequence of strings matches
            // here. The order of these checks decides which list type is used.
            if (ids is IEnumerable<Guid>)
            {
                result = CreateGuidTableParameter(parameterName, ids as IEnumerable<Guid>);
            }
            else if (ids is IEnumerable<int>)
            {
                result = CreateIntTableParameter(parameterName, ids as IEnumerable<int>);
            }
            else if (ids is IEnumerable<string>)
            {
                result = CreateStringTableParameter(parameterName, ids as IEnumerable<string>);
            }
            else
            {
                // Any other element type is sent as its ToString() text, which follows the current
                // culture for numbers and dates. Duplicates are collapsed by the string list.
                result = CreateStringTableParameter(parameterName,
                    new List<string>(ids.Select(item => item.ToString())));
            }

            return result;
        }


        #endregion

        #region Ensemble sql pour les reader
        /// <summary>
        /// recupere la valeur du datareader ou en envoi une exception.
        /// Si la valeur est DBNull, la valeur retournée est null
        /// </summary>
        /// <param name="dataReader">indique la colonne correspondante</param>
        /// <returns>validite de la lecture des params</returns>
        public static byte[] GetSqlBytesFromDataReader(IDataRecord dataReader, string columnName)
        {
            if (dataReader.IsDBNull(dataReader.GetOrdinal(columnName)))                
            { 
                return null;
            }

            return (byte[])dataReader.GetValue(dataReader.GetOrdinal(columnName));
        }

        /// <summary>
        /// Donne le string associé à un nom de colonne ou null si la colonne contient un DBNull
        /// </summary>
        /// <param name="dataReader">Le DataReader sur lequel la valeur va être lue</param>
        /// <param name="columnName">Le nom de la colonne</param>
        /// <returns>Une chaîne de caractère ou null</returns>
        public static string GetStringFromDataReader(IDataReader dataReader, string columnName)
        {
            return dataReader.GetStringValue(columnName);
        }

        /// <summary>
        /// recupere la valeur du datareader ou en envoi une exception.
        /// Si la valeur est DBNull, la valeur retournée est -1
        /// </summary>
        /// <param name="dataReader">indique la colonne correspondante</param>
        /// <returns>validite de la lecture des params</returns>
        public static Int32 GetIntFromDataReader(IDataReader dataReader, string columnName)
        {
            return dataReader.GetValue<Int32>(columnName, -1);
        }

        /// <summary>
        /// Retourne la valeur trouvée dans la base de donnée ou -1, si la valeur est null
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static Int32 GetInt32FromDataReader(IDataReader reader, string columnName)
        {
            return reader.GetValue<Int32>(columnName, -1);
        }


        /// <summary>
        /// Retourne la valeur trouvée dans la base de donnée ou -1, si la valeur est null
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static Int64 GetLongFromDataReader(SqlDataReader dataReader, string columnName)
        {
            return dataReader.GetValue<Int64>(columnName, -1);
        }

        /// <summary>
        /// Retourne la valeur trouvée dans la base de donnée ou -1, si la valeur est null
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static Int64 GetLongFromDataReader(IDataReader dataReader, string columnName)
        {
            return dataReader.GetValue<Int64>(columnName, -1);
        }

        /// <summary>
        /// Retourne la valeur trouvée dans la base de donnée ou -1, si la valeur est null
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static Int16 GetSmallIntFromDataReader(SqlDataReader dataReader, string columnName)
        {
            return dataReader.GetValue<Int16>(columnName, -1);
        }

        /// <summary>
        /// Retourne la valeur trouvée dans la base de donnée ou -1, si la valeur est null
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static Int16 GetSmallIntFromDataReader(IDataReader dataReader, string columnName)
        {
            return dataReader.GetValue<Int16>(columnName, -1);
        }

        /// <summary>
        /// recupere la valeur du datareader ou en envoi une exception.
        /// </summary>
        /// <param name="dataReader">indique la colonne correspondante</param>
        /// <returns>validite de la lecture des params</returns>
        public static Int32? GetNullableIntFromDataReader(IDataReader dataReader, string columnName)
        {
            return dataReader.GetNullableValue<Int32>(columnName);
        }

        /// <summary>
        /// recupere la valeur du datareader ou en envoi une exception.
        /// </summary>
        /// <param name="dataReader">indique la colonne correspondante</param>
        /// <returns>validite de la lecture des params</returns>
        public static Int16? GetNullableSmallIntFromDataReader(IDataReader dataReader, string columnName)
        {
            return dataReader.GetNullableValue<Int16>(columnName);
        }

        /// <summary>
        /// recupere la valeur du datareader ou en envoi une exception
        /// </summary>
        /// <param name="dataReader">indique la colonne correspondante</param>
        /// <returns>entier représentant le bool (0 ou 1)</returns>
        public static bool? GetNullableBoolFromDataReader(IDataReader dataReader, string columnName)
        {
            int indexPosition = dataReader.GetOrdinal(columnName);

            if (dataReader.IsDBNull(indexPosition))
            {
                return null;
            }

            // A bit column comes back as bool. Any other type is read with GetInt16, which expects
            // a smallint, and any non-zero value counts as true.
            if (dataReader[indexPosition] is bool)
                return dataReader.GetNullableValue<bool>(columnName);
            else
                return dataReader.GetInt16(indexPosition) != 0;
        }

        public static decimal GetDecimalScalar(SqlCommand sqlCommand)
        {
            decimal result = default(decimal);

            object queryResult = sqlCommand.ExecuteScalar();
            if (queryResult != null && queryResult != System.DBNull.Value)
            {
                // Unboxing needs the column to be exactly decimal. Any other numeric type throws
                // InvalidCastException. Null or DBNull gives 0.
                result = (decimal)queryResult;
            }
            return result;
        }

        public static int GetIntScalar(SqlCommand sqlCommand)
        {
            int result = 0;

            object queryResult = sqlCommand.ExecuteScalar();
            if (queryResult != null && queryResult != System.DBNull.Value)
            {
                // The result must be exactly int for the unboxing. A bigint or smallint scalar
                // throws. Null or DBNull gives 0.
                result = (int)queryResult;
            }
            return result;
        }

        /// <summary>
        /// recupere la valeur du datareader ou en envoi une exception.
        /// </summary>
        /// <param name="dataReader">indique la colonne correspondante</param>
        /// <param name="kind">utilisé pour une erreur de performance dans le cas des dates nullables pour passer des DateTime en Utc</param>
        /// <returns>validite de la lecture des params</returns>
        public static DateTime? GetNullableDateFromDataReader(IDataReader dataReader, string columnName, DateTimeKind kind = DateTimeKind.Unspecified)
        {
            DateTime? returnValue = dataReader.GetNullableValue<DateTime>(columnName);
            if (returnValue != null && kind != DateTimeKind.Unspecified)
            {
                // SpecifyKind only relabels the value, so no time conversion happens. For example,
                // 10:00 read as Utc stays 10:00.
                returnValue = DateTime.SpecifyKind((DateTime)returnValue, kind);
            }
            return returnValue;
        }

        /// <summary>
        /// recupere la valeur du datareader ou en envoi une exception.
        /// </summary>
        /// <param name="dataReader">indique la colonne correspondante</param>
        /// <param name="kind">utilisé pour une erreur de performance dans le cas des dates nullables pour passer des DateTime en Utc</param>
        /// <returns>validite de la lecture des params</returns>
        public static DateTime GetDateFromDataReader(IDataReader dataReader, string columnName, DateTimeKind kind = DateTimeKind.Unspecified)
        {
            // A DBNull becomes DateTime.MinValue before the kind is applied.
            DateTime result = dataReader.GetValue<DateTime>(columnName, DateTime.MinValue);
            if (kind != DateTimeKind.Unspecified)
            {
                result = DateTime.SpecifyKind(result, kind);
            }
            return result;
        }

        /// <summary>
        /// recupere la valeur du datareader ou en envoi une exception.
        /// Si la valeur est DBNull, la valeur retournée est -1
        /// </summary>
        /// <param name="dataReader">indique la colonne correspondante</param>
        /// <returns>validite de la lecture des params</returns>
        public static decimal GetDecimalFromDataReader(IDataReader dataReader, string columnName)
        {
            return dataReader.GetValue<decimal>(columnName, -1);
        }


        /// <summary>
        /// Permet de récupérer un décimal d'un DataReader
        /// </summary>
        /// <param name="dataReader">Le DataReader sur lequel la valeur va être récupéré</param>
        /// <param name="columnName">Le nom de la colonne</param>
        /// <param name="defaultvalue">permet de spécifer la valeur par défaut à retourner</param>
        /// <returns>Une chaîne de caractère ou null</returns>
        public static decimal GetDecimalFromDataReaderOrDefault(IDataReader dataReader, string columnName, decimal defaultvalue = 0)
        {
            return dataReader.GetValue<decimal>(columnName, defaultvalue);
        }

        /// <summary>
        /// recupere la valeur du datareader ou -1 si la valeur est null
        /// </summary>
        /// <param name="dataReader">indique la colonne correspondante</param>
        /// <returns>validite de la lecture des params</returns>
        public static double GetDoubleFromDataReader(IDataReader dataReader, string columnName, double defaultValue = -1)
        {
            return dataReader.GetValue<Double>(columnName, defaultValue);
        }


        /// <summary>
        /// Retourne la valeur trouvée dans la base de donnée ou null, si la valeur est null
        /// </summary>
        /// <param name="dataReader"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static double? GetNullableDoubleFromDataReader(IDataReader dataReader, string columnName)
        {
            return dataReader.GetNullableValue<double>(columnName);
        }

        /// <summary>
        /// recupere la valeur du datareader ou en envoi une exception.
        /// </summary>
        /// <param name="dataReader">indique la colonne correspondante</param>
        /// <returns>validite de la lecture des params</returns>
        public static decimal? GetNullableDecimalFromDataReader(IDataReader dataReader, string columnName)
        {
            return dataReader.GetNullableValue<decimal>(columnName);
        }

        /// <summary>
        /// recupere la valeur du datareader ou en envoi une exception.
        /// Si la valeur est DBNull, la valeur retournée est un Guid.Empty
        /// </summary>
        /// <param name="dataReader">indique la colonne correspondante</param>
        /// <returns>validite de la lecture des params</returns>
        public static Guid GetGuidFromDataReader(IDataReader dataReader, string columnName)
        {
            return dataReader.GetValue<Guid>(columnName, Guid.Empty);
        }

        /// <summary>
        /// recupere la valeur du datareader ou en envoi une exception.
        /// Si la valeur est DBNull, la valeur retournée est un Guid.Empty
        /// </summary>
        /// <param name="dataReader">indique la colonne correspondante</param>
        /// <param name="columnName">indique le nom de la colonne à partir de laquelle extraire le guid</param>
        /// <returns>retourne un guid ou Guid.Empty</returns>
        public static Guid GetGuidFromDataReader(SqlDataReader dataReader, string columnName)
        {
            return dataReader.GetValue<Guid>(columnName, Guid.Empty);
        }

        /// <summary>
        /// recupere la valeur du datareader ou en envoi une exception.
        /// Si la valeur est DBNull, la valeur retournée est null
        /// </summary>
        /// <param name="dataReader">indique la colonne correspondante</param>
        /// <returns>validite de la lecture des params</returns>
        public static Guid? GetNullableGuidFromDataReader(IDataReader dataReader, string columnName)
        {
            return dataReader.GetNullableValue<Guid>(columnName);
        }

        /// <summary>
        /// recupere la valeur du datareader ou en envoi une exception.
        /// Si la valeur est DBNull, la valeur retournée est un Guid.Empty
        /// </summary>
        /// <param name="dataReader">indique la colonne correspondante</param>
        /// <returns>validite de la lecture des params</returns>
        public static object GetObjectFromDataReader(IDataReader dataReader, string columnName)
        {
            return dataReader.GetValue<object>(columnName, null);
        }

        [ExcludeFromCodeCoverage(Justification = "Encodage stable du Sql_Variant")]
        public static T GetJsonObject<T>(IDataRecord dataReader, string columnName, JsonSerializerOptions options = null)
        {
            if (options == null)
            {
                return dataReader.GetJsonObject<T>(columnName);
            }

            if (dataReader == null)
            {
                throw new ArgumentNullException(nameof(dataReader));
            }

            if (dataReader[columnName] == DBNull.Value)
            {
                return default;
            }

            // The column must hold UTF-8 JSON bytes, the same layout that CreateVarBinaryParameter
            // writes.
            return JsonSerializer.Deserialize<T>(Encoding.UTF8.GetString((byte[])dataReader[columnName]), options);
        }

        /// <summary>
        /// recupere un bool à partir d'une iDataReader - si la colonne contient un DBNull, la valeur retournée est 'false'
        /// </summary>
        /// <param name="dataReader"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static bool GetShortAsBoolFromDataReader(IDataReader dataReader, string columnName)
        {
            // Only a positive value gives true. Null gives false, and so does a negative value.
            return dataReader.GetValue<short>(columnName, 0) > 0 ? true : false;
        }

        /// <summary>
        /// recupere un bool à partir d'une iDataReader - si la colonne contient un DBNull, la valeur retournée est 'false'
        /// </summary>
        /// <param name="dataReader"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static bool GetBoolFromDataReader(IDataReader dataReader, string columnName)
        {
            return dataReader.GetValue<bool>(columnName, false);
        }

        #endregion

        /// <summary>
        /// utilitaire de positionnement du timeout dans un command sql
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static int GetSqlCommandTimeOut(FilterBase filter)
        {
            ParameterHelper.CheckNullParameter(filter, "FilterBase");
            // passage en période de longue durée quand la demande de chargement en repiquage
            // est sur tous les champs (ie. le client a effacé sa base locale)
            // cf. PV-TT-04133
            if (filter.FilterInfoLevels == FilterInfoLevels.FullLoading)
            {
                // A full reload gets 600 seconds. Every other case uses the 30 second default.
                return _sqlLongTreatmentTimeOut;
            }
            else
            {
                // on remet le time-out par défaut
                return 30;
            }
        }


        public static List<int> GetDomainIds(DataKinds dataKinds, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(dataKinds, "dataKinds");

            List<int> domainIds = new List<int>();

            // Each flag that is set adds one domain. The PV domain comes first, then the IP
            // domain.
            if ((dataKinds & DataKinds.PVDatas) == DataKinds.PVDatas)
            {
                domainIds.Add(SqlQueryService.GetCurrentDomainId());
            }

            if ((dataKinds & DataKinds.LanlavikDatas) == DataKinds.LanlavikDatas)
            {
                domainIds.Add(PVContextService.GetLanlavikDomain(out businessResult));
            }

            return domainIds;
        }

        /// <summary>
        /// retourne le résultat ou le businessResult en cas de pb.
        /// </summary>
        /// <param name="updateCommand"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        public static void ExecuteUpdateQuery(SqlCommand updateCommand, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(updateCommand, "updateCommand");

            int result = updateCommand.ExecuteNonQuery();

            // aucune ligne modifiée
            if (result == 0)
            {
                if (businessResult == null)
                    businessResult = new BusinessResult();

                businessResult.Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Fatal, "Common.Message.ErrorEntityNotExist");
            }
        }

       /// <summary>
       /// retourne le résultat ou le businessResult en cas de pb.
       /// </summary>
       /// <param name="updateCommand"></param>
       /// <param name="businessResult"></param>
        public static void ExecuteUpdateQuery(DataAccessCommand updateCommand, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(updateCommand, "updateCommand");

            var result = updateCommand.ExecuteNonQuery();

            // aucune ligne modifiée
            if (result.CommandResult == 0)
            {
                if (businessResult == null)
                    businessResult = new BusinessResult();

                businessResult.Violations.Add(BusinessErrorKindsPV.EntityRef.NotExistError, BusinessViolationLevel.Fatal, "Common.Message.ErrorEntityNotExist");
            }
        }

        /// <summary>
        ///  1329 : Sql Server asserts MS SQL_Latin1_General_CP1_CI_AI collation, which is unequal to the Latin 1_General_CI_AI collation
        /// </summary>
        public static string GetCollate()
        {
            return " COLLATE Latin1_General_CI_AI ";
        }

        public static void CompleteQuery(this DataAccessCommand sqlCommand, string tableName, string tableIdName, FilterBase filter = null)
        {
            CompleteQuery(sqlCommand, tableName, null, tableIdName, null, filter);
        }


        public static void CompleteQuery(this DataAccessCommand sqlCommand, string tableName, string tableIdName, int? threshold, FilterBase filter = null)
        {
            CompleteQuery(sqlCommand, tableName, null, tableIdName, threshold, filter);
        }

        public static void CompleteQuery(this DataAccessCommand sqlCommand, string tableName, string tableAliasName, string tableIdName, int? threshold, FilterBase filter = null)
        {
            if (filter != null && filter.LoadingType == LoadingType.TopBySortByBlock)
            {
                // Block loading by sort uses its own pagination path and skips the threshold and
                // sync rewrites below.
                sqlCommand.CommandText = CompleteQueryForLoadingByBlock(sqlCommand.CommandText, tableIdName, threshold, filter);
                // Only the DataAccessCommand overload adds the InternalId bound in this path. The
                // SqlCommand overload does not.
                sqlCommand.CommandText = CompleteWithLastInternalId(sqlCommand.CommandText, filter);
            }
            else
            {
                // A row limit applies only while synchronising or when the filter asks for
                // something other than a whole block.
                if (IsSynchronizing() || IsLoadingByBlock(filter))
                {
                    sqlCommand.CommandText = ManageThreshold(sqlCommand.CommandText, threshold, filter);
                }

                if (!String.IsNullOrEmpty(tableName) || !String.IsNullOrEmpty(tableAliasName))
                {
                    if (!string.IsNullOrEmpty(tableIdName))
                    {
                        // While synchronising, the sync parts take precedence over the ORDER BY
                        // and last-id paging that would otherwise apply.
                        if (IsSynchronizing())
                        {
                            SyncSqlQueryService.AddSyncQueryParts(sqlCommand, tableName, tableAliasName,
                                tableIdName, threshold);
                        }
                        else if (IsLoadingByBlock(filter) && threshold != null)
                        {
                            // La requête doit être triée explicitement sur la clef primaire de l'objet chargé pour respecter le principe de MoveNext/MoveLast
                            // Bien utiliser des crochets des qu'un mot est mis en majuscule constitue un mot clé présent dans la requête sql
                            sqlCommand.CommandText = CompleteWithOrderBy(sqlCommand.CommandText,
                                !String.IsNullOrWhiteSpace(tableAliasName) ? tableAliasName : tableName,
                                tableIdName);
                            if (filter != null)
                            {
                                // Si le dernier paquet chargé est la même entité, passe son identifiant pour indiquer la fin
                                sqlCommand.CommandText = CompleteWithLastLoadedId(sqlCommand.CommandText, filter,
                                    !String.IsNullOrWhiteSpace(tableAliasName) ? tableAliasName : tableName,
                                    tableIdName);
                            }
                        }
                    }
                }
            }

            // The "@SELECT", "@FROM", "@WHERE" and "@ORDER BY" markers are the anchors every step
            // above writes into, so unmarking must stay last. Running it earlier would leave later
            // replacements with nothing to match.
            UnmarkMainSqlWord(sqlCommand);
        }

        internal static int GetComputedThreshold(int threshold)
        {
            if (SyncSqlQueryService.GetSyncAction() == SyncAction.None)
                return threshold;
            else
                return SyncSqlQueryService.GetComputedThreshold(threshold);
        }

        public static void UnmarkMainSqlWord(DataAccessCommand command)
        {
            command.CommandText = UnmarkMainSqlWord(command.CommandText);
        }

        private static string UnmarkMainSqlWord(string query)
        {
            // Bien utiliser des crochets des qu'un mot est mis en majuscule constitue un mot clé présent dans la requête sql
            string[] sqlWordsToRemarked = { "SELECT", "FROM", "WHERE", "ORDER BY" };
            // Each marker "@X" becomes "X". A query that has no markers passes through unchanged.
            foreach (string word in sqlWordsToRemarked)
            {
                query = query.Replace("@" + word, word);
            }

            return query;
        }


        private static string CompleteWithOrderBy(string query, string tableName, string tableIdName)
        {
            // Every ';' in the query is removed, including any inside string literals, so the
            // ORDER BY can be appended at the very end. A single terminator is added back
            // afterwards.
            query = query.Replace(";", "");
            // Bien utiliser des crochets des qu'un mot est mis en majuscule constitue un mot clé présent dans la requête sql
            if (query.Contains("@ORDER BY"))
            {
                // Il est déjà précisé un order by dans la requête.
                // On l'ajoute néanmoins au tri des identifiants primaires.
                query = query.Replace("@ORDER BY", string.Format(CultureInfo.InvariantCulture, " @ORDER BY {0}.{1} ASC, ", tableName, tableIdName));
            }
            else
            {
                query +=
                    string.Format(
                        CultureInfo.InvariantCulture,
                        " @ORDER BY {0}.{1} ASC ",
                        tableName,
                        tableIdName);
            }
            query += ";";
            return query;
        }

        private static string CompleteWithLastLoadedId(string query, FilterBase filter, string tableName,
            string tableIdName)
        {
            // Bien utiliser des crochets des qu'un mot est mis en majuscule constitue un mot clé présent dans la requête sql
            query = query.Replace(
                "@WHERE",
                string.Format(
                    CultureInfo.InvariantCulture,
                    "@WHERE {0}.{1} > {2} AND ",
                    tableName,
                    tableIdName,
                    StringToQuotedString(Convert.ToString(filter.LastLoadedId, CultureInfo.InvariantCulture))));
            return query;
        }

        private static string CompleteWithLastInternalId(string query, FilterBase filter)
        {
            if (filter != null)
            {
                if (filter.LastInternalId != 0)
                {
                    // Bien utiliser des crochets des qu'un mot est mis en majuscule constitue un mot clé présent dans la requête sql
                    query = query.Replace(
                        "@WHERE",
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "@WHERE InternalId > '{0}' AND ",
                            filter.LastInternalId));
                }
            }
            return query;
        }

        public static string ManageThreshold(string query, int? threshold, FilterBase filter = null)
        {
            // During a sync with nothing left to synchronise, no row limit is applied.
            if (IsSynchronizing() && !SyncSqlQueryService.HasElementsToSynchronize) return query;
            // The query is left unchanged when there is no positive threshold or when it already
            // holds " TOP ", so a second TOP is never added. The " TOP " check matches anywhere in
            // the text, including subqueries.
            if ((!IsSynchronizing() && !IsLoadingByBlock(filter)) || threshold == null || threshold.Value <= 0 || query.Contains(" TOP "))
            {
                return query;
            }

            // TOP must come right after DISTINCT in SQL Server. Inserting it after the bare
            // "@SELECT" would give "SELECT TOP n DISTINCT", which is invalid. For example,
            // "@SELECT DISTINCT a" with threshold 50 becomes "@SELECT DISTINCT TOP 50 a".
            if (query.TrimStart().StartsWith("@SELECT DISTINCT", StringComparison.Ordinal))
                query = query.Replace("@SELECT DISTINCT",
                    String.Format(CultureInfo.InvariantCulture, "@SELECT DISTINCT TOP {0}", threshold.Value));
            else
                query = query.Replace("@SELECT",
                    String.Format(CultureInfo.InvariantCulture, "@SELECT TOP {0}", threshold.Value));

            return query;
        }

        public static bool IsSynchronizing() => SyncSqlQueryService.GetSyncAction() != SyncAction.None;
        private static bool IsLoadingByBlock(FilterBase filter) => filter != null && filter.LoadingType != LoadingType.WholeBlock;

        /// <summary>
        /// Construit une chaine des colonnes séparées par des points.
        /// </summary>
        /// <param name="names">union de columnName et de sa valeur</param>
        /// <param name="table1">nom table</param>
        /// <param name="table2">nom table</param>
        /// <returns>une chaîne</returns>
        public static string GetJoinIdsQuery(IEnumerable<string> columnNames, string table1, string table2)
        {
            // For example, t1, t2 and [A, B] give "t1.A = t2.A AND t1.B = t2.B".
            return String.Join(" AND ", columnNames.Select(columnName => string.Format(CultureInfo.InvariantCulture, "{0}.{2} = {1}.{2}", table1, table2, columnName)
                                                   ));
        }

        /// <summary>
        /// Construit une chaÃ®ne des colonnes sÃ©parÃ©es par des virgules.
        /// </summary>
        /// <param name="names"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static string GetUpdateSetColumnsQuery(IEnumerable<string> columnNames, string tableName)
        {
            // For example, [A, B] with S gives "A = S.A,B = S.B".
            return String.Join(",", columnNames.Select(columnName => string.Format(CultureInfo.InvariantCulture, "{0} = {1}.{0}", columnName, tableName)
                                                     ));
        }


        public static string GetSeparatedIdsQuery(IEnumerable<string> columnNames, string tableName, bool isDomainIncluded)
        {
            string prefixe = null;
            if (!String.IsNullOrEmpty(tableName))
            {
                prefixe = string.Format(CultureInfo.InvariantCulture, "{0}.", tableName);
            }
            // A null prefix formats as empty, so the names come out bare. DomainId is dropped
            // unless it is included.
            return String.Join(", ", columnNames
                                                        .Where(column => isDomainIncluded || column != "DomainId")
                                                        .Select(id => string.Format(CultureInfo.InvariantCulture, "{0}{1}", prefixe, id)));
        }

        public static string GetPrimaryColumsDefinition(List<ColumnDescription> primaryColumns)
        {
            return String.Join(",", primaryColumns
                                                            .Select(column => string.Format(CultureInfo.InvariantCulture, "{0} {1}", column.ColumnName, column.ColumnType)));
        }


        public static string GetSeparatedIdsQuery(IEnumerable<string> columnsName, bool isDomainIncluded)
        {
            return GetSeparatedIdsQuery(columnsName, null, isDomainIncluded);
        }

        public static string GetColumnIdsQuery(List<ColumnDescription> columns, bool isDomainIncluded)
        {
            // For example, Id int gives "Id int NOT NULL". DomainId is skipped unless it is
            // included.
            return String.Join(",", columns
                                              .Where(column => isDomainIncluded || column.ColumnName != "DomainId")
                                              .Select(column => string.Format(CultureInfo.InvariantCulture, "{0} {1} NOT NULL", column.ColumnName, column.ColumnType)));
        }

        [SuppressMessage("Minor Code Smell", "S1481:Unused local variables should be removed", Justification = "Code héré 20/02/2021")]
        public static string GetResourceStringJoin(string table, string resourceAlias, string columnName, out bool hasFrJoinQuery)
        {
            StringBuilder queryBuilder = new StringBuilder();
            QueryResourceManager queryResult = new QueryResourceManager(queryBuilder, table, resourceAlias, columnName, ServiceContext.Current.Language.TwoLetterISOLanguageName, ServiceContext.Current.Country);
            hasFrJoinQuery = queryResult.GetHasFrJoinQuery();

            queryResult.AppendLineFrom();

            return string.Format(CultureInfo.InvariantCulture, " {0} ", queryBuilder);
        }

        [SuppressMessage("Minor Code Smell", "S1481:Unused local variables should be removed", Justification = "Code héré 20/02/2021")]
        public static string GetResourceStringJoin(string table, string resourceAlias, out bool hasFrJoinQuery)
        {
            StringBuilder queryBuilder = new StringBuilder();
            QueryResourceManager queryResult = new QueryResourceManager(
                queryBuilder, table, resourceAlias, "NameResourceId", ServiceContext.Current.Language.TwoLetterISOLanguageName, ServiceContext.Current.Country);
            hasFrJoinQuery = queryResult.GetHasFrJoinQuery();

            queryResult.AppendLineFrom();

            return string.Format(CultureInfo.InvariantCulture, " {0} ", queryBuilder);
        }

        /// <summary>
        /// Ajoute des informations de contexte à la requête SQL.
        /// </summary>
        public static string AddContextInfo()
        {
            return String.Format(CultureInfo.InvariantCulture, "ContextInfo : UserId [{0}] ClientId [{1}]", ServiceContext.Current.UserId, ServiceContext.Current.ClientId);
        }

        public static void CompleteQuery(this SqlCommand sqlCommand, string tableName, string tableIdName)
        {
            CompleteQuery(sqlCommand, tableName, null, tableIdName, null, null);
        }

        /// <summary>
        /// Ajoputer une chaine de caractéré à une requete qui gére de multiples parametres 
        /// par exemple <see cref="CaracteristicValue"/> avec comme items <see cref="PropertyId,Year,VarietyId"/>
        /// </summary>
        /// <param name="sqlCommand"></param>
        /// <param name="tableName"></param>
        /// <param name="tableIdsNames"></param>
        /// <param name="filter"></param>
        /// <param name="parameters"></param>
        public static void CompleteMultiKeyQuery(DataAccessCommand sqlCommand, string tableName, string[] tableIdsNames,
                                        FilterBase filter)
        {
            // The first id drives paging and sync. The extra ids are stitched in only for sync
            // reads, not for writes.
            CompleteQuery(sqlCommand, tableName, tableIdsNames[0], filter);
            if (SyncSqlQueryService.GetSyncAction() != SyncAction.None && SyncSqlQueryService.GetSyncAction() != SyncAction.Write &&
                tableIdsNames.Length > 1)
            {
                // For ids [A, B], "CT.A as CHANGE_ID" becomes " CT.A as CHANGE_ID  , CT.B as
                // CHANGE_B ".
                string initialChangeID = String.Format(CultureInfo.InvariantCulture, "CT.{0} as CHANGE_ID", tableIdsNames[0]);
                string outputChangeID;
                if (sqlCommand.CommandText.Contains(initialChangeID))
                {
                    outputChangeID = String.Format(CultureInfo.InvariantCulture, " " + initialChangeID + " ");
                    for (int i = 1; i < tableIdsNames.Length; i++)
                    {
                        outputChangeID = outputChangeID + String.Format(CultureInfo.InvariantCulture, " , CT.{0} as CHANGE_{0} ", tableIdsNames[i]);
                    }
                    sqlCommand.CommandText = sqlCommand.CommandText.Replace(initialChangeID, outputChangeID);
                }
                // For ids [A, B] on table T, "CT.A = T.A" becomes " CT.A = T.A  AND CT.B = T.B ".
                // Only exact text matches are rewritten.
                string JoinOld = String.Format(CultureInfo.InvariantCulture, "CT.{0} = {1}.{0}", tableIdsNames[0], tableName);
                if (sqlCommand.CommandText.Contains(JoinOld))
                {
                    String JoinNew = String.Format(CultureInfo.InvariantCulture, " " + JoinOld + " ");
                    for (int i = 1; i < tableIdsNames.Length; i++)
                    {
                        JoinNew = JoinNew + String.Format(CultureInfo.InvariantCulture, " AND CT.{0} = {1}.{0} ", tableIdsNames[i], tableName);
                    }
                    sqlCommand.CommandText = sqlCommand.CommandText.Replace(JoinOld, JoinNew);
                }
            }
        }

        public static void CompleteQuery(SqlCommand sqlCommand, string tableName, string tableIdName, int? threshold, FilterBase filter)
        {
            CompleteQuery(sqlCommand, tableName, null, tableIdName, threshold, filter);
        }

        public static void CompleteQuery(this SqlCommand sqlCommand, string tableName, string tableIdName, int? threshold)
        {
            CompleteQuery(sqlCommand, tableName, null, tableIdName, threshold, null);
        }

        public static void CompleteQuery(SqlCommand sqlCommand, string tableName, string tableAliasName, string tableIdName, int? threshold)
        {
            CompleteQuery(sqlCommand, tableName, tableAliasName, tableIdName, threshold, null);
        }

        public static void CompleteQuery(SqlCommand sqlCommand, string tableName, string tableAliasName, string tableIdName, int? threshold, FilterBase filter)
        {
            if (filter != null && filter.LoadingType == LoadingType.TopBySortByBlock)
            {
                // Unlike the DataAccessCommand overload, no InternalId bound is added here.
                sqlCommand.CommandText = CompleteQueryForLoadingByBlock(sqlCommand.CommandText, tableIdName, threshold, filter);
            }
            else
            {
                if (IsSynchronizing() || IsLoadingByBlock(filter))
                {
                    sqlCommand.CommandText = ManageThreshold(sqlCommand.CommandText, threshold, filter);
                }

                if (!String.IsNullOrEmpty(tableName) || !String.IsNullOrEmpty(tableAliasName))
                {

                    if (!string.IsNullOrEmpty(tableIdName))
                    {
                        if (IsSynchronizing())
                        {
                            SyncSqlQueryService.AddSyncQueryParts(sqlCommand, tableName, tableAliasName, tableIdName, threshold);
                        }
                        else
                        {
                            if ((IsLoadingByBlock(filter)) && (threshold != null))
                            {
                                // La requête doit être triée explicitement sur la clef primaire de l'objet chargé pour respecter le principe de MoveNext/MoveLast
                                // Bien utiliser des crochets des qu'un mot est mis en majuscule constitue un mot clé présent dans la requête sql
                                sqlCommand.CommandText = CompleteWithOrderBy(sqlCommand.CommandText, !String.IsNullOrWhiteSpace(tableAliasName) ? tableAliasName : tableName, tableIdName);
                                if (filter != null)
                                {
                                    // Si le dernier paquet chargé est la même entité, passe son identifiant pour indiquer la fin
                                    sqlCommand.CommandText = CompleteWithLastLoadedId(sqlCommand.CommandText, filter, !String.IsNullOrWhiteSpace(tableAliasName) ? tableAliasName : tableName, tableIdName);
                                }
                            }
                        }
                    }
                }
            }

            // Same ordering rule as the other overload: the markers must survive every rewrite
            // before they are removed here.
            UnmarkMainSqlWord(sqlCommand);
        }

        private static string CompleteQueryForLoadingByBlock(string query, string tableIdName, int? threshold, FilterBase filter)
        {
            {
                string queryWithPagination = query;
                // The TOP is added before wrapping, because the wrapping removes the "@SELECT"
                // anchor from the outer position.
                queryWithPagination = CompleteWithTop(queryWithPagination);

                queryWithPagination = EncapsuleQuery(tableIdName, threshold, filter, queryWithPagination);

                // La requête doit être triée explicitement sur la clef primaire de l'objet chargé pour respecter
                // le principe de MoveNext/MoveLast
                if (filter.LastLoadedId.IsNullOrEmpty()) // on peut s'arreter en total disposant de l'entité complete
                {
                    // On the first block, the count of all loaded entities is returned, then the
                    // first InputThreshold rows, and the temp table is dropped. InputThreshold
                    // must have a value.
                    queryWithPagination = CompleteWithCount(queryWithPagination, filter.InputThreshold.Value, tableIdName);
                }

                return queryWithPagination;
            }
        }

        private static string EncapsuleQuery(string tableIdName, int? threshold, FilterBase filter, string query)
        {
            string queryWithPagination;
            queryWithPagination = query;

            // The INTO temp table is created only on the first block, when there is no
            // LastLoadedId yet. Later blocks return their rows directly.
            string strBase = "SELECT TOP {0} *" +
                (filter.LastLoadedId.IsNullOrEmpty() ? " INTO #PVLoadedEntities" : string.Empty) +
                " FROM (";

            // The original query becomes a derived table named Results, filtered on the key being
            // greater than the quoted last id and ordered by that key. threshold must have a value
            // here or .Value throws. Formatting uses CurrentCulture, unlike the rest of this
            // class.
            queryWithPagination = string.Format(CultureInfo.CurrentCulture, strBase, threshold.Value) + queryWithPagination.Replace(";", string.Empty)
                                  + string.Format(CultureInfo.CurrentCulture,
                                    ") Results\r\n" +
                                    "                                    WHERE {0}.{1} > {2}\r\n" +
                                     "                                    ORDER BY {0}.{1}",
                                    "Results", tableIdName, StringToQuotedString(Convert.ToString(filter.LastLoadedId, CultureInfo.CurrentCulture)));

            return queryWithPagination;
        }

        private static string CompleteWithTop(string query)
        {
            string queryWithPagination;
            queryWithPagination = query;

            if (!queryWithPagination.Contains(" TOP ") && queryWithPagination.Contains("@ORDER BY"))
            {
                // SQL Server rejects an ORDER BY inside a derived table unless there is a TOP. TOP
                // (100) PERCENT lets the query be wrapped by EncapsuleQuery without changing its
                // row set.
                queryWithPagination = queryWithPagination.Replace("@SELECT", "@SELECT TOP (100) PERCENT");
            }

            return queryWithPagination;
        }

        private static string CompleteWithCount(string query, int thresholdValue, string tableIdName)
        {
            string queryWithPagination;
            queryWithPagination = query;

            queryWithPagination = queryWithPagination
                + string.Format(CultureInfo.CurrentCulture, "\r\n" +
                        "                        SELECT COUNT(1) AS EntitiesCount FROM #PVLoadedEntities\r\n\r\n" +
                        "                        SELECT TOP {0} * FROM #PVLoadedEntities ORDER BY {1}\r\n\r\n" +
                         "                        DROP TABLE #PVLoadedEntities"
                   , thresholdValue, tableIdName);

            return queryWithPagination;
        }

        public static void UnmarkMainSqlWord(SqlCommand sqlCommand)
        {
            sqlCommand.CommandText = UnmarkMainSqlWord(sqlCommand.CommandText);
        }

        [SuppressMessage("Major Code Smell", "S2583:Conditionally executed blocks should be reachable", Justification = "Code hérité - le faire évoluer sera plus coûteux que ce code mort sur quelques lignes")]
        public static DataTable CreateMemoryTable(string tableTypeName, string schemaName, ConnectBase connect)
        {
            var br = new BusinessResult();
            var table = new DataTable();
            table.Locale = CultureInfo.InvariantCulture;

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                var keyToColumn = new Dictionary<byte, DataColumn>();
                var temp = @"SELECT clmns.NAME AS [Name]
                                            ,usrt.NAME AS [DataType]
                                            ,clmns.system_type_id AS [DataTypeId]
                                             ,ic.key_ordinal  as [PKOrder]      
                                        FROM sys.table_types AS tt
                                        INNER JOIN sys.all_columns AS clmns ON clmns.object_id = tt.type_table_object_id
                                        LEFT OUTER JOIN sys.types AS usrt ON usrt.user_type_id = clmns.user_type_id    
                                        left join sys.indexes i on i.object_id = tt.type_table_object_id
                                        left join sys.index_columns ic on ic.object_id = i.object_id and ic.index_id = i.index_id and ic.column_id = clmns.column_id
                                        WHERE (
                                                tt.NAME = @typeName
                                                AND SCHEMA_NAME(tt.schema_id) = @schemaName
            
                                                )
                                        ORDER BY clmns.column_id ASC
                                ";
                using (var command = session.CreateSqlCommand(temp))
                {
                    command.SetParam("typeName", tableTypeName);
                    command.SetParam("schemaName", schemaName);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are added in column_id order, so their positions match the
                            // table type.
                            var column = table.Columns.Add();
                            column.ColumnName = DataReaderHelper.GetStringValue(reader, "Name");
                            column.DataType = GetSystemTypeFromDbType(DataReaderHelper.GetValue<byte>(reader, "DataTypeId"));
                            var key = DataReaderHelper.GetNullableValue<byte>(reader, "PKOrder");
                            if (key != null)
                                keyToColumn.Add(key.GetValueOrDefault(), column);
                        }
                    }
                }

                // Primary key columns are ordered by key_ordinal, not by column order. Columns
                // with no key ordinal are left out.
                var pks = keyToColumn.Keys.OrderBy(k => k).ToList();
                var localPks = new List<DataColumn>();
                foreach (var pk in pks)
                {
                    localPks.Add(keyToColumn[pk]);
                }
                table.PrimaryKey = localPks.ToArray();
                if (br.IsSuccess)
                {
                    session.Complete();
                }
                else
                {
                    // On failure the table is disposed but still returned, so callers must check
                    // br before using it.
                    table.Dispose();
                }
                return table;
            }
        }

        public static DataTable CreateMemoryTable(string tableTypeName, ConnectBase connect)
        {
            return CreateMemoryTable(tableTypeName, "PV", connect);
        }

        public static DataTable CreateMemoryTable(string tableTypeName)
        {
            return CreateMemoryTable(tableTypeName, "PV", null);
        }

        /// <summary>
        /// values from : SQLClienNATIVE - system_type_id column
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        private static Type GetSystemTypeFromDbType(int dbType)
        {
            // table_types.system_type_id :
            //SELECT  [name] FROM [sys].[types]

            switch (dbType)
            {
                case 35:
                case 99:
                case 167:
                case 175:
                case 231:
                case 239:
                    return typeof(string);

                case 36:
                    return typeof(Guid);

                case 40:
                case 42:
                case 61:
                    return typeof(DateTime);

                case 48:
                case 52:
                case 56:
                    return typeof(int);

                case 127:
                    return typeof(long);

                case 59:
                case 60:
                case 62:
                case 106:
                case 108:
                    return typeof(double);

                case 104:
                    return typeof(bool);

                case 165:
                    return typeof(byte[]);
            }

            // Any id not listed above returns null.
            return null;
        }

        public static SqlParameter CreateDataTableParameter(string paramName, string memoryTableTypeName, DataTable value)
        {
            return new SqlParameter(paramName, SqlDbType.Structured)
            {
                Direction = ParameterDirection.Input,
                TypeName = memoryTableTypeName,
                Value = value,
            };
        }

        public static SqlParameter CreateSqlDataRecordParameter(string paramName, string memoryTableTypeName, List<SqlDataRecord> value)
        {
            return new SqlParameter(paramName, SqlDbType.Structured)
            {
                Direction = ParameterDirection.Input,
                TypeName = memoryTableTypeName,
                Value = value
            };
        }

        public static object GetDataTableParameter<T>(T? value) where T : struct
        {
            if (value == null)
                return DBNull.Value;

            return value.Value;
        }

        public static object GetDataTableParameter(Guid value)
        {
            // Guid.Empty is treated as "no value" and stored as DBNull.
            if (value == Guid.Empty)
                return DBNull.Value;

            return value;
        }

        public static object GetDataTableParameter(Guid? value)
        {
            if (value.IsNullOrEmpty())
                return DBNull.Value;

            return value.Value;
        }

        /// <summary>
        /// C# cannot overload on constraints alone. The unused Dummy parameters give the class and
        /// struct versions distinct signatures.
        /// </summary>
        public static object GetDataTableParameter<T>(T value, DummyRefType<T> dummy = null) where T : class
        {
            if (value == null)
                return DBNull.Value;

            return value;
        }

        /// <summary>
        /// A non-nullable struct is always returned as is, never as DBNull.
        /// </summary>
        public static object GetDataTableParameter<T>(T value, DummyValueType<T> dummy = null) where T : struct
        {
            return value;
        }

        public class DummyValueType<T> where T : struct
        {
        }

        public class DummyRefType<T> where T : class
        {
        }

        /// <summary>
        /// Permet de valider que la base de données existe
        /// </summary>
        /// <param name="br">BusinessResult  d'état de la commande</param>
        /// <returns>True si la base existe, false sinon</returns>
        public static bool DatabaseExists(ConnectBase connect, BusinessResult br, string dbname)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
            {
                const string query =
                    @"
SELECT 1 
FROM sys.databases
WHERE name = @DbName
";
                using (var command = session.CreateSqlCommand(query))
                {
                    command.SetParam("@DbName", dbname);

                    bool existsDb;
                    using (var reader = command.ExecuteReader())
                    {
                        // The database exists when at least one row comes back. Names are compared
                        // as SQL Server compares them.
                        existsDb = reader.Read();
                    }

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }

                    return existsDb;
                }
            }
        }

        /// <summary>
        /// Permet d'exécuter une commande non requête sur la base de données en utilisant une requête SQL brute
        /// </summary>
        /// <param name="query">Requête SQL brute</param>
        /// <param name="sqlParams">Paramètres SQL de la requête SQL brute</param>
        /// <param name="br">BusinessResult sur le traitement ayant été effectué</param>
        /// <returns>Nombre de lignes modifiées par la commande</returns>
        public static int ExecuteNonQuery(string query, ConnectBase conn, BusinessResult br, params SqlParameter[] sqlParams)
        {
            return ExecuteNonQueryImpl(query, conn, br, null, sqlParams);
        }

        public static int ExecuteNonQuery(string query, ConnectBase conn, BusinessResult br, SyncConcept syncConcept, params SqlParameter[] sqlParams)
        {
            return ExecuteNonQueryImpl(query, conn, br, syncConcept, sqlParams);
        }

        public static int ExecuteNonQuery(string query, ConnectBase conn, BusinessResult br, SyncConcept? syncConcept, IReadOnlyCollection<SqlParameter> sqlParams)
        {
            return ExecuteNonQueryImpl(query, conn, br, syncConcept, sqlParams);
        }

        private static int ExecuteNonQueryImpl(string query, ConnectBase conn, BusinessResult br, SyncConcept? syncConcept, IEnumerable<SqlParameter> sqlParams)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    foreach (var param in sqlParams)
                        command.Parameters.Add(param);
                    
                    // The sync context is attached only when a concept is given.
                    if (syncConcept != null)
                        SyncSqlQueryService.UseContextInQuery(syncConcept.Value, command);
                    
                    // The session is committed only when br reports success. The count is returned
                    // either way.
                    var result = command.ExecuteNonQuery().CommandResult;

                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }

                    return result;
                }
            }
        }

        public static List<T> ExecuteReader<T>(string query, string colName, ConnectBase conn, BusinessResult br, params SqlParameter[] sqlParams)
        {
            return ExecuteReaderImpl<T>(query, r => r.GetValue<T>(colName, default(T)), conn, br, sqlParams);
        }

        public static List<T> ExecuteReader<T>(string query, string colName, ConnectBase conn, BusinessResult br, IReadOnlyCollection<SqlParameter> sqlParams)
        {
            return ExecuteReaderImpl<T>(query, r => r.GetValue<T>(colName, default(T)), conn, br, sqlParams);
        }

        public static List<T> ExecuteReader<T>(string query, Func<DataAccessReaderResult, T> rowReader, ConnectBase conn, BusinessResult br, IReadOnlyCollection<SqlParameter> sqlParams)
        {
            return ExecuteReaderImpl(query, rowReader, conn, br, sqlParams);
        }

        public static List<T> ExecuteReader<T>(string query, Func<DataAccessReaderResult, T> rowReader, ConnectBase conn, BusinessResult br, params SqlParameter[] sqlParams)
        {
            return ExecuteReaderImpl(query, rowReader, conn, br, sqlParams);
        }

        private static List<T> ExecuteReaderImpl<T>(string query, Func<DataAccessReaderResult, T> rowReader, ConnectBase conn, BusinessResult br, IEnumerable<SqlParameter> sqlParams)
        {
            List<T> result = new List<T>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            {
                using (var command = session.CreateSqlCommand(query))
                {
                    foreach (var param in sqlParams)
                        command.Parameters.Add(param);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var colValue = rowReader(reader);
                            result.Add(colValue);
                        }
                    }

                    // Rows already read are returned even when br has failed. In that case the
                    // session is not completed.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }

                    return result;
                }
            }
        }

        /// <summary>
        /// Charge les valeurs souhaitées de l'arbo de resource
        /// </summary>
        /// <param name="resourceIds">Les identifiants des resources à charger</param>
        /// <param name="conn">Connexion à la base</param>
        /// <param name="br">Business Result initial</param>
        /// <returns>Un dictionnaire de valeur indexées par l'id de la resource (en j'ignore pourquoi voir para juste en dessous)</returns>
        [SuppressMessage("Major Code Smell", "S2583:Conditionally executed blocks should be reachable", Justification = "Code hérité - le faire évoluer sera plus coûteux que ce code mort sur quelques lignes")]
        public static Dictionary<string, string> LoadResourceString(IEnumerable<string> resourceIds, ConnectBase conn, BusinessResult br)
        {
            // Distinct is needed because ToDictionary throws on a repeated key. It also keeps the
            // N order in step with the list that is zipped afterwards.
            var resources = resourceIds.Distinct().ToList();

            var texts = ExecuteReader<string>(@"
SELECT
    ISNULL(RS1.Text, R.Value1) AS Text
FROM 
    @Resources R
    LEFT OUTER JOIN IW.ResourceString RS1 ON R.Value1 = RS1.ResourceId AND RS1.CountryId = @Country AND RS1.LanguageId = @Language AND RS1.Target = '<Vide>'
ORDER BY R.N
",
                "Text",
                conn,
                br,
                CreateStringParameter("@Country", ServiceContext.Current.Country),
                CreateStringParameter("@Language", ServiceContext.Current.Language.TwoLetterISOLanguageName),
                CreateNListParameter("@Resources", resources)
                );

            // Pairing by Zip only holds while the query returns exactly one row per resource,
            // ordered by N, which is the input index. A second matching ResourceString row for the
            // same id would shift every later text onto the wrong key.
            return resources.Zip(texts, (a, b) => new KeyValuePair<string, string>(a, b)).ToDictionary(item => item.Key, item => item.Value);
        }

        /// <summary>
        /// Charge les valeurs souhaitées de l'arbo de resource (en tenant compte de la cible spécifiée par <see cref="InformationRuleService.GetActivity"/>)
        /// </summary>
        /// <param name="resourceIds">Les identifiants des resources à charger</param>
        /// <param name="conn">Connexion à la base</param>
        /// <param name="br">Business Result initial</param>
        /// <returns>Un dictionnaire de valeur indexées par l'id de la resource (en j'ignore pourquoi voir para juste en dessous)</returns>
        [SuppressMessage("Major Code Smell", "S2583:Conditionally executed blocks should be reachable", Justification = "Code hérité - le faire évoluer sera plus coûteux que ce code mort sur quelques lignes")]
        public static Dictionary<string, string> LoadResourceStringFromTarget(IEnumerable<string> resourceIds, ConnectBase conn, BusinessResult br)
        {
            // Distinct keeps ToDictionary from throwing on duplicates and keeps the N indexes
            // aligned with the zipped list.
            var resources = resourceIds.Distinct().ToList();

            var texts = ExecuteReader<string>(@"
SELECT 
    ISNULL(RS1.Text, ISNULL(RS2.Text, R.Value1)) AS Text
FROM 
    @Resources R
    LEFT OUTER JOIN IW.ResourceString RS1 ON R.Value1 = RS1.ResourceId AND RS1.CountryId = @Country AND RS1.LanguageId = @Language AND RS1.Target = @Activity
    LEFT OUTER JOIN IW.ResourceString RS2 ON R.Value1 = RS2.ResourceId AND RS2.CountryId = @Country AND RS2.LanguageId = @Language AND RS2.Target = '<Vide>'
ORDER BY R.N
",
                "Text",
                conn,
                br,
                CreateStringParameter("@Country", ServiceContext.Current.Country),
                CreateStringParameter("@Language", ServiceContext.Current.Language.TwoLetterISOLanguageName),
                CreateStringParameter("@Activity", InformationRuleService.GetActivity()), // La fonction n'est pas en SQLCLR donc elle passe pas dans PV.GetResourceStringFromTarget (et ca passait pas avant)
                CreateNListParameter("@Resources", resources)
                );

            // Same pairing rule as LoadResourceString: one row per resource in N order. A
            // target-specific text wins over the '<Vide>' text, which wins over the id itself.
            return resources.Zip(texts, (a, b) => new KeyValuePair<string, string>(a, b)).ToDictionary(item => item.Key, item => item.Value);
        }

        /// <summary>
        /// Duplique les paramètres fournis vers une commande complémentaire
        /// </summary>
        /// <param name="src">Les paramètres sql à dupliquer</param>
        /// <param name="dst">La commande complémentaire</param>
        public static void CopyParameters(IEnumerable<SqlParameter> src, DataAccessCommand dst)
        {
            foreach (var param in src)
            {
                dst.Parameters.Add(param);
            }
        }

        /// <summary>
        /// Retourne l'ordre de la syncronisation, s'il n'a pas été spécifié retourne 0
        /// </summary>
        /// <param name="reader">DataAccessReader pour le lecteur</param>        
        public static int GetLastSyncOrder(DataAccessReaderResult reader)
        {          
            if(SyncSqlQueryService.CurrentSyncContext == null)
            {
                return 0;
            }
            // The column is read only inside a sync context. Outside one, 0 is returned without
            // touching the reader.
            return reader.GetValue<int>(SyncOrderIdField);           
        }

        /// <summary>
        /// Identifiant du champ contenant l'ordre de saisie des entités
        /// </summary>
        [SuppressMessage("Minor Code Smell", "S1104:Fields should not have public accessibility", Justification = "Code hérité - le faire évoluer sera plus coûteux que du code devenu public simplement pour le plaisir")]
        public static readonly string SyncOrderIdField = "SyncOrderId";

        
        /// <summary>
        /// The field is static, so setting it affects every thread and every later call until it is
        /// set back to -1.
        /// </summary>
        private static int _OverloadDomainId=-1;

        /// <summary>
        /// surcharge globale de la sélection du domain PV 
        /// </summary>
        public static int OverloadDomainId 
        { 
            get => _OverloadDomainId; 
            set => _OverloadDomainId = value; 
        }

        /// <summary>
        /// Création d'un parametre sql de type varbinary , la valeurs sera representé en JSON
        /// </summary>
        /// <param name="parameterName">Nom du parametre</param>
        /// <param name="value">Valeur</param>
        /// <returns></returns>
        public static SqlParameter CreateVarBinaryParameter<T>(string parameterName, T value, JsonSerializerOptions options = null)
        {
            SqlParameter result = new SqlParameter(parameterName, SqlDbType.VarBinary);

            // For value types, null never occurs, so a struct is always serialised.
            if (value == null)
            {
                result.Value = SqlBinary.Null;
            }
            else
            {
                // The value is stored as UTF-8 JSON bytes, so GetJsonObject reads it back with the
                // same options.
                string serializedValue = JsonSerializer.Serialize(value, options);
                result.Value = Encoding.UTF8.GetBytes(serializedValue);
            }

            return result;
        }
    
        /// <summary>
        /// Création d'un SqlParameter contenant un guid nullable (null gives DBNull), for the filters whose ids are optional.
        /// </summary>
        public static SqlParameter CreateGuidParameter(string parameterName, Guid? value)
        {
            return CreateNullableGuidParameter(parameterName, value);
        }

        /// <summary>Column name (and SQL alias) of a preventive measure's id in the export tables.</summary>
        public const string KEY_PREVENTIVE_MEASURE_ID = "PREVENTIVE_MEASURE_ID";

        /// <summary>Column name (and SQL alias) of a farm labourer's name in the export tables.</summary>
        public const string KEY_FARMLABOR_NAME = "FARMLABOR_NAME";

        /// <summary>Column name (and SQL alias) of a farm labourer's national (INSEE) number in the export tables.</summary>
        public const string KEY_FARMLABOR_NUM_INSEE = "FARMLABOR_NUM_INSEE";

        /// <summary>A bit parameter of a nullable flag (NULL when the flag has no value).</summary>
        public static SqlParameter CreateBoolParameter(string parameterName, bool? value)
        {
            return value.HasValue ? CreateBoolParameter(parameterName, value.Value) : CreateNullableBoolParameter(parameterName, null);
        }

        /// <summary>A smallint 0/1 parameter of a nullable flag (NULL when the flag has no value).</summary>
        public static SqlParameter CreateShortWithBoolParameter(string parameterName, bool? value)
        {
            return value.HasValue ? CreateShortWithBoolParameter(parameterName, value.Value) : CreateNullableSmallIntParameter(parameterName, null);
        }
    }

}
