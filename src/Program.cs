/*
 * Startup registers controllers whose JSON keeps property names as declared and writes non-ASCII
 * text such as Chinese unescaped. It adds Identity on SQLite and the token services, points every
 * data manager at the "Default" connection string, and runs schema.sql before the app is built and
 * served.
 */
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PMS.NetCore;
using PMS.NetCore.Filter;
using SqlSugar;
using Utils.Jwt;

var builder = WebApplication.CreateBuilder(args);
var connectionString = builder.Configuration.GetConnectionString("Default");

builder.Services.AddControllers().AddJsonOptions(options =>
{
    // Null keeps names such as ErrMsg as declared instead of turning them into camelCase.
    options.JsonSerializerOptions.PropertyNamingPolicy = null;
    options.JsonSerializerOptions.Encoder = JavaScriptEncoder.Create(UnicodeRanges.All);
});
builder.Services.AddMemoryCache();
builder.Services.AddHttpClient();
builder.Services.AddDbContext<AppDbContext>(options => options.UseSqlite(connectionString));
builder.Services.AddIdentity<AppUser, IdentityRole>().AddEntityFrameworkStores<AppDbContext>();
builder.Services.AddSingleton<ITokenHelper, TokenHelper>();
builder.Services.AddScoped<TokenAuthorize>();

// Every manager is made with new, so they all share this one connection string.
PMS.NetCore.BusinessCore.DbContext.ConnectionString = connectionString;
// This runs at every start, so schema.sql has to run cleanly again on a database that already
// exists.
new SqlSugarClient(new ConnectionConfig { ConnectionString = connectionString })
    .Ado.ExecuteCommand(File.ReadAllText(Path.Combine(builder.Environment.ContentRootPath, "schema.sql")));

var app = builder.Build();
app.MapControllers();
app.Run();
