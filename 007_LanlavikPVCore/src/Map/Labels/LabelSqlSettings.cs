using System;
using Lanlavik.PV.Common.Map.Labels;
using System.Collections.Generic;
using Lanlavik.PV.Common.SqlParsing;

namespace Lanlavik.PV.Core.Map.Labels {
    /// <summary> 
    /// Défini une variable SQL (l'expression ex. "Variable.Code" ainsi que le formateur à utiliser pour afficher le résultat en texte)
    /// </summary>
		public class LabelSqlVariable {

        /// <summary>
        /// Id de la Variable
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Expression SQL pour obtenir la variable
        /// </summary>
        public string SqlExpression { get; set; }

        /// <summary>
        /// Format de la valeur
        /// </summary>
        public string FormatterCode { get; set; }

        /// <summary>
        /// Expressions alias vers les variables
        /// </summary>
        public List<AstNode> AstExpressions { get; set; }

        /// <summary>
        /// Construction par défaut
        /// </summary>
        public LabelSqlVariable() { }

        /// <summary>
        /// Construction initialisation
        /// </summary>
        /// <param name="id">Id de la variable</param>
        /// <param name="sqlExpression">Expression SQL pour obtenir la variables</param>
        /// <param name="formatterCode">Code du format de la variable</param>
        public LabelSqlVariable(Guid id, string sqlExpression, string formatterCode)
        {
            this.Id = id;
            this.SqlExpression = sqlExpression;
            this.FormatterCode = formatterCode;
        }
    }

    /// <summary>
    /// Paramètres d'une étiquette a inclure dans une requête SQL
    /// </summary>
	public class LabelSqlSettings {
        /// <summary>
        /// Liste des variables utilisées par l'étiquette
        /// </summary>
		public List<LabelSqlVariable> Variables { get; set; }

        /// <summary>
        /// Mode de concaténation des variables de l'étiquette
        /// </summary>
        public ConcatMode ConcatMode { get; set; }
    }
}
