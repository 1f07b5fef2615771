using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Server.Start;
using Xunit;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// A device on an older PC format: the converter service tells which sync concepts appeared since its version (the
/// server's format is the deployment's MobileSynchroVersion, handed on by the server's start from its settings), and brings
/// its data to the newest format the server reads.
/// </summary>
public class MobilitySyncConverterTests
{
    public MobilitySyncConverterTests()
    {
        ServerStart.Configure(ServerStart.LoadSettings());
    }

    [Fact]
    public void GetSyncConcepts_gives_the_concepts_of_the_formats_newer_than_the_device()
    {
        var concepts = new SyncConverterService().GetSyncConcepts("3.20.0");

        Assert.Equal(new[] { SyncConcept.ModuleIrrigation, SyncConcept.ParcelleTag, SyncConcept.ParcelleGuideline, SyncConcept.ParcelleDocument }, concepts);
    }

    [Fact]
    public void GetSyncConcepts_counts_each_concept_once_down_the_chain_gives_none_at_the_current_format_and_null_past_it()
    {
        var fromOldest = new SyncConverterService().GetSyncConcepts("3.10.0");

        Assert.Equal(fromOldest.Distinct().Count(), fromOldest.Count);
        Assert.Contains(SyncConcept.AchatProduit, fromOldest);
        Assert.Contains(SyncConcept.ModuleIrrigation, fromOldest);
        Assert.Empty(new SyncConverterService().GetSyncConcepts("5.10.0"));
        Assert.Null(new SyncConverterService().GetSyncConcepts("6.0.0"));
    }

    [Fact]
    public void ConvertPCFormatInCurrentVersion_converts_an_older_file_and_keeps_a_current_one()
    {
        var older = new SyncConverterService().ConvertPCFormatInCurrentVersion("4.00.0", "<Script/>", null, out bool olderConverted);
        var current = new SyncConverterService().ConvertPCFormatInCurrentVersion("5.10.0", "<Script/>", null, out bool currentConverted);

        Assert.True(older.IsSuccess);
        Assert.True(olderConverted);
        Assert.False(currentConverted);
        Assert.Equal("<Script/>", current.Value);
    }
}
