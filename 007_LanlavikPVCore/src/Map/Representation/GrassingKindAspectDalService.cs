/*
 * Reads and writes the PV.GrassingKind_Aspect rows that link a GrassingKind value to an Aspect id,
 * and hands the aspect records themselves to AspectDalService. DuplicateAspects copies each aspect
 * linked in the domain given by CreateLanlavikDomainIdParameter into the current domain, all
 * inside one data-access session. Load reads the link rows through SqlQueryService.CompleteQuery
 * and, if asked, swaps the stub aspects for fully loaded ones. Add writes the aspects first and
 * then the link rows inside a new transaction scope. Update touches only the aspects.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Sync;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Lanlavik.PV.Core.Map.Representation;

public static class GrassingKindAspectDalService
{
    /// <summary>
    /// Passed to the sync helpers in Add and to the AspectDalService built in Update, so those
    /// writes are tagged with this concept.
    /// </summary>
    public static SyncConcept SyncConcept => SyncConcept.GrassingKindAspect;

	/// <summary>
	/// Each source aspect is copied in a fixed order: first the base aspect under newAspId, then
	/// its link rows, then the surface, point and line parts that take newAspId. Errors gather in
	/// businessResult, and Complete is skipped when it reports failure.
	/// </summary>
	public static BusinessResult DuplicateAspects(ConnectBase connect)
	{
        AspectDalService aspectDalService = new AspectDalService();
		BusinessResult businessResult = new BusinessResult();
        using (DataAccessSession<SqlDataExceptionHandler<GrassingKindAspect>> dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<GrassingKindAspect>>(connect, businessResult))
        {
		   // Holds a list of distinct aspect ids, not a single aspect.
		   var grassingKindAspect = LoadAspectToDuplicate(dataAccessSession);
		   foreach(var asp in grassingKindAspect)
		   {
				// Three fresh ids are made for each source aspect, so two source aspects produce
				// six new Guids: the aspect, its surface aspect and its pen.
				var newAspId = Guid.NewGuid();
				var newSurfaceAspectId = Guid.NewGuid();
				var newPenId = Guid.NewGuid();
				aspectDalService.DuplicateAspect(newAspId, dataAccessSession.Connection);
				DuplicateAspect(asp, newAspId, dataAccessSession);
				// asp is the old aspect id. The surface copy gets its own id and pen id, apart
				// from newAspId.
				aspectDalService.DuplicateSurfaceAspect(asp, newAspId, newSurfaceAspectId, newPenId, dataAccessSession.Connection);
				aspectDalService.DuplicatePointAspect(asp, newAspId, dataAccessSession.Connection);
				aspectDalService.DuplicateLineAspect(asp, newAspId, dataAccessSession.Connection);
		   }

			if (businessResult.IsSuccess)
			{
				dataAccessSession.Complete();
			}
		}

		return businessResult;
	}
	
	/// <summary>
	/// Copies every link row of the old aspect in the Lanlavik domain to newAspectId under the
	/// current domain, keeping GrassingKindId. An old aspect linked to two grassing kinds therefore
	/// yields two new rows.
	/// </summary>
	private static void DuplicateAspect(Guid aspectId, Guid newAspectId, DataAccessSession<SqlDataExceptionHandler<GrassingKindAspect>> session)
	{
		string cmdText = " INSERT INTO PV.GrassingKind_Aspect (GrassingKindId,AspectId,DomainId)\r\n                              SELECT GK_A.GrassingKindId,\r\n                                      @NewAspectId,                                                \r\n                                      @DomainId\r\n                              FROM PV.GrassingKind_Aspect GK_A\r\n                              WHERE GK_A.DomainId = @LanlavikDomainId\r\n                                AND GK_A.AspectId = @OldAspectId;";
		using DataAccessCommand dataAccessCommand = session.CreateSqlCommand(cmdText);
		dataAccessCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
		dataAccessCommand.SetParam("@NewAspectId", newAspectId);
		dataAccessCommand.SetParam("@OldAspectId", aspectId);
		dataAccessCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
		dataAccessCommand.ExecuteNonQuery();
	}
	
	/// <summary>
	/// DISTINCT makes an aspect shared by several grassing kinds come back once, so
	/// DuplicateAspects copies it once and not once per grassing kind.
	/// </summary>
	private static List<Guid> LoadAspectToDuplicate(DataAccessSession<SqlDataExceptionHandler<GrassingKindAspect>> session)
	{
		List<Guid> aspects = new List<Guid>();
		string cmdText = "  SELECT DISTINCT GK_A.AspectId AS AspectId\r\n                                        FROM PV.GrassingKind_Aspect GK_A\r\n                                        WHERE GK_A.DomainId = @LanlavikDomainId;";
		using (DataAccessCommand dataAccessCommand = session.CreateSqlCommand(cmdText))
		{
			dataAccessCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
			using (DataAccessReaderResult dataAccessReaderResult = dataAccessCommand.ExecuteReader())
			{
				while (dataAccessReaderResult.Read())
				{
					aspects.Add(dataAccessReaderResult.GetGuidValue("AspectId"));
				}
				return aspects;
			}
		}
	}

    /// <summary>
    /// Builds one GrassingKindAspect per row read. On SqlException, Value is null and the error is
    /// in the result. Other exception types are not caught here.
    /// </summary>
    public static BusinessResult<GrassingKindAspectCollection> Load(FilterBase filter)
    {
        SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.objects_datas);
        SyncAction syncAction = SyncSqlQueryService.GetSyncAction();
        BusinessResult<GrassingKindAspectCollection> businessResult = new BusinessResult<GrassingKindAspectCollection>();
        // With objects_datas no DomainId condition is appended here, and CompleteCommand adds no
        // @DomainId parameter in that case either. The two checks must change together.
        string text = " @SELECT PV.GrassingKind_Aspect.GrassingKindId,\r\n                                                    PV.GrassingKind_Aspect.AspectId\r\n                                            @FROM PV.GrassingKind_Aspect";
        if (filter.FilterInfoLevels != FilterInfoLevels.objects_datas)
        {
            text += " @WHERE PV.GrassingKind_Aspect.DomainId = @DomainId";
        }

        using Connect connect = new Connect();
        connect.Open();
        try
        {
            GrassingKindAspectCollection grassingKindAspectCollection = new GrassingKindAspectCollection();
            using (SqlCommand sqlCommand = connect.CreateSqlCommand(text))
            {
                CompleteCommand(sqlCommand, filter);
                GrassingKindAspect grassingKindAspect = null;
                using SqlDataReader reader = sqlCommand.ExecuteReader();
                while (reader.Read())
                {
                    grassingKindAspect = new GrassingKindAspect();
                    grassingKindAspect.GrassingKind = (GrassingKind)SqlQueryService.GetIntFromDataReader(reader, "GrassingKindId");
                    // For SYNC_DELETE only GrassingKind is filled and Aspect stays null.
                    // LoadAspects then skips these items because of their null Aspect.
                    if (syncAction != SyncAction.SYNC_DELETE)
                    {
                        grassingKindAspect.Aspect = new Aspect();
                        grassingKindAspect.Aspect.Id = SqlQueryService.GetGuidFromDataReader(reader, "AspectId");
                    }

                    grassingKindAspectCollection.Add(grassingKindAspect);
                }
            }

            // Full aspect data is loaded only for objects_datas with LoadAspect set and at least
            // one row. Violations from that load are merged, but Value is still set to the
            // collection below.
            if (filter.FilterInfoLevels == FilterInfoLevels.objects_datas && filter.SyncFilter.LoadAspect && grassingKindAspectCollection.Any())
            {
                businessResult.Merge(LoadAspects(grassingKindAspectCollection, connect));
            }

            businessResult.Value = grassingKindAspectCollection;
            return businessResult;
        }
        catch (SqlException ex)
        {
            // The handler records the SQL error in businessResult, and Value is cleared so callers
            // do not get a half-filled collection.
            new SqlDataExceptionHandler<GrassingKindAspect>().Analyze(ex, businessResult);
            businessResult.Value = null;
            return businessResult;
        }
    }
    
    /// <summary>
    /// Gathers the non-empty aspect ids, loads them in one AspectDalService call, and replaces each
    /// stub Aspect with the loaded instance that has the same Id. Stubs with no match are kept. The
    /// items are changed in place, so the caller's collection sees the replacements even when Value
    /// stays unset (on a failed or empty load).
    /// </summary>
    private static BusinessResult<List<GrassingKindAspect>> LoadAspects(List<GrassingKindAspect> grassingKindAspects, Connect connect)
    {
        BusinessResult<List<GrassingKindAspect>> businessResult = new BusinessResult<List<GrassingKindAspect>>();

        var aspectIds = grassingKindAspects.Where(item => item.Aspect != null && item.Aspect.Id != Guid.Empty).Select(item => item.Aspect.Id).ToList();

        if (aspectIds != null && aspectIds.Any())
        {
            BusinessResult loadAspectsBr = new BusinessResult();

            AspectCollection aspectCollection = new AspectDalService().LoadAspects(connect, aspectIds, loadAspectsBr);
            businessResult.Merge(loadAspectsBr);

            if (!loadAspectsBr.HasViolations() && aspectCollection != null && aspectCollection.Any())
            {
                foreach (var item in grassingKindAspects)
                {

                    if (item.Aspect != null && item.Aspect.Id != Guid.Empty)
                    {
                        // Linear search for each item, so the cost grows with the item count times
                        // the number of loaded aspects.
                        Aspect aspect = aspectCollection.FirstOrDefault(asp => asp.Id == item.Aspect.Id);
                        if (aspect != null)
                        {
                            item.Aspect = aspect;
                        }
                    }
                }
                businessResult.Value = grassingKindAspects;
            }
        }
        return businessResult;
    }

    /// <summary>
    /// Parameters are cleared first so that a command is never left holding parameters from an
    /// earlier call. CompleteQuery is keyed on AspectId alone, and the two rewrites below widen
    /// that to the (GrassingKindId, AspectId) pair. For example, "CT.AspectId as CHANGE_ID" becomes
    /// the columns CHANGE_AspectID and CHANGE_GrassingKindID. The join then matches GrassingKindId
    /// too, so one aspect linked to two grassing kinds pairs each CT row with its own link row
    /// only.
    /// </summary>
    private static void CompleteCommand(SqlCommand command, FilterBase filter)
    {
        command.Parameters.Clear();
        if (filter.FilterInfoLevels != FilterInfoLevels.objects_datas)
        {
            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
        }

        SqlQueryService.CompleteQuery(command, "PV.GrassingKind_Aspect", "AspectId");
        if (command.CommandText.Contains("CT.AspectId as CHANGE_ID"))
        {
            SqlCommand sqlCommand = command;
            sqlCommand.CommandText = sqlCommand.CommandText.Replace("CT.AspectId as CHANGE_ID", "CT.AspectId as CHANGE_AspectID , CT.GrassingKindId as CHANGE_GrassingKindID ");
        }

        if (command.CommandText.Contains("CT.AspectId = PV.GrassingKind_Aspect.AspectId"))
        {
            SqlCommand sqlCommand2 = command;
            sqlCommand2.CommandText = sqlCommand2.CommandText.Replace("CT.AspectId = PV.GrassingKind_Aspect.AspectId", "CT.AspectId = PV.GrassingKind_Aspect.AspectId AND CT.GrassingKindId = PV.GrassingKind_Aspect.GrassingKindId ");
        }
    }

    /// <summary>
    /// RequiresNew runs this work in its own transaction, apart from any ambient one. The aspects
    /// are inserted before the link rows, and any violation from AddAspects also stops the scope
    /// from completing.
    /// </summary>
    public static BusinessResult Add(List<GrassingKindAspect> aspectsToAdd, FilterBase filter)
    {
        SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.objects_datas);
        BusinessResult businessResult = new BusinessResult();
        using (TransactionScope transactionScope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
        {
            using Connect connect = new Connect();
            connect.Open();

            string text = "INSERT INTO PV.GrassingKind_Aspect\r\n                                                    (\r\n                                                        GrassingKindId, \r\n                                                        AspectId,\r\n                                                        DomainId\r\n                                                    )\r\n                                                    VALUES\r\n                                                    (\r\n                                                        @Id,\r\n                                                        @AspectId,\r\n                                                        @DomainId\r\n                                                    );";
            AspectDalService aspectDalService = new AspectDalService();
            AspectCollection aspects = new AspectCollection(aspectsToAdd.Select(item => item.Aspect));
            BusinessResult businessResult2 = aspectDalService.AddAspects(aspects, connect);
            businessResult.Merge(businessResult2);
            // Null entries are skipped here. The first SqlException records an error and ends the
            // loop, so later items are not attempted.
            foreach (GrassingKindAspect aspectToAdd in aspectsToAdd)
            {
                if (aspectToAdd == null)
                {
                    continue;
                }

                try
                {
                    using SqlCommand sqlCommand = connect.CreateSqlCommand(text);
                    sqlCommand.Parameters.Clear();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // The GrassingKind enum is stored as its int value in the GrassingKindId
                    // column through @Id.
                    sqlCommand.Parameters.Add(SqlQueryService.CreateIntParameter("@Id", (int)aspectToAdd.GrassingKind));
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@AspectId", aspectToAdd.Aspect.Id));
                    // Adds the sync context for SyncConcept to this insert.
                    SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);
                    sqlCommand.ExecuteNonQuery();
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandler<GrassingKindAspect>().Analyze(ex, businessResult);
                    break;
                }
            }

            // Complete is called only with no violations, so disposal without it leaves nothing
            // committed.
            if (!businessResult.HasViolations())
            {
                transactionScope.Complete();
            }
        }

        return businessResult;
    }

    /// <summary>
    /// No link row is written. Only the aspect records are updated, through an AspectDalService
    /// built with this SyncConcept, and false and null are passed as given.
    /// </summary>
    public static BusinessResult Update(List<GrassingKindAspect> aspectsToUpdate, FilterBase filter)
    {
        SyncSqlQueryService.CheckSyncNullParameter(filter.FilterInfoLevels == FilterInfoLevels.objects_datas);
        BusinessResult businessResult = new BusinessResult();
        AspectCollection aspectCollection = new AspectCollection(aspectsToUpdate.Select(item => item.Aspect));
        new AspectDalService(SyncConcept).UpdateAspects(false, aspectCollection, null, businessResult);
        return businessResult;
    }
}
