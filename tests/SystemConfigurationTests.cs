/*
 * Exercises the SystemConfiguration routes for settle types, codes, business formats, house
 * layouts, directions and projects through the signed-in client. Writes answer with a message
 * string read by Say, and single reads answer with an object or JSON null. Because the database is
 * shared, each test keeps to its own codes, such as formats 10 to 39 and projects P40 to P59, and
 * the code table is seeded directly with Sql.
 */
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace PMS.NetCore.Tests
{
    [Collection("api")]
    public class SystemConfigurationTests
    {
        private readonly ApiFixture f;

        public SystemConfigurationTests(ApiFixture fixture)
        {
            f = fixture;
        }

        private Task<JsonElement> Post(string action, object body = null) => f.Post("api/SystemConfiguration/" + action, body);

        private async Task<string> Say(string action, object body) => (await Post(action, body)).GetString();

        [Fact]
        public async Task SettleTypes_AddListOneChangeDelete_WithUniqueCodes()
        {
            Assert.Equal("插入成功", await Say("SettleTypeAdd", new { csscode = "S1", cssname = "现金" }));
            // Only the code decides uniqueness: a second S1 is refused even with a different name.
            Assert.Equal("结算方式编码必须唯一", await Say("SettleTypeAdd", new { csscode = "S1", cssname = "转账" }));
            Assert.Contains((await Post("GetSettleTypeList")).EnumerateArray(), s => s.GetProperty("csscode").GetString() == "S1");
            Assert.Equal("修改成功", await Say("SettleTypeUpdate", new { csscode = "S1", cssname = "微信" }));
            Assert.Equal("微信", (await Post("GetSettleType", new { value = "S1" })).GetProperty("cssname").GetString());
            // S9 was never added, so the update is refused; the second delete of S1 below is
            // refused the same way.
            Assert.Equal("要修改的结算方式不存在", await Say("SettleTypeUpdate", new { csscode = "S9", cssname = "甲" }));
            Assert.Equal("删除成功", await Say("SettleTypeDelete", new { value = "S1" }));
            Assert.Equal("要删除的结算方式不存在", await Say("SettleTypeDelete", new { value = "S1" }));
        }

        [Fact]
        public async Task CodeList_GivesPageNCountedFromOne_AndRefusesZero()
        {
            // The insert lists no columns, so its three values follow the table's column order.
            f.Sql("INSERT INTO code VALUES ('C1', '合同1', '/t/1'), ('C2', '合同2', '/t/2'), ('C3', '合同3', '/t/3')");

            var page2 = await f.Get("api/SystemConfiguration/GetCodeList?pageIndex=2&pageSize=2");
            // With pageSize 2, page 2 skips the first (2 - 1) × 2 = 2 rows and leaves only C3 of
            // the three; page 1 holds two.
            Assert.Equal(new[] { "C3" }, page2.EnumerateArray().Select(c => c.GetProperty("ccode").GetString()));
            Assert.Equal(2, (await f.Get("api/SystemConfiguration/GetCodeList?pageIndex=1&pageSize=2")).GetArrayLength());
            // A pageIndex of 0 is refused with a message string instead of a list.
            Assert.Equal("页码或页面条数不能小于等于0", (await f.Get("api/SystemConfiguration/GetCodeList?pageIndex=0&pageSize=2")).GetString());
        }

        [Fact]
        public async Task BusinessFormats_FormATreeKeyedByScode()
        {
            Assert.Equal("添加成功", await Say("Fdc_pm_operstateAdd", new { scode = "10", sname = "住宅", fathercode = "0" }));
            // Format 11 names 10 as its parent, so 10 has to be added first.
            Assert.Equal("添加成功", await Say("Fdc_pm_operstateAdd", new { scode = "11", sname = "公寓", fathercode = "10" }));
            Assert.Contains((await Post("GetFdc_pm_operstateList")).EnumerateArray(), s => s.GetProperty("scode").GetString() == "11");
            Assert.Equal("修改成功", await Say("Fdc_pm_operstateUpdate", new { scode = "11", sname = "酒店式公寓", fathercode = "10" }));
            Assert.Equal("酒店式公寓", (await Post("GetFdc_pm_operstate", new { value = "11" })).GetProperty("sname").GetString());
            Assert.Equal("删除成功", await Say("Fdc_pm_operstateDelete", new { value = "11" }));
            // After the delete, the single read answers JSON null.
            Assert.Equal(JsonValueKind.Null, (await Post("GetFdc_pm_operstate", new { value = "11" })).ValueKind);
        }

        [Fact]
        public async Task BusinessFormats_Rules()
        {
            await Say("Fdc_pm_operstateAdd", new { scode = "20", sname = "商业", fathercode = "0" });

            // Each refused add breaks a single rule: letters in scode, an empty fathercode, a node
            // as its own parent, the existing code 20, and then a parent 29 that is not there.
            Assert.Equal("业态编码格式不正确，只能是数字形式", await Say("Fdc_pm_operstateAdd", new { scode = "2a", sname = "甲", fathercode = "0" }));
            Assert.Equal("上级节点编码格式不正确，只能是数字形式", await Say("Fdc_pm_operstateAdd", new { scode = "21", sname = "甲", fathercode = "" }));
            Assert.Equal("不能设置自身为上级节点", await Say("Fdc_pm_operstateAdd", new { scode = "21", sname = "甲", fathercode = "21" }));
            Assert.Equal("业态编码必须唯一", await Say("Fdc_pm_operstateAdd", new { scode = "20", sname = "甲", fathercode = "0" }));
            Assert.Equal("父节点不存在", await Say("Fdc_pm_operstateAdd", new { scode = "21", sname = "甲", fathercode = "29" }));
            Assert.Equal("业态档案不存在", await Say("Fdc_pm_operstateUpdate", new { scode = "29", sname = "甲", fathercode = "0" }));
            // An existing format, 20, is still refused when its new parent 29 does not exist.
            Assert.Equal("父节点不存在", await Say("Fdc_pm_operstateUpdate", new { scode = "20", sname = "甲", fathercode = "29" }));
            Assert.Equal("要删除的记录不存在", await Say("Fdc_pm_operstateDelete", new { value = "29" }));
        }

        [Fact]
        public async Task HouseLayouts_NeedAnExistingBusinessFormat()
        {
            await Say("Fdc_pm_operstateAdd", new { scode = "30", sname = "别墅", fathercode = "0" });
            // A layout's scode must name an existing business format; 39 was never added, while 30
            // was.
            Assert.Equal("所属业态不存在", await Say("Fdc_pm_modelAdd", new { scode = "39", mname = "独栋" }));
            Assert.Equal("添加成功", await Say("Fdc_pm_modelAdd", new { scode = "30", mname = "独栋" }));

            // The server assigns the layout's autoid, and it is found here through scode 30, which
            // only this test uses.
            var autoid = (await Post("GetFdc_pm_modelList")).EnumerateArray().Single(m => m.GetProperty("scode").GetString() == "30").GetProperty("autoid").GetInt32();
            // Sending that autoid again in an add is refused, so an autoid sent by the caller must
            // not already be taken.
            Assert.Equal("编号必须唯一", await Say("Fdc_pm_modelAdd", new { autoid, scode = "30", mname = "联排" }));
            Assert.Equal("独栋", (await Post("GetFdc_pm_model", new { value = autoid.ToString() })).GetProperty("mname").GetString());
            Assert.Equal("删除成功", await Say("Fdc_pm_modelDelete", new { value = autoid.ToString() }));
            // A second delete of the same autoid answers with the not-found message.
            Assert.Equal("要删除的记录不存在", await Say("Fdc_pm_modelDelete", new { value = autoid.ToString() }));
        }

        [Fact]
        public async Task Directions_NeedTheDirectionText()
        {
            // An empty direction string is refused before anything is stored.
            Assert.Equal("朝向不能为空", await Say("Fdc_pm_directionAdd", new { direction = "" }));
            Assert.Equal("添加成功", await Say("Fdc_pm_directionAdd", new { direction = "东南" }));

            // Single assumes no other test stores the direction 东南; the autoid is sent back as a
            // string.
            var autoid = (await Post("GetFdc_pm_directionList")).EnumerateArray().Single(d => d.GetProperty("direction").GetString() == "东南").GetProperty("autoid").GetInt32().ToString();
            Assert.Equal("东南", (await Post("GetFdc_pm_direction", new { value = autoid })).GetProperty("direction").GetString());
            Assert.Equal("删除成功", await Say("Fdc_pm_directionDelete", new { value = autoid }));
            Assert.Equal("要删除的记录不存在", await Say("Fdc_pm_directionDelete", new { value = autoid }));
        }

        [Fact]
        public async Task Projects_AddListOneChangeDelete()
        {
            Assert.Equal("添加成功", await Say("Fdc_pm_projectAdd", new { pcode = "P40", pname = "一期" }));
            Assert.Equal("添加成功", await Say("Fdc_pm_projectAdd", new { pcode = "P41", pname = "一期A区", fathercode = "P40" }));
            Assert.Contains((await Post("GetFdc_pm_projectList")).EnumerateArray(), p => p.GetProperty("pcode").GetString() == "P41");
            // P40 was added without a fathercode and reads back with fathercode "o", the same
            // value the update below sends for P41.
            Assert.Equal("o", (await Post("GetFdc_pm_project", new { value = "P40" })).GetProperty("fathercode").GetString());

            Assert.Equal("修改成功", await Say("Fdc_pm_projectUpdate", new { pcode = "P41", pname = "一期B区", fathercode = "o", memo = "备注" }));
            var project = await Post("GetFdc_pm_project", new { value = "P41" });
            Assert.Equal("一期B区", project.GetProperty("pname").GetString());
            Assert.Equal("备注", project.GetProperty("memo").GetString());

            Assert.Equal("删除成功", await Say("Fdc_pm_projectDelete", new { value = "P41" }));
            Assert.Equal("要删除的记录不存在", await Say("Fdc_pm_projectDelete", new { value = "P41" }));
        }

        [Fact]
        public async Task Projects_Rules()
        {
            await Say("Fdc_pm_projectAdd", new { pcode = "P50", pname = "二期" });

            // A missing pcode is reported first; P50 with no name then shows that the
            // duplicate-code check comes before the name check.
            Assert.Equal("编码不能为空", await Say("Fdc_pm_projectAdd", new { pname = "甲" }));
            Assert.Equal("编码必须唯一", await Say("Fdc_pm_projectAdd", new { pcode = "P50" }));
            Assert.Equal("项目名称不能为空", await Say("Fdc_pm_projectAdd", new { pcode = "P51" }));
            // With code and name valid, the unknown parent P59 is refused, both here on add and on
            // update below.
            Assert.Equal("父级项目不存在", await Say("Fdc_pm_projectAdd", new { pcode = "P51", pname = "甲", fathercode = "P59" }));
            Assert.Equal("不存在的项目档案", await Say("Fdc_pm_projectUpdate", new { pcode = "P59", pname = "甲" }));
            Assert.Equal("父级项目不存在", await Say("Fdc_pm_projectUpdate", new { pcode = "P50", pname = "甲", fathercode = "P59" }));
        }
    }
}
