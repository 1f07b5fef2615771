/*
 * Checks that SyncSoilKindConverter, given a list of soil kinds, fills its two JSON lists once
 * Convert is called.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Core.List.SoilKind;
using Xunit;
using SoilKind = Lanlavik.PV.Common.List.SoilKind.SoilKind;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>
/// Added soil kinds go to the devices as themselves and as one entry per level-2 region, with ids in braces.
/// </summary>
public class SoilKindSyncConverterTests
{
    [Fact]
    public void Convert_gives_each_added_soil_kind_and_one_region_entry_per_department()
    {
        // One soil kind with two region codes is expected to give one soil kind entry and two
        // region entries.
        var soilKind = new SoilKind
        {
            Id = Guid.NewGuid(),
            Name = "Limon",
            SoilKindRegionLevels2 = new RegionLevel2Collection { new RegionLevel2 { Code = "35" }, new RegionLevel2 { Code = "56" } },
        };
        var converter = new SyncSoilKindConverter(new List<SoilKind> { soilKind });

        converter.Convert();

        // The "B" format gives the Guid in braces. The same string must appear on the soil kind
        // entry and on every region entry, and the codes come out in collection order.
        Assert.Equal(soilKind.Id.ToString("B"), Assert.Single(converter.JsonSoilKinds).Id);
        Assert.Equal(new[] { "35", "56" }, converter.JsonSoilKindRegions.ConvertAll(region => region.RegionLevel2Code));
        Assert.All(converter.JsonSoilKindRegions, region => Assert.Equal(soilKind.Id.ToString("B"), region.SoilKindId));
    }
}
