/*
 * Base for the MVC controllers: each subclass gets an NLog logger, and cookies are written to the
 * current response and read from the current request.
 */
using Microsoft.AspNetCore.Mvc;
using NLog;

namespace PMS.NetCore.Controllers
{
    public class BaseController : Controller
    {
        protected Logger logger = LogManager.GetCurrentClassLogger();

        protected void SetCookies(string key, string value)
        {
            Response.Cookies.Append(key, value);
        }

        protected string GetCookies(string key)
        {
            return Request.Cookies[key];
        }
    }
}
