/*
 * Reads and writes the default aspect linked to each legend variable in
 * PV.LegendVariable_DefaultAspect. Each aspect row is first created or updated through
 * AspectDalService, and then the link row is written or locked. InitializeVariableAspects gives
 * each Lanlavik-domain legend variable, except the theme object-kind one, a new standard aspect.
 * AddVariableAspects and UpdateVariableAspects apply caller-supplied collections under the
 * VariableAspect sync context. LoadVariableAspects reads the links and, at sync level, can replace
 * them with full aspects through LoadFullAspects. Each write runs inside a transaction scope that
 * completes only while the BusinessResult holds no violations, and SqlExceptions are handed to
 * SqlDataExceptionHandler instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

using Lanlavik.Data;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Sync;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Map.Representation
{
    public class VariableAspectDalService
    {
        /// <summary>
        /// SyncConcept to use for the DAL
        /// </summary>
        public static SyncConcept SyncConcept
        {
            // This concept is passed to UseContextInQuery and LockRecordWithSyncContext, and to
            // the AspectDalService used by UpdateVariableAspects.
            get { return SyncConcept.VariableAspect; }
        }

        /// <summary>
        /// Initializes the variable aspects.
        /// </summary>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        public void InitializeVariableAspects(Connect connect, BusinessResult businessResult)
        {
            // The connection is declared outside the try so the finally block can reach it. If
            // GetConnectLocal throws, the finally block receives null here.
            Connect connectLocal = null;
            // When the caller passes null, violations go into this local result, so the caller
            // never sees them. The local result still decides whether the transaction commits.
            if (businessResult == null)
                businessResult = new BusinessResult();

            // The scope option is derived from the caller's connect. VariableAspectService passes
            // null here.
            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    // All ids are read before any insert, so the reader is closed before the loop
                    // issues its own commands on the same connection.
                    List<Guid> variableIds = LoadVariableIdsToInitialize(connectLocal);
                    AspectDalService aspectDalService = new AspectDalService();
                    BusinessResult businessResultLocal;

                    //init d'un  Aspect standard
                    var aspect = new Aspect();
                    // One Aspect instance is reused for every variable. Only its ids are reset in
                    // the loop, so every variable gets the same colours, styles, widths, point
                    // image and size.
                    aspect.AspectSurface = new AspectSurface();

                    // ColorConverter.FromInt takes packed colour integers. The same line colour
                    // value is used for the surface outline, the line and the point.
                    aspect.AspectSurface.FillColor = ColorConverter.FromInt(new int?(-855310));
                    aspect.AspectSurface.LineColor = ColorConverter.FromInt(new int?(-5460820));
                    aspect.AspectSurface.LineStyle = IC.Core.Representation.LineStyle.None;
                    aspect.AspectSurface.LineWidth = 2;
                    aspect.AspectSurface.BrushPattern = new BrushPattern { Id = BrushPattern.IdNoBrush };

                    aspect.AspectLine = new AspectLine();
                    aspect.AspectLine.LineColor = ColorConverter.FromInt(new int?(-5460820));
                    aspect.AspectLine.LineStyle = PVLineStyle.Solid;
                    aspect.AspectLine.LineWidth = 2;

                    aspect.AspectPoint = new AspectPoint();
                    aspect.AspectPoint.DisplayMode = Aspect2D3D.Flat2D;
                    aspect.AspectPoint.Color = ColorConverter.FromInt(-5460820);
                    aspect.AspectPoint.ImageId = new Guid("0813E0FA-4B14-42EC-BECB-07AE936C39A8");
                    aspect.AspectPoint.Size = 75;

                    // The ids must be renewed before each AddAspects call because the object is
                    // shared. Without this, the second iteration would reuse the keys of the
                    // first. The surface and line parts take the aspect's own id, while the brush
                    // and pen ids are new each time.
                    foreach (var variableId in variableIds)
                    {
                        aspect.Id = Guid.NewGuid();
                        aspect.AspectSurface.Id = aspect.Id;
                        aspect.AspectSurface.BrushId = Guid.NewGuid();
                        aspect.AspectSurface.PenId = Guid.NewGuid();

                        aspect.AspectLine.Id = aspect.Id;
                        aspect.AspectLine.PenId = Guid.NewGuid();

                        aspect.AspectPoint.Id = aspect.Id;

                        // A one-element collection is built for each variable. The loop goes on
                        // even after violations have been merged, but any violation blocks the
                        // commit at the end.
                        businessResultLocal = aspectDalService.AddAspects(new AspectCollection { aspect }, connectLocal);

                        businessResult.Merge(businessResultLocal);

                        // The link row is written only after its aspect has been added. A
                        // SqlException thrown here leaves the loop and is handled by the catch
                        // below.
                        AddVariableAspect(variableId, aspect.Id, connectLocal);
                    }

                    // This check also covers violations already present in a BusinessResult passed
                    // in by the caller. Such violations prevent any commit, even if every insert
                    // succeeded.
                    if (!businessResult.HasViolations())
                        transaction.Complete();
                }
                catch (SqlException ex)
                {
                    // Complete is never reached on this path, so disposing the scope rolls back
                    // the aspects and links added before the failure. Exceptions other than
                    // SqlException propagate.
                    new SqlDataExceptionHandler<object>().Analyze(ex, businessResult);
                }
                finally
                {
                    // Runs on both success and failure, pairing with GetConnectLocal above.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }
        }

        /// <summary>
        /// Add the variable aspect
        /// </summary>
        /// <param name="variableId">The variable id.</param>
        /// <param name="aspectId">The aspect id.</param>
        /// <param name="connectLocal">The connect local.</param>
        private void AddVariableAspect(Guid variableId, Guid aspectId, Connect connectLocal)
        {
            // Inserts one link using the domain from CreateDomainIdParameter, with no sync context
            // applied, unlike the insert in AddVariableAspects. Exceptions propagate to
            // InitializeVariableAspects.
            string addQuery = @" INSERT INTO PV.LegendVariable_DefaultAspect (LegendVariableId,AspectId,DomainId)
                                            VALUES (@VariableId, @AspectId, @DomainId);";
            using (SqlCommand command = connectLocal.CreateSqlCommand(addQuery))
            {
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@VariableId", variableId));
                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", aspectId));
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Loads the variable ids to initialize.
        /// </summary>
        /// <param name="connectLocal">The connect local.</param>
        /// <returns></returns>
        private List<Guid> LoadVariableIdsToInitialize(Connect connectLocal)
        {
            // The query never reads PV.LegendVariable_DefaultAspect, so variables that already
            // have a default aspect are returned as well.
            var variableIds = new List<Guid>();

            // Only legend variables of the Lanlavik domain are taken. The theme object-kind
            // variable is excluded, so it never receives a default aspect here.
            string queryText = @"  SELECT PV.LegendVariable.VariableId 
                                FROM PV.LegendVariable
                                INNER JOIN PV.Variable ON PV.Variable.Id = PV.LegendVariable.VariableId AND PV.Variable.Code <> 'VAR_OBJECTKIND_THEME' 
                                WHERE PV.LegendVariable.DomainId = @LanlavikDomainId ;";

            using (var command = connectLocal.CreateSqlCommand(queryText))
            {
                command.Parameters.Clear();

                // The selection is made with the Lanlavik domain parameter, while
                // AddVariableAspect writes links with CreateDomainIdParameter.
                command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The query has no ORDER BY, so the order of the ids depends on the
                        // database.
                        variableIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "VariableId"));
                    }
                }
            }

            return variableIds;
        }

        /// <summary>
        /// Adds the variable aspects.
        /// </summary>
        /// <param name="variableAspects">The variable aspects.</param>
        /// <param name="variableAspectFilter">The variable aspect filter.</param>
        /// <param name="businessResult">The business result.</param>
        public void AddVariableAspects(VariableAspectCollection variableAspects, VariableAspectFilter variableAspectFilter, BusinessResult businessResult)
        {
            variableAspects.CheckNullParameter("variableApects");
            // variableAspectFilter is read here without a null check, so a null filter throws
            // before anything else runs.
            SyncSqlQueryService.CheckSyncNullParameter(variableAspectFilter.FilterInfoLevels == FilterInfoLevels.SyncLevel);
            if (businessResult == null)
                businessResult = new BusinessResult();

            // RequiresNew always opens a separate transaction, and a new Connect is opened below,
            // so this work never joins a caller's transaction or connection.
            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    connect.Open();
                    // This is the same link insert as in AddVariableAspect, but each command also
                    // gets the sync context before it runs.
                    string insertQuery = @"INSERT INTO PV.LegendVariable_DefaultAspect
                                                    (
                                                        LegendVariableId, 
                                                        AspectId,
                                                        DomainId
                                                    )
                                                    VALUES
                                                    (
                                                        @Id,
                                                        @AspectId,
                                                        @DomainId
                                                    );";

                    AspectDalService aspectDalService = new AspectDalService();
                    BusinessResult businessResultLocal;

                    foreach (var variableAspect in variableAspects)
                    {
                        try
                        {
                            #region Aspect

                            // A missing aspect is replaced by a random line aspect with a new id.
                            // Because this writes into the caller's item, the caller can later
                            // read the generated aspect.
                            if (variableAspect.Aspect == null)
                                variableAspect.Aspect = AspectRule.GetRandomAspect(Guid.NewGuid(), GeometryType.Line);
                            // The aspect is added on the same connection and transaction before
                            // its link, and its violations are merged into the shared result.
                            businessResultLocal = aspectDalService.AddAspects(new AspectCollection { variableAspect.Aspect }, connect);
                            businessResult.Merge(businessResultLocal);
                            #endregion Aspect

                            // A new command is created for each item, so clearing its parameters
                            // is a no-op safeguard before the three parameters are added.
                            using (SqlCommand command = connect.CreateSqlCommand(insertQuery))
                            {
                                command.Parameters.Clear();
                                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", variableAspect.VariableId));
                                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", variableAspect.Aspect.Id));
                                // The sync context is attached after the parameters are set and
                                // before execution.
                                SyncSqlQueryService.UseContextInQuery(SyncConcept, command);
                                command.ExecuteNonQuery();
                            }
                        }
                        catch (SqlException ex)
                        {
                            new SqlDataExceptionHandler<VariableAspect>().Analyze(ex, businessResult);
                            // The break skips the remaining items. Whether the rows already
                            // written commit depends on HasViolations after the handler has
                            // analysed the exception.
                            break;
                        }
                    }

                    if (!businessResult.HasViolations())
                        transaction.Complete();
                }
            }
        }

        /// <summary>
        /// Updates the variable aspects.
        /// </summary>
        /// <param name="variableAspects">The variable aspects.</param>
        /// <param name="variableAspectFilter">The variable aspect filter.</param>
        /// <param name="businessResult">The business result.</param>
        public void UpdateVariableAspects(VariableAspectCollection variableAspects, VariableAspectFilter variableAspectFilter, BusinessResult businessResult)
        {
            // As in AddVariableAspects, the filter is dereferenced on the next line without a null
            // check.
            variableAspects.CheckNullParameter("variableAspects");
            SyncSqlQueryService.CheckSyncNullParameter(variableAspectFilter.FilterInfoLevels == FilterInfoLevels.SyncLevel);
            if (businessResult == null)
                businessResult = new BusinessResult();

            using (var transaction = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (var connect = new Connect())
                {
                    connect.Open();

                    foreach (var variableAspect in variableAspects)
                    {
                        try
                        {
                            // The link row is locked by its two-column key, LegendVariableId plus
                            // AspectId, both given as strings. Each item therefore needs a
                            // non-null Aspect. Violations from the lock are not checked before the
                            // update runs, but they still block the commit.
                            SyncSqlQueryService.LockRecordWithSyncContext(SyncConcept, "PV.LegendVariable_DefaultAspect",
                                                                              new List<TableKeyColumn>
                                                                                  {
                                                                                      new TableKeyColumn
                                                                                          {
                                                                                              Name = "LegendVariableId",
                                                                                              Value = variableAspect.VariableId.ToString()
                                                                                          },
                                                                                      new TableKeyColumn
                                                                                          {
                                                                                              Name = "AspectId",
                                                                                              Value = variableAspect.Aspect.Id.ToString()
                                                                                          }
                                                                                  }, connect, businessResult);

                            // Unlike the add path, this AspectDalService is built with the sync
                            // concept. Only the aspect row is updated; the link row is locked but
                            // not rewritten.
                            var aspectDalService = new AspectDalService(SyncConcept);
                            aspectDalService.UpdateAspects(false, new AspectCollection { variableAspect.Aspect }, connect, businessResult);
                        }
                        catch (SqlException ex)
                        {
                            new SqlDataExceptionHandler<VariableAspect>().Analyze(ex, businessResult);
                            break;
                        }
                    }

                    if (!businessResult.HasViolations())
                        transaction.Complete();
                }
            }
        }

        /// <summary>
        /// Returns the VariableAspects with the FilterInfoLevels
        /// </summary>
        /// <returns></returns>
        public VariableAspectCollection LoadVariableAspects(VariableAspectFilter variableAspectFilter, Connect connect, BusinessResult businessResult)
        {
            variableAspectFilter.CheckNullParameter("variableAspectFilter");
            SyncSqlQueryService.CheckSyncNullParameter(variableAspectFilter.FilterInfoLevels == FilterInfoLevels.SyncLevel);
            // This stays null when a SqlException occurs, which is how a failure is told apart
            // from an empty result.
            VariableAspectCollection variableAspects = null;
            VariableAspect variableAspect = null;
            Connect connectLocal;
            SqlDataReader reader = null;
            if (businessResult == null)
                businessResult = new BusinessResult();

            connectLocal = DalHelper.GetConnectLocal(connect);

            // The sync action is read before the query runs and later decides whether rows carry
            // an aspect id.
            SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
            // The @SELECT, @FROM and @WHERE markers are not plain SQL keywords. The text is passed
            // through SqlQueryService.CompleteQuery before it is executed.
            string queryText = @"@SELECT PV.LegendVariable_DefaultAspect.LegendVariableId as VariableId,
                                                    PV.LegendVariable_DefaultAspect.AspectId as AspectId
                                             @FROM PV.LegendVariable_DefaultAspect";
            // At sync level the domain filter and its parameter are both left out, so links from
            // every domain are read. The two conditions must stay in step.
            if (variableAspectFilter.FilterInfoLevels != FilterInfoLevels.SyncLevel)
                queryText += " @WHERE PV.LegendVariable_DefaultAspect.DomainId = @DomainId";

            try
            {
                using (SqlCommand command = connectLocal.CreateSqlCommand(queryText))
                {
                    command.Parameters.Clear();

                    if (variableAspectFilter.FilterInfoLevels != FilterInfoLevels.SyncLevel)
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    SqlQueryService.CompleteQuery(command, "PV.LegendVariable_DefaultAspect", "AspectId");

                    // When CompleteQuery has produced single-key change-tracking text on AspectId,
                    // it is widened to the link table's two key columns. For example, "CT.AspectId
                    // as CHANGE_ID" becomes CHANGE_AspectID plus CHANGE_VariableID. Without the
                    // matching change to the join, one aspect shared by two variables would match
                    // each change row twice.
                    if (command.CommandText.Contains("CT.AspectId as CHANGE_ID"))
                    {
                        command.CommandText = command.CommandText.Replace("CT.AspectId as CHANGE_ID", "CT.AspectId as CHANGE_AspectID , CT.LegendVariableId as CHANGE_VariableID ");
                    }
                    if (command.CommandText.Contains("CT.AspectId = PV.LegendVariable_DefaultAspect.AspectId"))
                    {
                        command.CommandText = command.CommandText.Replace("CT.AspectId = PV.LegendVariable_DefaultAspect.AspectId", "CT.AspectId = PV.LegendVariable_DefaultAspect.AspectId AND CT.LegendVariableId = PV.LegendVariable_DefaultAspect.LegendVariableId ");
                    }

                    using (reader = command.ExecuteReader())
                    {
                        // The collection is created only once the reader is open, so no matching
                        // rows yields an empty collection rather than null.
                        variableAspects = new VariableAspectCollection();

                        while (reader.Read())
                        {
                            variableAspect = new VariableAspect();
                            variableAspect.VariableId = SqlQueryService.GetGuidFromDataReader(reader, "VariableId");

                            // For a Delete sync action, items carry only VariableId and their
                            // Aspect stays null. LoadFullAspects then skips them.
                            if (syncAction != SyncAction.Delete)
                            {
                                variableAspect.Aspect = new Aspect();
                                variableAspect.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                            }
                            variableAspects.Add(variableAspect);
                        }
                    }

                    // At sync level SyncFilter is dereferenced and must be set. Full aspects are
                    // loaded only when LoadAspect asks for them.
                    if (variableAspectFilter.FilterInfoLevels == FilterInfoLevels.SyncLevel
                        && variableAspectFilter.SyncFilter.LoadAspect)
                    {
                        //Load all aspect info if needed
                        LoadFullAspects(variableAspects, connect, businessResult);
                    }
                }

                // The finally block still disposes the local connection after this return.
                return variableAspects;
            }
            catch (SqlException ex)
            {
                new SqlDataExceptionHandler<VariableAspect>().Analyze(ex, businessResult);
                return null;
            }
            finally
            {
                DalHelper.DisposeConnectLocal(connectLocal, connect);
            }
        }


        /// <summary>
        /// Load all aspect info if needed
        /// </summary>
        /// <param name="variableAspects"></param>
        /// <param name="connect"></param>
        /// <param name="businessResult"></param>
        private void LoadFullAspects(VariableAspectCollection variableAspects, Connect connect, BusinessResult businessResult)
        {
            // Nothing is loaded for a null or empty collection, so it is returned unchanged.
            if (variableAspects == null || !variableAspects.Any())
                return;

            //Récupération de tous les ids des Aspect utilisés dans la liste des variablesAspects
            List<Guid> aspectIds = variableAspects
                .Where(item => item.Aspect != null
                    && item.Aspect.Id != Guid.Empty)
                .Select(item => item.Aspect.Id).ToList();

            //Si la liste des Aspects utilisés est vide --> sort de la méthode
            if (aspectIds == null || !aspectIds.Any())
                return;

            //Instanciation du context de résultat
            BusinessResult businessResultLocal = new BusinessResult();

            //Chargement des Aspects depuis la base de données
            var loadedAspects = new AspectDalService().LoadAspects(connect, aspectIds, businessResultLocal);
            // Violations from the load reach the caller's result, but the local result alone
            // decides whether to stop. Any violation from the load leaves every item with its
            // id-only aspect.
            businessResult.Merge(businessResultLocal);

            //Si pas de Aspects résultant --> sort de la méthode
            if (businessResultLocal.HasViolations() || loadedAspects == null || !loadedAspects.Any())
                return;

            // Each item whose id matches a loaded aspect gets the loaded instance in place of its
            // placeholder. Items without a match keep the placeholder. If two variables share one
            // aspect id, the id appears twice in aspectIds, and both items receive the same loaded
            // object.
            foreach (VariableAspect item in variableAspects)
            {
                if (item.Aspect != null && !item.Aspect.Id.IsNullOrEmpty())
                {
                    //Récupération de l'aspect correspondant à l'id de aspect
                    Aspect correspondingExtremity = loadedAspects.FirstOrDefault(asp => asp.Id == item.Aspect.Id);

                    //Si l'aspect n'est pas null on l'assigne à l'objet parent
                    if (correspondingExtremity != null)
                        item.Aspect = correspondingExtremity;
                }   
            }
        }
    }
}
