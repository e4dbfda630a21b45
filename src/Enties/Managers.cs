using System;
using System.Collections.Generic;
using System.Linq;
using PMS.NetCore.BusinessCore;
using SqlSugar;
using Utils;

namespace Sugar.Enties
{
    public class corpsManager : DbContext<corps>
    {
    }

    public class deptsManager : DbContext<depts>
    {
    }

    public class usersManager : DbContext<users>
    {
        /// <summary>The staff list; each value that is given narrows it.</summary>
        public List<users> GetUsersList(string DeptCode, string staffcode, string username, string station, string issystem, string islock)
        {
            return GetList(m => (DeptCode.IsNullOrEmpty() || m.DeptCode == DeptCode)
                && (staffcode.IsNullOrEmpty() || m.StaffCode == staffcode)
                && (username.IsNullOrEmpty() || m.UserName == username)
                && (station.IsNullOrEmpty() || m.Station == station)
                && (issystem.IsNullOrEmpty() || m.IsSystem == issystem.ToInteger())
                && (islock.IsNullOrEmpty() || m.IsLock == islock.ToInteger()));
        }

        /// <summary>The greatest staff code held, or null when there is no staff.</summary>
        public string GetMaxStaffCode()
        {
            return GetList().Max(m => m.StaffCode);
        }

        /// <summary>Stores the status on that staff member's row; returns the rows changed.</summary>
        public int SetStaffStatus(string staffcode, string status)
        {
            var user = GetById(staffcode);
            if (user == null)
            {
                return 0;
            }
            user.Status = status;
            return Db.Updateable(user).ExecuteCommand();
        }
    }

    public class rolesManager : DbContext<roles>
    {
        /// <summary>The roles the staff member holds (table userroles links staff to roles).</summary>
        public List<roles> GetRoles(string staffcode)
        {
            return Db.Ado.SqlQuery<roles>("SELECT r.* FROM roles r JOIN userroles u ON u.roleid = r.roleid WHERE u.StaffCode = @staffcode", new { staffcode });
        }

        /// <summary>The print files granted to the staff member's roles.</summary>
        public List<roleprintfiles> GetPrintfiles(string staffcode)
        {
            return Db.Ado.SqlQuery<roleprintfiles>("SELECT p.* FROM roleprintfiles p JOIN userroles u ON u.roleid = p.roleid WHERE u.StaffCode = @staffcode", new { staffcode });
        }

        /// <summary>The message types granted to the staff member's roles.</summary>
        public List<rolemsgtypes> GetMsgtypes(string staffcode)
        {
            return Db.Ado.SqlQuery<rolemsgtypes>("SELECT t.* FROM rolemsgtypes t JOIN userroles u ON u.roleid = t.roleid WHERE u.StaffCode = @staffcode", new { staffcode });
        }

        /// <summary>The functions granted to the role.</summary>
        public List<rolefuncs> GetFuncs(string roleid)
        {
            return Db.Queryable<rolefuncs>().Where(m => m.roleid == roleid).ToList();
        }
    }

    public class licenseManager : DbContext<license>
    {
    }

    public class settletypeManager : DbContext<settletype>
    {
    }

    public class codeManager : DbContext<code>
    {
    }

    public class fdc_pm_operstateManager : DbContext<fdc_pm_operstate>
    {
    }

    public class fdc_pm_modelManager : DbContext<fdc_pm_model>
    {
    }

    public class fdc_pm_directionManager : DbContext<fdc_pm_direction>
    {
    }

    public class fdc_pm_projectManager : DbContext<fdc_pm_project>
    {
    }

    public class fdc_pm_ownerhouseManager : DbContext<fdc_pm_ownerhouse>
    {
    }

    public class fdc_pm_ownerManager : DbContext<fdc_pm_owner>
    {
        /// <summary>The owner whose first phone is this one, with his houses; null when there is none.</summary>
        public Tenant GetTenant(string phone)
        {
            var owner = Db.Queryable<fdc_pm_owner>().First(m => m.firsttel == phone);
            if (owner == null)
            {
                return null;
            }
            var houses = Db.Queryable<fdc_pm_ownerhouse>().Where(m => m.ownerid == owner.ownerid).ToList();
            return new Tenant { Name = owner.ownername, Tel = owner.firsttel, ContractPerson = owner.contractperson, Houses = houses };
        }

        /// <summary>Binds the WeChat id to the owner with that phone, in place of any earlier binding of the id; null when no owner has the phone.</summary>
        public fdc_pm_wechatbind BindTenant(BindTenantInput input)
        {
            var owner = Db.Queryable<fdc_pm_owner>().First(m => m.firsttel == input.Phone);
            if (owner == null)
            {
                return null;
            }
            var bind = new fdc_pm_wechatbind { WechatOpenID = input.WechatOpenID, ownerid = owner.ownerid, Phone = input.Phone, Type = input.Type };
            Db.Deleteable<fdc_pm_wechatbind>().Where(m => m.WechatOpenID == input.WechatOpenID).ExecuteCommand();
            new SimpleClient<fdc_pm_wechatbind>(Db).Insert(bind);
            return bind;
        }

        /// <summary>The payments of the owner the WeChat id is bound to, between the dates when they are given; null when the id is bound to nobody.</summary>
        public List<fdc_pm_payment> GetPaymentInfo(PaymentInput input)
        {
            var bind = Db.Queryable<fdc_pm_wechatbind>().First(m => m.WechatOpenID == input.WechatOpenID);
            if (bind == null)
            {
                return null;
            }
            return Db.Ado.SqlQuery<fdc_pm_payment>(
                "SELECT * FROM fdc_pm_payment WHERE ownerid = @ownerid AND (@start IS NULL OR date(paydate) >= @start) AND (@end IS NULL OR date(paydate) <= @end) ORDER BY paydate",
                new { bind.ownerid, start = ToDay(input.StartDate), end = ToDay(input.EndDate) });
        }

        private static string ToDay(string date) => date.IsNullOrEmpty() ? null : DateTime.Parse(date).ToString("yyyy-MM-dd");
    }

    public class maxbillcodeManager : DbContext<maxbillcode>
    {
        /// <summary>The next code of the sequence that billtype and prefix name; kept as the sequence's maximum when save is true.</summary>
        public string GetMaxBillCode(string billtype, string prefix, bool save)
        {
            var row = Db.Queryable<maxbillcode>().First(m => m.billtype == billtype && m.prefix == prefix);
            var next = (row?.maxcode ?? 0) + 1;
            if (save && row == null)
            {
                Insert(new maxbillcode { billtype = billtype, prefix = prefix, maxcode = next });
            }
            else if (save)
            {
                row.maxcode = next;
                Update(row);
            }
            return prefix + next;
        }
    }
}
