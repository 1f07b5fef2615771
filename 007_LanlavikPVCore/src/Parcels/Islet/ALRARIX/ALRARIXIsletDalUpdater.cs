/*
 * Links ALRARIX islets to standard islets and copies their geometry across. ExecuteUpdate looks up
 * each ALRARIX islet's standard counterpart with one SQL query per id. If a counterpart exists,
 * its shape is overwritten, or a copied shape is attached when it has none. Islets with no
 * counterpart are collected and inserted together afterwards as new standard islets. Connect and
 * BusinessResult must be set before ExecuteUpdate, and every DAL call reports into that shared
 * BusinessResult, whose Value finally receives the counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;

namespace Lanlavik.PV.Core.Parcels.Islet.ALRARIX
{
	/// <summary>
	/// Refreshes standard islets from ALRARIX islets: geometry is updated or copied for linked ones and
	/// new standard islets are created for unlinked ones.
	/// </summary>
	public class ALRARIXIsletDalUpdater
	{
		#region Fields 

		/// <summary>
		/// Cached on first use by GetIsletObjectBusinessKindId. An empty result is looked up again
		/// on the next call.
		/// </summary>
		private Guid _isletObjectBusinessKindId;

		/// <summary>
		/// Cached on first use by GetIsletSheetId, with the same retry-on-empty behaviour as the
		/// kind id.
		/// </summary>
		private Guid _isletSheetId;

		#endregion

		#region Properties

		/// <summary>
		/// Must be set before ExecuteUpdate; every query and DAL call in this class runs through
		/// it.
		/// </summary>
		public Progiciel.Data.Connect Connect { get; set; }

		/// <summary>
		/// Receives the errors of every step and, at the end of ExecuteUpdate, the updated and
		/// created counts.
		/// </summary>
		public BusinessResult<IsletFromALRARIXIsletResult> BusinessResult { get; set; }

		#endregion

		#region GetIsletObjectBusinessKindId

		/// <summary>
		/// Kind id stamped on every map object this class writes, so copied ALRARIX shapes are
		/// classified as standard islet objects.
		/// </summary>
		private Guid GetIsletObjectBusinessKindId()
		{
			if (GuidHelper.IsNullOrEmpty(_isletObjectBusinessKindId))
			{
				_isletObjectBusinessKindId = MapObjectDalService.GetObjectBusinessKindId(ObjectKind.Islet, SheetBusinessKindKind.Standard, Connect, BusinessResult);
			}

			return _isletObjectBusinessKindId;
		}

		#endregion

		#region GetIsletSheetId

		/// <summary>
		/// Sheet that AddMapObjects and AddIslets insert the new shapes into. Unlike the kind
		/// lookup, it is resolved without Connect.
		/// </summary>
		private Guid GetIsletSheetId()
		{
			if (GuidHelper.IsNullOrEmpty(_isletSheetId))
			{
				_isletSheetId = SheetDalService.LoadSheetId(Concept.Islet, BusinessResult);
			}

			return _isletSheetId;
		}

		#endregion

		#region ExecuteUpdate

		/// <summary>
		/// One row of the GetIsletAssociation query. StandardIsletMapObjectId is null when the
		/// standard islet has no shape, and that choice sends ExecuteUpdate to duplication instead
		/// of update.
		/// </summary>
		class IsletLink
		{
			public Guid StandardIsletId { get; set; }
			public Guid? StandardIsletMapObjectId { get; set; }

			public Guid ALRARIXIsletMapObjectId { get; set; }

			public bool IsBellatroWKBEqual { get; set; }
		}

		/// <summary>
		/// Per ALRARIX islet: no standard islet with the same code, farm and year leads to creation; a
		/// linked one with a shape has its shape replaced, otherwise a copied shape is attached.
		/// </summary>
		public void ExecuteUpdate(List<Guid> alraRixIsletIds)
		{
			int isletUpdatedCount = 0;
			// A set, so an id repeated in the input is created only once and counted once in
			// IsletCreatedCount.
			HashSet<Guid> alrarixIsletIdsNotAssociated = new HashSet<Guid>();

			// Example: ids A, B and C, where A has no counterpart, B's shape is identical (0) and
			// C's standard islet has no shape (1 row). The result is IsletUpdatedCount 1 and
			// IsletCreatedCount 1.
			foreach (Guid alrarixIsletId in alraRixIsletIds)
			{
				IsletLink isletLink = GetIsletAssociation(alrarixIsletId, Connect, BusinessResult);

				if (isletLink == null)
				{
					alrarixIsletIdsNotAssociated.Add(alrarixIsletId);
				}
				else if (isletLink.StandardIsletMapObjectId.HasValue)
				{
					isletUpdatedCount += UpdateIsletGeometry(isletLink);
				}
				else
				{
					isletUpdatedCount += DuplicateIsletGeometry(isletLink);
				}
			}

			// Creation runs after the loop, as a single batch covering all unlinked ids.
			CreateIsletFromALRARIXIslet(alrarixIsletIdsNotAssociated);

			BusinessResult.Value = new IsletFromALRARIXIsletResult { IsletUpdatedCount = isletUpdatedCount, IsletCreatedCount = alrarixIsletIdsNotAssociated.Count };
		}

		/// <summary>
		/// Copies the ALRARIX shape as a new map object on the islet sheet, then points the
		/// standard islet at it. Returns the number of islet rows that UPDATE changed, normally 1.
		/// </summary>
		private int DuplicateIsletGeometry(IsletLink isletLink)
		{
			MapObjectDalService mapObjectDalService = new MapObjectDalService();

			// A new id is needed so the copied shape does not collide with the ALRARIX islet's map
			// object.
			isletLink.StandardIsletMapObjectId = Guid.NewGuid();

			PVMapObject isletMapObject = MapObjectDalService.LoadMapObject(isletLink.ALRARIXIsletMapObjectId, Connect, BusinessResult);

			isletMapObject.ObjectBusinessKindId = GetIsletObjectBusinessKindId();
			isletMapObject.Id = isletLink.StandardIsletMapObjectId.Value;

			mapObjectDalService.AddMapObjects(GetIsletSheetId(), new List<PVMapObject> { isletMapObject }, BusinessResult);

			return UpdateMapObjectIdOnStandardIslet(isletLink.StandardIsletMapObjectId.Value, isletLink.StandardIsletId);
		}

		/// <summary>
		/// Sets the islet's MapObjectId, restricted to the current domain, so an id from another
		/// domain changes 0 rows. Returns the affected row count, and the session is committed only
		/// while BusinessResult is successful.
		/// </summary>
		private int UpdateMapObjectIdOnStandardIslet(Guid mapObjectId, Guid isletId)
		{
			int resultQuery = 0;
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BusinessResult))
			{
				string req = @"UPDATE PV.Islet
                                                       SET 
                                                          PV.Islet.MapObjectId = @MapObjectId
                                                       FROM PV.Islet
                                                     WHERE PV.Islet.Id = @IsletId
                                                        AND PV.Islet.DomainId = @DomainId;";

				using (DataAccessCommand cmd = session.CreateSqlCommand(req))
				{
					cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());

					cmd.SetParam("@IsletId", isletId);
					cmd.SetParam("@MapObjectId", mapObjectId);

					resultQuery = cmd.ExecuteNonQuery().CommandResult;
				}

				if (BusinessResult.IsSuccess)
				{
					session.Complete();
				}
			}

			return resultQuery;
		}

		/// <summary>
		/// Clones each unlinked ALRARIX islet into a new standard islet with a fresh id and, where
		/// its shape loads, a fresh copied map object. Both lists go to AddIslets in one call. An
		/// empty set returns before any database access.
		/// </summary>
		private void CreateIsletFromALRARIXIslet(HashSet<Guid> alraRixIsletIds)
		{
			if (!alraRixIsletIds.Any())
			{
				return;
			}

			// Loads the ALRARIX islets themselves; changing their kind and ids below turns the loaded
			// objects into new standard islets instead of updating the originals.
			IsletCollection islets = IsletDalService.LoadNoSync(IsletFilter.CreateFromIds(alraRixIsletIds), Connect, BusinessResult);

			foreach (Common.Parcels.Islet.Islet islet in islets)
			{
				islet.PVIsletKind = PVIsletKinds.Standard;
			}

			List<PVMapObject> isletMapObjects = new List<PVMapObject>();

			foreach (Common.Parcels.Islet.Islet islet in islets)
			{
				PVMapObject isletMapObject = MapObjectDalService.LoadMapObject(islet.MapObjectId, Connect, BusinessResult);

				// A new id makes AddIslets insert a copy rather than touch the ALRARIX islet.
				islet.Id = Guid.NewGuid();
				// When no map object is found, the clone keeps the ALRARIX islet's MapObjectId and
				// Aspect, and no shape copy is added.
				if (isletMapObject != null)
				{
					isletMapObject.Id = Guid.NewGuid();
					isletMapObject.ObjectBusinessKindId = GetIsletObjectBusinessKindId();

					isletMapObjects.Add(isletMapObject);

					islet.MapObjectId = isletMapObject.Id;
					// Aspect is cleared once the clone points at its own new shape.
					islet.Aspect = null;
				}
			}

			IsletDalService isletDalService = new IsletDalService();
			isletDalService.AddIslets(islets, isletMapObjects, GetIsletSheetId(), Connect);
		}

		/// <summary>
		/// Update the MapObject linked to the islet
		/// </summary>
		/// <param name="isletLink"></param>
		/// <returns></returns>
		private int UpdateIsletGeometry(IsletLink isletLink)
		{
			// The SQL comparison already found identical WKB, so nothing is written and 0 is
			// counted.
			if (isletLink.IsBellatroWKBEqual)
			{
				return 0;
			}
			MapObjectDalService mapObjectDalService = new MapObjectDalService();

			PVMapObject alrarixIsletMapObject = MapObjectDalService.LoadMapObject(isletLink.ALRARIXIsletMapObjectId, Connect, BusinessResult);

			// A missing ALRARIX shape counts as not updated.
			if (alrarixIsletMapObject == null)
			{
				return 0;
			}

			// Reuses the loaded ALRARIX shape but writes it over the standard islet's existing map
			// object.
			alrarixIsletMapObject.Id = isletLink.StandardIsletMapObjectId.Value;

			alrarixIsletMapObject.ObjectBusinessKindId = GetIsletObjectBusinessKindId();

			// Returns 1 after the call regardless of what UpdateMapObject reported. Callers reach
			// this only when StandardIsletMapObjectId has a value, which the .Value above relies
			// on.
			mapObjectDalService.UpdateMapObject(alrarixIsletMapObject, Guid.Empty, false, BusinessResult);


			return 1;
		}

		/// <summary>
		/// Load the link between the ALRARIX islet and its standard islet
		/// </summary>
		/// <param name="alrarixIsletId"></param>
		/// <param name="connect"></param>
		/// <param name="businessResult"></param>
		/// <returns></returns>
		private static IsletLink GetIsletAssociation(Guid alrarixIsletId, Progiciel.Data.Connect connect, BusinessResult businessResult)
		{
			IsletLink isletLink = null;
			using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(connect, businessResult))
			{
				// The LEFT JOIN keeps standard islets without a shape. For those, the CASE
				// compares against NULL and yields 0, so IsBellatroWKBEqual is false.
				string req = @"SELECT
                                    StandardIslet.Id as StandardIsletId, 
                                    StandardIslet.MapObjectId as StandardIsletMapObjectId,
                                    ALRARIXIslet.MapObjectId as ALRARIXIsletMapObjectId,
                                    CASE WHEN ALRARIXIsletMapObject.BellatroWKB = StandardIsletMapObject.BellatroWKB 
                                        THEN 1 
                                        ELSE 0 
                                    END as IsBellatroWKBEqual
                            FROM PV.Islet as ALRARIXIslet 
                            INNER JOIN PV.Islet as StandardIslet 
                                ON ALRARIXIslet.Code = StandardIslet.Code
                                AND ALRARIXIslet.FarmId = StandardIslet.FarmId
                                AND ALRARIXIslet.HarvestYearId = StandardIslet.HarvestYearId
                            INNER JOIN PV.MapObject as ALRARIXIsletMapObject 
                                ON ALRARIXIsletMapObject.Id = ALRARIXIslet.MapObjectId
                            LEFT OUTER JOIN PV.MapObject as StandardIsletMapObject 
                                ON StandardIsletMapObject.Id = StandardIslet.MapObjectId
                            WHERE ALRARIXIslet.Id = @ALRARIXIsletId
                            AND ALRARIXIslet.PVIsletKindId = @RPGPVIsletKindId
                            AND StandardIslet.PVIsletKindId = @IsletPVIsletKindId
                            AND ALRARIXIslet.DomainId = @DomainId
                            AND StandardIslet.DomainId = @DomainId;";

				using (DataAccessCommand cmd = session.CreateSqlCommand(req))
				{
					cmd.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
					cmd.SetParam("@ALRARIXIsletId", alrarixIsletId);
					cmd.SetParam("@RPGPVIsletKindId", (int)PVIsletKinds.ALRARIX);
					cmd.SetParam("@IsletPVIsletKindId", (int)PVIsletKinds.Standard);

					using (DataAccessReaderResult reader = cmd.ExecuteReader())
					{
						if (reader.Read())
						{
							isletLink = new IsletLink()
							{
								StandardIsletId = reader.GetGuidValue("StandardIsletId"),
								StandardIsletMapObjectId = reader.GetNullableValue<Guid>("StandardIsletMapObjectId"),
								ALRARIXIsletMapObjectId = reader.GetGuidValue("ALRARIXIsletMapObjectId"),
								IsBellatroWKBEqual = reader.GetValue<int>("IsBellatroWKBEqual") != 0
							};
						}
					}
				}

				if (businessResult.IsSuccess)
				{
					session.Complete();
				}
			}
			return isletLink;
		}

		#endregion
	}
}
