// The ParcelActivity Orchestrator (part 018): the public field routes, forwarded to the ParcelActivity API.
using System.Text;
using Asp.Versioning;
using Lanlavik.IC.Projections;
using Lanlavik.PV.ParcelActivity.Orchestrator;
using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Infrastructure;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.IdentityModel.Tokens;

var builder = WebApplication.CreateBuilder(args);
var jwt = builder.Configuration.GetSection("Jwt");
builder.Services.AddControllers();
builder.Services.AddApiVersioning(o => o.ApiVersionReader = new UrlSegmentApiVersionReader()).AddMvc();
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o => o.TokenValidationParameters = new()
{
    ValidIssuer = jwt["Issuer"],
    ValidAudience = jwt["Audience"],
    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt["Key"]!)),
});
builder.Services.AddAuthorization();
builder.Services.AddHttpContextAccessor();
builder.Services.AddSharedApiDataAccess(builder.Configuration);
builder.Services.AddScoped<IApiRequest, ApiRequest>();
builder.Services.AddSingleton<TransformationCache>();
builder.Services.AddOrchestrators();

var app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();
app.UseHeaderPropagation();
app.MapControllers();
app.Run();
