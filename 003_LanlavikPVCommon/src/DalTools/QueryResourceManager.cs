using System.Globalization;
using System.Text;

namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>
    /// Classe de base pour la gestion de colonnes à libellés dans les requêtes SQL
    /// </summary>
    public sealed class QueryResourceManager
    {
        #region Addons de la classe DalHelper

        /// <summary>
        /// Influence le langage de ReferenceLanguageCode et ReferenceCountryCode
        /// </summary>
        public static readonly string ReferenceLanguageCode = "fr";

        /// <summary>
        /// Influence le pays de ReferenceLanguageCode et ReferenceCountryCode
        /// </summary>
        public static readonly string ReferenceCountryCode = "fr";

        /// <summary>
        /// Constructeur de l'instance de la classe ResourceManager
        /// </summary>
        /// <param name="sb">Requête SQL</param>
        /// <param name="tableName">Nom de la table associée à la ColumnName</param>
        /// <param name="resourceAliasName">Nom de la colonne en langage de ressources qui sera affichée à l'utilisateur</param>
        /// <param name="columnName">Référence en texte du libellé en ressource à traduire</param>
        /// <param name="languageCode">Langage courant (doit être de la forme languageCode-countryCode)</param>
        /// <param name="countryCode">Pays courant (doit être de la forme languageCode-countryCode)</param>
        public QueryResourceManager(StringBuilder sb, string tableName, string resourceAliasName, string columnName, string languageCode, string countryCode)
        {
            _sb = sb;
            _tableName = tableName;
            _resourceAliasName = resourceAliasName;
            _columnName = columnName;
            // Codes are lowered and single quotes doubled because they are put as literals
            // straight into the SQL text. For example "F'R" becomes "f''r". A null code throws
            // here.
            _languageCode = languageCode.ToLower(CultureInfo.InvariantCulture).Replace("'", "''");
            _countryCode = countryCode.ToLower(CultureInfo.InvariantCulture).Replace("'", "''");
            // The French fallback join is needed as soon as either the language or the country
            // differs from "fr". For example "en"/"fr" gives true and "FR"/"fr" gives false, since
            // the comparison ignores case.
            _hasFrJoinQuery = ((!languageCode.Equals(ReferenceLanguageCode, System.StringComparison.InvariantCultureIgnoreCase) ||
                              (!countryCode.Equals(ReferenceCountryCode, System.StringComparison.InvariantCultureIgnoreCase))));
        }

        /// <summary>
        /// Retourne vrai si la culture à besoin de fallback sur les ressources françaises sinon faux.
        /// </summary>
        /// <returns></returns>
        public bool GetHasFrJoinQuery()
        {
            return _hasFrJoinQuery;
        }

        /// <summary>
        /// Ajoute la ligne du SELECT permettant de retourner la colonne contenant le libellé traduit dans la requête SQL.
        /// </summary>
        public void AppendLineSelect()
        {
            if (_hasFrJoinQuery)
            {
                // ISNULL takes the current-culture text and falls back to the French text when no
                // translation row matched the first LEFT JOIN.
                _sb.AppendFormat("ISNULL({0}.Text, {0}_fr.Text) AS {1}",
                    _resourceAliasName,
                    GetResourceColumnAliasName());
            }
            else
            {
                _sb.AppendFormat("{0}.Text AS {1}", _resourceAliasName, GetResourceColumnAliasName());
            }
            _sb.AppendLine();
        }

        /// <summary>
        /// Ajoute la ligne du FROM permettnat de retourner la colonne contenant le libellé traduit dans la requête SQL.
        /// </summary>
        public void AppendLineFrom()
        {
            // Both joins are LEFT OUTER, so rows without a translation are kept and the label is
            // null. The table, alias and column names are inserted unescaped. This method must run
            // with the same instance as AppendLineSelect so the aliases match.
            _sb.AppendFormat(@"LEFT OUTER JOIN IW.ResourceString {1}
ON {1}.ResourceId = {0}.{4} AND {1}.LanguageId = '{2}' AND {1}.CountryId = '{3}' AND {1}.Target = '{5}'",
_tableName, _resourceAliasName, _languageCode, _countryCode, _columnName, _defaultTarget);
            _sb.AppendLine();
            if (_hasFrJoinQuery)
            {
                // The fallback alias is the resource alias plus "_fr", which AppendLineSelect
                // relies on.
                _sb.AppendFormat(@"LEFT OUTER JOIN IW.ResourceString {1}_fr
ON {1}_fr.ResourceId = {0}.{4} AND {1}_fr.LanguageId = '{2}' AND {1}_fr.CountryId = '{3}' AND {1}_fr.Target = '{5}'",
_tableName, _resourceAliasName, ReferenceLanguageCode, ReferenceCountryCode,
_columnName, _defaultTarget);
                _sb.AppendLine();
            }
        }

        /// <summary>
        /// Retourne le nom de la colonne résultant du processus de formalisation de la colonne avec ressources à libellé.
        /// </summary>
        /// <returns></returns>
        public string GetResourceColumnAliasName()
        {
            // The output column name is the alias followed by "Label". For example alias "Status"
            // gives "StatusLabel".
            return string.Format(CultureInfo.InvariantCulture, "{0}Label", _resourceAliasName);
        }

        private readonly StringBuilder _sb;
        private readonly string _tableName;
        private readonly string _resourceAliasName;
        private readonly string _columnName;
        private readonly bool _hasFrJoinQuery;
        private readonly string _languageCode;
        private readonly string _countryCode;
        /// <summary>
        /// Every join filters on this fixed Target value.
        /// </summary>
        private readonly string _defaultTarget = "<Vide>";

        #endregion
    }
}
