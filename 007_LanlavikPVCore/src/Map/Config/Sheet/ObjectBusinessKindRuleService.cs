using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Sync;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
	/// <summary>
	/// Service regroupant les règles métier concernant les types d'objets cartographiques.
	/// </summary>
	public class ObjectBusinessKindRuleService : ServiceBase
	{
		#region Méthodes Publiques

		/// <summary>
		/// Retourne les liaisons existantes passées en paramètres dans la collection <paramref name="objectBusinessKindSheetBusKinds" />.
		/// </summary>
		/// <param name="objectBusinessKindSheetBusKinds">La collection des liaisons.</param>
		/// <param name="connect">La connexion.</param>
		/// <param name="businessResult">L'objet qui retourne les violations métier survenus.</param>
		/// <returns>Une collection contenant les liaisons existantes.</returns>
		public ObjectBusinessKindSheetBusKindCollection GetExistingObjectBusinessKindSheetBusKind(
			ObjectBusinessKindSheetBusKindCollection objectBusinessKindSheetBusKinds,
			Progiciel.Data.Connect connect,
			BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(objectBusinessKindSheetBusKinds, nameof(objectBusinessKindSheetBusKinds));

			// A null result still receives the violations from the existence check, so a missing
			// one is replaced by a local instance and the violations are then lost to the caller.
			if (businessResult == null)
				businessResult = new BusinessResult();

			List<KeyValuePair<Guid, Guid>> objectBusinessKindSheetBusKindIds = new List<KeyValuePair<Guid, Guid>>();

			ObjectBusinessKindSheetBusKindCollection result = null;

			foreach (ObjectBusinessKindSheetBusKind obj in objectBusinessKindSheetBusKinds)
				objectBusinessKindSheetBusKindIds.Add(new KeyValuePair<Guid, Guid>(obj.ObjectBusinessKindId, obj.SheetBusinessKindId));

			// The pair is matched against the two key columns of PV.ObjectBusKind_SheetBusKind;
			// any violation raised here makes the method return null instead of an empty
			// collection.
			List<KeyValuePair<Guid, Guid>> existingIds = new CommonRuleService().GetExistingIds(objectBusinessKindSheetBusKindIds, "PV.ObjectBusKind_SheetBusKind", nameof(ObjectBusinessKindSheetBusKind.ObjectBusinessKindId), nameof(ObjectBusinessKindSheetBusKind.SheetBusinessKindId), DataKinds.PV, connect, businessResult);

			if (!businessResult.HasViolations())
			{
				result = new ObjectBusinessKindSheetBusKindCollection();

				// Iterating the input rather than existingIds keeps the caller's objects and
				// order, and an input holding the same pair twice yields it twice.
				foreach (ObjectBusinessKindSheetBusKind obj in objectBusinessKindSheetBusKinds)
				{
					if (existingIds.Any(item => item.Key == obj.ObjectBusinessKindId && item.Value == obj.SheetBusinessKindId))
						result.Add(obj);
				}
			}
			return result;
		}

		/// <summary>
		/// Retourne les liaisons non existantes passées en paramètres dans la collection <paramref name="objectBusinessKindSheetBusKinds" />.
		/// </summary>
		/// <param name="objectBusinessKindSheetBusKinds">La collection des liaisons.</param>
		/// <param name="connect">La connexion.</param>
		/// <param name="businessResult">L'objet qui retourne les violations métier survenus.</param>
		/// <returns>Une collection contenant les liaisons non existantes.</returns>
		public ObjectBusinessKindSheetBusKindCollection GetUnExistingObjectBusinessKindSheetBusKind(
			ObjectBusinessKindSheetBusKindCollection objectBusinessKindSheetBusKinds,
			Progiciel.Data.Connect connect,
			BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(objectBusinessKindSheetBusKinds, nameof(objectBusinessKindSheetBusKinds));

			// A null result gets a local instance so the existence check always has somewhere to
			// report violations.
			if (businessResult == null)
				businessResult = new BusinessResult();

			List<KeyValuePair<Guid, Guid>> objectBusinessKindSheetBusKindIds = new List<KeyValuePair<Guid, Guid>>();

			ObjectBusinessKindSheetBusKindCollection result = null;

			foreach (ObjectBusinessKindSheetBusKind obj in objectBusinessKindSheetBusKinds)
				objectBusinessKindSheetBusKindIds.Add(new KeyValuePair<Guid, Guid>(obj.ObjectBusinessKindId, obj.SheetBusinessKindId));

			List<KeyValuePair<Guid, Guid>> existingIds = new CommonRuleService().GetExistingIds(objectBusinessKindSheetBusKindIds, "PV.ObjectBusKind_SheetBusKind", nameof(ObjectBusinessKindSheetBusKind.ObjectBusinessKindId), nameof(ObjectBusinessKindSheetBusKind.SheetBusinessKindId), DataKinds.PV, connect, businessResult);

			// Except compares the pairs by value and also removes duplicate pairs, but the loop
			// below still adds each input object whose pair is missing.
			List<KeyValuePair<Guid, Guid>> notExistingIds = objectBusinessKindSheetBusKindIds.Except(existingIds).ToList();

			// On violation null is returned, so callers must tell null (check failed) apart from
			// an empty collection (every link exists).
			if (!businessResult.HasViolations())
			{
				result = new ObjectBusinessKindSheetBusKindCollection();

				foreach (ObjectBusinessKindSheetBusKind obj in objectBusinessKindSheetBusKinds)
				{
					if (notExistingIds.Any(item => item.Key == obj.ObjectBusinessKindId && item.Value == obj.SheetBusinessKindId))
						result.Add(obj);
				}
			}
			return result;
		}
		#endregion Méthodes Publiques

		#region Méthodes Statiques

		/// <summary>
		/// Permet de connaître les types d'objets cartographique utilisés : ils ont des données cartographiques liées.
		/// </summary>
		/// <param name="ids">Identifiants des types d'objets cartographiques à contrôler.</param>
		/// <param name="connect">Connexion à utiliser.</param>
		/// <param name="br">L'objet résultat de l'exécution des règles métier.</param>
		/// <returns>Liste des identifiants des types d'objets cartographiques utilisés.</returns>
		public static List<Guid> GetUsed(IList<Guid> ids, Lanlavik.Data.ConnectBase connect, BusinessResult br)
		{
			// An empty list returns early without a database round trip, which also avoids a table
			// parameter with no rows.
			if (ids.Count == 0) return new List<Guid>();

			// The "0 = 1" seed lets every map object table be appended as an OR clause without
			// special-casing the first one; with no tables, no id is returned.
			StringBuilder sbSelect = new StringBuilder("""
SELECT Ids.Id AS UsedId
FROM @ObjectBusinessKindIds Ids
WHERE
    0 = 1
""");

			// Every value of MapObjectTables is checked, so a new table enum value is covered
			// automatically; the table name is inserted into the SQL text, not passed as a
			// parameter.
			foreach (MapObjectTables mapObjectTable in Enum.GetValues(typeof(MapObjectTables)))
			{
				string tableName = MapObjectDalService.GetTableName(mapObjectTable);
				sbSelect.Append($"""

    OR EXISTS (SELECT 1 FROM {tableName} WHERE DomainId = @DomainId AND ObjectBusinessKindId = Ids.Id)
""");
			}

			return SqlQueryService.ExecuteReader<Guid>(sbSelect.ToString(), "UsedId", connect, br,
				SqlQueryService.CreateDomainIdParameter(),
				SqlQueryService.CreateGuidTableParameter("@ObjectBusinessKindIds", ids));
		}

		/// <summary>
		/// Détermine s'il existe des données différentes du type géométrique attendu pour les types d'objets cartographiques donnés.
		/// </summary>
		/// <param name="obks">Types d'objets cartographiques à tester.</param>
		/// <param name="conn">Connexion à utiliser.</param>
		/// <param name="br">L'objet résultat de l'exécution des règles métier.</param>
		/// <returns>Liste des identifiants des types d'objets cartographiques dont le type géométrique change.</returns>
		public static List<Guid> GetChangingGeometryType(IList<ObjectBusinessKind> obks, ConnectBase conn, BusinessResult br)
		{
			// No ids means nothing can change geometry, so the query is skipped.
			if (obks.Count == 0) return new List<Guid>();

			string sqlSelect = """

SELECT Id
FROM @Ids Ids
    INNER JOIN PV.ObjectBusinessKind OBK ON Ids.Value1 = OBK.Id
WHERE
    OBK.DomainId = @DomainId
    AND OBK.MapObjectKindId <> Ids.Value2

""";

			// Value2 carries the geometry type cast to int and is compared with MapObjectKindId,
			// so both must share the same numbering; only kinds already stored in the current
			// domain can be returned.
			return SqlQueryService.ExecuteReader<Guid>(sqlSelect, "Id", conn, br,
				SqlQueryService.CreateDomainIdParameter(),
				SqlQueryService.CreateNListParameter("@Ids", obks.Select(item => Tuple.Create(item.Id, (int)item.GeometryType))));
		}

		/// <summary>
		/// Adds a usage violation on object business kinds corresponding to the IDs.
		/// </summary>
		/// <param name="ids">IDs of used object business kinds.</param>
		/// <param name="br">The business result object.</param>
		public static void AddUsedViolations(IEnumerable<Guid> ids, BusinessResult br)
		{
			foreach (Guid id in ids)
			{
				// A bare entity with only Id set serves as the key into EntitiesRef, so the lookup
				// depends on entity identity being based on Id.
				ObjectBusinessKind obk = new ObjectBusinessKind();
				obk.Id = id;
				br.EntitiesRef[obk].Violations.Add(BusinessErrorKindsPV.EntityRef.UsingError);
			}
		}
		#endregion
	}
}
