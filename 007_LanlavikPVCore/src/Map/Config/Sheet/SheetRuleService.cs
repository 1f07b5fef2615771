/*
 * Validates a batch of sheets before they are saved, and records every problem as a violation in
 * the given BusinessResult instead of throwing. Check first looks for name clashes inside the
 * batch. It then loads the stored sheets once into an Id-keyed dictionary, which the later checks
 * share, and compares the incoming names against them. Next it asks the database which sheets in
 * the batch are vector sheets that already hold map objects, and for those sheets it rejects any
 * change of RightLinkLevel or SheetBusinessKind. All name comparisons ignore case and use the
 * current culture.
 */
using System.Data;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Config.Sheet;
using System.Collections.Generic;
using System.Globalization;
using Lanlavik.Data.Internal;
using Lanlavik.PV.Common.BusinessFilter;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Map.Config.Sheet
{
    public static class SheetRuleService
    {
        /// <summary>
        /// Runs each check in turn and adds violations to br, keyed by the sheet instance. It
        /// returns nothing, so callers must inspect br to learn whether the batch passed.
        /// </summary>
        public static void Check(IList<Common.Map.Config.Sheet.Sheet> sheets, Connect conn, BusinessResult br)
        {
            // A sheet is flagged here once for each earlier sheet in the batch that has the same
            // name, so the first sheet of each name is never flagged.
            foreach (Common.Map.Config.Sheet.Sheet sh in GetDuplicateNames(sheets))
            {
                br.EntitiesRef[sh].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.error, "Core.Map.Config.Sheet.Message.SheetNameUnicityError", sh.Name);
            }

            // Loads every stored sheet at Basic info level with ApplyRights off, then keys them by
            // Id. ToDictionary throws if two loaded sheets share an Id.
            SheetFilter filter = new SheetFilter();
            filter.FilterInfoLevels = Lanlavik.PV.Common.BusinessFilter.FilterInfoLevels.Basic;
            filter.ApplyRights = false;
            Dictionary<System.Guid, Common.Map.Config.Sheet.Sheet> dbSheets = new SheetDalService().LoadSheets(filter, br).ToDictionary(item => item.Id);

            foreach (Common.Map.Config.Sheet.Sheet sh in GetDuplicateNamesDb(sheets, dbSheets))
            {
                br.EntitiesRef[sh].PropertiesRef["Name"].Violations.Add(BusinessErrorKindsPV.FieldRef.Unicity, BusinessViolationLevel.error, "Core.Map.Config.Sheet.Message.SheetNameUnicityError", sh.Name);
            }

            // The used-sheet query reports into its own result, which is then merged into br so
            // that its errors reach the caller.
            BusinessResult brSub = new BusinessResult();
            HashSet<System.Guid> usedSheets = new HashSet<System.Guid>(GetUsedSheets(sheets.Select(item => item.Id), conn, brSub));
            br.Merge(brSub);

            // This check and the next only look at sheets that already exist in storage and are in
            // use; a new sheet or an unused one may change freely.
            foreach (Common.Map.Config.Sheet.Sheet sh in GetInvalidRightLinkLevelUpdate(sheets, dbSheets, usedSheets))
            {
                br.EntitiesRef[sh].PropertiesRef["RightLinkLevel"].Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency, BusinessViolationLevel.error, "Core.Map.Config.Sheet.Message.SheetRightLinkLevelConsistencyError", sh.Name);
            }

            foreach (Common.Map.Config.Sheet.Sheet sh in GetInvalidSheetBusinessKindUpdate(sheets, dbSheets, usedSheets))
            {
                // This violation is attached to the Id property of the sheet's SheetBusinessKind
                // child entity, not to the sheet itself.
                br.EntitiesRef[sh].PropertiesRef["SheetBusinessKind"].
                EntityChildRef[sh.SheetBusinessKind].PropertiesRef["Id"].Violations.Add(
                    BusinessErrorKinds.ApplicationBase, BusinessViolationLevel.error, "Core.Map.Config.Sheet.Message.SheetHasGeometryTypeError");
            }
        }        

        private static bool AreSameName(string name1, string name2)
        {
            return string.Compare(name1, name2, true, CultureInfo.CurrentCulture) == 0;            
        }

        /// <summary>
        /// Compares every pair i &lt; j and yields the later sheet. Example with names "A", "a",
        /// "A": pair (0,1) yields "a", pair (0,2) yields the third sheet, and pair (1,2) yields the
        /// third sheet again, so that sheet is reported twice.
        /// </summary>
        private static IEnumerable<Common.Map.Config.Sheet.Sheet> GetDuplicateNames(IList<Common.Map.Config.Sheet.Sheet> sheets)
        {
            for (int i = 0; i < sheets.Count; i++)
            {
                for(int j = i + 1; j < sheets.Count; j++)
                {
                    if (AreSameName(sheets[i].Name, sheets[j].Name))
                    {
                        yield return sheets[j];
                    }
                }
            }
        }

        private static IEnumerable<Common.Map.Config.Sheet.Sheet> GetDuplicateNamesDb(IList<Common.Map.Config.Sheet.Sheet> sheets, Dictionary<System.Guid, Common.Map.Config.Sheet.Sheet> dbSheets)
        {
            foreach(Common.Map.Config.Sheet.Sheet sheet in sheets)
            {                
                // otherSheet is this sheet's own stored copy. It is null when the sheet is new.
                dbSheets.TryGetValue(sheet.Id, out Common.Map.Config.Sheet.Sheet otherSheet);

                // Names are compared with the stored names only, not with other renames in the
                // same batch. Example: stored X is "North". If the batch renames X to "East" and Y
                // to "North", Y is still flagged.
                if (dbSheets.Values.FirstOrDefault(item => AreSameName(item.Name, sheet.Name)) != null)
                {
                    // A new sheet is flagged on any clash. An existing sheet is flagged only when
                    // a stored sheet other than itself has the same name.
                    if (otherSheet == null || dbSheets.Values.Any(item => item.Id != sheet.Id && AreSameName(item.Name, sheet.Name)))
                    {
                        yield return sheet;
                    }
                }                
            }
        }

        private static IEnumerable<Common.Map.Config.Sheet.Sheet> GetInvalidRightLinkLevelUpdate(IList<Common.Map.Config.Sheet.Sheet> sheets, Dictionary<System.Guid, Common.Map.Config.Sheet.Sheet> dbSheets, HashSet<System.Guid> usedSheets)
        {
            // A sheet is reported only if it has a stored copy, its RightLinkLevel differs from
            // that copy, and GetUsedSheets listed it.
            foreach(Common.Map.Config.Sheet.Sheet sheet in sheets)
            {
                if (dbSheets.TryGetValue(sheet.Id, out Common.Map.Config.Sheet.Sheet dbSheet) && dbSheet.RightLinkLevel != sheet.RightLinkLevel && usedSheets.Contains(sheet.Id))
                {
                    yield return sheet;
                }
            }
        }

        private static IEnumerable<Common.Map.Config.Sheet.Sheet> GetInvalidSheetBusinessKindUpdate(IList<Common.Map.Config.Sheet.Sheet> sheets, Dictionary<System.Guid, Common.Map.Config.Sheet.Sheet> dbSheets, HashSet<System.Guid> usedSheets)
        {
            foreach (Common.Map.Config.Sheet.Sheet sheet in sheets)
            {
                // SheetBusinessKind.Id is read on both the stored and the incoming sheet with no
                // null check, so both must carry a business kind.
                if (dbSheets.TryGetValue(sheet.Id, out Common.Map.Config.Sheet.Sheet dbSheet) && dbSheet.SheetBusinessKind.Id != sheet.SheetBusinessKind.Id && usedSheets.Contains(sheet.Id))
                {
                    yield return sheet;
                }
            }
        }

        /// <summary>
        /// Returns the ids from sheetIds whose current-domain Sheet_Domain row belongs to a VECTOR
        /// business kind and has at least one row in MapObject or MapObjectSecondaryDomain. Ids
        /// that have no matching row are simply left out. SQL errors go into br.
        /// </summary>
        public static List<System.Guid> GetUsedSheets(IEnumerable<System.Guid> sheetIds, Connect conn, BusinessResult br)
        {
            // Business kinds may belong either to the current domain or to the shared Lanlavik
            // domain, so both domain ids are allowed in the join. TOP 1 with ISNULL gives 1 or 0
            // without counting every row.
            const string query = @"
SELECT SD.SheetId, 
   ISNULL((SELECT TOP 1 1 FROM PV.MapObject WHERE DomainId = SD.DomainId AND SheetId = SD.SheetId), 0) AS HaveMapObject,
   ISNULL((SELECT TOP 1 1 FROM PV.MapObjectSecondaryDomain WHERE DomainId = SD.DomainId AND SheetId = SD.SheetId), 0) AS HaveMapObjectSecondaryDomain
FROM PV.Sheet_Domain SD
	INNER JOIN PV.Sheet S ON SD.SheetId = S.Id AND SD.DomainId = S.DomainId
		INNER JOIN PV.SheetBusinessKind SBK ON S.SheetBusinessKindId = SBK.Id AND SBK.DomainId IN (@LanlavikDomainId, @DomainId)
WHERE
	SD.DomainId = @DomainId
	AND SBK.Type = 'VECTOR'
    AND SD.SheetId IN (SELECT Id FROM @SheetIds)
";

            List<System.Guid> usedSheets = new List<System.Guid>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(conn, br))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand accessCmd = session.CreateSqlCommand(query))
                {
                    accessCmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    accessCmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    accessCmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SheetIds", sheetIds));

                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult readerAccess = accessCmd.ExecuteReader())
                    {
                        while (readerAccess.Read())
                        {
                            // Column order follows the SELECT: 0 is SheetId, 1 is the MapObject
                            // flag, and 2 is the secondary-domain flag. Both flags are always 0 or
                            // 1.
                            var sheetId = readerAccess.GetGuid(0);

                            if (readerAccess.GetInt32(1) != 0 || readerAccess.GetInt32(2) != 0)
                            {
                                usedSheets.Add(sheetId);
                            }
                        }
                    }

                    // The session is completed only if br is still successful. An error recorded
                    // earlier in br, even one that does not come from this query, also leaves it
                    // uncompleted.
                    if (br.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return usedSheets;
        }
    }
}
