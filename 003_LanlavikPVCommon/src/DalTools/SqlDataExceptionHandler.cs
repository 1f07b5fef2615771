using Lanlavik.Data;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.DalTools
{
	/// <summary>
	/// Gère les exceptions liées aux traitements des données de base de données
	/// </summary>
	/// <typeparam name="TEntity">Type du gestionnaire d'exception de données</typeparam>
	public class SqlDataExceptionHandler<TEntity> : Lanlavik.Progiciel.Data.SqlClient.DataAccessExceptionHandler
		where TEntity : class
	{
        #region Publics

        /// <summary>
        /// Obteient les instances concernées dans la méthode Analyzes
        /// </summary>
        public IList<TEntity> Items { get; set; }

        /// <summary>
        /// Récupère le message de la violation l'exception Clé Étrangère
        /// </summary>
        protected string FKViolationMessage => _fkViolationMessage;
        #endregion

        #region Virtuals methods (inhérited)

        /// <summary>
        /// Analyse une exception de type <see cref="Microsoft.Data.SqlClient.SqlException" /> et enregistre les exceptions sur les objets spécifique de l'exception dans un objet métier résultat <see cref="BusinessResult" />.
        /// </summary>
        /// <param name="e">Exception à analyser</param>
        /// <param name="entity">Entité concernée par l'exception</param>
        /// <param name="businessResult">Résultat métier</param>
        public void Analyze(Microsoft.Data.SqlClient.SqlException e, TEntity entity, BusinessResult businessResult)
        {
            // The library result is first recorded into businessResult, then routed to the
            // per-kind overrides.
            Lanlavik.Data.SqlClient.SqlExceptionHandler exceptionHandler = Lanlavik.Data.SqlClient.SqlExceptionHandler.Analyze(e, businessResult);
            Analyze(exceptionHandler.SqlBusinessViolations, entity, businessResult, e);
            // During synchronization the original SqlException is always rethrown, even when it
            // was turned into business violations.
            if(SqlQueryService.IsSynchronizing())
                throw e;
        }

        /// <summary>
        /// Analyse une exception de type <see cref="Microsoft.Data.SqlClient.SqlException" /> et enregistre les exceptions sur les objets spécifique de l'exception dans un objet métier résultat <see cref="BusinessResult" />.
        /// </summary>
        /// <param name="e">Exception à analyser</param>
        /// <param name="businessResult">Résultat métier</param>
        public void Analyze(Microsoft.Data.SqlClient.SqlException e, BusinessResult businessResult)
        {
            // With no entity, the overrides receive null and must not dereference it.
            Analyze(e, default(TEntity), businessResult);
        }

        /// <summary>
        /// Analyse une violation de type contrainte <see cref="Lanlavik.Data.SqlClient.SqlExceptionKind.ConstraintViolation" />
        /// </summary>
        /// <param name="err">Violation</param>
        /// <param name="entity">Entité concernée par l'exception</param>
        /// <param name="businessResult">Résultat métier</param>
        public virtual void ConstraintAnalysis(Lanlavik.Data.SqlClient.SqlBusinessViolation err, TEntity entity, BusinessResult businessResult)
        {
        }

        /// <summary>
        /// Analyse une violation de type erreur personnalisée <see cref="Lanlavik.Data.SqlClient.SqlExceptionKind.CustomError" />
        /// </summary>
        /// <param name="err">Violation</param>
        /// <param name="entity">Entité concernée par l'exception</param>
        /// <param name="businessResult">Résultat métier</param>
        public virtual void CustomErrorAnalysis(Lanlavik.Data.SqlClient.SqlBusinessViolation err, TEntity entity, BusinessResult businessResult)
        {
        }

        /// <summary>
        /// Analyse une violation associée à une clé étrangère <see cref="Lanlavik.Data.SqlClient.SqlExceptionKind.ForeignKeyViolation" />
        /// </summary>
        /// <param name="err">Violation</param>
        /// <param name="entity">Entité concernée par l'exception</param>
        /// <param name="businessResult">Résultat métier</param>
        public virtual void ForeignKeyAnalysis(Lanlavik.Data.SqlClient.SqlBusinessViolation err, TEntity entity, BusinessResult businessResult)
        {
        }

        /// <summary>
        /// Analyse de manière personnalisée les exceptions
        /// </summary>
        /// <param name="exceptionHandler">Objet encapsultant l'analyse de l'exception</param>
        /// <param name="br">Résultat métier associé à l'exécution du code DAL</param>
        /// <returns>True si la session doit renvoyé l'exception ( lors du Dispose )</returns>
        public override bool OnAnalyzes(Lanlavik.Data.SqlClient.SqlExceptionHandler exceptionHandler, BusinessResult br)
        {
            var errorViolations = exceptionHandler.SqlBusinessViolations;
            // An entity is passed only when exactly one item is known; for a batch the error
            // cannot be tied to one row, so null is passed.
            TEntity entity = Items?.Count == 1 ? Items[0] : default(TEntity);
            Analyze(errorViolations, entity, br);
            // Returning true tells the session to rethrow the exception on Dispose.
            return SqlQueryService.IsSynchronizing();
        }
        #endregion

        #region Analyzes methods (private(s))
        private void Analyze(IEnumerable<Lanlavik.Data.SqlClient.SqlBusinessViolation> sqlBusinessViolations, TEntity entity, BusinessResult businessResult, Microsoft.Data.SqlClient.SqlException e = null)
        {
            // The count before analysis is compared after each violation to detect whether an
            // override recorded anything.
            int oldViolationCount = (businessResult != null && businessResult.AllViolations() != null) ? businessResult.AllViolations().Count : 0;

            bool throwInDataAccessException;

            foreach (var err in sqlBusinessViolations)
            {
                // The flag is reset for each violation; the first violation that adds nothing ends
                // the loop by throwing.
                throwInDataAccessException = false;

                LogError(err);

                switch (err.Kind)
                {
                    case Lanlavik.Data.SqlClient.SqlExceptionKind.ConstraintViolation:
                        ConstraintAnalysis(err, entity, businessResult);
                        break;
                    case Lanlavik.Data.SqlClient.SqlExceptionKind.CustomError:
                        CustomErrorAnalysis(err, entity, businessResult);
                        break;
                    case Lanlavik.Data.SqlClient.SqlExceptionKind.ForeignKeyViolation:
                        ForeignKeyAnalysis(err, entity, businessResult);
                        break;
                    case Lanlavik.Data.SqlClient.SqlExceptionKind.PrimaryKeyViolation:
                        // Primary key and unknown violations are never turned into business
                        // violations; they always throw.
                        throw new PrimaryKeyException("SqlDataExceptionHandler : Primary key constraint violation was detected on : '" + err.ConstraintName + "'.");
                    default:
                        throw new UnmanagedSqlException("SqlDataExceptionHandler : Error type unmanaged.");
                }

                if (businessResult != null && businessResult.AllViolations() != null)
                {
                    // If an override added no violation, the error would otherwise be silently
                    // lost, so it is thrown instead.
                    if (businessResult.AllViolations().Count <= oldViolationCount)
                        throwInDataAccessException = true;
                }
                else
                    throwInDataAccessException = true;

                if (SqlQueryService.IsSynchronizing())
                    throwInDataAccessException = true;

                if (throwInDataAccessException)
                {
                    // The original SqlException is preferred when there is one, which keeps its
                    // SQL error number and stack.
                    if (e != null)
                        throw e;
                    else
                        ThrowFormattedException(err);
                }
            }
        }
        #endregion

        #region Private Statics
        /// <summary>
        /// Lève une exception formalisée en fonction du <paramref name="err"/> SqlBusinessViolation..
        /// </summary>
        /// <param name="err"></param>
        private static void ThrowFormattedException(Lanlavik.Data.SqlClient.SqlBusinessViolation err)
        {
            string message = string.Empty;

            // The message names the constraint when there is one, otherwise table.column. For
            // example "A ForeignKeyViolation error occured in T.C."
            if (string.IsNullOrEmpty(err.ConstraintName) == false)
                message = "SqlDataExceptionHandler : A " + err.Kind.ToString() + " error occured in " + err.ConstraintName + ".";
            else
                message = "SqlDataExceptionHandler : A " + err.Kind.ToString() + " error occured in " + err.TableName + "." + err.ColumnName + ".";

            switch (err.Kind)
            {
                case Lanlavik.Data.SqlClient.SqlExceptionKind.ConstraintViolation:
                    throw new ConstraintException(message);
                case Lanlavik.Data.SqlClient.SqlExceptionKind.CustomError:
                    throw new CustomErrorException(message);
                case Lanlavik.Data.SqlClient.SqlExceptionKind.ForeignKeyViolation:
                    throw new ForeignKeyException(message);
            }
            // Kinds without a dedicated exception end as InvalidOperationException.
            throw new System.InvalidOperationException(message);
        }
        #endregion

        #region Methodes inherited d'Lanlavik.Progiciel.Data.DataAccessExceptionHandler
        /// <summary>
        /// Analyzes the violations.
        /// </summary>
        /// <param name="violations">The violations.</param>
        /// <param name="businessResult">The business result.</param>
        public void Analyze(System.Collections.ObjectModel.Collection<Lanlavik.Data.SqlClient.DataAccessViolation> violations, BusinessResult businessResult)
        {
            Analyze(violations, (List<TEntity>)null, businessResult);
        }

        /// <summary>
        /// Analyzes the violations.
        /// </summary>
        /// <param name="violations">The violations.</param>
        /// <param name="entities">The liste des entités.</param>
        /// <param name="businessResult">The business result.</param>
        public void Analyze(System.Collections.ObjectModel.Collection<Lanlavik.Data.SqlClient.DataAccessViolation> violations, List<TEntity> entities, BusinessResult businessResult)
        {
            var errorViolations = new List<Lanlavik.Data.SqlClient.SqlBusinessViolation>();
            foreach (var vio in violations)
            {
                // Each DataAccessViolation is copied field by field into a SqlBusinessViolation so
                // the shared analysis path can be reused.
                var errorVio = new Lanlavik.Data.SqlClient.SqlBusinessViolation()
                {
                    ColumnName = vio.ColumnName,
                    ConstraintName = vio.ConstraintName,
                    ErrorMessage = vio.ErrorMessage,
                    ErrorNumber = vio.ErrorNumber,
                    Kind = vio.Kind,
                    TableName = vio.TableName
                };
                errorViolations.Add(errorVio);
            }

            TEntity entity = entities?.Count == 1 ? entities[0] : default(TEntity);
            Analyze(errorViolations, entity, businessResult);
        }

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="error">The error.</param>
        private static void LogError(Lanlavik.Data.SqlClient.SqlBusinessViolation error)
        {
            string message = "SqlDataExceptionHandler " + error.Kind.ToString("G") + " ";

            if (string.IsNullOrEmpty(error.ErrorMessage) == false)
                message += "Message : " + error.ErrorMessage + " ";
            if (string.IsNullOrEmpty(error.TableName) == false)
                message += error.TableName + " ";
            if (string.IsNullOrEmpty(error.ColumnName) == false)
                message += error.ColumnName + " ";
            if (string.IsNullOrEmpty(error.ConstraintName) == false)
                message += error.ConstraintName;

            // Every violation is traced as a warning before its analysis, including the ones that
            // then throw.
            Lanlavik.Diagnostics.Trace.WriteLine(message, Lanlavik.Diagnostics.TraceLevel.Warning);
        }
        #endregion

        #region Variables

        #region Strings
        /// <summary>
        /// This is a resource key, not display text; subclasses read it through FKViolationMessage.
        /// </summary>
        private readonly string _fkViolationMessage = "Common.Message.ErrorUsedEntityNotExist";
        #endregion

        #endregion

	}
}
