/*
 * Entity classes that SqlSugar maps to tables by class name, with one column per public property;
 * [SugarColumn] marks each key and the identity keys that the database numbers on insert. The
 * managers reach them through DbContext<T>, raw SQL or Queryable. Keys are text except the autoid
 * identities, maxbillcode has a two-part key, and the three role link types have none.
 */
using SqlSugar;

namespace Sugar.Enties
{
    /// <summary>组织机构单位</summary>
    public class corps
    {
        [SugarColumn(IsPrimaryKey = true)]
        public string pk_corp { get; set; }
        public string fathercode { get; set; }
        public string corpname { get; set; }
        public string unitshortname { get; set; }
        public string industry { get; set; }
        public string legalbodycode { get; set; }
        public string taxcode { get; set; }
        public string saleaddr { get; set; }
        public string postaddr { get; set; }
        public string phone1 { get; set; }
        public string createdate { get; set; }
        public string regcapital { get; set; }
        public string idnumber { get; set; }
        public string email1 { get; set; }
        public string memo { get; set; }
        public string sgn { get; set; }
    }

    /// <summary>部门</summary>
    public class depts
    {
        [SugarColumn(IsPrimaryKey = true)]
        public string DeptCode { get; set; }
        public string DeptName { get; set; }
        public string FatherCode { get; set; }
        public string Director { get; set; }
        public string Tel { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string PostCode { get; set; }
        public string Addr { get; set; }
    }

    /// <summary>员工及其登录帐号</summary>
    public class users
    {
        /// <summary>
        /// A text key: GetMaxStaffCode takes the string maximum, so "9" outranks "10" unless every
        /// code has the same width.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        public string StaffCode { get; set; }
        public string UserID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DeptCode { get; set; }
        public string Mobile { get; set; }
        public string Station { get; set; }
        /// <summary>在岗、待岗或休班</summary>
        public string Status { get; set; }
        /// <summary>
        /// GetUsersList compares this with ToInteger of the filter text. A filter of "abc" becomes
        /// 0 and matches rows holding 0, while rows holding NULL match no given filter.
        /// </summary>
        public int? IsLock { get; set; }
        public int? IsSystem { get; set; }
    }

    /// <summary>角色</summary>
    public class roles
    {
        /// <summary>
        /// The rolesManager queries join this to userroles.roleid, which links staff codes to
        /// roles.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        public string roleid { get; set; }
        public string rolename { get; set; }
    }

    /// <summary>角色可用的打印文件</summary>
    public class roleprintfiles
    {
        /// <summary>
        /// No property here, in rolemsgtypes or in rolefuncs is marked as a key, so their rows are
        /// reached by roleid through queries, and the by-id calls of DbContext&lt;T&gt; do not fit
        /// them.
        /// </summary>
        public string roleid { get; set; }
        public string printfile { get; set; }
    }

    /// <summary>角色可收的消息类型</summary>
    public class rolemsgtypes
    {
        public string roleid { get; set; }
        public string msgtype { get; set; }
    }

    /// <summary>角色的功能权限</summary>
    public class rolefuncs
    {
        public string roleid { get; set; }
        public string funccode { get; set; }
    }

    public class license
    {
        [SugarColumn(IsPrimaryKey = true)]
        public string licenseid { get; set; }
        public string licensecode { get; set; }
    }

    /// <summary>结算方式</summary>
    public class settletype
    {
        [SugarColumn(IsPrimaryKey = true)]
        public string csscode { get; set; }
        public string cssname { get; set; }
    }

    /// <summary>电子合同模板</summary>
    public class code
    {
        [SugarColumn(IsPrimaryKey = true)]
        public string ccode { get; set; }
        public string cname { get; set; }
        public string filepath { get; set; }
    }

    /// <summary>业态档案</summary>
    public class fdc_pm_operstate
    {
        [SugarColumn(IsPrimaryKey = true)]
        public string scode { get; set; }
        public string sname { get; set; }
        public string fathercode { get; set; }
    }

    /// <summary>户型档案</summary>
    public class fdc_pm_model
    {
        /// <summary>
        /// An identity: Insert leaves it out and the database numbers it.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int autoid { get; set; }
        public string scode { get; set; }
        public string mname { get; set; }
    }

    /// <summary>朝向档案</summary>
    public class fdc_pm_direction
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int autoid { get; set; }
        public string direction { get; set; }
    }

    /// <summary>项目档案</summary>
    public class fdc_pm_project
    {
        [SugarColumn(IsPrimaryKey = true)]
        public string pcode { get; set; }
        public string pname { get; set; }
        public string fathercode { get; set; }
        public string psgn { get; set; }
        public string flag { get; set; }
        public string paddress { get; set; }
        public string pclass { get; set; }
        public string pdevcom { get; set; }
        public string ptype { get; set; }
        public string memo { get; set; }
        public string url { get; set; }
        public string cltemccode { get; set; }
    }

    /// <summary>业主</summary>
    public class fdc_pm_owner
    {
        /// <summary>
        /// The text key that fdc_pm_ownerhouse, fdc_pm_wechatbind and fdc_pm_payment rows carry to
        /// point at their owner.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        public string ownerid { get; set; }
        public string ownername { get; set; }
        /// <summary>
        /// GetTenant and BindTenant find the owner by this phone with First, so when two owners
        /// share a phone, whichever row the query meets first is used.
        /// </summary>
        public string firsttel { get; set; }
        public string contractperson { get; set; }
        public string flag { get; set; }
    }

    /// <summary>业主房屋关系</summary>
    public class fdc_pm_ownerhouse
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int autoid { get; set; }
        /// <summary>
        /// GetTenant gathers every house row that has the owner's id, whatever its flag.
        /// </summary>
        public string ownerid { get; set; }
        public string hcode { get; set; }
        public string hname { get; set; }
        public string flag { get; set; }
    }

    /// <summary>微信号与业主的绑定</summary>
    public class fdc_pm_wechatbind
    {
        /// <summary>
        /// BindTenant deletes any row with this id before it inserts, so each WeChat id binds one
        /// owner, while one owner may have several ids.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true)]
        public string WechatOpenID { get; set; }
        public string ownerid { get; set; }
        public string Phone { get; set; }
        public string Type { get; set; }
    }

    /// <summary>缴费记录</summary>
    public class fdc_pm_payment
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int autoid { get; set; }
        public string ownerid { get; set; }
        public string hcode { get; set; }
        /// <summary>
        /// Text. GetPaymentInfo bounds it with SQLite date(), which reads forms such as yyyy-MM-dd
        /// HH:mm:ss, and sorts by the raw text. A value that date() cannot read gives NULL, so that
        /// row drops out once a start or end date is set.
        /// </summary>
        public string paydate { get; set; }
        public decimal? amount { get; set; }
    }

    /// <summary>单号序列的当前最大值</summary>
    public class maxbillcode
    {
        [SugarColumn(IsPrimaryKey = true)]
        public string billtype { get; set; }
        [SugarColumn(IsPrimaryKey = true)]
        public string prefix { get; set; }
        /// <summary>
        /// The last number issued for the billtype and prefix pair. GetMaxBillCode returns prefix
        /// plus this number plus one, with no padding: prefix "A" with 41 gives "A42", and an
        /// absent pair gives "A1". Only a call with save set to true stores the new number.
        /// </summary>
        public int maxcode { get; set; }
    }
}
