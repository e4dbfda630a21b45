/*
 * An ASP.NET Core controller under api/Organization that manages three kinds of records: corps
 * (organization units), depts (departments) and users (staff). Each request passes the
 * TokenAuthorize filter first. Each action creates a fresh manager object and runs its checks in a
 * fixed order. The first failed check returns a JSON string message, and later checks are never
 * reached. When every check passes, the action calls the manager's insert, update or delete and
 * turns its result into a success or failure message. Errors and successes are both plain JSON
 * strings, so clients can only tell them apart by the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Sugar.Enties;
using Utils;
using Newtonsoft.Json;
using PMS.NetCore.Filter;
using Microsoft.Extensions.Caching.Memory;

namespace PMS.NetCore.Controllers
{
    [Produces("application/json;charset=UTF-8")]
    [Route("api/Organization")]
    [ServiceFilter(typeof(TokenAuthorize))]
    public class OrganizationController : BaseController
    {
        private IMemoryCache _memoryCache;
        /// <summary>
        /// The memory cache comes from the dependency injection container, because ASP.NET Core
        /// resolves constructor parameters when it builds the controller for each request.
        /// </summary>
        public OrganizationController(IMemoryCache memoryCache)
        {
            this._memoryCache = memoryCache;
        }

        [HttpPost]
        [Route("GetCorpsList")]
        public JsonResult GetCorpsList()
        {
            corpsManager manager = new corpsManager();    
            // Calling GetList with no filter returns every corps row, and the whole list is
            // serialized into the log as well as the response.
            var list = manager.GetList();
            logger.Info("【GetCorpsList】接口输出："+JsonConvert.SerializeObject(list));
            return Json(list);
        }

        [HttpPost]
        [Route("GetCorps")]
        public JsonResult GetCorps([FromBody]SingleParamDTO dto)
        {
            logger.Info("【GetCorps】接口输入："+JsonConvert.SerializeObject(dto));
            corpsManager manager = new corpsManager();
             // FirstOrDefault yields null when no pk_corp matches dto.value, so the response body
             // is JSON null rather than an error message.
             var item = manager.GetList(m=>m.pk_corp==dto.value).FirstOrDefault();  
            logger.Info("【GetCorps】接口输出："+JsonConvert.SerializeObject(item));
            return Json(item);
        }


         [HttpPost]
         [Route("CorpsAdd")]
        public JsonResult CorpsAdd([FromBody]corps model)
        {
            corpsManager manager;    
            corps _corps;
           
            // For example, a request with pk_corp "A1" and an empty corpname gets only the
            // integer-format message, because the name check comes later.
            manager = new corpsManager();

            //校验是否是整数格式
            if(model.pk_corp.IsInteger() == false)
            {
                return Json("单位编码必须是整数形式");
            }
            //校验是否编码已经存在
            _corps = manager.GetById(model.pk_corp);
            // GetById looks up by primary key, so a non-null result means the code is already
            // taken and the insert would collide.
            if(_corps != null)
            {
                return Json("该组织机构单位编码已经存在");
            }

            //检验上级公司
            if(model.fathercode !="0")
            {
                   // A fathercode of "0" marks a top-level unit and skips this lookup. Any other
                   // value must be the pk_corp of an existing corps row. _corps is reused here;
                   // its earlier value is no longer needed.
                   _corps = manager.GetById(model.fathercode);
                   if(_corps == null)
                   {
                          return Json("上级公司不存在，请重新选择");
                   }
            }
            
            ////校验单位名称不能为空
            if(model.corpname.IsNullOrEmpty())
            {
                return Json("单位名称不能为空");
            }
            
            //验证单位名称必须唯一
             _corps = manager.GetList(m=>m.corpname == model.corpname).FirstOrDefault();    
             // The name is compared against every existing row. On add, the new record is not
             // stored yet, so it cannot match itself.
             if(_corps!=null)
             {
                 return Json("单位名称必须唯一");
             }

            //验证收据标识必须唯一
            if(model.sgn.IsNotNullAndEmpty())
            {
                 // The receipt mark is checked for uniqueness only when one is supplied. Several
                 // rows may therefore leave sgn empty.
                 _corps = manager.GetList(m=>m.sgn == model.sgn).FirstOrDefault();    
                 if(_corps!=null)
                 {
                     return Json("收据标识必须唯一");
                 }
            }
            // The model is inserted as received, including every field the client sent.
            bool success = manager.Insert(model);    
            if(success)
            {
                return  Json("添加成功");
            }
            return Json("添加失败");
        }

        [HttpPost]
        [Route("CorpsUpdate")]
        public JsonResult CorpsUpdate([FromBody]corps model)
        {
            logger.Info("【CorpsUpdate】model:" + JsonConvert.SerializeObject(model));
            corpsManager manager;    
            corps _corps;
            // _existing is kept apart from _corps so the row loaded by primary key stays intact.
            // That row is the one whose fields are overwritten and saved below.
            corps _existing;
           
            manager = new corpsManager();

            //校验是否是整数格式
            if(model.pk_corp.IsInteger() == false)
            {
                return Json("单位编码必须是整数形式");
            }
            //校验是否编码存在
            _corps = manager.GetById(model.pk_corp);
            if(_corps == null)
            {
                return Json("不存在的组织机构");
            }

          //检验上级公司
            if(model.fathercode !="0")
            {
                   corps  _fatherCorps = manager.GetById(model.fathercode);
                   if(_fatherCorps == null)
                   {
                          return Json("上级公司不存在，请重新选择");
                   }
            }

            ////校验单位名称不能为空
            if(model.corpname.IsNullOrEmpty())
            {
                return Json("单位名称不能为空");
            }
            
            //验证单位名称必须唯一
             _existing = manager.GetList(m=>m.corpname == model.corpname && m.pk_corp != model.pk_corp).FirstOrDefault();    
             if(_existing!=null)
             {
                 return Json("单位名称必须唯一");
             }

            //验证收据标识必须唯一
            if(model.sgn.IsNotNullAndEmpty())
            {
                 _existing = manager.GetList(m=>m.sgn == model.sgn && m.pk_corp != model.pk_corp).FirstOrDefault();    
                 if(_existing!=null)
                 {
                     return Json("收据标识必须唯一");
                 }
            }
         
             // Only the fields listed here are copied onto the stored row. pk_corp keeps the
             // loaded value, and any column not assigned keeps what the database already had.
             _corps.corpname = model.corpname;
             _corps.fathercode = model.fathercode;
             _corps.unitshortname = model.unitshortname;
             _corps.industry = model.industry;
             _corps.legalbodycode = model.legalbodycode;
             _corps.taxcode = model.taxcode;
             _corps.saleaddr = model.saleaddr;
             _corps.postaddr = model.postaddr;
             _corps.phone1 = model.phone1;
             _corps.createdate = model.createdate;
             _corps.regcapital = model.regcapital;
             _corps.idnumber = model.idnumber;
             _corps.email1 = model.email1;
             _corps.memo = model.memo;
             _corps.sgn = model.sgn;
            // The row being updated is the entity loaded by GetById, not the request model.
            bool success = manager.Update(_corps);    
            if(success)
            {
                return  Json("修改成功");
            }
            return Json("修改失败");
        }

        [HttpPost]
        [Route("CorpsDelete")]
        public JsonResult CorpsDelete([FromBody]SingleParamDTO dto)
        {
            corpsManager manager = new corpsManager();
            //校验是否编码存在
           var _corps = manager.GetById(dto.value);
            // Checking existence first lets a missing code return a specific message instead of
            // the generic delete failure.
            if(_corps == null)
            {
                return Json("该组织机构不存在，不能删除");
            }

          bool success = manager.Delete(dto.value);
            if(success)
            {
                return  Json("删除成功");
            }
              return Json("删除失败");
        }


          [HttpPost]
        [Route("GetDeptsList")]
        public JsonResult GetDeptsList()
        {
            deptsManager manager = new deptsManager();    
            // Every department row is returned and logged, like GetCorpsList.
            var list = manager.GetList();
            logger.Info("【GetDeptsList】接口输出："+JsonConvert.SerializeObject(list));
            return Json(list);
        }

        [HttpPost]
        [Route("GetDepts")]
        public JsonResult GetDepts([FromBody]SingleParamDTO dto)
        {
            logger.Info("【GetDepts】接口输入："+JsonConvert.SerializeObject(dto));
            deptsManager manager = new deptsManager();
             // Departments are looked up by a DeptCode filter rather than GetById. A code with no
             // match returns JSON null.
             var item = manager.GetList(m=>m.DeptCode==dto.value).FirstOrDefault();  
            logger.Info("【GetDepts】接口输出："+JsonConvert.SerializeObject(item));
            return Json(item);
        }

         [HttpPost]
         [Route("DeptsAdd")]
        public JsonResult DeptsAdd([FromBody]depts model)
        {
            deptsManager manager;    
            depts _depts;

            manager = new deptsManager();

            //校验编码不能为空
            if(model.DeptCode.IsNullOrEmpty())
            {
                return Json("编码不能为空");
            }
            //校验是否编码已经存在
            _depts = manager.GetList(m=>m.DeptCode==model.DeptCode).FirstOrDefault();
            // Duplicate detection uses the DeptCode column, so an existing code stops the insert
            // before the parent and name checks run.
            if(_depts != null)
            {
                return Json("该编码已经存在");
            }

            //检验上级部门
            if(model.FatherCode !="0")
            {
                   // The parent is looked up in the corps table by primary key, not among
                   // departments. A FatherCode of "0" skips the lookup.
                   corps  _corps = new corpsManager().GetById(model.FatherCode);
                   if(_corps == null)
                   {
                          return Json("上级部门不存在，请重新选择");
                   }
            }
            ////校验单位名称不能为空
            if(model.DeptName.IsNullOrEmpty())
            {
                return Json("部门名称不能为空");
            }
            //验证单位名称必须唯一
             _depts = manager.GetList(m=>m.DeptName == model.DeptName).FirstOrDefault();    
             if(_depts!=null)
             {
                 return Json("部门名称必须唯一");
             }

            // The bool from Insert decides the reply, with no row count involved.
            bool success = manager.Insert(model);    
            if(success)
            {
                return  Json("添加成功");
            }
            return Json("添加失败");
        }

        [HttpPost]
        [Route("DeptsUpdate")]
        public JsonResult DeptsUpdate([FromBody]depts model)
        {
             logger.Info("【CorpsUpdate】model:" + JsonConvert.SerializeObject(model));
            deptsManager manager;    
            depts _depts;
            depts _existing;

            manager = new deptsManager();

            //校验编码不能为空
            if(model.DeptCode.IsNullOrEmpty())
            {
                return Json("编码不能为空");
            }
            //校验是否编码存在
            _depts = manager.GetList(m=>m.DeptCode==model.DeptCode).FirstOrDefault();
            // _depts holds the stored row that is edited and written back later. _existing is used
            // only for the name conflict query.
            if(_depts == null)
            {
                return Json("不存在的部门");
            }
           
            //检验上级部门
            if(model.FatherCode !="0")
            {
                   corps  _corps = new corpsManager().GetById(model.FatherCode);
                   if(_corps == null)
                   {
                          return Json("上级部门不存在，请重新选择");
                   }
            }
            ////校验单位名称不能为空
            if(model.DeptName.IsNullOrEmpty())
            {
                return Json("部门名称不能为空");
            }
            
            //验证单位名称必须唯一
             _existing = manager.GetList(m=>m.DeptName == model.DeptName && m.DeptCode!= model.DeptCode && m.FatherCode == model.FatherCode).FirstOrDefault();    
             if(_existing!=null)
             {
                 return Json("部门名称必须唯一");
             }
             // DeptCode is assigned from the model, but it equals the loaded value because the row
             // was found by that code.
             _depts.DeptCode = model.DeptCode;
             _depts.DeptName = model.DeptName;
             _depts.FatherCode = model.FatherCode;
             _depts.Director = model.Director;
             _depts.Tel = model.Tel;
             _depts.Fax = model.Fax;
             _depts.Email = model.Email;
             _depts.PostCode = model.PostCode;
             _depts.Addr = model.Addr;
            //修改sqlsugar的bug,需要用此方式更新
            int success = manager.Db.Updateable<depts>(_depts).WhereColumns(m=>new {m.DeptCode}).ExecuteCommand();

            // Only exactly one affected row counts as success. Zero rows, or more than one row
            // sharing a DeptCode, both report failure.
            if(success ==1)
            {
                return  Json("修改成功");
            }
            return Json("修改失败");
        }

        [HttpPost]
        [Route("DeptsDelete")]
        public JsonResult DeptsDelete([FromBody]SingleParamDTO dto)
        {
            deptsManager manager = new deptsManager();
            //校验是否编码存在
            var _depts = manager.GetList(m=>m.DeptCode==dto.value).FirstOrDefault();
            if(_depts == null)
            {
                return Json("该部门不存在，不能删除");
            }
            // The delete matches on DeptCode and returns the affected row count. As in
            // DeptsUpdate, only a count of 1 is reported as success.
            int success = manager.Db.Deleteable<depts>().Where(m=>m.DeptCode == dto.value).ExecuteCommand();
            if(success ==1)
            {
                return  Json("删除成功");
            }
              return Json("删除失败");
        }


        [HttpGet]
        [Route("GetUsersList")]
        public JsonResult GetUsersList(string DeptCode, string staffcode, string username, string station, string issystem, string islock)
        {
            logger.Info("【GetUsersList】DeptCode:" + DeptCode + ",staffcode:" + staffcode + ",username:" + username + ",station:" + station + ",issystem:" + issystem + ",islock:" + islock);
            // The current user is read from the "UserID" cookie as a serialized users object.
            var curUser = JsonConvert.DeserializeObject<users>(GetCookies("UserID"));
            
            usersManager manager = new usersManager();
           
            // The issystem query parameter is replaced by the caller's own IsSystem value, as
            // text. When the caller's IsSystem has no value, null is passed on to GetUsersList
            // instead.
            issystem = curUser.IsSystem.HasValue?curUser.IsSystem.GetValueOrDefault().ToString():null;
            logger.Info("issystem:"+issystem);
            // The remaining query parameters go to the manager unchanged, and the filtering
            // happens there.
            var list = manager.GetUsersList( DeptCode, staffcode, username, station, issystem, islock);
            return Json(list);
        }

        [HttpGet]
        [Route("GetMaxStaffCode")]
        public JsonResult GetMaxStaffCode()
        {
            logger.Info("【GetMaxStaffCode】获取工号最大值");
            usersManager manager = new usersManager();
            // The manager's value is logged and returned unchanged.
            var maxStaffCode = manager.GetMaxStaffCode();
            logger.Info("【GetMaxStaffCode】MaxStaffCode:" + maxStaffCode);
            return Json(maxStaffCode);
        }

        [HttpPost]
        [Route("UsersAdd")]
        public JsonResult UsersAdd([FromBody]users users)
        {
            logger.Info("【UsersAdd】users:" + JsonConvert.SerializeObject(users));
            if (users.StaffCode.IsNullOrEmpty())
            {
                return Json("工号不能为空");
            }
            if (users.UserName.IsNullOrEmpty())
            {
                return Json("姓名不能为空");
            }
            if (users.Mobile.IsNullOrEmpty())
            {
                return Json("手机号不能为空");
            }
            // The mobile number is checked for emptiness before its format, so an empty value
            // reports "cannot be empty" rather than "bad format".
            if(!users.Mobile.IsCellPhone())
            {
                return Json("手机号格式不正确");
            }
            usersManager manager = new usersManager();           
            // The users object from the request body is inserted as is once the four checks pass.
            var success = manager.Insert(users);
            logger.Info(string.Format("【UsersAdd】success:{0}", success));
            if (success)
            {
                return Json("插入成功");
            }
            return Json("插入失败");
        }

        [HttpGet]
        [Route("GetUsers")]
        public JsonResult GetUsers(string staffcode)
        {
            logger.Info("【GetUsers】staffcode:" + staffcode);
            if (staffcode.IsNullOrEmpty())
            {
                return Json("工号不能为空");
            }
            usersManager manager = new usersManager();
            // GetById takes the staff code as the key, so StaffCode acts as the users primary key
            // here.
            var users = manager.GetById(staffcode);
            if (users == null)
            {
                return Json("不存在的员工");
            }
            logger.Info("【GetUsers】users:" + JsonConvert.SerializeObject(users));
            return Json(users);
        }

        [HttpPost]
        [Route("UsersUpdate")]
        public JsonResult UsersUpdate([FromBody]users users)
        {
            logger.Info("【UsersUpdate】users:" + JsonConvert.SerializeObject(users));
            if (users.StaffCode.IsNullOrEmpty())
            {
                return Json("工号不能为空");
            }
            if (users.UserName.IsNullOrEmpty())
            {
                return Json("姓名不能为空");
            }
            if (users.Mobile.IsNullOrEmpty())
            {
                return Json("手机号不能为空");
            }
            if (!users.Mobile.IsCellPhone())
            {
                return Json("手机号格式不正确");
            }
            usersManager manager = new usersManager();
            // The stored record is loaded by StaffCode and then edited field by field, so the key
            // itself never changes.
            var item = manager.GetById(users.StaffCode);
            if (item == null)
            {
                return Json("员工信息不存在，不能修改");
            }
            // The ?? operator keeps the stored value whenever the request leaves a field null. For
            // example, a body without Password leaves the current password unchanged. UserName and
            // Mobile are always replaced, because the checks above made them non-empty.
            item.UserID = users.UserID ?? item.UserID;
            item.UserName = users.UserName;
            item.Password = users.Password ?? item.Password;
            item.DeptCode = users.DeptCode ?? item.DeptCode;
            item.Mobile = users.Mobile;
            item.Station = users.Station ?? item.Station;
            item.Status = users.Status ?? item.Status;
            item.IsLock = users.IsLock ?? item.IsLock;
            item.IsSystem = users.IsSystem ?? item.IsSystem;
            // The edited stored entity is saved, not the request object.
            var success = manager.Update(item);
            logger.Info(string.Format("【UsersUpdate】success:{0}", success));
            if (success)
            {
                return Json("修改成功");
            }
            return Json("修改失败");
        }

        [HttpPost]
        [Route("UsersDelete")]
        public JsonResult UsersDelete([FromBody]SingleParamDTO dto)
        {
            usersManager manager = new usersManager();
            var item = manager.GetById(dto.value);
            if (item == null)
            {
                return Json("该员工不存在，不能删除");
            }
            // Unlike CorpsDelete, the loaded entity itself is passed to Delete rather than the key
            // value.
            var success = manager.Delete(item);
            if (success)
            {
                return Json("删除成功");
            }
            return Json("删除失败");
        }

        /// <summary>
        /// 当前只简单记录了人力状态
        /// </summary>
        /// <param name="staffcode"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("SetStaffStatus")]
        public JsonResult SetStaffStatus(string staffcode, string status)
        {
            if (staffcode.IsNullOrEmpty())
            {
                return Json("工号不能为空");
            }
            //设置员工状态为三种之一
            string[] statuss = {"在岗","待岗","休班"};
            // Contains on a string array compares with string equality, so status must match one
            // of the three values exactly, character for character.
            if(!statuss.Contains(status))
            {
                return Json("员工状态设置不正确");
            }
            usersManager manager = new usersManager();
            // The manager returns a count, and any value above zero counts as success.
            var success = manager.SetStaffStatus(staffcode, status);
            if (success > 0)
            {
                return Json("状态设置成功");
            }
            return Json("状态设置失败");
        }

    }
}
