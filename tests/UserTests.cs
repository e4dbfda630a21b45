/*
 * Tests signing in, the token gate and the staff-rights routes of the User controller. The sign-in
 * tests post to api/User directly and read the full answer. The gate test builds its own tokens
 * from the app's configuration. The rights test seeds role tables with Sql before reading them
 * back for one staff code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Utils.Jwt;
using Xunit;

namespace PMS.NetCore.Tests
{
    [Collection("api")]
    public class UserTests
    {
        // "admin" in the DES form that the sign-in compares with.
        private const string AdminPassword = "6nZA4Jc/pdBCjSbO7lE8el==";
        private readonly ApiFixture f;

        public UserTests(ApiFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public async Task Start_AnswersTest()
        {
            // The anonymous Test route needs no token, so it checks that the host answers at all.
            Assert.Equal("success", (await f.Anonymous(HttpMethod.Get, "api/User/Test")).GetString());
        }

        [Fact]
        public async Task SignIn_AsTheSystemAccount_ReturnsUserTokenAndCookie()
        {
            // HandleCookies is off, so the client keeps no cookie store, and the test reads the
            // Set-Cookie header straight from the response.
            var client = f.Factory.CreateClient(new WebApplicationFactoryClientOptions { HandleCookies = false });
            var response = await client.PostAsJsonAsync("api/User", new { UserName = "admin", Password = "admin" });
            var body = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

            Assert.True(body.GetProperty("IsSuccess").GetBoolean());
            var data = body.GetProperty("Data");
            Assert.Equal("admin", data.GetProperty("User").GetProperty("UserID").GetString());
            // The returned user carries an empty Password, and License comes back null for this
            // account.
            Assert.Equal("", data.GetProperty("User").GetProperty("Password").GetString());
            Assert.Equal(JsonValueKind.Array, data.GetProperty("Roles").ValueKind);
            Assert.Equal(JsonValueKind.Null, data.GetProperty("License").ValueKind);
            Assert.NotEmpty(body.GetProperty("TnToken").GetProperty("TokenStr").GetString());
            Assert.Contains(response.Headers.GetValues("Set-Cookie"), cookie => cookie.StartsWith("UserID="));
        }

        [Fact]
        public async Task SignIn_RefusesUnknownUserWrongPasswordAndLockedAccount_ButLetsALockedSystemAccountIn()
        {
            // Both accounts share one stored password, so only their lock and system flags differ.
            await f.Post("api/Organization/UsersAdd", new { StaffCode = "1101", UserID = "locked", UserName = "冻结", Mobile = "13800001101", Password = AdminPassword, IsLock = 1, IsSystem = 0 });
            await f.Post("api/Organization/UsersAdd", new { StaffCode = "1102", UserID = "lockedsys", UserName = "系统", Mobile = "13800001102", Password = AdminPassword, IsLock = 1, IsSystem = 1 });

            async Task<JsonElement> SignIn(string user, string password) => await f.Post("api/User", new { UserName = user, Password = password });

            Assert.Equal("用户不存在", (await SignIn("nobody", "admin")).GetProperty("ErrMsg").GetString());
            Assert.Equal("密码错误", (await SignIn("admin", "wrong")).GetProperty("ErrMsg").GetString());
            Assert.Equal("帐号已被冻结", (await SignIn("locked", "admin")).GetProperty("ErrMsg").GetString());
            // IsLock 1 refuses an account only when IsSystem is 0; the locked system account still
            // signs in.
            Assert.True((await SignIn("lockedsys", "admin")).GetProperty("IsSuccess").GetBoolean());
        }

        [Fact]
        public async Task TokenGate_RefusesMissingMalformedForeignAndExpiredTokens()
        {
            // Builds a token from the app's own configuration with the secret key and lifetime
            // replaced. The in-memory values are added last, so they override the app's. A
            // negative minute count gives a token that has already expired.
            TnToken Token(string key, int minutes) => new TokenHelper(new ConfigurationBuilder()
                .AddConfiguration(f.Factory.Services.GetRequiredService<IConfiguration>())
                .AddInMemoryCollection(new Dictionary<string, string> { ["Jwt:SecretKey"] = key, ["Jwt:ExpireMinutes"] = minutes.ToString() })
                .Build()).CreateToken(new Dictionary<string, string> { ["UserID"] = "admin" });
            var ownKey = f.Factory.Services.GetRequiredService<IConfiguration>()["Jwt:SecretKey"];

            // Four cases in turn: no header, a string that is not a token, a token signed with
            // another key, and a token signed with the app's key that expired five minutes ago.
            foreach (var header in new[] { null, "Bearer not-a-token", "Bearer " + Token("a-different-key-of-enough-length-to-sign", 60).TokenStr, "Bearer " + Token(ownKey, -5).TokenStr })
            {
                // A fresh client for each case, so neither the fixture's token nor its UserID
                // cookie is sent.
                var client = f.Factory.CreateClient();
                if (header != null)
                {
                    client.DefaultRequestHeaders.Add("Authorization", header);
                }
                var refused = await ApiFixture.Send(client, HttpMethod.Post, "api/Organization/GetCorpsList", null);
                // Refusals answer with an object holding Code 401 and IsSuccess false instead of
                // the corp list.
                Assert.Equal(401, refused.GetProperty("Code").GetInt32());
                Assert.False(refused.GetProperty("IsSuccess").GetBoolean());
            }
            // The fixture's own token still passes, so the refusals above come from the tokens and
            // not from the route.
            Assert.Equal(JsonValueKind.Array, (await f.Post("api/Organization/GetCorpsList")).ValueKind);
        }

        [Fact]
        public async Task StaffRights_AreTheRolesHeldAndWhatTheyGrant()
        {
            f.Sql("INSERT INTO roles VALUES ('R1', '收费员'), ('R2', '经理'), ('R3', '保安')");
            // Staff 1201 holds R1 and R2; R3 belongs to another staff code, so nothing of R3 may
            // appear in any answer below.
            f.Sql("INSERT INTO userroles VALUES (@p0, 'R1'), (@p0, 'R2'), ('other', 'R3')", "1201");
            f.Sql("INSERT INTO roleprintfiles VALUES ('R1', '收据'), ('R3', '巡更单')");
            f.Sql("INSERT INTO rolemsgtypes VALUES ('R2', '欠费提醒'), ('R3', '报警')");
            f.Sql("INSERT INTO rolefuncs VALUES ('R1', 'pay'), ('R1', 'refund'), ('R2', 'report')");
            var staff = new { value = "1201" };

            var roles = (await f.Post("api/User/GetRoles", staff)).EnumerateArray().Select(r => r.GetProperty("roleid").GetString());
            Assert.Equal(new[] { "R1", "R2" }, roles.OrderBy(r => r));
            var printfiles = (await f.Post("api/User/GetPrintfiles", staff)).EnumerateArray().Select(r => r.GetProperty("printfile").GetString());
            // Only R1's print file is reached; R3's 巡更单 belongs to a role that 1201 does not hold.
            Assert.Equal(new[] { "收据" }, printfiles);
            var msgtypes = (await f.Post("api/User/GetMsgtypes", staff)).EnumerateArray().Select(r => r.GetProperty("msgtype").GetString());
            Assert.Equal(new[] { "欠费提醒" }, msgtypes);
            // GetFuncs is keyed by role id rather than staff code and returns both functions of
            // R1; sorting removes any dependence on row order.
            var funcs = (await f.Post("api/User/GetFuncs", new { value = "R1" })).EnumerateArray().Select(r => r.GetProperty("funccode").GetString());
            Assert.Equal(new[] { "pay", "refund" }, funcs.OrderBy(c => c));
        }
    }
}
