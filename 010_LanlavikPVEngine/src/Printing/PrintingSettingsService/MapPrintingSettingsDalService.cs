/*
 * Reads and writes map printing settings stored in PV.MapPrintingSettings, together with their
 * legend sheet links in PV.MapPrintingLegendSettings, scoped by domain and optionally by third.
 * Each instance method opens its own DataAccessSession from Connect and Br, runs one or two SQL
 * commands, and completes the session only if Br still reports success. The static overloads open
 * an outer session and bind a fresh instance to that session's connection, so the inner calls run
 * on the same connection. Load picks the most specific stored row for a document and turns an
 * inherited row into a new, unsaved copy for the requested scope. Save upserts by domain, third
 * and document, then makes the legend links match the given sheet list.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Engine.DataAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Lanlavik.PV.Engine.Printing.PrintingSettingsService
{
	/// <summary>
	/// Stateless apart from Connect and Br, which must be set before any instance method runs. The
	/// static helpers set both themselves.
	/// </summary>
	public class MapPrintingSettingsDalService
	{
		/// <summary>
		/// Connection handed to every DataAccessSession that the instance methods open.
		/// </summary>
		public Connect Connect { get; set; }

		/// <summary>
		/// Error collector shared with every session. Each method checks IsSuccess before calling
		/// session.Complete.
		/// </summary>
		public BusinessResult Br { get; set; }

		/// <summary>
		/// Passed to SyncSqlQueryService.UseContextInQuery in Save, so writes are tagged with this
		/// sync concept.
		/// </summary>
		public static SyncConcept SyncConcept
		{
			get
			{
				return SyncConcept.MapPrintingSettings;
			}
		}

		#region MapPrintingSettingsSync

		/// <summary>
		/// Returns every settings row in the current domain that is either shared (ThirdId NULL) or
		/// owned by thirdId. Each row is returned with its legend sheet ids attached from a second
		/// query in the same session.
		/// </summary>
		public List<MapPrintingSettings> GetAddedOrUpdatedSync(Guid thirdId)
		{
			// Resets the sync context's last-entity marker that matches the current action, before
			// any rows are read.
			if (SyncSqlQueryService.CurrentSyncContext.SyncAction == SyncAction.Add)
			{
				SyncSqlQueryService.CurrentSyncContext.LastAddedEntityId = Guid.Empty.ToString();
			}

			if (SyncSqlQueryService.CurrentSyncContext.SyncAction == SyncAction.Update)
			{
				SyncSqlQueryService.CurrentSyncContext.LastUpdatedEntityId = Guid.Empty.ToString();
			}

			// The same domain id filters both queries, so legend links from other domains are
			// never attached.
			int domainId = SqlQueryService.GetCurrentDomainId();

			// Keyed by settings Id so that legend rows from the second query can find their parent
			// in one pass. Add throws if the same Id is read twice.
			var dictionary = new Dictionary<Guid, MapPrintingSettings>();

			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			{
				using (DataAccessCommand sqlCommand = session.CreateSqlCommand(@"
@SELECT
   PV.MapPrintingSettings.DomainId,
   PV.MapPrintingSettings.DocumentTaskPVId,
   PV.MapPrintingSettings.ThirdId,
   PV.MapPrintingSettings.Id,
   PV.MapPrintingSettings.Scale,
   PV.MapPrintingSettings.ScaleKindId,
   PV.MapPrintingSettings.PageDimension,
   PV.MapPrintingSettings.PageOrientation,
   PV.MapPrintingSettings.Resolution,
   PV.MapPrintingSettings.HasTitle,
   PV.MapPrintingSettings.Title,
   PV.MapPrintingSettings.HasSubtitle,
   PV.MapPrintingSettings.Subtitle,
   PV.MapPrintingSettings.HasHarvestYear,
   PV.MapPrintingSettings.HasPaging,
   PV.MapPrintingSettings.HasTechnician,
   PV.MapPrintingSettings.Technician,
   PV.MapPrintingSettings.HasPrintingDate,
   PV.MapPrintingSettings.HasLegends,
   PV.MapPrintingSettings.HasPlotTotalisation
@FROM PV.MapPrintingSettings
@WHERE 
   PV.MapPrintingSettings.DomainId = @DomainId
   AND (PV.MapPrintingSettings.ThirdId IS NULL OR PV.MapPrintingSettings.ThirdId = @ThirdId)
"))
				{
					sqlCommand.SetParam("@DomainId", domainId);
					sqlCommand.SetParam("@ThirdId", thirdId);

					// Lets SqlQueryService adjust the command for table PV.MapPrintingSettings
					// with key column Id. This runs after the parameters are set and before
					// execution.
					SqlQueryService.CompleteQuery(sqlCommand, "PV.MapPrintingSettings", "Id", null);

					using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							var id = reader.GetValue<Guid>("Id");
							// SheetLegendIds starts empty here, so the legend query can append to
							// it. A NULL ThirdId means the row is shared by all thirds of the
							// domain.
							var settings = new MapPrintingSettings
							{
								SettingsId = id,

								ThirdId = reader.GetValue<Guid?>("ThirdId", null),

								DocumentId = reader.GetValue<Guid>("DocumentTaskPVId"),

								Scale = reader.GetValue<double>("Scale"),

								ScaleKind = (ScaleKind)reader.GetValue<int>("ScaleKindId"),

								PageDimension = (PageDimensions)reader.GetValue<short>("PageDimension"),

								PageOrientation = (PageOrientations)reader.GetValue<short>("PageOrientation"),

								Resolution = (Resolutions)reader.GetValue<short>("Resolution"),

								HasTitle = reader.GetValue<short>("HasTitle")!=0,
								Title = reader.GetValue<string>("Title", null),

								HasSubtitle = reader.GetValue<short>("HasSubtitle")!=0,
								Subtitle = reader.GetValue<string>("Subtitle", null),

								HasHarvestYear = reader.GetValue<short>("HasHarvestYear")!=0,

								HasPaging = reader.GetValue<short>("HasPaging")!=0,

								HasTechnician = reader.GetValue<short>("HasTechnician")!=0,
								Technician = reader.GetValue<string>("Technician", null),

								HasPrintingDate = reader.GetValue<short>("HasPrintingDate")!=0,

								HasLegends = reader.GetValue<short>("HasLegends")!=0,
								SheetLegendIds = new List<Guid>(),

								HasPlotTotalisation = reader.GetValue<short>("HasPlotTotalisation")!=0,
							};
							dictionary.Add(id, settings);
						}
					}
				}

				// The table-valued parameter carries the Ids collected above. If no settings were
				// found, the IN list is empty and no legend rows come back.
				var commandText = @"
SELECT MapPrintingSettingsId, SheetId
FROM PV.MapPrintingLegendSettings
WHERE DomainId = @DomainId AND MapPrintingSettingsId IN (SELECT id FROM @MapPrintingSettingsId)
ORDER BY MapPrintingSettingsId
";
				using (DataAccessCommand sqlCommand = session.CreateSqlCommand(commandText))
				{
					sqlCommand.SetParam("@DomainId", domainId);
					sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@MapPrintingSettingsId", dictionary.Keys));
					using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							var mapPrintingSettingsId = reader.GetValue<Guid>("MapPrintingSettingsId");
							var sheetId = reader.GetValue<Guid>("SheetId");
							// The IN filter limits legend rows to Ids already in the dictionary,
							// so this lookup always finds a parent.
							dictionary[mapPrintingSettingsId].SheetLegendIds.Add(sheetId);
						}
					}
				}

				if (Br.IsSuccess)
				{
					session.Complete();
				}
			}

			return dictionary.Values.ToList();
		}

		/// <summary>
		/// Opens a session on the caller's connection and runs the instance method through
		/// session.Connection, so both sessions share one connection. The list is returned even if
		/// br failed, in which case the outer session is not completed.
		/// </summary>
		public static List<MapPrintingSettings> GetAddedOrUpdatedSync(Guid thirdId, ConnectBase connect, BusinessResult br)
		{
			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
			{
				var mapPrintingSettingsDalService = new MapPrintingSettingsDalService { Connect = session.Connection as Connect, Br = br };
				var settings = mapPrintingSettingsDalService.GetAddedOrUpdatedSync(thirdId);
				if (br.IsSuccess)
				{
					session.Complete();
				}

				return settings;
			}
		}

		#endregion

		/// <summary>
		/// Resolves the settings for one document at the given context level. Dictionnary uses the
		/// Lanlavik domain and no third, Domain uses the current domain and no third, and Third
		/// uses the current domain plus thirdId. Any other level throws NotImplementedException.
		/// </summary>
		public MapPrintingSettings Load(Guid documentId, Guid thirdId, PVContextLevel level)
		{
			int domainId;
			Guid? thirdIdOrNull;
			switch (level)
			{
				case PVContextLevel.Dictionnary:
					thirdIdOrNull = null;
					domainId = SqlQueryService.GetLanlavikDomainId();
					break;
				case PVContextLevel.Domain:
					domainId = SqlQueryService.GetCurrentDomainId();
					thirdIdOrNull = null;
					break;
				case PVContextLevel.Third:
					domainId = SqlQueryService.GetCurrentDomainId();
					thirdIdOrNull = thirdId;
					break;
				default:
					throw new NotImplementedException();
			}

			int settingsDomainId;

			var settings = new MapPrintingSettings();
			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, Br))
			{
				// TOP 1 with this ORDER BY returns the most specific candidate. A third-specific
				// row in the current domain ranks 0, a shared row in the current domain ranks 1,
				// and any Lanlavik-domain row ranks 2. Example: a document has a Lanlavik row, a
				// shared domain row and a row for third T. At Third level for T, the row for T
				// wins. At Domain level, @ThirdId is NULL, so the comparison ThirdId = @ThirdId is
				// never true and the shared domain row wins over the Lanlavik one.
				using (DataAccessCommand sqlCommand = session.CreateSqlCommand(@"
SELECT TOP 1
   PV.MapPrintingSettings.DomainId,
   PV.MapPrintingSettings.ThirdId,
   PV.MapPrintingSettings.Id,
   PV.MapPrintingSettings.Scale,
   PV.MapPrintingSettings.ScaleKindId,
   PV.MapPrintingSettings.PageDimension,
   PV.MapPrintingSettings.PageOrientation,
   PV.MapPrintingSettings.Resolution,
   PV.MapPrintingSettings.HasTitle,
   PV.MapPrintingSettings.Title,
   PV.MapPrintingSettings.HasSubtitle,
   PV.MapPrintingSettings.Subtitle,
   PV.MapPrintingSettings.HasHarvestYear,
   PV.MapPrintingSettings.HasPaging,
   PV.MapPrintingSettings.HasTechnician,
   PV.MapPrintingSettings.Technician,
   PV.MapPrintingSettings.HasPrintingDate,
   PV.MapPrintingSettings.HasLegends,
   PV.MapPrintingSettings.HasPlotTotalisation
FROM PV.MapPrintingSettings
WHERE 
   PV.MapPrintingSettings.DomainId IN (@LanlavikDomainId, @DomainId)
   AND PV.MapPrintingSettings.DocumentTaskPVId = @DocumentId
   AND (PV.MapPrintingSettings.ThirdId IS NULL OR PV.MapPrintingSettings.ThirdId = @ThirdId)
ORDER BY
   CASE 
	   WHEN PV.MapPrintingSettings.DomainId = @LanlavikDomainId THEN 2
	   WHEN PV.MapPrintingSettings.ThirdId IS NULL THEN 1
	   ELSE 0
   END
"))
				{
					sqlCommand.SetParam("@LanlavikDomainId", SqlQueryService.GetLanlavikDomainId());
					sqlCommand.SetParam("@DomainId", domainId);
					sqlCommand.SetParam("@DocumentId", documentId);
					sqlCommand.SetParam("@ThirdId", thirdIdOrNull);

					using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
					{
						reader.Read();

						// Kept separately from domainId, because legend links are read from the
						// chosen row's own domain and the two values are compared later to detect
						// inheritance.
						settingsDomainId = reader.GetValue<int>("DomainId");

						settings.SettingsId = reader.GetValue<Guid>("Id");

						settings.ThirdId = reader.GetValue<Guid?>("ThirdId", null);

						// Taken from the argument, since DocumentTaskPVId is not selected in this
						// query.
						settings.DocumentId = documentId;

						settings.Scale = reader.GetValue<double>("Scale");

						settings.ScaleKind = (ScaleKind)reader.GetValue<int>("ScaleKindId");

						settings.PageDimension = (PageDimensions)reader.GetValue<short>("PageDimension");

						settings.PageOrientation = (PageOrientations)reader.GetValue<short>("PageOrientation");

						settings.Resolution = (Resolutions)reader.GetValue<short>("Resolution");

						settings.HasTitle = reader.GetValue<short>("HasTitle") != 0;
						settings.Title = reader.GetValue<string>("Title", null);

						settings.HasSubtitle = reader.GetValue<short>("HasSubtitle") != 0;
						settings.Subtitle = reader.GetValue<string>("Subtitle", null);

						settings.HasHarvestYear = reader.GetValue<short>("HasHarvestYear") != 0;

						settings.HasPaging = reader.GetValue<short>("HasPaging") != 0;

						settings.HasTechnician = reader.GetValue<short>("HasTechnician") != 0;
						settings.Technician = reader.GetValue<string>("Technician", null);

						settings.HasPrintingDate = reader.GetValue<short>("HasPrintingDate") != 0;

						settings.HasLegends = reader.GetValue<short>("HasLegends") != 0;

						settings.HasPlotTotalisation = reader.GetValue<short>("HasPlotTotalisation") != 0;
					}
				}

				settings.SheetLegendIds = new List<Guid>();

				var commandText = @"
SELECT SheetId
FROM PV.MapPrintingLegendSettings
WHERE DomainId = @DomainId AND MapPrintingSettingsId = @MapPrintingSettingsId
";
				using (DataAccessCommand sqlCommand = session.CreateSqlCommand(commandText))
				{
					// Uses the domain of the row actually read, which may be the Lanlavik domain
					// rather than the current one.
					sqlCommand.SetParam("@DomainId", settingsDomainId);
					sqlCommand.SetParam("@MapPrintingSettingsId", settings.SettingsId);

					using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							settings.SheetLegendIds.Add(reader.GetValue<Guid>("SheetId"));
						}
					}
				}

				// When the row came from another domain or another third scope, it is turned into
				// a new record for the requested scope. Example: at Third level for T, a shared
				// domain row has ThirdId NULL, which differs from T. The result therefore gets a
				// fresh Id and ThirdId T, and a later Save finds no match on domain, third and
				// document, so it inserts instead of overwriting the inherited row.
				if (domainId != settingsDomainId || settings.ThirdId != thirdIdOrNull)
				{
					settings.SettingsId = Guid.NewGuid();
					settings.ThirdId = thirdIdOrNull;
					// A NULL Title marks a row whose display values are filled from defaults. The
					// inherited legend ids stay in the list, and SetDefaultValues appends one
					// more.
					if (settings.Title == null)
					{
						this.SetDefaultValues(settings, thirdId, session.Connection as Connect);
					}
				}

				if (Br.IsSuccess)
				{
					session.Complete();
				}
			}

			return settings;
		}

		/// <summary>
		/// Upserts s into the current domain. The match key is domain, third and document, so
		/// s.SettingsId is used only when a new row is inserted. ISNULL makes two NULL ThirdId
		/// values compare as equal in the ON clause.
		/// </summary>
		public void Save(MapPrintingSettings s)
		{
			int domainId = SqlQueryService.GetCurrentDomainId();

			var mapPrintingSettingstId = s.SettingsId;

			using (var session = new DataAccessSession<SqlDataExceptionHandler<MapPrintingSettings>>(Connect, Br))
			{
				using (DataAccessCommand sqlCommand = session.CreateSqlCommand(@"
MERGE INTO PV.MapPrintingSettings WITH (HOLDLOCK) AS Dst
USING (SELECT 
    @Id AS Id, @ThirdId AS ThirdId, @DomainId AS DomainId, @DocumentTaskPVId AS DocumentTaskPVId, @ScaleKindId AS ScaleKindId, 
    @Scale AS Scale, @PageDimension AS PageDimension, @PageOrientation AS PageOrientation, @HasTitle AS HasTitle, @Title AS Title, 
    @HasSubtitle AS HasSubtitle, @Subtitle AS Subtitle, @HasHarvestYear AS HasHarvestYear, @HasPaging AS HasPaging, @HasTechnician AS HasTechnician, 
    @Technician AS Technician, @HasPrintingDate AS HasPrintingDate, @HasLegends AS HasLegends, @Resolution AS Resolution, @HasPlotTotalisation AS HasPlotTotalisation
) AS Src ON (
    Src.DomainId = Dst.DomainId 
    AND ISNULL(Src.ThirdId, '00000000-0000-0000-0000-000000000000') = ISNULL(Dst.ThirdId, '00000000-0000-0000-0000-000000000000') 
    AND Src.DocumentTaskPVId = Dst.DocumentTaskPVId)
WHEN MATCHED THEN UPDATE SET 
    ScaleKindId=Src.ScaleKindId, Scale=Src.Scale, PageDimension=Src.PageDimension, PageOrientation=Src.PageOrientation, HasTitle=Src.HasTitle, 
    Title=Src.Title, HasSubtitle=Src.HasSubtitle, Subtitle=Src.Subtitle, HasHarvestYear=Src.HasHarvestYear, HasPaging=Src.HasPaging, 
    HasTechnician=Src.HasTechnician, Technician=Src.Technician, HasPrintingDate=Src.HasPrintingDate, HasLegends=Src.HasLegends, Resolution=Src.Resolution, HasPlotTotalisation = Src.HasPlotTotalisation
WHEN NOT MATCHED THEN 
   INSERT (Id, ThirdId, DomainId, DocumentTaskPVId, ScaleKindId, Scale, PageDimension, PageOrientation, HasTitle, Title, HasSubtitle, Subtitle, HasHarvestYear, HasPaging, HasTechnician, Technician, HasPrintingDate, HasLegends, Resolution, HasPlotTotalisation)
   VALUES (Id, ThirdId, DomainId, DocumentTaskPVId, ScaleKindId, Scale, PageDimension, PageOrientation, HasTitle, Title, HasSubtitle, Subtitle, HasHarvestYear, HasPaging, HasTechnician, Technician, HasPrintingDate, HasLegends, Resolution, HasPlotTotalisation)
OUTPUT $action AS Action, INSERTED.Id AS InsertedId, DELETED.Id AS DeletedId;
"))
				{
					// Adds the sync context for this concept to the command before the MERGE runs.
					SyncSqlQueryService.UseContextInQuery(SyncConcept, sqlCommand);

					sqlCommand.SetParam("@DomainId", domainId);

					sqlCommand.SetParam("@Id", mapPrintingSettingstId);

					sqlCommand.SetParam("@ThirdId", s.ThirdId);

					sqlCommand.SetParam("@DocumentTaskPVId", s.DocumentId);

					sqlCommand.SetParam("@ScaleKindId", (int)s.ScaleKind);

					sqlCommand.SetParam("@Scale", s.Scale);

					sqlCommand.SetParam("@PageDimension", (short)s.PageDimension);

					sqlCommand.SetParam("@PageOrientation", (short)s.PageOrientation);

					sqlCommand.SetParam("@Resolution", (short)s.Resolution);

					sqlCommand.SetParam("@HasTitle", s.HasTitle ? (short)1 : (short)0);
					sqlCommand.SetParam("@Title", s.Title);

					sqlCommand.SetParam("@HasSubtitle", (short)(s.HasSubtitle ? 1 : 0));
					sqlCommand.SetParam("@Subtitle", s.Subtitle);

					sqlCommand.SetParam("@HasHarvestYear", (short)(s.HasHarvestYear ? 1 : 0));

					sqlCommand.SetParam("@HasPaging", (short)(s.HasPaging ? 1 : 0));

					sqlCommand.SetParam("@HasTechnician", (short)(s.HasTechnician ? 1 : 0));
					sqlCommand.SetParam("@Technician", s.Technician);

					sqlCommand.SetParam("@HasPrintingDate", (short)(s.HasPrintingDate ? 1 : 0));

					sqlCommand.SetParam("@HasLegends", (short)(s.HasLegends ? 1 : 0));

					sqlCommand.SetParam("@HasPlotTotalisation", (short)(s.HasPlotTotalisation ? 1 : 0));

					//Chargement du guid inséré
					using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
					{
						reader.Read();
						// Column 1 is InsertedId, which is also set on the UPDATE branch. When an
						// existing row matches, this is that row's Id, which may differ from
						// s.SettingsId, so the legend links below attach to the row actually
						// stored.
						mapPrintingSettingstId = reader.GetGuid(1);
					}
				}

				// The MERGE inserts the missing links and the DELETE removes links absent from
				// @SheetIds. Afterwards, the stored links for this settings row are exactly the
				// given sheet set.
				var commandText = @"
MERGE INTO PV.MapPrintingLegendSettings WITH (HOLDLOCK) AS Dst
USING (SELECT @MapPrintingSettingsId AS MapPrintingSettingsId, @DomainId AS DomainId, id AS SheetId FROM @SheetIds) AS Src ON (
    Src.DomainId = Dst.DomainId AND Src.MapPrintingSettingsId = Dst.MapPrintingSettingsId AND Src.SheetId = Dst.SheetId)
WHEN NOT MATCHED THEN 
    INSERT (MapPrintingSettingsId, DomainId, SheetId)
    VALUES (MapPrintingSettingsId, DomainId, SheetId)
;
DELETE FROM PV.MapPrintingLegendSettings
WHERE 
    MapPrintingSettingsId = @MapPrintingSettingsId 
    AND DomainId = @DomainId
    AND SheetId NOT IN (SELECT id FROM @SheetIds)
;
";

				using (DataAccessCommand sqlCommand = session.CreateSqlCommand(commandText))
				{
					sqlCommand.SetParam("@DomainId", domainId);

					sqlCommand.SetParam("@MapPrintingSettingsId", mapPrintingSettingstId);

					// A null SheetLegendIds is treated as an empty list, so every existing legend
					// link for this row is deleted.
					sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SheetIds", s.SheetLegendIds ?? new List<Guid>()));

					sqlCommand.ExecuteNonQuery();
				}

				if (Br.IsSuccess)
				{
					session.Complete();
				}
			}
		}

		/// <summary>
		/// Saves each item through one instance bound to the outer session's connection. The loop
		/// does not stop when br records an error, and the outer session completes only if br still
		/// succeeds at the end.
		/// </summary>
		public static void Save(IEnumerable<MapPrintingSettings> settings, ConnectBase connect, BusinessResult br)
		{
			using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, br))
			{
				var mapPrintingSettingsDalService = new MapPrintingSettingsDalService();
				mapPrintingSettingsDalService.Connect = session.Connection as Connect;
				mapPrintingSettingsDalService.Br = br;

				foreach (var mapPrintingSettings in settings)
				{
					mapPrintingSettingsDalService.Save(mapPrintingSettings);
				}

				if (br.IsSuccess)
				{
					session.Complete();
				}
			}
		}

		#region Default Settings

		public static string InsertDefaultSettingsQuery
		{
			get
			{
				return @"
INSERT INTO PV.MapPrintingSettings 
       (Id,      ThirdId, DomainId, DocumentTaskPVId, ScaleKindId, Scale, PageDimension, PageOrientation, Resolution, HasTitle, Title, HasSubtitle, Subtitle, HasHarvestYear, HasPaging, HasTechnician, Technician, HasPrintingDate, HasLegends, HasPlotTotalisation)
VALUES (NEWID(), NULL,   @DomainId, @DocumentId,      1,           20000, 0,             0,               0,          1,        NULL,  0,           NULL,     1,              1,         0,             NULL,       1,               1,             1)
";
			}
		}
		#endregion

		/// <summary>
		/// Removes every settings row owned by the given thirds in the current domain; shared rows
		/// are left alone. The Ids are collected first so that legend links can be deleted before
		/// their parent rows.
		/// </summary>
		public void DeleteThirds(IList<Guid> thirdIds)
		{
			using (var session = new DataAccessSession<SqlDataExceptionHandler<MapPrintingSettings>>(this.Connect, this.Br))
			{
				var commandText = @"
DECLARE @SettingIds TABLE (Id uniqueidentifier);
INSERT INTO @SettingIds 
SELECT Id FROM PV.MapPrintingSettings
WHERE DomainId = @DomainId AND ThirdId IN (SELECT id FROM @ThirdIds);

DELETE FROM PV.MapPrintingLegendSettings 
WHERE DomainId = @DomainId AND MapPrintingSettingsId IN (SELECT Id FROM @SettingIds);

DELETE FROM PV.MapPrintingSettings 
WHERE DomainId = @DomainId AND Id IN (SELECT Id FROM @SettingIds);
";
				using (DataAccessCommand sqlCommand = session.CreateSqlCommand(commandText))
				{
					sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ThirdIds", thirdIds));
					sqlCommand.ExecuteNonQuery();

					if (this.Br.IsSuccess)
					{
						session.Complete();
					}
				}
			}
		}

		/// <summary>
		/// Removes legend links to the given sheets in the current domain. The settings rows
		/// themselves, including HasLegends, are not changed.
		/// </summary>
		public void DeleteSheets(IList<Guid> sheetIds)
		{
			using (var session = new DataAccessSession<SqlDataExceptionHandler<MapPrintingSettings>>(this.Connect, this.Br))
			{
				var commandText = @"
DELETE FROM PV.MapPrintingLegendSettings 
WHERE DomainId = @DomainId AND SheetId IN (SELECT Id FROM @SheetIds);
";
				using (DataAccessCommand sqlCommand = session.CreateSqlCommand(commandText))
				{
					sqlCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SheetIds", sheetIds));
					sqlCommand.ExecuteNonQuery();

					if (this.Br.IsSuccess)
					{
						session.Complete();
					}
				}
			}
		}

		/// <summary>
		/// Fills default values on a copy built by Load. Document kind, technician name and legend
		/// sheet are looked up through a MapDataAccessDalService that shares this connection and
		/// Br.
		/// </summary>
		private void SetDefaultValues(MapPrintingSettings settings, Guid thirdId, Connect connect)
		{
			var mapDataAccessDalService = new MapDataAccessDalService();
			mapDataAccessDalService.Connect = connect;
			mapDataAccessDalService.Br = this.Br;

			// GetMapKind throws NotImplementedException for document kinds it does not list, and
			// that exception propagates out of Load.
			MapKind mapKind = MapPrintingSettingsDalService.GetMapKind(mapDataAccessDalService.GetDocumentKind(settings.DocumentId));

			settings.PageDimension = PageDimensions.A4;
			settings.PageOrientation = PageOrientations.Landscape;
			settings.Resolution = Resolutions._200DPI;
			settings.Scale = GetDefaultScale(mapKind);
			settings.HasTitle = true;
			settings.Title = GetDefaultPrintingTitle(mapKind);
			settings.HasSubtitle = false;
			// The default subtitle is an empty string rather than null.
			settings.Subtitle = string.Empty;
			settings.HasHarvestYear = true;
			settings.HasPaging = true;
			settings.HasTechnician = false;
			// The technician name is prefilled even though HasTechnician is false. It is truncated
			// to its first 40 characters.
			settings.Technician = mapDataAccessDalService.GetTechnicianName(thirdId);
			if (settings.Technician.Length > 40)
			{
				settings.Technician = settings.Technician.Substring(0, 40);
			}
			settings.HasPrintingDate = true;
			settings.HasLegends = true;
			// Appends the default legend sheet for this map kind to the legend ids already copied
			// from the inherited row.
			settings.SheetLegendIds.Add(mapDataAccessDalService.GetSheetId(MapHelper.GetSheetBusinessKindKind(mapKind)));
		}

		/// <summary>
		/// Builds a resource key under "Core.Printing.MapPrintingForm.". Example: MapKind.Soil
		/// reads "Core.Printing.MapPrintingForm.DefaultSoilAnalysisPrintingTitle". Kinds not listed
		/// throw.
		/// </summary>
		private static string GetDefaultPrintingTitle(MapKind mapKind)
		{
			var textKey = "";
			switch (mapKind)
			{
				case MapKind.ParcellaryPlot:
					textKey = "DefaultPlotPrintingTitle";
					break;
				case MapKind.SpreadingUnit:
					textKey = "DefaultSpreadingUnitPrintingTitle";
					break;
				case MapKind.IsletPlot:
					textKey = "DefaultIsletPrintingTitle";
					break;
				case MapKind.Soil:
					textKey = "DefaultSoilAnalysisPrintingTitle";
					break;
				case MapKind.CadastralPlot:
					textKey = "DefaultCadastralPlotPrintingTitle";
					break;
				default:
					throw new NotImplementedException();
			}

			return ApplicationResources.Instance.GetString("Core.Printing.MapPrintingForm." + textKey);
		}

		/// <summary>
		/// SpreadingUnit defaults to 5000, and the other listed kinds default to 10000. Any other
		/// kind throws.
		/// </summary>
		private static double GetDefaultScale(MapKind mapKind)
		{
			switch (mapKind)
			{
				case MapKind.ParcellaryPlot:
					return 10000.0;
				case MapKind.SpreadingUnit:
					return 5000.0;
				case MapKind.IsletPlot:
					return 10000.0;
				case MapKind.Soil:
					return 10000.0;
				case MapKind.CadastralPlot:
					return 10000.0;
				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Maps only the ExportMapA4 document kinds to a MapKind. Any other kind throws
		/// NotImplementedException.
		/// </summary>
		private static MapKind GetMapKind(Lanlavik.PV.Common.Printing.DocumentKinds kind)
		{
			switch (kind)
			{
				case Lanlavik.PV.Common.Printing.DocumentKinds.ExportMapA4Plot:
					return MapKind.ParcellaryPlot;
				case Lanlavik.PV.Common.Printing.DocumentKinds.ExportMapA4SpreadingUnit:
					return MapKind.SpreadingUnit;
				case Lanlavik.PV.Common.Printing.DocumentKinds.ExportMapA4CadastralPlot:
					return MapKind.CadastralPlot;
				case Lanlavik.PV.Common.Printing.DocumentKinds.ExportMapA4Islet:
					return MapKind.IsletPlot;
				case Lanlavik.PV.Common.Printing.DocumentKinds.ExportMapA4SoilSamplingSite:
					return MapKind.Soil;
				default:
					throw new NotImplementedException();
			}
		}
	}
}
