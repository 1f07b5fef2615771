/*
 * Handles the PV.SpreadingAbility_Aspect links between a SpreadingAbilities value and an Aspect.
 * Callers set Connect and Br first, and every method records its errors in Br instead of returning
 * a result. Duplicate chains the other methods in order: LoadNoSync on the Lanlavik domain, then
 * LoadAspects, then fresh ids, then Add into the current domain. GetAddedOrUpdatedSync reads
 * through SqlQueryService.CompleteQuery and saves the last entity id.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Map.Spreading;

public class SpreadingAbilityAspectDalService
{
    public Connect Connect { get; set; }

    public BusinessResult Br { get; set; }

    public static SyncConcept SyncConcept => SyncConcept.SpreadingAbilityAspect;

    /// <summary>
    /// Reads the raw link rows for the given domain with no sync rewriting, using stub aspects that
    /// carry only Id. The session is completed only when Br reports success, and the list built so
    /// far is returned either way.
    /// </summary>
    public List<SpreadingAbilityAspect> LoadNoSync(int domainId)
    {

        string sqlText = @"
SELECT 
   SpreadingAbilityId, 
   AspectId
FROM PV.SpreadingAbility_Aspect
WHERE DomainId = @DomainId
";
        List<SpreadingAbilityAspect> items = new List<SpreadingAbilityAspect>();

        using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
        {
            using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(sqlText))
            {
                dataAccessCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                {
                    while (dataAccessReaderResult.Read())
                    {
                        SpreadingAbilityAspect item = new SpreadingAbilityAspect();
                        item.Id = (SpreadingAbilities)dataAccessReaderResult.GetValue<int>("SpreadingAbilityId");
                        item.Aspect = new Aspect();
                        item.Aspect.Id = dataAccessReaderResult.GetValue<Guid>("AspectId");

                        items.Add(item);
                    }
                }

                if (Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        return items;


    }

    /// <summary>
    /// Loads all referenced aspects in one call and replaces the stubs by Id through a dictionary.
    /// ToDictionary needs the loaded aspects to have distinct ids. Items with no loaded match keep
    /// their stub.
    /// </summary>
    public void LoadAspects(IList<SpreadingAbilityAspect> items)
    {
        List<Guid> aspectIds = items.Select(item => item.Aspect.Id).ToList();

        AspectDalService aspectDalService = new AspectDalService();
        AspectCollection aspectCollection = aspectDalService.LoadAspects(Connect, aspectIds, Br);
        Dictionary<Guid, Aspect> aspectDictionary = aspectCollection.ToDictionary(item => item.Id);

        foreach (SpreadingAbilityAspect item in items)
        {
            if (aspectDictionary.TryGetValue(item.Aspect.Id, out Aspect aspect))
            {
                item.Aspect = aspect;
            }
        }
    }

    /// <summary>
    /// The aspects are added on the session's own connection before the link rows, so both take
    /// part in the same session, and the session is completed only if Br reports success.
    /// </summary>
    public void Add(IList<SpreadingAbilityAspect> items)
    {

        using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
        {
            AspectCollection aspects = new AspectCollection(items.Select(item => item.Aspect));
            AspectDalService aspectDalService = new AspectDalService();
            Br.Merge(aspectDalService.AddAspects(aspects, dataAccessSession.Connection as Connect));


            string sqlText = @"
INSERT INTO PV.SpreadingAbility_Aspect (DomainId, SpreadingAbilityId, AspectId)
VALUES (@DomainId, @SpreadingAbilityId, @AspectId)
";
            int domainId = SqlQueryService.GetCurrentDomainId();
            using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(sqlText))
            {
                // The context query is added once for the reused command. The context parameter is
                // re-added on each pass, because Parameters.Clear removes it along with the
                // per-row values.
                SyncSqlQueryService.AddContextQuery(dataAccessCommand);
                foreach (SpreadingAbilityAspect item in items)
                {
                    dataAccessCommand.Parameters.Clear();
                    SyncSqlQueryService.AddContextParameter(SyncConcept, dataAccessCommand);
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@SpreadingAbilityId", (int)item.Id));
                    dataAccessCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", item.Aspect.Id));
                    dataAccessCommand.ExecuteNonQuery();
                }
            }

            if (Br.IsSuccess)
            {
                dataAccessSession.Complete();
            }
        }
    }

    /// <summary>
    /// Every copy gets a new aspect id, brush id and pen id, so the duplicates do not collide with
    /// the source rows. This depends on LoadAspects having filled AspectSurface.
    /// </summary>
    public void Duplicate()
    {


        List<SpreadingAbilityAspect> items = LoadNoSync(SqlQueryService.GetLanlavikDomainId());
        LoadAspects(items);
        foreach (SpreadingAbilityAspect item in items)
        {
            item.Aspect.Id = Guid.NewGuid();
            // The surface keeps the same id as its aspect, both here and in the copies.
            item.Aspect.AspectSurface.Id = item.Aspect.Id;
            item.Aspect.AspectSurface.BrushId = Guid.NewGuid();
            item.Aspect.AspectSurface.PenId = Guid.NewGuid();
        }
        Add(items);

    }

    /// <summary>
    /// Reads the current domain's rows after CompleteQuery has adjusted the text with
    /// SpreadingAbilityId as key. The reading of rows into stub aspects matches LoadNoSync.
    /// </summary>
    public List<SpreadingAbilityAspect> GetAddedOrUpdatedSync()
    {

        string sqlText = @"
@SELECT 
   PV.SpreadingAbility_Aspect.SpreadingAbilityId, 
   PV.SpreadingAbility_Aspect.AspectId
@FROM PV.SpreadingAbility_Aspect
@WHERE PV.SpreadingAbility_Aspect.DomainId = @DomainId
";
        List<SpreadingAbilityAspect> items = new List<SpreadingAbilityAspect>();

        using (DataAccessSession<SqlDataExceptionHandler<object>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
        {
            using (DataAccessCommand dataAccessCommand = dataAccessSession.CreateSqlCommand(sqlText))
            {
                dataAccessCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", SqlQueryService.GetCurrentDomainId()));
                SqlQueryService.CompleteQuery(dataAccessCommand, "PV.SpreadingAbility_Aspect", "SpreadingAbilityId", null);
                using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
                {
                    while (dataAccessReaderResult.Read())
                    {
                        SpreadingAbilityAspect item = new SpreadingAbilityAspect();
                        item.Id = (SpreadingAbilities)dataAccessReaderResult.GetValue<int>("SpreadingAbilityId");
                        item.Aspect = new Aspect();
                        item.Aspect.Id = dataAccessReaderResult.GetValue<Guid>("AspectId");

                        items.Add(item);
                    }
                }

                // Records the last entity id from the items just read, using each item's
                // SpreadingAbilityId as an int and the value 100 as passed.
                SyncSqlQueryService.SaveLastEntityId(items, (SpreadingAbilityAspect item) => (int)item.Id, 100);

                if (Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        return items;
    }
}
