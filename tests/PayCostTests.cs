/*
 * Covers the anonymous PayCost routes a tenant uses: looking up an owner by phone, binding a
 * WeChat ID to that owner, and listing the bound owner's payments. Owners are created through the
 * anonymous Customer add, and payment rows, which no route writes, are inserted with Sql. Failures
 * answer with an object holding IsSuccess and ErrMsg, and a lookup that finds no one answers
 * success with null Data.
 */
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace PMS.NetCore.Tests
{
    [Collection("api")]
    public class PayCostTests
    {
        private readonly ApiFixture f;

        public PayCostTests(ApiFixture fixture)
        {
            f = fixture;
        }

        // The PayCost routes are [AllowAnonymous]: called here without a token.
        private Task<JsonElement> Anonymous(HttpMethod method, string route, object body = null) => f.Anonymous(method, "api/PayCost/" + route, body);

        private async Task<string> AddOwner(string name, string phone)
        {
            // contractperson is built from the name, so the lookup test can check that it comes
            // back as ContractPerson.
            var added = await f.Anonymous(HttpMethod.Post, "api/Customer/Fdc_pm_ownerAdd", new { ownername = name, firsttel = phone, contractperson = name + "的联系人" });
            return added.GetProperty("ownerid").GetString();
        }

        [Fact]
        public async Task TenantLookup_GivesTheOwnerWithThatPhoneAndHisHouses()
        {
            var ownerid = await AddOwner("租户甲", "13600000001");
            await f.Post("api/Customer/Fdc_pm_ownerhouseAdd", new { ownerid, hcode = "3-301", hname = "3栋301" });

            var data = (await Anonymous(HttpMethod.Get, "GetTenantInfo?phone=13600000001")).GetProperty("Data");
            Assert.Equal("租户甲", data.GetProperty("Name").GetString());
            Assert.Equal("13600000001", data.GetProperty("Tel").GetString());
            Assert.Equal("租户甲的联系人", data.GetProperty("ContractPerson").GetString());
            Assert.Equal("3-301", data.GetProperty("Houses").EnumerateArray().Single().GetProperty("hcode").GetString());
        }

        [Fact]
        public async Task TenantLookup_ChecksThePhone_AndGivesNullForAnUnknownOne()
        {
            Assert.Equal("手机号不能为空", (await Anonymous(HttpMethod.Get, "GetTenantInfo")).GetProperty("ErrMsg").GetString());
            // 1360000 has only seven digits, so it fails the format check rather than the
            // empty-phone check above.
            Assert.Equal("手机号格式不正确", (await Anonymous(HttpMethod.Get, "GetTenantInfo?phone=1360000")).GetProperty("ErrMsg").GetString());
            var unknown = await Anonymous(HttpMethod.Get, "GetTenantInfo?phone=13600000099");
            Assert.True(unknown.GetProperty("IsSuccess").GetBoolean());
            // An unknown but well-formed phone counts as a success with null Data, not as an
            // error.
            Assert.Equal(JsonValueKind.Null, unknown.GetProperty("Data").ValueKind);
        }

        [Fact]
        public async Task Binding_StoresTheWechatIdAgainstTheOwner_AndABindingAgainReplacesIt()
        {
            await AddOwner("租户乙", "13600000002");
            var ownerid = await AddOwner("租户丙", "13600000003");
            await Anonymous(HttpMethod.Post, "BindTenant", new { Phone = "13600000002", WechatOpenID = "wx-bind", Type = "0" });

            var bound = await Anonymous(HttpMethod.Post, "BindTenant", new { Phone = "13600000003", WechatOpenID = "wx-bind", Type = "1" });
            Assert.True(bound.GetProperty("IsSuccess").GetBoolean());
            Assert.Equal(ownerid, bound.GetProperty("Data").GetProperty("ownerid").GetString());

            // Only the second owner gets a payment row, so Single below passes only if wx-bind now
            // leads to that owner and not to the first.
            f.Sql("INSERT INTO fdc_pm_payment (ownerid, hcode, paydate, amount) VALUES (@p0, '1', '2025-03-01', 10)", ownerid);
            var payments = (await Anonymous(HttpMethod.Post, "GetPaymentInfos", new { WechatOpenID = "wx-bind" })).GetProperty("Data");
            Assert.Equal(ownerid, payments.EnumerateArray().Single().GetProperty("ownerid").GetString());
        }

        [Fact]
        public async Task Binding_ChecksItsInput_AndAnUnknownPhoneBindsNothing()
        {
            async Task<JsonElement> Bind(string phone, string wechat, string type) =>
                await Anonymous(HttpMethod.Post, "BindTenant", new { Phone = phone, WechatOpenID = wechat, Type = type });

            // Each call breaks one field of an otherwise valid request: a letter in the phone, an
            // empty WechatOpenID, type 3; types 0, 1 and 2 are accepted elsewhere in this file.
            Assert.Equal("手机号格式不正确", (await Bind("1360000000a", "wx-x", "0")).GetProperty("ErrMsg").GetString());
            Assert.Equal("微信ID不能为空", (await Bind("13600000004", "", "0")).GetProperty("ErrMsg").GetString());
            Assert.Equal("绑定类型不正确", (await Bind("13600000004", "wx-x", "3")).GetProperty("ErrMsg").GetString());
            // A phone with no owner binds nothing, so wx-nobody then finds no payments and Data
            // stays null.
            Assert.Equal(JsonValueKind.Null, (await Bind("13600000098", "wx-nobody", "2")).GetProperty("Data").ValueKind);
            Assert.Equal(JsonValueKind.Null, (await Anonymous(HttpMethod.Post, "GetPaymentInfos", new { WechatOpenID = "wx-nobody" })).GetProperty("Data").ValueKind);
        }

        [Fact]
        public async Task Payments_AreThoseOfTheBoundOwnerInsideTheDates()
        {
            var ownerid = await AddOwner("租户丁", "13600000005");
            var other = await AddOwner("租户戊", "13600000006");
            await Anonymous(HttpMethod.Post, "BindTenant", new { Phone = "13600000005", WechatOpenID = "wx-pay", Type = "2" });
            // Five rows: four for the bound owner, before, inside and after January, and one for
            // the other owner inside January.
            f.Sql("INSERT INTO fdc_pm_payment (ownerid, hcode, paydate, amount) VALUES (@p0, '5-1', '2024-12-31', 1), (@p0, '5-1', '2025-01-01', 2), (@p0, '5-1', '2025-01-31 18:00:00', 3), (@p0, '5-1', '2025-02-01', 4), (@p1, '6-1', '2025-01-15', 5)", ownerid, other);

            var window = (await Anonymous(HttpMethod.Post, "GetPaymentInfos", new { WechatOpenID = "wx-pay", StartDate = "2025-01-01", EndDate = "2025-01-31" })).GetProperty("Data");
            // Of amounts 1 to 4, the window keeps 2 and 3. The 18:00 row on the end date is
            // inside, so the end date counts in full, while 12-31 and 02-01 fall outside, and the
            // other owner's 5 never appears. The order is part of the assertion.
            Assert.Equal(new[] { 2m, 3m }, window.EnumerateArray().Select(p => p.GetProperty("amount").GetDecimal()));
            var all = (await Anonymous(HttpMethod.Post, "GetPaymentInfos", new { WechatOpenID = "wx-pay" })).GetProperty("Data");
            // Without dates, all four of the bound owner's rows come back, and still none of the
            // other owner's.
            Assert.Equal(4, all.GetArrayLength());

            // Month 13 makes the start date unparseable, and "yesterday" is likewise refused as an
            // end date.
            Assert.Equal("开始日期格式不正确", (await Anonymous(HttpMethod.Post, "GetPaymentInfos", new { WechatOpenID = "wx-pay", StartDate = "2025-13-01" })).GetProperty("ErrMsg").GetString());
            Assert.Equal("结束日期格式不正确", (await Anonymous(HttpMethod.Post, "GetPaymentInfos", new { WechatOpenID = "wx-pay", EndDate = "yesterday" })).GetProperty("ErrMsg").GetString());
        }
    }
}
