/*
 * Tests the sync layer in two parts. The first is a comparer of two JSON folder exchanges that
 * sorts differences into changed, added and removed lines and can write them as JSON. The second
 * is a set of static sync helpers that pick a domain, group farm-group versions into filter
 * queries and keep a task's versions consistent. The comparer tests give each side as a UTF-8
 * stream. They flatten each result line through the four static Append methods, so expected
 * strings read kind, concept, keys, values.
 */
using System.Text;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.PV.Sync.Comparer;
using Lanlavik.ServiceModel.Configuration;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lanlavik.PV.Common.Tests;

public class JsonFDEComparerTests
{
    /// <summary>
    /// Wraps a JSON literal in a new UTF-8 stream, one per side, because the comparer reads
    /// streams.
    /// </summary>
    private static Stream Json(string json) => new MemoryStream(Encoding.UTF8.GetBytes(json));

    [Fact]
    public void Compare_reports_added_removed_and_changed_elements_and_writes_them_as_json()
    {
        // Unit 1 differs in label, unit 3 exists only on the compared side and unit 2 only on the
        // reference side. The single setting differs in ActionRight, which gives four lines.
        JsonFDEComparer comparer = new()
        {
            JsonToCompare = Json("""{"Units":[{"Id":"1","Label":"kg"},{"Id":"3","Label":"t"}],"Settings":[{"ActionRight":2}]}"""),
            JsonReference = Json("""{"Units":[{"Id":"1","Label":"g"},{"Id":"2","Label":"l"}],"Settings":[{"ActionRight":1}]}""")
        };

        comparer.Compare();

        // The test does not fix the result order, so lines are sorted: changed values first, then
        // elements missing from the reference, then those missing from the compared file. A
        // changed line lists its keys, then each value as compared:reference, as in Label:kg:g.
        Assert.Equal(
        [
            "VALEURS DIFFERENTES DANS LES 2 FICHIERS;JsonSetting;ActionRight:2:1",
            "VALEURS DIFFERENTES DANS LES 2 FICHIERS;JsonUnit;Id:1;Label:kg:g",
            "ELEMENT NON PRESENT DANS LE FICHIER REFERENCE;JsonUnit;Id:3",
            "ELEMENT NON PRESENT DANS LE FICHIER A COMPARER;JsonUnit;Id:2",
        ], comparer.Result.Lines.Select(Flat).OrderBy(l => l.StartsWith("ELEMENT")).ThenBy(l => l.Contains("A COMPARER")));

        MemoryStream output = new();
        comparer.Result.WriteTo(output);
        // The written text may start with a byte order mark, which is stripped before parsing. The
        // JSON groups entries by line kind, then by concept, and each entry keeps only the keys
        // and values text, such as ;Id:3.
        JObject written = JObject.Parse(Encoding.UTF8.GetString(output.ToArray()).TrimStart('\uFEFF'));
        Assert.Equal(";Id:3", (string)written["ELEMENT NON PRESENT DANS LE FICHIER REFERENCE"]!["JsonUnit"]![0]!);
    }

    [Fact]
    public void An_empty_list_on_one_side_gives_one_all_elements_line()
    {
        // An empty list against a non-empty one gives a single line for the whole list instead of
        // one line per missing element.
        JsonFDEComparer comparer = new()
        {
            JsonToCompare = Json("""{"Units":[]}"""),
            JsonReference = Json("""{"Units":[{"Id":"1"},{"Id":"2"}]}""")
        };

        comparer.Compare();

        Assert.Equal("TOUS LES ELEMENTS DE LA LISTE NE SONT PAS PRESENTS DANS LE FICHIER A COMPARER;JsonUnit", Flat(Assert.Single(comparer.Result.Lines)));
    }

    /// <summary>
    /// Rebuilds a line's text by appending kind, concept, keys and values in turn. Each part after
    /// the kind begins with its own semicolon.
    /// </summary>
    private static string Flat(JsonFDEComparerResultLine line)
    {
        StringBuilder sb = new();
        JsonFDEComparerResultLine.AppendKind(line, sb);
        JsonFDEComparerResultLine.AppendConcept(line, sb);
        JsonFDEComparerResultLine.AppendKeys(line, sb);
        JsonFDEComparerResultLine.AppendValues(line, sb);
        return sb.ToString();
    }
}

public class SyncHelperTests
{
    [Fact]
    public void GetSyncDomainId_picks_the_domain_of_the_data_kind()
    {
        // The data kind picks the domain: Standard uses SyncDomainId and ReferentialAndMobile uses
        // ReferentialDomainId. A task with no kind gives -1, and a null task throws
        // ArgumentNullException.
        Synchronization synchronization = new() { SyncDomainId = 12, ReferentialDomainId = 13 };

        Assert.Equal(12, SyncHelper.GetSyncDomainId(synchronization, new SyncTask { DataKind = DataKinds.Standard }));
        Assert.Equal(13, SyncHelper.GetSyncDomainId(synchronization, new SyncTask { DataKind = DataKinds.ReferentialAndMobile }));
        Assert.Equal(-1, SyncHelper.GetSyncDomainId(synchronization, new SyncTask()));
        Assert.Throws<ArgumentNullException>(() => SyncHelper.GetSyncDomainId(synchronization, null!));
        // The login is SyncUser followed by the domain id, so 12 gives SyncUser12.
        Assert.Equal("SyncUser12", SyncHelper.GetSyncLogin(12));
    }

    [Fact]
    public void GetSyncVersion_merges_farm_groups_of_the_same_versions_and_keeps_the_common_one()
    {
        Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid();
        // Groups a and b share versions 5 to 9, c has 7 to 9 and the null group has 3 to 9.
        // Grouping by version therefore gives three entries.
        HashSet<SyncVersions> versions =
        [
            new SyncVersions { FarmGroupId = a, LastClientSyncVersion = 5, EndClientSyncVersion = 9 },
            new SyncVersions { FarmGroupId = b, LastClientSyncVersion = 5, EndClientSyncVersion = 9 },
            new SyncVersions { FarmGroupId = c, LastClientSyncVersion = 7, EndClientSyncVersion = 9 },
            new SyncVersions { FarmGroupId = null, LastClientSyncVersion = 3, EndClientSyncVersion = 9 },
        ];

        // The selector chooses which pair of versions the grouping uses, here the client ones.
        HashSet<SyncVersion> result = SyncHelper.GetSyncVersion(versions, v => new LastAndEndVersion { LastVersion = v.LastClientSyncVersion, EndVersion = v.EndClientSyncVersion });

        Assert.Equal(3, result.Count);
        // Groups with equal versions merge into one entry that lists both ids. The null farm group
        // keeps a null id list rather than an empty one.
        Assert.Equal([a, b], result.Single(v => v.Version == 5).FarmGroupIds.Cast<Guid>());
        Assert.Null(result.Single(v => v.Version == 3).FarmGroupIds);

        // Each version entry gets its own query fragment on the given table. The entry with no
        // farm groups filters on FarmGroupId IS NULL.
        Dictionary<SyncVersion, string> queries = SyncHelper.GetFarmGroupFilterQueries(new SyncContext { LastVersions = result }, "PV.Plot", true);
        Assert.Equal(" AND PV.Plot.FarmGroupId IS NULL", queries[result.Single(v => v.Version == 3)]);
        // A context without versions produces no filter queries.
        Assert.Empty(SyncHelper.GetFilterQueries(new SyncContext(), "q"));
    }

    [Fact]
    public void SyncTask_version_rules()
    {
        // The two last client versions, 4 and 6, are not equal, and the maximum is 6.
        SyncTask task = new() { LastSyncVersions = [new SyncVersions { LastClientSyncVersion = 4 }, new SyncVersions { LastClientSyncVersion = 6 }] };

        Assert.False(task.AreAllLastClientSyncVersionsEqual());
        Assert.Equal(6, task.GetMaxLastClientSyncVersion());

        // Setting every version to 8 makes them all equal to 8.
        task.SetAllLastClientSyncVersions(8);
        Assert.True(task.AreAllLastClientSyncVersionsEqualTo(8));
        // A task with no sync versions throws InvalidOperationException when asked whether all its
        // server versions equal a value.
        Assert.Throws<InvalidOperationException>(() => new SyncTask().AreAllLastServerSyncVersionsEqualTo(0));
    }
}
