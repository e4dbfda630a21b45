/*
 * Plain request and response shapes for the API: the sign-in input and the signed-in user's data,
 * the ApiResponse wrapper that can carry a token, and the tenant, WeChat binding and payment
 * inputs. They hold no logic; fdc_pm_ownerManager fills Tenant and reads BindTenantInput and
 * PaymentInput.
 */
using System.Collections.Generic;
using Utils.Jwt;

namespace Sugar.Enties
{
    public class SingleParamDTO
    {
        public string value { get; set; }
    }

    public class UserLoginDTO
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class LoginUserDTO
    {
        public users User { get; set; }
        public List<roles> Roles { get; set; }
        public license License { get; set; }
        public string DeptName { get; set; }
    }

    public class ApiResponse
    {
        public int Code { get; set; }
        public bool IsSuccess { get; set; }
        public string ErrMsg { get; set; }
        public object Data { get; set; }
        public TnToken TnToken { get; set; }
    }

    public class ApiEnumeration
    {
        public enum ApiCode
        {
            /// <summary>
            /// OK is the only member. Other replies set Code as a plain number, such as the 401
            /// that TokenAuthorize returns.
            /// </summary>
            OK = 200
        }
    }

    public class Tenant
    {
        public string Name { get; set; }
        public string Tel { get; set; }
        public string ContractPerson { get; set; }
        public List<fdc_pm_ownerhouse> Houses { get; set; }
    }

    public class BindTenantInput
    {
        public string Phone { get; set; }
        public string WechatOpenID { get; set; }
        /// <summary>"0", "1" or "2"</summary>
        public string Type { get; set; }
    }

    public class PaymentInput
    {
        public string WechatOpenID { get; set; }
        /// <summary>
        /// GetPaymentInfo parses this with DateTime.Parse and cuts it to a day; null or empty means
        /// there is no lower bound.
        /// </summary>
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }
}
