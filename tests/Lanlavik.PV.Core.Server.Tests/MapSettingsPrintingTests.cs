/*
 * Exercises map and printing rules that run without a database, calling each rule with objects
 * built in memory. Private or internal static members are reached by reflection and invoked with a
 * null target. The SQL error handlers map a constraint name to a message key. They place the
 * violation either on the entity given or on the result itself when no entity is passed. One test
 * sets the static ServiceContext.Current, which stays set for later tests on the same thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Printing.Document;
using Lanlavik.Rights;
using Xunit;
using AsyncPrintingSettings = Lanlavik.PV.Common.Settings.AsyncPrintingSettings;
using DocumentCategory = Lanlavik.PV.Common.Printing.Document.DocumentCategory;
using MapSheet = Lanlavik.PV.Common.Map.Config.Sheet.Sheet;
using SqlDataExceptionHandlerAsyncPrintingSettings = Lanlavik.PV.Core.Printing.DocumentCategory.SqlDataExceptionHandlerAsyncPrintingSettings;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// Map and printing jobs that run without SQL Server: who may add a sheet, a sheet named as another stored one, the SQL
/// errors of map objects, documents and scheduled printing settings turned into business violations, the format of a
/// document category's code, and the blocks the map services send their objects in.
/// </summary>
public class MapSettingsPrintingTests
{
    /// <summary>
    /// Builds a rights lookup from (id, right) pairs, keyed by the id's invariant-culture string
    /// because the lookup is asked by string. An id that is not listed gives null.
    /// </summary>
    private static Func<string, IFunction> Rights(params (int Id, RightType Right)[] functions)
    {
        var byId = functions.ToDictionary(f => f.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), f => (IFunction)new Function(f.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), f.Right));
        return id => byId.TryGetValue(id, out IFunction function) ? function : null;
    }

    [Fact]
    public void CanAddSheet_needs_the_functional_right_and_the_right_of_the_level_the_sheet_is_linked_at()
    {
        // Functional right 10, domain right 20, farm-group right 30, farm right 40.
        var readAll = Rights((10, RightType.Read), (20, RightType.Read), (30, RightType.Read), (40, RightType.Read));
        var noFarmGroup = Rights((10, RightType.Read), (20, RightType.Read), (30, RightType.None));
        var noFunctional = Rights((20, RightType.Read), (30, RightType.Read), (40, RightType.Read));

        // With read rights everywhere, a vector sheet linked at farm-group level is allowed.
        Assert.True(SheetRule.CanAddSheet(10, 20, 30, 40, RightLinkLevel.FarmGroup, readAll, SheetBusinessKindType.Vector));
        // With noFarmGroup, where right 30 is None, the same call is refused, because the
        // farm-group level needs its own right.
        Assert.False(SheetRule.CanAddSheet(10, 20, 30, 40, RightLinkLevel.FarmGroup, noFarmGroup, SheetBusinessKindType.Vector));
        // At domain level only rights 10 and 20 count. Both are Read in noFarmGroup, so the
        // missing farm-group right does not matter.
        Assert.True(SheetRule.CanAddSheet(10, 20, 30, 40, RightLinkLevel.Domain, noFarmGroup, SheetBusinessKindType.Vector));
        // At farm level right 40 is needed, and noFarmGroup does not list it. The lookup gives
        // null and the sheet is refused.
        Assert.False(SheetRule.CanAddSheet(10, 20, 30, 40, RightLinkLevel.Farm, noFarmGroup, SheetBusinessKindType.Vector));
        // Without functional right 10 the answer is false.
        Assert.False(SheetRule.CanAddSheet(10, null, null, null, RightLinkLevel.Domain, noFunctional, SheetBusinessKindType.Vector));
        // A kind with no functional right, or a level with no right of its own, asks nothing more.
        Assert.True(SheetRule.CanAddSheet(0, null, null, null, RightLinkLevel.Farm, Rights(), SheetBusinessKindType.Vector));
        // The level is farm group but no farm-group right id is given (null), so nothing beyond
        // the functional right is checked.
        Assert.True(SheetRule.CanAddSheet(10, null, null, null, RightLinkLevel.FarmGroup, noFarmGroup, SheetBusinessKindType.Vector));
        // System sheets need the functional right only.
        Assert.True(SheetRule.CanAddSheet(10, 20, 30, 40, RightLinkLevel.FarmGroup, noFarmGroup, SheetBusinessKindType.System));
        // A null rights lookup is refused with ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => SheetRule.CanAddSheet(10, null, null, null, RightLinkLevel.Domain, null, SheetBusinessKindType.Vector));
    }

    [Fact]
    public void A_stored_sheet_renamed_to_the_name_of_another_stored_sheet_is_a_duplicate_and_one_keeping_its_own_name_is_not()
    {
        var drains = new MapSheet { Id = Guid.NewGuid(), Name = "Drains" };
        var hedges = new MapSheet { Id = Guid.NewGuid(), Name = "Hedges" };
        var stored = new Dictionary<Guid, MapSheet> { [drains.Id] = drains, [hedges.Id] = hedges };
        // This sheet has the same id as drains but the name of hedges in lower case. It is
        // reported, so names are compared without regard to case.
        var renamed = new MapSheet { Id = drains.Id, Name = "hedges" };
        // This sheet keeps its own id and name, so matching its own stored entry is not a
        // duplicate.
        var kept = new MapSheet { Id = hedges.Id, Name = "Hedges" };

        // The check against the stored sheets is private to the rule service: it is called by name.
        var check = typeof(SheetRuleService).GetMethod("GetDuplicateNamesDb", BindingFlags.NonPublic | BindingFlags.Static);
        // The arguments are the sheets being saved and the stored sheets keyed by id, and the
        // result lists only the sheets whose name clashes.
        var duplicates = (IEnumerable<MapSheet>)check.Invoke(null, new object[] { new List<MapSheet> { renamed, kept }, stored });

        Assert.Equal(new[] { renamed }, duplicates.ToList());
    }

    [Fact]
    public void ForeignKeyAnalysis_of_a_map_object_reports_the_sheet_and_the_object_kind_on_the_object_or_on_the_result()
    {
        var handler = new SqlDataExceptionHandlerMapObject();
        var mapObject = new PVMapObject { Id = Guid.NewGuid() };
        var sheet = new SqlBusinessViolation { ConstraintName = "FK_MapObject_Sheet_SheetId" };
        var kind = new SqlBusinessViolation { ConstraintName = "FK_MapObject_ObjectBusinessKind_ObjectBusinessKindId" };

        var onEntity = new BusinessResult();
        // The sheet constraint is given an entity, so the violation goes on that entity's entry
        // and not on the result itself.
        handler.ForeignKeyAnalysis(sheet, mapObject, onEntity);
        var global = new BusinessResult();
        // The object-kind constraint is given no entity, so the violation goes on the result
        // itself.
        handler.ForeignKeyAnalysis(kind, null, global);
        var other = new BusinessResult();
        // An unknown constraint name adds no violation, and the result stays a success.
        handler.ForeignKeyAnalysis(new SqlBusinessViolation { ConstraintName = "FK_Other" }, mapObject, other);

        var sheetViolation = Assert.Single(onEntity.EntitiesRef[mapObject].Violations);
        Assert.Equal("Core.Map.Config.Sheet.Message.MapObjectDalFKSheet", sheetViolation.Message);
        Assert.Equal(BusinessViolationLevel.Error, sheetViolation.Level);
        Assert.Empty(onEntity.Violations);
        Assert.Equal("Core.Map.Config.SheetBusinessKind.Message.MapObjectDalFKObjectBusinessKind", Assert.Single(global.Violations).Message);
        Assert.True(other.IsSuccess);
    }

    [Fact]
    public void ForeignKeyAnalysis_of_a_document_reports_a_missing_report_under_its_reports()
    {
        var handler = new SqlDataExceptionHandlerDocument();
        var document = new Lanlavik.PV.Common.Printing.Document.Document { Id = Guid.NewGuid(), Reports = new Lanlavik.PV.Common.Printing.Report.ReportCollection() };
        var report = new SqlBusinessViolation { ConstraintName = "FK_Document_Report_Report_ReportId" };

        var onEntity = new BusinessResult();
        handler.ForeignKeyAnalysis(report, document, onEntity);
        var global = new BusinessResult();
        handler.ForeignKeyAnalysis(report, null, global);

        // With an entity, the violation is nested under the document's PlotCrop property, then
        // under the Reports collection as a child entity, then under its Reports property. Without
        // an entity it lands on the result directly.
        var violation = Assert.Single(onEntity.EntitiesRef[document].PropertiesRef["PlotCrop"].EntityChildRef[document.Reports].PropertiesRef["Reports"].Violations);
        Assert.Equal("Core.Printing.Document.Message.DocumentDalFKReport", violation.Message);
        Assert.Equal("Core.Printing.Document.Message.DocumentDalFKReport", Assert.Single(global.Violations).Message);
    }

    [Fact]
    public void ForeignKeyAnalysis_of_scheduled_printing_settings_reports_the_missing_document_category()
    {
        var handler = new SqlDataExceptionHandlerAsyncPrintingSettings();
        var settings = new AsyncPrintingSettings { Id = Guid.NewGuid() };
        var category = new SqlBusinessViolation { ConstraintName = "FK_AsyncPrintingSettings_DocumentCategory_DocumentCategoryId" };

        var global = new BusinessResult();
        handler.ForeignKeyAnalysis(category, null, global);
        var onEntity = new BusinessResult();
        handler.ForeignKeyAnalysis(category, settings, onEntity);

        Assert.Equal("Core.Printing.DocumentCategory.Message.AsyncPrintingSettingsFKDocumentCategory", Assert.Single(global.Violations).Message);
        // With the settings given, the violation goes on the entity, and the test only checks that
        // the result is no longer a success.
        Assert.False(onEntity.IsSuccess);
    }

    [Fact]
    public void Scheduled_printing_parameters_of_a_queued_task_with_no_scheduled_task_are_none()
    {
        // Current is set first, with domain 41, so the service runs with a current context in
        // place.
        Lanlavik.Progiciel.ServiceModel.ServiceContext.Current = new Lanlavik.Progiciel.ServiceModel.ServiceContext { DomainId = 41 };

        // A fresh Guid matches no queued task, and the result is a success with a null Value
        // rather than an error.
        BusinessResult<AsyncPrintingSettings> result = new Lanlavik.PV.Core.Printing.DocumentCategory.AsyncPrintingSettingsService().LoadParameters(Guid.NewGuid());

        Assert.True(result.IsSuccess);
        Assert.Null(result.Value);
    }

    [Fact]
    public void CheckDocumentCategoryCodeFormat_wants_three_capitals_or_digits_and_tells_a_short_code_from_a_wrong_one()
    {
        var good = new DocumentCategory { Id = Guid.NewGuid(), Code = "A1Z" };
        var none = new DocumentCategory { Id = Guid.NewGuid(), Code = null };
        var shortCode = new DocumentCategory { Id = Guid.NewGuid(), Code = "AB" };
        var lower = new DocumentCategory { Id = Guid.NewGuid(), Code = "ab1" };
        var longCode = new DocumentCategory { Id = Guid.NewGuid(), Code = "ABCD" };

        // The rule service is internal to its assembly: its static check is called by name.
        var check = typeof(SqlDataExceptionHandlerDocument).Assembly
            .GetType("Lanlavik.PV.Core.Printing.Document.InputDocumentCategoryRuleService", throwOnError: true)
            .GetMethod("CheckDocumentCategoryCodeFormat");
        // The collection holds one valid code, one null code and three invalid ones. Each invalid
        // code gets exactly one violation on its Code property.
        var result = (BusinessResult)check.Invoke(null, new object[] { new DocumentCategoryCollection { good, none, shortCode, lower, longCode } });

        string MessageOf(DocumentCategory category) => Assert.Single(result.EntitiesRef[category].PropertiesRef["Code"].Violations).Message;
        // Two characters give the too-short message. "ab1" (lower case) and "ABCD" (four
        // characters) both give the format message, so a code that is too long counts as a format
        // error.
        Assert.Equal("Core.Printing.DocumentCategory.Message.DocumentCategoryCodeTooShort", MessageOf(shortCode));
        Assert.Equal("Core.Printing.DocumentCategory.Message.DocumentCategoryCodeFormat", MessageOf(lower));
        Assert.Equal("Core.Printing.DocumentCategory.Message.DocumentCategoryCodeFormat", MessageOf(longCode));
        // The valid and null codes get no entry in the result, which leaves exactly three
        // entities.
        Assert.DoesNotContain(result.EntitiesRef, e => e.Entity == good || e.Entity == none);
        Assert.Equal(3, result.EntitiesRef.Count);
    }

    [Fact]
    public void Batch_cuts_a_sequence_in_blocks_of_the_size_asked_and_refuses_an_empty_block_and_Yield_gives_one_item()
    {
        // Seven items in blocks of three give blocks of 3, 3 and 1, and the last block holds the
        // remaining 7.
        List<List<int>> blocks = Enumerable.Range(1, 7).Batch(3).Select(b => b.ToList()).ToList();

        Assert.Equal(new[] { 3, 3, 1 }, blocks.Select(b => b.Count));
        Assert.Equal(new[] { 7 }, blocks[2]);
        // An empty sequence gives no block at all, not one empty block.
        Assert.Empty(Array.Empty<int>().Batch(3));
        Assert.Equal(new[] { 5 }, 5.Yield());
        // The lambda enumerates with ToList, so the refusal of size 0 is caught whether it is
        // raised at the call or while reading.
        Assert.Throws<ArgumentOutOfRangeException>(() => new[] { 1 }.Batch(0).ToList());
    }
}
