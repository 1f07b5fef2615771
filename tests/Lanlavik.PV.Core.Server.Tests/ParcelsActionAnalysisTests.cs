/*
 * Runs several server jobs one at a time. The plot foreign-key handler is checked on where it
 * places a database violation: on a property or on the result. Query builders and DataTable
 * fillers are checked on the text, rows and parameters they produce. A soil analysis mapping and a
 * meadow calculation are checked on their values. Two HTTP clients talk to a local HttpListener
 * that Serve or ServeOnce starts on a free loopback port. Each test waits for the server task so
 * that its listener has stopped before the next step.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Prophyl;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Prophyl;
using PlotEntity = Lanlavik.PV.Common.Parcels.Plot.Plot;
using Xunit;
using DatabaseConstraint = Lanlavik.PV.Common.DatabaseConstraint;

namespace Lanlavik.PV.Core.Server.Tests;

/// <summary>Jobs of 007's Parcels, Action, Analysis, Advice, Harvest, RSH, Prophyl and Characteristic folders.</summary>
public class ParcelsActionAnalysisTests
{
    [Fact]
    public void Plot_foreign_key_goes_to_the_field_of_the_plot_or_to_the_result()
    {
        var handler = new SqlDataExceptionHandlerPlot();
        var plot = new PlotEntity { PlotCrop = new PlotCrop(), PlotDescription = new PlotDescription() };
        // The crop constraint is used twice: once with a plot and once without, to show that the
        // plot decides where the violation lands.
        var crop = new SqlBusinessViolation { ConstraintName = DatabaseConstraint.Plot.FK_Plot_Crop_CropId };

        var onPlot = new BusinessResult();
        handler.ForeignKeyAnalysis(crop, plot, onPlot);
        // With a plot, the violation hangs on the CropId property of the PlotCrop child, reached
        // through the result's entity references, and the result-level list stays empty.
        var cropId = onPlot.EntitiesRef[plot].PropertiesRef["PlotCrop"].EntityChildRef[plot.PlotCrop].PropertiesRef["CropId"];
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, Assert.Single(cropId.Violations).ErrorKind);
        Assert.Empty(onPlot.Violations);

        var withoutPlot = new BusinessResult();
        // Without a plot there is no entity to hang it on, so the same constraint lands in the
        // result's own violations.
        handler.ForeignKeyAnalysis(crop, null, withoutPlot);
        Assert.Equal(BusinessErrorKindsPV.SQL.FKViolation, Assert.Single(withoutPlot.Violations).ErrorKind);
    }

    [Fact]
    public void Plot_foreign_key_of_the_associated_declaration_is_on_the_result_and_an_unknown_one_adds_nothing()
    {
        var handler = new SqlDataExceptionHandlerPlot();
        var plot = new PlotEntity { PlotCrop = new PlotCrop(), PlotDescription = new PlotDescription() };

        var associated = new BusinessResult();
        // The associated declaration key goes to the result-level list even though a plot is
        // given.
        handler.ForeignKeyAnalysis(new SqlBusinessViolation { ConstraintName = DatabaseConstraint.PlotPAC.FK_PlotPAC_Plot_AssociatedSpecificationPlotPACId }, plot, associated);
        Assert.Single(associated.Violations);

        var unknown = new BusinessResult();
        // A constraint name the handler does not know adds no violation and leaves the result
        // successful.
        handler.ForeignKeyAnalysis(new SqlBusinessViolation { ConstraintName = "FK_Unknown" }, plot, unknown);
        Assert.True(unknown.IsSuccess);
        Assert.Empty(unknown.Violations);
    }

    [Fact]
    public void Action_dependency_query_reads_the_table_of_its_builder_for_the_actions_asked()
    {
        var actionId = Guid.NewGuid();
        // ActionIds is the filter. The test only checks that the query names the field, the table
        // and the sort, and that the parameters are used in the text.
        var builder = new Lanlavik.PV.Core.Action.ActionThirdQueryBuilder { ActionIds = new List<Guid> { actionId } };
        builder.Fields.Add("PV.ActionSupport_Third.ThirdId");
        builder.SortingFields.Add("PV.ActionSupport_Third.ActionId");
        builder.Build();

        string query = builder.Query.ToString();
        Assert.Contains("PV.ActionSupport_Third.ThirdId", query);
        Assert.Contains("FROM PV.ActionSupport_Third", query);
        Assert.Contains("PV.ActionSupport_Third.ActionId", query);
        Assert.Contains("ORDER BY", query);
        // Assert.Contains with a predicate passes when at least one parameter's name appears in
        // the query text.
        Assert.Contains(builder.Params, parameter => query.Contains(parameter.ParameterName));
    }

    [Fact]
    public void Cuaderno_action_row_writes_its_flags_and_nulls_for_the_dates_and_comment_not_given()
    {
        var actionId = Guid.NewGuid();
        using var table = Lanlavik.PV.Core.Action.Cuaderno.CuadernoActionTable.Create();
        // Domain id 7 and the validation flag are given. The contract flag is not given, so its
        // column is expected as false. The dates and the comment that were not set must be DBNull,
        // not a default value.
        Lanlavik.PV.Core.Action.Cuaderno.CuadernoActionTable.Insert(table, actionId, 7,
            new Lanlavik.PV.Common.Action.Cuaderno.CuadernoAction { Validation = true, DryingDate = new DateTime(2026, 5, 2) });

        var row = Assert.Single(table.Rows.Cast<System.Data.DataRow>());
        Assert.Equal(actionId, row["ActionId"]);
        Assert.Equal(7, row["DomainId"]);
        Assert.Equal(true, row["Validation"]);
        Assert.Equal(false, row["ContractValidation"]);
        Assert.Equal(new DateTime(2026, 5, 2), row["DryingDate"]);
        Assert.Equal(DBNull.Value, row["ValidationDate"]);
        Assert.Equal(DBNull.Value, row["ValidationComment"]);
        Assert.Equal(DBNull.Value, row["FloodingDate"]);
    }

    [Fact]
    public void Harvest_finalities_give_a_row_each_and_none_without_finality()
    {
        var harvest = new Lanlavik.PV.Common.Action.ActionHarvest { ActionId = Guid.NewGuid(), ProdFactId = Guid.NewGuid(), FinalityIds = new List<short> { 3, 5 } };
        using var table = Lanlavik.PV.Core.Action.Cuaderno.ActionHarvestFinalityTable.Create();

        // One row per finality id, in list order. An empty finality list and a null harvest must
        // add nothing and must not throw.
        Lanlavik.PV.Core.Action.Cuaderno.ActionHarvestFinalityTable.Insert(table, harvest, 7);
        Lanlavik.PV.Core.Action.Cuaderno.ActionHarvestFinalityTable.Insert(table, new Lanlavik.PV.Common.Action.ActionHarvest { FinalityIds = new List<short>() }, 7);
        Lanlavik.PV.Core.Action.Cuaderno.ActionHarvestFinalityTable.Insert(table, null, 7);

        Assert.Equal(new short[] { 3, 5 }, table.Rows.Cast<System.Data.DataRow>().Select(row => (short)row["HarvestFinalityId"]));
        // The HarvestId column takes the harvest's ProdFactId, not its ActionId.
        Assert.All(table.Rows.Cast<System.Data.DataRow>(), row => Assert.Equal(harvest.ProdFactId, row["HarvestId"]));
    }

    [Fact]
    public void Soil_analysis_lookup_takes_the_contents_with_their_units_the_depth_in_metres_and_no_method_as_null()
    {
        var unitId = Guid.NewGuid();
        var soilAnalysis = new Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis
        {
            Id = Guid.NewGuid(),
            Description = new Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysisDescription { Name = "North", SamplingDepth = 30, IsVisible = false },
            Granulometry = new Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysisGranulometry { Clay = 25, ClayUnitId = unitId },
            Elements = new Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysisElements { Phosphorus = 80, PhosphorusUnitId = unitId },
        };

        // The lookup moves Phosphorus to the P2O5 soil content, turns IsVisible into 0 or 1, and
        // divides the depth by 100, so 30 becomes 0.3. Unit ids are kept. No analysis kind is
        // given, so P2O5AnalysisKindId must be null.
        var lookup = Lanlavik.PV.Core.Analysis.LoadAnalysisService.ToLookupSoilAnalysis(soilAnalysis);

        Assert.Equal(("North", 0, 0.3m), (lookup.Name, lookup.IsVisible, lookup.SamplingDepth.Value));
        Assert.Equal((25m, unitId, 80m, unitId), (lookup.Clay.Value, lookup.ClayUnitId, lookup.P2O5SoilContent.Value, lookup.P2O5SoilContentUnitId.Value));
        Assert.Null(lookup.P2O5AnalysisKindId);
    }

    [Fact]
    public void Soil_analysis_service_levels_load_one_id_or_the_id_list_in_the_DAL()
    {
        var ids = new HashSet<Guid> { Guid.NewGuid(), Guid.NewGuid() };
        var filter = new Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysisFilter();

        // The loading level picks the parameter: a single id is sent as @Id, and several ids as
        // the @SoilAnalysesIds list. Both calls get the same id set.
        var one = Lanlavik.PV.Core.Analysis.SoilAnalysis.SoilAnalysisDalService.GetParametersForLoadingQuery(filter, Lanlavik.PV.Common.LoadingLevel.SingleIdLoading, ids);
        var list = Lanlavik.PV.Core.Analysis.SoilAnalysis.SoilAnalysisDalService.GetParametersForLoadingQuery(filter, Lanlavik.PV.Common.LoadingLevel.MultiIdLoading, ids);

        Assert.Contains(one, parameter => parameter.ParameterName == "@Id");
        Assert.Contains(list, parameter => parameter.ParameterName == "@SoilAnalysesIds");
    }
    [Fact]
    public void Norm_crop_meadow_of_no_surface_gets_no_quantity_instead_of_a_division_by_zero()
    {
        var meadow = new Lanlavik.PV.Common.Parcels.Plot.PERSynthesis.PERSynthesisNormCrop { Code = Lanlavik.PV.NormCropCode.TemporaryCrop, Surface = 0m };
        var calculator = new Lanlavik.PV.Core.Parcels.Plot.PERSynthesis.NormCropCalculator { FodderToProduce = 100m, NormCrops = [meadow] };

        // With zero surface, the meadow quantity would need a division by zero, which throws for
        // decimal. The calculator must leave Quantity at 0 instead.
        calculator.CalculateMeadow();

        Assert.Equal(0m, meadow.Quantity);
    }


    /// <summary>The plots and the Cynebex API address an RSH computation is given (the plots' load is T-SQL).</summary>
    private sealed class RshInputs : Lanlavik.PV.Core.RSH.IRshApiService
    {
        /// <summary>
        /// Points the client at the local test server. LoadAuthenticate returns it with a fixed
        /// login.
        /// </summary>
        public string Url { get; init; }
        public List<Lanlavik.PV.Common.RSH.CynebexQualityRshInputPlot> Plots { get; init; }
        /// <summary>
        /// Ignores the ids asked and returns Plots as set, so the plot names used in error messages
        /// come from here.
        /// </summary>
        public BusinessResult<List<Lanlavik.PV.Common.RSH.CynebexQualityRshInputPlot>> LoadPlots(HashSet<Guid> plotIds) => new() { Value = Plots };
        public BusinessResult<Lanlavik.PV.Common.RSH.CynebexQualityRshApiAuthenticate> LoadAuthenticate() => new() { Value = new() { Url = Url, Login = "user", Password = "secret" } };
    }

    /// <summary>Answers the requests to 127.0.0.1 in turn with the statuses and bodies given, keeping what was posted.</summary>
    private static (string Url, List<string> Posted, System.Threading.Tasks.Task Served) Serve(params (int Status, string Body)[] answers)
    {
        // Binding a TcpListener to port 0 lets the system pick a free port. The port is read and
        // released before HttpListener takes it, because a HttpListener prefix needs an explicit
        // port.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var http = new System.Net.HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        var posted = new List<string>();
        // Serves one answer per request, in the order given, and keeps the path and body of each
        // request in posted. The test reads posted only after the task ends. The listener is
        // stopped after the last answer, so a further request gets no reply.
        var served = System.Threading.Tasks.Task.Run(async () =>
        {
            foreach (var (status, body) in answers)
            {
                var context = await http.GetContextAsync();
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    posted.Add(context.Request.Url.AbsolutePath + " " + await reader.ReadToEndAsync());
                }
                context.Response.StatusCode = status;
                var bytes = System.Text.Encoding.UTF8.GetBytes(body);
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
            http.Stop();
        });
        return ($"http://127.0.0.1:{port}/", posted, served);
    }

    [Fact]
    public void Rsh_of_plots_comes_rounded_from_the_Cynebex_API_with_the_reasons_of_those_it_could_not_compute()
    {
        Guid computed = Guid.NewGuid(), refused = Guid.NewGuid();
        // The first answer is the sign-in token. The second is the RSH data: one plot computed at
        // 12.5, and one with no value and a message.
        var (url, posted, served) = Serve((200, "\"token\""),
            (200, "{\"Code\":201,\"Data\":[{\"PlotId\":\"" + computed + "\",\"Rsh\":12.5},{\"PlotId\":\"" + refused + "\",\"Rsh\":null,\"Details\":[{\"Message\":\"Unknown soil\"}]}]}"));
        var inputs = new RshInputs
        {
            Url = url,
            Plots = new() { new() { PlotId = computed, PlotName = "North" }, new() { PlotId = refused, PlotName = "South" } }
        };
        var manager = new Lanlavik.PV.Core.RSH.CynebexQualityRshManagerService(new Lanlavik.PV.Core.RSH.CynebexQualityRshApiClient(), inputs);

        var result = manager.GetRshData(new HashSet<Guid> { computed, refused });
        served.Wait(TimeSpan.FromSeconds(10));
        manager.Dispose();

        Assert.True(result.IsSuccess);
        // 12.5 is expected as 13, so a midpoint is not rounded to even. Only the computed plot has
        // an entry.
        Assert.Equal(13, Assert.Single(result.Value.RshData).Value);
        Assert.Equal(computed, result.Value.RshData.Keys.Single());
        // The refused plot's message is followed by its name from LoadPlots, in the form shown.
        Assert.Equal(new[] { "Unknown soil (parcelle South)" }, result.Value.Errors);
        // Requests go in order: sign-in first, with the login in its body, then the plots.
        Assert.StartsWith("/api/login ", posted[0]);
        Assert.Contains("\"UserName\":\"user\"", posted[0]);
        Assert.StartsWith("/api/plots/getrsh ", posted[1]);
        Assert.Contains(computed.ToString(), posted[1]);
    }

    [Fact]
    public void Rsh_sign_in_refused_stops_before_the_plots_are_sent()
    {
        var (url, posted, served) = Serve((401, ""));
        var manager = new Lanlavik.PV.Core.RSH.CynebexQualityRshManagerService(new Lanlavik.PV.Core.RSH.CynebexQualityRshApiClient(),
            new RshInputs { Url = url, Plots = new() { new() { PlotId = Guid.NewGuid() } } });

        // Even with no plot ids, the manager signs in first. The 401 ends the call with
        // ApiKeyError, and only that one request is made.
        var result = manager.GetRshData(new HashSet<Guid>());
        served.Wait(TimeSpan.FromSeconds(10));
        manager.Dispose();

        Assert.False(result.IsSuccess);
        Assert.Equal(Lanlavik.PV.Common.RSH.RshApi.ApiKeyError, Assert.Single(result.Violations).ErrorKind);
        Assert.Single(posted);
    }

    /// <summary>Answers each request to 127.0.0.1 with the status and body given, then stops.</summary>
    private static (string Url, System.Threading.Tasks.Task Served) ServeOnce(int status, string body)
    {
        // Reserves the port the same way as Serve, but answers one request without reading its
        // body and then stops the listener.
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var http = new System.Net.HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        var served = System.Threading.Tasks.Task.Run(async () =>
        {
            var context = await http.GetContextAsync();
            context.Response.StatusCode = status;
            var bytes = System.Text.Encoding.UTF8.GetBytes(body);
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
            http.Stop();
        });
        return ($"http://127.0.0.1:{port}/", served);
    }

    [Fact]
    public void Prophyl_sign_in_gives_the_token_or_the_error_of_the_status()
    {
        var (url, served) = ServeOnce(200, "{\"Token\":\"abc\"}");
        using (var client = new ProphylAPIClient())
        {
            // A 200 body with a Token gives that token and no error.
            var result = client.GetToken(new ProphylApiInfos { BaseUrl = url, EndpointGetToken = "login" });
            Assert.Equal("abc", result.Value.Token);
            Assert.Null(result.Value.Error);
        }
        // Waiting for the server task ensures its listener has stopped before a new one is
        // started.
        served.Wait(5000);

        (url, served) = ServeOnce(401, "");
        using (var client = new ProphylAPIClient())
        {
            var result = client.GetToken(new ProphylApiInfos { BaseUrl = url, EndpointGetToken = "login" });
            Assert.Equal(ProphylAPI.LoginApiUnauthorizedError, result.Value.Error);
            Assert.Null(result.Value.Token);
        }
        served.Wait(5000);
    }

    [Fact]
    public void Prophyl_send_with_business_errors_gives_one_result_an_error_and_an_unreadable_answer_one_result()
    {
        var plotId = System.Guid.NewGuid();
        // A 422 with a treatments list gives one result per treatment. Each keeps its code,
        // carries the business error, and takes the plot id of the data sent.
        var (url, served) = ServeOnce(422, "{\"treatments\":[{\"Code\":\"T1\",\"Message\":\"dose\"},{\"Code\":\"T2\",\"Message\":\"date\"}]}");
        using (var client = new ProphylAPIClient())
        {
            var result = client.SendData(new ProphylOutputTreatmentData { PlotId = plotId }, new ProphylApiInfos { BaseUrl = url, EndpointSendData = "send", Token = "abc" });
            Assert.Equal(new[] { "T1", "T2" }, result.Value.Select(item => item.Code));
            Assert.All(result.Value, item => Assert.Equal(ProphylAPI.SendDataApiBusinessError, item.Error));
            Assert.All(result.Value, item => Assert.Equal(plotId, item.PlotId));
        }
        served.Wait(5000);

        (url, served) = ServeOnce(422, "not json");
        using (var client = new ProphylAPIClient())
        {
            var result = client.SendData(new ProphylOutputTreatmentData { PlotId = plotId }, new ProphylApiInfos { BaseUrl = url, EndpointSendData = "send", Token = "abc" });
            var single = Assert.Single(result.Value);
            Assert.Equal(ProphylAPI.SendDataApiBusinessError, single.Error);
            Assert.Null(single.Code);
        }
        served.Wait(5000);
    }
}
