/*
 * Exposes HTTP endpoints that maintain reference tables: settlement types, paged rows of the code
 * table, and the operstate, model, direction and project archives. Each action creates a new
 * manager for its table and validates the request. It then looks the key up with GetById to
 * enforce existence or uniqueness, and only after that calls Insert, Update or a delete. No state
 * is shared between actions. Results and validation failures both come back as JSON, with messages
 * sent as plain strings. Model rows point at operstate codes, and operstate and project rows form
 * trees through fathercode.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using NLog;
using PMS.NetCore.BusinessCore;
using PMS.NetCore.Filter;
using Sugar.Enties;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace PMS.NetCore.Controllers
{
    /// <summary>
    /// Every action is reached at api/SystemConfiguration/ plus its own Route, for example POST
    /// api/SystemConfiguration/GetSettleTypeList. The TokenAuthorize filter is resolved from
    /// dependency injection and runs before each action, so it must be registered as a service.
    /// </summary>
    [Produces("application/json;charset=UTF-8")]
    [Route("api/SystemConfiguration")]
    [ServiceFilter(typeof(TokenAuthorize))]
    public class SystemConfigurationController :BaseController
    {
        #region 结算方式接口

        /// <summary> 获取结算方式列表
        /// 2020-6-30
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetSettleTypeList")]
        public JsonResult GetSettleTypeList()
        {
            // GetList loads the whole table, with no paging or filtering.
            List<settletype> list = new settletypeManager().GetList();
            // The full list is serialized once for the log and again by Json below, so the log
            // grows with the size of the table.
            logger.Info("【GetSettleTypeList】list:" + Newtonsoft.Json.JsonConvert.SerializeObject(list));
            return Json(list);
        }
        /// <summary> 获取单个结算方式
        /// 2020-6-30
        /// </summary>
        /// <param name="dto">	结算方式编码</param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetSettleType")]
        public JsonResult GetSettleType([FromBody] SingleParamDTO dto)
        {
            // The null-conditional keeps this log line from throwing when no body arrives; the
            // check below then reports that case.
            logger.Info("【GetSettleType】dto:" + dto?.value);
            if (dto == null || dto.value.IsNullOrEmpty())
            {
                // Validation failures return a JsonResult with the default 200 status and a
                // message string, not an error status, so clients must compare the text.
                return Json("结算方式编码不能为空");
            }

            // No not-found message is produced; whatever GetById returns for an unknown code is
            // passed straight to Json.
            settletype model = new settletypeManager().GetById(dto.value);

            logger.Info("【GetSettleType】model:" + Newtonsoft.Json.JsonConvert.SerializeObject(model));
            return Json(model);
        }
        /// <summary> 添加结算方式
        /// 2020-6-30
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SettleTypeAdd")]
        public JsonResult SettleTypeAdd([FromBody] settletype dto)
        {
            logger.Info("【SettleTypeAdd】dto:" + Newtonsoft.Json.JsonConvert.SerializeObject(dto));
            // csscode is the key: it is required, and then it is looked up so that an existing
            // code is refused before Insert runs.
            if (dto.csscode.IsNullOrEmpty())
            {
                return Json("结算方式编码不能为空");
            }
            // One manager instance serves both the lookup and the insert.
            settletypeManager settletypeManager = new settletypeManager();
            settletype settletype = settletypeManager.GetById(dto.csscode);
            if (settletype != null)
            {
                return Json("结算方式编码必须唯一");
            }

            // Insert's bool is mapped to a success or failure message; exceptions are not caught
            // in this action.
            bool success = settletypeManager.Insert(dto);
            if (success)
            {
                return Json("插入成功");
            }
            else
            {
                return Json("插入失败");
            }
        }
        /// <summary> 修改结算方式
        /// 2020-6-30
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SettleTypeUpdate")]
        public JsonResult SettleTypeUpdate([FromBody] settletype dto)
        {
            logger.Info("【SettleTypeUpdate】dto:" + Newtonsoft.Json.JsonConvert.SerializeObject(dto));
            // csscode must be present because it is the only field used to find the row being
            // changed.
            if (dto.csscode.IsNullOrEmpty())
            {
                return Json("结算方式编码不能为空");
            }

            settletypeManager settletypeManager = new settletypeManager();
            settletype settletype = settletypeManager.GetById(dto.csscode);
            // Update runs only when a row with this code already exists.
            if (settletype == null)
            {
                return Json("要修改的结算方式不存在");
            }

            // The incoming object itself is passed to Update, rather than being copied onto the
            // stored row as the project update does.
            bool success = settletypeManager.Update(dto);
            if (success)
            {
                return Json("修改成功");
            }
            else
            {
                return Json("修改失败");
            }
        }
        /// <summary> 删除结算方式
        /// 2020-6-30
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("SettleTypeDelete")]
        public JsonResult SettleTypeDelete([FromBody] SingleParamDTO dto)
        {
            logger.Info("【SettleTypeDelete】dto:" + Newtonsoft.Json.JsonConvert.SerializeObject(dto));
          
            settletypeManager settletypeManager = new settletypeManager();
            // dto.value is treated as the csscode to remove; the lookup lets an unknown code get
            // its own message instead of a plain failure.
            settletype settletype = settletypeManager.GetById(dto.value);
            if (settletype == null)
            {
                return Json("要删除的结算方式不存在");
            }

            // Deletion uses a predicate on csscode, so every row matching that code is removed in
            // one call.
            bool success = settletypeManager.Delete(m => m.csscode == dto.value);
            if (success)
            {
                return Json("删除成功");
            }
            else
            {
                return Json("删除失败");
            }
        }


        #endregion


        #region 电子合同模板

        /// <summary> 获取电子合同模板物理存放列表
        /// 2020-8-11
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">分页条数</param>
        /// <returns></returns>	
        [HttpGet]
        [Route("GetCodeList")]
        public JsonResult GetCodeList(int pageIndex,int pageSize)
        {
            logger.Info(string.Format("【GetCodeList】pageIndex:{0},pageSize:{1}", pageIndex, pageSize));
            // Query parameters that are absent bind as 0 and are rejected here, so both values
            // must be given and positive; pageIndex 1 is the first page.
            if (pageSize <= 0 || pageIndex <= 0)
            {
                return Json("页码或页面条数不能小于等于0");
            }
            codeManager codeManager = new codeManager();
            // The query uses the manager's Db client directly. With pageIndex=3 and pageSize=20 it
            // returns the third block of twenty rows. No OrderBy is applied, so rows come in
            // whatever order the database yields.
            List<code> list = codeManager.Db.Queryable<code>().ToPageList(pageIndex, pageSize);

            logger.Info("【GetCodeList】list:" + Newtonsoft.Json.JsonConvert.SerializeObject(list));
            return Json(list);
        }

        #endregion


        #region 业态档案
     

        #region fdc_pm_operstate

        /// <summary> 获取业态档案表列表
        /// 2020-8-11
        /// </summary>
        /// <returns></returns>	
        [HttpPost]
        [Route("GetFdc_pm_operstateList")]
        public JsonResult GetFdc_pm_operstateList()
        {
            fdc_pm_operstateManager fdc_pm_operstateManager = new fdc_pm_operstateManager();
            // Same pattern as the settlement list: the whole table with no filter.
            List<fdc_pm_operstate> list = fdc_pm_operstateManager.GetList();

            logger.Info("【GetFdc_pm_operstateList】list:" + Newtonsoft.Json.JsonConvert.SerializeObject(list));
            return Json(list);
        }
        /// <summary> 获取单个业态档案
        /// 2020-8-11
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetFdc_pm_operstate")]
        public JsonResult GetFdc_pm_operstate([FromBody] SingleParamDTO dto)
        {
            logger.Info("【GetFdc_pm_operstate】dto:" + Newtonsoft.Json.JsonConvert.SerializeObject(dto));
            // A missing body or empty value gets a generic parameter-error message. A well-formed
            // code that matches nothing returns the lookup result unchanged.
            if (dto == null || dto.value.IsNullOrEmpty())
            {
                return Json("参数错误");
            }
            fdc_pm_operstateManager fdc_pm_operstateManager = new fdc_pm_operstateManager();
            fdc_pm_operstate model = fdc_pm_operstateManager.GetById(dto.value);

            logger.Info("【GetFdc_pm_operstate】model:" + Newtonsoft.Json.JsonConvert.SerializeObject(model));
            return Json(model);
        }
        /// <summary> 添加业态档案
        /// 2020-8-11
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Fdc_pm_operstateAdd")]
        public JsonResult Fdc_pm_operstateAdd([FromBody] fdc_pm_operstate dto)
        {
            logger.Info("【Fdc_pm_operstateAdd】dto:" + Newtonsoft.Json.JsonConvert.SerializeObject(dto));
            // Both scode and fathercode must pass IsInteger. The checks run in order and only the
            // first failure is reported.
            if (!dto.scode.IsInteger())
            {
                return Json("业态编码格式不正确，只能是数字形式");
            }
            if (dto.sname.IsNullOrEmpty())
            {
                return Json("业态名称不能为空");
            }
            if (!dto.fathercode.IsInteger())
            {
                return Json("上级节点编码格式不正确，只能是数字形式");
            }
            // The codes are compared as raw strings, so scode "101" with fathercode "101" is
            // refused.
            if (dto.scode==dto.fathercode)
            {
                return Json("不能设置自身为上级节点");
            }

            fdc_pm_operstateManager fdc_pm_operstateManager = new fdc_pm_operstateManager();
            // Uniqueness is checked before the parent lookup, so a duplicate code is reported even
            // when the parent is also invalid.
            fdc_pm_operstate fdc_pm_operstate = fdc_pm_operstateManager.GetById(dto.scode);
            if (fdc_pm_operstate != null)
            {
                return Json("业态编码必须唯一");
            }
            // fathercode "0" marks a root, and no row with key "0" is needed. Example: scode "101"
            // with fathercode "0" goes straight to Insert, while fathercode "100" is accepted only
            // when an operstate with scode "100" exists.
            fdc_pm_operstate fatherOperstate = fdc_pm_operstateManager.GetById(dto.fathercode);
            if (fatherOperstate == null)
            {
                if (dto.fathercode != "0")
                {
                    return Json("父节点不存在");
                }
            }

            // The outcome is logged before it is turned into a message, so failed inserts leave a
            // trace.
            bool success = fdc_pm_operstateManager.Insert(dto);
            logger.Info(string.Format("【Fdc_pm_operstateAdd】success:{0}", success));
            if (success)
            {
                return Json("添加成功");
            }
            else
            {
                return Json("添加失败");
            }
        }
        /// <summary> 修改业态档案
        /// 2020-8-11
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Fdc_pm_operstateUpdate")]
        public JsonResult Fdc_pm_operstateUpdate([FromBody] fdc_pm_operstate dto)
        {
            logger.Info("【Fdc_pm_operstateUpdate】dto:" + Newtonsoft.Json.JsonConvert.SerializeObject(dto));
            // The field rules are the same as in Fdc_pm_operstateAdd, except that the record must
            // already exist instead of being new.
            if (!dto.scode.IsInteger())
            {
                return Json("业态编码格式不正确，只能是数字形式");
            }
            if (dto.sname.IsNullOrEmpty())
            {
                return Json("业态名称不能为空");
            }
            if (!dto.fathercode.IsInteger())
            {
                return Json("上级节点编码格式不正确，只能是数字形式");
            }
            if (dto.scode == dto.fathercode)
            {
                return Json("不能设置自身为上级节点");
            }
            fdc_pm_operstateManager fdc_pm_operstateManager = new fdc_pm_operstateManager();
            fdc_pm_operstate fdc_pm_operstate = fdc_pm_operstateManager.GetById(dto.scode);
            if (fdc_pm_operstate == null)
            {
                return Json("业态档案不存在");
            }
            // The root rule from the add action applies here too: "0" needs no parent row, and any
            // other code must match an existing record.
            fdc_pm_operstate fatherOperstate = fdc_pm_operstateManager.GetById(dto.fathercode);
            if (fatherOperstate == null)
            {
                if (dto.fathercode != "0")
                {
                    return Json("父节点不存在");
                }
            }
            // The dto is passed to Update as sent, so every field in the body, not only the edited
            // ones, reaches the manager.
            bool success = fdc_pm_operstateManager.Update(dto);
            logger.Info(string.Format("【Fdc_pm_operstateUpdate】success:{0}", success));
            if (success)
            {
                return Json("修改成功");
            }
            else
            {
                return Json("修改失败");
            }
        }
        /// <summary> 删除业态档案
        /// 2020-8-11
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Fdc_pm_operstateDelete")]
        public JsonResult Fdc_pm_operstateDelete([FromBody] SingleParamDTO dto)
        {
            // An empty code is rejected before any database access.
            if (dto.value.IsNullOrEmpty())
            {
                return Json("要删除的业态编码不能为空");
            }
            fdc_pm_operstateManager fdc_pm_operstateManager = new fdc_pm_operstateManager();
            fdc_pm_operstate fdc_pm_operstate = fdc_pm_operstateManager.GetById(dto.value);
            if (fdc_pm_operstate == null)
            {
                return Json("要删除的记录不存在");
            }

            // Removal goes through CurrentDb.DeleteById by primary key, unlike the predicate
            // delete used for settlement types.
            bool success = fdc_pm_operstateManager.CurrentDb.DeleteById(dto.value);
            if (success)
            {
                return Json("删除成功");
            }
            else
            {
                return Json("删除失败");
            }
        }

        #endregion

        #region fdc_pm_model

        /// <summary> 获取户型档案表列表
        /// 2020-8-11
        /// </summary>
        /// <returns></returns>	
        [HttpPost]
        [Route("GetFdc_pm_modelList")]
        public JsonResult GetFdc_pm_modelList()
        {
            fdc_pm_modelManager fdc_pm_modelManager = new fdc_pm_modelManager();
            // Whole table again, with no paging.
            List<fdc_pm_model> list = fdc_pm_modelManager.GetList();

            logger.Info("【GetFdc_pm_modelList】list:" + Newtonsoft.Json.JsonConvert.SerializeObject(list));
            return Json(list);
        }
        /// <summary> 获取单个户型档案
        /// 2020-8-11
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetFdc_pm_model")]
        public JsonResult GetFdc_pm_model([FromBody] SingleParamDTO dto)
        {
            logger.Info("【GetFdc_pm_model】dto:" + Newtonsoft.Json.JsonConvert.SerializeObject(dto));
            // Same guard as the other single-record reads; an unknown code returns the lookup
            // result rather than a message.
            if (dto == null || dto.value.IsNullOrEmpty())
            {
                return Json("参数错误");
            }
            fdc_pm_modelManager fdc_pm_modelManager = new fdc_pm_modelManager();
            fdc_pm_model model = fdc_pm_modelManager.GetById(dto.value);

            logger.Info("【GetFdc_pm_model】model:" + Newtonsoft.Json.JsonConvert.SerializeObject(model));
            return Json(model);
        }
        /// <summary> 添加户型档案
        /// 2020-8-11
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Fdc_pm_modelAdd")]
        public JsonResult Fdc_pm_modelAdd([FromBody] fdc_pm_model dto)
        {
            logger.Info("【Fdc_pm_modelAdd】dto:" + Newtonsoft.Json.JsonConvert.SerializeObject(dto));


            fdc_pm_modelManager fdc_pm_modelManager = new fdc_pm_modelManager();
            // autoid is the uniqueness key here; no other field of the body is checked before this
            // lookup.
            fdc_pm_model fdc_pm_model = fdc_pm_modelManager.GetById(dto.autoid);
            if (fdc_pm_model != null)
            {
                return Json("编号必须唯一");
            }
            // Each model record must belong to an existing operstate. dto.scode is looked up
            // through a separate fdc_pm_operstateManager, and an unknown code stops the insert.
            fdc_pm_operstate fdc_pm_operstate= new fdc_pm_operstateManager().GetById(dto.scode);
            if (fdc_pm_operstate == null)
            {
                return Json("所属业态不存在");
            }

            // The result is logged and then mapped to a message, as in the other add actions.
            bool success = fdc_pm_modelManager.Insert(dto);
            logger.Info(string.Format("【Fdc_pm_modelAdd】success:{0}", success));
            if (success)
            {
                return Json("添加成功");
            }
            else
            {
                return Json("添加失败");
            }
        }
        
        /// <summary> 删除户型档案
        /// 2020-8-11
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Fdc_pm_modelDelete")]
        public JsonResult Fdc_pm_modelDelete([FromBody] SingleParamDTO dto)
        {
            // An empty id is rejected before any query runs.
            if (dto.value.IsNullOrEmpty())
            {
                return Json("要删除的户型档案编号不能为空");
            }
            fdc_pm_modelManager fdc_pm_modelManager = new fdc_pm_modelManager();
            fdc_pm_model fdc_pm_model = fdc_pm_modelManager.GetById(dto.value);
            if (fdc_pm_model == null)
            {
                return Json("要删除的记录不存在");
            }

            // Deletes by primary key; the existence check above gives a missing id its own
            // message.
            bool success = fdc_pm_modelManager.CurrentDb.DeleteById(dto.value);
            if (success)
            {
                return Json("删除成功");
            }
            else
            {
                return Json("删除失败");
            }
        }

        #endregion
        #region fdc_pm_direction

        /// <summary> 获取朝向档案表列表
        /// 2020-8-11
        /// </summary>
        /// <returns></returns>	
        [HttpPost]
        [Route("GetFdc_pm_directionList")]
        public JsonResult GetFdc_pm_directionList()
        {
            fdc_pm_directionManager fdc_pm_directionManager = new fdc_pm_directionManager();
            // Whole table, unfiltered.
            List<fdc_pm_direction> list = fdc_pm_directionManager.GetList();

            logger.Info("【GetFdc_pm_directionList】list:" + Newtonsoft.Json.JsonConvert.SerializeObject(list));
            return Json(list);
        }
        /// <summary> 获取单个朝向档案
        /// 2020-8-11
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetFdc_pm_direction")]
        public JsonResult GetFdc_pm_direction([FromBody] SingleParamDTO dto)
        {
            logger.Info("【GetFdc_pm_direction】dto:" + Newtonsoft.Json.JsonConvert.SerializeObject(dto));
            // Same null and empty guard as the other single reads.
            if (dto == null || dto.value.IsNullOrEmpty())
            {
                return Json("参数错误");
            }
            fdc_pm_directionManager fdc_pm_directionManager = new fdc_pm_directionManager();
            fdc_pm_direction model = fdc_pm_directionManager.GetById(dto.value);

            logger.Info("【GetFdc_pm_direction】model:" + Newtonsoft.Json.JsonConvert.SerializeObject(model));
            return Json(model);
        }
        /// <summary> 添加朝向档案
        /// 2020-8-11
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Fdc_pm_directionAdd")]
        public JsonResult Fdc_pm_directionAdd([FromBody] fdc_pm_direction dto)
        {
            logger.Info("【Fdc_pm_directionAdd】dto:" + Newtonsoft.Json.JsonConvert.SerializeObject(dto));

            fdc_pm_directionManager fdc_pm_directionManager = new fdc_pm_directionManager();
            // Only the direction text is required. No key lookup runs, so this is the one add
            // action without a uniqueness check.
            if (dto.direction.IsNullOrEmpty())
            {
                return Json("朝向不能为空");
            }
        

            // A false result from Insert becomes the failure message; any exception propagates.
            bool success = fdc_pm_directionManager.Insert(dto);
            logger.Info(string.Format("【Fdc_pm_directionAdd】success:{0}", success));
            if (success)
            {
                return Json("添加成功");
            }
            else
            {
                return Json("添加失败");
            }
        }

        /// <summary> 删除朝向档案
        /// 2020-8-11
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Fdc_pm_directionDelete")]
        public JsonResult Fdc_pm_directionDelete([FromBody] SingleParamDTO dto)
        {
            // An empty value is rejected before the lookup.
            if (dto.value.IsNullOrEmpty())
            {
                return Json("要删除的户型档案编号不能为空");
            }
            fdc_pm_directionManager fdc_pm_directionManager = new fdc_pm_directionManager();
            fdc_pm_direction fdc_pm_direction = fdc_pm_directionManager.GetById(dto.value);
            if (fdc_pm_direction == null)
            {
                return Json("要删除的记录不存在");
            }

            // Deletes by primary key after confirming that the row exists.
            bool success = fdc_pm_directionManager.CurrentDb.DeleteById(dto.value);
            if (success)
            {
                return Json("删除成功");
            }
            else
            {
                return Json("删除失败");
            }
        }

        #endregion


        #region fdc_pm_project

        /// <summary> 获取项目档案表列表
        /// 2020-8-11
        /// </summary>
        /// <returns></returns>	
        [HttpPost]
        [Route("GetFdc_pm_projectList")]
        public JsonResult GetFdc_pm_projectList()
        {
            fdc_pm_projectManager fdc_pm_projectManager = new fdc_pm_projectManager();
            // Whole table, unfiltered.
            List<fdc_pm_project> list = fdc_pm_projectManager.GetList();

            logger.Info("【GetFdc_pm_projectList】list:" + Newtonsoft.Json.JsonConvert.SerializeObject(list));
            return Json(list);
        }
        /// <summary> 获取单个项目档案
        /// 2020-8-11
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetFdc_pm_project")]
        public JsonResult GetFdc_pm_project([FromBody] SingleParamDTO dto)
        {
            logger.Info("【GetFdc_pm_project】dto:" + Newtonsoft.Json.JsonConvert.SerializeObject(dto));
            // Same guard as the other single reads.
            if (dto == null || dto.value.IsNullOrEmpty())
            {
                return Json("参数错误");
            }
            fdc_pm_projectManager fdc_pm_projectManager = new fdc_pm_projectManager();
            fdc_pm_project model = fdc_pm_projectManager.GetById(dto.value);

            logger.Info("【GetFdc_pm_project】model:" + Newtonsoft.Json.JsonConvert.SerializeObject(model));
            return Json(model);
        }
        /// <summary> 添加项目档案
        /// 2020-8-11
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Fdc_pm_projectAdd")]
        public JsonResult Fdc_pm_projectAdd([FromBody] fdc_pm_project dto)
        {
            logger.Info("【Fdc_pm_projectAdd】dto:" + Newtonsoft.Json.JsonConvert.SerializeObject(dto));


            fdc_pm_projectManager fdc_pm_projectManager = new fdc_pm_projectManager();
            // Checks run in this order: code required, code unused, name required, then parent.
            // The first failure is the one returned.
            if (dto.pcode.IsNullOrEmpty())
            {
                return Json("编码不能为空");
            }
            fdc_pm_project fdc_pm_project = fdc_pm_projectManager.GetById(dto.pcode);
            if (fdc_pm_project != null)
            {
                return Json("编码必须唯一");
            }
            if (dto.pname.IsNullOrEmpty())
            {
                return Json("项目名称不能为空");
            }
            // An empty fathercode or "o" (the letter) marks a root and is stored as "o", so no
            // parent row is needed; any other value must match an existing pcode. Example: ""
            // becomes "o", while "P01" passes only if project P01 exists. The operstate actions
            // use the digit "0" for their root instead.
            if (dto.fathercode.IsNullOrEmpty() || dto.fathercode == "o")
            {
                dto.fathercode = "o";
            }
            else
            {
                fdc_pm_project fatherProject = fdc_pm_projectManager.GetById(dto.fathercode);
                if (fatherProject == null)
                {
                    return Json("父级项目不存在");
                }
            }
            

            // The dto, including any normalized fathercode, is inserted as a whole.
            bool success = fdc_pm_projectManager.Insert(dto);
            logger.Info(string.Format("【Fdc_pm_projectAdd】success:{0}", success));
            if (success)
            {
                return Json("添加成功");
            }
            else
            {
                return Json("添加失败");
            }
        }
        /// <summary> 修改项目档案
        /// 2020-8-11
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Fdc_pm_projectUpdate")]
        public JsonResult Fdc_pm_projectUpdate([FromBody] fdc_pm_project dto)
        {
            logger.Info("【Fdc_pm_projectUpdate】dto:" + Newtonsoft.Json.JsonConvert.SerializeObject(dto));

            fdc_pm_projectManager fdc_pm_projectManager = new fdc_pm_projectManager();
            // pcode is required because it alone locates the stored row.
            if (dto.pcode.IsNullOrEmpty())
            {
                return Json("编码不能为空");
            }
            // The stored row is loaded here and later receives the edited values, so it must
            // exist.
            fdc_pm_project fdc_pm_project = fdc_pm_projectManager.GetById(dto.pcode);
            if (fdc_pm_project == null)
            {
                return Json("不存在的项目档案");
            }
            if (dto.pname.IsNullOrEmpty())
            {
                return Json("项目名称不能为空");
            }
            // Same root normalization as the add action: empty or "o" becomes "o", and anything
            // else must name an existing project.
            if (dto.fathercode.IsNullOrEmpty() || dto.fathercode == "o")
            {
                dto.fathercode = "o";
            }
            else
            {
                fdc_pm_project fatherProject = fdc_pm_projectManager.GetById(dto.fathercode);
                if (fatherProject == null)
                {
                    return Json("父级项目不存在");
                }
            }
            // Only the eleven fields below are copied onto the loaded row; pcode and any other
            // column keep their stored values. A new editable column must be added to this list,
            // or it will not change through this endpoint.
            fdc_pm_project.pname = dto.pname;
            fdc_pm_project.fathercode = dto.fathercode;
            fdc_pm_project.psgn = dto.psgn;
            fdc_pm_project.flag = dto.flag;
            fdc_pm_project.paddress = dto.paddress;
            fdc_pm_project.pclass = dto.pclass;
            fdc_pm_project.pdevcom = dto.pdevcom;
            fdc_pm_project.ptype = dto.ptype;
            fdc_pm_project.memo = dto.memo;
            fdc_pm_project.url = dto.url;
            fdc_pm_project.cltemccode = dto.cltemccode;


            // The merged stored row, not the dto, is saved, which is the opposite of how the
            // operstate update works.
            bool success = fdc_pm_projectManager.Update(fdc_pm_project);
            logger.Info(string.Format("【Fdc_pm_projectUpdate】success:{0}", success));
            if (success)
            {
                return Json("修改成功");
            }
            else
            {
                return Json("修改失败");
            }
        }
        /// <summary> 删除项目档案
        /// 2020-8-11
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("Fdc_pm_projectDelete")]
        public JsonResult Fdc_pm_projectDelete([FromBody] SingleParamDTO dto)
        {
            // An empty code is rejected before any query.
            if (dto.value.IsNullOrEmpty())
            {
                return Json("要删除的项目档案编号不能为空");
            }
            fdc_pm_projectManager fdc_pm_projectManager = new fdc_pm_projectManager();
            fdc_pm_project fdc_pm_project = fdc_pm_projectManager.GetById(dto.value);
            if (fdc_pm_project == null)
            {
                return Json("要删除的记录不存在");
            }

            // Deletes by primary key once the row is confirmed to exist; a false result becomes
            // the failure message.
            bool success = fdc_pm_projectManager.CurrentDb.DeleteById(dto.value);
            if (success)
            {
                return Json("删除成功");
            }
            else
            {
                return Json("删除失败");
            }
        }

        #endregion


        #endregion
    }
}
