using Lanlavik.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>
    /// Classe outil pour le merge (Update + Insert) de la DAL
    /// </summary>
    public class MergeDalHelper<TEntity, TSqlHandler>
    where TEntity : class
    where TSqlHandler : SqlDataExceptionHandler<TEntity>, new()
    {
        #region Publiques

        /// <summary>
        /// Renvoi le BusinessResult resultant du traitement du merge par la DAL.
        /// </summary>
        public BusinessResult BusinessResult { get; } = new BusinessResult();

        /// <summary>
        /// Correspond à toutes les données "mergeable" ainsi que la méthode d'écriture de la donnée associée à la propriété de mapping
        /// </summary>
        public List<MergeData<TEntity>> Columns { get; set; } = new List<MergeData<TEntity>>();

        /// <summary>
        /// Connexion courante de l'exécution du merge
        /// </summary>
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Crée la datatable qui est utilisée pour le merge (merge from datatable)
        /// </summary>
        public DataTable InitializeDataTable()
        {
            // The table is disposed and the exception rethrown if a column cannot be added, so a
            // failed build never leaks a half-built DataTable to the caller.
            var mergeDT = new DataTable();
            try
            {
                // Invariant culture keeps the conversion of dates and numbers stored in the rows
                // independent of the thread culture.
                mergeDT.Locale = CultureInfo.InvariantCulture;

                // Column order here follows Columns, which is the same order MergeQuery uses for
                // the INSERT list and the VALUES list.
                foreach (MergeData<TEntity> c in Columns)
                    mergeDT.Columns.Add(c.Column, c.Type);
            }
            catch
            {
                mergeDT.Dispose();
                throw;
            }
            return mergeDT;
        }

        /// <summary>
        /// Procède à l'insertion de chaque entité dans une datatable pour effectuer le merge en fin d'opération
        /// </summary>
        public void Insert(DataTable dt, IEnumerable<TEntity> entities)
        {
            // Each entity becomes one row; an empty sequence gives an empty table, and the MERGE
            // then touches nothing.
            foreach (TEntity entity in entities)
            {
                DataRow dataRow = dt.NewRow();
                foreach (MergeData<TEntity> c in Columns)
                {
                    // A null value from the accessor is stored as DBNull because a DataRow cell
                    // needs DBNull, not null, to mean SQL NULL.
                    if (c.Data(entity) != null)
                        dataRow[c.Column] = c.Data(entity);
                    else
                        dataRow[c.Column] = DBNull.Value;
                }
                // The row is only added after every column is filled, so a failing accessor leaves
                // no partial row in the table.
                dt.Rows.Add(dataRow);
            }
        }

        /// <summary>
        /// Construit la requête MERGE INTO en sql en fonction des colonnes paramètrées et des paramètres nécessaires au mode autre.
        /// </summary>
        public string MergeQuery(string tableName)
        {
            // Placeholders 7 and 8 add "AND col IS NOT NULL" to both the update and insert
            // branches when a column has IsComparatorToMatched; placeholder 9 drives the extra
            // DELETE branch. With no such column, 7 and 8 are empty and the query is a plain
            // upsert.
            string queryBase = @"
                MERGE INTO {0} WITH (HOLDLOCK) AS {1}			
                USING @TableTypeData {2}	    
                    ON ({3})
                WHEN MATCHED {7}{8} THEN
                    UPDATE SET
                        {4}
                WHEN NOT MATCHED BY TARGET {7}{8} THEN
                    INSERT ({5})
                    VALUES ({6})";

            // A source row whose IsComparatorToMatched columns are all null deletes the matching
            // target row instead of updating it, and the DELETE branch exists only when such a
            // column is declared.
            bool hasComparatorToMatched = Columns.Exists(item => item.IsComparatorToMatched);

            if (hasComparatorToMatched)
                queryBase += @"
                WHEN MATCHED {7}{9} THEN
                    DELETE";

            // Column names and the table name are concatenated into the SQL text unquoted, so they
            // must come from code, not user input. The ON clause needs at least one IsComparator
            // column to be valid SQL, and the UPDATE SET list needs at least one non-comparator
            // column.
            return string.Format(queryBase + ";",
                tableName,                                                                                                                  //0
                "PVTableData",                                                                                                              //1
                "TableTypeData",                                                                                                            //2
                string.Join(" AND ", Columns.Where(item => item.IsComparator).Select(item => "PVTableData." + item.Column + " = TableTypeData." + item.Column)), //3
                string.Join(",", Columns.Where(item => !item.IsComparator).Select(item => "PVTableData." + item.Column + " = TableTypeData." + item.Column)),    //4
                string.Join(",", Columns.Select(item => item.Column)),                                                                      //5
                string.Join(",", Columns.Select(item => "TableTypeData." + item.Column)),                                                   //6
                hasComparatorToMatched ? "AND " : "",
                string.Join(" AND ", Columns.Where(item => item.IsComparatorToMatched).Select(item => "TableTypeData." + item.Column + " IS NOT NULL")),             //8
                string.Join(" AND ", Columns.Where(item => item.IsComparatorToMatched).Select(item => "TableTypeData." + item.Column + " IS NULL")));                //9
        }

        /// <summary>
        /// Procède à l'exécution de la requête MERGE INTO avec le mode défini
        /// </summary>
        public void ExecuteMerge(IEnumerable<TEntity> entities, string tableName, string typeTable)
        {
            // The session and its transaction are scoped to this one merge; an exception inside
            // the using block leaves it uncompleted, so the work rolls back.
            using (var das = new DataAccessSession<TSqlHandler>(Connect, BusinessResult))
            {
                using (var dac = das.CreateSqlCommand(MergeQuery(tableName)))
                using (DataTable dt = InitializeDataTable())
                {
                    Insert(dt, entities);

                    // Parameters are cleared before the table-valued parameter is added so that
                    // only @TableTypeData, the name the MERGE text uses, is sent.
                    dac.Parameters.Clear();
                    // typeTable must name a SQL table type whose columns match Columns in order
                    // and type.
                    dac.Parameters.Add(SqlQueryService.CreateDataTableParameter("@TableTypeData", typeTable, dt));

                    dac.ExecuteNonQuery();
                }

                // The session is completed only if no business violation was recorded, so a
                // violation added by the exception handler rolls the merge back.
                if (BusinessResult.IsSuccess)
                    das.Complete();
            }
        }

        #endregion
    }

    /// <summary>
    /// Classe représentant une donnée d'une table avec sa méthode d'écriture pour la donnée du merge
    /// </summary>
    public class MergeData<TEntity> where TEntity : class
    {
        /// <summary>
        /// Nom de la column correspondante
        /// </summary>
        public string Column { get; set; }

        /// <summary>
        /// Type de la column
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// Indique si la colonne est utilisée comme comparateur d'emplacement donnée
        /// </summary>
        public bool IsComparator { get; set; }

        /// <summary>
        /// Méthode associé à la column pour récupérer la donnée du merge associée à l'entité en fonction de la propriété associée
        /// </summary>
        public Func<TEntity, object> Data { get; set; }

        /// <summary>
        /// Indique si la colonne doit être utilisée dans un Where pour vérifier de ne pas avoir déjà cette donnée dans la base
        /// </summary>
        public bool IsComparatorToMatched { get; set; }

        /// <summary>
        /// Constructeur de la class <see cref="MergeData{TEntity}"/>
        /// </summary>
        public MergeData(string column, Type type, Func<TEntity, object> data, bool isComparator = false, bool isComparatorToMatched = false)
        {
            // The column is a key of the ON clause when isComparator is true, and is then left out
            // of the UPDATE SET list.
            Column = column;
            Type = type;
            Data = data;
            IsComparator = isComparator;
            IsComparatorToMatched = isComparatorToMatched;
        }
    }
}
