using System.Collections.Generic;
using System;
using System.Linq;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Représente un champ utilisé dans une requete.
    /// </summary>
    public class QueriedField
    {
        /// <summary>
        /// Nom de la table contenant le champ.
        /// </summary>
        public string Table
        {
            get;
            private set;
        }

        /// <summary>
        /// Nom du champ.
        /// </summary>
        public string Column
        {
            get;
            private set;
        }

        /// <summary>
        /// Alias auxquels est associé ce champ.
        /// Null si pas d'alias.
        /// </summary>
        public string Alias
        {
            get;
            private set;
        }

        /// <summary>
        /// Initialise une instance de QueriedField.
        /// </summary>
        public QueriedField(string table, string column, string alias)
        {
            this.Table = table;
            this.Column = column;
            this.Alias = alias;
        }

        /// <summary>
        /// Initialise une instance de QueriedField sans alias.
        /// </summary>
        public QueriedField(string table, string column)
        {
            this.Table = table;
            this.Column = column;
            this.Alias = null;
        }

        /// <summary>
        /// Initialise une instance de QueriedField.
        /// </summary>
        /// <param name="t">Table.Column AS Alias ou Table.Column.</param>
        public QueriedField(string t)
        {
            // Takes the first " AS " in the text, with any case; a single space is needed on each
            // side.
            int ai = t.IndexOf(" AS ", StringComparison.OrdinalIgnoreCase);
            if (ai != -1)
            {
                this.Alias = t.Substring(ai + 4).Trim();
                t = t.Substring(0, ai).Trim();
            }
            else
            {
                this.Alias = null;
            }

            // Splits on the last dot, so "PV.Plot.Id" gives Table "PV.Plot" and Column "Id"; with
            // no dot, apos is -1 and Substring throws.
            var apos = t.LastIndexOf(".", StringComparison.OrdinalIgnoreCase);
            this.Table = t.Substring(0, apos);
            this.Column = t.Substring(apos + 1);
        }

        /// <summary>
        /// Représentation textuelle d'une instance de QueriedField.
        /// </summary>
        public override string ToString()
        {
            string str = this.Table + "." + this.Column;
            if (this.Alias != null)
            {
                str += " AS " + this.Alias;
            }

            return str;
        }
    }

    /// <summary>
    /// Représente une liste de champs utilisés dans une requete.
    /// </summary>
    public class QueriedFieldCollection : IEnumerable<QueriedField>
    {
        private readonly List<QueriedField> _fields;
        private readonly HashSet<string> _tables;

        /// <summary>
        /// Initialise une nouvelle instance de QueriedFieldCollection.
        /// </summary>
        public QueriedFieldCollection()
        {
            _fields = new List<QueriedField>();
            _tables = new HashSet<string>();
        }

        /// <summary>
        /// Indique si une table est utilisée par la requete
        /// </summary>
        public bool IsTableUsed(string tableName)
        {
            return _tables.Contains(tableName);
        }

        /// <summary>
        /// Efface la liste des champs.
        /// </summary>
        public void Clear()
        {
            _fields.Clear();
            _tables.Clear();
        }

        /// <summary>
        /// Ajoute un champ à la liste.
        /// </summary>
        public void Add(QueriedField field)
        {
            _fields.Add(field);
            // Several fields of one table are kept, but the table name is stored only once.
            if (!_tables.Contains(field.Table))
            {
                _tables.Add(field.Table);
            }
        }

        /// <summary>
        /// Ajoute un champ à la liste.
        /// </summary>
        /// <param name="field">Table.Column AS Alias ou Table.Column.</param>
        public void Add(string field)
        {
            Add(new QueriedField(field));
        }

        /// <summary>
        /// Ajoute une liste de champs à la liste.
        /// </summary>
        public void Add(params string[] fields)
        {
            foreach (string field in fields)
            {
                Add(field);
            }
        }

        /// <summary>
        /// Remplace la liste de champs par la liste précisée.
        /// </summary>
        public void Set(params string[] fields)
        {
            // Clears the tables too, so IsTableUsed reflects only the new fields.
            Clear();
            Add(fields);
        }

        /// <summary>
        /// Renvoie l'énumérateur permettant de parcourir la liste.
        /// </summary>
        public IEnumerator<QueriedField> GetEnumerator()
        {
            return _fields.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _fields.GetEnumerator();
        }
    }

    /// <summary>
    /// Représente une expression utilisée dans une requete.
    /// </summary>
    public class QueriedExpression
    {
        /// <summary>
        /// Kinds of join the guidance query builders ask of the helper (an inner join, or a left outer join).
        /// </summary>
        public enum EJoinTypes
        {
            INNER,
            LEFT
        }

        /// <summary>
        /// Expression.
        /// </summary>
        public string Expression
        {
            get;
            private set;
        }

        /// <summary>
        /// Alias auxquels est associé cette expression.
        /// Null si pas d'alias.
        /// </summary>
        public string Alias
        {
            get;
            private set;
        }

        /// <summary>
        /// Initialise une instance de la classe QueriedExpression.
        /// </summary>
        /// <param name="t">Expression AS Alias ou Expression.</param>
        public QueriedExpression(string t)
        {
            // Uses the last " AS " so that any inner one, e.g. in CAST(x AS int) AS v, stays part
            // of the expression.
            int ai = t.LastIndexOf(" AS ", StringComparison.OrdinalIgnoreCase);
            if (ai != -1)
            {
                this.Alias = t.Substring(ai + 4).Trim();
                t = t.Substring(0, ai).Trim();
            }
            else
            {
                this.Alias = null;
            }

            this.Expression = t;
        }

        /// <summary>
        /// Représentation textuelle de cette expression.
        /// </summary>
        public override string ToString()
        {
            string str = this.Expression;
            if (this.Alias != null)
            {
                str += " AS " + this.Alias;
            }

            return str;
        }
    }

    /// <summary>
    /// Représente une liste d'expression utilisées dans une requete.
    /// </summary>
    public class QueriedExpressionCollection : IEnumerable<QueriedExpression>
    {
        private readonly List<QueriedExpression> _fields;
        private readonly HashSet<string> _tables;

        /// <summary>
        /// Nombre de champs dans la liste.
        /// </summary>
        public int Count
        {
            get { return _fields.Count; }
        }


        /// <summary>
        /// Initialise une instance de QueriedExpressionCollection.
        /// </summary>
        public QueriedExpressionCollection()
        {
            _fields = new List<QueriedExpression>();
            _tables = new HashSet<string>();
        }

        /// <summary>
        /// Retournes le nom des tables utilisées par les expressions contenues dans cette requête.
        /// </summary>
        public IEnumerable<string> GetUsedTables()
        {
            return _tables;
        }

        /// <summary>
        /// Retournes true si la table est utilisée par les expressions contenues dans cette requête.
        /// </summary>
        public bool IsTableUsed(string tableName)
        {
            return _tables.Contains(tableName);
        }

        /// <summary>
        /// Efface la liste des champs.
        /// </summary>
        public void Clear()
        {
            _fields.Clear();
            _tables.Clear();
        }

        /// <summary>
        /// Ajoute une expression à la liste.
        /// </summary>
        /// <param name="expr">Expression AS Alias ou Table.Column </param>
        public void Add(string expr)
        {

            string error;
            // Each expression is parsed first, so text that does not parse throws and nothing is
            // added.
            var ast = SqlParsing.SqlExpressionParser.TryParse(SqlParsing.Tokenizer.Tokenize(expr), out error);
            if (ast == null)
            {
                throw new ArgumentException("Parse failed : " + expr, "expr");
            }

            // Tables are gathered from every field in the expression, not only a leading prefix.
            SqlParsing.FindFields.Execute(ast, delegate(SqlParsing.Field f) { _tables.Add(f.GetTableName()); });
            _fields.Add(new QueriedExpression(expr));

        }

        /// <summary>
        /// Ajoute une expression à la liste.
        /// </summary>
        /// <param name="ast">Expression AST</param>
        public void Add(SqlParsing.AstNode ast)
        {

            SqlParsing.FindFields.Execute(ast, delegate(SqlParsing.Field f) { _tables.Add(f.GetTableName()); });
            // The expression is stored as regenerated from the AST, so its text may differ from
            // the input.
            _fields.Add(new QueriedExpression(SqlParsing.AstToString.Execute(ast)));

        }

        /// <summary>
        /// Ajoute une expression à la liste.
        /// </summary>
        /// <param name="ast">Expression AST</param>
        /// <param name="alias">Alias de l'expression</param>
        public void Add(SqlParsing.AstNode ast, string alias)
        {
            SqlParsing.FindFields.Execute(ast, delegate(SqlParsing.Field f) { _tables.Add(f.GetTableName()); });
            // The alias is joined with " AS " and split again later at the last " AS ", so an
            // alias must not contain " AS ".
            _fields.Add(new QueriedExpression(SqlParsing.AstToString.Execute(ast) + " AS " + alias));

        }

        /// <summary>
        /// Ajoute une liste de champs à la liste.
        /// </summary>
        public void Add(params string[] fields)
        {
            foreach (string field in fields)
            {
                Add(field);
            }
        }

        /// <summary>
        /// Remplace la liste de champs par la liste précisée.
        /// </summary>
        public void Set(params string[] fields)
        {
            Clear();
            Add(fields);
        }

        /// <summary>
        /// Renvoie l'énumérateur permettant de parcourir la liste.
        /// </summary>
        public IEnumerator<QueriedExpression> GetEnumerator()
        {
            return _fields.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _fields.GetEnumerator();
        }
    }
}
