/*
 * The first test runs a one-shot HttpListener as the ACL API and registers its URL under
 * "ACL:AuthenticatedUser". It then sets the caller's token and loads all functions. The listener
 * task returns the path and Authorization header it received, for the last assertion. The second
 * test builds a function manager from three FunctionPV items and reads the farm group display
 * information of one of them.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.APISoapAdapter;
using Lanlavik.PV.Common.Right;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Rights;
using Xunit;

namespace Lanlavik.PV.Common.Server.Tests;

// The rights of the caller: a partner calling in third-party mode (as the ACL API says) gets every right.
public class ComputeRightTests
{
    [Fact]
    public async System.Threading.Tasks.Task APartnerInThirdPartyModeGetsTheThirdPartyMarkerFromTheAclApiWithTheCallersToken()
    {
        var port = FreePort();
        using var acl = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
        acl.Start();
        // The task serves exactly one request, then returns what it saw. It is awaited only at the
        // end of the test.
        var answered = System.Threading.Tasks.Task.Run(async () =>
        {
            var context = await acl.GetContextAsync();
            var asked = $"{context.Request.Url!.AbsolutePath} {context.Request.Headers["Authorization"]}";
            // dataConsumptionModeCode "THIRD-PARTY" marks the caller as a partner in third-party
            // mode. The partner and user ids are random.
            var body = Encoding.UTF8.GetBytes("{\"partnerId\":\"" + Guid.NewGuid() + "\",\"userId\":\"" + Guid.NewGuid() + "\",\"dataConsumptionModeCode\":\"THIRD-PARTY\"}");
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
            return asked;
        });
        // Only the base URL is registered here. The asserted request path shows that "/partner" is
        // appended to it.
        InternalServiceSideHttpRequestHelper.ApiUrls["ACL:AuthenticatedUser"] = $"http://127.0.0.1:{port}/api/acl/v2/authenticated-user";
        InternalServiceSideHttpRequestHelper.CurrentAccessToken = "caller-token";

        // Given the third-party answer, the only function returned must be the THIRDPARTY marker.
        var functions = ComputeRightDalService.LoadAllFunctions(null, null, new BusinessResult());

        Assert.Equal("THIRDPARTY", Assert.Single(functions).Id);
        // The token set on CurrentAccessToken must reach the ACL API as a Bearer header.
        Assert.Equal("/api/acl/v2/authenticated-user/partner Bearer caller-token", await answered);
    }

    [Fact]
    public void AFarmGroupLinkToAFunctionTheUserDoesNotHoldGivesNoFarmGroupRight()
    {
        // The licence is of the Direct kind.
        ServiceContext.Current = new ServiceContext { InstalledLicence = new InstalledLicence { ClientKind = ClientKind.Direct } };
        // Function 21 links its farm group rights to 128. The user holds only 19 and 127, never
        // 128.
        var functions = FunctionManagerServerHelper.CreateFunctionManager(new[]
        {
            new FunctionPV { Id = "19", RightType = RightType.Modification },
            new FunctionPV { Id = "127", RightType = RightType.Modification },
            new FunctionPV { Id = "21", RightType = RightType.Modification, RightLinkLevel = RightLinkLevel.FarmGroup, FarmGroupLinkedRightsId = 128 },
        });

        FarmGroupDisplayInfo info = functions.GetFarmGroupDisplayInfo("21", new BusinessResult());

        // Because 128 is not held, both the right type and the resource kind come back None.
        Assert.Equal((RightType.None, FarmGroupResourceKind.None), (info.FarmGroupRightType, info.FarmGroupResourceKind));
    }

    /// <summary>
    /// The system picks a free loopback port. The listener is stopped at once so the test's
    /// HttpListener can bind it.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
