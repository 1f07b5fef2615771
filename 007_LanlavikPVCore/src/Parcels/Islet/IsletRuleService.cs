/*
 * Assigns islet codes and applies the business checks on islets, reporting failures as violations
 * on a BusinessResult. AssignCode and AssignANCode number new islets per harvest year, farm and
 * kind, continuing from the last stored code and skipping reserved values. CheckIslets runs code
 * uniqueness, the farm-change check for standard islets and the ANCode length check.
 * CheckAllowedUpdateFarm consults CheckIsletUsed first and queries further only for islets that
 * plots refer to. While the lazily created SyncIsletRuleService reports that it is synchronizing,
 * failures become sync messages instead of user errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Parcels.Islet
{
	public class IsletRuleService : ServiceBase
	{
		#region SyncIsletRuleService

		private SyncIsletRuleService _syncIsletRuleService;

		/// <summary>
		/// Created on first access and then reused by this instance. Its IsSynchronizing flag
		/// decides how CheckAllowedUpdateFarm reports failures.
		/// </summary>
		public SyncIsletRuleService SyncIsletRuleService
		{
			get
			{
				if (_syncIsletRuleService == null)
				{
					_syncIsletRuleService = new SyncIsletRuleService();
				}
				return _syncIsletRuleService;
			}
		}

		#endregion

		#region AssignCode

		/// <summary>
		/// Numbers islets sequentially within each (HarvestYearId, FarmId, PVIsletKind) group,
		/// starting after the group's highest stored code. The reserved set is shared by all groups
		/// and may be null. Example: last code 7, reserved {8, 10}, three islets receive 9, 11 and
		/// 12.
		/// </summary>
		public static void AssignCode(IEnumerable<Common.Parcels.Islet.Islet> islets, HashSet<int> reservedCodes, ConnectBase connect, BusinessResult br)
		{
			if (!islets.Any()) { return; }
			using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(connect, br))
			{
				foreach (IGrouping<Tuple<Guid, Guid, PVIsletKinds>, Common.Parcels.Islet.Islet> islets_grp in islets.GroupBy(item => Tuple.Create(item.HarvestYearId, item.FarmId, item.PVIsletKind)))
				{
					// The tuple holds HarvestYearId, FarmId and kind in that order, so Item2
					// (farm) and Item1 (year) are passed in GetLastCode's order.
					int firstcode = IsletDalService.GetLastCode(islets_grp.Key.Item2, islets_grp.Key.Item1, islets_grp.Key.Item3, session.Connection, br) + 1;
					foreach (Common.Parcels.Islet.Islet islet in islets_grp)
					{
						//On s'assure qu'on n'utilise pas de codes réservés.
						if (reservedCodes != null)
						{
							while (reservedCodes.Contains(firstcode)) { firstcode++; }
						}

						islet.Code = firstcode;
						firstcode++;
					}
				}
				// Completed unconditionally, even if a GetLastCode call added errors to br.
				session.Complete();
			}
		}

		/// <summary>
		/// Same numbering as AssignCode, but on a long rendered with invariant culture, and
		/// reserved values are compared as those strings. Example: last ANCode 99 and reserved
		/// {"100"} give "101".
		/// </summary>
		public static void AssignANCode(IEnumerable<Common.Parcels.Islet.Islet> islets, HashSet<string> reservedCodes, ConnectBase connect, BusinessResult br)
		{
			if (!islets.Any()) { return; }
			using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(connect, br))
			{
				foreach (IGrouping<Tuple<Guid, Guid, PVIsletKinds>, Common.Parcels.Islet.Islet> islets_grp in islets.GroupBy(item => Tuple.Create(item.HarvestYearId, item.FarmId, item.PVIsletKind)))
				{
					long firstcode = IsletDalService.GetLastANCode(islets_grp.Key.Item2, islets_grp.Key.Item1, islets_grp.Key.Item3, session.Connection, br) + 1;
					foreach (Common.Parcels.Islet.Islet islet in islets_grp)
					{
						//On s'assure qu'on n'utilise pas de codes réservés.
						if (reservedCodes != null)
						{
							while (reservedCodes.Contains(firstcode.ToString(CultureInfo.InvariantCulture))) { firstcode++; }
						}
						islet.ANCode = firstcode.ToString(CultureInfo.InvariantCulture);
						firstcode++;
					}
				}
				session.Complete();
			}
		}
		#endregion

		#region CheckIslets

		/// <summary>
		///   Check the queries information of the specified islets
		/// </summary>
		/// <param name="islets">The islets to check</param>
		/// <param name="functionManager">A function manager containing at least the function 239</param>
		/// <param name="businessResult">
		///   The result which will contain violations if some islets from the specified list are not
		///   valid
		/// </param>
		/// <param name="connect">The connection to use to check the specified islets</param>
		public void CheckIslets(IList<Common.Parcels.Islet.Islet> islets, FunctionManagerBase functionManager, BusinessResult businessResult, ConnectBase connect = null)
		{
			// functionManager is not null-checked here, yet it is dereferenced for every islet, so
			// it must be supplied.
			ParameterHelper.CheckNullParameter(islets, "islets");
			if (businessResult == null) { businessResult = new BusinessResult(); }

			using (var session = new DataAccessSession<SqlDataExceptionHandlerIslet>(connect, businessResult))
			{
				// on vérifie les codes
				CheckCodeUnicity.Run(islets, session.Connection, businessResult, functionManager);

				foreach (Common.Parcels.Islet.Islet islet in islets)
				{
					// modification de la clé d'îlot => contrôle utilisation
					if (islet.PVIsletKind == PVIsletKinds.Standard)
					{
						// If the session connection is not a Connect, the cast passes null.
						CheckAllowedUpdateFarm(islet, businessResult, session.Connection as Connect);
					}

					// On contrôle que le code ANG est compris dans les 10 caractères
					if (functionManager.GetFunction("239").RightType != RightType.AccessDenied)
					{
						// Up to exactly 10 characters passes. The offending code is passed as the
						// message argument.
						if (islet.ANCode != null && islet.ANCode.Length > 10)
						{
							String[] strAlrarixIsletNumber = { islet.ANCode };
							businessResult.EntitiesRef[islet].PropertiesRef["ANCode"].Violations.
								Add(BusinessErrorKindsPV.EntityRef.LoadingError, BusinessViolationLevel.UserError, "Core.Parcels.Islet.Message.NGCInvalidData", strAlrarixIsletNumber);
						}
					}

				}

				session.Complete();
			}
		}

		#endregion

		#region CheckAllowedUpdateFarm

		/// <summary>
		/// Check if the farm of islet is allowed to be updated.
		/// </summary>
		/// <param name="islet"></param>
		/// <param name="businessResult"></param>
		/// <param name="connect"></param>
		public void CheckAllowedUpdateFarm(Common.Parcels.Islet.Islet islet, BusinessResult businessResult, ConnectBase connect = null)
		{
			ParameterHelper.CheckNullParameter(islet, "islet");
			// This result is private: it only decides whether the farm query runs, and its
			// violations are not copied into businessResult.
			CheckIsletUsed(islet.Id, out BusinessResult myBusinessResult, connect);
			if (myBusinessResult.HasViolations())
			{
				if (businessResult == null) { businessResult = new BusinessResult(); }
				using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(connect, businessResult))
				{
					string req = @"IF EXISTS (SELECT PV.Islet.Id
			                                    FROM PV.Islet
			                                    WHERE PV.Islet.Id = @Id
                                                AND PV.Islet.FarmId = @FarmId
                                                AND PV.Islet.DomainId = @DomainId)
                                        SELECT 1
                                    ELSE
                                        SELECT 0;";

					using (DataAccessCommand cmd = session.CreateSqlCommand(req))
					{
						cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", islet.Id));
						cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", islet.FarmId));
						cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

						DataAccessScalarResult res = cmd.ExecuteScalar();
						int value = res.CommandResultAsInt.Value;
						if (value == 0)
						{
							// Outside synchronization the violation goes on FarmId; during
							// synchronization a sync message is recorded instead.
							if (!SyncIsletRuleService.IsSynchronizing)
							{
								businessResult.EntitiesRef[islet].PropertiesRef["FarmId"].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.UserError, "Core.Parcels.Islet.Message.IsletsUsedCantUpdateFarm");
							}
							else
							{
								SyncIsletRuleService.AddBusinessSyncMessage(islet, new SyncIsletMessageParameters { MessageId = "Core.Parcels.Islet.Message.UsedIsletSyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.IsletRef.UsedIslet }, session.Connection as Connect, businessResult);
							}
						}
					}
					session.Complete();
				}
			}
		}

		#endregion

		#region SetUnicity

		/// <summary>
		/// Renseigne le code pour l'unicité sur l'îlot
		/// </summary>
		/// <param name="islet"></param>
		/// <param name="businessResult"></param>
		public void SetUnicity(Common.Parcels.Islet.Islet islet, IsletCollection islets, BusinessResult businessResult)
		{
			//Si pour l'ilot courant il faut remplir le code d'unicité
			if (businessResult == null)
				businessResult = new BusinessResult();

			var busRes = new BusinessResult();
			// Loaded with a null connection into its own result, then merged, so a lookup error
			// leaves islet.Code unchanged.
			int code = IsletDalService.GetLastCode(islet.FarmId, islet.HarvestYearId, islet.PVIsletKind, null, busRes);
			businessResult.Merge(busRes);
			if (businessResult.IsSuccess)
			{
				foreach (Common.Parcels.Islet.Islet otherIslet in islets)
				{
					if (otherIslet.Code != null)
					{
						if (otherIslet.Code.Value > code)
						{
							code = otherIslet.Code.Value;
						}
					}
				}
				islet.Code = code + 1;
			}
		}

		#endregion

		#region CheckIsletUsed

		/// <summary>
		/// vérifie si l'îlôt peut etre supprimé
		/// </summary>
		/// <param name="isletId"></param>
		/// <param name="businessResult"></param>
		/// <param name="connect"></param>
		private static void CheckIsletUsed(Guid isletId, out BusinessResult businessResult, ConnectBase connect)
		{
			ParameterHelper.CheckNullParameter(isletId, "isletId");

			businessResult = new BusinessResult();
			using (DataAccessSession<SqlDataExceptionHandlerIslet> session = new DataAccessSession<SqlDataExceptionHandlerIslet>(connect, businessResult))
			{
				string req = @"IF EXISTS (SELECT PV.Plot.Id
			                                    FROM PV.Plot
			                                    WHERE PV.Plot.IsletId = @Id
                                                AND PV.Plot.DomainId = @DomainId)
                                        SELECT 1
                                    ELSE
                                        SELECT 0;";

				using (DataAccessCommand cmd = session.CreateSqlCommand(req))
				{
					cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", isletId));
					cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

					DataAccessScalarResult res = cmd.ExecuteScalar();
					int value = res.CommandResultAsInt.Value;
					if (value == 1)
					{
						Common.Parcels.Islet.Islet usedIslet = new Common.Parcels.Islet.Islet();
						usedIslet.Id = isletId;
						businessResult.EntitiesRef[usedIslet].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError, BusinessViolationLevel.UserError, "Core.Parcels.Islet.Message.IsletsUsed");
					}
				}

				session.Complete();
			}
		}

		#endregion

		#region CheckLinkedData
		/// <summary>
		/// Check the linked entities (city...) existence.
		/// Checks the metiers corresponding data is present on the islets.
		/// </summary>
		/// <param name="islets"></param>
		/// <param name="businessResult"></param>
		public void CheckLinkedData(IsletCollection islets, BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(islets, "islets");

			if (businessResult == null)
				businessResult = new BusinessResult();

			if (islets.Any())
			{
				IsletCollection citiesToSync = new IsletCollection(islets.Where(islet => !string.IsNullOrEmpty(islet.CityId)));

				SyncIsletRuleService.CheckExistingData(citiesToSync, islet => new Guid(islet.CityId), new SyncIsletMessageParameters { MessageId = "Core.Parcels.Islet.Message.DeletedCitySyncMessage", ErrorKind = BusinessErrorKindsPV.Sync.CommonRef.DescriptionDataDeleted }, "PV.City", "Id", businessResult);
			}
		}
		#endregion
	}
}
