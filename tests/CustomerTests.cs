/*
 * Checks the owner and house routes of the Customer controller. Adds go through an anonymous
 * client and reads through the signed-in one. Each refusal comes back as a bare message string
 * that names the first missing field.
 */
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace PMS.NetCore.Tests
{
    [Collection("api")]
    public class CustomerTests
    {
        private readonly ApiFixture f;

        public CustomerTests(ApiFixture fixture)
        {
            f = fixture;
        }

        // Fdc_pm_ownerAdd and Fdc_pm_ownerhouseAdd are [AllowAnonymous]: called here without a token.
        private Task<JsonElement> Anonymous(string action, object body) => f.Anonymous(HttpMethod.Post, "api/Customer/" + action, body);

        [Fact]
        public async Task Owners_EachAddGetsANewId_AndListAndOneReadThemBack()
        {
            // The server assigns ownerid, so two adds with different data must give two different
            // IDs.
            var first = await Anonymous("Fdc_pm_ownerAdd", new { ownername = "业主甲", firsttel = "13700000001" });
            var second = await Anonymous("Fdc_pm_ownerAdd", new { ownername = "业主乙", firsttel = "13700000002" });
            Assert.True(first.GetProperty("IsSuccess").GetBoolean());
            var firstId = first.GetProperty("ownerid").GetString();
            var secondId = second.GetProperty("ownerid").GetString();
            Assert.NotEqual(firstId, secondId);

            Assert.Equal("业主乙", (await f.Post("api/Customer/GetFdc_pm_owner", new { value = secondId })).GetProperty("ownername").GetString());
            var ids = (await f.Post("api/Customer/GetFdc_pm_ownerList")).EnumerateArray().Select(o => o.GetProperty("ownerid").GetString());
            Assert.Contains(firstId, ids);
            // Reading the list without a token shows that the gate still guards this controller's
            // routes that are not anonymous.
            Assert.Equal(401, (await Anonymous("GetFdc_pm_ownerList", null)).GetProperty("Code").GetInt32());
        }

        [Fact]
        public async Task Owners_NeedNameAndPhone()
        {
            // Each call leaves out exactly one required field, so the answer names that field
            // alone.
            Assert.Equal("业主名称不能为空", (await Anonymous("Fdc_pm_ownerAdd", new { firsttel = "13700000003" })).GetString());
            Assert.Equal("业主电话不能为空", (await Anonymous("Fdc_pm_ownerAdd", new { ownername = "业主丙" })).GetString());
        }

        [Fact]
        public async Task Houses_AddListOne_WithTheirThreeChecks()
        {
            // A house add answers a bare true rather than an object, and ownerid H1 is accepted
            // without ever being added as an owner.
            Assert.True((await Anonymous("Fdc_pm_ownerhouseAdd", new { ownerid = "H1", hcode = "2-201", hname = "2栋201" })).GetBoolean());
            // Single needs hcode 2-201 to be unique across the shared database; the autoid found
            // here is then sent back as a string value.
            var house = (await f.Post("api/Customer/GetFdc_pm_ownerhouseList")).EnumerateArray().Single(h => h.GetProperty("hcode").GetString() == "2-201");
            var one = await f.Post("api/Customer/GetFdc_pm_ownerhouse", new { value = house.GetProperty("autoid").GetInt32().ToString() });
            Assert.Equal("2栋201", one.GetProperty("hname").GetString());
            // A new house reads back with flag "1" although the add never sent one.
            Assert.Equal("1", one.GetProperty("flag").GetString());

            Assert.Equal("业主编码不能为空", (await Anonymous("Fdc_pm_ownerhouseAdd", new { hcode = "2-202", hname = "甲" })).GetString());
            Assert.Equal("房号不能为空", (await Anonymous("Fdc_pm_ownerhouseAdd", new { ownerid = "H1", hname = "甲" })).GetString());
            Assert.Equal("房产名称不能为空", (await Anonymous("Fdc_pm_ownerhouseAdd", new { ownerid = "H1", hcode = "2-202" })).GetString());
        }
    }
}
