/*
 * Serves a JSON API for user login and per-staff lookups. ValidateUser loads the user by ID and
 * encrypts the submitted password with DES under a fixed key, through CreateDbPassword and
 * Encrypt. It compares the result with the stored ciphertext, then gathers roles, a license row
 * and the department name, issues a token and writes the user to a cookie. GetRoles,
 * GetPrintfiles, GetMsgtypes and GetFuncs each unwrap one string from SingleParamDTO, pass it to a
 * new rolesManager and return its result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Sugar.Enties;
using Microsoft.Extensions.Caching.Memory;
using Utils;
using System.Linq;
using SqlSugar;
using System.Linq.Expressions;
using PMS.NetCore.Filter;
using Utils.Jwt;

namespace PMS.NetCore.Controllers
{
    [Produces("application/json;charset=UTF-8")]
    [Route("api/User")]
    [ServiceFilter(typeof(TokenAuthorize))]
    public class UserController : BaseController
    {
        /// <summary>
        /// Key used by CreateDbPassword. Stored passwords are ciphertexts under this key, so
        /// changing it makes every existing password stop matching.
        /// </summary>
        private const string EncryptKeyStr = "CHANGEME";

        private readonly IHttpClientFactory _httpclientfactory;

        private IMemoryCache _memoryCache;
        private readonly SignInManager<AppUser> _signInManager;
        private readonly UserManager<AppUser> _userManager;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Builds the login token in ValidateUser.
        /// </summary>
        private readonly ITokenHelper tokenHelper;

        public UserController(IMemoryCache memoryCache, IHttpClientFactory httpclientfactory, UserManager<AppUser> userManager,
            SignInManager<AppUser> signInManager, ITokenHelper _tokenHelper, IConfiguration configuration)
        {
            _httpclientfactory = httpclientfactory;
            _memoryCache = memoryCache;
            _userManager = userManager;
            _signInManager = signInManager;
            _configuration = configuration;
            tokenHelper = _tokenHelper;
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("Test")]
        public JsonResult Test()
        {
                return Json("success");
        }

        [AllowAnonymous]
        [HttpPost]
        [Route("")]
        public JsonResult ValidateUser([FromBody]UserLoginDTO request)
        {
            // Only the user name is logged, which keeps the password out of the log.
            logger.Info("【ValidateUser】登录接口输入参数：" + JsonConvert.SerializeObject(new { UserName = request?.UserName }));
            // Looks the user up where UserID equals the submitted name. If several rows match,
            // only the first is used; if none match, the request falls through to the "user not
            // found" reply at the end.
            var user = new usersManager().GetList(m=>m.UserID== request.UserName).FirstOrDefault();
            LoginUserDTO loginUser=new LoginUserDTO();
            if (user != null)
            {
                //校验密码
                if (ComparePasswords(user.Password, request.Password))
                {
                    //未冻结或系统帐号
                    if (user.IsLock == 0 || user.IsSystem == 1)
                    {
                        // Reaching here needs an unlocked account (IsLock 0) or a system account.
                        // For example, IsLock 1 with IsSystem 1 still logs in, while IsLock 1 with
                        // IsSystem 0 gets the locked reply.
                        List<roles> roles = new rolesManager().GetRoles(user.StaffCode);
                        loginUser.Roles = roles;
                        loginUser.User = user;
                        // The response, the output log and the cookie below all serialize this
                        // same entity, so blanking the password here keeps it out of all three.
                        loginUser.User.Password = "";
                    }
                    else
                    {
                        // Failures still report Code OK, so callers must read IsSuccess and ErrMsg
                        // to learn the outcome.
                        return Json(new ApiResponse { Code = (int)ApiEnumeration.ApiCode.OK, IsSuccess = false, ErrMsg = "帐号已被冻结" });
                    }
                }
                else
                {
                    return Json(new ApiResponse { Code = (int)ApiEnumeration.ApiCode.OK, IsSuccess = false, ErrMsg = "密码错误" });
                }

                // Takes the first license row with no ordering, so with several rows the database
                // decides which one is returned.
                loginUser.License=new licenseManager().GetList().FirstOrDefault();

                // The null-conditional leaves DeptName null when the query yields no department
                // for the user's DeptCode.
                loginUser.DeptName=new deptsManager().Db.Queryable<depts>().First(m=>m.DeptCode==loginUser.User.DeptCode)?.DeptName;

                //生成用户令牌
                Dictionary<string ,string > payload =new Dictionary<string, string>()
                {
                    {nameof(user.UserID),user.UserID}
                };
                // The token payload carries only the UserID claim; roles and other data travel in
                // the response body instead.
                var tnToken=tokenHelper.CreateToken(payload);

                // The cookie named "UserID" holds the whole user entity as JSON, not just the ID.
                SetCookies("UserID",JsonConvert.SerializeObject(loginUser.User));
                ApiResponse result = new ApiResponse { Code = (int)ApiEnumeration.ApiCode.OK, IsSuccess = true, ErrMsg = "", Data = loginUser,TnToken=tnToken };
                logger.Info("【ValidateUser】登录接口输出："+JsonConvert.SerializeObject(loginUser));
                //返回登录结果
                return Json( result );
            }
            else
            {
                return Json(new ApiResponse { Code = (int)ApiEnumeration.ApiCode.OK, IsSuccess = false, ErrMsg = "用户不存在" });
            }
        }

        [HttpPost]
        [Route("GetRoles")]
        public JsonResult GetRoles([FromBody]SingleParamDTO staffcode)
        {
            logger.Info("【GetRoles】staffcode:"+JsonConvert.SerializeObject(staffcode));
            // Each lookup endpoint follows this pattern: log the input, pass SingleParamDTO.value
            // to a fresh rolesManager, then log the result and return it unchanged.
            var rolesList= new rolesManager().GetRoles(staffcode.value);
            logger.Info("【GetRoles】rolesList:"+JsonConvert.SerializeObject(rolesList));
            return Json(rolesList);
        }

        [HttpPost]
        [Route("GetPrintfiles")]
        public JsonResult GetPrintfiles([FromBody]SingleParamDTO staffcode)
        {
            logger.Info("【GetPrintfiles】staffcode:"+JsonConvert.SerializeObject(staffcode));
            // Same flow, with the value used as a staff code for print files.
            var printList= new rolesManager().GetPrintfiles(staffcode.value);
            logger.Info("【GetPrintfiles】printList:"+JsonConvert.SerializeObject(printList));
            return Json(printList);
        }

        [HttpPost]
        [Route("GetMsgtypes")]
        public JsonResult GetMsgtypes([FromBody] SingleParamDTO staffcode)
        {
            logger.Info("【GetMsgtypes】staffcode:" + JsonConvert.SerializeObject(staffcode));
            var msgList = new rolesManager().GetMsgtypes(staffcode.value);
            logger.Info("【GetMsgtypes】msgList:" + JsonConvert.SerializeObject(msgList));
            return Json(msgList);
        }

        [HttpPost]
        [Route("GetFuncs")]
        public JsonResult GetFuncs([FromBody] SingleParamDTO roleid)
        {
            logger.Info("【GetFuncs】roleid:" + JsonConvert.SerializeObject(roleid));
            // Here the single value is treated as a role ID rather than a staff code.
            var funcList = new rolesManager().GetFuncs(roleid.value);
            logger.Info("【GetFuncs】List:" + JsonConvert.SerializeObject(funcList));
            return Json(funcList);
        }


        /// <summary>
        /// 密码比较
        /// </summary>
        /// <param name="storedPassword"></param>
        /// <param name="inputPassword"></param>
        /// <returns></returns>
        private bool ComparePasswords(string storedPassword, string inputPassword)
        {
            // If either side is null or empty, the method returns false before any encryption, so
            // an account with an empty stored password can never log in.
            if(storedPassword.IsNullOrEmpty()||inputPassword.IsNullOrEmpty())
            {
                return false;
            }
            // Encrypt gives the same output for the same input and key, so encrypting the input
            // and comparing Base64 strings is enough. Any difference in case or whitespace makes
            // the match fail.
            if (storedPassword == CreateDbPassword(inputPassword))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 加密密码
        /// </summary>
        /// <param name="unEncryptPassword"></param>
        /// <returns></returns>
        private string CreateDbPassword(string unEncryptPassword)
        {
            return Encrypt(unEncryptPassword, EncryptKeyStr);
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="datastr"></param>
        /// <param name="keystr"></param>
        /// <returns></returns>
        private string Encrypt(string datastr, string keystr)
        {
            using DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // DES needs an 8-byte key. The key string's ASCII bytes serve as both key and IV,
            // which is why equal inputs give equal ciphertexts.
            byte[] key = Encoding.ASCII.GetBytes(keystr);
            // UTF-16 doubles the byte count. A 4-character password gives 8 bytes, and the default
            // PKCS7 padding adds a full 8-byte block. The resulting 16 bytes become a 24-character
            // Base64 string.
            byte[] data = Encoding.Unicode.GetBytes(datastr);
            using MemoryStream ms = new MemoryStream();
            using ICryptoTransform encryptor = des.CreateEncryptor(key, key);
            using CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);
            cs.Write(data, 0, data.Length);
            // FlushFinalBlock writes the padded last block. Reading ms before it would drop the
            // tail and break comparison with stored values.
            cs.FlushFinalBlock();

            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="datastr"></param>
        /// <param name="keystr"></param>
        /// <returns></returns>
        private string Decrypt(string datastr, string keystr)
        {
            byte[] data = Convert.FromBase64String(datastr);
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] key = Encoding.ASCII.GetBytes(keystr);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, key), CryptoStreamMode.Write);
            cs.Write(data, 0, data.Length);
            cs.FlushFinalBlock();

            return Encoding.Unicode.GetString(ms.ToArray());
        }
    }
}
