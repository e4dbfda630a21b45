/*
 * Exposes HTTP POST endpoints for two tables, owners and owner-house links, each with a list, a
 * single-record lookup and an insert, all behind the TokenAuthorize service filter. Each action
 * builds a fresh manager, passes the request body's fields to it and writes the result to the JSON
 * response. Validation failures come back as a bare JSON string rather than a wrapper object, so
 * callers must tell errors from data by the shape of the response. Request and result payloads are
 * serialized to the log at Info level; caught exceptions are logged at Error level and their
 * message is returned as the response.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Sugar.Enties;
using Utils;

namespace PMS.NetCore.Controllers
{
    /// <summary>
    /// 业主接口
    /// </summary>
    [Produces("application/json;charset=UTF-8")]
    [Route("api/Customer")]
    [ServiceFilter(typeof(Filter.TokenAuthorize))]
    public class CustomerController : BaseController
    {
        public CustomerController()
        {
            // Sets the inherited logger to an NLog logger named after this class, so every action
            // below logs under the CustomerController name.
            logger = NLog.LogManager.GetCurrentClassLogger();
        }

        #region 业主信息

        /// <summary>
        /// 列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetFdc_pm_ownerList")]
        public JsonResult GetFdc_pm_ownerList()
        {
            fdc_pm_ownerManager manager = new fdc_pm_ownerManager();
            var list = manager.GetList();
            // The whole list is serialized into the log, so log size grows with the table; the
            // same list object is then returned unchanged.
            logger.Info($"【GetFdc_pm_ownerList】list:{JsonConvert.SerializeObject(list)}");
            return Json(list);
        }

        /// <summary>
        /// 陪根主键获取单条数据
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetFdc_pm_owner")]
        public JsonResult GetFdc_pm_owner([FromBody] SingleParamDTO dto)
        {
            logger.Info($"【GetFdc_pm_owner】dto:{JsonConvert.SerializeObject(dto)}");
            // A missing body and an empty value are treated alike and answered with the plain
            // string "参数错误" instead of a record.
            if (dto == null || dto.value.IsNullOrEmpty())
            {
                return Json("参数错误");
            }

            fdc_pm_ownerManager manager = new fdc_pm_ownerManager();
            // The owner key is passed as the raw string, and a missing row gives a null model,
            // which is logged and returned as JSON null.
            var model = manager.GetById(dto.value);
            logger.Info($"【GetFdc_pm_owner】model:{JsonConvert.SerializeObject(model)}");
            return Json(model);
        }

        /// <summary>
        /// 业主维护新增
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("Fdc_pm_ownerAdd")]
        public JsonResult Fdc_pm_ownerAdd([FromBody] fdc_pm_owner dto)
        {
            logger.Info($"【Fdc_pm_ownerAdd】dto:{JsonConvert.SerializeObject(dto)}");
            try
            {
                fdc_pm_ownerManager manager = new fdc_pm_ownerManager();
                // The owner number is generated on the server before any check runs, so any
                // ownerid the client sent is overwritten.
                dto.ownerid = new maxbillcodeManager().GetMaxBillCode("", "", true);//生成业主单号
                // Looks the freshly generated code up in the owner table and rejects the insert if
                // a row with that code already exists.
                var model = manager.GetById(dto.ownerid);//查询业主表
                if (model != null)
                {
                    return Json("业主编码必须唯一");
                }
                // Name and then phone are checked in that order, and only the first missing field
                // is reported; these checks run after a code has already been generated.
                if (dto.ownername.IsNullOrEmpty())
                {
                    return Json("业主名称不能为空");
                }
                if (dto.firsttel.IsNullOrEmpty())
                {
                    return Json("业主电话不能为空");
                }

                // Marks every new owner with flag "1" before insert, whatever value the client
                // supplied.
                dto.flag = "1";
                var result = manager.Insert(dto);
                // The response carries both the insert result and the generated ownerid, so the
                // caller can learn the new key.
                var action = new { IsSuccess = result, ownerid = dto.ownerid };
                logger.Info($"【Fdc_pm_ownerAdd】json:{JsonConvert.SerializeObject(action)}");
                return Json(action);
            }
            catch (Exception ex)
            {
                // A null body fails at the ownerid assignment and also ends up here, returning the
                // exception message as a plain JSON string.
                logger.Error(ex);
                return Json(ex.Message);
            }
        }

        #endregion


        #region 业主房屋关系

        /// <summary>
        /// 列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [Route("GetFdc_pm_ownerhouseList")]
        public JsonResult GetFdc_pm_ownerhouseList()
        {
            try
            {
                // Unlike the owner list, this read is wrapped in try/catch, so a database failure
                // returns the error message instead of propagating.
                fdc_pm_ownerhouseManager manager = new fdc_pm_ownerhouseManager();
                var list = manager.GetList();
                logger.Info($"【GetFdc_pm_ownerhouseList】list:{JsonConvert.SerializeObject(list)}");
                return Json(list);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return Json(ex.Message);
            }
        }

        /// <summary>
        /// 陪根主键获取单条数据
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetFdc_pm_ownerhouse")]
        public JsonResult GetFdc_pm_ownerhouse([FromBody] SingleParamDTO dto)
        {
            logger.Info($"【GetFdc_pm_ownerhouse】dto:{JsonConvert.SerializeObject(dto)}");
            if (dto == null || dto.value.IsNullOrEmpty())
            {
                return Json("参数错误");
            }

            fdc_pm_ownerhouseManager manager = new fdc_pm_ownerhouseManager();
            // The link table is keyed by the integer autoid, so the string value is converted with
            // ToInteger before GetSingle compares it.
            var model = manager.CurrentDb.GetSingle(m => m.autoid == dto.value.ToInteger());
            logger.Info($"【GetFdc_pm_ownerhouse】model:{JsonConvert.SerializeObject(model)}");
            return Json(model);
        }

        /// <summary>
        /// 业主维护新增
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("Fdc_pm_ownerhouseAdd")]
        public JsonResult Fdc_pm_ownerhouseAdd([FromBody] fdc_pm_ownerhouse dto)
        {
            logger.Info($"【Fdc_pm_ownerhouseAdd】dto:{JsonConvert.SerializeObject(dto)}");
            try
            {

                fdc_pm_ownerhouseManager manager = new fdc_pm_ownerhouseManager();

                // Owner code, house number and house name are required and checked in this order;
                // ownerid is taken from the client here rather than generated.
                if (dto.ownerid.IsNullOrEmpty())
                {
                    return Json("业主编码不能为空");
                }
                if (dto.hcode.IsNullOrEmpty())
                {
                    return Json("房号不能为空");
                }
                if (dto.hname.IsNullOrEmpty())
                {
                    return Json("房产名称不能为空");
                }

                // Sets flag "1" like the owner insert, but returns only the raw insert result with
                // no key.
                dto.flag = "1";
                var result = manager.Insert(dto);
                return Json(result);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return Json(ex.Message);
            }
        }

        #endregion
    }
}
