/*
 * Drives the Organization routes for corps, departments and staff through the signed-in client.
 * Adds, updates and deletes answer with a plain message string, which Say returns, while reads
 * answer with an object or null. The tests share one database, so each keeps to its own block of
 * codes, such as corps 100 to 120 and staff 1300 to 1500, and checks lists with Contains rather
 * than exact contents.
 */
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace PMS.NetCore.Tests
{
    [Collection("api")]
    public class OrganizationTests
    {
        private readonly ApiFixture f;

        public OrganizationTests(ApiFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// Say suits only routes that answer with a JSON string; GetString throws on an object
        /// answer.
        /// </summary>
        private async Task<string> Say(string action, object body) => (await f.Post("api/Organization/" + action, body)).GetString();

        [Fact]
        public async Task Corps_AddListOneChangeDelete()
        {
            // Corp 100, with fathercode "0", is a root, and corp 101 then names it as its parent.
            Assert.Equal("添加成功", await Say("CorpsAdd", new { pk_corp = "100", fathercode = "0", corpname = "总公司", sgn = "Z" }));
            Assert.Equal("添加成功", await Say("CorpsAdd", new { pk_corp = "101", fathercode = "100", corpname = "一分公司" }));
            Assert.Contains((await f.Post("api/Organization/GetCorpsList")).EnumerateArray(), c => c.GetProperty("pk_corp").GetString() == "101");

            Assert.Equal("修改成功", await Say("CorpsUpdate", new { pk_corp = "101", fathercode = "100", corpname = "二分公司", memo = "改名" }));
            var corp = await f.Post("api/Organization/GetCorps", new { value = "101" });
            Assert.Equal("二分公司", corp.GetProperty("corpname").GetString());
            Assert.Equal("改名", corp.GetProperty("memo").GetString());

            Assert.Equal("删除成功", await Say("CorpsDelete", new { value = "101" }));
            // A read of a deleted corp answers JSON null, not an error message.
            Assert.Equal(JsonValueKind.Null, (await f.Post("api/Organization/GetCorps", new { value = "101" })).ValueKind);
        }

        [Fact]
        public async Task Corps_Rules()
        {
            await Say("CorpsAdd", new { pk_corp = "110", fathercode = "0", corpname = "规则公司", sgn = "R" });
            await Say("CorpsAdd", new { pk_corp = "111", fathercode = "0", corpname = "另一公司" });

            // Each refused add breaks one rule while passing the checks made before it; code 112
            // is never stored, so it stays free for all of them.
            Assert.Equal("单位编码必须是整数形式", await Say("CorpsAdd", new { pk_corp = "A1", fathercode = "0", corpname = "甲" }));
            Assert.Equal("该组织机构单位编码已经存在", await Say("CorpsAdd", new { pk_corp = "110", fathercode = "0", corpname = "甲" }));
            Assert.Equal("上级公司不存在，请重新选择", await Say("CorpsAdd", new { pk_corp = "112", fathercode = "999", corpname = "甲" }));
            // With no corpname, the code and parent checks pass first, so the missing name is what
            // gets reported.
            Assert.Equal("单位名称不能为空", await Say("CorpsAdd", new { pk_corp = "112", fathercode = "0" }));
            Assert.Equal("单位名称必须唯一", await Say("CorpsAdd", new { pk_corp = "112", fathercode = "0", corpname = "规则公司" }));
            Assert.Equal("收据标识必须唯一", await Say("CorpsAdd", new { pk_corp = "112", fathercode = "0", corpname = "甲", sgn = "R" }));

            Assert.Equal("不存在的组织机构", await Say("CorpsUpdate", new { pk_corp = "119", fathercode = "0", corpname = "甲" }));
            Assert.Equal("单位名称必须唯一", await Say("CorpsUpdate", new { pk_corp = "111", fathercode = "0", corpname = "规则公司" }));
            Assert.Equal("收据标识必须唯一", await Say("CorpsUpdate", new { pk_corp = "111", fathercode = "0", corpname = "另一公司", sgn = "R" }));
            // Saving 110 with its own name and sgn succeeds, so the uniqueness checks on update
            // skip the row being changed.
            Assert.Equal("修改成功", await Say("CorpsUpdate", new { pk_corp = "110", fathercode = "0", corpname = "规则公司", sgn = "R" }));
            Assert.Equal("该组织机构不存在，不能删除", await Say("CorpsDelete", new { value = "119" }));
        }

        [Fact]
        public async Task Depts_AddListOneChangeDelete_WithTheirRules()
        {
            await Say("CorpsAdd", new { pk_corp = "120", fathercode = "0", corpname = "部门公司" });
            // D120 names corp 120, added just above, as its FatherCode, so a corp code is accepted
            // as a department's parent; D121 uses "0" as a root.
            Assert.Equal("添加成功", await Say("DeptsAdd", new { DeptCode = "D120", FatherCode = "120", DeptName = "工程部" }));
            Assert.Equal("添加成功", await Say("DeptsAdd", new { DeptCode = "D121", FatherCode = "0", DeptName = "客服部" }));
            Assert.Contains((await f.Post("api/Organization/GetDeptsList")).EnumerateArray(), d => d.GetProperty("DeptCode").GetString() == "D120");

            Assert.Equal("编码不能为空", await Say("DeptsAdd", new { FatherCode = "0", DeptName = "甲" }));
            Assert.Equal("该编码已经存在", await Say("DeptsAdd", new { DeptCode = "D120", FatherCode = "0", DeptName = "甲" }));
            Assert.Equal("上级部门不存在，请重新选择", await Say("DeptsAdd", new { DeptCode = "D129", FatherCode = "999", DeptName = "甲" }));
            // D129 differs only in reusing the name 工程部 held by D120, so this call isolates the
            // name rule.
            Assert.Equal("部门名称必须唯一", await Say("DeptsAdd", new { DeptCode = "D129", FatherCode = "0", DeptName = "工程部" }));

            Assert.Equal("修改成功", await Say("DeptsUpdate", new { DeptCode = "D120", FatherCode = "120", DeptName = "维修部", Tel = "1" }));
            Assert.Equal("维修部", (await f.Post("api/Organization/GetDepts", new { value = "D120" })).GetProperty("DeptName").GetString());
            Assert.Equal("不存在的部门", await Say("DeptsUpdate", new { DeptCode = "D129", FatherCode = "0", DeptName = "甲" }));
            await Say("DeptsAdd", new { DeptCode = "D122", FatherCode = "0", DeptName = "保洁部" });
            // D122 is added first, so renaming D121 to that name has a clash to find.
            Assert.Equal("部门名称必须唯一", await Say("DeptsUpdate", new { DeptCode = "D121", FatherCode = "0", DeptName = "保洁部" }));

            Assert.Equal("删除成功", await Say("DeptsDelete", new { value = "D120" }));
            // Deleting the same code twice shows that the first delete really removed the row.
            Assert.Equal("该部门不存在，不能删除", await Say("DeptsDelete", new { value = "D120" }));
        }

        [Fact]
        public async Task Staff_AddOneChangeDelete_WithTheMobileChecks()
        {
            Assert.Equal("插入成功", await Say("UsersAdd", new { StaffCode = "1300", UserID = "u1300", UserName = "张工", Mobile = "13900001300" }));
            // GetUsers takes staffcode from the query string and answers with the staff object.
            Assert.Equal("张工", (await f.Get("api/Organization/GetUsers?staffcode=1300")).GetProperty("UserName").GetString());

            Assert.Equal("手机号不能为空", await Say("UsersAdd", new { StaffCode = "1301", UserName = "李工" }));
            // 12900001301 has eleven digits but begins with 12, and 139000013 below has only nine;
            // both are refused, on add and on update alike.
            Assert.Equal("手机号格式不正确", await Say("UsersAdd", new { StaffCode = "1301", UserName = "李工", Mobile = "12900001301" }));
            Assert.Equal("手机号格式不正确", await Say("UsersUpdate", new { StaffCode = "1300", UserName = "张工", Mobile = "139000013" }));

            Assert.Equal("修改成功", await Say("UsersUpdate", new { StaffCode = "1300", UserName = "张工程师", Mobile = "13900001300" }));
            var updated = await f.Get("api/Organization/GetUsers?staffcode=1300");
            Assert.Equal("张工程师", updated.GetProperty("UserName").GetString());
            Assert.Equal("u1300", updated.GetProperty("UserID").GetString()); // a field the update leaves out is kept
            // An update of a staff code that was never added is refused instead of creating the
            // row.
            Assert.Equal("员工信息不存在，不能修改", await Say("UsersUpdate", new { StaffCode = "1309", UserName = "甲", Mobile = "13900001309" }));

            Assert.Equal("删除成功", await Say("UsersDelete", new { value = "1300" }));
            // After deletion, GetUsers answers with a plain message string instead of an object.
            Assert.Equal("不存在的员工", (await f.Get("api/Organization/GetUsers?staffcode=1300")).GetString());
            Assert.Equal("该员工不存在，不能删除", await Say("UsersDelete", new { value = "1300" }));
        }

        [Fact]
        public async Task StaffList_IsNarrowedByEachFilterGiven_AndMaxStaffCodeIsTheGreatest()
        {
            // The signed-in system account's IsSystem narrows the list too.
            await Say("UsersAdd", new { StaffCode = "1400", UserName = "甲", Mobile = "13900001400", DeptCode = "D140", Station = "收费", IsLock = 0, IsSystem = 1 });
            await Say("UsersAdd", new { StaffCode = "1401", UserName = "乙", Mobile = "13900001401", DeptCode = "D140", Station = "保安", IsLock = 1, IsSystem = 1 });
            // 1402 is also in D140 but has IsSystem 0, so the system-account narrowing leaves it
            // out of every list below.
            await Say("UsersAdd", new { StaffCode = "1402", UserName = "丙", Mobile = "13900001402", DeptCode = "D140", Station = "收费", IsLock = 0, IsSystem = 0 });
            // 99999 stays the greatest staff code whether codes compare as numbers or as text,
            // since every other code added in these tests is shorter.
            await Say("UsersAdd", new { StaffCode = "99999", UserName = "丁", Mobile = "13900009999", DeptCode = "D141", IsSystem = 1 });

            async Task<string[]> List(string query) =>
                (await f.Get("api/Organization/GetUsersList?" + query)).EnumerateArray().Select(u => u.GetProperty("StaffCode").GetString()).OrderBy(c => c).ToArray();

            Assert.Equal(new[] { "1400", "1401" }, await List("DeptCode=D140"));
            // Each further filter narrows the D140 pair: station 收费 keeps 1400, and islock=1 keeps
            // 1401.
            Assert.Equal(new[] { "1400" }, await List("DeptCode=D140&station=收费"));
            Assert.Equal(new[] { "1401" }, await List("DeptCode=D140&islock=1"));
            // Filters also combine across fields: staffcode and username together pick out 1400
            // alone.
            Assert.Equal(new[] { "1400" }, await List("staffcode=1400&username=甲"));
            Assert.Equal("99999", (await f.Get("api/Organization/GetMaxStaffCode")).GetString());
        }

        [Fact]
        public async Task StaffStatus_IsStoredForTheThreeStatesOnly()
        {
            await Say("UsersAdd", new { StaffCode = "1500", UserName = "戊", Mobile = "13900001500" });

            Assert.Equal("状态设置成功", (await f.Get("api/Organization/SetStaffStatus?staffcode=1500&status=待岗")).GetString());
            Assert.Equal("待岗", (await f.Get("api/Organization/GetUsers?staffcode=1500")).GetProperty("Status").GetString());
            // A status outside the accepted set is refused before anything is stored.
            Assert.Equal("员工状态设置不正确", (await f.Get("api/Organization/SetStaffStatus?staffcode=1500&status=离职")).GetString());
            // 1509 was never added, so a valid status still fails for lack of a row.
            Assert.Equal("状态设置失败", (await f.Get("api/Organization/SetStaffStatus?staffcode=1509&status=在岗")).GetString());
        }
    }
}
