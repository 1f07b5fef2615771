// Stand-in for the services this product calls that are not in the first commit, each on its own port of 127.0.0.1
// (PortBase, 5190 by default): token issuer +0, Right API +1, ACL API +2, Resource API +3, Fertilizing API +4.
// Each keeps in memory what is posted to it and answers from it.
var builder = WebApplication.CreateBuilder(args);
int portBase = builder.Configuration.GetValue("PortBase", 5190);
builder.WebHost.UseUrls(Enumerable.Range(0, 5).Select(i => $"http://127.0.0.1:{portBase + i}").ToArray());
var app = builder.Build();
app.MapTokenIssuer(portBase);
app.MapRightApi(portBase + 1);
app.MapAclApi(portBase + 2);
app.MapResourceApi(portBase + 3);
app.MapResourceApiReferential(portBase + 3);
app.Run();
