/*
 * Provides the tenant-facing payment endpoints: looking a tenant up by mobile number, binding a
 * WeChat OpenID to that number, and listing payment records for an OpenID. Each action fills one
 * ApiResponse: validation failures keep Code OK with IsSuccess false and an ErrMsg, success sets
 * IsSuccess true with the payload in Data, and a caught exception sets Code 500. Checks run in a
 * fixed order and the first failure returns at once, before any database work. All lookups and
 * writes go through fdc_pm_ownerManager, so tenant data lives alongside the owner records.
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
    /// 缴费管理
    /// </summary>
    [Produces("application/json;charset=UTF-8")]
    [Route("api/PayCost")]
    [ServiceFilter(typeof(Filter.TokenAuthorize))]
    public class PayCostController : BaseController
    {
        /// <summary>
        /// 获取租客信息
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpGet]
        [Route("GetTenantInfo")]
        public JsonResult GetTenantInfo(string phone)
        {
            // The response starts as Code OK with IsSuccess false, so every early validation
            // return only needs to set ErrMsg.
            ApiResponse entity = new ApiResponse() { Code = (int)ApiEnumeration.ApiCode.OK, IsSuccess = false, ErrMsg = "" };
            logger.Info($"【GetTenantInfo】输入参数：{phone}");
            if (phone.IsNullOrEmpty())
            {
                entity.ErrMsg = "手机号不能为空";
                return Json(entity);
            }

            // IsCellPhone runs only after the empty check, so an empty number reports "手机号不能为空"
            // rather than a format error.
            if (!phone.IsCellPhone())
            {
                entity.ErrMsg = "手机号格式不正确";
                return Json(entity);
            }
            try
            {
                fdc_pm_ownerManager manager = new fdc_pm_ownerManager();
                Tenant ten = manager.GetTenant(phone);
                // An unknown phone is not an error: IsSuccess is true and Data is null, which lets
                // a client tell "no tenant" apart from a failure (IsSuccess false).
                if (ten == null)
                {
                    entity.IsSuccess = true;
                    entity.Data = null;
                    return Json(entity);
                }

                // Only name, phone, contact person and houses from the Tenant are copied into the
                // response.
                var action = new { Name = ten.Name, Tel = ten.Tel, ContractPerson = ten.ContractPerson, Houses = ten.Houses };

                entity.IsSuccess = true;
                entity.Data = action;
                logger.Info($"【GetTenantInfo】登录接口输出：{JsonConvert.SerializeObject(entity)}");

                return Json(entity);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // Exceptions switch Code from OK to 500 and reset IsSuccess, so the HTTP body
                // rather than the status line reports the failure.
                entity.Code = 500;
                entity.IsSuccess = false;
                entity.ErrMsg = ex.Message;
                return Json(entity);
            }
        }

        /// <summary>
        /// 绑定租客
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("BindTenant")]
        public JsonResult BindTenant([FromBody] BindTenantInput input)
        {
            // Same response contract as GetTenantInfo: validation errors keep Code OK with
            // IsSuccess false.
            ApiResponse entity = new ApiResponse() { Code = (int)ApiEnumeration.ApiCode.OK, IsSuccess = false, ErrMsg = "" };
            logger.Info($"【BindTenant】输入参数：{JsonConvert.SerializeObject(input)}");
            // Checks run in this order: phone present, phone format, OpenID present, then type;
            // only the first failure is reported.
            if (input.Phone.IsNullOrEmpty())
            {
                entity.ErrMsg = "手机号不能为空";
                return Json(entity);
            }

            if (!input.Phone.IsCellPhone())
            {
                entity.ErrMsg = "手机号格式不正确";
                return Json(entity);
            }

            if (input.WechatOpenID.IsNullOrEmpty())
            {
                entity.ErrMsg = "微信ID不能为空";
                return Json(entity);
            }

            // Type must be exactly one of the strings "0", "1" or "2"; any other value, including
            // null or " 1", is rejected.
            if (input.Type != "0" && input.Type != "1" && input.Type != "2")
            {
                entity.ErrMsg = "绑定类型不正确";
                return Json(entity);
            }

            try
            {
                fdc_pm_ownerManager manager = new fdc_pm_ownerManager();
                // Whatever BindTenant returns is passed to the client unchanged as Data.
                var action = manager.BindTenant(input);
                entity.IsSuccess = true;
                entity.Data = action;
                logger.Info($"【BindTenant】登录接口输出：{JsonConvert.SerializeObject(entity)}");

                return Json(entity);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                entity.Code = 500;
                entity.IsSuccess = false;
                entity.ErrMsg = ex.Message;
                return Json(entity);
            }
        }

        /// <summary>
        /// 【租客端】缴费记录
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpPost]
        [Route("GetPaymentInfos")]
        public JsonResult GetPaymentInfos([FromBody] PaymentInput input)
        {
            ApiResponse entity = new ApiResponse() { Code = (int)ApiEnumeration.ApiCode.OK, IsSuccess = false, ErrMsg = "" };
            logger.Info($"【BindTenant】输入参数：{JsonConvert.SerializeObject(input)}");
            if (input.WechatOpenID.IsNullOrEmpty())
            {
                entity.ErrMsg = "微信ID不能为空";
                return Json(entity);
            }
            // Both dates are optional: an empty StartDate or EndDate skips the check, and a
            // non-empty one must pass StringHelper.IsDate.
            if (!input.StartDate.IsNullOrEmpty() && !StringHelper.IsDate(input.StartDate))
            {
                entity.ErrMsg = "开始日期格式不正确";
                return Json(entity);
            }
            if (!input.EndDate.IsNullOrEmpty() && !StringHelper.IsDate(input.EndDate))
            {
                entity.ErrMsg = "结束日期格式不正确";
                return Json(entity);
            }

            try
            {
                fdc_pm_ownerManager manager = new fdc_pm_ownerManager();
                // The input goes straight to GetPaymentInfo once the OpenID and any dates pass,
                // and its result becomes Data; unlike the other actions, the output is not logged.
                var action = manager.GetPaymentInfo(input);
                entity.IsSuccess = true;
                entity.Data = action;
                return Json(entity);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // As in the other actions, an exception produces Code 500 with the message in
                // ErrMsg, while validation failures keep Code OK.
                entity.Code = 500;
                entity.IsSuccess = false;
                entity.ErrMsg = ex.Message;
                return Json(entity);
            }
        }
    }
}
