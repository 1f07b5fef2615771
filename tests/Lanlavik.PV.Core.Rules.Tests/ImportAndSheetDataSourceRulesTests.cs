/*
 * Exercises the back-office import/export rules and the map data source rules through their public
 * static methods, asserting on the sorted message keys each BusinessResult holds. Rule calls that
 * depend on the culture run inside WithShortDatePattern, which swaps the thread culture for an
 * edited clone of the invariant one and always restores it. The data source tests start a
 * CapabilitiesServer on a free loopback port, register canned capabilities XML per path, and let
 * the rules fetch it over HTTP. This lets one test check the forwarded query, the authorization
 * handling and the parsing of WMS, WMTS and WFS answers together.
 */
using System.Globalization;
using System.Net;
using System.Text;
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Core.Map.Config.SheetDataSource;
using Lanlavik.Rights;
using Xunit;
using SheetDataSource = Lanlavik.PV.Common.Map.Config.SheetDataSource.SheetDataSource;

namespace Lanlavik.PV.Core.Rules.Tests;

/// <summary>
/// The back-office import/export rules (006/Rules/BORule): a new import's defaults, then the checks of its description,
/// imported data, schedule, transport and associations.
/// </summary>
public class BORuleTests
{
    /// <summary>
    /// Ordinal sorting makes the expected arrays independent of the order in which a rule adds its
    /// violations; duplicates are kept, so a key reported twice would break an exact comparison.
    /// </summary>
    private static string[] Keys(BusinessResult result) => result.AllViolations().Select(v => v.Message).OrderBy(k => k, StringComparer.Ordinal).ToArray();

    /// <summary>
    /// Runs run with only the short date pattern changed and returns its result; the finally block
    /// restores the saved culture even when run throws, so later tests on the same thread see the
    /// usual culture.
    /// </summary>
    private static T WithShortDatePattern<T>(string pattern, Func<T> run)
    {
        var saved = Thread.CurrentThread.CurrentCulture;
        // The invariant culture is read-only, so it is cloned before its DateTimeFormat is edited;
        // setting the pattern on the original would throw.
        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        culture.DateTimeFormat.ShortDatePattern = pattern;
        Thread.CurrentThread.CurrentCulture = culture;
        try
        {
            return run();
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = saved;
        }
    }

    [Fact]
    public void A_new_Lanlavik_import_gets_its_defaults_and_is_refused_until_named_formatted_and_its_SFTP_transfer_filled()
    {
        var import = new ImportParameters();
        // The date format default follows the current short date pattern, which is why a
        // dd/MM/yyyy culture yields DDSlashMMSlashYYYY below; the lambda returns 0 only because
        // the helper needs a result.
        WithShortDatePattern("dd/MM/yyyy", () =>
        {
            // A function of RightType.Lanlavik gives category 1 here, while the next test passes
            // null and gets category 2.
            BORule.InitializeBOImportDefaultValues(import, new Function("1", RightType.Lanlavik));
            return 0;
        });

        Assert.NotEqual(Guid.Empty, import.Id);
        Assert.Equal(1, import.CategoryId);
        Assert.Equal(ColumnSeparator.SemiColon, import.IEFormat.ColumnSep);
        Assert.Equal(DecimalSeparator.Comma, import.IEFormat.DecimalSep);
        Assert.Equal(FormatDate.DDSlashMMSlashYYYY, import.IEFormat.FileFormatDate);
        // SFTP is the default transport, on port 22, yet the FTP parameters and their file
        // settings are created as well.
        Assert.Equal((int)TransportKind.SFTP, import.IESettings.TransportKindId);
        Assert.Equal(22, import.IESettings.SFTPTransportParameters.Port);
        Assert.NotNull(import.IESettings.FTPTransportParameters.FileTransportParameters);
        Assert.True(Assert.Single(import.ImportConcepts).IsMain);
        // The scheduled hour defaults to 1, the lowest time the scheduled time check accepts.
        Assert.Equal(1, import.ScheduleTaskSettingHour.Hour);

        // Right after initialization only the name and the file format are missing from the
        // description.
        Assert.Equal(new[] { "Core.Import.Message.MandotoryFileFormat", "Core.Import.Message.MandotoryName" }, Keys(BORule.CheckRequiredFieldsBOImportDescription(import)));
        // The single default concept has no variables, so the data check has nothing to report
        // even for the Lanlavik domain.
        Assert.Empty(Keys(BORule.CheckRequiredFieldsBOImportDatas(import, isLanlavikDomain: true)));
        Assert.Empty(Keys(BORule.CheckRequiredFieldsBOImportAssociation(import)));
        Assert.Equal(new[] { "Core.Import.Message.MandatoryFileName", "Core.Import.Message.MandatoryHost", "Core.Import.Message.ThirdRequired" },
                     Keys(BORule.CheckRequiredFieldsBOImportPlanification(import)));

        import.Name = "Parcelles";
        import.FormatId = 3;
        import.IESettings.SFTPTransportParameters.FileName = "plots.csv";
        import.IESettings.SFTPTransportParameters.Host = "127.0.0.1";
        import.IESettings.LaunchingThirdId = Guid.NewGuid();
        // Setting the name, format, SFTP file name, host and launching third clears both checks,
        // so each earlier key belongs to one of these fields.
        Assert.Empty(Keys(BORule.CheckRequiredFieldsBOImportDescription(import)));
        Assert.Empty(Keys(BORule.CheckRequiredFieldsBOImportPlanification(import)));
    }

    [Fact]
    public void Without_a_Lanlavik_function_the_import_is_category_2_and_an_unlisted_date_pattern_leaves_the_date_format_undefined()
    {
        var import = new ImportParameters();
        // d/M/yyyy has no matching FormatDate value, so the rule leaves Undefined instead of
        // throwing.
        WithShortDatePattern("d/M/yyyy", () =>
        {
            BORule.InitializeBOImportDefaultValues(import, null);
            return 0;
        });

        Assert.Equal(2, import.CategoryId);
        Assert.Equal(FormatDate.Undefined, import.IEFormat.FileFormatDate);
    }

    [Fact]
    public void Imported_data_report_one_column_name_error_for_many_a_missing_variable_and_a_missing_unit_only_where_a_unit_is_required()
    {
        // The first two variables both have a bad column name (empty, and 41 characters), yet
        // VariableName is expected once below. The third has no VariablePVId and needs a unit it
        // lacks.
        var variables = new List<ImportVariable>
        {
            new() { ColumnName = string.Empty, VariablePVId = Guid.NewGuid() },
            new() { ColumnName = new string('c', 41), VariablePVId = Guid.NewGuid() },
            new() { ColumnName = "Surface", NeedsUnit = true },
        };
        // In the data category a missing unit is reported whatever the domain flag says.
        var import = new ImportParameters { CategoryId = (int)IECategory.Data, ImportConcepts = new List<ImportConcept> { new() { IsMain = true, ImportVariables = variables } } };

        Assert.Equal(new[] { "Core.Import.Message.UnitRequired", "Core.Import.Message.VariableId", "Core.Import.Message.VariableName" },
                     Keys(BORule.CheckRequiredFieldsBOImportDatas(import, isLanlavikDomain: false)));

        // Outside the data category a user domain's import needs no unit; the Lanlavik domain's does.
        import.CategoryId = 2;
        Assert.DoesNotContain("Core.Import.Message.UnitRequired", Keys(BORule.CheckRequiredFieldsBOImportDatas(import, isLanlavikDomain: false)));
        Assert.Contains("Core.Import.Message.UnitRequired", Keys(BORule.CheckRequiredFieldsBOImportDatas(import, isLanlavikDomain: true)));
    }

    [Fact]
    public void A_scheduled_time_is_taken_from_1_00_to_6_00_and_unreadable_text_is_refused()
    {
        // Runs the check under a dd/MM/yyyy culture so the outcome does not follow the machine's
        // settings.
        string[] Check(string time) => WithShortDatePattern("dd/MM/yyyy", () => Keys(BORule.CheckScheduledImportTime(time)));

        // Both bounds are inclusive: 1:00 and 6:00 pass, while one minute past 6:00 or before 1:00
        // is refused.
        Assert.Empty(Check("1:00"));
        Assert.Empty(Check("6:00"));
        Assert.Equal(new[] { "Core.Import.Message.InvalidTime" }, Check("6:01"));
        Assert.Equal(new[] { "Core.Import.Message.InvalidTime" }, Check("0:59"));
        // Unparsable text gives the same InvalidTime key rather than an exception.
        Assert.Equal(new[] { "Core.Import.Message.InvalidTime" }, Check("soon"));
    }

    [Fact]
    public void An_FTP_import_needs_file_host_and_third_while_an_export_needs_its_third_whatever_the_transport()
    {
        // With the FTP kind the planning check reads the FTP parameters, which are empty here, so
        // file name, host and third are all reported.
        var import = new ImportParameters { IESettings = new IESettings { TransportKindId = (int)TransportKind.FTP, FTPTransportParameters = new FTPTransportParameters() } };
        Assert.Equal(new[] { "Core.Import.Message.MandatoryFileName", "Core.Import.Message.MandatoryHost", "Core.Import.Message.ThirdRequired" },
                     Keys(BORule.CheckRequiredFieldsBOImportPlanification(import)));

        import.IESettings.TransportKindId = (int)TransportKind.File;
        // With the File transport the same import needs neither file name, host nor third.
        Assert.Empty(Keys(BORule.CheckRequiredFieldsBOImportPlanification(import)));

        var export = new ExportParameters { IESettings = new IESettings { TransportKindId = (int)TransportKind.File } };
        // An export with the File transport still reports its missing third.
        Assert.Equal(new[] { "Core.Import.Message.ThirdRequired" }, Keys(BORule.CheckRequiredFieldsBOExportPlanification(export)));
    }

    [Fact]
    public void An_association_needs_both_its_label_and_its_item_or_neither()
    {
        // Guid.Empty, 0 and FarmingKind.Unspecified count as no item, and an empty label counts
        // like null; a row with neither label nor item, like the third crop, raises nothing.
        var associations = new IEAssociations
        {
            RecoCrops = { new() { AssociationLabel = "Blé", BusinessId = Guid.Empty }, new() { AssociationLabel = null, BusinessId = Guid.NewGuid() }, new() { AssociationLabel = "", BusinessId = Guid.Empty } },
            RecoResidues = { new() { AssociationLabel = null, BusinessId = 4 } },
            RecoFarmingKinds = { new() { AssociationLabel = "Bio", BusinessId = FarmingKind.Unspecified } },
            RecoFarmLaborKind = { new() { AssociationLabel = "Salarié", BusinessId = 0 } },
            RecoUnits = { new() { AssociationLabel = "kg", BusinessId = Guid.NewGuid() } },
        };
        var result = BORule.CheckRequiredFieldsBOImportAssociation(new ImportParameters { IEAssociations = associations });

        // One key per kind of gap: crop rows give one label key and one item key, residue 4 lacks
        // a label, Bio and Salarié lack an item, and the complete unit row adds nothing.
        Assert.Equal(new[]
        {
            "Core.Import.Message.ImportedCropAssociationLabelRequired",
            "Core.Import.Message.ImportedResidueAssociationLabelRequired",
            "Core.Import.Message.InternalCropAssociationRequired",
            "Core.Import.Message.InternalFarmLaborKindAssociationRequired",
            "Core.Import.Message.InternalFarmingKindAssociationRequired",
        }, Keys(result));
    }
}

/// <summary>
/// The map data source rules (006/Map/Config/SheetDataSource/SheetDataSourceRule): a source to and from its connection
/// string, and the layers or feature types a WMS, WMTS or WFS service on 127.0.0.1 offers.
/// </summary>
public class SheetDataSourceRuleTests
{
    /// <summary>
    /// A nameless root group holds a named layer with a named child, then a nameless group holding
    /// one named layer; only named layers should be listed.
    /// </summary>
    private const string Wms130 = """
        <WMS_Capabilities version="1.3.0" xmlns="http://www.opengis.net/wms">
          <Capability>
            <Layer><Title>Root group</Title>
              <Layer><Name>ortho</Name><Title>Orthophotos</Title><Abstract>2024 flight</Abstract>
                <Layer><Name>ortho:ir</Name></Layer>
              </Layer>
              <Layer><Title>Unnamed group</Title><Layer><Name>cadastre</Name><Title>Cadastre</Title></Layer></Layer>
            </Layer>
          </Capability>
        </WMS_Capabilities>
        """;

    /// <summary>
    /// WMTS layers carry their name in ows:Identifier and their title in ows:Title, in the OWS
    /// namespace rather than the WMTS one.
    /// </summary>
    private const string Wmts100 = """
        <Capabilities xmlns="http://www.opengis.net/wmts/1.0" xmlns:ows="http://www.opengis.net/ows/1.1" version="1.0.0">
          <Contents><Layer><ows:Title>Plan</ows:Title><ows:Identifier>plan-ign</ows:Identifier></Layer></Contents>
        </Capabilities>
        """;

    private const string Wfs200 = """
        <wfs:WFS_Capabilities xmlns:wfs="http://www.opengis.net/wfs/2.0" version="2.0.0">
          <wfs:FeatureTypeList><wfs:FeatureType><wfs:Name>pv:zones</wfs:Name><wfs:Title>Zones</wfs:Title></wfs:FeatureType></wfs:FeatureTypeList>
        </wfs:WFS_Capabilities>
        """;

    /// <summary>
    /// A valid WFS root with no FeatureTypeList, used to tell an empty service from a failed
    /// request.
    /// </summary>
    private const string WfsWithoutList = """<wfs:WFS_Capabilities xmlns:wfs="http://www.opengis.net/wfs/2.0" version="2.0.0"/>""";

    [Fact]
    public void An_authenticated_WMS_source_round_trips_its_connection_string_and_lists_the_named_layers_of_the_service_depth_first()
    {
        // Each test owns its server, and disposing it closes the listener.
        using var server = new CapabilitiesServer();
        // Requests to /wms are answered 401 unless they carry this exact HTTP Basic header, built
        // from the login and password of the source below.
        server.Answer("/wms", Wms130, requiredAuthorization: "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("agri:s3cret")));
        // The map query parameter is part of the address and must be forwarded in the capabilities
        // request.
        var source = new SheetDataSource { Format = DataSourceFormat.Wms, Url = server.Url("/wms?map=pv.map"), FeatureOrLayerName = "ortho", IsAuthenticated = true, Login = "agri", Password = "s3cret" };

        // A WMS connection string gains Transparent=true on top of the source's own fields.
        ConnectionString cs = SheetDataSourceRule.GetConnectionString(source);
        Assert.Equal("true", cs["Transparent"]);
        var read = new SheetDataSource();
        // Going through ToString and back shows the textual form keeps every field, password
        // included.
        SheetDataSourceRule.SetConnectionString(read, new ConnectionString(cs.ToString()));
        Assert.Equal((DataSourceFormat.Wms, source.Url, "ortho", true, "agri", "s3cret"), (read.Format, read.Url, read.FeatureOrLayerName, read.IsAuthenticated, read.Login, read.Password));

        // Only Type, BaseUrl, UserName and Password survive, in that order; the layer name and
        // Transparent are dropped.
        ConnectionString capabilitiesCs = SheetDataSourceRule.KeepOnlyGetCapabilitiesNeededKeys(cs);
        Assert.Equal(new[] { "Type", "BaseUrl", "UserName", "Password" }, capabilitiesCs.Select(kv => kv.Key));

        var layers = SheetDataSourceRule.GetAvailableFeaturesOrLayerNames(capabilitiesCs);
        // Depth-first order: ortho, then its child ortho:ir, then cadastre inside the nameless
        // group; the untitled groups are skipped.
        Assert.Equal(new[] { "ortho", "ortho:ir", "cadastre" }, layers.Select(l => l.Name));
        Assert.Equal(("Orthophotos", "2024 flight"), (layers[0].Description, layers[0].LongDescription));
        // A layer without Title or Abstract gets empty strings, not null.
        Assert.Equal((string.Empty, string.Empty), (layers[1].Description, layers[1].LongDescription));
        // The request keeps the caller's map parameter and adds SERVICE and REQUEST.
        Assert.Contains("SERVICE=WMS&REQUEST=GetCapabilities", server.LastQuery);
        Assert.Contains("map=pv.map", server.LastQuery);

        // Without the credentials the service refuses the request, and the rule answers null.
        var anonymous = new ConnectionStringBuilder(new[] { new ConnectionStringBuilder.KeyValue("Type", "Wms"), new ConnectionStringBuilder.KeyValue("BaseUrl", source.Url) }).ToConnectionString();
        // A refused request gives null rather than an exception or an empty list.
        Assert.Null(SheetDataSourceRule.GetAvailableFeaturesOrLayerNames(anonymous));
    }

    [Fact]
    public void WMTS_layers_are_listed_by_identifier_and_a_WFS_service_gives_its_feature_types_or_an_empty_list_when_it_has_none()
    {
        using var server = new CapabilitiesServer();
        server.Answer("/wmts", Wmts100);
        server.Answer("/wfs", Wfs200);
        server.Answer("/empty-wfs", WfsWithoutList);

        // The sources built here have no credentials, so these services are registered without a
        // required header.
        ConnectionString Cs(DataSourceFormat format, string path) => SheetDataSourceRule.GetConnectionString(new SheetDataSource { Format = format, Url = server.Url(path), FeatureOrLayerName = "x" });

        var wmts = SheetDataSourceRule.GetAvailableFeaturesOrLayerNames(Cs(DataSourceFormat.Wmts, "/wmts"));
        // A WMTS layer takes its Name from the Identifier and its Description from the Title.
        Assert.Equal(("plan-ign", "Plan"), (Assert.Single(wmts).Name, wmts[0].Description));
        var wfs = SheetDataSourceRule.GetAvailableFeaturesOrLayerNames(Cs(DataSourceFormat.Wfs, "/wfs"));
        Assert.Equal(("pv:zones", "Zones"), (Assert.Single(wfs).Name, wfs[0].Description));
        // An answer without FeatureTypeList gives an empty list, while the 404 of an unregistered
        // path gives null.
        Assert.Empty(SheetDataSourceRule.GetAvailableFeaturesOrLayerNames(Cs(DataSourceFormat.Wfs, "/empty-wfs")));
        Assert.Null(SheetDataSourceRule.GetAvailableFeaturesOrLayerNames(Cs(DataSourceFormat.Wfs, "/missing")));
    }

    [Fact]
    public void A_source_without_address_credentials_or_known_format_is_handled_without_a_request()
    {
        // Login is set but IsAuthenticated is not, so no UserName key is written.
        var cs = SheetDataSourceRule.GetConnectionString(new SheetDataSource { Format = DataSourceFormat.Wfs, Url = "not an address", FeatureOrLayerName = "pv:zones", Login = "ignored" });
        Assert.Null(cs.TryGetValue("UserName"));
        // No server runs in this test; an address that is not absolute yields null.
        Assert.Null(SheetDataSourceRule.GetAvailableFeaturesOrLayerNames(cs));

        var read = new SheetDataSource { IsAuthenticated = true };
        // Without a UserName key, reading resets IsAuthenticated to false, overwriting the true
        // set before.
        SheetDataSourceRule.SetConnectionString(read, cs);
        Assert.False(read.IsAuthenticated);

        // A format outside the handled ones throws NotImplementedException on writing, and an
        // unknown Type does the same on reading.
        Assert.Throws<NotImplementedException>(() => SheetDataSourceRule.GetConnectionString(new SheetDataSource { Format = (DataSourceFormat)0, Url = "http://127.0.0.1/" }));
        Assert.Throws<NotImplementedException>(() => SheetDataSourceRule.SetConnectionString(new SheetDataSource(), new ConnectionString("Type=Bing;BaseUrl=http://127.0.0.1/")));
    }

    [Fact]
    public void A_new_source_defaults_to_WFS_for_keywords_and_legal_documents_to_WMS_without_a_caller_and_keeps_its_format_otherwise()
    {
        var keywords = new SheetDataSource();
        SheetDataSourceRule.InitDefaultValues(keywords, SheetBusinessKindType.Keywords);
        var noCaller = new SheetDataSource { Format = DataSourceFormat.Wfs };
        // With no caller kind the format becomes WMS, replacing the WFS set beforehand.
        SheetDataSourceRule.InitDefaultValues(noCaller, null);
        var fields = new SheetDataSource { Format = DataSourceFormat.Wmts };
        // For Fields the source keeps the WMTS format it already had.
        SheetDataSourceRule.InitDefaultValues(fields, SheetBusinessKindType.Fields);

        Assert.NotEqual(Guid.Empty, keywords.Id);
        Assert.Equal((DataSourceFormat.Wfs, DataSourceFormat.Wms, DataSourceFormat.Wmts), (keywords.Format, noCaller.Format, fields.Format));
    }

    [Fact]
    public void Formatting_an_address_drops_the_service_version_and_request_parameters_whatever_their_case()
    {
        // service, Version and REQUEST are removed whatever their letter case, while map keeps its
        // value and its place after the '?'.
        Assert.Equal("http://127.0.0.1/wms?map=pv.map", SheetDataSourceRule.FormatUrl("http://127.0.0.1/wms?service=WMS&map=pv.map&Version=1.3.0&REQUEST=GetCapabilities"));
        // Text that is not an address comes back unchanged.
        Assert.Equal("pas une adresse", SheetDataSourceRule.FormatUrl("pas une adresse"));
    }

    /// <summary>A capabilities service on 127.0.0.1: answers the registered paths, 401 without the required authorization, 404 otherwise.</summary>
    private sealed class CapabilitiesServer : IDisposable
    {
        /// <summary>
        /// One listener serves every request from a single background loop until Dispose closes it.
        /// </summary>
        private readonly HttpListener _listener = new();
        /// <summary>
        /// Keyed by path without query; Authorization is the exact header required, null meaning
        /// none.
        /// </summary>
        private readonly Dictionary<string, (string Body, string? Authorization)> _answers = new();
        private readonly int _port;

        public CapabilitiesServer()
        {
            // Binding to port 0 lets the system pick a free port, which is read and released so
            // the HttpListener can take it.
            var socket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            _port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            // The prefix uses the same host as Url, so requests built from Url reach this
            // listener.
            _listener.Prefixes.Add($"http://127.0.0.1:{_port}/");
            _listener.Start();
            // The loop runs unawaited; it ends when closing the listener makes GetContextAsync
            // throw.
            _ = Task.Run(ServeAsync);
        }

        /// <summary>
        /// Query of the last request handled, leading '?' included, whatever status it got.
        /// </summary>
        public string? LastQuery { get; private set; }

        public string Url(string pathAndQuery) => $"http://127.0.0.1:{_port}{pathAndQuery}";

        /// <summary>
        /// Registering a path again replaces its earlier answer.
        /// </summary>
        public void Answer(string path, string xml, string? requiredAuthorization = null) => _answers[path] = (xml, requiredAuthorization);

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener makes this pending call throw, and returning ends the
                    // loop.
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // Recorded before the lookup, so refused and unknown requests are recorded too.
                LastQuery = context.Request.Url!.Query;
                int status = 404;
                byte[] body = Array.Empty<byte>();
                // Only AbsolutePath is matched, so /wms?map=pv.map finds the /wms entry.
                if (_answers.TryGetValue(context.Request.Url.AbsolutePath, out var answer))
                {
                    // An anonymous request to /wms sends no header, null differs from the required
                    // value, and the status is 401 with an empty body.
                    status = answer.Authorization == null || answer.Authorization == context.Request.Headers["Authorization"] ? 200 : 401;
                    body = status == 200 ? Encoding.UTF8.GetBytes(answer.Body) : body;
                }
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/xml";
                await context.Response.OutputStream.WriteAsync(body);
                // Closing the response sends it before the loop waits for the next request.
                context.Response.Close();
            }
        }

        /// <summary>
        /// Closing stops IsListening and aborts the pending GetContextAsync, which ends ServeAsync.
        /// </summary>
        public void Dispose() => _listener.Close();
    }
}
