/*
 * Reads and writes object business kinds in the ObjectBusinessKind table and their links to sheet
 * business kinds in ObjectBusKind_SheetBusKind. Every SQL statement written here filters or stamps
 * rows with the current domain id. Loading maps each row to an ObjectBusinessKind whose Aspect is
 * an id-only stub; the sync load then swaps in full aspects through LoadAspects. Adding saves
 * aspects first, inserts the rows with a null exclusion cause, then sets every cause in one
 * batched UPDATE. Updating falls back to adding when no row matched. Deleting hides kinds still in
 * use and removes the others, together with their sheet links and aspects. The instance write
 * methods pass SyncConcept to the sync helpers; the static delete path does not.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Transactions;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using Lanlavik.PV.Core.Map.Representation;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
    /// <summary>
    /// Declares no state besides SyncConcept. The static methods (LoadNoSync,
    /// GetAddedOrUpdatedSync, LoadAspects, DeleteObjectBusinessKinds and its helpers) cannot reach
    /// it, so they are called without an instance.
    /// </summary>
    public class ObjectBusinessKindDalService : Lanlavik.ServiceModel.ServiceBase
    {
        /// <summary>
        /// The sync concept.
        /// </summary>
        public Lanlavik.PV.Common.Sync.SyncConcept SyncConcept
        {
            // Left null by the parameterless constructor. The instance write methods hand it
            // unchanged to SyncSqlQueryService, and UpdateObjectBusinessKinds also passes it to
            // AspectDalService.
            get;
            set;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ObjectBusinessKindDalService() : base()
        {
        }

        /// <summary>
        /// Sets the sync concept used by the write methods. Like the other overload, it runs the
        /// parameterless base constructor.
        /// </summary>
        public ObjectBusinessKindDalService(SyncConcept syncConcept)
        {
            SyncConcept = syncConcept;
        }

        /// <summary>
        /// Charge le ou les Types d'objet métier à partir du critère de filtre passé en paramètre.
        /// </summary>
        /// <param name="filter">Filtre utilisé pour le chargement des type d'objet métier.</param>
        /// <param name="resolveResource">Permet au chargement des Types d'objet métier de résoudre les libellés de traduction associés aux types d'objet métier.</param>
        /// <param name="connect">Connexion à utiliser (optionnel).</param>
        /// <returns>La liste des types d'objet métier correspondant au filtre passé en paramètre.</returns>
        public static List<ObjectBusinessKind> LoadNoSync(
            ObjectBusinessKindFilter filter,
            bool resolveResource,
            ConnectBase connect, BusinessResult br)
        {
            // Parameters are gathered first because the command only exists once the session below
            // is opened; the loop further down attaches each one.
            List<SqlParameter> parameters = new List<SqlParameter>();

            // With resolveResource, the Name column is the expression that
            // SqlQueryService.GetResourceString builds from ResourceId, and the stored Name is
            // selected again as ObjectBusinessKindUserName for the fallback below. Without it,
            // both columns carry the stored Name. The domain condition is always present, so extra
            // conditions are appended with AND.
            string query = @"
SELECT 
    PV.ObjectBusinessKind.Id, 
    PV.ObjectBusinessKind.AspectId,
    PV.ObjectBusinessKind.ObjectKindId,
    PV.ObjectBusinessKind.ResourceId,
    " + (resolveResource ? SqlQueryService.GetResourceString("PV.ObjectBusinessKind.ResourceId", "Name", true) : "PV.ObjectBusinessKind.Name") +
@",
    PV.ObjectBusinessKind.MapObjectKindId,
    PV.ObjectBusinessKind.OpenModalAfterCreated,
    PV.ObjectBusinessKind.Visible,
    PV.ObjectBusinessKind.Icon,
    PV.ObjectBusinessKind.IsDefault,
    PV.ObjectBusinessKind.IsSystem,
    PV.ObjectBusinessKind.Name as ObjectBusinessKindUserName,
    PV.ObjectBusinessKind.ParentObjectBusinessKindId,
    PV.ObjectBusinessKind.AssociatedExclusionCauseId
FROM PV.ObjectBusinessKind
WHERE PV.ObjectBusinessKind.DomainId = @DomainId";

            parameters.Add(SqlQueryService.CreateDomainIdParameter());

            // A null Ids set means no id restriction, and every kind of the domain is read. A
            // non-null but empty set still adds the IN clause; its subquery then yields no ids, so
            // the result is an empty list.
            if (filter.Ids != null)
            {
                query += @"
    AND PV.ObjectBusinessKind.Id IN (SELECT Id FROM @Ids)";
                // The ids travel as one table parameter, so the query text is the same whatever
                // the number of ids.
                parameters.Add(SqlQueryService.CreateGuidTableParameter("Ids", filter.Ids));
            }

            //Instanciation de la liste des résultats à retourner
            List<ObjectBusinessKind> objectBusinessKinds = new List<ObjectBusinessKind>();

            // The session wraps the command and the reader. It is marked complete only when br
            // still reports success after every row has been read.
            using (DataAccessSession<SqlDataExceptionHandler<ObjectBusinessKind>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<ObjectBusinessKind>>(connect, br))
            {
                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    foreach (SqlParameter parameter in parameters)
                    {
                        cmd.Parameters.Add(parameter);
                    }

                    using (DataAccessReaderResult result = cmd.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            // Each row becomes a new ObjectBusinessKind whose Aspect is a stub
                            // holding only AspectId; a NULL AspectId gives Guid.Empty. Callers
                            // that need full aspects use LoadAspects, as GetAddedOrUpdatedSync
                            // does.
                            ObjectBusinessKind objectBusinessKind = new ObjectBusinessKind();
                            objectBusinessKind.Aspect = new Lanlavik.PV.Common.Map.Representation.Aspect();
                            objectBusinessKind.Aspect.Id = result.GetValue("AspectId", System.Guid.Empty);
                            // MapObjectKindId and ObjectKindId are cast straight from int to their
                            // enums. A stored number with no matching member still yields that
                            // numeric enum value, with no error.
                            objectBusinessKind.GeometryType = (Lanlavik.IC.Core.Geometries.GeometryType)result.GetValue<int>("MapObjectKindId");
                            objectBusinessKind.Icon = result.GetValue<string>("Icon");
                            objectBusinessKind.Id = result.GetValue<System.Guid>("Id");
                            // Flags are stored as shorts. IsDefault and OpenModalAfterCreated
                            // treat any non-zero value as true, while Visible below is true only
                            // for exactly 1. A stored 2 therefore reads as default but not
                            // visible.
                            objectBusinessKind.IsDefault = result.GetValue<short>("IsDefault") != 0;
                            // IsSystem keeps its raw short value; UpdateObjectBusinessKinds checks
                            // it against 0 to choose between the full and the restricted update.
                            objectBusinessKind.IsSystem = result.GetValue<short>("IsSystem");
                            objectBusinessKind.ObjectKind = (Lanlavik.PV.Common.Map.ObjectKind)result.GetValue<int>("ObjectKindId");
                            objectBusinessKind.OpenModalAfterCreated = result.GetValue<short>("OpenModalAfterCreated") != 0;
                            objectBusinessKind.ResourceId = result.GetValue<string>("ResourceId");
                            objectBusinessKind.Name = result.GetValue<string>("Name");

                            // When a translation was requested but produced null or empty text,
                            // the stored user name is used instead, so an untranslated kind still
                            // gets a name.
                            if (resolveResource && ((IEnumerable<char>)(objectBusinessKind.Name)).IsNullOrEmpty())
                            {
                                objectBusinessKind.Name = result.GetValue<string>("ObjectBusinessKindUserName");
                            }

                            objectBusinessKind.Visible = result.GetValue<short>("Visible") == 1;
                            // The parent and exclusion cause columns may be NULL and map to null
                            // Guid? values, not to Guid.Empty.
                            objectBusinessKind.ParentObjectBusinessKindId = result.GetNullableValue<Guid>("ParentObjectBusinessKindId");
                            objectBusinessKind.AssociatedExclusionCauseId = result.GetNullableValue<Guid>("AssociatedExclusionCauseId");
                            objectBusinessKinds.Add(objectBusinessKind);
                        }
                    }

                    if (br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return objectBusinessKinds;
        }

        /// <summary>
        /// Reads every kind of the current domain with its stored, untranslated Name and no id
        /// filter. It then replaces the aspect stubs with full aspects through LoadAspects, before
        /// the session completes.
        /// </summary>
        public static List<ObjectBusinessKind> GetAddedOrUpdatedSync(ConnectBase connect, BusinessResult br)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            string query = @"
@SELECT 
    PV.ObjectBusinessKind.Id, 
    PV.ObjectBusinessKind.AspectId,
    PV.ObjectBusinessKind.ObjectKindId,
    PV.ObjectBusinessKind.ResourceId,
    PV.ObjectBusinessKind.Name,
    PV.ObjectBusinessKind.MapObjectKindId,
    PV.ObjectBusinessKind.OpenModalAfterCreated,
    PV.ObjectBusinessKind.Visible,
    PV.ObjectBusinessKind.Icon,
    PV.ObjectBusinessKind.IsDefault,
    PV.ObjectBusinessKind.IsSystem,
    PV.ObjectBusinessKind.ParentObjectBusinessKindId,
    PV.ObjectBusinessKind.AssociatedExclusionCauseId
@FROM PV.ObjectBusinessKind
@WHERE PV.ObjectBusinessKind.DomainId = @DomainId";

            parameters.Add(SqlQueryService.CreateDomainIdParameter());

            //Instanciation de la liste des résultats à retourner
            List<ObjectBusinessKind> objectBusinessKinds = new List<ObjectBusinessKind>();

            using (DataAccessSession<SqlDataExceptionHandler<ObjectBusinessKind>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<ObjectBusinessKind>>(connect, br))
            {
                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    foreach (SqlParameter parameter in parameters)
                    {
                        cmd.Parameters.Add(parameter);
                    }

                    // The command already holds the domain parameter. It goes to
                    // SqlQueryService.CompleteQuery with the table name and its Id key column
                    // before it runs, so any change made there applies to the reader below.
                    SqlQueryService.CompleteQuery(cmd, "PV.ObjectBusinessKind", "Id", null);
                    using (DataAccessReaderResult result = cmd.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            ObjectBusinessKind objectBusinessKind = new ObjectBusinessKind();
                            objectBusinessKind.Aspect = new Lanlavik.PV.Common.Map.Representation.Aspect();
                            objectBusinessKind.Aspect.Id = result.GetValue("AspectId", System.Guid.Empty);
                            objectBusinessKind.GeometryType = (Lanlavik.IC.Core.Geometries.GeometryType)result.GetValue<int>("MapObjectKindId");
                            objectBusinessKind.Icon = result.GetValue<string>("Icon");
                            objectBusinessKind.Id = result.GetValue<System.Guid>("Id");
                            objectBusinessKind.IsDefault = result.GetValue<short>("IsDefault") != 0;
                            objectBusinessKind.IsSystem = result.GetValue<short>("IsSystem");
                            objectBusinessKind.ObjectKind = (Lanlavik.PV.Common.Map.ObjectKind)result.GetValue<int>("ObjectKindId");
                            objectBusinessKind.OpenModalAfterCreated = result.GetValue<short>("OpenModalAfterCreated") != 0;
                            objectBusinessKind.ResourceId = result.GetValue<string>("ResourceId");
                            objectBusinessKind.Name = result.GetValue<string>("Name");
                            objectBusinessKind.Visible = result.GetValue<short>("Visible") == 1;
                            objectBusinessKind.ParentObjectBusinessKindId = result.GetNullableValue<Guid>("ParentObjectBusinessKindId");
                            objectBusinessKind.AssociatedExclusionCauseId = result.GetNullableValue<Guid>("AssociatedExclusionCauseId");
                            objectBusinessKinds.Add(objectBusinessKind);
                        }
                    }
                }

                // Runs in the same session and on its connection, after the reader is closed. Any
                // failure it records in br prevents the Complete call below.
                LoadAspects(objectBusinessKinds, dataAccessSession.Connection as Connect, br);

                if (br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }

            return objectBusinessKinds;
        }

        #region Spécifique Synchro
        /// <summary>
        /// Collects the kinds' non-empty aspect ids, loads those aspects in one AspectDalService
        /// call and swaps each stub for the loaded Aspect. It returns without a query when no kind
        /// has an aspect id, for example on an empty list or when every AspectId was NULL.
        /// </summary>
        public static void LoadAspects(IList<ObjectBusinessKind> obks, Connect connect, BusinessResult br)
        {
            List<Guid> aspectIds = obks.Where(item => item?.Aspect?.Id != Guid.Empty).Select(item => item.Aspect.Id).ToList();
            if (aspectIds.Count == 0)
            {
                return;
            }

            // The loaded aspects are keyed by Id for lookup, and ToDictionary throws if the
            // returned list holds the same id twice. The id list sent is not deduplicated, so
            // kinds sharing an aspect send that id more than once.
            Dictionary<Guid, PV.Common.Map.Representation.Aspect> aspectsTemp = new AspectDalService().LoadAspects(connect, aspectIds, br).ToDictionary(item => item.Id);
            foreach (ObjectBusinessKind item in obks)
            {
                PV.Common.Map.Representation.Aspect aspect;
                // Kinds whose aspect id was not returned, including those with Guid.Empty, keep
                // their stub. Kinds sharing an aspect id end up pointing to the same Aspect
                // instance, so a change made through one is seen by all of them.
                if (aspectsTemp.TryGetValue(item.Aspect.Id, out aspect))
                {
                    item.Aspect = aspect;
                }
            }
        }
        #endregion

        #region Standard (@FORMS@)
        /// <summary>
        /// Ajoute la liste des types d'objet métier passée en paramètre à la table ObjectBusinessKind
        /// </summary>
        /// <param name="objectBusinessKinds">liste des types d'objet métier à ajouter.</param>
        /// <param name="objectBusinessKindFilter">Filtre contenant les paramètres d'ajout des types d'objet métier.</param>
        /// <param name="conn">Connexion à utiliser (optionnel).</param>
        /// <param name="businessResult">Résultat trace de la règle métier. (obligatoire)</param>
        public void AddObjectBusinessKinds(IList<ObjectBusinessKind> objectBusinessKinds, ObjectBusinessKindFilter objectBusinessKindFilter, ConnectBase conn, BusinessResult businessResult)
        {
            // The list must not be null; null entries inside it are skipped in every step below.
            ParameterHelper.CheckNullParameter(objectBusinessKinds, nameof(objectBusinessKinds));
            // Whether the filter asks for the OnlyForSS_SSPV level is passed to
            // SyncSqlQueryService.CheckSyncNullParameter before anything is written.
            SyncSqlQueryService.CheckSyncNullParameter(objectBusinessKindFilter.FilterInfoLevels == FilterInfoLevels.OnlyForSS_SSPV);

            // A null result is replaced by a local one, so the merges and the final violation
            // check always have a target. The caller then cannot read what was recorded.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            using (DataAccessSession<SqlDataExceptionHandler<ObjectBusinessKind>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<ObjectBusinessKind>>(conn, businessResult))
            {
                // Aspects are written before the kind rows, on the same session connection. Only
                // entries with an aspect and a non-empty aspect id are included. The result is
                // merged into businessResult, so its violations count in the final HasViolations
                // check.
                businessResult.Merge(new AspectDalService().AddAspects(objectBusinessKinds.Where(item => item != null).Where(item => item.Aspect != null && item.Aspect.Id != Guid.Empty).Select(item => item.Aspect).ToList(), dataAccessSession.Connection));

                // AssociatedExclusionCauseId is always inserted as null here and set afterwards by
                // UpdateAssociatedExclusionCause. That call must follow the inserts, because its
                // join only matches rows that already exist.
                string sqlQueryIns = @"
INSERT INTO PV.ObjectBusinessKind (
Id, AspectId, DomainId, ObjectKindId, ResourceId,
MapObjectKindId, OpenModalAfterCreated, ParentObjectBusinessKindId, Visible, Icon,
IsDefault, IsSystem, Name, AssociatedExclusionCauseId)
VALUES (
@Id, @AspectId, @DomainId, @ObjectKindId, @ResourceId,
@MapObjectKindId, @OpenModalAfterCreated, @ParentObjectBusinessKindId, @Visible, @Icon,
@IsDefault, @IsSystem, @Name, null);";

                using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(sqlQueryIns))
                {
                    // The context text is added to the command once, before the loop. The context
                    // parameter is added for each row, because the Clear call below drops every
                    // parameter.
                    SyncSqlQueryService.AddContextQuery(cmd);

                    foreach (ObjectBusinessKind objectKind in objectBusinessKinds)
                    {
                        if (objectKind != null)
                        {
                            // One command is reused for every kind, so its parameters are cleared
                            // and rebuilt each time. Without Clear, the second row would add
                            // duplicate parameter names.
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", objectKind.Id));
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", objectKind.Aspect.Id));
                            // ObjectKindId is the enum's string value from EnumHelperPV, parsed as
                            // an invariant-culture integer. A string value that is not numeric
                            // makes Convert.ToInt32 throw FormatException.
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ObjectKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(objectKind.ObjectKind), CultureInfo.InvariantCulture)));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@ResourceId", objectKind.ResourceId, false));
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@MapObjectKindId", Convert.ToInt32(objectKind.GeometryType)));
                            // Booleans are written as 1 or 0, matching how LoadNoSync reads them
                            // back. A true Visible becomes 1, the only value it reads as visible.
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@OpenModalAfterCreated", (short)(objectKind.OpenModalAfterCreated ? 1 : 0)));
                            cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ParentObjectBusinessKindId", objectKind.ParentObjectBusinessKindId));
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@Visible", (short)(objectKind.Visible ? 1 : 0)));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Icon", objectKind.Icon, false));
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsDefault", (short)(objectKind.IsDefault ? 1 : 0)));
                            // IsSystem is written as its raw short, so a system kind inserted here
                            // keeps whatever non-zero value it carried.
                            cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsSystem", objectKind.IsSystem));
                            cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", objectKind.Name, false));
                            SyncSqlQueryService.AddContextParameter(this.SyncConcept, cmd);
                            // Each kind is inserted in its own round trip.
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                // Every non-null kind is sent as an (Id, AssociatedExclusionCauseId) pair,
                // including kinds with a null cause, which simply rewrite the inserted null with
                // null.
                this.UpdateAssociatedExclusionCause(dataAccessSession.Connection as Connect, businessResult, objectBusinessKinds.Where(item => item != null).Select(item => Tuple.Create(item.Id, item.AssociatedExclusionCauseId)).ToList());

                // The session commits only when the aspect save, the inserts and the exclusion
                // cause update have left no violation in businessResult.
                if (!businessResult.HasViolations())
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <remarks>Afin de factoriser cette requête avec celles utilisées par la synchro, on la décompose en deux requêtes (<see cref="AddObjectBusinessKinds"/> et <see cref="UpdateObjectBusinessKinds"/>)</remarks>
        private void UpdateAssociatedExclusionCause(Connect connect, BusinessResult br, IList<Tuple<Guid, Guid?>> associations)
        {
            // An empty list returns before any session or command is created.
            if (associations.Count == 0)
            {
                return;
            }

            // The UPDATE joins the table parameter on Value1, the kind id, and copies Value2, the
            // cause id, so the tuples must stay ordered as (kind id, cause id). Ids that are
            // missing or belong to another domain match nothing and raise no error.
            string query = @"
UPDATE OBK
SET AssociatedExclusionCauseId = A.Value2
FROM PV.ObjectBusinessKind OBK
   INNER JOIN @Associations A ON OBK.Id = A.Value1
WHERE OBK.DomainId = @DomainId
";
            // The nested session uses the caller's connection and br. It completes only if br
            // still reports success after the update.
            using (DataAccessSession<SqlDataExceptionHandler<ObjectBusinessKind>> ds = new DataAccessSession<SqlDataExceptionHandler<ObjectBusinessKind>>(connect, br))
            {
                using (DataAccessCommand cmd = ds.CreateSqlCommand(query))
                {
                    // The sync context from the instance SyncConcept is applied before the
                    // parameters are added.
                    SyncSqlQueryService.UseContextInQuery(this.SyncConcept, cmd);
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateNListParameter("@Associations", associations));
                    cmd.ExecuteNonQuery();

                    if (br.IsSuccess)
                    {
                        ds.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Met à jour la liste des types d'objet métier passée en paramètre dans la table ObjectBusinessKind.
        /// </summary>
        /// <param name="objectBusinessKinds">liste des types d'objet métier à mettre à jour.</param>
        /// <param name="objectBusinessKindFilter">Filtre contenant les paramètres de mise à jour des types d'objet métier.</param>
        /// <param name="businessResult">Result (erreur trace ...)</param>
        public void UpdateObjectBusinessKinds(ObjectBusinessKindCollection objectBusinessKinds, ObjectBusinessKindFilter objectBusinessKindFilter, BusinessResult businessResult)
        {
            // Both the collection and the filter must be non-null. The filter is also read for the
            // level check on the next line.
            ParameterHelper.CheckNullParameter(objectBusinessKinds, nameof(objectBusinessKinds));
            ParameterHelper.CheckNullParameter(objectBusinessKindFilter, nameof(objectBusinessKindFilter));
            SyncSqlQueryService.CheckSyncNullParameter(objectBusinessKindFilter.FilterInfoLevels == FilterInfoLevels.OnlyForSS_SSPV);

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // RequiresNew gives these writes their own transaction, separate from any ambient one.
            // The connection is created and opened inside it, and nothing is kept unless Complete
            // is reached at the end.
            using (TransactionScope scopeRequired = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    // This full update is used for kinds whose IsSystem is 0. Both statements
                    // match on id and current domain, so a kind of another domain is never
                    // changed.
                    string sqlQuery = @"  UPDATE PV.ObjectBusinessKind SET
                                                                    PV.ObjectBusinessKind.AspectId = @AspectId,
                                                                    PV.ObjectBusinessKind.ObjectKindId = @ObjectKindId,
                                                                    PV.ObjectBusinessKind.ResourceId = @ResourceId,
                                                                    PV.ObjectBusinessKind.Name = @Name,
                                                                    PV.ObjectBusinessKind.MapObjectKindId = @MapObjectKindId,
                                                                    PV.ObjectBusinessKind.OpenModalAfterCreated = @OpenModalAfterCreated,
                                                                    PV.ObjectBusinessKind.Visible = @Visible,
                                                                    PV.ObjectBusinessKind.IsSystem = @IsSystem,
                                                                    PV.ObjectBusinessKind.Icon = @Icon,
                                                                    PV.ObjectBusinessKind.IsDefault = @IsDefault,
                                                                    PV.ObjectBusinessKind.AssociatedExclusionCauseId = @AssociatedExclusionCauseId
                                                                WHERE PV.ObjectBusinessKind.Id = @ObjectBusinessKindId
                                                                AND PV.ObjectBusinessKind.DomainId = @DomainId;";

                    // For system kinds, only the associated exclusion cause may change; every
                    // other column keeps its stored value.
                    string sqlQueryIsSystem = @"  UPDATE PV.ObjectBusinessKind SET
                                                                    PV.ObjectBusinessKind.AssociatedExclusionCauseId = @AssociatedExclusionCauseId
                                                                WHERE PV.ObjectBusinessKind.Id = @ObjectBusinessKindId
                                                                AND PV.ObjectBusinessKind.DomainId = @DomainId;";

                    // The collection is cast to List<ObjectBusinessKind>, so it must be that type
                    // or derive from it. Otherwise the cast throws InvalidCastException before any
                    // write.
                    foreach (ObjectBusinessKind objectKind in (List<ObjectBusinessKind>)objectBusinessKinds)
                    {
                        if (objectKind != null)
                        {
                            try
                            {
                                // The kind's aspect is updated first, for system and non-system
                                // kinds alike. It runs as a web portal update without translatable
                                // resources, on the same connection and result.
                                AspectDalService aspectDalService = new AspectDalService(SyncConcept);
                                bool isWebPortal = true;
                                bool withTranslatableResources = false;
                                AspectCollection aspects = new AspectCollection();
                                aspects.Add(objectKind.Aspect);
                                aspectDalService.UpdateAspects(isWebPortal, withTranslatableResources, aspects, connect, businessResult);

                                // Any non-zero IsSystem, not only 1, takes the restricted branch.
                                if (objectKind.IsSystem == 0)
                                {
                                    using (SqlCommand cmd = connect.CreateSqlCommand(sqlQuery))
                                    {
                                        cmd.Parameters.Clear();
                                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ObjectBusinessKindId", objectKind.Id));
                                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", objectKind.Aspect.Id));
                                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@ObjectKindId", Convert.ToInt32(EnumHelperPV.StringValueOf(objectKind.ObjectKind), CultureInfo.InvariantCulture)));
                                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@ResourceId", objectKind.ResourceId, false));
                                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@MapObjectKindId", Convert.ToInt32(objectKind.GeometryType)));
                                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@OpenModalAfterCreated", (short)(objectKind.OpenModalAfterCreated ? 1 : 0)));
                                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@Visible", (short)(objectKind.Visible ? 1 : 0)));
                                        // Since this branch only runs when IsSystem is 0, this
                                        // parameter always writes 0, here as a smallint.
                                        cmd.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@IsSystem", objectKind.IsSystem));
                                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Icon", objectKind.Icon, false));
                                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@IsDefault", (short)(objectKind.IsDefault ? 1 : 0)));
                                        cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Name", objectKind.Name, false));
                                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@AssociatedExclusionCauseId", objectKind.AssociatedExclusionCauseId));
                                        SyncSqlQueryService.UseContextInQuery(this.SyncConcept, cmd);

                                        // ExecuteNonQuery returns the number of rows changed.
                                        var result = cmd.ExecuteNonQuery();

                                        // Zero rows means no kind with this id exists in the
                                        // current domain, so the kind is inserted through
                                        // AddObjectBusinessKinds on the same connection and
                                        // result. That path also passes the aspect to AddAspects
                                        // and writes the exclusion cause in its second step. For
                                        // example, an id never saved before updates 0 rows and is
                                        // then inserted with all its columns.
                                        if (result == 0)
                                        {
                                            ObjectBusinessKindCollection objktscoll = new ObjectBusinessKindCollection();
                                            objktscoll.Add(objectKind);
                                            AddObjectBusinessKinds(objktscoll, objectBusinessKindFilter, connect, businessResult);
                                        }
                                    }
                                }
                                else
                                {
                                    using (SqlCommand cmd = connect.CreateSqlCommand(sqlQueryIsSystem))
                                    {
                                        cmd.Parameters.Clear();
                                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                        cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ObjectBusinessKindId", objectKind.Id));
                                        cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@AssociatedExclusionCauseId", objectKind.AssociatedExclusionCauseId));
                                        SyncSqlQueryService.UseContextInQuery(this.SyncConcept, cmd);

                                        var result = cmd.ExecuteNonQuery();

                                        // A system kind missing from the domain is likewise
                                        // inserted in full, not just with its exclusion cause.
                                        if (result == 0)
                                        {
                                            ObjectBusinessKindCollection objktscoll = new ObjectBusinessKindCollection();
                                            objktscoll.Add(objectKind);
                                            AddObjectBusinessKinds(objktscoll, objectBusinessKindFilter, connect, businessResult);
                                        }
                                    }
                                }
                            }
                            catch (SqlException e)
                            {
                                new SqlDataExceptionHandler<ObjectBusinessKind>().Analyze(e, businessResult);
                                break;
                            }
                        }
                    }

                    // Violations recorded by the aspect updates or by the nested adds also prevent
                    // the commit, not only SQL errors.
                    if (!businessResult.HasViolations())
                    {
                        scopeRequired.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Récupère la liste des liens Object Business Kinds - Feuille mtière passés en paramètre à partir du critère de filtre.
        /// </summary>
        /// <param name="objectBusinessKindSheetBusKindFilter">Filtre contenant les paramètres de chargement des liens Object Business Kinds - Feuille métier.</param>
        /// <param name="businessResult">Result (erreur trace ...)</param>
        public ObjectBusinessKindSheetBusKindCollection LoadObjectBusinessKindSheetBusKinds(ObjectBusinessKindSheetBusKindFilter objectBusinessKindSheetBusKindFilter, Connect connect, BusinessResult businessResult)
        {
            // The filter must be non-null. Apart from the level check, it does not narrow the
            // query, which returns every link of the current domain.
            ParameterHelper.CheckNullParameter(objectBusinessKindSheetBusKindFilter, nameof(objectBusinessKindSheetBusKindFilter));
            SyncSqlQueryService.CheckSyncNullParameter(objectBusinessKindSheetBusKindFilter.FilterInfoLevels == FilterInfoLevels.OnlyForSS_SSPV);

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            ObjectBusinessKindSheetBusKindCollection objectBusinessKindSheetBusKind = new ObjectBusinessKindSheetBusKindCollection();
            ObjectBusinessKindSheetBusKind objectBusinessKind;
            // Declared outside the try block so the finally block can release it even when the
            // command fails.
            Connect connectLocal = null;

            string sqlQuery = @"SELECT PV.ObjectBusKind_SheetBusKind.ObjectBusinessKindId
                                                             ,PV.ObjectBusKind_SheetBusKind.SheetBusinessKindId
                                                             ,PV.ObjectBusKind_SheetBusKind.DisplayOrder
                                                        FROM PV.ObjectBusKind_SheetBusKind
                                                        WHERE PV.ObjectBusKind_SheetBusKind.DomainId = @DomainId";

            // DalHelper derives the scope option from the given connection, and GetConnectLocal
            // supplies the connection to use. The scope is completed only after every row has been
            // read with no violation.
            using (TransactionScope scopeRequired = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                try
                {
                    connectLocal = DalHelper.GetConnectLocal(connect);

                    using (SqlCommand cmd = connectLocal.CreateSqlCommand(sqlQuery))
                    {
                        cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                        using (SqlDataReader result = cmd.ExecuteReader())
                        {
                            while (result.Read())
                            {
                                objectBusinessKind = new ObjectBusinessKindSheetBusKind();
                                // Each row yields one link holding the kind id, the sheet business
                                // kind id and its DisplayOrder. The query has no ORDER BY, so rows
                                // come in whatever order SQL Server returns them.
                                objectBusinessKind.ObjectBusinessKindId = SqlQueryService.GetGuidFromDataReader(result, "ObjectBusinessKindId");
                                objectBusinessKind.SheetBusinessKindId = SqlQueryService.GetGuidFromDataReader(result, "SheetBusinessKindId");
                                objectBusinessKind.DisplayOrder = SqlQueryService.GetIntFromDataReader(result, "DisplayOrder");
                                objectBusinessKindSheetBusKind.Add(objectBusinessKind);
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        scopeRequired.Complete();
                    }
                }
                catch (SqlException e)
                {
                    // On a SQL error the method returns null rather than an empty collection, so
                    // callers must handle both cases. The finally block still runs, and the scope
                    // is disposed without Complete.
                    new SqlDataExceptionHandler<ObjectBusinessKindSheetBusKind>().Analyze(e, businessResult);
                    return null;
                }
                finally
                {
                    // DalHelper.DisposeConnectLocal receives both the local connection and the
                    // caller's, and runs on success and failure alike.
                    DalHelper.DisposeConnectLocal(connectLocal, connect);
                }
            }

            return objectBusinessKindSheetBusKind;
        }

        /// <summary>
        /// Ajoute la liste des lien Object Business Kind - Feuille métier passés en paramètre à la table ObjectBusKind_SheetBusKind
        /// </summary>
        /// <param name="objectBusinessKindSheetBusKinds">Liste des liens Object Business Kind - Feuille métier.</param>
        /// <param name="objectBusinessKindSheetBusKindFilter">Filtre contenant les paramètres d'ajout des liens Object Business Kind - Feuille métier.</param>
        /// <param name="businessResult">Result (erreur trace ...)</param>
        public void AddObjectBusinessKindSheetBusKinds(ObjectBusinessKindSheetBusKindCollection objectBusinessKindSheetBusKinds, ObjectBusinessKindSheetBusKindFilter objectBusinessKindSheetBusKindFilter, BusinessResult businessResult)
        {
            // Inserts each link in one transaction scope with a freshly opened connection, and
            // stops at the first SQL error.
            ParameterHelper.CheckNullParameter(objectBusinessKindSheetBusKinds, nameof(objectBusinessKindSheetBusKinds));
            ParameterHelper.CheckNullParameter(objectBusinessKindSheetBusKindFilter, nameof(objectBusinessKindSheetBusKindFilter));

            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            // RequiresNew makes the inserts independent of any ambient transaction. When a
            // violation is recorded, Complete is skipped and the earlier inserts are rolled back
            // with it.
            using (TransactionScope scopeRequired = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    connect.Open();

                    string sqlQueryIns = @"INSERT INTO PV.ObjectBusKind_SheetBusKind 
                                                                            (ObjectBusinessKindId
                                                                            ,SheetBusinessKindId
                                                                            ,DisplayOrder
                                                                            ,DomainId) 
                                                                           VALUES
                                                                       ( @ObjectBusinessKindId
                                                                        ,@SheetBusinessKindId
                                                                        ,@DisplayOrder
                                                                        ,@DomainId)";

                    // The same cast rule as in UpdateObjectBusinessKinds applies: the collection
                    // must be a List<ObjectBusinessKindSheetBusKind>. Null entries are skipped.
                    foreach (ObjectBusinessKindSheetBusKind objectBusinessKindSheetBusKind in (List<ObjectBusinessKindSheetBusKind>)objectBusinessKindSheetBusKinds)
                    {
                        if (objectBusinessKindSheetBusKind != null)
                        {
                            try
                            {
                                // A new command is created for each link, so the Clear call starts
                                // from an empty parameter list.
                                using (SqlCommand cmd = connect.CreateSqlCommand(sqlQueryIns))
                                {
                                    cmd.Parameters.Clear();
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@SheetBusinessKindId", objectBusinessKindSheetBusKind.SheetBusinessKindId));
                                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ObjectBusinessKindId", objectBusinessKindSheetBusKind.ObjectBusinessKindId));
                                    cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DisplayOrder", objectBusinessKindSheetBusKind.DisplayOrder));
                                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                                    // The instance SyncConcept is applied to each insert after its
                                    // parameters are set.
                                    SyncSqlQueryService.UseContextInQuery(this.SyncConcept, cmd);
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            catch (SqlException e)
                            {
                                // The first SqlException is analysed into businessResult and ends
                                // the loop, so the remaining links are not inserted.
                                new SqlDataExceptionHandler<ObjectBusinessKindSheetBusKind>().Analyze(e, businessResult);
                                break;
                            }
                        }
                    }

                    if (!businessResult.HasViolations())
                    {
                        scopeRequired.Complete();
                    }
                }
            }
        }
        #endregion

        #region Suppression
        /// <summary>
        /// Used kinds are hidden rather than deleted. The rest lose their sheet links, their rows
        /// and their aspects, all in one session that commits only on success.
        /// </summary>
        public static BusinessResult DeleteObjectBusinessKinds(List<Guid> ids, ConnectBase connect = null)
        {
            ParameterHelper.CheckNullParameter(ids, nameof(ids));

            //on retourne directement si aucun id à supprimer n'est passé en paramètres
            BusinessResult businessResult = new BusinessResult();
            // An empty list returns a fresh result without opening a session or touching the
            // database.
            if (ids.Count == 0)
            {
                return businessResult;
            }

            using (DataAccessSession<SqlDataExceptionHandler<ObjectBusinessKind>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<ObjectBusinessKind>>(connect, businessResult))
            {
                //test si des éléments de la liste sont utilisés -> mis à jour de visible
                var resultOBK = new BusinessResult<List<Guid>>();
                // GetUsed returns the subset of ids still in use, and those are removed from ids
                // so they are never deleted. For example, ids {A, B, C} with B in use leaves {A,
                // C} to delete and B to hide.
                resultOBK.Value = ObjectBusinessKindRuleService.GetUsed(ids, dataAccessSession.Connection, resultOBK);
                ids = ids.Except(resultOBK.Value).ToList();
                businessResult.Merge(resultOBK);

                // When the lookup of used ids fails, the method returns without completing the
                // session, so neither the hiding nor any delete is committed. The used violations
                // are reported after the session is completed.
                if (!businessResult.IsSuccess)
                {
                    return businessResult;
                }

                //si la liste contient des éléments mis à jour -> UpdateUsedUnDeletedObjectBusinessKinds
                if (resultOBK.Value.Count > 0)
                {
                    // Used kinds stay in the table with Visible set to 0, which LoadNoSync then
                    // maps as not visible.
                    businessResult.Merge(UpdateUsedUnDeletedObjectBusinessKinds(resultOBK.Value, dataAccessSession.Connection as Connect));
                }

                //appel de la règle de suppression avec la liste restante des ids
                if (ids.Count != 0)
                {
                    // The kinds are loaded before the delete so their aspect ids are still known
                    // afterwards. Names are not resolved, since only the aspect ids are read from
                    // this list.
                    var objectsToDelete = LoadNoSync(new ObjectBusinessKindFilter() { Ids = new HashSet<Guid>(ids) }, false, dataAccessSession.Connection as Connect, businessResult);

                    // suppression par table d'association pour éviter un problème entre les triggers BEFORE DELETE et la suppression des Feuilles métier
                    businessResult.Merge(DeleteObjectBusinessKindSheetBusinessKinds(ids, dataAccessSession.Connection as Connect));

                    string sqlDeleteQuery = @"
DELETE FROM PV.ObjectBusinessKind 
WHERE PV.ObjectBusinessKind.Id IN (SELECT Id FROM @objectBusinessKindIds) AND DomainId = @DomainId;";

                    using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(sqlDeleteQuery))
                    {
                        // The domain id is set through SetParam here, and the table parameter of
                        // ids restricts the DELETE.
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@objectBusinessKindIds", ids));
                        cmd.ExecuteNonQuery();
                    }

                    // Aspects are deleted last, after the kind rows that reference them are gone.
                    // Kinds with an empty aspect id are skipped.
                    AspectDalService.DeleteAspects(objectsToDelete.Where(item => item?.Aspect?.Id != Guid.Empty).Select(item => item.Aspect.Id).ToList(), dataAccessSession.Connection as Connect, businessResult);
                }

                // Only the results of the hide and delete steps have been merged at this point, so
                // the used violations below cannot stop the commit.
                if (businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }

                // The used ids become violations after the commit decision. The returned result
                // therefore reports them even though the hide and the deletes were kept.
                var usedResult = new BusinessResult<List<Guid>>();
                ObjectBusinessKindRuleService.AddUsedViolations(resultOBK.Value, usedResult);
                businessResult.Merge(usedResult);
            }

            return businessResult;
        }

        /// <summary>
        /// Hides the given kinds by setting Visible to 0 in the current domain. It runs in a nested
        /// session on the caller's connection, returns its own result for the caller to merge, and
        /// returns an empty result for an empty list.
        /// </summary>
        private static BusinessResult UpdateUsedUnDeletedObjectBusinessKinds(List<Guid> idsToUpdate, Connect connect)
        {
            BusinessResult businessResult = new BusinessResult();

            if (idsToUpdate.Count > 0)
            {
                using (DataAccessSession<SqlDataExceptionHandler<ObjectBusinessKind>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<ObjectBusinessKind>>(connect, businessResult))
                {
                    var query = @"  UPDATE PV.ObjectBusinessKind SET PV.ObjectBusinessKind.Visible = 0 WHERE PV.ObjectBusinessKind.Id IN (SELECT Id FROM @idsToUpdate)
								AND DomainId = @DomainId;";

                    using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(query))
                    {
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@idsToUpdate", idsToUpdate));
                        cmd.ExecuteNonQuery();
                    }

                    if (businessResult.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return businessResult;
        }

        /// <summary>
        /// Removes every sheet business kind link of the given kinds in the current domain. The
        /// caller runs it before deleting the kind rows, and an empty list returns without any
        /// query.
        /// </summary>
        private static BusinessResult DeleteObjectBusinessKindSheetBusinessKinds(List<Guid> objectBusinessKindIds, Connect connect)
        {
            ParameterHelper.CheckNullParameter(objectBusinessKindIds, nameof(objectBusinessKindIds));

            BusinessResult businessResult = new BusinessResult();

            if (objectBusinessKindIds.Count > 0)
            {
                using (DataAccessSession<SqlDataExceptionHandler<ObjectBusinessKind>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<ObjectBusinessKind>>(connect, businessResult))
                {
                    var query = @"  DELETE FROM PV.ObjectBusKind_SheetBusKind 
								WHERE PV.ObjectBusKind_SheetBusKind.ObjectBusinessKindId IN (SELECT Id FROM @objectBusinessKindIds)
								AND DomainId = @DomainId;";

                    using (DataAccessCommand cmd = dataAccessSession.CreateSqlCommand(query))
                    {
                        cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        cmd.Parameters.Add(SqlQueryService.CreateTableParameter("@objectBusinessKindIds", objectBusinessKindIds));
                        cmd.ExecuteNonQuery();
                    }

                    if (businessResult.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }

            return businessResult;
        }
        #endregion
    }
}
