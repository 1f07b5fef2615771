/*
 * Checks round trips and small helpers of the common library. Map objects are written by one
 * serializer instance into a shared stream and read back by another. The smartphone sync
 * serializer writes a folder exchange and reads it back. A few static helpers are checked against
 * the exact string or code they return. The map test depends on call order, because each
 * serializer instance remembers the object before it, so writer and reader must see the objects in
 * the same sequence.
 */
using System.Text;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Labels;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Prophyl;
using Lanlavik.PV.Common.RSH;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.List.Unit;
using System.Net;
using Xunit;

namespace Lanlavik.PV.Common.Tests;

public class MapAndSyncSerializationTests
{
    /// <summary>
    /// Builds a map object with every part filled in and fresh Guids. Two calls therefore differ in
    /// Id, IdAspect, SheetId and OwnerId unless the test copies those over.
    /// </summary>
    private static PVMapObject MapObject(string label) => new()
    {
        Id = Guid.NewGuid(), Wkb = [1, 2, 3], GeometryType = GeometryType.Polygon, Area = 12.5, Label = label,
        Bounding = new Rectangle2d { Left = 1, Right = 2, Bottom = 3, Top = 4 },
        LabelPosition = new LabelPosition { Anchor = new Point2d(5, 6), Base = new Point2d(7, 8) },
        IdAspect = Guid.NewGuid(), SrsId = "EPSG:2154", SheetId = Guid.NewGuid(), OwnerId = Guid.NewGuid()
    };

    [Fact]
    public void PVMapObjectSerializer_round_trips_a_stream_of_map_objects()
    {
        PVMapObject first = MapObject("Field 1");
        // The second object has a null label but shares aspect, SRS and bounding with the first.
        // It mixes changed and unchanged parts, so both paths of the writer are used.
        PVMapObject second = MapObject(null!);
        second.IdAspect = first.IdAspect;
        second.SrsId = first.SrsId;
        second.Bounding = first.Bounding;

        PVMapObjectSerializer writer = new();
        MemoryStream stream = new();
        stream.Write(writer.Serialize(first));
        byte[] secondBytes = writer.Serialize(second);
        stream.Write(secondBytes);
        // Both objects sit back to back in one stream. Rewinding lets the reader take them in the
        // order they were written.
        stream.Position = 0;

        // A separate instance reads, so what the reader knows of the previous object comes only
        // from the stream, not from the writer.
        PVMapObjectSerializer reader = new();
        PVMapObject readFirst = reader.Deserialize(stream);
        PVMapObject readSecond = reader.Deserialize(stream);

        Assert.Equal((first.Id, first.Label, first.Area, first.SrsId, first.OwnerId, first.Bounding.Top, first.LabelPosition.Base.Y),
                     (readFirst.Id, readFirst.Label, readFirst.Area, readFirst.SrsId, readFirst.OwnerId, readFirst.Bounding.Top, readFirst.LabelPosition.Base.Y));
        Assert.Equal(first.Wkb, readFirst.Wkb);
        // Unchanged parts are not written again and are taken from the previous object.
        Assert.Equal((second.Id, first.IdAspect, "EPSG:2154", (string?)null), (readSecond.Id, readSecond.IdAspect, readSecond.SrsId, readSecond.Label));
        // A third read past the end of the stream gives null instead of throwing.
        Assert.Null(reader.Deserialize(stream));
    }

    [Fact]
    public void The_smartphone_sync_serializer_round_trips_and_leaves_nulls_out()
    {
        // The selector maps a device kind to a serializer. With no kind set, Select throws
        // NotSupportedException, as the last assert checks.
        ISyncSerializer serializer = new SyncDeviceSerializerSelector { DeviceSyncKind = DeviceSyncKind.Smartphone }.Select();
        MemoryStream stream = new();

        serializer.Serialize(new JsonFolderDataExchange { Units = [new JsonUnit { Id = "u1", Label = "kg" }] }, stream);

        // Settings is never set, so its name must be absent from the written text. Null members
        // are left out rather than written as null.
        Assert.DoesNotContain("Settings", Encoding.UTF8.GetString(stream.ToArray()));
        stream.Position = 0;
        Assert.Equal("kg", serializer.Deserialize<JsonFolderDataExchange>(stream).Units.Single().Label);
        Assert.Throws<NotSupportedException>(() => new SyncDeviceSerializerSelector().Select());
    }
}

public class SmallHelpersTests
{
    [Fact]
    public void BuildQrCodeText_leaves_machine_and_port_out_in_hosted_mode()
    {
        // Fields are joined with semicolons in this order: computer name, address, port,
        // application, technical version.
        DeviceSync device = new() { ServiceComputerName = "SRV", ServiceAddress = "10.0.0.1", ServicePort = "8080", RadicalApplication = "PV", TechnicalVersion = "26.1" };

        new InformationHelper().BuildQrCodeText(device, false);
        Assert.Equal("SRV;10.0.0.1;8080;PV;26.1", device.QrCodeText);

        // With the second argument true, the computer name and port are emptied but their
        // separators stay, so there are still five fields.
        new InformationHelper().BuildQrCodeText(device, true);
        Assert.Equal(";10.0.0.1;;PV;26.1", device.QrCodeText);
    }

    [Fact]
    public void Export_codes_follow_the_supply_and_the_answer()
    {
        // The code depends on both the answer flag and the supply kind: a fungicide gives T21 when
        // false and T1 when true.
        Assert.Equal("T21", ProphylHelper.ComputeTreatmentKindCode(false, (int)SupplyKinds.Fungicide));
        Assert.Equal("T1", ProphylHelper.ComputeTreatmentKindCode(true, (int)SupplyKinds.Fungicide));
        Assert.Equal("UNITE/HA", ProphylHelper.ComputeDoseUnitSymbol(UnitKinds.I));
        Assert.Equal("SANSDOSE", ProphylHelper.ComputeDoseUnitSymbol(UnitKinds.Package));
        // An unknown check number gives an empty message rather than an exception.
        Assert.Equal(string.Empty, ProphylHelper.BuildCheckMessage(999));

        // Created maps to code zero and no error. An OK response still counts as an error when its
        // format is flagged incorrect. Forbidden maps to the API key error.
        Assert.Equal((0, (string?)null), RshHelper.FixApiError(HttpStatusCode.Created));
        Assert.Equal(RshApi.IncorrectFormatApiError, RshHelper.FixApiError(HttpStatusCode.OK, incorrectFormat: true).error);
        Assert.Equal(RshApi.ApiKeyError, RshHelper.FixApiError(HttpStatusCode.Forbidden).error);
    }

    [Fact]
    public void Group_printing_reads_the_attribute_of_the_kind()
    {
        // Printability is read from each kind's attribute: FieldSelection is group-printable,
        // while ExportMapA and the concept None are not.
        Assert.True(GroupPrintingRule.IsGroupPrintableDocumentKind(DocumentKinds.FieldSelection));
        Assert.False(GroupPrintingRule.IsGroupPrintableDocumentKind(DocumentKinds.ExportMapA));
        Assert.False(GroupPrintingRule.IsGroupPrintableConcept(ReportConceptKinds.None));
    }
}
