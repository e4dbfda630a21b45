/*
 * Starts the real web program on its own temporary SQLite file, signs in as admin and keeps a
 * client that carries the token. Every request goes through Send, which parses any answer body as
 * JSON, error bodies included, so tests read success and failure the same way. Sql writes rows
 * straight into the same file.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Xunit;

namespace PMS.NetCore.Tests
{
    /// <summary>The real program on a fresh database file, and a client signed in as the system account.</summary>
    public class ApiFixture : IDisposable
    {
        /// <summary>
        /// A new GUID for each fixture means rows from an earlier run are never seen.
        /// </summary>
        private readonly string database = Path.Combine(Path.GetTempPath(), $"pms-test-{Guid.NewGuid():N}.db");

        public ApiFixture()
        {
            Factory = new WebApplicationFactory<Program>()
                .WithWebHostBuilder(builder => builder.UseSetting("ConnectionStrings:Default", "Data Source=" + database));
            Client = Factory.CreateClient();
            // A constructor cannot await, so Result blocks until the sign-in returns; the token
            // has to be set before any test runs.
            var login = Send(Client, HttpMethod.Post, "api/User", new { UserName = "admin", Password = "admin" }).Result;
            Client.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Bearer", login.GetProperty("TnToken").GetProperty("TokenStr").GetString());
        }

        public WebApplicationFactory<Program> Factory { get; }

        /// <summary>Carries the token and the UserID cookie of the sign-in.</summary>
        public HttpClient Client { get; }

        public Task<JsonElement> Post(string route, object body = null) => Send(Client, HttpMethod.Post, route, body);

        public Task<JsonElement> Get(string route) => Send(Client, HttpMethod.Get, route, null);

        /// <summary>A call with neither token nor cookie, for the [AllowAnonymous] routes.</summary>
        public Task<JsonElement> Anonymous(HttpMethod method, string route, object body = null) => Send(Factory.CreateClient(), method, route, body);

        public static async Task<JsonElement> Send(HttpClient client, HttpMethod method, string route, object body)
        {
            var response = await client.SendAsync(new HttpRequestMessage(method, route) { Content = body == null ? null : JsonContent.Create(body) });
            // The status is not checked, so a 401 body is read like any other; a body that is not
            // JSON throws here.
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }

        /// <summary>Writes rows that no route writes; values are bound to @p0, @p1, ...</summary>
        public void Sql(string sql, params object[] values)
        {
            using var connection = new SqliteConnection("Data Source=" + database);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                // Parameters are named by position: the first extra argument fills @p0 and the
                // second fills @p1, and the text may use a name more than once.
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            Factory.Dispose();
            // Pooled connections hold the file open, so they are cleared after the host stops and
            // before the delete.
            SqliteConnection.ClearAllPools();
            File.Delete(database);
        }
    }

    /// <summary>
    /// Every class in the "api" collection shares this one fixture and database, and xUnit runs
    /// those classes one after another, so each test keeps to its own codes.
    /// </summary>
    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiFixture>
    {
    }
}
